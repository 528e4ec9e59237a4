using System.Windows;
using EzMarket.WP7Tools.XapTools;

namespace EzMarket
{
    /// <summary>
    /// The marketplace details of one app.
    /// </summary>
    public partial class VirtualXapWindow : Window
    {
        public VirtualXapWindow()
        {
            InitializeComponent();
        }

        public static void Show(EzXap xap)
        {
            if (xap == null)
            {
                MessageBox.Show("对不起，该程序可能没有在市场上发行");
                return;
            }
            var window = new VirtualXapWindow();
            window.detailView.Initiate(xap, window);
            window.Show();
            // The details, then the icon and screenshots, load as the window opens.
            ((VitualXapDetailViewModel)window.detailView.LayoutRoot.DataContext).DownloadThumbsCmd.Execute(xap);
        }
    }
}
