using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using EzMarket.Stubs.Marketplace;
using EzMarket.WP7Tools.NetTools;
using EzMarket.WP7Tools.Properties;
using EzMarket.WP7Tools.XapTools;
using Xunit;

namespace EzMarket.Tests
{
    /// <summary>
    /// The marketplace stand-in on this machine, serving two packages, with the settings pointed
    /// at it.
    /// </summary>
    public class MarketplaceFixture : IDisposable
    {
        public readonly Guid NotesId = Guid.NewGuid();
        public readonly Guid RacerId = Guid.NewGuid();
        public readonly string NotesPath;
        /// <summary>
        /// The screenshot bytes are not real images; the tests only compare them byte for byte with
        /// what the server sends.
        /// </summary>
        public readonly byte[][] NotesScreenshots = { new byte[] { 0x89, 1, 1 }, new byte[] { 0x89, 2, 2 } };
        private readonly CatalogServer _server;

        public MarketplaceFixture()
        {
            string folder = TestXap.NewFolder();
            NotesPath = TestXap.Build(folder, NotesId, "Alpha Notes");
            TestXap.Build(folder, RacerId, "Beta Racer", "apps.games");
            // Each line is a rating out of 10, an author and a text, separated by tabs; the file
            // is found by the package's name with a .reviews.txt extension.
            File.WriteAllText(Path.ChangeExtension(NotesPath, ".reviews.txt"), "10\tLi\t好用\n7\tWang\tSlow, but fine\n6\tZhao\t一般\n");
            // Screenshots sit next to the package as .1.png and .2.png, and the item lists them in
            // that order.
            File.WriteAllBytes(Path.ChangeExtension(NotesPath, ".1.png"), NotesScreenshots[0]);
            File.WriteAllBytes(Path.ChangeExtension(NotesPath, ".2.png"), NotesScreenshots[1]);
            // Binding to port 0 makes the system pick a free port; the listener is stopped again
            // so that CatalogServer can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string host = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _server = new CatalogServer(host, folder);
            _server.Start();
            // In ItemURL and ReviewURL, {0} is the product id and {1} the locale; SearchURL takes
            // locale, word and store; ImageURL takes locale, image id, width and height.
            Settings.Default.ItemURL = host + "v3.2/{1}/apps/{0}?version=latest";
            Settings.Default.SearchURL = host + "v3.2/{0}/apps?q={1}&store={2}";
            Settings.Default.ReviewURL = host + "v3.2/{1}/apps/{0}/reviews/";
            Settings.Default.ImageURL = host + "v3.2/{0}/image/{1}?width={2}&height={3}";
            Settings.Default.Locale = "zh-CN";
            Settings.Default.Store = "Zest";
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    [Collection("Settings")]
    public class MarketplaceTests : IClassFixture<MarketplaceFixture>
    {
        private readonly MarketplaceFixture _marketplace;

        public MarketplaceTests(MarketplaceFixture marketplace)
        {
            _marketplace = marketplace;
        }

        [Fact]
        public void Search_FindsOnlyThePackageWithTheWordInItsTitle()
        {
            // The lower-case word still matches the title Alpha Notes, and Beta Racer must not be
            // returned.
            var found = SearchHelper.Search(SearchHelper.GetSearchUrl("notes"));

            XapProperties notes = Assert.Single(found);
            Assert.Equal(_marketplace.NotesId.ToString(), notes.ProductID);
            Assert.Equal("Alpha Notes", notes.AppName);
            // Developer comes from the manifest's Publisher attribute, Maker Ltd, and not from its
            // Author, Someone.
            Assert.Equal("Maker Ltd", notes.Developer);
            Assert.Equal("Zest", notes.MarketType);
        }

        [Fact]
        public void ReadItem_GivesTheDetailsAndAPackageAddressThatDownloadsTheFile()
        {
            Uri itemUrl = new Uri(string.Format(Settings.Default.ItemURL, _marketplace.NotesId, Settings.Default.Locale));

            XapProperties item = FetchHelper.ReadItem(itemUrl);
            Assert.Equal("About Alpha Notes", item.Description);
            Assert.Equal("1.2.0.0", item.Version);
            Assert.Equal("apps", item.Category);

            string target = Path.Combine(TestXap.NewFolder(), "Alpha Notes.xap");
            // BackgroundWorker.ReportProgress throws unless WorkerReportsProgress is on, so it is
            // turned on for the helper to report through this worker.
            Assert.True(DownloadHelper.Download(new BackgroundWorker { WorkerReportsProgress = true }, new Uri(item.DownloadUrl), target));
            Assert.Equal(File.ReadAllBytes(_marketplace.NotesPath), File.ReadAllBytes(target));
            // A finished download must leave only the target, with no target.part file beside it.
            Assert.False(File.Exists(target + ".part"));
        }

        [Fact]
        public void ReadItem_RatesFromTheReviewsAndListsTheScreenshotsThatDownload()
        {
            XapProperties item = FetchHelper.ReadItem(new Uri(string.Format(Settings.Default.ItemURL, _marketplace.NotesId, Settings.Default.Locale)));
            // The reviews rate 10, 7 and 6 out of 10, so the mean is 23 / 3 ≈ 7.67, which halves
            // to about 3.83 stars and shows as 3.8.
            Assert.Equal("3.8", item.AppRatingStar);
            Assert.Equal(3, item.AppRatingCount);
            Assert.Equal(2, item.ScreenshotIds.Count);
            using (var client = new WebClient())
            {
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(_marketplace.NotesScreenshots[i], client.DownloadData(string.Format(Settings.Default.ImageURL, Settings.Default.Locale, item.ScreenshotIds[i], 480, 800)));
                }
            }

            // Racer has no reviews file and no screenshots, so its rating is 0 and its screenshot
            // list is empty rather than null.
            XapProperties racer = FetchHelper.ReadItem(new Uri(string.Format(Settings.Default.ItemURL, _marketplace.RacerId, Settings.Default.Locale)));
            Assert.Equal("0", racer.AppRatingStar);
            Assert.Equal(0, racer.AppRatingCount);
            Assert.Empty(racer.ScreenshotIds);
        }

        [Fact]
        public void Reviews_AreTheLinesOfTheReviewsFileInOrder()
        {
            // The UTF-8 setting makes the Chinese review text decode correctly; otherwise
            // WebClient decodes with the system's default encoding.
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                var reviews = XapProperties.ReadReviews(XDocument.Parse(client.DownloadString(string.Format(Settings.Default.ReviewURL, _marketplace.NotesId, Settings.Default.Locale))));
                Assert.Equal(new[] { "Li", "Wang", "Zhao" }, reviews.Select(r => r.Author));
                // Each review's rating out of 10 is halved to stars, so 10, 7 and 6 give 5, 3.5
                // and 3.
                Assert.Equal(new[] { "5", "3.5", "3" }, reviews.Select(r => r.Rating));
                Assert.Equal(new[] { "好用", "Slow, but fine", "一般" }, reviews.Select(r => r.Content));

                // A package without a reviews file gives a feed with no entries, not an error.
                Assert.Empty(XapProperties.ReadReviews(XDocument.Parse(client.DownloadString(string.Format(Settings.Default.ReviewURL, _marketplace.RacerId, Settings.Default.Locale)))));
            }
        }

