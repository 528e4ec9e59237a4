/*
 * Holds the lists of xap packages the UI shows and keeps them in step through CollectionChanged
 * handlers wired in the constructor. Adding to DeployXapCol also adds to InputXapCol and
 * OperateXapCol, while removing from InputXapCol removes from DeployXapCol and, through that
 * list's handler, from OperateXapCol. Adding to DownloadingXapCol also adds to OperateXapCol and
 * DownloadXapCol, while removing from DownloadXapCol removes from DownloadingXapCol and then from
 * OperateXapCol. Synced additions go through TryAddXapItem, so an item whose AppGuid is already in
 * the target list only updates the status of the existing entry.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Specialized;
using EzMarket.Tools;
using EzMarket.WP7Tools.XapTools;

namespace EzMarket.ViewModels
{
    public class XapViewModel : INotifyPropertyChanged, INotifyPropertyChanging     
    {
        /// <summary>
        /// The setter brackets the assignment with PropertyChanging and PropertyChanged, so
        /// listeners can read the old list first and the new one after; every property below
        /// follows the same pattern.
        /// </summary>
        private ObservableCollection<EzXap> _inputXapCol;
        public ObservableCollection<EzXap> InputXapCol
        {
            get { return _inputXapCol; }
            set
            {
                if (_inputXapCol != value)
                {
                    NotifyPropertyChanging("InputXapCol");
                    _inputXapCol = value;
                    NotifyPropertyChanged("InputXapCol");
                }
            }
        }

        private ObservableCollection<EzXap> _operateXapCol;
        public ObservableCollection<EzXap> OperateXapCol
        {
            get { return _operateXapCol; }
            set
            {
                if (_operateXapCol != value)
                {

                    NotifyPropertyChanging("OperateXapCol");
                    _operateXapCol = value;
                    NotifyPropertyChanged("OperateXapCol");
                }
            }
        }

        private ObservableCollection<EzXap> _deployXapCol;
        public ObservableCollection<EzXap> DeployXapCol
        {
            get { return _deployXapCol; }
            set
            {
                if (_deployXapCol != value)
                {
                    NotifyPropertyChanging("DeployXapCol");
                    _deployXapCol = value;
                    NotifyPropertyChanged("DeployXapCol");
                }
            }
        }

        private ObservableCollection<EzXap> _downloadXapCol;
        public ObservableCollection<EzXap> DownloadXapCol
        {
            get { return _downloadXapCol; }
            set
            {
                if (_downloadXapCol != value)
                {
                    NotifyPropertyChanging("DownloadXapCol");
                    _downloadXapCol = value;
                    NotifyPropertyChanged("DownloadXapCol");
                }
            }
        }

        private ObservableCollection<EzXap> _downloadingXapCol;
        public ObservableCollection<EzXap> DownloadingXapCol
        {
            get { return _downloadingXapCol; }
            set
            {
                if (_downloadingXapCol != value)
                {
                    NotifyPropertyChanging("DownloadingXapCol");
                    _downloadingXapCol = value;
                    NotifyPropertyChanged("DownloadingXapCol");
                }
            }
        }


        private EzXap _selectedLocalXap;
        public EzXap SelectedLoaclXap
        {
            get { return _selectedLocalXap; }
            set
            {
                if (_selectedLocalXap != value)
                {
                    NotifyPropertyChanging("SelectedLoaclXap");
                    _selectedLocalXap = value;
                    NotifyPropertyChanged("SelectedLoaclXap");
                }
            }
        }

        /// <summary>
        /// A plain Collection rather than an ObservableCollection, so adding or removing selections
        /// raises no events; only replacing the whole list notifies.
        /// </summary>
        private Collection<EzXap> _selectedLocalXaps;
        public Collection<EzXap> SelectedLoaclXaps
        {
            get { return _selectedLocalXaps; }
            set
            {
                if (_selectedLocalXaps != value)
                {
                    NotifyPropertyChanging("SelectedLoaclXaps");
                    _selectedLocalXaps = value;
                    NotifyPropertyChanged("SelectedLoaclXaps");
                }
            }
        }

        private Collection<EzXap> _selectedVitualXaps;
        public Collection<EzXap> SelectedVitualXaps
        {
            get { return _selectedVitualXaps; }
            set
            {
                if (_selectedVitualXaps != value)
                {
                    NotifyPropertyChanging("SelectedVitualXaps");
                    _selectedVitualXaps = value;
                    NotifyPropertyChanged("SelectedVitualXaps");
                }
            }
        }

        /// <summary>
        /// Returns true only when ezXap was appended. When an item with the same AppGuid is already
        /// present nothing is added: if the statuses differ, the existing item takes ezXap's status
        /// through SetProgress, and false is returned either way. Null arguments and any exception
        /// during the scan or the add also give false.
        /// </summary>
        public bool TryAddXapItem(EzXap ezXap, Collection<EzXap> collection)
        {
            if (ezXap == null || collection == null)
                return false;

            try
            {
                foreach (EzXap xap in collection)
                {
                    if (xap.AppGuid == ezXap.AppGuid)
                    {
                        if (xap.Status == ezXap.Status) { return false; }
                        xap.SetProgress(ezXap.Status);
                        return false;
                    }
                }
                collection.Add(ezXap);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void AddXapItem(string filePath, Collection<EzXap> collection)
        {
            if (String.IsNullOrEmpty(filePath) || collection == null)
                return;
            // The result of TryAddXapItem is dropped, so a caller cannot tell a new entry from a
            // duplicate.
            EzXap ezXap = new EzXap(filePath);
            this.TryAddXapItem(ezXap, collection);
        }

        public void TryAddXapItems(Collection<EzXap> xapItems, Collection<EzXap> collection)
        {
            if (xapItems == null || collection == null)
                return;

            // Each item goes through the AppGuid check, so duplicates within xapItems or against
            // collection are merged rather than appended.
            foreach (EzXap xap in xapItems)
            {
                this.TryAddXapItem(xap, collection);
            }
        }

        /// <summary>
        /// Unlike the overload above, this adds every EzXap in iList directly with no AppGuid check
        /// and silently skips entries of any other type.
        /// </summary>
        public void TryAddXapItems(IList iList, Collection<EzXap> targetCol)
        {
            foreach (var xapItem in iList)
            {
                var currentItem = xapItem as EzXap;
                if (currentItem!=null)
                    targetCol.Add(currentItem);
            }
        }

        public void TryReAddXapItem(EzXap ezXap, Collection<EzXap> collection)
        {
            if (ezXap == null || collection == null)
            { return; }
            try
            {
                // Replaces the first item with the same AppGuid; the new item is appended at the
                // end, not put back at the old position.
                foreach (EzXap xap in collection)
                {
                    if (xap.AppGuid == ezXap.AppGuid)
                    {
                        collection.Remove(xap);
                        // Stopping right after Remove matters: continuing the foreach over the
                        // changed collection would throw InvalidOperationException.
                        break;
                    }
                }
                collection.Add(ezXap);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public XapViewModel()
        {
            InputXapCol = new ObservableCollection<EzXap>();
            OperateXapCol = new ObservableCollection<EzXap>();
            DeployXapCol = new ObservableCollection<EzXap>();
            DownloadXapCol = new ObservableCollection<EzXap>();
            DownloadingXapCol = new ObservableCollection<EzXap>();
            SelectedLoaclXaps = new Collection<EzXap>();
            SelectedVitualXaps = new Collection<EzXap>();

            // Handlers are attached only to these four instances, so a list assigned later through
            // a setter is not synchronized; the two selection lists have no handler at all.
            this.DeployXapCol.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DeployXapCollection_CollectionChanged);
            this.DownloadXapCol.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DownloadXapCollection_CollectionChanged);
            this.InputXapCol.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(InputXapColletcion_CollectionChanged);
            this.DownloadingXapCol.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DownloadingXapCol_CollectionChanged);
        }

        public void SetXapStatusInCollection(EzXapOperationStatus status, ObservableCollection<EzXap> collection)
        {
            foreach (EzXap xap in collection)
            {
                xap.SetProgress(status);
            }
        }

        public bool IsXapExistedInCol(EzXap xap, Collection<EzXap> col)
        {
            bool result = false;
            foreach (EzXap item in col)
            {
                if (xap.AppGuid == item.AppGuid)
                {
                    result = true;
                    break ;
                }
            }
            return result;
        }

        #region For OperatiingXap Collection

        private void DownloadingXapCol_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // FullSync mirrors adds, moves and removals into OperateXapCol, while DownloadXapCol
            // only receives additions, so removing an item from DownloadingXapCol leaves it in
            // DownloadXapCol.
            this.SyncWithCollection(e, this.OperateXapCol, SyncOption.FullSync);
            this.SyncWithCollection(e, this.DownloadXapCol, SyncOption.Add);

        }

        #endregion

        #region For DownloadXap Collection

        private void DownloadXapCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals are passed on: an item removed here leaves DownloadingXapCol, whose
            // own handler then removes it from OperateXapCol.
            this.SyncWithCollection(e, this.DownloadingXapCol, SyncOption.Remove);

        }

        #endregion

        #region For InputXap Collection

        private void InputXapColletcion_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removing an input item also drops it from DeployXapCol, and that list's handler then
            // removes it from OperateXapCol; additions here are not passed on.
            this.SyncWithCollection(e, this.DeployXapCol, SyncOption.Remove);
        }

        #endregion

        #region For DeployXap Collection

        private void DeployXapCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The device's current deploy xap follows the first item of the list; when the list
            // becomes empty the previous value stays in place.
            if (DeployXapCol.Count != 0)
            {
                App.DeviceViewModelDataContext.CurrentEzDevice.CurrentDeployXap = DeployXapCol[0];

            }
            // Additions reach InputXapCol but removals do not, so taking an item off DeployXapCol
            // keeps it in InputXapCol; its removal from OperateXapCol comes from the FullSync
            // call.
            this.SyncWithCollection(e, this.InputXapCol, SyncOption.Add);
            this.SyncWithCollection(e, this.OperateXapCol, SyncOption.FullSync);
        }

        #endregion

        private void SyncWithCollection(NotifyCollectionChangedEventArgs e, ObservableCollection<EzXap> col, SyncOption option)
        {
            // Only Add, Move and Remove are handled; Replace and Reset fall through with no effect
            // on col. ObservableCollection reports a single item in its Add and Remove events, so
            // index 0 of NewItems or OldItems is the changed item.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (option == SyncOption.Add || option == SyncOption.FullSync)
                        TryAddXapItem((EzXap)e.NewItems[0], col);
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Move reuses the source indices, so order is kept only while col holds the
                    // same items in the same order as the source; for example, moving index 2 to 0
                    // in DeployXapCol moves whatever sits at index 2 in OperateXapCol.
                    if (option == SyncOption.FullSync)
                        col.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (option == SyncOption.Remove || option == SyncOption.FullSync)
                        col.Remove((EzXap)e.OldItems[0]);
                    break;


            }
        }



        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised before the field changes, while NotifyPropertyChanged runs after the new value is
        /// stored.
        /// </summary>
        private void NotifyPropertyChanging(String propertyName)
        {
            if (null != PropertyChanging)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
