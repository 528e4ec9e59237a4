/*
 * Fills an EzXap from one of two sources: its .xap file on disk through XapProperties, or the
 * marketplace through WebClient requests whose URLs come from the templates in Settings. Details,
 * icon, screenshots and reviews are separate requests. Each async call makes its own WebClient,
 * disposes it in the completion handler, and reports either through an event or by writing into
 * the EzXap. Image downloads look in a per-package cache folder first and save what they download
 * there, so a later call reads from disk instead. Only the icon request is kept in _iconClient and
 * can be cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using EzMarket.WP7Tools.Properties;
using EzMarket.WP7Tools.Tools;

namespace EzMarket.WP7Tools.XapTools
{
    /// <summary>
    /// Fills a package from its file or from the marketplace: details, icon, screenshots and
    /// reviews. Images are cached under Image_Save_Temp_Path. The async members raise their events
    /// on the caller's thread.
    /// </summary>
    public class FetchHelper : INotifyPropertyChanged
    {
        /// <summary>
        /// The package whose ids the instance methods read and into which they write results;
        /// FetchInfoFromLocalPath works on its xap argument instead.
        /// </summary>
        private readonly EzXap _xap;
        /// <summary>
        /// The icon download in flight, or null when there is none; CancelDownloadIcon and a new
        /// RunDownloadIconAsync cancel it.
        /// </summary>
        private WebClient _iconClient;

        /// <summary>
        /// %TEMP%\EzMarket\, which the app deletes on exit when told to clear its caches.
        /// </summary>
        public static string Image_Save_Temp_Path
        {
            // The trailing separator lets callers append a folder name by plain string
            // concatenation, as GetCacheFolder does.
            get { return Path.Combine(Path.GetTempPath(), "EzMarket") + Path.DirectorySeparatorChar; }
        }

        public FetchHelper(EzXap xap)
        {
            _xap = xap;
        }

        #region Details
        /// <summary>
        /// Manifest, icon and tile image are all read from the same file; when the manifest has no
        /// path or the zip has no such entry, ReadFile gives null and LoadBitmap keeps that null.
        /// </summary>
        public void FetchInfoFromLocalPath(EzXap xap)
        {
            XapProperties properties = XapProperties.FromXapFile(xap.FilePath);
            xap.AppProperties = properties;
            xap.IconBitmap = LoadBitmap(XapProperties.ReadFile(xap.FilePath, properties.IconPath));
            xap.BGIconBitmap = LoadBitmap(XapProperties.ReadFile(xap.FilePath, properties.BackgroundImagePath));
            // The pending icons start as the very objects just loaded; ModifyHelper compares them
            // by reference and writes an icon only when the user has picked a different object.
            xap.WillSetIcon = xap.IconBitmap;
            xap.WillSetBigIcon = xap.BGIconBitmap;
            xap.ResetFlags(properties);
        }

        /// <summary>
        /// Reads the item from the marketplace on the calling thread; a failure throws.
        /// </summary>
        public void FetchInfoFromItemUrl()
        {
            _xap.AppProperties = ReadItem(GetItemUrl());
        }

        public event EventHandler<FetchInfoCompletedEventArgs> FetchItemUrlInfoCompleted;

        public void RunFetchItemUrlInfoAsync()
        {
            var client = CreateClient();
            client.DownloadStringCompleted += (s, e) =>
            {
                client.Dispose();
                // A parse failure is reported in the same Error as a network failure, so handlers
                // check one place.
                Exception error = e.Error;
                if (error == null && !e.Cancelled)
                {
                    try
                    {
                        _xap.AppProperties = XapProperties.FromCatalogEntry(XDocument.Parse(e.Result).Root);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }
                // The event fires on success, failure and cancel alike; on failure AppProperties
                // keeps its old value.
                if (FetchItemUrlInfoCompleted != null)
                    FetchItemUrlInfoCompleted(this, new FetchInfoCompletedEventArgs(_xap, error, e.Cancelled));
            };
            client.DownloadStringAsync(GetItemUrl());
        }

        internal Uri GetItemUrl()
        {
            // An explicit ItemUrl wins; otherwise the template gets the guid as {0} and the locale
            // as {1}.
            return _xap.ItemUrl ?? new Uri(string.Format(Settings.Default.ItemURL, _xap.AppGuid, Settings.Default.Locale));
        }

        internal static XapProperties ReadItem(Uri itemUrl)
        {
            using (var client = CreateClient())
            {
                return XapProperties.FromCatalogEntry(XDocument.Parse(client.DownloadString(itemUrl)).Root);
            }
        }
        #endregion

        #region Images
        /// <summary>
        /// The package's icon once it is there: from the file, or downloaded by RunDownloadIconAsync.
        /// </summary>
        public BitmapImage LocalBitmapImageIcon
        {
            get { return _xap.IconBitmap; }
        }

        public void RunDownloadIconAsync(XapProperties.AppIconSize size)
        {
            string imageId = _xap.AppProperties.ImageId;
            if (string.IsNullOrEmpty(imageId)) return;
            // Any size other than Size64 gives 173, and both sizes are square.
            int side = size == XapProperties.AppIconSize.Size64 ? 64 : 173;
            string cachePath = Path.Combine(GetCacheFolder(), "icon_" + side + ".png");
            // On a cache hit the icon is set at once with no request, and DownloadIconProgress is
            // not touched.
            if (File.Exists(cachePath))
            {
                SetIcon(File.ReadAllBytes(cachePath));
                return;
            }
            // Cancelling first keeps only one icon request tracked; the cancelled one's handler
            // sees e.Cancelled and returns.
            CancelDownloadIcon();
            var client = CreateClient();
            _iconClient = client;
            client.DownloadProgressChanged += (s, e) => _xap.DownloadIconProgress = e.ProgressPercentage;
            client.DownloadDataCompleted += (s, e) =>
            {
                client.Dispose();
                // An older client finishing late must not clear the reference to a newer request.
                if (_iconClient == client) _iconClient = null;
                if (e.Cancelled || e.Error != null) return;
                // The file is written before the icon is set, so the next call for the same size
                // finds it in the cache.
                File.WriteAllBytes(cachePath, e.Result);
                _xap.DownloadIconProgress = 100;
                SetIcon(e.Result);
            };
            client.DownloadDataAsync(GetImageUrl(imageId, side, side));
        }

        public void CancelDownloadIcon()
        {
            if (_iconClient != null) _iconClient.CancelAsync();
        }

        /// <summary>
        /// Adds each screenshot to ScreenshotsBitmapImageList as it arrives.
        /// </summary>
        public void RunDownloadThumbAsync()
        {
            // Cached screenshots are added synchronously in index order, while downloaded ones are
            // added as each request completes, so the list order can differ from ScreenshotIds. A
            // failed download is skipped, leaving the list shorter.
            _xap.ScreenshotsBitmapImageList.Clear();
            for (int i = 0; i < _xap.AppProperties.ScreenshotIds.Count; i++)
            {
                // Declared inside the loop, so each handler captures its own path; i itself is not
                // captured.
                string cachePath = Path.Combine(GetCacheFolder(), "screenshot_" + i + ".png");
                if (File.Exists(cachePath))
                {
                    _xap.ScreenshotsBitmapImageList.Add(LoadBitmap(File.ReadAllBytes(cachePath)));
                    continue;
                }
                var client = CreateClient();
                client.DownloadDataCompleted += (s, e) =>
                {
                    client.Dispose();
                    if (e.Cancelled || e.Error != null) return;
                    File.WriteAllBytes(cachePath, e.Result);
                    _xap.ScreenshotsBitmapImageList.Add(LoadBitmap(e.Result));
                };
                client.DownloadDataAsync(GetImageUrl(_xap.AppProperties.ScreenshotIds[i], 480, 800));
            }
        }

        /// <summary>
        /// PropertyChanged is raised for LocalBitmapImageIcon because that getter reads
        /// _xap.IconBitmap.
        /// </summary>
        private void SetIcon(byte[] png)
        {
            _xap.IconBitmap = LoadBitmap(png);
            NotifyPropertyChanged("LocalBitmapImageIcon");
        }

        private string GetCacheFolder()
        {
            // For example, AppName "Foo", version "1.2" and guid g give Image_Save_Temp_Path +
            // ClearName("Foo1.2") + "_[g]", so a new marketplace version gets a fresh folder.
            string folder = Image_Save_Temp_Path + FileOperation.ClearName(_xap.AppName + _xap.VersionOnZuneMarket) + "_[" + _xap.AppGuid + "]";
            // CreateDirectory does nothing when the folder exists, so calling it on every lookup
            // is harmless.
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static Uri GetImageUrl(string imageId, int width, int height)
        {
            // The template gets the locale as {0}, the image id as {1}, then width and height.
            return new Uri(string.Format(Settings.Default.ImageURL, Settings.Default.Locale, imageId, width, height));
        }

        /// <summary>
        /// A frozen image, so any thread may hand it on; null for no bytes.
        /// </summary>
        internal static BitmapImage LoadBitmap(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return null;
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole stream during EndInit, which lets Freeze succeed and leaves
            // the image independent of the stream.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            image.Freeze();
            return image;
        }
        #endregion

        #region Reviews
        public event EventHandler<FetchReviewCompletedEventArgs> FetchReviewCompleted;

        /// <summary>
        /// ReviewList is null when the reviews could not be read.
        /// </summary>
        public void RunFetchReviewAsync(object userState)
        {
            var client = CreateClient();
            client.DownloadStringCompleted += (s, e) =>
            {
                client.Dispose();
                List<XapReview> reviews = null;
                Exception error = e.Error;
                if (error == null && !e.Cancelled)
                {
                    try
                    {
                        reviews = XapProperties.ReadReviews(XDocument.Parse(e.Result));
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }
                if (FetchReviewCompleted != null)
                    FetchReviewCompleted(this, new FetchReviewCompletedEventArgs(reviews, error, e.Cancelled, e.UserState));
            };
            // Same placeholders as the item URL: guid as {0}, locale as {1}; userState comes back
            // in the event args.
            client.DownloadStringAsync(new Uri(string.Format(Settings.Default.ReviewURL, _xap.AppGuid, Settings.Default.Locale)), userState);
        }
        #endregion

        private static WebClient CreateClient()
        {
            // Encoding is what DownloadString uses to turn the response bytes into text.
            return new WebClient { Encoding = Encoding.UTF8 };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class FetchInfoCompletedEventArgs : AsyncCompletedEventArgs
    {
        public EzXap FetchedXap { get; private set; }

        /// <summary>
        /// FetchedXap is always the helper's own package, whether or not the fetch succeeded.
        /// </summary>
        public FetchInfoCompletedEventArgs(EzXap fetchedXap, Exception error, bool cancelled)
            : base(error, cancelled, null)
        {
            FetchedXap = fetchedXap;
        }
    }

    public class FetchReviewCompletedEventArgs : AsyncCompletedEventArgs
    {
        public List<XapReview> ReviewList { get; private set; }

        public FetchReviewCompletedEventArgs(List<XapReview> reviewList, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            ReviewList = reviewList;
        }
    }
}