        [Fact]
        public void Download_OfAnUnknownPackageFailsAndLeavesNoFile()
        {
            string target = Path.Combine(TestXap.NewFolder(), "missing.xap");
            // A relative address that starts with a slash replaces the whole path of SearchURL and
            // keeps only its scheme, host and port.
            Uri address = new Uri(new Uri(Settings.Default.SearchURL), "/download/" + Guid.NewGuid() + ".xap");

            // The server's error reply surfaces as a WebException with ProtocolError status, and
            // the target folder stays empty, with no file and no partial file.
            var error = Assert.Throws<WebException>(() => DownloadHelper.Download(new BackgroundWorker(), address, target));
            Assert.Equal(WebExceptionStatus.ProtocolError, error.Status);
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(target)));
        }
    }

    [Collection("Settings")]
    public class CatalogTests
    {
        /// <summary>
        /// One catalog entry, with Atom elements under the a prefix and catalog elements in the
        /// default namespace; the ids carry a urn:uuid prefix and are upper case.
        /// </summary>
        private const string Entry =
            "<a:entry xmlns:a=\"http://www.w3.org/2005/Atom\" xmlns=\"http://schemas.zune.net/catalog/apps/2008/02\">" +
            "<a:id>urn:uuid:0B4D1E8C-6A57-4C52-9A2F-1D5F2A7C3E11</a:id><a:title>Racer</a:title>" +
            "<a:updated>2011-05-01T10:00:00Z</a:updated><version>2.0.0.0</version>" +
            "<averageUserRating>7</averageUserRating><userRatingCount>12</userRatingCount>" +
            "<installSize>2621440</installSize><store>HTC</store>" +
            "<image><id>urn:uuid:11111111-2222-3333-4444-555555555555</id></image>" +
            "<publisher><name>Maker</name></publisher>" +
            "<categories><category><id>windowsphone.games</id><title>games</title></category></categories>" +
            "<screenshots><screenshot><id>urn:uuid:66666666-2222-3333-4444-555555555555</id></screenshot></screenshots>" +
            "<url>http://host/Racer.xap</url></a:entry>";

        [Fact]
        public void FromCatalogEntry_ReadsWhatTheListsShow()
        {
            XapProperties item = XapProperties.FromCatalogEntry(XElement.Parse(Entry));

            // The urn:uuid prefix is dropped and the Guid lower-cased; the rating 7 out of 10
            // becomes 3.5 stars, and only the date part of updated is kept.
            Assert.Equal("0b4d1e8c-6a57-4c52-9a2f-1d5f2a7c3e11", item.ProductID);
            Assert.Equal("3.5", item.AppRatingStar);
            Assert.Equal(12, item.AppRatingCount);
            Assert.Equal("2011-05-01", item.UpdateTime);
            // 2621440 bytes is 2.5 × 1024 × 1024, so the size shows as 2.5 MB while AppSize keeps
            // the raw bytes.
            Assert.Equal("2.5 MB", item.AppSizeString);
            Assert.Equal(2621440, item.AppSize);
            Assert.Equal("HTC", item.MarketType);
            // The category is the entry's title, games, not its id windowsphone.games.
            Assert.Equal("games", item.Category);
            Assert.Equal("11111111-2222-3333-4444-555555555555", item.ImageId);
            Assert.Equal("66666666-2222-3333-4444-555555555555", item.ScreenshotIds.Single());
            Assert.Equal("http://host/Racer.xap", item.DownloadUrl);
        }

        [Fact]
        public void ReadReviews_ReadsEachReview()
        {
            var feed = XDocument.Parse(
                "<a:feed xmlns:a=\"http://www.w3.org/2005/Atom\" xmlns=\"http://schemas.zune.net/catalog/apps/2008/02\">" +
                "<a:entry><a:author><a:name>Li</a:name></a:author><a:content>好用</a:content><userRating>10</userRating></a:entry></a:feed>");

            XapReview review = Assert.Single(XapProperties.ReadReviews(feed));
            Assert.Equal("Li", review.Author);
            Assert.Equal("好用", review.Content);
            // A userRating of 10 becomes 5 stars, as in the list.
            Assert.Equal("5", review.Rating);
        }

        [Fact]
        public void GetSearchUrl_PutsTheLocaleTheEscapedWordAndEveryStoreIntoTheRequest()
        {
            // The current values are saved and restored in finally, so the fixture's server
            // settings survive for the other tests in the collection.
            string searchUrl = Settings.Default.SearchURL, locale = Settings.Default.Locale, store = Settings.Default.Store;
            try
            {
                Settings.Default.SearchURL = "http://catalog.example/v3.2/{0}/apps?q={1}&store={2}";
                Settings.Default.Locale = "en-US";
                // The word is escaped (the space becomes %20 and & becomes %26), but the store is
                // inserted as it stands, so its extra &store= parts add two more store parameters.
                Settings.Default.Store = "Zest&store=HTC&store=LG";

                Assert.Equal("http://catalog.example/v3.2/en-US/apps?q=bus%20%26%20map&store=Zest&store=HTC&store=LG",
                    SearchHelper.GetSearchUrl("bus & map").AbsoluteUri);
            }
            finally
            {
                Settings.Default.SearchURL = searchUrl;
                Settings.Default.Locale = locale;
                Settings.Default.Store = store;
            }
        }
    }
}
