using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using EzMarket.WP7Tools.Tools;
using EzMarket.WP7Tools.XapTools;

namespace EzMarket.Tools
{
    /// <summary>
    /// Helpers the views share for packages, guids, the clipboard and the hand-over file that a
    /// second start of the program writes for the running one.
    /// </summary>
    public static class XapTools
    {
        private static readonly string HandOverFilePath = Path.Combine(Path.GetTempPath(), "EzMarket2.args");

        public static bool IsStringGuid(string text)
        {
            Guid guid;
            return !string.IsNullOrEmpty(text) && Guid.TryParse(text.Trim(), out guid);
        }

        /// <summary>
        /// The guid of an app page, "www.windowsphone.com/{locale}/apps/{guid}", with the prefix
        /// compared case-insensitively; null for any other page.
        /// </summary>
        public static string GetGuidFromZuneUrl(string path, string locale)
        {
            string prefix = string.Format("www.windowsphone.com/{0}/apps/", locale);
            if (path == null || !path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
            return path.Substring(prefix.Length).Split('/')[0];
        }

        /// <summary>
        /// The marketplace app with that guid, or null when the text is no guid.
        /// </summary>
        public static EzXap GetXapFromGuid(string guid)
        {
            if (!IsStringGuid(guid)) return null;
            return new EzXap(new Uri(string.Format(WP7Tools.Properties.Settings.Default.ItemURL, guid.Trim(), WP7Tools.Properties.Settings.Default.Locale)));
        }

        /// <summary>
        /// The file name from the format, {0} name, {1} version, {2} guid; without the guid the
        /// "_{2}" part is left out.
        /// </summary>
        public static string GetRenamedXapFileName(EzXap xap, string format, bool nameWithGuid)
        {
            if (!nameWithGuid) format = format.Replace("_{2}", "").Replace("{2}", "");
            return FileOperation.ClearName(string.Format(format, xap.AppName, xap.VersionOnZuneMarket, xap.AppGuid));
        }

        /// <summary>
        /// Renames the package file in its folder; a name that is taken gets a number.
        /// </summary>
        public static void RenameXap(EzXap xap, string format, bool nameWithGuid)
        {
            string folder = Path.GetDirectoryName(xap.FilePath);
            string name = GetRenamedXapFileName(xap, format, nameWithGuid);
            if (string.Equals(Path.GetFileName(xap.FilePath), name, StringComparison.OrdinalIgnoreCase)) return;
            string newPath = FileOperation.GetCorrectFilePath(Path.Combine(folder, name));
            File.Move(xap.FilePath, newPath);
            xap.FilePath = newPath;
        }

        /// <summary>
        /// Removes the items from the collection. The items are copied first, because removing
        /// from a shown list changes the selection they may come from.
        /// </summary>
        public static void RemoveCollectionInCollection(ObservableCollection<EzXap> collection, Collection<EzXap> items)
        {
            foreach (EzXap xap in items.ToList())
            {
                collection.Remove(xap);
            }
        }

        /// <summary>
        /// Adds every file under the folder and its subfolders; a missing folder adds nothing.
        /// </summary>
        public static void ListFiles(DirectoryInfo directory, List<string> filePathList)
        {
            if (!directory.Exists) return;
            filePathList.AddRange(directory.GetFiles().Select(f => f.FullName));
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                ListFiles(subDirectory, filePathList);
            }
        }

        public static void CopyObjectToClipBoard(object data)
        {
            Clipboard.SetDataObject(data ?? "", true);
        }

        public static bool TryToSaveStringToTempFile(string text)
        {
            try
            {
                File.WriteAllText(HandOverFilePath, text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The text a second start left; "" when there is none.
        /// </summary>
        public static string TryToReadStringFromTempFile()
        {
            try
            {
                return File.ReadAllText(HandOverFilePath);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The property path a search result column sorts by.
        /// </summary>
        public static string GridViewColumHeaderToXapModelPropertyName(object header)
        {
            switch (header as string)
            {
                case "应用名": return "AppProperties.AppName";
                case "开发商": return "AppProperties.Developer";
                case "星级": return "AppProperties.AppRatingStar";
                case "评价者": return "AppProperties.AppRatingCount";
                case "更新": return "AppProperties.UpdateTime";
                case "下载量": return "AppProperties.DownloadCount";
                case "尺寸": return "AppProperties.AppSize";
                case "市场": return "AppProperties.MarketType";
                case "Guid": return "AppGuid";
            }
            return header as string;
        }
    }
}
