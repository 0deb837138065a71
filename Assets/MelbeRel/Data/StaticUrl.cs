using System;

namespace MelbeRel.Mobile.DB
{
    /// <summary>Pages of the server the game opens or shares.</summary>
    public static class StaticUrl
    {
        private static string Base
        {
            // Read on every call, so a change of server applies to the next URL. A trailing '/' in
            // it would give "//" in every URL.
            get { return ConstantData.GetServerUrl(); }
        }

        /// <summary>The note page (full notes) of a song.</summary>
        public static string GetUrlNoteImg(int songId)
        {
            return string.Format("{0}/Songs/Notes/{1}", Base, songId);
        }

        /// <summary>Page asking friends to want a song.</summary>
        public static string GetUrlShareToWeChat(int karaokeId, string deviceId, int type)
        {
            // A null deviceId becomes empty, and the value is escaped for the query string.
            return string.Format("{0}/Share/Song/{1}?device={2}&type={3}", Base, karaokeId, Uri.EscapeDataString(deviceId ?? string.Empty), type);
        }

        /// <summary>Page of an uploaded recording.</summary>
        public static string GetUrlShareKaraoke(int uploadedKaraokeId)
        {
            return string.Format("{0}/Share/Karaoke/{1}", Base, uploadedKaraokeId);
        }

        public static string UrlOfThumbnailImg
        {
            get { return Base + "/Content/thumbnail.png"; }
        }

        public static string UrlShareSongScore
        {
            get { return Base + "/Share/Score"; }
        }
    }
}
