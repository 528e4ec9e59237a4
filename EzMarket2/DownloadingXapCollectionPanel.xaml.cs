/*
 * Drives the downloads panel. Toolbar buttons act on a copy of the list's selection, made by
 * GetNewSelection before each action. Row buttons act on the EzXap held in the clicked button's
 * Tag. Actions cancel transfers through each item's DownloadHelper and move items between the
 * shared view model's collections: DownloadXapCol, DownloadingXapCol, DeployXapCol and
 * InputXapCol. They can also start a smart deploy on the current device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using EzMarket.WP7Tools.XapTools;
using System.Collections.ObjectModel;
using EzMarket.Tools;
using System.IO;
namespace EzMarket{
    public partial class DownloadingXapCollectionPanel : UserControl{
        /// <summary>
        /// The toolbar loops walk this copy of SelectedItems rather than the live selection while
        /// they remove items from the view-model collections.
        /// </summary>
        private Collection<EzXap> selectedDownloadXapCollection;

        #region life circle
        public DownloadingXapCollectionPanel(){
            InitializeComponent();
            if(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))Initiate();
        }
        private void Initiate(){
            // The panel, the list and the welcome element all bind to the one shared
            // XapViewModelDataContext; welcome binds to its DownloadXapCol alone.
            this.DataContext = App.XapViewModelDataContext;
            listView_DownloadXapCollection.DataContext = App.XapViewModelDataContext;
            
            welcome.DataContext = App.XapViewModelDataContext.DownloadXapCol;
            selectedDownloadXapCollection = new Collection<EzXap>();
        }
        #endregion
        #region button events
        /// <summary>
        /// Cancelled items leave DownloadingXapCol only; DownloadXapCol still holds them.
        /// </summary>
        private void btn_CancelDownload_Click(object sender, RoutedEventArgs e){
            if(!GetNewSelection())return;
            foreach (EzXap xap in selectedDownloadXapCollection){
                xap.DownloadHelper.CancelFileDownloadAsync();
                App.XapViewModelDataContext.DownloadingXapCol.Remove(xap);
            }
        }
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e){
            // The toolbar acts on the selection, so it shows only while something is selected.
            VisualStateManager.GoToElementState(LayoutRoot, listView_DownloadXapCollection.SelectedItems.Count > 0 ? "ShowOperation" : "HideOperation", true);
        }
        /// <summary>
        /// With nothing selected (SelectedIndex -1), this returns false and leaves the old snapshot
        /// as it was, so every caller stops early. Otherwise it replaces the snapshot; any item
        /// that is not an EzXap is stored as null.
        /// </summary>
        private bool GetNewSelection(){
            if (listView_DownloadXapCollection.SelectedIndex == -1)return false;
            selectedDownloadXapCollection.Clear();
            foreach (object xap in listView_DownloadXapCollection.SelectedItems){
                selectedDownloadXapCollection.Add(xap as EzXap);    
            }
            return true;
        }
        private void CopyDownloadUri() {
            // Builds a newline-terminated list, skipping empty URLs. For example, two items with
            // URLs a and b give "a\nb\n". If no item has a URL, an empty string is copied.
            string uri = "";
            foreach (EzXap xap in selectedDownloadXapCollection) {
                if (!string.IsNullOrEmpty(xap.DownloadUrl)) {
                    uri += xap.DownloadUrl + "\n";
                }
            }
            XapTools.CopyObjectToClipBoard(uri);
        }
        #endregion
        private void btn_RestartDownloading_Click(object sender, RoutedEventArgs e){
            if(!GetNewSelection())return;
            foreach (EzXap xap in selectedDownloadXapCollection) {
                // Only cancelled, failed or timed-out items restart; every other status is left
                // alone.
                if(xap.Status==EzXapOperationStatus.DownloadCancelled
                    ||xap.Status==EzXapOperationStatus.DownloadFailed
                    ||xap.Status==EzXapOperationStatus.DownloadTimeout)
                    xap.DownloadHelper.RestartDownloading();
            }    
        }

        private void btn_Remove_Click(object sender, RoutedEventArgs e){
            if (!GetNewSelection()) return;
            for(int index=0;index<selectedDownloadXapCollection.Count;index++){
                // An item whose Status.IsInOperation is true is skipped, unless it is Downloading.
                // Downloading items and items not in operation are cancelled and removed.
                if (!(selectedDownloadXapCollection[index].Status==EzXapOperationStatus.Downloading)
                    && selectedDownloadXapCollection[index].Status.IsInOperation) {
                    continue;
                }
                selectedDownloadXapCollection[index].DownloadHelper.CancelFileDownloadAsync();
                App.XapViewModelDataContext.DownloadXapCol.Remove(selectedDownloadXapCollection[index]);
                // This status is read after the cancel and the removal; only WaitingForDeploy
                // items also leave DeployXapCol.
                if (selectedDownloadXapCollection[index].Status == EzXapOperationStatus.WaitingForDeploy)
                    App.XapViewModelDataContext.DeployXapCol.Remove(selectedDownloadXapCollection[index]);
            }
            
            
        }
        #region operation button events

        private void btn_Deploy_Click(object sender, RoutedEventArgs e){
            // The row's item comes from the button's Tag; a Tag that is not an EzXap ends the
            // handler.
            EzXap xapItem=(sender as Button).Tag as EzXap;
            if(xapItem==null)return;
            App.XapViewModelDataContext.TryAddXapItem(xapItem,App.XapViewModelDataContext.InputXapCol);
            
            // The item goes to InputXapCol whatever the outcome. The device deploys all of
            // DeployXapCol only when TryAddXapItem returns true for that collection.
            if (App.XapViewModelDataContext.TryAddXapItem(xapItem, App.XapViewModelDataContext.DeployXapCol)) 
                App.DeviceViewModelDataContext.CurrentEzDevice.RunSmartDeployAsync(App.XapViewModelDataContext.DeployXapCol);
        }

        private void btn_RemoveItem_Click(object sender, RoutedEventArgs e){
            if(sender is Button){
                EzXap xapItem = (sender as Button).Tag as EzXap;
                if (xapItem == null) return;
                // Items that are Updating or Installing stay in place.
                if (xapItem.Status == EzXapOperationStatus.Updating || xapItem.Status == EzXapOperationStatus.Installing) return;
                // Clearing the selection raises SelectionChanged, which hides the toolbar before
                // the item disappears.
                listView_DownloadXapCollection.SelectedIndex = -1;
                xapItem.DownloadHelper.CancelFileDownloadAsync();
                App.XapViewModelDataContext.DownloadXapCol.Remove(xapItem);
                if (xapItem.Status == EzXapOperationStatus.WaitingForDeploy)
                    App.XapViewModelDataContext.DeployXapCol.Remove(xapItem);
            }

        }
        /// <summary>
        /// Unlike the Remove handlers, this drops the item from DownloadingXapCol only.
        /// </summary>
        private void btn_CancelDownloadItem_Click(object sender, RoutedEventArgs e){
            EzXap xapItem = (sender as Button).Tag as EzXap;
            xapItem.DownloadHelper.CancelFileDownloadAsync();
            App.XapViewModelDataContext.DownloadingXapCol.Remove(xapItem);
        }
        /// <summary>
        /// Unlike the toolbar restart, this restarts whatever the item's status.
        /// </summary>
        private void btn_ReStartDownloadItem_Click(object sender, RoutedEventArgs e){
            EzXap xapItem = (sender as Button).Tag as EzXap;
            xapItem.DownloadHelper.RestartDownloading();
        }

        private void btn_CopyDownloadUri_Click(object sender, RoutedEventArgs e) {
            if (!GetNewSelection()) return;
            CopyDownloadUri();
        }

        #endregion

        private void xapIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Control control = sender as Control;
            EzXap xap = control.Tag as EzXap;
            // The setting and the category are joined with no separator, then slashes become
            // backslashes. For example, "C:/Xaps/" + "Games" gives "C:\Xaps\Games".
            // CreateDirectory makes sure Explorer opens a folder that exists.
            string dir = (Properties.Settings.Default.DownloadFolder + xap.XapCategory).Replace("/", "\\");
            Directory.CreateDirectory(dir);
            DirectoryOperation.OpenExplorer(dir);
        }

        private void btn_MoveToDeploy_Click(object sender, RoutedEventArgs e) {
            if (!GetNewSelection())return;
            // Only items whose file exists on disk are refreshed from that path, added to
            // InputXapCol and then taken out of DownloadXapCol. Items without a file stay in the
            // download list.
            Collection<EzXap> xapCol=new Collection<EzXap>();
            foreach (EzXap xap in selectedDownloadXapCollection) {
                if (File.Exists(xap.FilePath)) {
                    xap.FetchHelper.FetchInfoFromLocalPath(xap);
                    App.XapViewModelDataContext.TryAddXapItem(xap, App.XapViewModelDataContext.InputXapCol);
                    xapCol.Add(xap);
                }
            }
            foreach (EzXap xap in xapCol) {
                App.XapViewModelDataContext.DownloadXapCol.Remove(xap);
            }
        }
    }
}
