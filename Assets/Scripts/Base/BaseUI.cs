using PowerUI;

namespace Melberel.Mobile.Util
{
    /// <summary>
    /// UI state and element helpers shared by the screens. The dialogs themselves belong to ToolbarRoot.
    /// </summary>
    public static class BaseUI
    {
        public const string ToastMessageId = "ToastMsg";
        public const string UsageHelpDlgId = "UsageHelpDlg";

        /// <summary>True while the alert dialog is shown.</summary>
        public static bool IsPopingUp {
            // Checked for null so it can be read before Awake or after OnDestroy; it is false
            // then.
            get { return ToolbarRoot.Instance != null && ToolbarRoot.Instance.IsPopUpOn(); }
        }

        /// <summary>Set when a list scrolled after a press, so the press is no click.</summary>
        public static bool IsScrollHappened { get; set; }

        /// <summary>State of the current press on a list row.</summary>
        public static PressStatus PressStatus { get; set; }

        /// <summary>The toast element (ScreenKaraoke moves it up while the lyrics show).</summary>
        public static Element DialogToastMessage {
            get { return GetElement(ToastMessageId); }
        }

        /// <summary>True while the usage help dialog is shown.</summary>
        public static bool IsShowingDialogUsage {
            get {
                Element dlg = GetElement(UsageHelpDlgId);
                // An empty display counts as hidden too, so an element whose display was never set
                // in code reads as not shown.
                return dlg != null && dlg.style.display != "none" && dlg.style.display != "";
            }
        }

        /// <summary>Called on every screen switch: a press or scroll does not carry over, unused assets are unloaded.</summary>
        public static void ResetResources()
        {
            PressStatus = PressStatus.Idle;
            IsScrollHappened = false;
            // The unloading is not waited for; it goes on after this returns.
            UnityEngine.Resources.UnloadUnusedAssets();
        }

        public static void ShowElementById(string id)
        {
            Element elem = GetElement(id);
            if (elem != null)
                elem.style.display = "block";
        }

        public static void HideElementById(string id)
        {
            Element elem = GetElement(id);
            if (elem != null)
                elem.style.display = "none";
        }

        public static void SwitchLoadingMsgBoxDialog(bool show)
        {
            if (ToolbarRoot.Instance != null)
                ToolbarRoot.Instance.SwitchLoadingMsgBox(show);
        }

        /// <summary>Hides the alert dialog without calling its callback (also usable as an html handler).</summary>
        public static void HidePopAlertDialog(UIEvent uiEvent)
        {
            if (ToolbarRoot.Instance != null)
                ToolbarRoot.Instance.HidePopAlertDialog();
        }

        /// <summary>
        /// The url of a song's image: a full url stays as it is, a server path is fetched from the file server; none gives "".
        /// </summary>
        public static string GetImageUrl(string localImage)
        {
            if (string.IsNullOrEmpty(localImage))
                return string.Empty;
            // Only these two schemes count as a full url; any other string is taken as a server
            // path.
            if (localImage.StartsWith("http://") || localImage.StartsWith("https://"))
                return localImage;
            return string.Format("http://{0}/{1}", ConstantData.GetFileServerHost(), localImage.TrimStart('/'));
        }

        public static Element GetElement(string id)
        {
            // Also null before the PowerUI document exists, so the show and hide helpers do
            // nothing then.
            if (string.IsNullOrEmpty(id) || UI.document == null)
                return null;
            return UI.document.getElementById(id);
        }
    }
}
