/*
 * Collects a song name and an optional singer name and runs a two-step request. It first searches
 * for the song, and it files a song request only if the search leaves no songs. Both inputs use
 * their hint text as a placeholder that is cleared on the first click and treated as empty on
 * submit. isProcessing blocks a second submit from the moment the search is sent until
 * OnStartScreen or the song request reply resets it. The outcome goes back to the caller in
 * dataBundle.CommandInt: SearchSong when matches exist, or SingerSearch after a song request.
 */
using System;
using UnityEngine;
using PowerUI;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;

public class ScreenSongRequest : ScreenBase
{
	new public const string TAG = "ScreenSongRequest";

	private Element elemSongName;
	private Element elemSingerName;
	
	private string songName;
	private string singerName;
	/// <summary>
	/// Set when the search is sent. The path where the search finds songs does not clear it, so in
	/// that case only the next OnStartScreen resets it.
	/// </summary>
	private bool isProcessing = false;

	public ScreenSongRequest(string elementId, ScreenPage parent)
		: base(elementId, parent)
	{
		currentScreen = ScreenPage.SongRequest;
	}

	public override void OnStartScreen(ScreenBundle bundle)
	{
		if (isDebugging) LogUtil.D(TAG, "OnStartScreen() entered.");
		if (elemSongName != null)
		{
			elemSongName.value = UI.Variables["InputSongName"];
			elemSongName.className = "search-text-hint";
		}

		if (elemSingerName != null)
		{
			elemSingerName.value = UI.Variables["InputSingerName"];
			elemSingerName.className = "search-text-hint";
		}

		// Hints are restored before base.OnStartScreen, so each visit starts with both fields
		// showing their hints.
		base.OnStartScreen (bundle);
		isProcessing = false;
	}

	public override void SetEventHandlers()
	{
		Element element = HtmlElement.getElementByAttribute("id", "SongRequestReturn");
		if (element != null)
		{
			element.OnClick += new PowerUI.EventHandler(OnClickReturn);
		}
		
		element = HtmlElement.getElementByAttribute("id", "SongRequestSubmit");
		if (element != null)
		{
			element.OnClick += new PowerUI.EventHandler(OnClickSongRequestSubmit);
		}

		elemSongName = HtmlElement.getElementByAttribute("id", "SongName");
		if (elemSongName != null)
		{
			elemSongName.value = UI.Variables["InputSongName"];
			elemSongName.OnClick += new PowerUI.EventHandler(OnClickSongName);
		}
		
		elemSingerName = HtmlElement.getElementByAttribute("id", "SingerName");
		if (elemSingerName != null)
		{
			elemSingerName.value = UI.Variables["InputSingerName"];
			elemSingerName.OnClick += new PowerUI.EventHandler(OnClickSingerName);
		}
	}

	private void OnClickSingerName(UIEvent uiEvent)
	{
		if (elemSingerName.value == UI.Variables["InputSingerName"])
		{
			elemSingerName.value = string.Empty;
			elemSingerName.className = "search-text-input";
		}
	}
	
	private void OnClickSongName(UIEvent uiEvent)
	{
		if (elemSongName.value == UI.Variables["InputSongName"])
		{
			elemSongName.value = string.Empty;
			elemSongName.className = "search-text-input";
		}
	}

	private void OnClickSongRequestSubmit(UIEvent uiEvent)
	{
		if (isProcessing)
		{
			ToolbarRoot.Instance.ToastMessageShow(UI.Variables["PleaseWait"]);
			return; 
		}

		if (string.IsNullOrEmpty(elemSongName.value) || elemSongName.value == UI.Variables["InputSongName"])
		{
			ToolbarRoot.Instance.ToastMessageShow(UI.Variables["SongNameRequired"]);
			return;
		}
		
		songName = elemSongName.value;
		singerName = elemSingerName.value;
		// The singer field is optional, so its hint is replaced with an empty string instead of
		// being sent.
		if (singerName == UI.Variables["InputSingerName"])
		{
			singerName = string.Empty;
		}

		// Only the song name goes into the search. singerName is kept in its field for the
		// follow-up song request.
		ToolbarRoot.Instance.MainActivityLogic.SendDownloadDataRequest(RequestType.SearchSong, 1, 0, 0, songName);
		isProcessing = true;

		BaseUI.SwitchLoadingMsgBoxDialog(true);
	}

	public override void OnScreenResult (ScreenBundle bundle)
	{
		if (isDebugging) LogUtil.D(TAG, "OnScreenResult() entered.");
		base.OnScreenResult (bundle);
	}

	public override void SetScreenResult (ScreenBundle bundle)
	{
		base.SetScreenResult (bundle);
		// Hides the loading dialog on every result hand-back. This covers the search-found path,
		// where OnDownloadDataResponse does not hide it itself.
		BaseUI.SwitchLoadingMsgBoxDialog(false);
	}

	public override bool OnDownloadDataResponse(RequestType type, string result, int code, string msg)
	{
		if (isDebugging) { LogUtil.D(TAG, "OnDownloadDataResponse() entered with type={0}, result={1}, int code={2}.", type, result, code); }

		if (type == RequestType.SearchSong)
		{
			// The choice is made by StaticData.BufferSongs. For example, if the search leaves 3
			// songs, the screen returns straight to the caller with CommandInt = SearchSong and no
			// song request is sent.
			if (StaticData.BufferSongs != null && StaticData.BufferSongs.Count > 0)
			{
				if (isDebugging) { LogUtil.D(TAG, "OnDownloadDataResponse() Got SearchSong result."); }
				dataBundle.CommandInt = (int)RequestType.SearchSong;
				SetScreenResult(dataBundle);
				
			}
			else
			{
				// No match: the spinner stays up and the chain continues with a SongRequest that
				// uses the saved names. Its reply comes back into this same method.
				ToolbarRoot.Instance.MainActivityLogic.SendDownloadDataRequest(RequestType.SongRequest, 1, 0, 0, songName, singerName);
			}
			
			return true;
		}
		
		if (type != RequestType.SongRequest)
		{
			if (isDebugging) { LogUtil.D(TAG, "OnDownloadDataResponse() IGNORED AS type({0}) != RequestType.SongRequest.", type); }
			return false;
		}

		// End of the chain: a new submit is allowed again and the spinner is removed before the
		// alert appears.
		isProcessing = false;
		BaseUI.SwitchLoadingMsgBoxDialog(false);
		
		
		ToolbarRoot.Instance.PopAlertDialog(UI.Variables["YourSongRequestSubmitted"], null,
		                                    delegate(int selectedIndex)
		                                    {
			dataBundle.CommandInt = (int)RequestType.SingerSearch;
			SetScreenResult(dataBundle);
		}, new string[] { UI.Variables["Ensure"] }, null, false, true);
		
		return true;
	}
}
