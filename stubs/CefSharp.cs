/*
 * Stand-in for CefSharp (the Chromium browser engine), which is not served here. The engine is not
 * rebuilt: this holds only the types and members that the app calls, so that its code builds and
 * runs without a browser. Settings are kept, nothing is rendered and no script runs.
 */
using System.Collections.Generic;

namespace CefSharp
{
    public enum LogSeverity { Disable }

    public enum CefEventFlags { None }

    public enum CefMenuCommand
    {
        NotFound = -1,
        /// <summary>
        /// CefSharp numbers Back as 100 and places the later commands in numbered groups after it;
        /// here the values run on from 1, so only the names match the library's.
        /// </summary>
        Back = 1, Forward, Reload, ReloadNoCache, Stop,
        Undo, Redo, Cut, Copy, Paste, SelectAll,
        Find, Print, ViewSource,
        SpellCheckSuggestion0, SpellCheckSuggestion1, SpellCheckSuggestion2, SpellCheckSuggestion3, SpellCheckSuggestion4,
        SpellCheckAddToDictionary
    }

    public class CefSettings
    {
        public CefSettings()
        {
            CefCommandLineArgs = new Dictionary<string, string>();
        }

        public string CachePath { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; private set; }
        public string UserAgent { get; set; }
        public LogSeverity LogSeverity { get; set; }
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
        public static bool WcfEnabled { get; set; }
    }

    public static class Cef
    {
        public static bool Initialize(CefSettings settings)
        {
            // Starts nothing and always returns true, where CefSharp's Initialize starts the
            // browser process and returns false if that fails.
            return true;
        }

        public static bool AddCrossOriginWhitelistEntry(string sourceOrigin, string targetProtocol, string targetDomain, bool allowTargetSubdomains)
        {
            // Registers no entry and always reports success, unlike CefSharp, which adds the
            // origin to the engine's whitelist.
            return true;
        }
    }

    public interface IWebBrowser
    {
        void ExecuteScriptAsync(string script);
    }

    public interface IFrame
    {
        void Undo();
        void Redo();
        void Cut();
        void Copy();
        void Paste();
        void SelectAll();
        void ViewSource();
    }

    public interface IBrowserHost
    {
        void Print();
        void Find(int identifier, string searchText, bool forward, bool matchCase, bool findNext);
        void AddWordToDictionary(string word);
        void ShowDevTools();
        void CloseDevTools();
    }

    public interface IBrowser
    {
        IFrame FocusedFrame { get; }
        IBrowserHost GetHost();
        void GoBack();
        void GoForward();
        void StopLoad();
        void Reload(bool ignoreCache);
        void ReplaceMisspelling(string word);
    }

    public interface IContextMenuParams
    {
        string SelectionText { get; }
        string MisspelledWord { get; }
    }

    public interface IMenuModel
    {
        int Count { get; }
        string GetLabelAt(int index);
        CefMenuCommand GetCommandIdAt(int index);
        bool IsEnabledAt(int index);
    }

    public interface IRunContextMenuCallback
    {
        bool IsDisposed { get; }
        void Cancel();
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }
}
