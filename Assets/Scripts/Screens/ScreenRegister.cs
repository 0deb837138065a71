/*
 * Registers a new account from three inputs. Each input shows a localized hint as its value until
 * it is clicked. SetEventHandlers must find the elements before OnStartScreen runs, because the
 * hint setup skips any element that is null. On submit, each field must be filled and differ from
 * its hint, then pass its format check; the credentials are then stored in StaticConfig and a
 * register request is sent. OnRegisterResponse either puts the play-user credentials back and
 * shows the server's message, or goes on to log in with LogonType.RegisterLogon.
 */
using UnityEngine;
using System;

using MelbeRel.Common;
using MelbeRel.Mobile.Model;
using PowerUI;
using Melberel.Mobile.Logic;
using MelbeRel.Mobile.Utilities;

using Melberel.Mobile.Util;

public class ScreenRegister : ScreenBase {
    
    public const string TAG = "ScreenRegister";
    
    Element elemRegisterName;
    Element elemRegisterPassword;
    Element elemRegisterNickName;
    
    /// <summary>
    /// These hint strings are both the placeholder text and the marker of an untouched field. The
    /// click handlers and OnClickRegisterSubmit compare field values against them.
    /// </summary>
    string registerNameHint;
    string registerPasswordHint;
    string registerNickNameHint;
    
  
    public ScreenRegister(string elementId, ScreenPage parent): base(elementId, parent) {

        currentScreen = ScreenPage.Register;
    }

    public override void OnStartScreen(ScreenBundle bundle){
        
        if(isDebugging)
            LogUtil.D(TAG, "OnStartScreen() entered.");
        
        if(elemRegisterName != null){
            registerNameHint = 	string.Format(	
                PowerUI.UI.Variables["InputHintTemplate"], 
                PowerUI.UI.Variables["LogonName"]
            );
            elemRegisterName.value = registerNameHint;
            elemRegisterName.className = "search-text-hint";
        }
        
        if(elemRegisterPassword != null){
            registerPasswordHint = 	string.Format(	
                PowerUI.UI.Variables["InputHintTemplate"], 
                PowerUI.UI.Variables["LogonPassword"]
            );
            // The password field starts as a text field so its hint is readable.
            // OnClickRegisterPassword switches it to password once the hint is cleared.
            elemRegisterPassword["type"] = "text";
            elemRegisterPassword.value = registerPasswordHint;
            elemRegisterPassword.className = "search-text-hint";
        }
        
        if(elemRegisterNickName != null){
            registerNickNameHint = 	string.Format(	
                PowerUI.UI.Variables["InputHintTemplate"], 
                PowerUI.UI.Variables["NickName"]
            );
            elemRegisterNickName.value = registerNickNameHint;
            elemRegisterNickName.className = "search-text-hint";
        }


        base.OnStartScreen(bundle);
    }
    
    public override void SetEventHandlers() {
       	Element elemReturn = HtmlElement.getElementByAttribute("id", "RegisterReturn");
        if(elemReturn != null) elemReturn.OnClick += OnClickReturn;

        elemReturn = HtmlElement.getElementByAttribute("id", "RegisterSubmit");
        if(elemReturn != null) elemReturn.OnClick += OnClickRegisterSubmit;
        
        elemRegisterName = HtmlElement.getElementByAttribute("id", "RegisterName");
        if(elemRegisterName != null) elemRegisterName.OnClick += OnClickRegisterName;
        
        elemRegisterPassword = HtmlElement.getElementByAttribute("id", "RegisterPassword");
        if(elemRegisterPassword != null) elemRegisterPassword.OnClick += OnClickRegisterPassword;
        
        elemRegisterNickName = HtmlElement.getElementByAttribute("id", "RegisterNickName");
        if(elemRegisterNickName != null) elemRegisterNickName.OnClick += OnClickRegisterNickName;

        elemReturn = HtmlElement.getElementByAttribute("id", "RedirectToLogon");
        if(elemReturn != null) elemReturn.OnClick += OnClickRedirectToLogon;
        
    }
    
    /// <summary>
    /// Returns dataBundle to the calling screen through SetScreenResult instead of the normal
    /// return path.
    /// </summary>
    private void OnClickRedirectToLogon(UIEvent uiEvent){
        SetScreenResult(dataBundle);
    }
    
    /// <summary>
    /// The field is cleared only while it still holds its hint, so clicking it again keeps what the
    /// user typed.
    /// </summary>
    private void OnClickRegisterNickName(UIEvent uiEvent){
        if(elemRegisterNickName.value == registerNickNameHint){
            elemRegisterNickName.value = "";
            elemRegisterNickName.className = "search-text-input";
        }
    }
    
    private void OnClickRegisterPassword(UIEvent uiEvent){
        if(elemRegisterPassword.value == registerPasswordHint){
            elemRegisterPassword.value = "";
            elemRegisterPassword.className = "search-text-input";
            elemRegisterPassword["type"] = "password";
        }
    }
    
