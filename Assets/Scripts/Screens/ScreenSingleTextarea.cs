/*
 * Drives a one-field text screen used for two tasks chosen by EnterPlayCommand: sending a message
 * to customer service, or entering an intro before uploading a recorded song. SetEventHandlers
 * looks up the elements and has to run before OnStartScreen, which fills in the title and puts a
 * hint into the textarea. msgHint is shared by the start, click and submit code, so a textarea
 * that still holds the hint counts as empty. A customer service submit waits for
 * OnDownloadDataResponse, while an intro submit starts the upload and moves straight to the
 * progress screen.
 */
using System;
using System.IO;
using UnityEngine;
using PowerUI;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;
using MelbeRel.Mobile.DB;

public class ScreenSingleTextarea : ScreenBase
{
	new public const string TAG = "ScreenSingleTextarea";
	
	/// <summary>
	/// Stays null until SetEventHandlers finds it, and OnStartScreen skips all hint setup while it
	/// is null.
	/// </summary>
	private Element elemMsg;
	private Element elemTitle;
	private string msgHint;
	private string msgItemText;

	public ScreenSingleTextarea(string elementId, ScreenPage parent)
		: base(elementId, parent)
	{
		currentScreen = ScreenPage.SingleTextarea;
	}

	public override void OnStartScreen(ScreenBundle bundle)
	{
		if (isDebugging) LogUtil.D(TAG, "OnStartScreen() entered.");
		base.OnStartScreen (bundle);

		if (elemMsg != null)
		{
			// The command is read after base.OnStartScreen has run. Any other command leaves the
			// title unchanged and msgItemText as it was on the previous start, which is null at
			// first.
			switch (EnterPlayCommand)
			{
			case ScreenCommand.StartContactToCSR:
				msgItemText = UI.Variables["CSRMsg"];
				elemTitle.innerHTML = UI.Variables["ContactCSR"];
				break;
			case ScreenCommand.StartInputShareSongIntro:
				msgItemText = UI.Variables["Intro"];
				elemTitle.innerHTML = UI.Variables["InputIntro"];
				break;
			}

			// Placeholder shown in the textarea. OnClickTextarea and the submit handler compare
			// against this same string, so it has to be stored before the user can click.
			msgHint = string.Format(UI.Variables["InputHintTemplate"], msgItemText);
			elemMsg.value = msgHint;
			elemMsg.className = "search-text-hint";
		}
	}

	public override void SetEventHandlers()
	{
		Element element = HtmlElement.getElementByAttribute("id", "SingleTextareaReturn");
		if (element != null)
		{
			element.OnClick += new PowerUI.EventHandler(OnClickReturn);
		}
		
		element = HtmlElement.getElementByAttribute("id", "SingleTextareaSubmit");
		if (element != null)
		{
			element.OnClick += new PowerUI.EventHandler(OnClickSingleTextareaSubmit);
		}

		elemMsg = HtmlElement.getElementByAttribute("id", "SingleTextareaMsg");
		if (elemMsg != null)
		{
			elemMsg.OnClick += new PowerUI.EventHandler(OnClickTextarea);
		}

		elemTitle = HtmlElement.getElementByAttribute("id", "SingleTextareaTitle");
	}

	private void OnClickTextarea(UIEvent uiEvent)
	{
		// Only the hint is cleared, so clicking again after typing keeps the user's text.
		if (elemMsg.value == msgHint)
		{
			elemMsg.value = string.Empty;
			elemMsg.className = "search-text-input";
		}
	}

	private void OnClickSingleTextareaSubmit(UIEvent uiEvent)
	{
		string msg = elemMsg.value;
		// Text equal to the hint counts as no input, so a user who types exactly the hint is
		// refused too.
		if (string.IsNullOrEmpty(msg) || msg == msgHint)
		{
			ToolbarRoot.Instance.ToastMessageShow(string.Format(UI.Variables["FieldRequiredTemplate"], msgItemText));
			return;
		}

		switch (EnterPlayCommand)
		{
		case ScreenCommand.StartContactToCSR:
			BaseUI.SwitchLoadingMsgBoxDialog(true);
			ToolbarRoot.Instance.MainActivityLogic.SendDownloadDataRequest(RequestType.ContactCustomerService, 0, 0, 0, msg);
			break;
		case ScreenCommand.StartInputShareSongIntro:
			Karaoke karaoke = null;
			// For this command dataBundle.CommandInt holds the karaoke id. The database is closed
			// before the record is used.
			using (SongDatabase db = new SongDatabase())
			{
				karaoke = db.KaraokeGetByKaraokeId(dataBundle.CommandInt);
			}
			
			// The audio path is stored relative to UnitySystemUtil.LocalFileDir and is joined into
			// a full path here. msg is sent as the intro.
			ToolbarRoot.Instance.MainActivityLogic.SendPostAudioRequest(karaoke.SongID,
			                                                            System.IO.Path.Combine(UnitySystemUtil.LocalFileDir, karaoke.AudioPath), 
			                                                            karaoke.ID, msg);
			
			StartScreen(ScreenPage.UploadProgress, new ScreenBundle { Command = ScreenCommand.StartUploadProgress, CommandInt = 0, CommandString = karaoke.SongName.EnsureLessThan(15) });
			break;
		}
	}

	public override void OnScreenResult (ScreenBundle bundle)
	{
		if (isDebugging) LogUtil.D(TAG, "OnScreenResult() entered.");
		base.OnScreenResult (bundle);
	}

	public override bool OnDownloadDataResponse(RequestType type, string result, int code, string msg)
	{
		if (isDebugging) { LogUtil.D(TAG, "OnDownloadDataResponse() entered with type={0}, result={1}, int code={2}.", type, result, code); }

		// The loading dialog is hidden before the type check, so a response of any type clears it.
		BaseUI.SwitchLoadingMsgBoxDialog(false);
		
		if (type != RequestType.ContactCustomerService)
		{
			if (isDebugging) { LogUtil.D(TAG, "OnDownloadDataResponse() IGNORED AS type({0}) != RequestType.SingleTextarea.", type); }
			return false;
		}
		
		ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"],
		                                    UI.Variables["ActionDone"],
		                                    delegate(int selectedIndex)
		                                    {
			// The screen hands back its bundle only after the user dismisses the alert.
			SetScreenResult(dataBundle);
		}, new string[] { UI.Variables["Ensure"] } );
		
		return true;
	}

	public override void OnClickReturn (UIEvent uiEvent)
	{
		base.OnClickReturn (uiEvent);
		// Hides the loading dialog in case the user leaves while a customer service request is
		// pending.
		BaseUI.SwitchLoadingMsgBoxDialog(false);
	}
}
