/*
 * Pairs regex patterns with messages for the login fields and adds a standalone email check. The
 * messages are read from UI.Variables when the static fields first initialize.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using PowerUI;

public class ValidationSettings
{

    public Regex ValidationRegex
    {
        get; set;
    }

    public String ValidationMessage
    {
        get; set;
    }
}

public class ValidationHelper
{

    /// <summary>
    /// Accepts 4 to 50 ASCII letters or digits and nothing else.
    /// </summary>
    public static ValidationSettings UserName = new ValidationSettings
    {
        ValidationRegex = new Regex(@"^[a-zA-Z0-9]{4,50}$"),
        ValidationMessage = UI.Variables["InvalidLogonName"]
    };

    /// <summary>
    /// Needs at least six characters; with no end anchor, any longer input passes.
    /// </summary>
    public static ValidationSettings Password = new ValidationSettings
    {
        ValidationRegex = new Regex("^.{6,}"),
        ValidationMessage = UI.Variables["InvalidLogonPassword"]
    };

    public static ValidationSettings NickName = new ValidationSettings
    {
        ValidationRegex = new Regex("^.{4,15}$"),
        ValidationMessage = UI.Variables["InvalidNickName"]
    };

    /// <summary>
    /// Trims, then matches case-insensitively: dotted local-part atoms, "@", and domain labels with
    /// a 2–6 letter ending or a dotted four-number address with an optional port. Null returns
    /// false.
    /// </summary>
    public static bool IsEmailAddressValid(String email)
    {

        if (email == null)
            return false;

        Match match = Regex.Match(email.Trim(), @"^([\w\!\#$\%\&\'\*\+\-\/\=\?\^\`{\|\}\~]+\.)*[\w\!\#$\%\&\'\*\+\-\/\=\?\^\`{\|\}\~]+@((((([a-zA-Z0-9]{1}[a-zA-Z0-9\-]{0,62}[a-zA-Z0-9]{1})|[a-zA-Z])\.)+[a-zA-Z]{2,6})|(\d{1,3}\.){3}\d{1,3}(\:\d{1,5})?)$"
                    ,RegexOptions.IgnoreCase);
        return match.Success;
    }

}
