using System.Collections.Generic;
using System.Text.Json;

namespace MelbeRel.Mobile.Model
{
    // The game's request and answer format, written once here; the server stand-in (stubs/Server) compiles this file too.
    // A request: POST {MELBEREL_SERVER}/Api/{Type} with a ServerRequest as JSON (UTF-8); the answer: a ServerResponse as JSON.
    // Result is ConstantData.ACTION_RESULT_OK ("OK") or ACTION_RESULT_NO ("NO") with Msg telling why.

    /// <summary>A request of the game to its server.</summary>
    public class ServerRequest
    {
        /// <summary>Name of the RequestType.</summary>
        public string Type { get; set; }

        /// <summary>The user sending it (StaticConfig.LogonID/LogonPassword; the guest when nobody is logged on).</summary>
        public string LogonID { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }

        /// <summary>Integer arguments (page number, ids, counts).</summary>
        public int Int1 { get; set; }
        public int Int2 { get; set; }
        public int Int3 { get; set; }

        /// <summary>Text arguments (keyword, song name, singer, new password, message, nick name).</summary>
        public string Text1 { get; set; }
        public string Text2 { get; set; }

        /// <summary>Songs per page of a song list request.</summary>
        public int PageSize { get; set; }

        /// <summary>An uploaded file's name and bytes (base64 in JSON).</summary>
        public string FileName { get; set; }
        /// <summary>
        /// System.Text.Json writes a byte array as a base64 string, and a null array as JSON null.
        /// </summary>
        public byte[] FileData { get; set; }
    }

    /// <summary>A song as the server describes it.</summary>
    public class ServerSong
    {
        public int KaraokeID { get; set; }
        public int SongID { get; set; }
        public string Name { get; set; }
        public string NameEn { get; set; }
        public string SingerName { get; set; }
        public string SingerNameEn { get; set; }
        public int Lang { get; set; }
        public int Status { get; set; }
        public string DisplayUserName { get; set; }
        /// <summary>
        /// A long, matching Song.Size, which ShowInfoHelper.ToFileSize formats.
        /// </summary>
        public long Size { get; set; }
        public string Image { get; set; }
        public bool IsFree { get; set; }
        public bool HasComp { get; set; }
        /// <summary>
        /// An int on the wire. Song keeps the same value as a HintCompType.
        /// </summary>
        public int HintComp { get; set; }
        public string SongKey { get; set; }
        public int TapPerBar { get; set; }
        public int SectionCount { get; set; }
        public int SortIndex { get; set; }
    }

    /// <summary>One section of a song's note stream (see SongSection for the Streams format).</summary>
    public class ServerSection
    {
        public int KaraokeID { get; set; }
        public int SectionIndex { get; set; }
        public float StartTime { get; set; }
        public float Duration { get; set; }
        public string Lyrics { get; set; }
        public string Streams { get; set; }
    }

    /// <summary>The server's answer.</summary>
    public class ServerResponse
    {
        public string Result { get; set; }
        public int Code { get; set; }
        public string Msg { get; set; }
        /// <summary>Total count of a list (all songs for a song list).</summary>
        public int Total { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Left null when the answer has no such property, so readers must check for null before
        /// using these lists.
        /// </summary>
        public List<ServerSong> Songs { get; set; }
        public List<ServerSection> Sections { get; set; }
    }

    public static class ServerMessage
    {
        public const string ApiPath = "/Api/";

        /// <summary>
        /// With default options, property names are written exactly as declared (for example
        /// "KaraokeID") and matched case-sensitively when read. Renaming a property therefore
        /// changes the format on both sides.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions();

        public static string ToJson<T>(T value)
        {
            return JsonSerializer.Serialize(value, options);
        }

        public static T FromJson<T>(string json)
        {
            // Returns null for the JSON text "null". Malformed JSON throws JsonException, and a
            // null string throws ArgumentNullException.
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
