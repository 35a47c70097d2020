/*
 * A static registry of embedded browsers. Each field stays null until a form assigns it, as
 * AgentWindow does for AgentBrowser.
 */
using CefSharp.WinForms;
 
namespace FenleVia
{
    public class BrowserManager
    {
        public static ChromiumWebBrowser TreeBrowser;
        public static ChromiumWebBrowser TreeTipBrowser;
        public static ChromiumWebBrowser ReportBrowser;
        public static ChromiumWebBrowser SettingBrowser;
        public static ChromiumWebBrowser AgentBrowser;
    }
}
