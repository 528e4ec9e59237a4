/*
 * Holds one package's identity, marketplace properties, operation status and pending manifest
 * changes, and raises PropertyChanged for the bindings. Both constructors call Initiate first,
 * which creates the three helpers, each given this instance. The file constructor then sets
 * FilePath before FetchHelper reads the local package. Setting AppProperties also copies a
 * non-empty ProductID into AppGuid and notifies the derived properties that read from it. The Will
 * flags set IsInfoModified when changed through their setters, while ResetFlags writes the fields
 * directly and clears that mark.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;

namespace EzMarket.WP7Tools.XapTools
{
    /// <summary>
    /// One package: a .xap on disk, or an app of the marketplace known by its item address. Every
    /// list matches packages on AppGuid.
    /// </summary>
    public class EzXap : INotifyPropertyChanged
    {
        #region Construction
        /// <summary>
        /// Reads the package file. A damaged zip throws ZipException.
        /// </summary>
        public EzXap(string filePath)
        {
            // Initiate runs before FilePath is set, so the helpers and the screenshot list exist
            // when FetchInfoFromLocalPath runs.
            Initiate();
            FilePath = filePath;
            FetchHelper.FetchInfoFromLocalPath(this);
        }

        /// <summary>
        /// A marketplace app; its details come later through FetchHelper. The guid is taken from
        /// the address, so the app can be matched before anything was fetched.
        /// </summary>
        public EzXap(Uri itemUrl)
        {
            Initiate();
            ItemUrl = itemUrl;
            // An empty properties object keeps AppName and the other derived getters from
            // dereferencing null before anything is fetched.
            _appProperties = new XapProperties();
            // Takes the first path segment that parses as a guid after unescaping, trimming '/'
            // and NormalizeGuid; it is null when no segment parses.
            AppGuid = itemUrl.Segments.Select(s => XapProperties.NormalizeGuid(Uri.UnescapeDataString(s.Trim('/'))))
                .FirstOrDefault(s => { Guid g; return Guid.TryParse(s, out g); });
        }

        private void Initiate()
        {
            _status = EzXapOperationStatus.Normal;
            ScreenshotsBitmapImageList = new ObservableCollection<BitmapImage>();
            FetchHelper = new FetchHelper(this);
            DownloadHelper = new DownloadHelper(this);
            ModifyHelper = new ModifyHelper(this);
        }
        #endregion

        #region Helpers
        public FetchHelper FetchHelper { get; private set; }
        public DownloadHelper DownloadHelper { get; private set; }
        public ModifyHelper ModifyHelper { get; private set; }
        #endregion

        #region Package values
        public Uri ItemUrl { get; private set; }

        private string _appGuid;
        public string AppGuid
        {
            get { return _appGuid; }
            set { if (_appGuid != value) { _appGuid = value; NotifyPropertyChanged("AppGuid"); } }
        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set { if (_filePath != value) { _filePath = value; NotifyPropertyChanged("FilePath"); } }
        }

        private XapProperties _appProperties;
        public XapProperties AppProperties
        {
            get { return _appProperties; }
            set
            {
                if (_appProperties != value)
                {
                    _appProperties = value;
                    // An empty ProductID keeps the guid already read from the item address or the
                    // file.
                    if (!string.IsNullOrEmpty(value.ProductID)) AppGuid = value.ProductID;
                    NotifyPropertyChanged("AppProperties");
                    NotifyPropertyChanged("AppName");
                    NotifyPropertyChanged("VersionOnZuneMarket");
                    NotifyPropertyChanged("XapCategory");
                    NotifyPropertyChanged("DownloadUrl");
                }
            }
        }

        public string AppName
        {
            get { return AppProperties.AppName; }
        }

        public string VersionOnZuneMarket
        {
            get { return AppProperties.Version; }
        }

        /// <summary>
        /// The folder under the download folder, ending in '/'.
        /// </summary>
        public string XapCategory
        {
            // For example, the category "games:new" gives "gamesnew/", and no category gives
            // "apps/".
            get { return Tools.FileOperation.ClearName(string.IsNullOrEmpty(AppProperties.Category) ? "apps" : AppProperties.Category) + "/"; }
        }

        public string DownloadUrl
        {
            get { return AppProperties.DownloadUrl; }
        }
        #endregion

        #region Operation
        private EzXapOperationStatus _status;
        public EzXapOperationStatus Status
        {
            get { return _status; }
        }

        private int _progress;
        public int Progress
        {
            get { return _progress; }
        }

        public void SetProgress(EzXapOperationStatus status)
        {
            // Setting the same status again raises nothing.
            if (_status != status)
            {
                _status = status;
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Progress and status each notify separately and only when they change. Calling with 42
        /// twice and the same status raises nothing the second time.
        /// </summary>
        public void SetProgress(int percent, EzXapOperationStatus status)
        {
            if (_progress != percent)
            {
                _progress = percent;
                NotifyPropertyChanged("Progress");
            }
            SetProgress(status);
        }

        public bool DeployAfterDownload { get; set; }
        /// <summary>
        /// Read by EzDevice for one deploy and cleared after it, whatever the outcome.
        /// </summary>
        public bool ForeceDeploy { get; set; }

        public event EventHandler<RunFetchAndDownloadCompletedEventArgs> RunFetchAndDownloadCompleted;

        /// <summary>
        /// Fetches the item when its package address is not known yet, then downloads the package
        /// to filePath. The event comes, on the caller's thread, once the file is there.
        /// </summary>
        public void RunFetchAndDownloadAsync(string filePath)
        {
            DownloadHelper.RunDownloadAsync(filePath);
        }

        public void ClearRunFetchAndDownloadCompletedSubscriber()
        {
            // Removes every handler of RunFetchAndDownloadCompleted at once.
            RunFetchAndDownloadCompleted = null;
        }

        internal void OnRunFetchAndDownloadCompleted()
        {
            if (RunFetchAndDownloadCompleted != null)
                RunFetchAndDownloadCompleted(this, new RunFetchAndDownloadCompletedEventArgs(this));
        }
        #endregion

        #region Manifest changes
        private bool _isInfoModified;
        public bool IsInfoModified
        {
            get { return _isInfoModified; }
            set { if (_isInfoModified != value) { _isInfoModified = value; NotifyPropertyChanged("IsInfoModified"); } }
        }

        private bool _willResumable;
        public bool WillResumable
        {
            get { return _willResumable; }
            // Each of these flag setters marks the package as modified on a change, which makes
            // EzDevice rewrite the manifest before deploying.
            set { if (_willResumable != value) { _willResumable = value; IsInfoModified = true; NotifyPropertyChanged("WillResumable"); } }
        }

        private bool _willInSetting;
        public bool WillInSetting
        {
            get { return _willInSetting; }
            set { if (_willInSetting != value) { _willInSetting = value; IsInfoModified = true; NotifyPropertyChanged("WillInSetting"); } }
        }

        private bool _will32Bit;
        public bool Will32Bit
        {
            get { return _will32Bit; }
            set { if (_will32Bit != value) { _will32Bit = value; IsInfoModified = true; NotifyPropertyChanged("Will32Bit"); } }
        }

        private bool _willBigIcon;
        public bool WillBigIcon
        {
            get { return _willBigIcon; }
            set { if (_willBigIcon != value) { _willBigIcon = value; IsInfoModified = true; NotifyPropertyChanged("WillBigIcon"); } }
        }

        /// <summary>
        /// Takes the flags as the manifest holds them, with no change pending.
        /// </summary>
        internal void ResetFlags(XapProperties properties)
        {
            // The fields are written directly so the setters do not set IsInfoModified. The mark
            // is cleared last, after the four notifications.
            _willResumable = properties.IsResumable;
            _willInSetting = properties.IsInSetting;
            _will32Bit = properties.Is32Bit;
            _willBigIcon = properties.HasBigIcon;
            NotifyPropertyChanged("WillResumable");
            NotifyPropertyChanged("WillInSetting");
            NotifyPropertyChanged("Will32Bit");
            NotifyPropertyChanged("WillBigIcon");
            IsInfoModified = false;
        }
        #endregion

        #region Images
        private BitmapImage _iconBitmap;
        public BitmapImage IconBitmap
        {
            get { return _iconBitmap; }
            set { if (_iconBitmap != value) { _iconBitmap = value; NotifyPropertyChanged("IconBitmap"); } }
        }

        private BitmapImage _bgIconBitmap;
        public BitmapImage BGIconBitmap
        {
            get { return _bgIconBitmap; }
            set { if (_bgIconBitmap != value) { _bgIconBitmap = value; NotifyPropertyChanged("BGIconBitmap"); } }
        }

        private BitmapImage _willSetIcon;
        /// <summary>
        /// The icon ModifyHelper writes; it is IconBitmap while no other one was chosen.
        /// </summary>
        public BitmapImage WillSetIcon
        {
            get { return _willSetIcon; }
            set { if (_willSetIcon != value) { _willSetIcon = value; NotifyPropertyChanged("WillSetIcon"); } }
        }

        private BitmapImage _willSetBigIcon;
        public BitmapImage WillSetBigIcon
        {
            get { return _willSetBigIcon; }
            set { if (_willSetBigIcon != value) { _willSetBigIcon = value; NotifyPropertyChanged("WillSetBigIcon"); } }
        }

        public ObservableCollection<BitmapImage> ScreenshotsBitmapImageList { get; private set; }

        private int _downloadIconProgress;
        public int DownloadIconProgress
        {
            get { return _downloadIconProgress; }
            set { if (_downloadIconProgress != value) { _downloadIconProgress = value; NotifyPropertyChanged("DownloadIconProgress"); } }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Internal, so code in this assembly, such as the helpers, can raise notifications for
        /// this package.
        /// </summary>
        internal void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class RunFetchAndDownloadCompletedEventArgs : EventArgs
    {
        public EzXap DownloadedXap { get; private set; }

        public RunFetchAndDownloadCompletedEventArgs(EzXap downloadedXap)
        {
            DownloadedXap = downloadedXap;
        }
    }
}
