/*
 * Downloads one package for an EzXap. When the package has no download address yet, the worker
 * first reads the catalog item, hands the new properties back through ProgressChanged, takes the
 * address from them, and then streams the file. ProgressChanged applies either those properties or
 * a percentage. RunWorkerCompleted maps the outcome to DownloadCancelled, DownloadTimeout,
 * DownloadFailed or Downloaded, and only on success sets FilePath and raises the package's
 * completion event. The last target path is kept so RestartDownloading can run the same download
 * again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace EzMarket.WP7Tools.XapTools
{
    /// <summary>
    /// Downloads a marketplace package to a file on a background worker. Progress and the end
    /// status reach the package on the caller's thread.
    /// </summary>
    public class DownloadHelper
    {
        /// <summary>
        /// Used both for getting the response and for each read of the stream; 30000 ms is 30
        /// seconds.
        /// </summary>
        private const int TimeoutMilliseconds = 30000;

        private readonly EzXap _xap;
        private BackgroundWorker _worker;
        private string _filePath;

        public DownloadHelper(EzXap xap)
        {
            _xap = xap;
        }

        internal void RunDownloadAsync(string filePath)
        {
            // One download at a time per package; a call while the worker is busy is ignored.
            if (_worker != null && _worker.IsBusy) return;
            _filePath = filePath;
            // The item address is computed on the calling thread. Null means the download address
            // is already known and no fetch is needed.
            Uri itemUrl = string.IsNullOrEmpty(_xap.DownloadUrl) ? _xap.FetchHelper.GetItemUrl() : null;
            string downloadUrl = _xap.DownloadUrl;
            // Progress resets to 0 before the worker starts, so a restart does not show the
            // previous run's percent.
            _xap.SetProgress(0, EzXapOperationStatus.Downloading);

            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _worker = worker;
            worker.DoWork += (s, e) =>
            {
                if (itemUrl != null)
                {
                    XapProperties item = FetchHelper.ReadItem(itemUrl);
                    // The properties travel through ReportProgress, so AppProperties is set on the
                    // starting thread and not on the worker.
                    worker.ReportProgress(0, item);
                    downloadUrl = item.DownloadUrl;
                }
                // Download returns false when cancelled; setting e.Cancel then makes completion
                // report DownloadCancelled.
                e.Cancel = !Download(worker, new Uri(downloadUrl), filePath);
            };
            worker.ProgressChanged += (s, e) =>
            {
                if (e.UserState is XapProperties) _xap.AppProperties = (XapProperties)e.UserState;
                else _xap.SetProgress(e.ProgressPercentage, EzXapOperationStatus.Downloading);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Cancelled)
                {
                    _xap.SetProgress(EzXapOperationStatus.DownloadCancelled);
                }
                else if (e.Error != null)
                {
                    var webError = e.Error as WebException;
                    // Only a WebException with the Timeout status counts as a timeout. Any other
                    // error, including a file error, gives DownloadFailed.
                    _xap.SetProgress(webError != null && webError.Status == WebExceptionStatus.Timeout
                        ? EzXapOperationStatus.DownloadTimeout : EzXapOperationStatus.DownloadFailed);
                }
                else
                {
                    // FilePath is set before the status and the event, so handlers of either
                    // already find the path in place.
                    _xap.FilePath = filePath;
                    _xap.SetProgress(100, EzXapOperationStatus.Downloaded);
                    _xap.OnRunFetchAndDownloadCompleted();
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Writes to a part file first, so an unfinished download never stands as a package.
        /// Returns false when cancelled.
        /// </summary>
        internal static bool Download(BackgroundWorker worker, Uri url, string filePath)
        {
            // For example, "Game.xap" downloads to "Game.xap.part" and is renamed only after the
            // loop ends without a cancel.
            string partPath = filePath + ".part";
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(partPath))
                {
                    // ContentLength is -1 when the server sends no length; the total > 0 check
                    // below then suppresses every percent report.
                    long total = response.ContentLength, done = 0;
                    var buffer = new byte[81920];
                    int read, percent = 0;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (worker.CancellationPending) break;
                        output.Write(buffer, 0, read);
                        done += read;
                        // A report goes out only when the whole percent changes. With a total of
                        // 1000, a read that takes done from 5 to 12 moves the percent from 0 to 1
                        // and reports once.
                        if (total > 0 && done * 100 / total != percent)
                        {
                            percent = (int)(done * 100 / total);
                            worker.ReportProgress(percent);
                        }
                    }
                }
                if (worker.CancellationPending) return false;
                // An existing file at the target path is replaced.
                if (File.Exists(filePath)) File.Delete(filePath);
                File.Move(partPath, filePath);
                return true;
            }
            finally
            {
                // Runs on every exit. After the move the part file is gone, so TryDeleteFile just
                // returns false; after a cancel or an error it removes the partial data.
                Tools.FileOperation.TryDeleteFile(partPath);
            }
        }

        /// <summary>
        /// Stops a running download, which then ends as DownloadCancelled.
        /// </summary>
        public void CancelFileDownloadAsync()
        {
            if (_worker != null && _worker.IsBusy) _worker.CancelAsync();
        }

        public void RestartDownloading()
        {
            if (_filePath != null) RunDownloadAsync(_filePath);
        }
    }
}