    private void OnClickRegisterName(UIEvent uiEvent){
        if(elemRegisterName.value == registerNameHint){
            elemRegisterName.value = "";
            elemRegisterName.className = "search-text-input";
        }
    }
    
    private void OnClickRegisterSubmit(UIEvent uiEvent){
        
        String registerUserName = elemRegisterName.value;
        String registerPassword = elemRegisterPassword.value;
        String nickName = elemRegisterNickName.value;
        
        // A field the user never touched still holds its hint, so it is rejected the same way as
        // an empty one.
        if(string.IsNullOrEmpty(registerUserName) || registerUserName == registerNameHint){
            ToolbarRoot.Instance.ToastMessageShow(
                string.Format(
                    PowerUI.UI.Variables["FieldRequiredTemplate"], 
                    PowerUI.UI.Variables["LogonName"]
                )
            );
            return;
        }
        
        if(string.IsNullOrEmpty(registerPassword) || registerPassword == registerPasswordHint){
            ToolbarRoot.Instance.ToastMessageShow(
                string.Format(
                    PowerUI.UI.Variables["FieldRequiredTemplate"], 
                    PowerUI.UI.Variables["LogonPassword"]
                )
            );
            return;
        }
        
        if(string.IsNullOrEmpty(nickName) || nickName == registerNickNameHint){
            ToolbarRoot.Instance.ToastMessageShow(
                string.Format(
                    PowerUI.UI.Variables["FieldRequiredTemplate"], 
                    PowerUI.UI.Variables["NickName"]
                )
            );
            return;
        }
        
        // A name containing "@", such as "a@b", is checked as an email address. Any other name
        // must match the user-name pattern.
        if(!registerUserName.Contains("@")){
            if(!ValidationHelper.UserName.ValidationRegex.IsMatch(registerUserName)){
                ToolbarRoot.Instance.ToastMessageShow(
                    ValidationHelper.UserName.ValidationMessage
                );
                return;
            }
        }
        else{
            if(!ValidationHelper.IsEmailAddressValid(registerUserName)){
                ToolbarRoot.Instance.ToastMessageShow(
                    PowerUI.UI.Variables["InvalidEmail"]
                );
                return;
            } 
        }
        
        if(!ValidationHelper.Password.ValidationRegex.IsMatch(registerPassword)){
            ToolbarRoot.Instance.ToastMessageShow(
                ValidationHelper.Password.ValidationMessage
            );
            return;
        }
        
        if(!ValidationHelper.NickName.ValidationRegex.IsMatch(nickName)){
            ToolbarRoot.Instance.ToastMessageShow(
                ValidationHelper.NickName.ValidationMessage
            );
            return;
        }
        
        // The loading dialog stays visible until OnRegisterResponse hides it on failure, or until
        // OnClickReturn hides it.
        BaseUI.SwitchLoadingMsgBoxDialog(true);
        
        // SendRegisterRequest takes no arguments, so the credentials are stored here before the
        // call.
        StaticConfig.LogonID = registerUserName;
        StaticConfig.LogonPassword = registerPassword;
        StaticConfig.CurUserFullName = nickName;
        ToolbarRoot.Instance.MainActivityLogic.SendRegisterRequest();
    }
    
    public override void OnScreenResult(ScreenBundle bundle){
        if(isDebugging)
            LogUtil.D(TAG, "OnScreenResult() entered.");
        
        base.OnScreenResult(bundle);
    }
    
    
    #region Register Commumication;
    public void OnRegisterResponse(string result, string msg){
        if(result != ConstantData.ACTION_RESULT_OK){
            BaseUI.SwitchLoadingMsgBoxDialog(false);
            
            // On failure, the play-user credentials replace the values stored before the request.
            StaticConfig.LogonID = StaticConfig.PlayUserLogonID; 
            StaticConfig.LogonPassword = StaticConfig.PlayUserLogonPassword; 
            StaticConfig.CurUserFullName = PowerUI.UI.Variables["PlayUserName"]; 
            
            ToolbarRoot.Instance.PopAlertDialog(
                PowerUI.UI.Variables["FriendlyHint"], 
                msg, 
                delegate(int selectedIndex){
                    
                }, 
                new string[]{
                    PowerUI.UI.Variables["Ensure"]
                }, 
                null, 
                true);
            return;
        }
        
        // A successful registration goes straight on to a logon request.
        ToolbarRoot.Instance.MainActivityLogic.SendLogonRequest(TelneNex.LogonType.RegisterLogon);
	}
    #endregion;
    
    public override void OnClickReturn(UIEvent uiEvent){
      	// Hides the loading dialog, which a submit in progress may have left open.
      	base.OnClickReturn(uiEvent);
        BaseUI.SwitchLoadingMsgBoxDialog(false);
    }
}
