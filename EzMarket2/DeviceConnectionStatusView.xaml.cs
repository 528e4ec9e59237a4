/*
 * Binds the control to the current device's connection manager and subscribes to its property
 * changes, but only outside the designer. Dispose removes that subscription, which otherwise keeps
 * the control referenced by the manager.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace EzMarket
{
    public partial class DeviceConnectionStatusView : UserControl,IDisposable{
        public DeviceConnectionStatusView(){
            InitializeComponent();
            // In the designer, Initiate is skipped, so the App-level view models are not touched.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))Initiate();
        }
        #region life cycle
        private void Initiate() {
            this.DataContext = App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager;
            InitiateEventHandler();
        }
        private void InitiateEventHandler()
        {
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(CurrentDevice_PropertyChanged);
        }
        private void CurrentDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public void Dispose()
        {
            // A new delegate still removes the earlier subscription, because delegates compare
            // equal when their target and method match.
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(CurrentDevice_PropertyChanged);
        }
        #endregion
    }
}
