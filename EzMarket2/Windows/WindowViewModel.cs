using System.Linq;
using System.Windows;
using EzMarket.Tools;

namespace EzMarket.Windows
{
    public class WindowViewModel
    {
        /// <summary>
        /// Activates the open window of type T and returns true; false when none is open.
        /// </summary>
        public bool ShowWindow<T>() where T : Window
        {
            T window = Application.Current.Windows.OfType<T>().FirstOrDefault();
            if (window == null) return false;
            window.ActivateWindow();
            return true;
        }
    }
}
