/*
 * A borderless, always-on-top WinForms form holding one Chromium control that shows the web app's
 * tree-tip page. The constructor registers the form and its browser with WindowManager and
 * BrowserManager. Load registers the proxies and loads the page. InvokeShow and InvokeHide run
 * their work on the form's thread through Invoke. Showing places the form next to the main window,
 * level with a point in the tree browser, and calls the page's showTreeTip with the content.
 */
using CefSharp.WinForms;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenleVia
{
    /// <summary>
    /// 树提示窗口：一直显示，透明度为 0 即为隐藏
    /// </summary>
    public class TreeTipWindow : BaseForm
    {
        private ChromiumWebBrowser browser;

        public TreeTipWindow()
        {
            browser = new ChromiumWebBrowser() { ActivateBrowserOnCreation = false, Dock = DockStyle.Fill };
            Controls.Add(browser);
            Padding = new Padding(2);
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            browser.MenuHandler = new MenuHandler(true);
            WindowManager.TreeTipWindow = this;
            BrowserManager.TreeTipBrowser = browser;
            Load += TreeTipWindow_Load;
        }

        private void TreeTipWindow_Load(object sender, EventArgs e)
        {
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("utilsProxy", ProxyManager.UtilsProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr + "#/treeTip");
        }

        public void InvokeShow(string content, int width, int height, int top, bool isFix, string treeType)
        {
            Invoke(new Action(() =>
            {
                // 显示在主窗口左侧，左侧放不下时显示在右侧；top 为树页面内的纵坐标
                var main = WindowManager.MainWindow;
                // Example: with main.Left at 100 and width 300, left is -200; if the work area
                // starts at 0, the tip starts at main.Right instead.
                var left = main.Left - width;
                if (left < Screen.FromControl(main).WorkingArea.Left)
                {
                    left = main.Right;
                }
                // PointToScreen turns the tree page's y into a screen y, so the tip's top edge
                // lines up with that row whatever the tree's scroll or window position.
                var pos = BrowserManager.TreeBrowser.PointToScreen(new Point(0, top));
                Bounds = new Rectangle(left, pos.Y, width, height);
                browser.ExecuteScriptAsync("showTreeTip", content, treeType, isFix);
                Opacity = 1;
            }));
        }

        public void InvokeHide(bool force)
        {
            Invoke(new Action(() =>
            {
                // 非强制隐藏不关闭已固定的提示
                if (!force && AppContext.IsFix)
                {
                    return;
                }
                Opacity = 0;
                // Moving the transparent form to -5000 puts it out of view. InvokeShow sets Bounds
                // again, so the next show puts it back in place.
                Left = -5000;
            }));
        }
    }
}
