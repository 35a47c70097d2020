using System;
using System.Diagnostics;
using System.IO;
using CefSharp;

namespace FenleVia
{
    public class DownloadHandler : IDownloadHandler
    {
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // 保存到用户的下载文件夹，使用建议的文件名
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            // false: no Save As dialog appears. The file goes straight to the Downloads folder
            // under the suggested name.
            callback.Continue(Path.Combine(folder, downloadItem.SuggestedFileName), false);
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            // This event fires repeatedly while the download progresses. Only a completed update
            // opens Explorer.
            if (downloadItem.IsComplete)
            {
                // 下载完成后打开所在文件夹并选中文件
                Process.Start("explorer.exe", "/select,\"" + downloadItem.FullPath + "\"");
            }
        }
    }
}
