using System;
using System.IO;
using System.Linq;

namespace EzMarket.WP7Tools.Tools
{
    /// <summary>
    /// File name and path helpers for the packages and the image cache.
    /// </summary>
    public static class FileOperation
    {
        /// <summary>
        /// Removes every character a file name can't hold, so "a:b/c?" gives "abc".
        /// </summary>
        public static string ClearName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(name.Where(c => !invalid.Contains(c)).ToArray()).Trim();
        }

        /// <summary>
        /// Creates the folder of the path and returns the full path of the file. An existing file
        /// keeps its place: the path then gets " (1)", " (2)"... before its extension.
        /// </summary>
        public static string GetCorrectFilePath(string filePath)
        {
            string fullPath = Path.GetFullPath(filePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
            string folder = Path.GetDirectoryName(fullPath);
            Directory.CreateDirectory(folder);
            string name = Path.GetFileNameWithoutExtension(fullPath);
            string extension = Path.GetExtension(fullPath);
            string result = fullPath;
            for (int i = 1; File.Exists(result); i++)
            {
                result = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, extension));
            }
            return result;
        }

        /// <summary>
        /// Deletes the file; a missing or locked file gives false instead of an exception.
        /// </summary>
        public static bool TryDeleteFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath)) return false;
                File.Delete(filePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
