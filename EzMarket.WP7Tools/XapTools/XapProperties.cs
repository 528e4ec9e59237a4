using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ionic.Zip;

namespace EzMarket.WP7Tools.XapTools
{
    /// <summary>
    /// What the lists show of a package, read from its WMAppManifest.xml or from the marketplace
    /// catalog. It holds no WPF type, so it works on the package file and the catalog's XML alone.
    /// </summary>
    public class XapProperties
    {
        public enum AppIconSize
        {
            Size64,
            H173
        }

        public const string ManifestName = "WMAppManifest.xml";
        /// <summary>
        /// The HubType bit that lists an app in the phone's settings.
        /// </summary>
        public const long SettingsHubType = 0x10000000;

        public static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        public static readonly XNamespace Catalog = "http://schemas.zune.net/catalog/apps/2008/02";

        public string ProductID { get; set; }
        public string AppName { get; set; }
        public string Version { get; set; }
        public string Developer { get; set; }
        public string Description { get; set; }
        public string Genre { get; set; }
        /// <summary>
        /// The folder the package goes to under the download folder.
        /// </summary>
        public string Category { get; set; }
        public string IconPath { get; set; }
        public string BackgroundImagePath { get; set; }
        public bool IsResumable { get; set; }
        public bool IsInSetting { get; set; }
        public bool Is32Bit { get; set; }
        public bool HasBigIcon { get; set; }

        public string AppRatingStar { get; set; }
        public long AppRatingCount { get; set; }
        public string UpdateTime { get; set; }
        public long DownloadCount { get; set; }
        public string AppSizeString { get; set; }
        /// <summary>
        /// The size in bytes, which the size column sorts by.
        /// </summary>
        public long AppSize { get; set; }
        public string MarketType { get; set; }
        public string DownloadUrl { get; set; }
        public string ImageId { get; set; }
        public List<string> ScreenshotIds { get; set; }

        public XapProperties()
        {
            ScreenshotIds = new List<string>();
        }

        #region Package file
        /// <summary>
        /// Reads the manifest of a .xap. A file that is no zip throws ZipException.
        /// </summary>
        public static XapProperties FromXapFile(string xapPath)
        {
            XapProperties properties;
            using (ZipFile zip = ZipFile.Read(xapPath))
            {
                ZipEntry entry = zip[ManifestName];
                if (entry == null) throw new ZipException(ManifestName + " 不存在");
                using (var stream = entry.OpenReader())
                {
                    properties = FromManifest(XDocument.Load(stream));
                }
            }
            properties.AppSize = new FileInfo(xapPath).Length;
            properties.AppSizeString = FormatSize(properties.AppSize);
            return properties;
        }

        public static XapProperties FromManifest(XDocument manifest)
        {
            XElement app = Find(manifest.Root, "App");
            XElement task = Find(app, "DefaultTask");
            XElement background = Find(app, "BackgroundImageURI");
            var properties = new XapProperties
            {
                ProductID = NormalizeGuid((string)app.Attribute("ProductID")),
                AppName = (string)app.Attribute("Title"),
                Version = (string)app.Attribute("Version"),
                Developer = (string)app.Attribute("Publisher") ?? (string)app.Attribute("Author"),
                Description = (string)app.Attribute("Description"),
                Genre = (string)app.Attribute("Genre"),
                IconPath = Find(app, "IconPath") == null ? null : Find(app, "IconPath").Value.Trim(),
                BackgroundImagePath = background == null ? null : background.Value.Trim(),
                IsResumable = task != null && (string)task.Attribute("ActivationPolicy") == "Resume",
                Is32Bit = (string)app.Attribute("BitsPerPixel") == "32",
                IsInSetting = (ReadHubType(app) & SettingsHubType) != 0,
            };
            properties.HasBigIcon = !string.IsNullOrEmpty(properties.BackgroundImagePath);
            properties.Category = properties.Genre == "apps.games" ? "games" : "apps";
            return properties;
        }

        /// <summary>
        /// Writes the four flags into the manifest. A big icon without a tile image gets
        /// Background.png; turning it off empties the tile image.
        /// </summary>
        public static void WriteFlags(XDocument manifest, bool resumable, bool inSetting, bool bits32, bool bigIcon)
        {
            XElement app = Find(manifest.Root, "App");
            XElement task = Find(app, "DefaultTask");
            if (task != null) task.SetAttributeValue("ActivationPolicy", resumable ? "Resume" : null);
            app.SetAttributeValue("BitsPerPixel", bits32 ? "32" : null);
            long hubType = inSetting ? ReadHubType(app) | SettingsHubType : ReadHubType(app) & ~SettingsHubType;
            app.SetAttributeValue("HubType", hubType == 0 ? null : hubType.ToString(CultureInfo.InvariantCulture));
            XElement background = Find(app, "BackgroundImageURI");
            if (background != null)
            {
                if (!bigIcon) background.Value = "";
                else if (background.Value.Trim() == "") background.Value = "Background.png";
            }
        }

