/*
 * Holds the device the UI works with. It creates a fresh EzDevice on construction and raises
 * PropertyChanged whenever CurrentEzDevice is replaced by a different instance.
 */
using System;
using System.ComponentModel;
namespace EzMarket.ViewModels
{
    public enum SyncOption {
        FullSync,
        Remove,
        Add
    }
    public class DeviceViewModel:INotifyPropertyChanged
    {
        private WP7Tools.DeviceTools.EzDevice _currentEzDevice;
        public WP7Tools.DeviceTools.EzDevice CurrentEzDevice {
            get { return _currentEzDevice; }
            set {
                // Assigning the same instance raises no notification, because the comparison is by
                // reference.
                if (_currentEzDevice != value) {
                    this._currentEzDevice = value;
                    NotifyPropertyChanged("CurrentEzDevice");
                }
            }
        }
        public DeviceViewModel() {
            this.CurrentEzDevice = new WP7Tools.DeviceTools.EzDevice();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        // Notify the binding engine about changes
        private void NotifyPropertyChanged(String info){
            // The event is null while no handler is attached, so this check avoids a
            // NullReferenceException.
            if (PropertyChanged != null){
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
