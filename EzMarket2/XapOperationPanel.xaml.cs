/*
 * Handles the button clicks of a WPF panel that acts on the XAP items selected in the shared
 * App.XapViewModelDataContext. Deploy and uninstall first add the selection to DeployXapCol
 * through TryAddXapItems, then pass that collection to the current device's async run. Modify,
 * rename and remove work on the selection directly, and three of the five handlers return early
 * when nothing is selected.
 */
using System.Windows.Controls;

namespace EzMarket
{
    public partial class XapOperationPanel : UserControl
	{
		public XapOperationPanel()
		{
			this.InitializeComponent();
		}


        private void btn_Deploy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With exactly one item selected, that item gets ForeceDeploy set; with several
            // selected, no flag is set.
            if (App.XapViewModelDataContext.SelectedLoaclXaps.Count == 1)
            {
                App.XapViewModelDataContext.SelectedLoaclXaps[0].ForeceDeploy = true;
            }
            App.XapViewModelDataContext.TryAddXapItems(App.XapViewModelDataContext.SelectedLoaclXaps, App.XapViewModelDataContext.DeployXapCol);
            // The device works from DeployXapCol rather than the selection, so the add above must
            // run first.
            App.DeviceViewModelDataContext.CurrentEzDevice.RunSmartDeployAsync(App.XapViewModelDataContext.DeployXapCol);
        }

        private void btn_Modify_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (App.XapViewModelDataContext.SelectedLoaclXaps.Count == 0)
                return;
            // Only the first selected item is modified, even when several are selected.
            App.XapViewModelDataContext.SelectedLoaclXaps[0].ModifyHelper.ModifyWMAppManifest();
        }

        private void btn_Unistall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (App.XapViewModelDataContext.SelectedLoaclXaps.Count == 0)
                return;
            App.XapViewModelDataContext.TryAddXapItems(App.XapViewModelDataContext.SelectedLoaclXaps, App.XapViewModelDataContext.DeployXapCol);
            App.DeviceViewModelDataContext.CurrentEzDevice.RunSmartUnistallAsync(App.XapViewModelDataContext.DeployXapCol);
        }
        private void btn_Rename_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (App.XapViewModelDataContext.SelectedLoaclXaps.Count == 0)
                return;
            foreach (var item in App.XapViewModelDataContext.SelectedLoaclXaps)
            {
                // Each selected item is renamed with the saved XapNameFormat and NameWithGuid
                // settings.
                Tools.XapTools.RenameXap(item, Properties.Settings.Default.XapNameFormat, Properties.Settings.Default.NameWithGuid );
            }
        }

        private void btn_Remove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This runs even with an empty selection, passing InputXapCol and the selection to
            // RemoveCollectionInCollection.
            Tools.XapTools.RemoveCollectionInCollection(App.XapViewModelDataContext.InputXapCol, App.XapViewModelDataContext.SelectedLoaclXaps);
        }
	}
}
