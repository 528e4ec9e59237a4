/*
 * Moves the XAP shown in the hosting OneSingleLocalXapOperationWindow into the main window's input
 * list and then closes that host window. The host is captured on Loaded, so a click relies on the
 * control having been loaded inside such a window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace EzMarket
{
    public partial class OpenMainwindowButton : UserControl
    {
        private OneSingleLocalXapOperationWindow _parent;

        public OpenMainwindowButton()
        {
            InitializeComponent();
            this.Loaded += OpenMainwindowButton_Loaded;
        }

        private void OpenMainwindowButton_Loaded(object sender, RoutedEventArgs e)
        {
            _parent = Window.GetWindow(this) as OneSingleLocalXapOperationWindow;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            App.XapViewModelDataContext.TryAddXapItem(_parent.CurrentXap, App.XapViewModelDataContext.InputXapCol);
            if (Application.Current.MainWindow is MainWindow)
            {
                ((MainWindow)Application.Current.MainWindow).QPan_OpenFromTuoPan();
            }
            else
            {
                // With no MainWindow open, a new one becomes the application's main window, is
                // shown, and has its input list tab checked.
                Application.Current.MainWindow = new MainWindow();
                Application.Current.MainWindow.Show();
                ((MainWindow)Application.Current.MainWindow).InputXapList.IsChecked = true;
            }
            _parent.Close();
        }
    }
}
