/*
 * Lets the user pick a device and start a connection. The control binds to the current
 * ConnectionManager as its DataContext, keeps the connect button label in step with
 * ConnectionStatus through PropertyChanged, and writes the combo box choice back to CurrentDevice.
 * Clicking connect starts the connection and raises ConnectButtonClicked for the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using EzMarket.WP7Tools.DeviceTools;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;

namespace EzMarket
{
    public partial class DeviceSelection : UserControl, IDisposable
    {
        public DeviceSelection()
        {
            InitializeComponent();
            // In the designer, Initiate is skipped so App's device data is not touched.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

            Initiate();
        }

        private void Initiate()
        {
            // The selection is restored on Loaded, once the combo box items are in place, rather
            // than in the constructor.
            this.Loaded += DeviceSelection_Loaded;
            SwitchStatus();
            // XAML bindings on this control resolve against the ConnectionManager.
            this.DataContext = App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager;
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.PropertyChanged += ConnectionManager_PropertyChanged;

        }

        void DeviceSelection_Loaded(object sender, RoutedEventArgs e)
        {
            comboBox_DeviceSelection.SelectedItem = App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.CurrentDevice;
        }
        private void ConnectionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionStatus")
            {
                SwitchStatus();
            }
        }
        private void SwitchStatus()
        {

            // Both Connecting and ConnectingViaWPC give the in-progress label, Connected gives the
            // reconnect label, and every other status gives the plain connect label.
            if (App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.ConnectionStatus == EzMarket.WP7Tools.DeviceTools.ConnectionStatuses.Connecting ||
                App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.ConnectionStatus == ConnectionStatuses.ConnectingViaWPC)
            {
                // Label changes are queued on the control's Dispatcher, so they run on the UI
                // thread whichever thread raised PropertyChanged.
                Dispatcher.BeginInvoke((ThreadStart)(() =>
                {
                    btn_Connect.Content = "正在连接";
                }));

            }
            else if (App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.ConnectionStatus == EzMarket.WP7Tools.DeviceTools.ConnectionStatuses.Connected)
            {
                Dispatcher.BeginInvoke((ThreadStart)(() =>
                {
                    btn_Connect.Content = "重新连接";
                }));
            }
            else
            {
                Dispatcher.BeginInvoke((ThreadStart)(() =>
                {
                    btn_Connect.Content = "连接";
                }));
            }
        }

        public event EventHandler ConnectButtonClicked;
        private void NotifyConnectButtonClicked()
        {
            // With no subscribers the event is null, so nothing is raised.
            if (ConnectButtonClicked != null)
            {
                ConnectButtonClicked(this, new EventArgs());
            }
        }

        private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            // The connection is started but not waited on, so ConnectButtonClicked is raised
            // before the connection has finished.
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.RunConnectAsync();
            NotifyConnectButtonClicked();
        }

        private void comboBox_DeviceSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is used as an index into Devices, which relies on the combo's items
            // being Devices in the same order. A cleared selection (-1) leaves CurrentDevice as
            // it is.
            if (comboBox_DeviceSelection.SelectedIndex < 0) return;
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.CurrentDevice= App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.Devices[comboBox_DeviceSelection.SelectedIndex];
        }

        public void Dispose()
        {
        }

    }
}
