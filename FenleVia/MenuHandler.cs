/*
 * Builds the browser's right-click menu. Unless the empty flag is set it offers copy, paste and
 * cut, and it adds a DevTools entry only while rdebug.txt sits beside the executable. The command
 * callback opens DevTools for that custom ID and leaves the standard commands to CEF.
 */
using System.IO;
using CefSharp;

namespace FenleVia
{
    public class MenuHandler : IContextMenuHandler
    {
        private bool _empty;
        private const int ShowDevTools = 26501;
        private const int CloseDevTools = 26502;

        public MenuHandler(bool empty=false)
        {
            _empty = empty;
        }

        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Clearing first drops CEF's default entries, so the menu holds only the items added
            // here; with empty true and no rdebug.txt it ends up with no items.
            model.Clear();
            if (!_empty)
            {
                model.AddItem(CefMenuCommand.Copy, "复制");
                model.AddSeparator();
                model.AddItem(CefMenuCommand.Paste, "粘贴");
                model.AddSeparator();
                model.AddItem(CefMenuCommand.Cut, "剪切");
            }
            // The file is checked on every right-click, so adding or deleting rdebug.txt takes
            // effect without a restart.
            if (File.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "rdebug.txt")))
            {
                model.AddSeparator();
                model.AddItem((CefMenuCommand)ShowDevTools, "Show DevTools");
            }
        }

        public bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            if ((int)commandId == ShowDevTools)
            {
                browser.ShowDevTools();
            }
            if ((int)commandId == CloseDevTools)
            {
                browser.CloseDevTools();
            }
            // Returning false leaves copy, paste and cut to CEF's default handling.
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {

        }



        public bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }
    }
}
