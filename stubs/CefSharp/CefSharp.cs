// Plain stand-in for CefSharp (the embedded Chromium browser): the settings, menu and download types the client names; no page is rendered.
using System.Collections.Generic;

namespace CefSharp
{
    public static class Cef
    {
        /// <summary>
        /// Always reports success without starting anything. In CefSharp this call starts Chromium
        /// and returns false when initialization fails.
        /// </summary>
        public static bool Initialize(CefSettings settings)
        {
            return true;
        }
    }

    public class CefSettings
    {
        public string CachePath { get; set; }
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
        public bool IgnoreCertificateErrors { get; set; }
        public LogSeverity LogSeverity { get; set; }
    }

    public enum LogSeverity
    {
        Default,
        Disable
    }

    public interface IWebBrowser { }

    public interface IBrowser
    {
        void ShowDevTools();
        void CloseDevTools();
    }

    public interface IFrame { }

    public interface IContextMenuParams { }

    public interface IRunContextMenuCallback { }

    public interface IMenuModel
    {
        void Clear();
        void AddItem(CefMenuCommand commandId, string label);
        void AddSeparator();
    }

    public enum CefMenuCommand
    {
        Copy,
        Paste,
        Cut
    }

    public enum CefEventFlags
    {
        None
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IDownloadHandler
    {
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
    }

    public interface IBeforeDownloadCallback
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback { }
}
