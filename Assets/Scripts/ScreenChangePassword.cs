/*
 * Change-password form with three fields. Each field shows a hint as its value until tapped, when
 * it is cleared and becomes a password input. Submit checks the fields in order and stops at the
 * first failure with a toast, then sends a ChangePassword request behind a loading dialog. The
 * response closes that dialog, and on OK it stores the new password and returns from the screen
 * after confirmation.
 */
using Melberel.Mobile.Util;
using Melberel.Mobile.Logic;
using MelbeRel.Mobile.Model;
using PowerUI;

/// <summary>
/// Change password activity.
/// </summary>
public class ScreenChangePassword : ScreenBase {
	public const string TAG = "ScreenChangePassword";
	
	private Element elemPasswordOld;
	private Element elemPasswordNew;
	private Element elemPasswordConfirm;
	
	/// <summary>
	/// A field whose value equals its hint counts as untouched, both when clearing on tap and when
	/// checking on submit.
	/// </summary>
	private string passwordOldHint;
	private string passwordNewHint;
	private string passwordConfirmHint;
	/// <summary>
	/// Kept in a field because the response handler needs it once the request returns.
	/// </summary>
	private string newPassword;
	
	public ScreenChangePassword(string elementId, ScreenPage parent) : base(elementId, parent) {
		currentScreen = ScreenPage.ChangePassword;
	}
	
	public override void OnStartScreen(ScreenBundle bundle) {
		if (isDebugging) {
			LogUtil.D(TAG, "OnStartScreen() entered.");
		}
		
		if (elemPasswordOld != null) {
			passwordOldHint = string.Format(UI.Variables["InputHintTemplate"], UI.Variables["OldPassword"]);
			// Plain text so the hint is readable rather than masked; restarting the screen
			// replaces any earlier input with the hints.
			elemPasswordOld["type"] = "text";
			elemPasswordOld.value = passwordOldHint;
			elemPasswordOld.className = "search-text-hint";
		}
		if (elemPasswordNew != null) {
			passwordNewHint = string.Format(UI.Variables["InputHintTemplate"], UI.Variables["NewPassword"]);
			elemPasswordNew["type"] = "text";
			elemPasswordNew.value = passwordNewHint;
			elemPasswordNew.className = "search-text-hint";
		}
		if (elemPasswordConfirm != null) {
			passwordConfirmHint = string.Format(UI.Variables["InputHintTemplate"], UI.Variables["ConfirmPassword"]);
			elemPasswordConfirm["type"] = "text";
			elemPasswordConfirm.value = passwordConfirmHint;
			elemPasswordConfirm.className = "search-text-hint";
		}
		 
		base.OnStartScreen(bundle);
	}

	/// <summary>
	/// Each element is optional; a missing one simply gets no handler.
	/// </summary>
	public override void SetEventHandlers() {
		Element elem = HtmlElement.getElementByAttribute("id", "ChangePasswordReturn");
		if(elem != null){
      elem.OnClick += OnClickReturn;
		}
		
		elem = HtmlElement.getElementByAttribute("id", "ChangePasswordSubmit");
		if(elem != null){
			elem.OnClick += OnClickChangePasswordSubmit;
		}
		
		elemPasswordOld = HtmlElement.getElementByAttribute("id", "ChangePasswordOld");
		if(elemPasswordOld != null) {
      elemPasswordOld.OnClick += OnClickChangePasswordOld;
		}
		
		elemPasswordNew = HtmlElement.getElementByAttribute("id", "ChangePasswordNew");
		if(elemPasswordNew != null) {
      elemPasswordNew.OnClick += OnClickChangePasswordNew;
		}
		
		elemPasswordConfirm = HtmlElement.getElementByAttribute("id", "ChangePasswordConfirm");
		if(elemPasswordConfirm != null) {
      elemPasswordConfirm.OnClick += OnClickChangePasswordConfirm;
		}
	}

	private void OnClickChangePasswordConfirm(UIEvent uiEvent) {
		// Clears only while the hint is still showing, so tapping again keeps what the user typed.
		if (elemPasswordConfirm.value == passwordConfirmHint) {
			elemPasswordConfirm.value = string.Empty;
		  elemPasswordConfirm.className = "search-text-input";
			elemPasswordConfirm["type"] = "password";
		}
	}

	private void OnClickChangePasswordNew(UIEvent uiEvent) {
		if (elemPasswordNew.value == passwordNewHint) {
			elemPasswordNew.value = string.Empty;
		  elemPasswordNew.className = "search-text-input";
			elemPasswordNew["type"] = "password";
		}
	}

