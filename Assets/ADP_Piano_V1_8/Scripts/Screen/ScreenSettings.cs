/*
 * Drives the settings menu. SetEventHandlers finds elements by id and binds clicks to handlers,
 * most of which open another screen with a ScreenBundle command. The "show usage every time" row
 * is a checkbox kept in PlayerPrefs under PrefNameShowUsage, with 1 meaning on and 1 as the
 * default. On screen it is on when the row's carat column holds the tick markup and off when that
 * column is empty. Upload and member center route users for whom IsPlayingUser is true through
 * Logon first.
 */
using PowerUI;
using UnityEngine;
using Melberel.Mobile.Util;
using MelbeRel.Mobile.Model;

/// <summary>
/// 设置界面。
/// </summary>
public class ScreenSettings : ScreenBase
{
    /// <summary>
    /// PlayerPrefs key. When it is absent, the setting reads as 1, so usage is shown until the user
    /// turns it off.
    /// </summary>
    public const string PrefNameShowUsage = "ShowUsage";
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenSettings"/> class.
    /// </summary>
    /// <param name="elementId">Element id.</param>
    public ScreenSettings (string elementId, ScreenPage parent)
        : base (elementId, parent)
    {
        currentScreen= ScreenPage.Settings;        
    }
    
    /// <summary>
    /// Sets the event handlers for UI elements.
    /// </summary>
    public override void SetEventHandlers ()
    {
        //1.Back
        Element elem = HtmlElement.getElementByAttribute ("id", "SettingsReturn");
        if (elem != null ) {
            elem.OnClick += new EventHandler (this.OnClickReturn);
        }

        //2.Fingering
        elem = HtmlElement.getElementByAttribute ("id", "ToFingering");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToFingering);
        }
        
        //3.ToTheme
        elem = HtmlElement.getElementByAttribute ("id", "ToTheme");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToTheme);
        }
        
        //4.ToLanguage
        elem = HtmlElement.getElementByAttribute ("id", "ToLanguage");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToLanguage);
        }
        
        //5.Upload Songs
        elem = HtmlElement.getElementByAttribute ("id", "ToUpload");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToUpload);
        }
        
        //6.To Member Center
        elem = HtmlElement.getElementByAttribute ("id", "ToMemberCenter");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToMemberCenter);
        }
        
        //7.To Game Service Report
        elem = HtmlElement.getElementByAttribute ("id", "ToGameReport");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToGameReport);
        }
                        
        //8.To AboutUs
        elem = HtmlElement.getElementByAttribute ("id", "ToAboutUs");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToAboutUs);
        }
        
        //To ShowUsageEveryTime
        elem = HtmlElement.getElementByAttribute ("id", "ShowUsageEveryTime");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickShowUsageEveryTime);
            
            // Any stored value other than 1 counts as off.
            bool isShowPromptOnStart = UnityEngine.PlayerPrefs.GetInt (PrefNameShowUsage, 1) == 1;
            Element elemTickImg = elem.getElementByAttribute ("class", "listview-carat-r-column");
            if (elemTickImg != null) {
                if (isShowPromptOnStart) {             
                    // This markup must match the string used by OnClickShowUsageEveryTime, which
                    // treats any non-empty content as checked.
                    elemTickImg.innerHTML = "\r\n        <div class='listview-tick-img'></div>   \r\n    ";                    
                } else {
                    elemTickImg.innerHTML = string.Empty;              
                }
            }
        }
    }
    
    private void OnClickToUpload (UIEvent uiEvent)
    {
        if (StaticConfig.IsPlayingUser) {
            // Upload goes through Logon when IsPlayingUser is true. Otherwise it goes through
            // Loading with the upload-progress command.
            StartScreen (ScreenPage.Logon, new ScreenBundle () {
                Command = ScreenCommand.StartLogonToUpload
            });
        } else {
            StartScreen (ScreenPage.Loading, new ScreenBundle () {
                Command = ScreenCommand.StartUploadProgress,
                CommandInt = 0
            });            
        }
    }
    
    private void OnClickToGameReport (UIEvent uiEvent)
    {
        this.StartScreen (ScreenPage.GameReport, new ScreenBundle () {
                        Command = ScreenCommand.StartGameReport,
                        CommandInt = 0
                    });
    }
    
    private void OnClickShowUsageEveryTime (UIEvent uiEvent)
    {
        // The click target is the element searched for the carat column, and a missing target or
        // column ignores the click.
        Element elemSource = uiEvent.target;
        if (elemSource == null) {
            return;
        }
        
        Element elemTickImg = elemSource.getElementByAttribute ("class", "listview-carat-r-column");            
        if (elemTickImg == null) {
            return;
        }
        
        bool isChecked = false;
        // The state is toggled from what is shown. An empty column becomes ticked and stores 1,
        // and any content is cleared and stores 0.
        if (string.IsNullOrEmpty (elemTickImg.innerHTML)) {                
            elemTickImg.innerHTML = "\r\n        <div class='listview-tick-img'></div>   \r\n    ";                
            isChecked = true;
        } else {
            elemTickImg.innerHTML = string.Empty;                
        }
            
        UnityEngine.PlayerPrefs.SetInt (PrefNameShowUsage, isChecked ? 1 : 0);
    }
    
    private void OnClickToAboutUs (UIEvent uiEvent)
    {
        // About Us opens in the Browser screen.
        StartScreen (ScreenPage.Browser, new ScreenBundle () {
            Command = ScreenCommand.StartBrowserAboutUs
        });
    }
    
    private void OnClickToMemberCenter (UIEvent uiEvent)
    {
        // This is the same routing as the main menu: users for whom IsPlayingUser is true log on
        // first, and the rest open MemberCenter directly.
        if (StaticConfig.IsPlayingUser) {
            StartScreen (ScreenPage.Logon, new ScreenBundle () {
                Command = ScreenCommand.StartLogonToMemberCenter
            });
            return;
        } else {
            StartScreen (ScreenPage.MemberCenter, new ScreenBundle () {
                        Command = ScreenCommand.StartMemberCenter
                    });
        }
    }
    
    private void OnClickToLanguage (UIEvent uiEvent)
    {
        this.StartScreen (ScreenPage.Language, new ScreenBundle () {
                        Command = ScreenCommand.StartLanguage,
                        CommandInt = 0
                    });
    }
            
    private void OnClickToTheme (UIEvent uiEvent)
    {
        this.StartScreen (ScreenPage.Theme, new ScreenBundle () {
                        Command = ScreenCommand.StartTheme,
                        CommandInt = 0
                    });
    }
    
    private void OnClickToFingering (UIEvent uiEvent)
    {
        this.StartScreen (ScreenPage.Fingering, new ScreenBundle () {
                        Command = ScreenCommand.StartFingering,
                        CommandInt = 0
                    });
    }        
}
