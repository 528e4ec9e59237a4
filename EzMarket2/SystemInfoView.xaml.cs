/*
 * Shows the current device's connection manager as this view's DataContext, and sets it again each
 * time that manager raises RunConnectCompleted.
 */
using EzMarket.WP7Tools.DeviceTools;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace EzMarket
{
    public partial class SystemInfoView : UserControl
    {
        public SystemInfoView()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
                Initiate();
        }

        private void Initiate()
        {
            this.DataContext = App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager;
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.RunConnectCompleted += (object s, ConnectCompletedEventArgs e) =>
            {
                // The handler reads CurrentEzDevice again when it runs, so the DataContext follows
                // whichever device is current when the connection completes.
                this.DataContext = App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager;
            };
        }
    }
}
