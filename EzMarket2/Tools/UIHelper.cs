using System.Windows;

namespace EzMarket.Tools
{
    public static class UIHelper
    {
        /// <summary>
        /// Shows the window, restores it when minimized and brings it to the front.
        /// </summary>
        public static void ActivateWindow(this Window window)
        {
            window.Show();
            if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
        }
    }
}
