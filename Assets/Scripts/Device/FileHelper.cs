using System.IO;

namespace MelbeRel.Mobile.Utilities
{
    /// <summary>Small file operations.</summary>
    public static class FileHelper
    {
        /// <summary>Deletes the file when it exists.</summary>
        public static void Delete(string path)
        {
            // A null, empty or missing path is skipped without error.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                File.Delete(path);
        }

        /// <summary>Writes data to path (its folder is created), replacing what was there.</summary>
        public static void SaveFileBinary(byte[] data, string path)
        {
            string dir = Path.GetDirectoryName(path);
            // A bare file name has no folder, so nothing is created.
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            // Null data writes an empty file.
            File.WriteAllBytes(path, data ?? new byte[0]);
        }
    }
}
