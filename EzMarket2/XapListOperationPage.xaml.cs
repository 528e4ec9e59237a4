/*
 * Drives the operation panel for the selected local xaps: deploy, uninstall, rename and remove,
 * plus editing four boolean options across a multi-selection. With more than one item selected,
 * each option's three-state check box is filled from the items and shows indeterminate when they
 * disagree; Save then writes back only the boxes that are determinate. The IsInUpdating flag
 * separates those loads from user clicks, so users can only cycle a box between true and false
 * while a load can still show the mixed state. A separate icon panel appears when a png is dragged
 * in and is closed by Save or Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using EzMarket.LocalTools;
using EzMarket.Tools;
using System.Collections.Generic;
using EzMarket.WP7Tools.XapTools;
namespace EzMarket
{
    public partial class XapListOperationPage : UserControl
    {
        public XapListOperationPage()
        {
            InitializeComponent();
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) Initiate();
        }

        private void Initiate()
        {
            this.DataContext = App.DeviceViewModelDataContext;

            // All four option boxes get the same guard; a box added to the multi-edit panel needs
            // it too, or a user click could leave it indeterminate.
            SkipIndeterminate(radio_Resume);
            SkipIndeterminate(radio_32Bit);
            SkipIndeterminate(radio_BigIcon);
            SkipIndeterminate(radio_Setting);
        }

        void SkipIndeterminate(CheckBox chkBox)
        {
            // When a user click moves a box to indeterminate, it is pushed on to false, so clicks
            // go true to false and back; while IsInUpdating is set, the null from
            // GetIsIndeterminate is kept to show mixed values.
            chkBox.Indeterminate += new RoutedEventHandler((s, e) =>
            {
                if (!IsInUpdating) chkBox.IsChecked = false;
            });
        }

        /// <summary>
        /// True only while xapList_SelectionChanged assigns the boxes from the selection.
        /// </summary>
        bool IsInUpdating = false;
        private void xapList_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var listView = (sender as XapListPage).listView_InputXapsList;
            if (listView != null)
            {
                // The multi-edit panel shows only for two or more selected items; with one or none
                // it is hidden and the boxes keep their last values.
                if (listView.SelectedItems.Count>1)
                {
                    VisualStateManager.GoToElementState(LayoutRoot, "ShowMultiOp", true);
                    IsInUpdating = true;
                    // Example: three selected items with WillResumable true, true, false give
                    // null, so the box shows indeterminate; three true items give true.
                    radio_Resume.IsChecked = GetIsIndeterminate("WillResumable");
                    radio_Setting.IsChecked = GetIsIndeterminate("WillInSetting");
                    radio_32Bit.IsChecked = GetIsIndeterminate("Will32Bit");
                    radio_BigIcon.IsChecked = GetIsIndeterminate("WillBigIcon");
                    IsInUpdating = false;
                }
                else
                {
                    VisualStateManager.GoToElementState(LayoutRoot, "HideMultiOp", true);
                }

            }
        }

        #region 按钮处理
        private void btn_Deploy_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens with an empty selection; otherwise the selection is added to
            // DeployXapCol and the device receives that whole collection rather than only the
            // selection.
            if (App.XapViewModelDataContext.SelectedLoaclXaps.Count == 0) return;

            App.XapViewModelDataContext.TryAddXapItems(App.XapViewModelDataContext.SelectedLoaclXaps,App.XapViewModelDataContext.DeployXapCol);
            App.DeviceViewModelDataContext.CurrentEzDevice.RunSmartDeployAsync(App.XapViewModelDataContext.DeployXapCol);
        }
        private void btn_Unistall_Click(object sender, RoutedEventArgs e)
        {
            if (App.XapViewModelDataContext.SelectedLoaclXaps.Count == 0) return;
            App.XapViewModelDataContext.TryAddXapItems(App.XapViewModelDataContext.SelectedLoaclXaps, App.XapViewModelDataContext.DeployXapCol);
            // Uninstall fills the same DeployXapCol that deploy uses and passes it to
            // RunSmartUnistallAsync.
            App.DeviceViewModelDataContext.CurrentEzDevice.RunSmartUnistallAsync(App.XapViewModelDataContext.DeployXapCol);
        }
        private void btn_Rename_Click(object sender, RoutedEventArgs e)
        {
            if (App.XapViewModelDataContext.SelectedLoaclXaps.Count == 0) return;

            foreach (var item in App.XapViewModelDataContext.SelectedLoaclXaps)
            {
                // Each selected xap is renamed with the XapNameFormat setting, with NameWithGuid
                // passed along.
                XapTools.RenameXap(item, Properties.Settings.Default.XapNameFormat,Properties.Settings.Default.NameWithGuid);
            }
        }
        private void btn_Remove_Click(object sender, RoutedEventArgs e)
        {

            // Removes the selected xaps from InputXapCol; unlike the other buttons there is no
            // empty-selection check first.
            XapTools.RemoveCollectionInCollection(App.XapViewModelDataContext.InputXapCol, App.XapViewModelDataContext.SelectedLoaclXaps);
        }

        private void btn_SaveChanges_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in App.XapViewModelDataContext.SelectedLoaclXaps)
            {
                // A null IsChecked means the box still shows mixed values, so each item keeps its
                // own value for that option; a determinate box overwrites it on every selected
                // item.
                if (radio_Resume.IsChecked.HasValue) item.WillResumable = radio_Resume.IsChecked.Value;
                if (radio_Setting.IsChecked.HasValue) item.WillInSetting = radio_Setting.IsChecked.Value;
                if (radio_32Bit.IsChecked.HasValue) item.Will32Bit = radio_32Bit.IsChecked.Value;
                if (radio_BigIcon.IsChecked.HasValue) item.WillBigIcon = radio_BigIcon.IsChecked.Value;
            }
        }
        #endregion

        #region 通过属性名查找属性
        /// <summary>
        /// 读取是否不确定状态CheckBox
        /// </summary>
        private bool? GetIsIndeterminate(string fieldName)
        {
            // Items are split by their value and the counts decide: all true returns true, all
            // false returns false, a mix returns null. With an empty selection both counts equal
            // zero, and true is returned because that test comes first.
            var trueValues = new List<bool?>();
            var falseValues = new List<bool?>();
            foreach (var item in App.XapViewModelDataContext.SelectedLoaclXaps)
            {
                var fieldValue = (bool?)GetFieldValue(item, fieldName);
                if (fieldValue.Value) trueValues.Add(fieldValue);
                else falseValues.Add(fieldValue);
            }

            if (trueValues.Count == App.XapViewModelDataContext.SelectedLoaclXaps.Count) return true;
            else if (falseValues.Count == App.XapViewModelDataContext.SelectedLoaclXaps.Count) return false;
            else return null;
        }

        /// <summary>
        /// 使用查找属性名返回属性
        /// </summary>
        private object GetFieldValue(EzXap xap, string fieldName)
        {
            // Maps the four names used by xapList_SelectionChanged to the matching EzXap
            // properties; any other name returns null.
            switch (fieldName)
            {
                case "WillResumable":
                    return xap.WillResumable;
                case "Will32Bit":
                    return xap.Will32Bit;
                case "WillBigIcon":
                    return xap.WillBigIcon;
                case "WillInSetting":
                    return xap.WillInSetting;
            }
            return null;
        }
        #endregion

        #region 修改图标相关事件
        private void grid_DragEnter(object sender, DragEventArgs e)
        {
            // Only the first dropped file is checked, and only a name ending in ".png" opens the
            // icon panel; the comparison is case-sensitive, so ".PNG" does not.
            var files = e.Data.GetData(DataFormats.FileDrop) as Array;
            var data = files != null && files.Length > 0 ? files.GetValue(0) as string : null;
            if (data != null && data.EndsWith(".png"))
            {
                VisualStateManager.GoToElementState(this.LayoutRoot, "ShowChangeIcon", true);
            }
        }
        private void grid1_DragEnter(object sender, DragEventArgs e)
        {
            // Same check as grid_DragEnter, for the second drop target.
            var files = e.Data.GetData(DataFormats.FileDrop) as Array;
            var data = files != null && files.Length > 0 ? files.GetValue(0) as string : null;
            if (data != null && data.EndsWith(".png"))
            {
                VisualStateManager.GoToElementState(this.LayoutRoot, "ShowChangeIcon", true);
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel resets the pending icons to the current IconBitmap and BGIconBitmap and
            // clears IsInfoModified, so the dropped images are dropped.
            foreach (var item in App.XapViewModelDataContext.SelectedLoaclXaps)
            {
                item.IsInfoModified = false;
                item.WillSetIcon = item.IconBitmap;
                item.WillSetBigIcon = item.BGIconBitmap;
            }
            HideChangeIconPanel();
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in App.XapViewModelDataContext.SelectedLoaclXaps)
            {
                // Save writes no image here; it sets IsInfoModified, so the pending WillSetIcon
                // and WillSetBigIcon values are kept rather than reset as Cancel does.
                item.IsInfoModified = true;
            }
            HideChangeIconPanel();
        }

        private void HideChangeIconPanel()
        {
            VisualStateManager.GoToElementState(this.LayoutRoot, "HideChangeIcon", true);
        }
        #endregion
    }
}
