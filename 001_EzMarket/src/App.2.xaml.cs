using EzMarket.WP7Tools.Devices;

namespace EzMarket
{
    public partial class App
    {
        /*================================================
        * ViewModel Property
        * ================================================*/

        private static DeviceViewModel _deviceViewModel;

        public static DeviceViewModel DeviceViewModelDataContext
        {
            // Created on first access and kept for the process lifetime, so every view shares this
            // one instance.
            get { return _deviceViewModel ?? (_deviceViewModel = new DeviceViewModel()); }
        }

        private static XapViewModel _xapViewModel;

        public static XapViewModel XapViewModelDataContext
        {
            // Same lazy pattern as the device view model: one shared package view model.
            get { return _xapViewModel ?? (_xapViewModel = new XapViewModel()); }
        }
    }
}
