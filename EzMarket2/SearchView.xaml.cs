/*
 * Provides a search page that takes either a keyword or a GUID, runs the search through a
 * SearchHelper and shows the results in a sortable list. A GUID, whether typed in or picked up
 * from the clipboard, opens a window for that single item, whose URL is built from the ItemURL
 * setting, the GUID and the locale. Any other text first writes the chosen locale and store into
 * Settings and then starts an async search, whose completion handler replaces the result
 * collection and starts icon downloads. Selecting rows mirrors the selection into
 * App.XapViewModelDataContext.SelectedVitualXaps, which the download, copy-address and
 * double-click handlers read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using EzMarket.WP7Tools.XapTools;
using EzMarket.WP7Tools.NetTools;
using EzMarket.WP7Tools.Properties;
using EzMarket.Tools;
using EzMarket.WP7Tools;
using EzMarket.Localization;
using EzMarket.LocalTools;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Threading;
using System.Windows.Media;
using Expression.Blend.SampleData.SampleDataSource;
namespace EzMarket
{
    public partial class SearchView : UserControl, INotifyPropertyChanged
    {
        #region Status Bind

        ObservableCollection<EzXap> _searchResultXapCollection;
        public ObservableCollection<EzXap> SearchResultXapCollection
        {
            get { return _searchResultXapCollection; }
            set { if (_searchResultXapCollection != value) { _searchResultXapCollection = value; NotifyPropertyChanged("SearchResultXapCollection"); } }
        }

        private bool _isAdding = false;
        public bool IsAdding
        {
            get
            {
                return _isAdding;
            }
            set
            {
                if (_isAdding != value)
                {
                    _isAdding = value;
                    NotifyPropertyChanged("IsAdding");
                }
            }
        }

        SearchHelper _searchHelper;
        public SearchHelper SearchHelper
        {
            get
            {
                // The helper is created on first access through the setter, so PropertyChanged
                // fires and the SearchCompleted handler is attached once per helper.
                if (_searchHelper == null)
                {
                    SearchHelper = new SearchHelper();
                    SearchHelper.SearchCompleted += (s, e) =>
                    {
                        // A cancelled search leaves the current results and the status text
                        // untouched.
                        if (e.Cancelled) return;
                        SearchResultXapCollection = e.AcquiredCollection;
                        txtBlock_Status.Visibility = Visibility.Collapsed;
                        listView_SearchResult.ItemsSource = SearchResultXapCollection;
                        foreach (EzXap x in SearchResultXapCollection)
                        {
                            // Each result starts its own 64-pixel icon download, and
                            // btn_Search_Click cancels these before a new search starts.
                            x.FetchHelper.RunDownloadIconAsync(XapProperties.AppIconSize.Size64);
                        }
                    };
                }

                return _searchHelper;
            }
            set { if (_searchHelper != value) { _searchHelper = value; NotifyPropertyChanged("SearchHelper"); } }
        }

        #endregion

        public SearchView()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
                Initiate();
        }


        void Initiate()
        {
            listView_SearchResult.DataContext = this;
            txtBlock_Status.DataContext = this;
            // The status text stays hidden until a keyword search starts, and the completion
            // handler hides it again.
            txtBlock_Status.Visibility = Visibility.Collapsed;
        }

        #region Search

        void OnScorllCommandForListView(object sender, ExecutedRoutedEventArgs e)
        {
            RoutedCommand command = (RoutedCommand)e.Command;

            if (command.Name.Equals("LineDown", StringComparison.CurrentCultureIgnoreCase))
            {
            }
            else if (command.Name.Equals("ScrollToVerticalOffset", StringComparison.CurrentCultureIgnoreCase))
            {
            }
        }

        private void btn_Search_Click(object sender, RoutedEventArgs e)
        {
            // Italic text marks the placeholder that txtBlock_SearchText_GotFocus clears, so a
            // search never runs on the placeholder text.
            if (txtBlock_SearchText.FontStyle == FontStyles.Italic) return;
            string keyWord = txtBlock_SearchText.Text.Trim();

            if (string.IsNullOrEmpty(keyWord)) return;

            // A GUID skips the search: ItemURL is formatted with the GUID as the first argument
            // and the current locale as the second, and the item opens directly. A malformed URL
            // lands in the catch and is shown in a message box.
            if (XapTools.IsStringGuid(keyWord))
            {
                try
                {
                    Uri uri = new Uri(string.Format(Settings.Default.ItemURL, keyWord, Settings.Default.Locale));
                    VirtualXapWindow.Show(new EzXap(uri));
                }
                catch (Exception ce)
                {
                    MessageBox.Show("错误：\n" + ce.Message);
                }
            }
            else
            {
                txtBlock_Status.Visibility = Visibility.Visible;

                if (SearchResultXapCollection != null)
                {
                    // The ItemsSource is detached before Items.Clear, and the pending icon
                    // download of each old result is cancelled.
                    listView_SearchResult.ItemsSource = null;
                    listView_SearchResult.Items.Clear();
                    foreach (EzXap x in SearchResultXapCollection)
                    {
                        x.FetchHelper.CancelDownloadIcon();
                    }

                }
                // The locale and store choices are written into Settings before RunSearchAsync is
                // called.
                Settings.Default.Locale = (Localse.SelectedItem as LocalesItem).Value;
                // Picking the item whose Value is "all" joins the values of the items from index 1
                // to the end, with "&store=" between them; index 0 is skipped. For items "all",
                // "a" and "b" the result is "a&store=b", and with only one item the result is an
                // empty string.
                if ((Stores.SelectedItem as StroresItem).Value == "all")
                {
                    string tempStores = "";
                    for (int i = 1; i < Stores.Items.Count; i++)
                    {
                        string v = (Stores.Items[i] as StroresItem).Value;
                        if (i == Stores.Items.Count - 1)
                        {
                            tempStores += v;
                        }
                        else
                        {
                            tempStores += v + "&store=";
                        }
                    }
                    Settings.Default.Store = tempStores;
                }
                else
                {
                    Settings.Default.Store = (Stores.SelectedItem as StroresItem).Value;
                }
                SearchHelper.RunSearchAsync(keyWord);
            }
        }
        #endregion
        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Descending;

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Sorting is skipped on an empty list, on the padding header and on the header that
            // has that literal text.
            if (listView_SearchResult.Items.Count == 0) return;
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    if ((string)headerClicked.Column.Header == "图标") return;
                    ListSortDirection direction;
                    // A header clicked for the first time, or after a different header, sorts
                    // descending; clicking the same header again flips the last direction.
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // The header text is mapped to the EzXap property name that
                    // ListViewColumnSorter sorts on.
                    string header = XapTools.GridViewColumHeaderToXapModelPropertyName(headerClicked.Column.Header);

                    ListViewColumnSorter.Sort(listView_SearchResult, header, direction);

                    // These are stored only after sorting, so the next click on the same header
                    // can toggle the direction.
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        private void Download(bool deployAfterDownload)
        {
            // Works on the selection that listView_SearchResult_SelectionChanged mirrored, and
            // sets the deploy flag on each item before passing it to the download helper.
            foreach (EzXap item in App.XapViewModelDataContext.SelectedVitualXaps)
            {
                item.DeployAfterDownload = deployAfterDownload;
                XapOpearionHelper.DownloadXap(item);
            }
        }

        private void btn_Download_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selection; otherwise the downloads start and the main
            // window's Download toggle is checked.
            if (listView_SearchResult.SelectedIndex == -1) return;
            Download(false);
            (Application.Current.MainWindow as MainWindow).Download.IsChecked = true;
        }

        private void btn_DownloadAndDeploy_Click(object sender, RoutedEventArgs e)
        {
            // Same as the plain download, except that each item is flagged to deploy once it has
            // downloaded.
            if (listView_SearchResult.SelectedIndex == -1) return;
            Download(true);
            (Application.Current.MainWindow as MainWindow).Download.IsChecked = true;
        }

        private void listView_SearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listView_SearchResult.SelectedIndex == -1) return;
            // More than one selected row moves to the ShowOperation state, and a single row moves
            // to HideOperation.
            if (listView_SearchResult.SelectedItems.Count > 1)
            {
                VisualStateManager.GoToElementState(LayoutRoot, "ShowOperation", true);
            }
            else
            {
                VisualStateManager.GoToElementState(LayoutRoot, "HideOperation", true);
            }

            // The shared list is cleared and refilled from the current ListView selection on every
            // change.
            App.XapViewModelDataContext.SelectedVitualXaps.Clear();
            App.XapViewModelDataContext.TryAddXapItems(listView_SearchResult.SelectedItems, App.XapViewModelDataContext.SelectedVitualXaps);
        }

        private void listView_SearchResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listView_SearchResult.SelectedIndex == -1) return;
            // Opens the first item of the mirrored selection that SelectionChanged filled.
            VirtualXapWindow.Show(App.XapViewModelDataContext.SelectedVitualXaps[0]);
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void btn_CopyDownloadUri_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied here, as the task runs while it may change.
            var selectedXaps = new System.Collections.Generic.List<EzXap>(App.XapViewModelDataContext.SelectedVitualXaps);
            // FetchInfoFromItemUrl runs for every item on a background task, and the download
            // addresses are joined one per line. Only the clipboard write and the message box go
            // back to the UI thread through the Dispatcher.
            Task.Factory.StartNew(() =>
            {
                string uris = "";
                foreach (var item in selectedXaps)
                {
                    item.FetchHelper.FetchInfoFromItemUrl();
                    uris += item.DownloadUrl + "\n";
                }
                this.Dispatcher.BeginInvoke(new ThreadStart(() =>
                     {
                         XapTools.CopyObjectToClipBoard(uris);
                         MessageBox.Show("地址已存放至剪切板中");
                     }));
            }
);
        }
        string lastGuid = "";
        string newGuid = "";
        /// <summary>
        /// Reads the clipboard text and, for a GUID other than the last one opened, remembers it
        /// and shows the GUID button. The same GUID, once it has been opened, shows nothing.
        /// </summary>
        public void ScanNewGuid()
        {
            string guid = Clipboard.GetText();
            if (XapTools.IsStringGuid(guid))
            {
                if (guid != this.lastGuid)
                {
                    this.newGuid = guid;
                    VisualStateManager.GoToElementState(this.LayoutRoot, "GuidButtonShown", true);
                }
            }

        }

        private void btn_GetGuid_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri uri = new Uri(string.Format(Settings.Default.ItemURL, newGuid, Settings.Default.Locale));
                VirtualXapWindow.Show(new EzXap(uri));
                // lastGuid is updated only after the window opens, so after a failure the button
                // stays shown and the same GUID can be tried again.
                lastGuid = newGuid;
                VisualStateManager.GoToElementState(this.LayoutRoot, "GuidButtonHidden", true);
            }
            catch (Exception ce)
            {
                MessageBox.Show("错误：\n" + ce.Message);
            }

        }

        private void txtBlock_SearchText_GotFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder is cleared only once, because the Normal style set here turns off
            // both this branch and the italic check in btn_Search_Click.
            if (txtBlock_SearchText.FontStyle == FontStyles.Italic)
            {
                txtBlock_SearchText.Text = "";
                txtBlock_SearchText.FontStyle = FontStyles.Normal;
                txtBlock_SearchText.Foreground = Brushes.White;
            }
        }






    }
}
