/*
 * View model behind VirtualXapWindow that holds one EzXap and exposes commands acting on it, each
 * created on first read and cached. Initiate must be called first: it records the window and sets
 * CurrentXap, which the copy and folder commands read instead of their command parameter. The
 * thumbnail command chains work through FetchItemUrlInfoCompleted, whose handler starts the
 * thumbnail and icon downloads, and that subscription is removed when the window closes. Both
 * download commands switch the main window to its download tab before the download starts.
 */
using EzMarket.Properties;
using EzMarket.Tools;
using EzMarket.WP7Tools.XapTools;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace EzMarket
{
    public class VitualXapDetailViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Window hosting this view model; set by Initiate and closed by ShowDownloadListView when
        /// CloseVWAfterClickingDownload is on.
        /// </summary>
        private VirtualXapWindow _container;
        private EzXap _currentXap;
        private ICommand _downloadThumbsCmd;
        private ICommand _downloadXapCmd;
        private ICommand _downloadXapAndDeployCmd;
        private ICommand _copyGuidCmd;
        private ICommand _copyDownloadUriCmd;
        private ICommand _openXapCateFolderCmd;
        private ICommand _openXapCacheFolderCmd;

        public EzXap CurrentXap
        {
            get { return _currentXap; }
            set { if (_currentXap != value) { _currentXap = value; NotifyPropertyChanged("CurrentXap"); } }
        }

        public ICommand DownloadThumbsCmd
        {
            get
            {
                if (_downloadThumbsCmd == null)
                    _downloadThumbsCmd = new DelegateCommand<EzXap>((xap) =>
                    {
                        // Removing before adding keeps repeated runs on the same XAP from stacking
                        // extra subscriptions, which would start the thumbnail and icon downloads
                        // more than once.
                        xap.FetchHelper.FetchItemUrlInfoCompleted -= FetchHelper_FetchItemUrlInfoCompleted;
                        xap.FetchHelper.FetchItemUrlInfoCompleted += FetchHelper_FetchItemUrlInfoCompleted;
                        xap.FetchHelper.RunFetchItemUrlInfoAsync();
                    });
                return _downloadThumbsCmd;
            }
            set { if (_downloadThumbsCmd != value) { _downloadThumbsCmd = value; } }
        }

        public ICommand DownloadXapCmd
        {
            get
            {
                if (_downloadXapCmd == null)
                    _downloadXapCmd = new DelegateCommand<EzXap>((xap) =>
                    {
                        // The main window is brought forward first, and the detail window may
                        // close here, before the download is handed off.
                        ShowDownloadListView();
                        EzMarket.LocalTools.XapOpearionHelper.DownloadXap(xap);
                    });
                return _downloadXapCmd;
            }
            set { if (_downloadXapCmd != value) { _downloadXapCmd = value; } }
        }

        public ICommand DownloadXapAndDeployCmd
        {
            get
            {
                if (_downloadXapAndDeployCmd == null)
                    _downloadXapAndDeployCmd = new DelegateCommand<EzXap>((xap) =>
                    {
                        // Marks the XAP for deployment, then reuses DownloadXapCmd so both
                        // commands share the same window switching and download path.
                        xap.DeployAfterDownload = true;
                        this.DownloadXapCmd.Execute(xap);
                    });
                return _downloadXapAndDeployCmd;
            }
            set { if (_downloadXapAndDeployCmd != value) { _downloadXapAndDeployCmd = value; } }
        }

        public ICommand CopyGuidCmd
        {
            // Copies from CurrentXap rather than the command parameter, so the result depends on
            // what Initiate set.
            get { if (_copyGuidCmd == null) _copyGuidCmd = new DelegateCommand<EzXap>((xap) => XapTools.CopyObjectToClipBoard(_currentXap.AppGuid)); return _copyGuidCmd; }
            set { if (_copyGuidCmd != value) { _copyGuidCmd = value; } }
        }

        public ICommand CopyDownloadUriCmd
        {
            get { if (_copyDownloadUriCmd == null) _copyDownloadUriCmd = new DelegateCommand<EzXap>((t) => XapTools.CopyObjectToClipBoard(_currentXap.DownloadUrl)); return _copyDownloadUriCmd; }
            set { if (_copyDownloadUriCmd != value) { _copyDownloadUriCmd = value; } }
        }

        public ICommand OpenXapCateFolderCmd
        {
            get
            {
                if (_openXapCateFolderCmd == null)
                    _openXapCateFolderCmd = new DelegateCommand<EzXap>((t) =>
                    {
                        // Download folder plus category with forward slashes turned into
                        // backslashes; a category "games/puzzle" ends in \games\puzzle.
                        // CreateDirectory leaves an existing folder alone, so Explorer opens on a
                        // folder that exists.
                        var dir = (Settings.Default.DownloadFolder + CurrentXap.XapCategory).Replace("/", "\\");
                        System.IO.Directory.CreateDirectory(dir);
                        DirectoryOperation.OpenExplorer(dir);
                    });
                return _openXapCateFolderCmd;
            }
            set { if (_openXapCateFolderCmd != value) { _openXapCateFolderCmd = value; } }
        }

        public ICommand OpenXapCacheFolderCmd
        {
            get
            {
                if (_openXapCacheFolderCmd == null)
                    _openXapCacheFolderCmd = new DelegateCommand<EzXap>((t) =>
                    {
                        // The folder name is the app name and market version joined and passed
                        // through ClearName, followed by "_[" + AppGuid + "]"; the guid part is
                        // not cleaned.
                        var dir = FetchHelper.Image_Save_Temp_Path + EzMarket.WP7Tools.Tools.FileOperation.ClearName(CurrentXap.AppName + CurrentXap.VersionOnZuneMarket) + "_[" + CurrentXap.AppGuid + "]";
                        System.IO.Directory.CreateDirectory(dir);
                        DirectoryOperation.OpenExplorer(dir);
                    });
                return _openXapCacheFolderCmd;
            }
            set { if (_openXapCacheFolderCmd != value) { _openXapCacheFolderCmd = value; } }
        }

        /// <summary>
        /// Set CurrentXap in ViewWindow thru this function
        /// </summary>
        /// <param name="xap"></param>
        /// <param name="window"></param>
        public void Initiate(EzXap xap, VirtualXapWindow window)
        {
            _container = window;
            // Setting CurrentXap raises PropertyChanged, so bindings switch to the new XAP.
            CurrentXap = xap;
            // When the window closes, detaches the handler that DownloadThumbsCmd adds on this
            // xap, so a late fetch result no longer starts downloads.
            _container.Closed += (s, e) => xap.FetchHelper.FetchItemUrlInfoCompleted -= FetchHelper_FetchItemUrlInfoCompleted;
        }

        private void ShowDownloadListView()
        {
            // If the main window is missing or of another type, a new MainWindow replaces it, so
            // the casts below hold.
            if (!(Application.Current.MainWindow is MainWindow))
            {
                Application.Current.MainWindow = new MainWindow();
                Application.Current.MainWindow.Show();
            }
            Application.Current.MainWindow.ActivateWindow();
            ((MainWindow)Application.Current.MainWindow).Download.IsChecked = true;
            ((MainWindow)Application.Current.MainWindow).ZuneSearchResault.SearchView.listView_SearchResult.BringIntoView();
            if (Settings.Default.CloseVWAfterClickingDownload)
                _container.Close();
        }

        private void FetchHelper_FetchItemUrlInfoCompleted(object sender, FetchInfoCompletedEventArgs e)
        {
            // Runs after the item's URL info arrives and starts the thumbnail download and the
            // H173 icon download for the XAP named in the event arguments.
            e.FetchedXap.FetchHelper.RunDownloadThumbAsync();
            e.FetchedXap.FetchHelper.RunDownloadIconAsync(XapProperties.AppIconSize.H173);
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
