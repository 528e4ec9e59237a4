/*
 * A settings panel whose code-behind, apart from setup, starts a process from the text of a
 * clicked TextBlock, so a link shown there opens with the system's default handler.
 */
using System.Windows;
using System.Windows.Controls;
using EzMarket.WP7Tools.Properties;
using System.Diagnostics;
using EzMarket.Properties;
using EzMarket.Tools;
using EzMarket.WP7Tools.DeviceTools;
using System.Windows.Input;
using EzMarket.WP7Tools.XapTools;


namespace EzMarket
{
    public partial class SettingView : UserControl
    {

        public SettingView()
        {
            InitializeComponent();
        }


        private void txtBlock_ntexebbs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(((TextBlock)sender).Text);
        }


    }
}
