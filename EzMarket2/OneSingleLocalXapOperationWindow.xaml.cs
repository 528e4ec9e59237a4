/*
 * Shows one package and lets the user deploy it to, or uninstall it from, the current device
 * through the application-wide device and package view models. The shown package can be changed
 * three ways: the static Show helper, the CurrentXap setter, or a WM_COPYDATA message whose
 * payload is read from a temp file rather than from the message. Initiate sets the DataContext,
 * points the buttons at the device view model, attaches a connection handler and creates the
 * toggle command, so bindings and the command work only after it runs. Status changes on the shown
 * package raise XapModelStateChanged for the UI.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using EzMarket.WP7Tools.DeviceTools;
using EzMarket.Tools;
using EzMarket.WP7Tools.XapTools;
using Ionic.Zip;

namespace EzMarket
{
    /// <summary>
    /// OneSingleLocalXapOperationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OneSingleLocalXapOperationWindow : Window, INotifyPropertyChanged
    {
        #region Properties

        private EzXap _currentXap;
        public EzXap CurrentXap
        {
            get { return _currentXap; }
            set
            {
                // The window follows the Status of whichever package it shows.
                if (_currentXap != value)
                {
                    // Unsubscribing before the swap means a replaced package can no longer set
                    // XapModelStateChanged on this window.
                    if (_currentXap != null) _currentXap.PropertyChanged -= CurrentXap_PropertyChanged;
                    _currentXap = value; NotifyPropertyChanged("CurrentXap");
                    if (_currentXap != null) _currentXap.PropertyChanged += CurrentXap_PropertyChanged;
                }
            }
        }

        private bool _isModifyPanelShown;
        public bool IsModifyPanelShown
        {
            get { return _isModifyPanelShown; }
            set
            {
                if (_isModifyPanelShown != value)
                {
                    _isModifyPanelShown = value;
                    NotifyPropertyChanged("IsModifyPanelShown");
                }
            }
        }


        private bool _xapModelStateChanged;
        /// <summary>
        /// Set to true when the shown package reports a Status change.
        /// </summary>
        public bool XapModelStateChanged
        {
            get { return _xapModelStateChanged; }
            set
            {
                if (_xapModelStateChanged != value)
                {
                    // The flag only latches on. Assigning false still raises the notification so
                    // bindings re-read it, but the stored value stays true.
                    if (value)
                    {
                        _xapModelStateChanged = value;
                    }
                    NotifyPropertyChanged("XapModelStateChanged");
                }
            }
        }

        private ICommand _switchBoolValueCommand;
        /// <summary>
        /// Null until Initiate runs.
        /// </summary>
        public ICommand SwitchBoolValueCommand
        {
            get { return _switchBoolValueCommand; }
            private set { _switchBoolValueCommand = value; }
        }

        #endregion Properties

        #region WndProc
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native window handle exists only once the source is initialized, so the message
            // hook is attached here rather than in the constructor.
            base.OnSourceInitialized(e);

            // Get the HwndSource of WPF window
            HwndSource source = HwndSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(new HwndSourceHook(WndProc));
            }
        }
        //-------------------------------------------------------------------------
        private IntPtr WndProc(IntPtr hwnd, int msg,
                                       IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;
            // For WM_COPYDATA the package name is read from a temp file, not from wParam or lParam.
            // The window is re-pointed at that package and the message is marked handled.
            if (msg == WindowsFormsMessageCode.WM_COPYDATA)
            {
                var xapNameWaitOperate = XapTools.TryToReadStringFromTempFile();

                CurrentXap = new EzXap(xapNameWaitOperate);
                // Initiate also runs here, so a window built with the parameterless constructor
                // becomes bound on its first such message.
                Initiate();
                handled = true;
            }
            // WM_COPYDATA + 16 opens a virtual package window for the id in the temp file. Handled
            // stays false, so later hooks still see the message.
            if (msg == WindowsFormsMessageCode.WM_COPYDATA + 16)
            {
                var vxapid = XapTools.TryToReadStringFromTempFile();
                // ItemURL is used as a format string, with the id as {0} and the locale setting as
                // {1}.
                var addr = new Uri(string.Format(WP7Tools.Properties.Settings.Default.ItemURL, vxapid, WP7Tools.Properties.Settings.Default.Locale));
                var vxap = new EzXap(addr);
                VirtualXapWindow.Show(vxap);
            }
            // Returns zero for every message; whether others see it depends only on handled.
            return IntPtr.Zero;
        }
        #endregion WndProc


        #region Windows Config

        public OneSingleLocalXapOperationWindow(EzXap xap)
        {
            this.InitializeComponent();
            CurrentXap = xap;
            // Initiate reaches into the application's view models, so it is skipped when the
            // designer hosts the window.
            if (!DesignerProperties.GetIsInDesignMode(this))
                this.Initiate();
        }

        /// <summary>
        /// This constructor skips Initiate, so DataContext and SwitchBoolValueCommand stay unset
        /// until WM_COPYDATA arrives.
        /// </summary>
        public OneSingleLocalXapOperationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Can run more than once, from the constructor and on each WM_COPYDATA. The
        /// remove-then-add pair keeps the connection handler attached at most once to the current
        /// device's connection manager, and the command is rebuilt each time.
        /// </summary>
        private void Initiate()
        {
            DataContext = this;
            btn_Deploy.DataContext = App.DeviceViewModelDataContext;
            btn_Unistall.DataContext = App.DeviceViewModelDataContext;
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.RunConnectCompleted -= ConnectionManager_RunConnectCompleted;
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.RunConnectCompleted += ConnectionManager_RunConnectCompleted;
            // The bool parameter is ignored; each execution flips IsModifyPanelShown.
            SwitchBoolValueCommand = new DelegateCommand<bool>(t => { IsModifyPanelShown = !IsModifyPanelShown; });
        }

        private void CurrentXap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other package property are ignored.
            if (e.PropertyName == "Status")
            {
                XapModelStateChanged = true;
            }
        }

        void ConnectionManager_RunConnectCompleted(object sender, ConnectCompletedEventArgs e)
        {

        }
        #endregion Windows Config

        #region Event Methods

        private void btn_Deploy_Click(object sender, RoutedEventArgs e)
        {
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.RunConnectCompleted -= ConnectionManager_RunConnectCompleted;
            // Deploy marks the package for forced deployment before queuing it; uninstall does
            // not.
            CurrentXap.ForeceDeploy = true;
            // TryAddXapItem puts the package into the shared deploy collection. The device then
            // works over that whole collection, not just this package, and only when the add
            // returned true.
            if (App.XapViewModelDataContext.TryAddXapItem(CurrentXap, App.XapViewModelDataContext.DeployXapCol))
                App.DeviceViewModelDataContext.CurrentEzDevice.RunSmartDeployAsync(App.XapViewModelDataContext.DeployXapCol);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the borderless window be dragged by pressing the left button anywhere on it.
            this.DragMove();
        }

        private void btn_Unistall_Click(object sender, RoutedEventArgs e)
        {
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.RunConnectCompleted -= ConnectionManager_RunConnectCompleted;
            if (App.XapViewModelDataContext.TryAddXapItem(CurrentXap, App.XapViewModelDataContext.DeployXapCol))
                App.DeviceViewModelDataContext.CurrentEzDevice.RunSmartUnistallAsync(App.XapViewModelDataContext.DeployXapCol);
        }
        #endregion Event Methods


        protected override void OnClosed(EventArgs e)
        {
            // Clearing CurrentXap goes through its setter, which also detaches this window from
            // the package's PropertyChanged.
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.RunConnectCompleted -= ConnectionManager_RunConnectCompleted;
            CurrentXap = null;
            base.OnClosed(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {

            // A confirmation appears only when this window is the application's main window and
            // its package reports an operation in progress; answering No cancels the close.
            if (Application.Current.MainWindow is OneSingleLocalXapOperationWindow)
            {
                if (CurrentXap.Status.IsInOperation)
                {
                    if (MessageBox.Show("尚有操作未完成，确定要退出吗？", "注意", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        e.Cancel = true;
                }
            }
            base.OnClosing(e);
        }

        #region Static Methods
        /// <summary>
        /// A null package only shows a not-published message. Otherwise just the first open window
        /// of this type is checked: if it already shows the same package it is activated; if not,
        /// it is re-pointed at the new package without being activated. A new window opens only
        /// when none of this type exists.
        /// </summary>
        public static void Show(EzXap xap)
        {
            if (xap == null)
                MessageBox.Show("对不起，该程序可能没有在市场上发行");
            else
            {
                foreach (Window windw in Application.Current.Windows)
                {
                    if (windw is OneSingleLocalXapOperationWindow)
                    {
                        if (((OneSingleLocalXapOperationWindow)windw).CurrentXap == xap)
                        {
                            windw.Activate();
                            return;
                        }
                        else
                        {
                            ((OneSingleLocalXapOperationWindow)windw).CurrentXap = xap; return;
                        }
                    }
                }
                OneSingleLocalXapOperationWindow window = new OneSingleLocalXapOperationWindow(xap);
                window.Show();
            }
        }
        #endregion Static Methods

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged
    }
}
