/*
 * Status bar control whose connect button brings up the ConnectWindow, creating one only when
 * needed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace EzMarket
{
    public partial class StatusPanel : UserControl
    {
        public StatusPanel()
        {
            InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            InitiateEventHandler();
        }

        private void InitiateEventHandler()
        {
        }     

        private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            // A new window is created and shown activated only when ShowWindow<ConnectWindow>()
            // returns false.
            if (!App.WindowViewModelDataContext.ShowWindow<ConnectWindow>())
            {
                ConnectWindow cnw = new ConnectWindow();
                cnw.ShowActivated = true;
                cnw.Show();
            }
        }
    }
}
