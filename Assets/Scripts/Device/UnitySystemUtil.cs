using System.IO;
using UnityEngine;
using MelbeRel.Mobile.Enums;
using Melberel.Mobile.Interfaces;

namespace Melberel.Mobile.Util
{
    /// <summary>Device facts and local file places, all under Application.persistentDataPath.</summary>
    public static class UnitySystemUtil
    {
        private static bool languageSet;
        private static LanguageCode language;
        private static string localRecordWavFile;
        private static string localRecordMp3File;

        /// <summary>Language of the texts; until set, the one kept in PlayerPrefs "Language" ("en" or "cn").</summary>
        public static LanguageCode Language
        {
            get
            {
                // Until a value is assigned, every read goes back to PlayerPrefs. Any stored value
                // other than "en" reads as Mandarin.
                if (!languageSet)
                    return PlayerPrefs.GetString(ScreenLanguage.LanguageSetting, "cn") == "en" ? LanguageCode.English : LanguageCode.Mandarin;
                return language;
            }
            set
            {
                language = value;
                languageSet = true;
            }
        }

        public static string DeviceId
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        /// <summary>The data folder (created when missing).</summary>
        public static string LocalFileDir
        {
            get
            {
                string dir = Application.persistentDataPath;
                // This runs on every read and does nothing when the folder already exists.
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>The WAV the microphone records to.</summary>
        public static string LocalRecordWavFile
        {
            // Assigning null brings back the default file under the data folder.
            get { return localRecordWavFile ?? Path.Combine(LocalFileDir, "melbereltemp.wav"); }
            set { localRecordWavFile = value; }
        }

        /// <summary>The MP3 made from the recording.</summary>
        public static string LocalRecordMp3File
        {
            get { return localRecordMp3File ?? Path.Combine(LocalFileDir, "melbereltemp.mp3"); }
            set { localRecordMp3File = value; }
        }

        public static ISystemManager HostSystemManager { get; set; }

        /// <summary>
        /// Each internet check sets this from reachability at its start.
        /// </summary>
        public static bool IsMobileNetwork { get; set; }

        /// <summary>Result of the last internet check (SystemManager.TestInternetConnection).</summary>
        public static bool SavedNetworkStatus { get; set; }

        public static NetworkReachability NetworkType { get; set; }
    }
}
