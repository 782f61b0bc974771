/*
 * Stand-in for CefSharp.Wpf's ChromiumWebBrowser, which is not served here: a plain WPF control
 * that keeps its address, its context menu handler and the objects registered for the page's
 * script. It renders nothing and runs no script.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        private readonly Dictionary<string, object> boundObjects = new Dictionary<string, object>();

        public string Address { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public IWebBrowser WebBrowser
        {
            get { return this; }
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            boundObjects[name] = objectToBind;
        }

        public void ExecuteScriptAsync(string script)
        {
        }
    }
}
