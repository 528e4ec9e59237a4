/*
 * Binds the current device's connection manager to this view as its DataContext, so the markup's
 * bindings read from that manager.
 */
using EzMarket.WP7Tools.DeviceTools;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace EzMarket
{
    public partial class ConnectingInfoView : UserControl
    {
        public ConnectingInfoView()
        {
            InitializeComponent();
            // Skipped in design mode, so the designer never reaches into
            // App.DeviceViewModelDataContext.
            if (!DesignerProperties.GetIsInDesignMode(this))
                Initiate();
        }

        private void Initiate()
        {
            this.DataContext = App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager;
        }
    }
}
