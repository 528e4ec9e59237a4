/*
 * Queues xaps for download and loads local xap files into the input list. DownloadXap registers a
 * xap in the download collections of the shared XapViewModel and starts its download. When the
 * download completes, it may hand the xap to the current device for deployment. Loading a folder
 * collects file paths and handles them one at a time on a BackgroundWorker, and each accepted file
 * is added on the UI thread.
 */
using System;
using System.Collections.Generic;

using Ionic.Zip;

using EzMarket.WP7Tools;
using EzMarket.WP7Tools.XapTools;
using EzMarket.Tools;
using EzMarket.WP7Tools.Tools;

using System.ComponentModel;
using System.Windows;

using EzMarket.ViewModels;
using EzMarket.Properties;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

namespace EzMarket.LocalTools
{
    public class XapOpearionHelper
    {
        public static void DownloadXap(EzXap xap)
        {
            string folderPath;
            //当目标xap集合不存在时新建一个,存在时返回
            if (!App.XapViewModelDataContext.TryAddXapItem(xap, App.XapViewModelDataContext.DownloadXapCol)) return;
            if (!App.XapViewModelDataContext.TryAddXapItem(xap, App.XapViewModelDataContext.DownloadingXapCol)) return;

            //创建正确的目录
            folderPath = FileOperation.GetCorrectFilePath(
                Settings.Default.DownloadFolder +
                xap.XapCategory +
                XapTools.GetRenamedXapFileName(xap, Settings.Default.XapNameFormat, Settings.Default.NameWithGuid));
            // The path just built joins the download folder, category and renamed file name with
            // no separator added, and GetCorrectFilePath adjusts it. The status is set to waiting
            // before the download starts.
            xap.SetProgress(0, EzXapOperationStatus.WaitingForDownloading);
            // The completion handler is subscribed before the download starts, so even a download
            // that finishes at once is seen by it.
            xap.RunFetchAndDownloadCompleted +=
                (s, e) =>
                {
                    //下载完成后的逻辑
                    xap.ClearRunFetchAndDownloadCompletedSubscriber();
                    //将下载好的xap从downloading那里移除
                    App.XapViewModelDataContext.DownloadingXapCol.Remove(e.DownloadedXap);
                    //判断是否需要进行下载后推送
                    if (!e.DownloadedXap.DeployAfterDownload) return;
                    //如果success就添加下载后状态，直到
                    if (!App.XapViewModelDataContext.TryAddXapItem(e.DownloadedXap, App.XapViewModelDataContext.DeployXapCol)) return;
                    //调用智能推送
                    App.DeviceViewModelDataContext.CurrentEzDevice.RunSmartDeployAsync(App.XapViewModelDataContext.DeployXapCol);
                };
            // Runs asynchronously. The handler above clears all completion subscribers when it
            // fires, so it runs once. Deployment then covers the whole DeployXapCol, not just this
            // xap.
            xap.RunFetchAndDownloadAsync(folderPath);
        }

        /// <summary>
        /// 生成文件列表并对列表进行后台基色
        /// </summary>
        /// <param name="folderPath"></param>
        public static void RunLoadAllXapsAsync(string folderPath)
        {
            List<string> filePathList = new List<string>();
            DirectoryInfo dir = new DirectoryInfo(folderPath);
            // ListFiles fills filePathList with paths found under the folder, and RunSortAsync
            // then consumes that list.
            XapTools.ListFiles(dir, filePathList);
            RunSortAsync(filePathList);
        }

        public static void SortFilePath(string filePath)
        {

            FileInfo info = new FileInfo(filePath);
            // Missing files and files without a .xap extension are ignored.
            if (!info.Exists) return;
            // BeginInvoke queues the add on the UI thread and returns at once, so the calling
            // worker can finish before the item appears. Errors are reported there as message
            // boxes.
            if (info.Extension.ToLower() == ".xap")
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    try
                    {
                        App.XapViewModelDataContext.AddXapItem(filePath, App.XapViewModelDataContext.InputXapCol);                        
                    }
                    catch (Exception ex)
                    {
                        // A ZipException offers to delete the file as damaged; any other error is
                        // only shown.
                        if (ex is ZipException)
                        {
                            if (MessageBox.Show("文件读取错误，xap可能是损坏的\n" + ex.Message + "\n是否删除该文件?", "损坏的Xap", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                               FileOperation.TryDeleteFile(info.FullName);
                        }
                        else
                        {
                            MessageBox.Show("文件读取错误\n" + info.Name +"\n" + ex.Message);
                        }
                    }
                }));
        }

        public static void RunSortAsync(List<string> filePathList)
        {
            // The list is shared across runs. DoWork handles its first path, and the completion
            // handler removes that entry and restarts the same worker until the list is empty.
            // Example: three paths give three runs in order.
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork +=
                (s, e) =>
                {
                    // A null list throws inside DoWork, which BackgroundWorker passes to
                    // RunWorkerCompleted. An empty list throws at the index access in the same
                    // way.
                    if (filePathList == null) throw new Exception("输入列表无效");
                    string path = filePathList[0];
                    XapOpearionHelper.SortFilePath(path);
                };
            bg.RunWorkerCompleted +=
                (s, e) =>
                {
                    BackgroundWorker bg1 = s as BackgroundWorker;
                    if (filePathList.Count == 0) return;
                    filePathList.RemoveAt(0);
                    if (filePathList.Count == 0) return;
                    // DoWork does not read this argument; it uses the captured list.
                    bg1.RunWorkerAsync(filePathList);
                };
            bg.RunWorkerAsync();
        }
    }
}
