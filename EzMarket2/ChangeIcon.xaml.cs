/*
 * Takes an image file dropped on either of two targets and gives it to every package selected in
 * the shared local-package view model, as the pending small or large icon.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using EzMarket.WP7Tools.Properties;
using System.Windows;
using EzMarket.WP7Tools.XapTools;
using EzMarket.WP7Tools;



namespace EzMarket
{
    public partial class ChangeIcon : UserControl
    {
        public ChangeIcon()
        {
            InitializeComponent();
        }

        private void Icon_Drop(object sender, System.Windows.DragEventArgs e)
        {
            //取得预览图
            string filePath = ((string[])e.Data.GetData(DataFormats.FileDrop))[0];
            var iconImage=new System.Windows.Media.Imaging.BitmapImage(new Uri(filePath));
            // One BitmapImage instance is shared by all selected packages rather than built per
            // package; with nothing selected the drop changes nothing.
            foreach (EzXap xap in App.XapViewModelDataContext.SelectedLoaclXaps)
            {
                xap.WillSetIcon = iconImage;
            }
        }

        private void BigIcon_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Only the first path is used when several files are dropped together.
            string filePath = ((string[])e.Data.GetData(DataFormats.FileDrop))[0];
            var iconImage=new System.Windows.Media.Imaging.BitmapImage(new Uri(filePath));
            foreach (EzXap xap in App.XapViewModelDataContext.SelectedLoaclXaps)
            {
                xap.WillSetBigIcon = iconImage;
            }

        }
    }
}