	private void OnClickChangePasswordOld(UIEvent uiEvent) {
		if (elemPasswordOld.value == passwordOldHint) {
			elemPasswordOld.value = string.Empty;
		  elemPasswordOld.className = "search-text-input";
			elemPasswordOld["type"] = "password";
		}
	}

	private void OnClickChangePasswordSubmit(UIEvent uiEvent) {
		string strOld = elemPasswordOld.value;
		newPassword = elemPasswordNew.value;
		string strConfirm = elemPasswordConfirm.value;
		
		if (string.IsNullOrEmpty(strOld) || strOld == passwordOldHint) {
		ToolbarRoot.Instance.ToastMessageShow(
		string.Format(UI.Variables["FieldRequiredTemplate"], UI.Variables["OldPassword"]), null);
			return;
		}
		
		if (string.IsNullOrEmpty(newPassword) || newPassword == passwordNewHint) {
			ToolbarRoot.Instance.ToastMessageShow(
			string.Format(UI.Variables["FieldRequiredTemplate"], UI.Variables["NewPassword"]), null);
			return;
		}
		
		if (string.IsNullOrEmpty(strConfirm) || strConfirm == passwordConfirmHint) {
	 		ToolbarRoot.Instance.ToastMessageShow(
			string.Format(UI.Variables["FieldRequiredTemplate"], UI.Variables["ConfirmPassword"]), null);
			return;
		}
		
		// Checked locally against the stored logon password before any request is sent.
		if (strOld != StaticConfig.LogonPassword) {
 			ToolbarRoot.Instance.ToastMessageShow(
		    UI.Variables["OldPasswordWrong"], null);
			return;
		}
		
		// The rule and its message both come from ValidationHelper.Password.
		if (!ValidationHelper.Password.ValidationRegex.IsMatch(newPassword)) {
		    ToolbarRoot.Instance.ToastMessageShow(ValidationHelper.Password.ValidationMessage, null);
			return;
		}
		
 		// The match check comes after the format check, so a badly formed new password reports the
 		// format message first.
 		if (newPassword != strConfirm) {
			ToolbarRoot.Instance.ToastMessageShow(
		    UI.Variables["NewPasswordNotMatched"], null);
			return;
		}

// The loading dialog stays until OnDownloadDataResponse or OnClickReturn hides it.
BaseUI.SwitchLoadingMsgBoxDialog(true);
ToolbarRoot.Instance.MainActivityLogic
		.SendDownloadDataRequest(RequestType.ChangePassword, 0, 0, 0, newPassword, strConfirm);
	}

public override void OnScreenResult(ScreenBundle bundle) {
     if(isDebugging) {
	   LogUtil.D(TAG, "OnScreenResult() entered.");
	 }
     
     base.OnScreenResult(bundle);
}

public override bool OnDownloadDataResponse(RequestType type, string result, int code, string msg) {
	if(isDebugging) {
	   LogUtil.D(TAG, "OnDownloadDataResponse() entered with type={0}, result={1}, int code={2}.", 
	             type, result, code);
	}
   
   // Hidden for every response, including types this screen ignores.
   BaseUI.SwitchLoadingMsgBoxDialog(false);
   
   if(type != RequestType.ChangePassword) {
    if(isDebugging) {
	   LogUtil.D(TAG, "OnDownloadDataResponse() IGNORED AS type({0}) != RequestType.ChangePassword.", 
	             type);
    }
	   return false;
   }
		
    // Any result other than the OK constant is shown to the user as the message.
    if (result != ConstantData.ACTION_RESULT_OK) {
    	ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], result,
		    delegate(int selectedIndex) {
		    }, new string[]{UI.Variables["Ensure"]});
			return false;
	} else {
		// Updated only after the server confirms, so the next old-password check uses the new
		// value.
		StaticConfig.LogonPassword = newPassword;
		ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["ActionDone"],
		    delegate(int selectedIndex) {
		    SetScreenResult(dataBundle);
		    }, new string[]{UI.Variables["Ensure"]});
		return true;
	}
} // End Function

public override void OnClickReturn (UIEvent uiEvent) {
	base.OnClickReturn(uiEvent);
	
	// Leaving the screen while a request is pending also hides its loading dialog.
	BaseUI.SwitchLoadingMsgBoxDialog(false);
}
}//End Class
