using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace EzMarket.Tools
{
    public static class ListViewColumnSorter
    {
        /// <summary>
        /// Sorts the list's items by the property path.
        /// </summary>
        public static void Sort(ListView listView, string propertyPath, ListSortDirection direction)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(listView.ItemsSource ?? listView.Items);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(propertyPath, direction));
            view.Refresh();
        }
    }
}
