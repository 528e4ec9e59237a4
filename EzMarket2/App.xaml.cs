/*
 * Starts the WPF application as a single instance. A named mutex tells whether another copy is
 * already running. If one is, the command-line argument goes to that copy's window in a
 * WM_COPYDATA message and this process exits. The first instance sends its arguments to one of
 * several windows: a protocol link, a batch of xap files for the input list, or a single local
 * xap. It holds three shared view models that other code reaches through static properties. On
 * exit it closes all windows, releases the mutex and may clear the temp cache folder.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;

using System.IO;
using EzMarket.Tools.DllImport;
using Ionic.Zip;
using EzMarket.Tools;
using EzMarket.LocalTools;

using System.ComponentModel;
using System.Deployment.Application;
using EzMarket.ViewModels;
using EzMarket.Properties;
using EzMarket.WP7Tools.XapTools;
using System.Windows.Markup;
using EzMarket.Windows;
using RegFileAssociation;

namespace EzMarket
{
    public partial class App : Application
    {
        /// <summary>
        /// Created when the App object is constructed. isCreated comes back false when a mutex with
        /// this name already exists in the session, and OnStartup reads it to decide whether this
        /// is a second instance. Static initializers run before instance ones, so initiallyOwned is
        /// already true here.
        /// </summary>
        private Mutex mutex = new Mutex(initiallyOwned, "MyTest", out isCreated);
        private static bool initiallyOwned = true;
        private static bool isCreated;

        private static  XapViewModel xapViewModelDataContext;
        public static XapViewModel XapViewModelDataContext
        {
            // Creates a view model on first read if none exists. The constructor below assigns a
            // new one anyway, so an instance made through this getter before the App object is
            // built gets replaced.
            get { return xapViewModelDataContext ?? (xapViewModelDataContext = new XapViewModel()); }
        }

        private static DeviceViewModel deviceViewModelDataContext;
        public static DeviceViewModel DeviceViewModelDataContext
        {
            // Same lazy pattern as XapViewModelDataContext, and the constructor likewise
            // overwrites it.
            get { return deviceViewModelDataContext ?? (deviceViewModelDataContext = new DeviceViewModel()); }
        }

        private static WindowViewModel windowViewModelDataContext;
        public static WindowViewModel WindowViewModelDataContext
        {
            // No lazy creation here: returns null until the App constructor has run.
            get { return windowViewModelDataContext; }
        }

        public App()
        {
            // base.OnExit raises Exit, so App_Exit runs only after OnExit has closed the windows
            // and released the mutex.
            this.Exit += App_Exit;
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            //initiate xapViewModel
            xapViewModelDataContext = new XapViewModel();
            xapViewModelDataContext.PropertyChanged += xapViewModel_PropertyChanged;

            // The view models are built before OnStartup, so the windows created there and
            // XapOpearionHelper find them ready.
            deviceViewModelDataContext = new DeviceViewModel();
            windowViewModelDataContext = new WindowViewModel();
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            if (Settings.Default.ClearCachesAfterClosed)
            {
                try
                {
                    // Removes the EzMarket folder under the TEMP directory with everything in it.
                    // Any failure, such as a missing folder or a file still in use, is swallowed
                    // so the exit continues.
                    Directory.Delete(Environment.GetEnvironmentVariable("TEMP").ToString() + "\\EzMarket", true);
                }
                catch
                { }
            }

        }

        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so after the box is closed WPF carries on with its default
            // handling of the exception.
            MessageBox.Show("非常抱歉，程序出现了一个异常错误:\n" +
                            e.Exception.Message + "\n" +
                            e.Exception.StackTrace);
        }

        /// <summary>
        /// XapViewModel属性更改事件的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void xapViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registration failures are ignored so that startup still goes on.
            if (Settings.Default.SetAssWhenStart)
            {
                try
                {
                    AssociationTools.RegisterUrlProtocol();
                    AssociationTools.SetFileAssociation();
                }
                catch { }
            }
            try
            {
                // initiallyOwned is always true, so this branch depends on isCreated alone: false
                // means another instance already holds the mutex.
                if (!initiallyOwned || !isCreated)
                {
                    ///自身不是第一次启动则下述代码会被执行
                    string path;
                    int hTraceWnd;
                    //如果启动参数至少有一个
                    if (e.Args.Count() >= 1)
                    {
                        path = e.Args[0];
                        // Finds the running instance by window title, first the full window and
                        // then the mini one. If neither is found, the argument is dropped and this
                        // process still exits.
                        hTraceWnd = DllImportedFunc.FindWindow(null, "EzMarket2");
                        //句柄不为空并且窗体存在
                        if (hTraceWnd != 0)
                        {
                            SendXapFilePath(path, hTraceWnd);
                            DllImportedFunc.SetForegroundWindow((IntPtr)hTraceWnd);
                        }
                        else
                        {
                            hTraceWnd = DllImportedFunc.FindWindow(null, "EzMarket2-Mini");
                            if (hTraceWnd != 0)
                            {
                                SendXapFilePath(path, hTraceWnd);
                                DllImportedFunc.SetForegroundWindow((IntPtr)hTraceWnd);
                            }
                        }
                    }
                    else
                    {
                        // With no arguments only the full window is searched, and it receives the
                        // placeholder "noArgs" instead of a path.
                        path = "noArgs";
                        hTraceWnd = DllImportedFunc.FindWindow(null, "EzMarket2");
                        if (hTraceWnd != 0)
                        {
                            DllImportedFunc.SetForegroundWindow((IntPtr)hTraceWnd);
                            SendXapFilePath(path, hTraceWnd);
                        }
                    }
                    // Exits with code 0 whether or not a window was found, so the first instance
                    // stays the only one running.
                    Environment.Exit(0);
                }
                else
                {
                    if (e.Args != null && e.Args.Count() > 0)
                    {
                        string path;
                        //ezmarket协议分支
                        if (e.Args[0].StartsWith(",ezmarket:"))
                        {
                            path = e.Args[0].Replace(",ezmarket:", "");
                            // The text after the prefix and the current locale are formatted into
                            // the ItemURL setting. For ",ezmarket:abc" the path is "abc".
                            Uri steLink = new Uri(string.Format(WP7Tools.Properties.Settings.Default.ItemURL, path, WP7Tools.Properties.Settings.Default.Locale));
                            EzXap xap = new EzXap(steLink);
                            VirtualXapWindow.Show(xap);
                        }
                        //文件路径分支
                        else
                        {
                            //当有多个参数时参数全部构建临时xap,输入选项卡启动主窗体
                            if (e.Args.Count() > 1)
                            {
                                // Only the first argument was checked for the protocol prefix.
                                // Here every argument is treated as a file path, and any without a
                                // .xap extension is skipped without a message.
                                foreach (var item in e.Args)
                                {
                                    path = item;
                                    // Only the leading comma the registry command adds is
                                    // removed.
                                    if (path.StartsWith(","))
                                    {
                                        path = path.Substring(1);

                                    }
                                    FileInfo info = new FileInfo(path);
                                    if (info.Extension.ToLower() == ".xap")
                                    {
                                        var xap = new EzXap(path);
                                        if (xap != null)
                                        {
                                            XapViewModelDataContext.TryAddXapItem(xap, XapViewModelDataContext.InputXapCol);
                                        }
                                    }
                                }
                                //启动主窗体
                                Current.MainWindow = new MainWindow();
                                // The main window is shown only after all xaps are added, with the
                                // input list tab selected.
                                Current.MainWindow.Show();
                                (Application.Current.MainWindow as MainWindow).InputXapList.IsChecked = true;
                            }
                            //当为单参数时进行正常流程
                            else
                            {
                                // Example: ",C:\apps\a.xap" becomes "C:\apps\a.xap". The error
                                // text below still shows the raw argument with its comma.
                                path = e.Args[0];
                                if (path.StartsWith(","))
                                {
                                    path = path.Substring(1);

                                }
                                FileInfo info = new FileInfo(path);
                                if (!info.Exists)
                                {
                                    MessageBox.Show("不存在以下文件\n" + e.Args[0]);
                                    // A missing file exits with code 1, while an invalid extension
                                    // exits with 0.
                                    Environment.Exit(1);
                                }
                                if (info.Extension.ToLower() == ".xap")
                                {
                                    OneSingleLocalXapOperationWindow.Show(new EzXap(path));
                                }
                                else
                                {
                                    MessageBox.Show("输入文件无效");
                                    Environment.Exit(0);
                                }
                            }
                        }
                    }
                    //当无参数进行启动时默认显示输入塔
                    else
                    {
                        Current.MainWindow = new MainWindow();
                        Current.MainWindow.Show();
                        (Application.Current.MainWindow as MainWindow).InputXapList.IsChecked = true;
                    }
                    // The debug window opens in addition to whichever window the branches above
                    // showed.
                    if(Settings.Default.DebugMode)
                    {
                        DebugWindow debugWindow = new DebugWindow();
                        debugWindow.Title = "Debug Window";
                        debugWindow.Show();
                    }
                }
                // Not reached on the paths above that have already called Environment.Exit.
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                // Any exception during startup, including one from window construction, ends the
                // process with code 0 after the message.
                MessageBox.Show("程序启动失败：\n" + ex.Message);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Forwards one argument to another instance's window. The protocol prefix is stripped and
        /// marked by a separate message number, and a leading comma is removed. The path is also
        /// written to a temp file. SendMessage blocks until the receiving window has processed the
        /// message.
        /// </summary>
        void SendXapFilePath(string path, int hTraceWnd)
        {

            //生成数据表示windowsform消息
            int windowsFormMessageNUM = WindowsFormsMessageCode.WM_COPYDATA;

            if (path.StartsWith(",ezmarket:"))
            {
                path = path.Replace(",ezmarket:", "");
                // The prefix is removed from the text, so this different message number is what
                // marks the data as coming from a protocol link.
                windowsFormMessageNUM = WindowsFormsMessageCode.WM_COPYDATA + 16;
                
            }

            if (path.StartsWith(","))
            {
                path = path.Substring(1);

            }
            try
            {
                // If writing the temp file fails, the error is ignored and the message is still
                // sent.
                XapTools.TryToSaveStringToTempFile(path);
            }
            catch 
            {

            }
            // The length counts the added terminator: for "C:\a.xap" (8 characters) cbData is 9.
            // dwData is fixed at 1.
            COPYDATASTRUCT cds;
            cds.dwData = (IntPtr)1;
            //文件名
            cds.lpData = path + "\0";
            //文件名长度
            cds.cbData = path.Length + 1;
            DllImportedFunc.SendMessage(hTraceWnd, windowsFormMessageNUM, 0, ref cds);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The window collection is copied to a list first, because closing a window removes it
            // from Application.Current.Windows during the loop.
            var windows = Application.Current.Windows.Cast<Window>().ToList();
            foreach(var item in windows)
            {
                item.Close();
            }
            // Ownership comes from creating the mutex with initiallyOwned true. ReleaseMutex must
            // run on the thread that acquired it, here the thread that constructed App.
            mutex.ReleaseMutex();
            base.OnExit(e);
        }

    }
}
