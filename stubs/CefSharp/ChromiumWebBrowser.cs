// Plain stand-in for CefSharp.WinForms (the Chromium browser control): no page is rendered and no script runs;
// LoadUrl only records the address and raises AddressChanged.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CefSharp
{
    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptObjectRepository
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public event EventHandler ObjectBoundInJavascript;

        public void Register(string name, object objectToBind, BindingOptions options)
        {
            // A name registered twice replaces the earlier object here, while CefSharp throws
            // ArgumentException for a name already bound.
            objects[name] = objectToBind;
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public bool ActivateBrowserOnCreation { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public string Address { get; private set; }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;

        public void LoadUrl(string url)
        {
            Address = url;
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(url));
        }

        public void ExecuteScriptAsync(string methodName, params object[] args)
        {
        }
    }
}
