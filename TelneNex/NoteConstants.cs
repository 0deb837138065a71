/*
 * Renders numbered musical notes above lyric text as HTML, and holds URL-scheme names, path names
 * and query-parameter names for a web view, plus two small enums. NoteHelper builds two static
 * lookup tables on first use, each keyed by a single note character. NotesHtml maps a character to
 * an HTML fragment: a digit with dots above or below for the octave and a 'b' or '#' mark for a
 * lowered or raised note. NotesKeyNo maps a character to a key number that rises by one per
 * semitone and by 12 per octave. GetLyricsWithNotes splits a note string of up to three
 * characters, looks up each one, and fills a one-, two- or three-slot block above the lyric.
 * GetKeyIndexOfNote reads NotesKeyNo directly, so Initiate has to run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelneNex
{
    /// <summary>
    /// Four static arrays of note codes. The two letter arrays line up index by index with the
    /// lowered and raised note characters in NoteHelper's tables.
    /// </summary>
    public class NoteConstant
    {
        /// <summary>
        /// Low scale notes.
        /// </summary>
        public static string[] LowerNotes = new string[]
        {
            "*d","*e","*g","*a","*b",
            "*2","*3","*5","*6","*7",

            "*D","*E","*G",
            "*A","*B",

            "*x","*y",
            
            "*W","*Y","*Z"           
        };

        /// <summary>
        /// Higher scale notes.
        /// </summary>
        public static string[] HigherNotes = new string[]
        {
            "#c","#d","#f","#g","#a",
            "#1","#2","#4","#5","#6",

            "#C","#D","#F","#G",
            "#A","#w","#x",

            "#z","#W","#Y"
        };

        /// <summary>
        /// Each entry is a NotesHtml key drawn with a 'b' mark, in four octave groups of five: low,
        /// centre, high, highest. The entry at the same index in HigherLetter has the same
        /// NotesKeyNo value. For example, "h" (lowered 2) and "H" (raised 1) both map to 29.
        /// </summary>
        public static string[] LowerLetter = new string[]
        {
            "h","i","j","k","l",

            "m","n","o","p","q",

            "r","s","t","u","v",

            "(","[","{","<",";"
        };

        /// <summary>
        /// Each entry is a NotesHtml key drawn with a '#' mark. Index i pairs with LowerLetter[i],
        /// so ")" and "(" both give 65, and ":" and ";" both give 74.
        /// </summary>
        public static string[] HigherLetter = new string[]
        {
            "H","I","J","K","L",

            "M","N","O","P","Q",

            "R","S","T","U","V",

            ")","]","}",">",":"
        };
    }

    /// <summary>
    /// Plain string constants for the web view: scheme names, event path names and query-parameter
    /// keys. There are also two static strings, and both are computed once when the type is first
    /// initialised.
    /// </summary>
    public class WebViewConstant
    {
        /// <summary>
        /// The full scheme prefix, including the "://" separator.
        /// </summary>
        public const string Schema = "uniwebview://";

        /// <summary>
        /// All JavaScript called from iOS will beginning with same schema name to avoid conflicted.
        /// </summary>
        public const string SchemaMelbeRelName = "melberel";

        /// <summary>
        /// When UIWebView try to call a non exist method in Javascript, 
        /// IOS will call "app://null".
        /// To avoid such site, we use JavaScript to register 
        /// a function ("_app_null_") invalid method used.
        /// </summary>
        public const string SchemaInvalidJavascriptCall = "javascript:_{0}_{1}_();";

        /// <summary>
        /// Select book event.
        /// Query parameter:
        /// BookId = Selected book ID.
        /// </summary>
        public const string SelectBookPath = "sb";

        /// <summary>
        /// Select dictionary unit event.
        /// Query parameter:
        /// UnitId = Selected unit ID.
        /// </summary>
        public const string SelectDictUnitPath = "sdu";

        /// <summary>
        /// Redirect console output to application debug console.
        /// Query parameter:
        /// Message = Message content.
        /// </summary>
        public const string ConsoleReturn = "return";

        /// <summary>
        /// Audio record started by user.
        /// </summary>
        public const string RecordStart = "rstart";

        /// <summary>
        /// Audio record finish by user.
        /// </summary>
        public const string RecordStop = "rstop";

        /// <summary>
        /// Invoice user logon.
        /// Query parameter:
        /// ID Logon Status.
        /// 1    Success
        /// -1   Username/Password incorrect
        /// 0    Unknown error
        /// </summary>
        public const string Logon = "logon";

        /// <summary>
        /// Invoked when play TTS audio.
        /// Query parameter:
        /// Audio FilePath
        /// </summary>
        public const string PlayAudio = "pa";

        /// <summary>
        /// Invoked when play uploaded recorded audio.
        /// </summary>
        public const string UploadAudio = "ua";

        /// <summary>
        /// Invoked when play uploaded recorded audio.
        /// Query parameter:
        /// Audio FilePath
        /// </summary>
        public const string PlayRecordedFile = "pf";

        /// <summary>
        /// Dictionary query.
        /// Query parameter:
        /// AudioAccent
        ///              USAudio = 1,
        ///              UKAudio = 2
        /// Word            
        /// </summary>
        public const string SearchDictionary = "sd";

        /// <summary>
        /// Quit browser and back to book manage page.
        /// </summary>
        public const string QuitBrowser = "qb";

        /// <summary>
        /// Write browser log message to MelbeRel iOS application.
        /// Query Parameter:
        /// Message: Log message.
        /// </summary>
        public const string LogBrowserMessage = "lbm";

        /// <summary>
        /// Logout all Client user.
        /// </summary>
        public const string LogOut = "lt";

        /// <summary>
        /// Start process of downloading selected song for playing.
        /// Query Parameter:
        /// ActivityId
        /// More about downloading data, 
        /// refer to eacher section in \\doc\iOSWebView.docx.
        /// </summary>
        public const string DownloadSong = "ds";

        /// <summary>
        /// Book Id.
        /// </summary>
        public const string QueryParaBookId = "bi";

        /// <summary>
        /// Unit Id.
        /// </summary>
        public const string QueryParaUnitId = "ui";

        /// <summary>
        /// Sub-page to display.
        /// </summary>
        public const string QueryParaAction = "action";

        /// <summary>
        /// Chat Id.
        /// </summary>
        public const string QueryParaChatId = "ci";

        /// <summary>
        /// Login Id.
        /// </summary>
        public const string QueryParaLogonId = "li";

        /// <summary>
        /// File path.
        /// </summary>
        public const string QueryParaAudioPath = "ap";

        /// <summary>
        /// Activity Document Id
        /// </summary>
        public const string QueryParameter1 = "Parameter1";

        /// <summary>
        /// Activity Document End Action Id
        /// </summary>
        public const string QueryParameter2 = "Parameter2";

        /// <summary>
        /// Windows Browser End Page.
        /// </summary>
        public static string WindowsBrowserEndPage = string.Format("http://{0}/Notifications/BrowserEnd/", ConstantData.GetHost());

        /// <summary>
        /// Indicate that current page opened in RCWindow.
        /// </summary>
        public const string IFrameSrc = "__IFRAME_SRC__";

        public static string SchemaMelbeRel = string.Format("{0}://", SchemaMelbeRelName);
    }

    /// <summary>
    /// Static helper that turns note codes and lyric text into HTML. Every member is static, so the
    /// lookup tables and the scratch buffer are shared by all callers.
    /// </summary>
    public class NoteHelper
    {
        /// <summary>
        /// Tag string for this helper.
        /// </summary>
        private const string TAG = "NoteHelper";
        
        /// <summary>
        /// Optional outer wrapper used when isWrapped is true and isOn is true. Its {0} receives
        /// the whole rendered note-and-lyric block.
        /// </summary>
        protected const string lyricsWordOnTemplate = "<div class='ui-lyrics-word-on' >{0}</div>";
        /// <summary>
        /// Outer wrapper used when isWrapped is true and isOn is false, so the block is shown with
        /// the grey style.
        /// </summary>
        protected const string lyricsWordGreyTemplate = "<div class='ui-lyrics-word-grey' >{0}</div>";

        /// <summary>
        /// Digit with a colon above it, used for the highest octave. Each single-note template has
        /// one {0} slot, which receives a digit string when NotesHtml is built.
        /// </summary>
        protected const string highestTemplate = @"
                    <div class='ui-lyrics-word-note-tag-top'>:</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";

        /// <summary>
        /// Digit with one dot above it, used for the octave above the centre.
        /// </summary>
        protected const string highTemplate = @"
                    <div class='ui-lyrics-word-note-tag-top'>.</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";

        /// <summary>
        /// Plain digit with empty top and bottom tags, so it lines up with dotted notes. It is also
        /// used for "0", "-" and "X".
        /// </summary>
        protected const string centerTemplate = @"
                    <div class='ui-lyrics-word-note-tag-top'></div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";
        /// <summary>
        /// Digit with one dot below it, used for the octave below the centre.
        /// </summary>
        protected const string lowTemplate = @"
                    <div class='ui-lyrics-word-note-tag-top'></div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'>.</div>
        ";
        /// <summary>
        /// Digit with a colon below it. Only "8" and "9" use it.
        /// </summary>
        protected const string lowestTemplate = @"
                    <div class='ui-lyrics-word-note-tag-top'></div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'>:</div>
        ";
        /// <summary>
        /// Centre-octave digit with a 'b' in the top-left tag. This template and the ones after it
        /// add a top-left tag to the octave layouts.
        /// </summary>
        protected const string centerLowerTemplate = @"
                    <div class='ui-lyrics-word-note-tag-topleft'>b</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";
        /// <summary>
        /// Centre-octave digit with a '#' in the top-left tag.
        /// </summary>
        protected const string centerHigherTemplate = @"
                    <div class='ui-lyrics-word-note-tag-topleft'>#</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";
        /// <summary>
        /// Low-octave digit with a 'b' mark.
        /// </summary>
        protected const string lowLowerTemplate = @"
                    <div class='ui-lyrics-word-note-tag-topleft'>b</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'>.</div>
        ";
        /// <summary>
        /// Low-octave digit with a '#' mark.
        /// </summary>
        protected const string lowHigherTemplate = @"
                    <div class='ui-lyrics-word-note-tag-topleft'>#</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'>.</div>
        ";
        /// <summary>
        /// High-octave digit with a 'b' mark and one dot on top.
        /// </summary>
        protected const string highLowerTemplate = @"
                    <div class='ui-lyrics-word-note-tag-topleft'>b</div>
                    <div class='ui-lyrics-word-note-tag-top'>.</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";
        /// <summary>
        /// Highest-octave digit with a 'b' mark and a colon on top.
        /// </summary>
        protected const string highestLowerTemplate = @"
                    <div class='ui-lyrics-word-note-tag-topleft'>b</div>
                    <div class='ui-lyrics-word-note-tag-top'>:</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";
        /// <summary>
        /// High-octave digit with a '#' mark and one dot on top.
        /// </summary>
        protected const string highHigherTemplate = @"
                    <div class='ui-lyrics-word-note-tag-topleft'>#</div>
                    <div class='ui-lyrics-word-note-tag-top'>.</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";
        /// <summary>
        /// Highest-octave digit with a '#' mark and a colon on top.
        /// </summary>
        protected const string highestHigherTemplate = @"
                    <div class='ui-lyrics-word-note-tag-topleft'>#</div>
                    <div class='ui-lyrics-word-note-tag-top'>:</div>
                    <div class='ui-lyrics-word-note'>{0}</div>
                    <div class='ui-lyrics-word-note-tag-bottom'></div>
        ";

        /// <summary>
        /// Block for three note characters. Slots {0} to {2} take the note fragments in string
        /// order, {3} takes the lyric and {4} takes the CSS class for the text.
        /// </summary>
        protected const string note3Template = @"
        <div class='ui-lyrics-note3-block'>
            <div class='ui-lyrics-note-triple'>
                {0}
            </div>
            <div class='ui-lyrics-note-triple'>
                {1}
            </div>
            <div class='ui-lyrics-note-triple'>
                {2}
            </div>
        </div>
        <div class='{4}'>{3}</div>
    ";

        /// <summary>
        /// Two-note block. The lyric moves to {2} and the class to {3}, so the argument order
        /// differs from the three-note template.
        /// </summary>
        protected const string note2Template = @"
        <div class='ui-lyrics-note2-block'>
            <div class='ui-lyrics-note-double'>
                {0}
            </div>
            <div class='ui-lyrics-note-double'>
                {1}
            </div>
        </div>
        <div class='{3}'>{2}</div>";

        /// <summary>
        /// One-note block. It is also used with an empty note slot when there is no note or the
        /// note is rejected, so the lyric keeps the same layout.
        /// </summary>
        protected const string note1Template = @"
        <div class='ui-lyrics-note1-block'>
        {0}
        </div>
        <div class='{2}'>{1}</div>";

        /// <summary>
        /// Scratch buffer reused by every call to GetLyricsWithNotes, holding one fragment per note
        /// character. Entries beyond the current note count keep values from earlier calls, but
        /// they are never read, because the template chosen uses only notesCount slots.
        /// </summary>
        private static string[] NoteStrArr = new string[3];

        /// <summary>
        /// CSS class for lyric text when isSmallText is false.
        /// </summary>
        protected const string cssTextNormal = "ui-lyrics-word-text";
        /// <summary>
        /// CSS class for lyric text when isSmallText is true.
        /// </summary>
        protected const string cssTextSmall = "ui-lyrics-word-text-small";

        /// <summary>
        /// Note character to HTML fragment. It is null until InitiateNotesHtml runs.
        /// </summary>
        public static Dictionary<string, string> NotesHtml;
        /// <summary>
        /// Note character to semitone key number. It is null until InitiateNotesNo runs, and
        /// GetKeyIndexOfNote reads it without checking.
        /// </summary>
        public static Dictionary<string, int> NotesKeyNo;
        /// <summary>
        /// Song key name to the same key-number scale as NotesKeyNo, filled in the same call.
        /// </summary>
        public static Dictionary<string, int> SongKeyKeyNo;

        /// <summary>
        /// Builds both tables. Each builder returns early if its table already exists, so repeated
        /// calls do no work.
        /// </summary>
        public static void Initiate()
        {
            // Init notes HTML mapper.
            InitiateNotesHtml();

            // Init notes key mapper and song key mapper.
            InitiateNotesNo();
        }

        /// <summary>
        /// Fills SongKeyKeyNo and NotesKeyNo together. Dictionary.Add throws on a duplicate key, so
        /// every key listed must be distinct.
        /// </summary>
        public static void InitiateNotesNo()
        {
            // Only NotesKeyNo is tested. Because both tables are assigned in this one call, a
            // non-null NotesKeyNo means SongKeyKeyNo is already built.
            if (NotesKeyNo != null)
            {
                return;
            }

            // The key names run from C = 40 to B = 51, one per semitone. A raised name and the
            // lowered name of the next letter share a number: "#C" and "bD" are both 41. C = 40
            // matches note "1" below.
            SongKeyKeyNo = new Dictionary<string, int>();
            SongKeyKeyNo.Add("C", 40);
            SongKeyKeyNo.Add("#C", 41);
            SongKeyKeyNo.Add("bD", 41);
            SongKeyKeyNo.Add("D", 42);
            SongKeyKeyNo.Add("#D", 43);
            SongKeyKeyNo.Add("bE", 43);
            SongKeyKeyNo.Add("E", 44);
            SongKeyKeyNo.Add("F", 45);
            SongKeyKeyNo.Add("#F", 46);
            SongKeyKeyNo.Add("bG", 46);
            SongKeyKeyNo.Add("G", 47);
            SongKeyKeyNo.Add("#G", 48);
            SongKeyKeyNo.Add("bA", 48);
            SongKeyKeyNo.Add("A", 49);
            SongKeyKeyNo.Add("#A", 50);
            SongKeyKeyNo.Add("bB", 50);
            SongKeyKeyNo.Add("B", 51);

            // Numbers step by one per semitone. The same degree one octave apart differs by 12:
            // "c" is 28, "1" is 40, "C" is 52 and "w" is 64.
            NotesKeyNo = new Dictionary<string, int>();
            // The two lowest entries continue the scale downward: "a" is 37, so the lowest 6 is 37
            // - 12 = 25, and the lowest 7 is 39 - 12 = 27.
            NotesKeyNo.Add("8", 25);
            NotesKeyNo.Add("9", 27);

            // Low octave. A lowered key and its paired raised key share one number, such as "h"
            // and "H" at 29, which sits between "c" at 28 and "d" at 30.
            NotesKeyNo.Add("c", 28);
            NotesKeyNo.Add("h", 29);
            NotesKeyNo.Add("H", 29);
            NotesKeyNo.Add("d", 30);

            NotesKeyNo.Add("i", 31);
            NotesKeyNo.Add("I", 31);
            NotesKeyNo.Add("e", 32);

            NotesKeyNo.Add("f", 33);
            NotesKeyNo.Add("j", 34);
            NotesKeyNo.Add("J", 34);
            NotesKeyNo.Add("g", 35);

            NotesKeyNo.Add("k", 36);
            NotesKeyNo.Add("K", 36);
            NotesKeyNo.Add("a", 37);

            NotesKeyNo.Add("l", 38);
            NotesKeyNo.Add("L", 38);
            NotesKeyNo.Add("b", 39);

            // Centre octave starting at 40. This matches SongKeyKeyNo "C", so a note's key number
            // can be compared with a song key on one scale.
            NotesKeyNo.Add("1", 40);
            NotesKeyNo.Add("m", 41);
            NotesKeyNo.Add("M", 41);
            NotesKeyNo.Add("2", 42);

            NotesKeyNo.Add("n", 43);
            NotesKeyNo.Add("N", 43);
            NotesKeyNo.Add("3", 44);

            NotesKeyNo.Add("4", 45);
            NotesKeyNo.Add("o", 46);
            NotesKeyNo.Add("O", 46);
            NotesKeyNo.Add("5", 47);

            NotesKeyNo.Add("p", 48);
            NotesKeyNo.Add("P", 48);
            NotesKeyNo.Add("6", 49);

            NotesKeyNo.Add("q", 50);
            NotesKeyNo.Add("Q", 50);
            NotesKeyNo.Add("7", 51);

            // High octave, 52 to 63.
            NotesKeyNo.Add("C", 52);
            NotesKeyNo.Add("r", 53);
            NotesKeyNo.Add("R", 53);
            NotesKeyNo.Add("D", 54);

            NotesKeyNo.Add("s", 55);
            NotesKeyNo.Add("S", 55);
            NotesKeyNo.Add("E", 56);

            NotesKeyNo.Add("F", 57);
            NotesKeyNo.Add("t", 58);
            NotesKeyNo.Add("T", 58);
            NotesKeyNo.Add("G", 59);

            NotesKeyNo.Add("u", 60);
            NotesKeyNo.Add("U", 60);
            NotesKeyNo.Add("A", 61);

            NotesKeyNo.Add("v", 62);
            NotesKeyNo.Add("V", 62);
            NotesKeyNo.Add("B", 63);

            // Highest octave, 64 to 75. The bracket pairs ( ), [ ], { }, < > and ; : are the
            // lowered and raised notes in this range.
            NotesKeyNo.Add("w", 64);
            NotesKeyNo.Add("(", 65);
            NotesKeyNo.Add(")", 65);
            NotesKeyNo.Add("x", 66);

            NotesKeyNo.Add("[", 67);
            NotesKeyNo.Add("]", 67);
            NotesKeyNo.Add("y", 68);

            NotesKeyNo.Add("z", 69);
            NotesKeyNo.Add("{", 70);
            NotesKeyNo.Add("}", 70);
            NotesKeyNo.Add("W", 71);

            NotesKeyNo.Add("<", 72);
            NotesKeyNo.Add(">", 72);
            NotesKeyNo.Add("Y", 73);

            NotesKeyNo.Add(";", 74);
            NotesKeyNo.Add(":", 74);
            NotesKeyNo.Add("Z", 75);
        }

        /// <summary>
        /// Pre-formats every fragment once, so rendering only needs dictionary lookups. Keys are
        /// case-sensitive: "c" is low 1, while "C" is high 1.
        /// </summary>
        public static void InitiateNotesHtml()
        {
            // Returns early when the table already exists, which stops the Add calls below from
            // throwing on duplicate keys.
            if (NotesHtml != null)
            {
                return;
            }

            NotesHtml = new Dictionary<string, string>();

            // Only 6 and 7 exist in the lowest octave, under the keys "8" and "9".
            NotesHtml.Add("8", string.Format(lowestTemplate, "6"));
            NotesHtml.Add("9", string.Format(lowestTemplate, "7"));

            // Lowercase letters c to b give the low octave. The digit shown is the scale degree,
            // not the key character.
            NotesHtml.Add("c", string.Format(lowTemplate, "1"));
            NotesHtml.Add("d", string.Format(lowTemplate, "2"));
            NotesHtml.Add("e", string.Format(lowTemplate, "3"));
            NotesHtml.Add("f", string.Format(lowTemplate, "4"));
            NotesHtml.Add("g", string.Format(lowTemplate, "5"));
            NotesHtml.Add("a", string.Format(lowTemplate, "6"));
            NotesHtml.Add("b", string.Format(lowTemplate, "7"));

            // Digit characters stand for the centre octave and draw themselves unchanged.
            NotesHtml.Add("1", string.Format(centerTemplate, "1"));
            NotesHtml.Add("2", string.Format(centerTemplate, "2"));
            NotesHtml.Add("3", string.Format(centerTemplate, "3"));
            NotesHtml.Add("4", string.Format(centerTemplate, "4"));
            NotesHtml.Add("5", string.Format(centerTemplate, "5"));
            NotesHtml.Add("6", string.Format(centerTemplate, "6"));
            NotesHtml.Add("7", string.Format(centerTemplate, "7"));

            // Uppercase letters C to B give the high octave with a single dot on top.
            NotesHtml.Add("C", string.Format(highTemplate, "1"));
            NotesHtml.Add("D", string.Format(highTemplate, "2"));
            NotesHtml.Add("E", string.Format(highTemplate, "3"));
            NotesHtml.Add("F", string.Format(highTemplate, "4"));
            NotesHtml.Add("G", string.Format(highTemplate, "5"));
            NotesHtml.Add("A", string.Format(highTemplate, "6"));
            NotesHtml.Add("B", string.Format(highTemplate, "7"));

            // The highest octave uses "w", "x", "y", "z", "W", "Y" and "Z" for degrees 1 to 7.
            NotesHtml.Add("w", string.Format(highestTemplate, "1"));
            NotesHtml.Add("x", string.Format(highestTemplate, "2"));
            NotesHtml.Add("y", string.Format(highestTemplate, "3"));
            NotesHtml.Add("z", string.Format(highestTemplate, "4"));
            NotesHtml.Add("W", string.Format(highestTemplate, "5"));
            NotesHtml.Add("Y", string.Format(highestTemplate, "6"));
            NotesHtml.Add("Z", string.Format(highestTemplate, "7"));

            // Three non-note symbols drawn in the centre layout. NotesKeyNo has no entries for
            // them, so GetKeyIndexOfNote returns -1 for these characters.
            NotesHtml.Add("0", string.Format(centerTemplate, "0"));
            NotesHtml.Add("-", string.Format(centerTemplate, "-"));
            NotesHtml.Add("X", string.Format(centerTemplate, "X"));

            //////////////////////////////////////////////////////////////
            //// The scale notes
            //////////////////////////////////////////////////////////////
            NotesHtml.Add("h", string.Format(lowLowerTemplate, "2"));
            // Lowered notes use only degrees 2, 3, 5, 6 and 7. For example, "i" draws a 'b' over 3
            // below the line.
            NotesHtml.Add("i", string.Format(lowLowerTemplate, "3"));
            NotesHtml.Add("j", string.Format(lowLowerTemplate, "5"));
            NotesHtml.Add("k", string.Format(lowLowerTemplate, "6"));
            NotesHtml.Add("l", string.Format(lowLowerTemplate, "7"));

            // Centre-octave lowered notes with the 'b' mark.
            NotesHtml.Add("m", string.Format(centerLowerTemplate, "2"));
            NotesHtml.Add("n", string.Format(centerLowerTemplate, "3"));
            NotesHtml.Add("o", string.Format(centerLowerTemplate, "5"));
            NotesHtml.Add("p", string.Format(centerLowerTemplate, "6"));
            NotesHtml.Add("q", string.Format(centerLowerTemplate, "7"));

            // High-octave lowered notes, with a 'b' mark and one dot.
            NotesHtml.Add("r", string.Format(highLowerTemplate, "2"));
            NotesHtml.Add("s", string.Format(highLowerTemplate, "3"));
            NotesHtml.Add("t", string.Format(highLowerTemplate, "5"));
            NotesHtml.Add("u", string.Format(highLowerTemplate, "6"));
            NotesHtml.Add("v", string.Format(highLowerTemplate, "7"));

            // Highest-octave lowered notes, keyed by the opening bracket characters.
            NotesHtml.Add("(", string.Format(highestLowerTemplate, "2"));
            NotesHtml.Add("[", string.Format(highestLowerTemplate, "3"));
            NotesHtml.Add("{", string.Format(highestLowerTemplate, "5"));
            NotesHtml.Add("<", string.Format(highestLowerTemplate, "6"));
            NotesHtml.Add(";", string.Format(highestLowerTemplate, "7"));

            // Raised notes use degrees 1, 2, 4, 5 and 6. Each raised note shares a key number with
            // the lowered note one degree above it, as with "H" (#1) and "h" (b2).
            NotesHtml.Add("H", string.Format(lowHigherTemplate, "1"));
            NotesHtml.Add("I", string.Format(lowHigherTemplate, "2"));
            NotesHtml.Add("J", string.Format(lowHigherTemplate, "4"));
            NotesHtml.Add("K", string.Format(lowHigherTemplate, "5"));
            NotesHtml.Add("L", string.Format(lowHigherTemplate, "6"));

            // Centre-octave raised notes with the '#' mark.
            NotesHtml.Add("M", string.Format(centerHigherTemplate, "1"));
            NotesHtml.Add("N", string.Format(centerHigherTemplate, "2"));
            NotesHtml.Add("O", string.Format(centerHigherTemplate, "4"));
            NotesHtml.Add("P", string.Format(centerHigherTemplate, "5"));
            NotesHtml.Add("Q", string.Format(centerHigherTemplate, "6"));

            // High-octave raised notes, with a '#' mark and one dot.
            NotesHtml.Add("R", string.Format(highHigherTemplate, "1"));
            NotesHtml.Add("S", string.Format(highHigherTemplate, "2"));
            NotesHtml.Add("T", string.Format(highHigherTemplate, "4"));
            NotesHtml.Add("U", string.Format(highHigherTemplate, "5"));
            NotesHtml.Add("V", string.Format(highHigherTemplate, "6"));

            // Highest-octave raised notes, keyed by the closing bracket characters.
            NotesHtml.Add(")", string.Format(highestHigherTemplate, "1"));
            NotesHtml.Add("]", string.Format(highestHigherTemplate, "2"));
            NotesHtml.Add("}", string.Format(highestHigherTemplate, "4"));
            NotesHtml.Add(">", string.Format(highestHigherTemplate, "5"));
            NotesHtml.Add(":", string.Format(highestHigherTemplate, "6"));
            //////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Get keyIndex from Note music and keyOffset. 
        /// </summary>
        /// <param name="note"></param>
        /// <param name="keyOffset"></param>
        /// <returns></returns>
        public static int GetKeyIndexOfNote(string note, int keyOffset)
        {
            // A null or empty note gives -1 before the table is read.
            if (string.IsNullOrEmpty(note))
            {
                // -1 marks "no key" for callers.
                return -1;
            }
            // A character with no key number gives -1, including "0", "-", "X" and multi-character
            // strings. NotesKeyNo must already be built here, because this method does not call
            // Initiate.
            if (!NotesKeyNo.ContainsKey(note))
            {
                return -1;
            }
            // Adds the offset and subtracts one. For example, note "5" (47) with keyOffset 3 gives
            // 47 + 3 - 1 = 49.
            return NotesKeyNo[note] + keyOffset - 1;
        }

        /// <summary>
        /// Returns the HTML for one lyric word with its notes. The note string has one character
        /// per note, and only counts of 0 to 3 are drawn. withNote false skips notes entirely;
        /// isWrapped adds the on or grey outer div.
        /// </summary>
        public static string GetLyricsWithNotes(bool withNote, 
            string note, 
            string lyrics, 
            bool isOn, 
            bool isSmallText,
            bool isWrapped)
        {
            // Only when both inputs are empty does the result become empty. A note with empty
            // lyrics still renders, with an empty text div.
            if (string.IsNullOrEmpty(lyrics) && string.IsNullOrEmpty(note))
            {
                return string.Empty;
            }

            // Lazy setup checks NotesHtml only. Initiate builds both tables, so GetKeyIndexOfNote
            // also works after the first call here.
            if (NotesHtml == null)
            {
                Initiate();
            }

            int notesCount = 0;
            if (!string.IsNullOrEmpty(note))
            {
                // The note count is the raw character length, with no check that each character is
                // a known key.
                notesCount = note.Length;
            }

            // With "{0}" as the outer format, the inner block passes through unchanged when
            // isWrapped is false.
            string templatePlaceHolder = "{0}";
            if (isWrapped)
            {
                templatePlaceHolder = isOn ? lyricsWordOnTemplate : lyricsWordGreyTemplate;
            }

            string textStyle = isSmallText ? cssTextSmall : cssTextNormal;

            // If no note is need, will return only lyrics.
            if (!withNote)
            {
                // Returns the lyric alone, still in the optional wrapper. A null lyric formats as
                // empty text under string.Format.
                return string.Format(templatePlaceHolder, lyrics);
            }

            if (notesCount == 0)
            {
                // There are no notes, so an empty one-note block keeps the lyric at the same
                // height as words that have notes.
                return string.Format(templatePlaceHolder, string.Format(note1Template, string.Empty, lyrics, textStyle));
            }

            string noteHtml = string.Empty;
            if (notesCount == 1)
            {
                // A single character is looked up directly, and an unknown character leaves the
                // note slot blank.
                if (NotesHtml.ContainsKey(note))
                {
                    noteHtml = NotesHtml[note];
                }
                else
                {
                    noteHtml = string.Empty;
                }
                return string.Format(templatePlaceHolder, string.Format(note1Template, noteHtml, lyrics, textStyle));
            }

            // If notes more than 3, it will be regard as unknown note.
            if (notesCount > 3)
            {
                // Four or more characters are treated as unreadable. The lyric is drawn with an
                // empty note block instead of partial notes.
                return string.Format(templatePlaceHolder, string.Format(note1Template, string.Empty, lyrics, textStyle));
            }

            // Each character of a two- or three-character note is looked up separately into the
            // shared buffer. For example, "1C" fills slot 0 with centre 1 and slot 1 with high 1.
            char[] chars = note.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                noteHtml = chars[i].ToString();
                if (NotesHtml.ContainsKey(noteHtml))
                {
                    NoteStrArr[i] = NotesHtml[noteHtml];
                }
                else
                {
                    NoteStrArr[i] = string.Empty;
                }
            }

            GC.SuppressFinalize(chars);
            chars = null;

            // Two characters use the two-slot template, so only buffer entries 0 and 1 are read.
            if (notesCount == 2)
            {
                return string.Format(templatePlaceHolder,
                    string.Format(note2Template, NoteStrArr[0], NoteStrArr[1], lyrics, textStyle));
            }

            // Only a count of three reaches here. The lyric and the text class fill slots {3} and
            // {4} of the three-note template.
            return string.Format(templatePlaceHolder,
                        string.Format(note3Template, NoteStrArr[0], NoteStrArr[1], NoteStrArr[2], lyrics, textStyle));
        }
    }

    /// <summary>
    /// Numbered from 1, so the enum's default value of 0 is not a named member. The numbers match
    /// the AudioAccent values listed for SearchDictionary.
    /// </summary>
    public enum AudioAccentType
    {
        /// <summary>
        /// Value 1.
        /// </summary>
        USAudio = 1,
        /// <summary>
        /// Value 2.
        /// </summary>
        UKAudio = 2
    }

    /// <summary>
    /// Also numbered from 1, so an unset field of this type (0) matches none of the members.
    /// </summary>
    public enum DownloadDataType
    {
        /// <summary>
        /// Value 1.
        /// </summary>
        Initiate = 1,
        /// <summary>
        /// Value 2.
        /// </summary>
        OnlyRetrieve = 2,
        /// <summary>
        /// Value 3.
        /// </summary>
        Unknown = 3
    }  
}
