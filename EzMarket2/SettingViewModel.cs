/*
 * Backs a settings screen by exposing the stored settings and version numbers to binding, with
 * commands that save, reset, clear the image cache, open its folder, check associations and launch
 * the association tool. DownloadFolder writes straight into Settings.Default, so an edit lives
 * only in memory until SaveSettingsCmd persists it together with the WP7Tools settings. Each
 * command is created on the first read of its property, and that same instance is returned
 * afterwards. IsFileAssociated is the one flag both check commands write, so it shows the result
 * of whichever check ran last.
 */
using System;
using EzMarket.Properties;
using System.ComponentModel;
using System.Windows.Input;
using EzMarket.Tools;
using System.Deployment.Application;
using System.Diagnostics;
using Microsoft.Win32;
using RegFileAssociation;

namespace EzMarket
{
    public class SettingViewModel : INotifyPropertyChanged
    {
        public string DownloadFolder
        {
            get { return Settings.Default.DownloadFolder; }
            set
            {
                // Comparing before writing keeps an unchanged value from raising PropertyChanged;
                // the new folder is not written to disk until SaveSettingsCmd runs.
                if (Settings.Default.DownloadFolder != value)
                {
                    Settings.Default.DownloadFolder = value;
                    NotifyPropertyChanged("DownloadFolder");
                }
            }
        }

        /// <summary>
        /// Set only by the two check commands below; it starts false and stays so until one of them
        /// runs.
        /// </summary>
        private bool _isFileAssociated;
        public bool IsFileAssociated
        {
            get
            { return _isFileAssociated; }
            set
            {
                if (_isFileAssociated != value)
                {
                    _isFileAssociated = value;
                    NotifyPropertyChanged("IsFileAssociated");
                }
            }
        }

        public string FileVersion
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string DeployVersion
        {
            // ApplicationDeployment.CurrentDeployment throws InvalidDeploymentException when the
            // application was not started as a ClickOnce deployment, so reading this property
            // outside such a deployment fails.
            get { return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString(); }
        }
        
        #region Button Commands

        private ICommand _saveSettingsCmd;
        public ICommand SaveSettingsCmd
        {
            get
            {
                // The delegate is built once on first read and then reused, so every binding gets
                // the same command instance.
                if (_saveSettingsCmd == null)
                    _saveSettingsCmd = new DelegateCommand<object>((t) =>
                    {
                        // Both settings stores are saved, the application's first and then the
                        // WP7Tools one; a store left out here would not have its changes
                        // persisted.
                        EzMarket.Properties.Settings.Default.Save();
                        EzMarket.WP7Tools.Properties.Settings.Default.Save();
                    });

                return _saveSettingsCmd;

            }

            private set
            {
                if (_saveSettingsCmd != value)
                {
                    _saveSettingsCmd = value;
                }
            }
        }

        private ICommand _resetSettingsCmd;
        public ICommand ResetSettingsCmd
        {
            get
            {
                if (_resetSettingsCmd == null)
                    _resetSettingsCmd = new DelegateCommand<object>((t) =>
                    {
                        // Reset returns each store's values to their defaults, the application's
                        // store first and then the WP7Tools one.
                        EzMarket.Properties.Settings.Default.Reset();
                        EzMarket.WP7Tools.Properties.Settings.Default.Reset();
                    });

                return _resetSettingsCmd;

            }

            set
            {
                if (_resetSettingsCmd != value)
                {
                    _resetSettingsCmd = value;
                }
            }
        }

        private ICommand _cleanUpImageCacheCmd;
        public ICommand CleanUpImageCacheCmd
        {
            get
            {
                if (_cleanUpImageCacheCmd == null)
                    _cleanUpImageCacheCmd = new DelegateCommand<object>((t) =>
                    {
                        // Deletes the downloaded images; a missing folder or a locked file is
                        // left as it is.
                        try
                        {
                            // The recursive flag removes the cache folder itself together with
                            // every file and subfolder in it.
                            System.IO.Directory.Delete(WP7Tools.XapTools.FetchHelper.Image_Save_Temp_Path, true);
                        }
                        catch
                        { }
                    });

                return _cleanUpImageCacheCmd;

            }

            set
            {
                if (_cleanUpImageCacheCmd != value)
                {
                    _cleanUpImageCacheCmd = value;
                }
            }
        }

        private ICommand _openImageCacheFolderCmd;
        public ICommand OpenImageCacheFolderCmd
        {
            get
            {
                if (_openImageCacheFolderCmd == null)
                    _openImageCacheFolderCmd = new DelegateCommand<object>((t) =>
                    {
                        DirectoryOperation.OpenExplorer(WP7Tools.XapTools.FetchHelper.Image_Save_Temp_Path);
                    });

                return _openImageCacheFolderCmd;

            }

            set
            {
                if (_openImageCacheFolderCmd != value)
                {
                    _openImageCacheFolderCmd = value;
                }
            }
        }
        private ICommand _checkUrlAssociationCmd;
        public ICommand CheckUrlAssociationCmd
        {
            get
            {
                if (_checkUrlAssociationCmd == null)
                    _checkUrlAssociationCmd = new DelegateCommand<object>((t) =>
                    {
                        // Writes the shared IsFileAssociated flag, replacing any result left by
                        // CheckFileAssociationCmd.
                        IsFileAssociated = AssociationTools.CheckUrlAssociation();
                    });

                return _checkUrlAssociationCmd;

            }

            set
            {
                if (_checkUrlAssociationCmd != value)
                {
                    _checkUrlAssociationCmd = value;
                }
            }
        }

        private ICommand _checkFileAssociationCmd;
        public ICommand CheckFileAssociationCmd
        {
            get
            {
                if (_checkFileAssociationCmd == null)
                    _checkFileAssociationCmd = new DelegateCommand<object>((t) =>
                    {
                         // Uses the same flag as the URL check, so the view shows only the most
                         // recent of the two results.
                         IsFileAssociated = AssociationTools.CheckFileAssociation();
                    });

                return _checkFileAssociationCmd;

            }

            set
            {
                if (_checkFileAssociationCmd != value)
                {
                    _checkFileAssociationCmd = value;
                }
            }
        }

        private ICommand _setFileAssociationCmd;
        public ICommand SetFileAssociationCmd
        {
            get
            {
                if (_setFileAssociationCmd == null)
                    _setFileAssociationCmd = new DelegateCommand<object>((t) =>
                    {
                        // The tool is started by file name alone and runs on its own; the command
                        // neither waits for it nor updates IsFileAssociated, so a check command
                        // has to run afterwards to see the new state.
                        Process.Start("RegFileAssociation.exe");
                    });

                return _setFileAssociationCmd;

            }

            set
            {
                if (_setFileAssociationCmd != value)
                {
                    _setFileAssociationCmd = value;
                }
            }
        }

        #endregion

        public Settings Settings
        {
            // Gives bindings the whole Settings.Default instance, the same object DownloadFolder
            // reads and writes.
            get { return Settings.Default; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // With no subscriber the event is null, so this check turns raising into a no-op
            // instead of a NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }


}
