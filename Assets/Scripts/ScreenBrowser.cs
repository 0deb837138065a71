/*
 * Static text page with a title and a body. For the about-us command it fills both from UI
 * variables and reapplies line breaking to each paragraph in the body. SetEventHandlers looks up
 * the element references and must run before OnStartScreen writes to them.
 */
using Melberel.Mobile.Util;
using UnityEngine;
using Melberel.Mobile.Logic;
using PowerUI;

/// <summary>
/// About us activity.
/// </summary>
public class ScreenBrowser : ScreenBase {
	public const string TAG = "ScreenBrowser";
	
    private Element browserTitleElem;
    private Element browserInfoElem;
    private ScreenCommand screenCommand;
	
	public ScreenBrowser(string elementId, ScreenPage parent) : base(elementId, parent) {
		currentScreen = ScreenPage.Browser;
	}

	public static ScreenBrowser Instance {
		// Looks up the shared instance in the Controls registry by page key.
		get { return (ScreenBrowser)Controls[ScreenPage.Browser]; }
	}

	public override void OnStartScreen(ScreenBundle bundle) {
		if (isDebugging) {
			LogUtil.D(TAG, "OnStartScreen() entered.");
		}
		screenCommand = bundle.Command;
	
	// Other commands leave whatever content was shown before.
	switch (screenCommand) {
	case ScreenCommand.StartBrowserAboutUs:
    browserTitleElem.innerHTML = UI.Variables["AboutUs"];
    browserInfoElem.innerHTML = UI.Variables["AboutUsDetail"];
   
	
	// Paragraphs come from the newly set HTML, so line breaking runs after innerHTML is replaced.
	var ps = browserInfoElem.getElementsByTagName("p");
	for (int i = 0, len = ps.Count; i < len; i++) {
		ps[i].LineBreaking();
	}
		break;
 	}
 	
		base.OnStartScreen(bundle);
	}

public override void SetEventHandlers() {
	Element elem = HtmlElement.getElementByAttribute("id", "BrowserReturn");
	if(elem != null){
    elem.OnClick += OnClickReturn;
	}
	
	browserTitleElem = HtmlElement.getElementByAttribute("id", "BrowserTitle");
    browserInfoElem = HtmlElement.getElementByAttribute("id", "BrowserInfo");
}

public override void OnClickReturn (UIEvent uiEvent) {
	base.OnClickReturn(uiEvent);
}
}//End Class
