/*
 * Lets the user pick a theme colour from blocks of class piano-theme-block and keeps the choice in
 * PlayerPrefs under the key Theme. Each block carries its colour in a color attribute, and the
 * chosen block is marked by filling it with TickImgTemplate. selectedElement tracks the ticked
 * block so that a later click can move the tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PowerUI;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;

public class ScreenTheme : ScreenBase
{
	public const string TickImgTemplate = "<div class='piano-menutext-big'><div class='piano-theme-tick-img'></div></div>";

	public const string ThemeSetting = "Theme";
	public const string DefaultTheme = "#7233ff";

	private Element selectedElement;
	private string selectedTheme;

	public ScreenTheme(string elementId, ScreenPage parent) : base(elementId, parent)
	{
		currentScreen = ScreenPage.Theme;
	}

	public override void OnStartScreen(ScreenBundle bundle)
	{
		// When nothing has been saved, the default is used, so the block whose color attribute is
		// #7233ff gets the tick.
		selectedTheme = UnityEngine.PlayerPrefs.GetString(ThemeSetting, DefaultTheme);
		selectedElement = HtmlElement.getElementByAttribute("color", selectedTheme);
		if (selectedElement != null)
		{
			selectedElement.innerHTML = TickImgTemplate;
		}
	}

	public override void SetEventHandlers()
	{
		Element element = HtmlElement.getElementByAttribute("id", "ThemeReturn");
		if (element != null)
		{
			element.OnClick += new PowerUI.EventHandler(OnClickReturn);
		}
		
		SetEventHandlers4ThemeBlock();
	}

	public void SetEventHandlers4ThemeBlock()
	{
		List<Element> elemList = HtmlElement.getElementsWithProperty("class", "piano-theme-block");
		if (elemList == null) { return; }
		
		int count = 0;
		Element elem = null;
		
		count = elemList.Count;
		for (int i = 0; i < count; ++i)
		{
			elem = elemList[i];
			elem.OnClick += new PowerUI.EventHandler(OnClickThemeBlock);
		}
	}
	
	private void OnClickThemeBlock (UIEvent uiEvent)
	{
		Element targetElem = uiEvent.target;
		// An empty block is one that is not yet ticked, so clicking the ticked block does nothing.
		// Otherwise the tick moves from selectedElement to the target, and the target's colour is
		// saved.
		if (string.IsNullOrEmpty(targetElem.innerHTML))
		{
			targetElem.innerHTML = TickImgTemplate;
			if (selectedElement != null)
			{
				selectedElement.innerHTML = string.Empty;
			}
			selectedElement = targetElem;
			UnityEngine.PlayerPrefs.SetString(ThemeSetting, targetElem["color"]);
		}
	}
}
