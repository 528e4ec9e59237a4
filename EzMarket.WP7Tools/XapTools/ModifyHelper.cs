/*
 * Turns the pending state of an EzXap into edits of its .xap file. ModifyWMAppManifest encodes
 * only the icons that changed to PNG, then passes them with the four Will flags to ModifyXapFile.
 * ModifyXapFile rewrites the manifest and the image entries in place and saves the zip. Afterwards
 * the package is read back through FetchHelper, so the EzXap reflects what the file now holds.
 */
using System.IO;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Ionic.Zip;

namespace EzMarket.WP7Tools.XapTools
{
    /// <summary>
    /// Writes a package's pending changes (the Will* flags and chosen icons) into its file.
    /// </summary>
    public class ModifyHelper
    {
        private readonly EzXap _xap;

        public ModifyHelper(EzXap xap)
        {
            _xap = xap;
        }

        /// <summary>
        /// Writes the changes and reads the package again, so nothing is pending afterwards.
        /// </summary>
        public void ModifyWMAppManifest()
        {
            // Compared by reference: the same object as the loaded icon means unchanged, giving
            // null and leaving the entry alone. A pending icon set to null also gives null through
            // EncodePng.
            byte[] icon = _xap.WillSetIcon == _xap.IconBitmap ? null : EncodePng(_xap.WillSetIcon);
            byte[] bigIcon = _xap.WillSetBigIcon == _xap.BGIconBitmap ? null : EncodePng(_xap.WillSetBigIcon);
            ModifyXapFile(_xap.FilePath, _xap.WillResumable, _xap.WillInSetting, _xap.Will32Bit, _xap.WillBigIcon, icon, bigIcon);
            _xap.FetchHelper.FetchInfoFromLocalPath(_xap);
        }

        /// <summary>
        /// A null icon leaves that image as it is in the package.
        /// </summary>
        public static void ModifyXapFile(string xapPath, bool resumable, bool inSetting, bool bits32, bool bigIcon, byte[] iconPng, byte[] bigIconPng)
        {
            // zip.Save writes the changes back to xapPath itself.
            using (ZipFile zip = ZipFile.Read(xapPath))
            {
                XDocument manifest;
                using (Stream stream = zip[XapProperties.ManifestName].OpenReader())
                {
                    manifest = XDocument.Load(stream);
                }
                XapProperties.WriteFlags(manifest, resumable, inSetting, bits32, bigIcon);
                // Properties come from the edited manifest, so when the big icon was just turned
                // on with an empty tile image, BackgroundImagePath is already "Background.png" and
                // the new PNG goes to that entry.
                XapProperties properties = XapProperties.FromManifest(manifest);
                using (var output = new MemoryStream())
                {
                    manifest.Save(output);
                    zip.UpdateEntry(XapProperties.ManifestName, output.ToArray());
                }
                // An icon is written only when the manifest names an icon path.
                if (iconPng != null && !string.IsNullOrEmpty(properties.IconPath))
                    zip.UpdateEntry(properties.IconPath, iconPng);
                // With the big icon turned off the tile image is now empty, HasBigIcon is false,
                // and bigIconPng is not written.
                if (bigIconPng != null && properties.HasBigIcon)
                    zip.UpdateEntry(properties.BackgroundImagePath, bigIconPng);
                zip.Save();
            }
        }

        /// <summary>
        /// Encodes any single frame as PNG; a null image gives null, which callers treat as no
        /// change.
        /// </summary>
        private static byte[] EncodePng(BitmapSource image)
        {
            if (image == null) return null;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var output = new MemoryStream())
            {
                encoder.Save(output);
                return output.ToArray();
            }
        }
    }
}
