/*
 * Exposes the xap selected in the shared view model held by App, plus a flag for whether an image
 * has been entered, to data binding. The constructor subscribes to that view model's
 * PropertyChanged and re-raises a change of its SelectedLoaclXap as a change of CurrentXap, so
 * bindings refresh without this class keeping its own copy.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using EzMarket.WP7Tools.XapTools;
using EzMarket.Tools;

namespace EzMarket
{
    public class ChangeIconModel:INotifyPropertyChanged
    {

        private bool _isImageEntered;
        public bool IsImageEntered
        {
            get { return _isImageEntered; }
            set
            {
                if (_isImageEntered != value)
                {
                    _isImageEntered = value;
                    NotifyPropertyChanged("IsImageEntered");
                }
            }
        }

        /// <summary>
        /// Read through on every get, never cached; its change notice comes only from the relay in
        /// the handler below.
        /// </summary>
        public EzXap CurrentXap
        {
            get { return App.XapViewModelDataContext.SelectedLoaclXap; }

        }

        public ChangeIconModel()
        {
            App.XapViewModelDataContext.PropertyChanged += XapViewModelDataContext_PropertyChanged;
        }

        private void XapViewModelDataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedLoaclXap") NotifyPropertyChanged("CurrentXap");
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }


}
