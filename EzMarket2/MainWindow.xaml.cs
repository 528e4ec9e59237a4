/*
 * Runs the main window as a tray-backed shell: it builds a notify icon when constructed, hooks the
 * native message loop once a window handle exists, and turns incoming copy-data messages into xap
 * items from a string read out of a temp file. Hiding and restoring go through
 * QPan_MiniMizedToTuoPan and QPan_OpenFromTuoPan, which set ShowInTaskbar; that flag is then read
 * to tell whether the window is currently in the tray. The isHide field decides whether a close
 * request only hides the window or really exits, and the tray menu's exit item clears it before
 * closing.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using EzMarket;
using Microsoft.Win32;
using Ionic.Zip;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using EzMarket.LocalTools;
using System.Net.Cache;
using EzMarket.WP7Tools.XapTools;
using System.Windows.Threading;
using EzMarket.Tools;
using EzMarket.WP7Tools;
using Debug = System.Diagnostics.Debug;
namespace EzMarket
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// True by default, so a plain close hides to the tray when the setting allows;
        /// item_Exit_Click sets it false for one real exit, and OnClosing sets it back to true on
        /// that path, so an exit the user cancels does not turn later closes into exits.
        /// </summary>
        bool isHide = true;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook can only be added once the window has a native source, which is why it is
            // done here rather than in the constructor.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }
        /// <summary>
        /// lParam is not read; both branches take their input from
        /// XapTools.TryToReadStringFromTempFile, so the string must already be in that file when
        /// the message arrives.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)    
        {
            handled = false;
            if (msg == WindowsFormsMessageCode.WM_COPYDATA) // WM_COPYDATA
            {
                string result = XapTools.TryToReadStringFromTempFile();
                // The value "noArgs" means nothing was passed, so the window is only brought
                // forward; any other string is used to build an EzXap.
                if (result != "noArgs")
                {
                    EzXap xap = new EzXap(result);
                    // ShowInTaskbar false means the window sits in the tray, so the xap opens in
                    // its own operation window; otherwise the main window is activated, switched
                    // to the input list, and the xap is added to InputXapCol.
                    if (!ShowInTaskbar)
                    {
                        OneSingleLocalXapOperationWindow.Show(xap);
                    }
                    else
                    {
                        UIHelper.ActivateWindow(this);
                        InputXapList.IsChecked = true;
                        App.XapViewModelDataContext.TryAddXapItem(xap, App.XapViewModelDataContext.InputXapCol);
                    }
                }
                else
                {
                    UIHelper.ActivateWindow(this);
                }
                handled = true;
            }
            // For this second message code the temp-file string becomes argument {0} of the
            // ItemURL setting, with the Locale setting as {1}, and the online item opens in a
            // VirtualXapWindow; handled is left false here.
            if (msg == WindowsFormsMessageCode.WM_COPYDATA + 16)
            {
                string result = XapTools.TryToReadStringFromTempFile();
                Uri url = new Uri(string.Format(EzMarket.WP7Tools.Properties.Settings.Default.ItemURL, result, EzMarket.WP7Tools.Properties.Settings.Default.Locale));
                EzXap xap = new EzXap(url);
                VirtualXapWindow.Show(xap);
            }
            return IntPtr.Zero;
        }

        public MainWindow()
        {
            InitializeComponent();
            // Skipping Initiate in the designer keeps the tray icon, event hooks and view-model
            // access out of design-time rendering.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) Initiate();
        }

        private void Initiate()
        {
            IconShow();
            Search.Checked += new RoutedEventHandler(Search_Checked);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            // Calls Ntexe_Checked directly when the box is already checked at start, so its web
            // page is initialised without waiting for a Checked event.
            if (Ntexe.IsChecked.Value) Ntexe_Checked(new object(), new RoutedEventArgs());
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The bubble data contexts are set on Loaded, each bound to one collection of
            // App.XapViewModelDataContext.
            cBubble_Deploy.DataContext = App.XapViewModelDataContext.InputXapCol;
            cBubble_Download.DataContext = App.XapViewModelDataContext.DownloadXapCol;
        }

        void Search_Checked(object sender, RoutedEventArgs e)
        {
            // ScanNewGuid runs both when the search tab is checked and on every window activation.
            ZuneSearchResault.SearchView.ScanNewGuid();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            ZuneSearchResault.SearchView.ScanNewGuid();
        }

        void Ntexe_Checked(object sender, RoutedEventArgs e)
        {
            if (Ntexe.IsChecked.Value)
            {
                // Does nothing when the box is unchecked or NtexeWebPage is null.
                if (NtexeWebPage != null)
                {
                    (NtexeWebPage.LayoutRoot.DataContext as WebPageModel).Initiate(NtexeWebPage.webBrowser);
                }
            }
        }



        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // With the tray setting off, a close exits like the tray menu's Exit, through the
            // unfinished-operations prompt.
            if (isHide && Properties.Settings.Default.HideToSysTrayAfterMainWindowClosed)
            {
                // Cancelling the close keeps the window alive; it is hidden and taken out of the
                // taskbar instead.
                e.Cancel = true;
                QPan_MiniMizedToTuoPan();
            }
            else
            {
                isHide = true;

                // The user is asked only when OperateXapCol still holds items; answering No
                // cancels the exit.
                if (App.XapViewModelDataContext.OperateXapCol.Count != 0) if (MessageBox.Show("尚有操作未完成，确定要退出吗？", "注意", MessageBoxButton.YesNo) == MessageBoxResult.No) e.Cancel = true;
            }
            // The tray icon stays visible only while the window survives; on a real exit it is
            // hidden first.
            notifyIcon.Visible = e.Cancel;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Closing the main window also closes every other window the application has open.
            foreach (var item in Application.Current.Windows)
            {
                (item as Window).Close();
            }
            base.OnClosed(e);
        }

        private void InputXapList_DragEnter(object sender, DragEventArgs e)
        {
            // Dragging over the input list checks it, and its Checked handler then restores the
            // window from the tray.
            InputXapList.IsChecked = true;
        }

        private void InputXapList_Checked(object sender, RoutedEventArgs e)
        {
            QPan_OpenFromTuoPan();
        }

        System.Windows.Forms.NotifyIcon notifyIcon;
        public void IconShow()
        {
            // Created once from Initiate; its Exit menu item is the only path here that sets
            // isHide to false.
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.BalloonTipText = "EzMarket2已最小化到系统托盘";
            notifyIcon.Text = "EzMarket2";
            notifyIcon.Icon = Properties.Resources.Icon2;
            notifyIcon.Visible = true;
            notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);

            System.Windows.Forms.ContextMenuStrip contextMenus = new System.Windows.Forms.ContextMenuStrip();

            System.Windows.Forms.ToolStripMenuItem itemExit = new System.Windows.Forms.ToolStripMenuItem();
            itemExit.Text = "退出";
            itemExit.Click += new EventHandler(item_Exit_Click);

            contextMenus.Items.Add(itemExit);
            notifyIcon.ContextMenuStrip = contextMenus;
        }

        void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //left click toggle show or hide
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // A left click toggles: ShowInTaskbar true means the window is showing, so it goes
                // to the tray, otherwise it is restored.
                if (ShowInTaskbar)
                    QPan_MiniMizedToTuoPan();
                else
                    QPan_OpenFromTuoPan();
            }
            //right click menu popup 
            else if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                notifyIcon.ContextMenuStrip.Show(System.Windows.Forms.Control.MousePosition);
            }
        }
        void item_Exit_Click(object sender, EventArgs e)
        {
            isHide = false;
            Close();
        }

        public void QPan_MiniMizedToTuoPan()
        {
            // Hiding, removing from the taskbar and minimizing go together; QPan_OpenFromTuoPan
            // only restores ShowInTaskbar and leaves bringing the window back to
            // UIHelper.ActivateWindow.
            Hide();
            ShowInTaskbar = false;
            WindowState = WindowState.Minimized;
        }
        public void QPan_OpenFromTuoPan()
        {
            ShowInTaskbar = true;
            UIHelper.ActivateWindow(this);
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {

        }

        private void InputXapList_Click(object sender, RoutedEventArgs e)
        {
            // Loads all xaps from the download folder only when the setting is on and the input
            // list is empty, so returning to a filled list does not load it again.
            if (EzMarket.Properties.Settings.Default.LoadDownloadedXap)
            {
                if (App.XapViewModelDataContext.InputXapCol.Count == 0)
                {
                    XapOpearionHelper.RunLoadAllXapsAsync(EzMarket.Properties.Settings.Default.DownloadFolder);
                }
            }
        }

        private void Download_Checked(object sender, RoutedEventArgs e)
        {
            QPan_OpenFromTuoPan();
        }
    }
}