        /// <summary>
        /// The bytes of one file in the package, or null when it holds no such file.
        /// </summary>
        public static byte[] ReadFile(string xapPath, string entryName)
        {
            if (string.IsNullOrEmpty(entryName)) return null;
            using (ZipFile zip = ZipFile.Read(xapPath))
            {
                ZipEntry entry = zip[entryName.Replace('\\', '/')];
                if (entry == null) return null;
                using (var stream = new MemoryStream())
                {
                    entry.Extract(stream);
                    return stream.ToArray();
                }
            }
        }

        private static long ReadHubType(XElement app)
        {
            long hubType;
            return long.TryParse((string)app.Attribute("HubType"), out hubType) ? hubType : 0;
        }

        private static XElement Find(XElement parent, string localName)
        {
            return parent.Name.LocalName == localName ? parent : parent.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
        }
        #endregion

        #region Catalog
        /// <summary>
        /// One app of the catalog: an entry of a search feed, or the root of an item document.
        /// </summary>
        public static XapProperties FromCatalogEntry(XElement entry)
        {
            XElement category = entry.Elements(Catalog + "categories").Elements(Catalog + "category").FirstOrDefault();
            var properties = new XapProperties
            {
                ProductID = NormalizeGuid((string)entry.Element(Atom + "id")),
                AppName = (string)entry.Element(Atom + "title"),
                Description = (string)entry.Element(Atom + "content"),
                Version = (string)entry.Element(Catalog + "version"),
                Developer = (string)entry.Elements(Catalog + "publisher").Elements(Catalog + "name").FirstOrDefault(),
                Category = category == null ? "apps" : (string)category.Element(Catalog + "title"),
                AppRatingStar = FormatRating((string)entry.Element(Catalog + "averageUserRating")),
                AppRatingCount = ReadCount(entry.Element(Catalog + "userRatingCount")),
                DownloadCount = ReadCount(entry.Element(Catalog + "downloadCount")),
                MarketType = (string)entry.Element(Catalog + "store"),
                DownloadUrl = (string)entry.Element(Catalog + "url"),
                ImageId = NormalizeGuid((string)entry.Elements(Catalog + "image").Elements(Catalog + "id").FirstOrDefault()),
                ScreenshotIds = entry.Elements(Catalog + "screenshots").Elements(Catalog + "screenshot")
                    .Select(s => NormalizeGuid((string)s.Element(Catalog + "id"))).ToList(),
            };
            long size;
            if (long.TryParse((string)entry.Element(Catalog + "installSize"), out size))
            {
                properties.AppSize = size;
                properties.AppSizeString = FormatSize(size);
            }
            DateTime updated;
            if (DateTime.TryParse((string)entry.Element(Atom + "updated"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out updated))
                properties.UpdateTime = updated.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return properties;
        }

        public static List<XapProperties> ReadSearchFeed(XDocument feed)
        {
            return feed.Root.Elements(Atom + "entry").Select(FromCatalogEntry).ToList();
        }

        public static List<XapReview> ReadReviews(XDocument feed)
        {
            return feed.Root.Elements(Atom + "entry").Select(e => new XapReview
            {
                Author = (string)e.Elements(Atom + "author").Elements(Atom + "name").FirstOrDefault(),
                Content = (string)e.Element(Atom + "content"),
                Rating = FormatRating((string)e.Element(Catalog + "userRating")),
                Date = (string)e.Element(Atom + "updated"),
            }).ToList();
        }
        #endregion

        /// <summary>
        /// "{A1B2...}" and "urn:uuid:a1b2..." both give "a1b2...", so local packages and catalog
        /// items match on the same text. Text that is no guid stays as it is.
        /// </summary>
        public static string NormalizeGuid(string text)
        {
            if (text == null) return null;
            Guid guid;
            string value = text.Trim();
            if (value.StartsWith("urn:uuid:", StringComparison.OrdinalIgnoreCase)) value = value.Substring(9);
            return Guid.TryParse(value, out guid) ? guid.ToString() : text;
        }

        /// <summary>
        /// A whole number of the catalog; 0 when it is missing or no number.
        /// </summary>
        private static long ReadCount(XElement element)
        {
            long count;
            return long.TryParse((string)element, NumberStyles.Integer, CultureInfo.InvariantCulture, out count) ? count : 0;
        }

        /// <summary>
        /// The catalog rates from 0 to 10; the lists show stars from 0 to 5.
        /// </summary>
        public static string FormatRating(string catalogRating)
        {
            double rating;
            if (!double.TryParse(catalogRating, NumberStyles.Float, CultureInfo.InvariantCulture, out rating)) return "0";
            return (rating / 2).ToString("0.#", CultureInfo.InvariantCulture);
        }

        public static string FormatSize(long bytes)
        {
            if (bytes < 1024 * 1024) return (bytes / 1024.0).ToString("0.#", CultureInfo.InvariantCulture) + " KB";
            return (bytes / 1024.0 / 1024.0).ToString("0.##", CultureInfo.InvariantCulture) + " MB";
        }
    }

    /// <summary>
    /// One user review of a marketplace app.
    /// </summary>
    public class XapReview
    {
        public string Author { get; set; }
        public string Rating { get; set; }
        public string Content { get; set; }
        public string Date { get; set; }
    }
}
