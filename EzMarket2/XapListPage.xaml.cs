using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EzMarket.LocalTools;
using EzMarket.Tools;
using EzMarket.WP7Tools.XapTools;

namespace EzMarket
{
    /// <summary>
    /// The local packages. The selection is kept in the shared view model, and dropped packages
    /// and folders join the list.
    /// </summary>
    public partial class XapListPage : UserControl
    {
        public event RoutedEventHandler SelectionChanged;

        public XapListPage()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
                listView_InputXapsList.ItemsSource = App.XapViewModelDataContext.InputXapCol;
        }

        private void listView_InputXapsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.XapViewModelDataContext.SelectedLoaclXaps.Clear();
            foreach (EzXap xap in listView_InputXapsList.SelectedItems)
            {
                App.XapViewModelDataContext.SelectedLoaclXaps.Add(xap);
            }
            App.XapViewModelDataContext.SelectedLoaclXap = listView_InputXapsList.SelectedItem as EzXap;
            if (SelectionChanged != null) SelectionChanged(this, e);
        }

        private void LayoutRoot_Drop(object sender, DragEventArgs e)
        {
            var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null) return;
            var filePathList = new List<string>();
            foreach (string path in paths)
            {
                if (Directory.Exists(path)) XapTools.ListFiles(new DirectoryInfo(path), filePathList);
                else filePathList.Add(path);
            }
            if (filePathList.Count > 0) XapOpearionHelper.RunSortAsync(filePathList);
        }
    }
}
