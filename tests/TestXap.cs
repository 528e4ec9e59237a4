/*
 * Builds small zipped packages with DotNetZip for the tests. Each package holds a
 * WMAppManifest.xml whose fixed attributes can be extended by the caller, plus an icon and a
 * background tile image that the manifest refers to by relative path.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace EzMarket.Tests
{
    /// <summary>
    /// Builds small .xap packages in a folder of their own for the tests.
    /// </summary>
    public static class TestXap
    {
        /// <summary>
        /// The images start like a PNG signature but are not valid images; tests compare them byte
        /// for byte when reading them back out of a package.
        /// </summary>
        public static readonly byte[] Icon = { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };
        public static readonly byte[] Background = { 0x89, (byte)'P', (byte)'N', (byte)'G', 4, 5, 6 };

        public static string NewFolder()
        {
            // Each call makes a new, uniquely named folder under the temp folder's EzMarketTests,
            // so tests never see each other's files; nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "EzMarketTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The title, appAttributes and taskAttributes go into the XML unescaped, so they must not
        /// hold quotes or angle brackets; the extra attributes land on the App and DefaultTask
        /// elements.
        /// </summary>
        public static string Build(string folder, Guid productId, string title, string genre = "apps.normal", string appAttributes = "", string taskAttributes = "")
        {
            string manifest =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<Deployment xmlns=\"http://schemas.microsoft.com/windowsphone/2009/deployment\" AppPlatformVersion=\"7.1\">\n" +
                "  <App xmlns=\"\" ProductID=\"{" + productId.ToString().ToUpperInvariant() + "}\" Title=\"" + title + "\" RuntimeType=\"Silverlight\" Version=\"1.2.0.0\" Genre=\"" + genre + "\" Author=\"Someone\" Description=\"About " + title + "\" Publisher=\"Maker Ltd\" " + appAttributes + ">\n" +
                "    <IconPath IsRelative=\"true\" IsResource=\"false\">ApplicationIcon.png</IconPath>\n" +
                "    <Tasks><DefaultTask Name=\"_default\" NavigationPage=\"MainPage.xaml\" " + taskAttributes + "/></Tasks>\n" +
                "    <Tokens><PrimaryToken TokenID=\"Token\" TaskName=\"_default\"><TemplateType5>\n" +
                "      <BackgroundImageURI IsRelative=\"true\" IsResource=\"false\">Background.png</BackgroundImageURI>\n" +
                "      <Count>0</Count><Title>" + title + "</Title>\n" +
                "    </TemplateType5></PrimaryToken></Tokens>\n" +
                "  </App>\n" +
                "</Deployment>";
            // The file name is the title without spaces, so Alpha Notes is saved as
            // AlphaNotes.xap.
            string path = Path.Combine(folder, title.Replace(" ", "") + ".xap");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("WMAppManifest.xml", manifest);
                zip.AddEntry("ApplicationIcon.png", Icon);
                zip.AddEntry("Background.png", Background);
                zip.Save(path);
            }
            return path;
        }
    }
}
