/*
 * Defines the fixed set of package states as eighteen static instances, each pairing its display
 * text with IsInOperation. Because the constructor is private, no further instance can ever be
 * made, so a state is identified by reference alone. IsInOperation is true for the seven waiting
 * or running states and false for every finished, failed, cancelled or timed-out state.
 */
namespace EzMarket.WP7Tools.XapTools
{
    /// <summary>
    /// The state of a package in the download and deploy lists. Only the static instances exist,
    /// so states are compared with ==. The text is what the lists show.
    /// </summary>
    public class EzXapOperationStatus
    {
        /// <summary>
        /// The resting state: nothing queued, running or finished; IsInOperation is false.
        /// </summary>
        public static readonly EzXapOperationStatus Normal = new EzXapOperationStatus("", false);
        /// <summary>
        /// Queued states count as in operation just like the running ones, so a package waiting in
        /// a queue already reads as busy.
        /// </summary>
        public static readonly EzXapOperationStatus WaitingForDownloading = new EzXapOperationStatus("等待下载", true);
        public static readonly EzXapOperationStatus Downloading = new EzXapOperationStatus("正在下载", true);
        /// <summary>
        /// From here through DownloadTimeout are the end results of a download, none of them in
        /// operation.
        /// </summary>
        public static readonly EzXapOperationStatus Downloaded = new EzXapOperationStatus("下载完成", false);
        public static readonly EzXapOperationStatus DownloadCancelled = new EzXapOperationStatus("下载已取消", false);
        public static readonly EzXapOperationStatus DownloadFailed = new EzXapOperationStatus("下载失败", false);
        public static readonly EzXapOperationStatus DownloadTimeout = new EzXapOperationStatus("下载超时", false);
        /// <summary>
        /// Waiting to deploy and waiting to uninstall are in operation as well, like the download
        /// queue above.
        /// </summary>
        public static readonly EzXapOperationStatus WaitingForDeploy = new EzXapOperationStatus("等待部署", true);
        public static readonly EzXapOperationStatus WaitingForUninstall = new EzXapOperationStatus("等待卸载", true);
        public static readonly EzXapOperationStatus Installing = new EzXapOperationStatus("正在安装", true);
        public static readonly EzXapOperationStatus Updating = new EzXapOperationStatus("正在更新", true);
        public static readonly EzXapOperationStatus Uninstalling = new EzXapOperationStatus("正在卸载", true);
        /// <summary>
        /// Outcome states from here to the end of the list report a finished deploy step and are
        /// not in operation.
        /// </summary>
        public static readonly EzXapOperationStatus Installed = new EzXapOperationStatus("安装完成", false);
        public static readonly EzXapOperationStatus Updated = new EzXapOperationStatus("更新完成", false);
        public static readonly EzXapOperationStatus Uninstalled = new EzXapOperationStatus("卸载完成", false);
        /// <summary>
        /// Also an outcome, not in operation, though it names a condition of the phone rather than
        /// a finished step.
        /// </summary>
        public static readonly EzXapOperationStatus NotInstalled = new EzXapOperationStatus("手机上没有安装", false);
        public static readonly EzXapOperationStatus DeployFailed = new EzXapOperationStatus("部署失败", false);
        public static readonly EzXapOperationStatus UninstallFailed = new EzXapOperationStatus("卸载失败", false);

        /// <summary>
        /// Set once in the constructor and returned unchanged by ToString.
        /// </summary>
        private readonly string _text;

        /// <summary>
        /// True while the package waits for or runs a download, install, update or uninstall.
        /// </summary>
        public bool IsInOperation { get; private set; }

        /// <summary>
        /// Private, so the static fields above are the only instances that exist.
        /// </summary>
        private EzXapOperationStatus(string text, bool isInOperation)
        {
            _text = text;
            IsInOperation = isInOperation;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
