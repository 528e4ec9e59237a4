/*
 * Runs deploy or uninstall passes over an ObservableCollection of packages against the current
 * device of ConnectionManager. RunPassAsync marks each package that is not already in an operation
 * as waiting, and connects first when needed. ProcessNext then takes the head of the list, runs
 * Deploy or Uninstall on a BackgroundWorker, records the end status, removes the package and calls
 * itself for the next one. _isRunning keeps two passes from running at once: it is set when a pass
 * starts and cleared when the list empties or the connect fails. A failed connect marks every
 * remaining package failed and empties the list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using EzMarket.WP7Tools.XapTools;
using Microsoft.SmartDevice.Connectivity;

namespace EzMarket.WP7Tools.DeviceTools
{
    /// <summary>
    /// Deploys and uninstalls the packages of a list on the phone, one package at a time and one
    /// pass at a time. A finished package leaves the list; packages added while a pass runs are
    /// taken by that pass. The list and the statuses change on the caller's thread.
    /// </summary>
    public class EzDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// True from the start of a pass until the list is empty or the connect fails. While it is
        /// set, a new pass request only relabels the packages, and the running pass then picks them
        /// up.
        /// </summary>
        private bool _isRunning;

        public EzDevice()
        {
            ConnectionManager = new ConnectionManager();
        }

        public ConnectionManager ConnectionManager { get; private set; }

        private EzXap _currentDeployXap;
        public EzXap CurrentDeployXap
        {
            get { return _currentDeployXap; }
            set { if (_currentDeployXap != value) { _currentDeployXap = value; NotifyPropertyChanged("CurrentDeployXap"); } }
        }

        public void RunSmartDeployAsync(ObservableCollection<EzXap> xapCollection)
        {
            RunPassAsync(xapCollection, EzXapOperationStatus.WaitingForDeploy);
        }

        public void RunSmartUnistallAsync(ObservableCollection<EzXap> xapCollection)
        {
            RunPassAsync(xapCollection, EzXapOperationStatus.WaitingForUninstall);
        }

        private void RunPassAsync(ObservableCollection<EzXap> xapCollection, EzXapOperationStatus waitingStatus)
        {
            foreach (EzXap xap in xapCollection)
            {
                // Packages whose status reports IsInOperation keep that status; every other
                // package gets this pass's waiting status, whatever it held before.
                if (!xap.Status.IsInOperation) xap.SetProgress(waitingStatus);
            }
            if (_isRunning) return;
            _isRunning = true;
            // Both the recorded status and the device itself must report a connection. Otherwise
            // the connect runs first, because the phone may have been unplugged after it was
            // marked Connected.
            if (ConnectionManager.ConnectionStatus.IsConnected && ConnectionManager.CurrentDevice.IsConnected())
            {
                ProcessNext(xapCollection);
                return;
            }
            // Declared before it is assigned so the handler can unsubscribe itself. Without that,
            // a later connect started elsewhere would run another ProcessNext on the same list.
            EventHandler<ConnectCompletedEventArgs> connected = null;
            connected = (s, e) =>
            {
                ConnectionManager.RunConnectCompleted -= connected;
                if (e.ConnectionStatus.IsConnected)
                {
                    ProcessNext(xapCollection);
                    return;
                }
                // On a failed connect, each package is marked failed for the operation it waited
                // for and removed from the front, until the list is empty.
                while (xapCollection.Count > 0)
                {
                    EzXap xap = xapCollection[0];
                    xap.SetProgress(xap.Status == EzXapOperationStatus.WaitingForUninstall ? EzXapOperationStatus.UninstallFailed : EzXapOperationStatus.DeployFailed);
                    xapCollection.RemoveAt(0);
                }
                _isRunning = false;
            };
            ConnectionManager.RunConnectCompleted += connected;
            ConnectionManager.RunConnectAsync();
        }

        private void ProcessNext(ObservableCollection<EzXap> xapCollection)
        {
            if (xapCollection.Count == 0)
            {
                _isRunning = false;
                return;
            }
            EzXap xap = xapCollection[0];
            CurrentDeployXap = xap;
            // The operation is read from the status when the package is dequeued, so a package
            // relabelled by a later RunPassAsync before it reaches the head runs the newer
            // operation.
            bool uninstall = xap.Status == EzXapOperationStatus.WaitingForUninstall;
            Device device = ConnectionManager.CurrentDevice;
            // Copied to locals before the worker starts, so the worker thread does not read the
            // package's properties.
            string appGuid = xap.AppGuid, filePath = xap.FilePath;
            bool force = xap.ForeceDeploy;

            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (s, e) =>
            {
                if (uninstall)
                {
                    e.Result = Uninstall(device, new Guid(appGuid));
                    return;
                }
                // The genre and icon come from the package itself, whichever way it was filled.
                XapProperties package = XapProperties.FromXapFile(filePath);
                // The icon is written to a temp file, which the finally below deletes even when
                // Deploy throws.
                string iconFile = ExtractIcon(filePath, package.IconPath);
                try
                {
                    // Steps are reported through ReportProgress, so SetProgress runs on the
                    // starting thread; the percent argument is always 0 and carries nothing.
                    e.Result = Deploy(device, new Guid(package.ProductID), package.Genre, iconFile, filePath, force, status => worker.ReportProgress(0, status));
                }
                finally
                {
                    Tools.FileOperation.TryDeleteFile(iconFile);
                }
            };
            worker.ProgressChanged += (s, e) => xap.SetProgress((EzXapOperationStatus)e.UserState);
            worker.RunWorkerCompleted += (s, e) =>
            {
                // An exception on the worker becomes the failed status of the operation; otherwise
                // the status returned by Deploy or Uninstall is kept.
                xap.SetProgress(e.Error == null ? (EzXapOperationStatus)e.Result
                    : uninstall ? EzXapOperationStatus.UninstallFailed : EzXapOperationStatus.DeployFailed);
                // The force flag applies to one deploy and is cleared whatever the outcome.
                xap.ForeceDeploy = false;
                // Removed by reference rather than by index, since the list can change while the
                // worker runs.
                xapCollection.Remove(xap);
                ProcessNext(xapCollection);
            };
            try
            {
                // Preparation runs on this thread. An uninstall is marked Uninstalling here, while
                // a deploy with pending manifest changes has the package rewritten before the
                // worker reads it.
                if (uninstall) xap.SetProgress(EzXapOperationStatus.Uninstalling);
                else if (xap.IsInfoModified) xap.ModifyHelper.ModifyWMAppManifest();
            }
            catch (Exception)
            {
                // A failure while preparing skips the worker, drops the package and moves on, so
                // one bad package does not stop the pass.
                xap.SetProgress(EzXapOperationStatus.DeployFailed);
                xapCollection.Remove(xap);
                ProcessNext(xapCollection);
                return;
            }
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Installs the package, or updates it when the phone has it, or installs it anew when
        /// forced. Tells each step through report and returns the end status.
        /// </summary>
        public static EzXapOperationStatus Deploy(Device device, Guid productId, string genre, string iconPath, string xapPath, bool force, Action<EzXapOperationStatus> report)
        {
            // An installed app with force false is updated in place and reported as Updating, then
            // Updated. With force true it is first uninstalled and then reported as Installing,
            // then Installed.
            if (device.IsApplicationInstalled(productId))
            {
                if (!force)
                {
                    report(EzXapOperationStatus.Updating);
                    device.GetApplication(productId).UpdateApplication(genre, iconPath, xapPath);
                    return EzXapOperationStatus.Updated;
                }
                device.GetApplication(productId).Uninstall();
            }
            report(EzXapOperationStatus.Installing);
            // The product id is passed for both the product and the instance id.
            device.InstallApplication(productId, productId, genre, iconPath, xapPath);
            return EzXapOperationStatus.Installed;
        }

        public static EzXapOperationStatus Uninstall(Device device, Guid productId)
        {
            // Uninstalling an app that is not on the phone is not an error; it returns
            // NotInstalled.
            if (!device.IsApplicationInstalled(productId)) return EzXapOperationStatus.NotInstalled;
            device.GetApplication(productId).Uninstall();
            return EzXapOperationStatus.Uninstalled;
        }

        /// <summary>
        /// The SDK takes the icon as a file, so the package's icon is written to the temp folder.
        /// </summary>
        private static string ExtractIcon(string xapPath, string iconPath)
        {
            // A fresh guid names each icon file, so files from different deploys do not collide.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // When ReadFile returns null, an empty file is still written, so Deploy gets a path
            // that exists.
            File.WriteAllBytes(path, XapProperties.ReadFile(xapPath, iconPath) ?? new byte[0]);
            return path;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
