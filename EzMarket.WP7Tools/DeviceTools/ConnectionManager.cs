/*
 * Lists every device the SDK's datastore reports across all platforms, tracks the selected one,
 * and connects to it on a BackgroundWorker. RunConnectAsync sets a connecting status, runs Connect
 * and GetSystemInfo on the worker, and sends both success and failure through EndConnect.
 * EndConnect sets SystemInfo, StatusMessage and ConnectionStatus in that order and then raises
 * RunConnectCompleted. ConnectionStatus and StatusMessage notify only on a change, while
 * SystemInfo notifies on every set, together with the two memory strings it feeds. GetErrorMessage
 * maps an exception's text to one of the fixed messages.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Microsoft.SmartDevice.Connectivity;

namespace EzMarket.WP7Tools.DeviceTools
{
    /// <summary>
    /// Finds the phones the Windows Phone SDK knows and connects to the chosen one. Bound
    /// properties change on the thread that called RunConnectAsync.
    /// </summary>
    public class ConnectionManager : INotifyPropertyChanged
    {
        /// <summary>
        /// GetErrorMessage returns one of these four constants, and RunConnectAsync uses the cable
        /// message when no device is selected.
        /// </summary>
        public const string MessageCheckCable = "请确认手机与电脑正确连接！";
        public const string MessageConnectFailed = "连接失败";
        public const string MessageUnlockScreen = "请打开手机的锁屏";
        public const string MessageNotUnlocked = "该手机没有越狱，无法进行连接";

        /// <summary>
        /// The worker of the last connect, kept so RunConnectAsync can see that one is still busy
        /// and return without starting another.
        /// </summary>
        private BackgroundWorker _worker;

        public ConnectionManager()
        {
            // Flattens the devices of every platform into one list; the datastore is opened with
            // the LCID of the current UI culture.
            Devices = new ObservableCollection<Device>(new DatastoreManager(CultureInfo.CurrentUICulture.LCID)
                .GetPlatforms().SelectMany(p => p.GetDevices()));
            // The first device is chosen by writing the fields directly, so the setter's
            // IsConnected check is skipped and the status starts Disconnected even if that device
            // already reports a connection.
            _currentDevice = Devices.FirstOrDefault();
            _connectionStatus = ConnectionStatuses.Disconnected;
        }

        public ObservableCollection<Device> Devices { get; private set; }

        private Device _currentDevice;
        public Device CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                // Selecting the same device again changes nothing. A different device, or null,
                // resets the status from that device's own IsConnected, so a Connected status from
                // the previous phone does not carry over.
                if (_currentDevice != value)
                {
                    _currentDevice = value;
                    ConnectionStatus = value != null && value.IsConnected() ? ConnectionStatuses.Connected : ConnectionStatuses.Disconnected;
                    NotifyPropertyChanged("CurrentDevice");
                }
            }
        }

        private ConnectionStatuses _connectionStatus;
        public ConnectionStatuses ConnectionStatus
        {
            get { return _connectionStatus; }
            private set { if (_connectionStatus != value) { _connectionStatus = value; NotifyPropertyChanged("ConnectionStatus"); } }
        }

        private string _statusMessage;
        public string StatusMessage
        {
            get { return _statusMessage; }
            private set { if (_statusMessage != value) { _statusMessage = value; NotifyPropertyChanged("StatusMessage"); } }
        }

        #region System info
        private SystemInfo _systemInfo;
        /// <summary>
        /// The connected phone's processor and OS version; null until a connect succeeds.
        /// </summary>
        public SystemInfo SystemInfo
        {
            get { return _systemInfo; }
            private set
            {
                _systemInfo = value;
                NotifyPropertyChanged("SystemInfo");
                NotifyPropertyChanged("MemoryUsed");
                NotifyPropertyChanged("MemoryTotal");
            }
        }

        public string MemoryUsed
        {
            // Used memory is total minus available physical bytes. For example, 536870912 total
            // and 209715200 available give 327155712 bytes, shown as "312 MB".
            get { return _systemInfo == null ? "" : ToMegaBytes(_systemInfo.TotalPhys - _systemInfo.AvailPhys); }
        }

        public string MemoryTotal
        {
            get { return _systemInfo == null ? "" : ToMegaBytes(_systemInfo.TotalPhys); }
        }

        private static string ToMegaBytes(long bytes)
        {
            // Integer division truncates, so 1572863 bytes gives "1 MB". The invariant culture
            // keeps the digits free of locale formatting.
            return (bytes / 1024 / 1024).ToString(CultureInfo.InvariantCulture) + " MB";
        }
        #endregion

        public event EventHandler<ConnectCompletedEventArgs> RunConnectCompleted;

        /// <summary>
        /// Connects to CurrentDevice on a worker; a call while one runs waits for that one.
        /// </summary>
        public void RunConnectAsync()
        {
            // A second call while the worker runs returns at once; that caller learns the outcome
            // from the RunConnectCompleted of the run already going.
            if (_worker != null && _worker.IsBusy) return;
            // The device is captured now, so changing CurrentDevice during the connect does not
            // redirect the worker.
            Device device = CurrentDevice;
            if (device == null)
            {
                // With no device there is nothing to connect. EndConnect with null reports
                // ConnectFailed with the cable advice, synchronously, before this method returns.
                EndConnect(null, MessageCheckCable);
                return;
            }
            // The connecting state records whether a process named Zune is running; when none is,
            // the connect is labelled as going through WPConnect. Both states have IsConnecting
            // set.
            ConnectionStatus = Process.GetProcessesByName("Zune").Length > 0 ? ConnectionStatuses.Connecting : ConnectionStatuses.ConnectingViaWPC;
            StatusMessage = ConnectionStatus.ToString();

            _worker = new BackgroundWorker();
            _worker.DoWork += (s, e) =>
            {
                // Runs on the worker thread. An exception here reaches RunWorkerCompleted as
                // e.Error instead of propagating.
                device.Connect();
                e.Result = device.GetSystemInfo();
            };
            _worker.RunWorkerCompleted += (s, e) =>
            {
                // Completion is raised through the synchronization context of the starting thread
                // when it has one, so EndConnect's property changes land there.
                if (e.Error == null) EndConnect((SystemInfo)e.Result, ConnectionStatuses.Connected.ToString());
                else EndConnect(null, GetErrorMessage(e.Error));
            };
            _worker.RunWorkerAsync();
        }

        private void EndConnect(SystemInfo systemInfo, string message)
        {
            // SystemInfo is set before the status, so listeners reacting to the new status already
            // see the memory figures. A null SystemInfo is what makes EndConnect report
            // ConnectFailed.
            SystemInfo = systemInfo;
            StatusMessage = message;
            ConnectionStatus = systemInfo != null ? ConnectionStatuses.Connected : ConnectionStatuses.ConnectFailed;
            // The event carries the final status and message; EzDevice uses it to either continue
            // its list or fail it.
            if (RunConnectCompleted != null)
                RunConnectCompleted(this, new ConnectCompletedEventArgs(ConnectionStatus, message));
        }

        /// <summary>
        /// Turns the SDK's error into the advice ConnectWindow shows a picture for.
        /// </summary>
        public static string GetErrorMessage(Exception error)
        {
            // Matching is on lowercased substrings in a fixed order, so a message containing both
            // "lock" and "not found" gives the unlock advice. Anything unmatched falls back to the
            // generic failure message.
            string text = error.Message.ToLowerInvariant();
            if (text.Contains("lock")) return MessageUnlockScreen;
            if (text.Contains("developer") || text.Contains("registered")) return MessageNotUnlocked;
            if (text.Contains("not connected") || text.Contains("not found") || text.Contains("zune")) return MessageCheckCable;
            return MessageConnectFailed;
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

    public class ConnectCompletedEventArgs : EventArgs
    {
        public ConnectionStatuses ConnectionStatus { get; private set; }
        public string StatusMessage { get; private set; }

        public ConnectCompletedEventArgs(ConnectionStatuses connectionStatus, string statusMessage)
        {
            ConnectionStatus = connectionStatus;
            StatusMessage = statusMessage;
        }
    }
}
