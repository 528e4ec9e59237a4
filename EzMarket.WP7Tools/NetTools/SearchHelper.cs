/*
 * Builds a catalog search address from the user settings, downloads and parses the feed on a
 * BackgroundWorker, and turns each result into an EzXap whose item address comes from the ItemURL
 * setting. RunSearchAsync asks any running worker to cancel and starts a new one. The settings are
 * read on the calling thread before the worker starts. Completion raises SearchCompleted with a
 * list that is empty when the search was cancelled or failed, together with the error and the
 * cancel flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Xml.Linq;
using EzMarket.WP7Tools.Properties;
using EzMarket.WP7Tools.XapTools;

namespace EzMarket.WP7Tools.NetTools
{
    /// <summary>
    /// Searches the marketplace in the locale and stores of the settings. A new search cancels
    /// the one still running.
    /// </summary>
    public class SearchHelper
    {
        /// <summary>
        /// Holds only the latest worker. An older one that was asked to cancel still finishes and
        /// raises SearchCompleted, marked as cancelled.
        /// </summary>
        private BackgroundWorker _worker;

        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;

        /// <summary>
        /// The stores go in as they are, so "a&amp;store=b" asks two stores.
        /// </summary>
        public static Uri GetSearchUrl(string keyWord)
        {
            // Only the key word is escaped; for example, "c# tools" becomes "c%23%20tools" in
            // place {1}.
            return new Uri(string.Format(Settings.Default.SearchURL, Settings.Default.Locale, Uri.EscapeDataString(keyWord), Settings.Default.Store));
        }

        internal static List<XapProperties> Search(Uri searchUrl)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The feed is downloaded as text and parsed whole into an XDocument before
                // ReadSearchFeed reads the results.
                return XapProperties.ReadSearchFeed(XDocument.Parse(client.DownloadString(searchUrl)));
            }
        }

        public void RunSearchAsync(string keyWord)
        {
            // Cancelling only sets a flag; the old worker's download still runs to its end.
            if (_worker != null && _worker.IsBusy) _worker.CancelAsync();
            Uri searchUrl = GetSearchUrl(keyWord);
            string itemUrl = Settings.Default.ItemURL, locale = Settings.Default.Locale;

            var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _worker = worker;
            worker.DoWork += (s, e) =>
            {
                e.Result = Search(searchUrl);
                // The flag is checked only after the download, so a cancelled search still fetches
                // the feed, then reports Cancelled and its result is discarded.
                e.Cancel = worker.CancellationPending;
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                var collection = new ObservableCollection<EzXap>();
                if (!e.Cancelled && e.Error == null)
                {
                    foreach (XapProperties properties in (List<XapProperties>)e.Result)
                    {
                        // ItemURL takes the product id as {0} and, as {1}, the locale captured
                        // when the search started.
                        var xap = new EzXap(new Uri(string.Format(itemUrl, properties.ProductID, locale)));
                        xap.AppProperties = properties;
                        collection.Add(xap);
                    }
                }
                if (SearchCompleted != null)
                    SearchCompleted(this, new SearchCompletedEventArgs(collection, e.Error, e.Cancelled));
            };
            worker.RunWorkerAsync();
        }
    }

    public class SearchCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// The apps found; empty when the search failed.
        /// </summary>
        public ObservableCollection<EzXap> AcquiredCollection { get; private set; }

        public SearchCompletedEventArgs(ObservableCollection<EzXap> acquiredCollection, Exception error, bool cancelled)
            : base(error, cancelled, null)
        {
            AcquiredCollection = acquiredCollection;
        }
    }
}
