/*
 * Checks reading a package's manifest into XapProperties, changing flags and images with
 * ModifyHelper and reading them back, and refusing a file that is not a zip. Packages come from
 * TestXap with extra manifest attributes, and the image bytes are compared directly against the
 * ones TestXap stored.
 */
using System;
using System.IO;
using EzMarket.WP7Tools.XapTools;
using Ionic.Zip;
using Xunit;

namespace EzMarket.Tests
{
    public class XapPackageTests
    {
        private static readonly Guid ProductId = new Guid("0b4d1e8c-6a57-4c52-9a2f-1d5f2a7c3e11");

        [Fact]
        public void FromXapFile_ReadsTheManifestValues()
        {
            // BitsPerPixel="32" and ActivationPolicy="Resume" should read back as Is32Bit and
            // IsResumable; there is no HubType attribute, so IsInSetting is false.
            string path = TestXap.Build(TestXap.NewFolder(), ProductId, "Racer", "apps.games", "BitsPerPixel=\"32\"", "ActivationPolicy=\"Resume\"");

            XapProperties properties = XapProperties.FromXapFile(path);

            // TestXap writes the id upper-cased in braces, but it reads back lower case without
            // braces.
            Assert.Equal(ProductId.ToString(), properties.ProductID);
            Assert.Equal("Racer", properties.AppName);
            Assert.Equal("1.2.0.0", properties.Version);
            Assert.Equal("Maker Ltd", properties.Developer);
            Assert.Equal("About Racer", properties.Description);
            Assert.Equal("games", properties.Category);
            Assert.True(properties.IsResumable);
            Assert.True(properties.Is32Bit);
            Assert.False(properties.IsInSetting);
            Assert.True(properties.HasBigIcon);
            Assert.Equal(TestXap.Icon, XapProperties.ReadFile(path, properties.IconPath));
            Assert.Equal(TestXap.Background, XapProperties.ReadFile(path, properties.BackgroundImagePath));
        }

        [Fact]
        public void ModifyXapFile_WritesFlagsAndIconsThatReadBack()
        {
            string path = TestXap.Build(TestXap.NewFolder(), ProductId, "Notes", "apps.normal", "HubType=\"1\"");
            byte[] newIcon = { 9, 9, 9 };

            // The first call turns on resumable, in-setting and 32-bit, turns off the big icon and
            // replaces the icon; a null background leaves Background.png as it was.
            ModifyHelper.ModifyXapFile(path, true, true, true, false, newIcon, null);
            XapProperties changed = XapProperties.FromXapFile(path);
            Assert.True(changed.IsResumable);
            Assert.True(changed.IsInSetting);
            Assert.True(changed.Is32Bit);
            Assert.False(changed.HasBigIcon);
            Assert.Equal(newIcon, XapProperties.ReadFile(path, changed.IconPath));
            Assert.Equal(TestXap.Background, XapProperties.ReadFile(path, "Background.png"));

            // The second call reverses every flag, keeps the icon because it passes null, and
            // writes newIcon as the background image.
            ModifyHelper.ModifyXapFile(path, false, false, false, true, null, newIcon);
            XapProperties restored = XapProperties.FromXapFile(path);
            Assert.False(restored.IsResumable);
            Assert.False(restored.IsInSetting);
            Assert.False(restored.Is32Bit);
            Assert.True(restored.HasBigIcon);
            Assert.Equal(newIcon, XapProperties.ReadFile(path, restored.BackgroundImagePath));
            // Turning the setting off still leaves the package's own HubType="1" in the manifest.
            Assert.Contains("HubType=\"1\"", ReadManifest(path));
        }

        [Fact]
        public void FromXapFile_RefusesADamagedPackage()
        {
            string path = Path.Combine(TestXap.NewFolder(), "damaged.xap");
            // Plain text is not a zip, so reading it fails with DotNetZip's ZipException.
            File.WriteAllText(path, "not a zip");

            Assert.Throws<ZipException>(() => XapProperties.FromXapFile(path));
        }

        /// <summary>
        /// The manifest is read straight out of the zip, without XapProperties, so its raw
        /// attributes can be checked.
        /// </summary>
        private static string ReadManifest(string path)
        {
            using (var zip = ZipFile.Read(path))
            using (var reader = new StreamReader(zip["WMAppManifest.xml"].OpenReader()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
