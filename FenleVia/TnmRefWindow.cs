/*
 * A WPF help window that hosts a WinForms Chromium control through WindowsFormsHost and shows the
 * web app's tnmRef page. The constructor sets up the control and shares the tree-tip proxy with
 * page script. ShowRef then sets the title, height and position, loads the page for the given id
 * and shows the window.
 */
using CefSharp.WinForms;
using System.Windows;
using System.Windows.Forms.Integration;

namespace FenleVia
{
    /// <summary>
    /// TNM帮助窗口（WPF 窗口，网页放在 WindowsFormsHost 中），坐标和尺寸为设备无关单位
    /// </summary>
    public class TnmRefWindow : Window
    {
        private ChromiumWebBrowser browser = new ChromiumWebBrowser();

        public TnmRefWindow()
        {
            browser.MenuHandler = new MenuHandler(false);
            browser.DownloadHandler = new DownloadHandler();
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, CefSharp.BindingOptions.DefaultBinder);
            Content = new WindowsFormsHost() { Child = browser };
            Width = 480;
            ShowInTaskbar = false;
            // Topmost is read once here, so a later change to the profile does not reach a window
            // that already exists.
            Topmost = AppContext.Profile.IsTopMost;
        }

        public void ShowRef(string tnmId, string title, double height, double x, double y)
        {
            Title = title;
            Height = height;
            Left = x;
            Top = y;
            // The t value from AppContext.RndStr comes before the hash, so it changes the URL
            // requested from the server; the route and id follow the hash.
            browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr + "#/tnmRef?id=" + tnmId);
            Show();
        }
    }
}
