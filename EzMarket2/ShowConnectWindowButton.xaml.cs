/*
 * Opens a connect window when the button is clicked, unless the app-wide window view model already
 * reports one shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace EzMarket
{
    public partial class ShowConnectWindowButton : UserControl
    {
        public ShowConnectWindowButton()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A new ConnectWindow is created and shown activated only when
            // ShowWindow<ConnectWindow> returns false.
            if (App.WindowViewModelDataContext.ShowWindow<ConnectWindow>() == false)
            {
                ConnectWindow newWindow = new ConnectWindow();
                newWindow.ShowActivated = true;
                newWindow.Show();
            }
        }
    }
}
