using System.Text;

using PowerUI;
using UnityEngine;
using MelbeRel.Common;
using Melberel.Mobile;
using MelbeRel.Mobile.Enums;
using Melberel.Mobile.Util;
/// <summary>
/// Params of language.
/// </summary>
public class ScreenLanguage : ScreenDataList
{
    #region Const and readonly values

    /// <summary>
    /// Tag passed to LogUtil for this screen's debug lines.
    /// </summary>
    public new const string TAG = "ScreenLanguage";

    /// <summary>
    /// Setting key.
    /// 和C#程序中共用一份配置文件.
    /// </summary>
    public const string LanguageSetting = "Language";
    #endregion

    #region Fields

    /// <summary>
    /// 当前选中行对应的对象.
    /// </summary>
    private Element selectedElement;

    /// <summary>
    /// Languages. en & cn.
    /// </summary>
    private string[][] languages;

    /// <summary>
    /// 选择的语言.
    /// </summary>
    private string selectedLanguage;

    /// <summary>
    /// 是否已经修改了语言.
    /// </summary>
    public static bool IsLanguageChanged;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenLanguage"/> class.
    /// 初始化Language控件.
    /// </summary>
    /// <param name='elementId'>
    /// Element identifier.
    /// </param>
    /// <param name='parent'>
    /// Parent.
    /// </param>
    public ScreenLanguage(string elementId, ScreenPage parent)
      : base(elementId, parent)
    {
        currentScreen = ScreenPage.Language;

        dataListId = "LanguageDataList";
        pullUpToRefreshId = "LanguagePullUpToRefresh";
        pullDownToRefreshId = "LanguagePullDownToRefresh";

        IsConstantContent = false;
    }

    /// <summary>
    /// Raises the panel show event.
    /// </summary>
    /// <param name="bundle"></param>
    public override void OnStartScreen(ScreenBundle bundle)
    {
        selectedLanguage = UI.Language;
        // Reset on every open, so it is true only when a different row has been picked during this
        // visit.
        IsLanguageChanged = false;
        // Each entry is { code, label }. The code is compared with UI.Language and saved to
        // PlayerPrefs, and the label is what the row shows. The array order gives the row ids used
        // in DoClickListviewRow.
        if (languages == null)
        {
            languages = new string[][]
            {
                new string[] { "cn", "简体中文" },
                new string[] { "en", "English" },
            };
        }

        // GetDataListHtml reads both languages and selectedLanguage, so both are set before the
        // base start runs.
        base.OnStartScreen(bundle);

        // The tick image exists only after the rows are rendered. Its parent is kept because that
        // is the column the click handler clears, matching what it stores itself.
        selectedElement = HtmlElement.getElementByAttribute("class", "listview-tick-img");

        if (selectedElement != null)
        {
            selectedElement = selectedElement.parentNode;
        }
    }

    /// <summary>
    /// Sets the fast tap.
    /// </summary>
    public override void SetEventHandlers()
    {
        Element elem = HtmlElement.getElementByAttribute("id", "LanguageReturn");
        if (elem != null)
        {
            elem.OnClick += OnClickReturn;
        }
    }

    /// <summary>
    /// 获取列表的html结构体.
    /// </summary>
    /// <returns></returns>
    protected override string GetDataListHtml()
    {
        if(isDebugging)
        {
            LogUtil.D(TAG, "GetDataListHtml() ENTERED.");
        }
        
        // Row index i becomes the rowid that DoClickListviewRow uses to index languages.
        int numberOfData = languages.Length;
        StringBuilder sbInnerHtml = new StringBuilder(200);
        string lang = string.Empty;
        string tick = string.Empty;
        for (int i = 0; i < numberOfData; i++)
        {
            lang = languages[i][1];
            if(languages[i][0] == selectedLanguage)
            {
                //画一个选中标志图片
                tick = tickImgTemplate; 
            }
            else
            {
                tick = string.Empty;
            }
            // Template arguments are {0} label, {1} row index and {2} tick markup, which is empty
            // for rows that are not selected.
            sbInnerHtml.AppendFormat(dataListRowSimpleHtmlTemplate, lang, i, tick);
        }
        
        return sbInnerHtml.ToString();
    }

    /// <summary>
    /// 处理点击记录行的回调方法.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="rowid">Rowid.</param>
    protected override void DoClickListviewRow(Element target, int rowid, bool isKid)
    {
        if (target == null)
        {
            return;
        }

        Element elementImage = target.getElementByAttribute("class", "listview-carat-r-column");
        if (elementImage == null)
        {
            return;
        }

        // 是否点击了前一次选中的对象.
        if(string.IsNullOrEmpty(elementImage.innerHTML))
        {
            // Check to restore the last time selected element ...
            if (selectedElement != null)
            {
                // Clear the old tick so only one row shows it.
                selectedElement.innerHTML = string.Empty;
            }

            // Set the new element an focus element.
            elementImage.innerHTML = tickImgTemplate;
            selectedElement = elementImage;

            // Modify the language and save it into setting...
            string language = languages[rowid][0];
            UI.Language = language;
            // Persisted so the choice is read back on a later start.
            PlayerPrefs.SetString(ScreenLanguage.LanguageSetting, language);
            IsLanguageChanged = true;
            // Any code other than "cn" maps to English.
            if (language == "cn")
            {
                UnitySystemUtil.Language = LanguageCode.Mandarin;
            }
            else
            {
                UnitySystemUtil.Language = LanguageCode.English;
            }

            // Hint texts are rebuilt so they use the newly chosen language.
            ScreenBaseProgress.SetHintMsgs();
        }
    }
}
