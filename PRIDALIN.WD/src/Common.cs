using System;
using System.IO;
using System.Windows;

namespace PRIDALIN.Wpf.Common
{
    public static class Common
    {
        /// <summary>
        /// Returns the stream of a resource built into the app, e.g. "Icons/tt_offline.ico".
        /// </summary>
        public static Stream GetImageStreamFromResource(string path)
        {
            return Application.GetResourceStream(new Uri(path, UriKind.Relative)).Stream;
        }

        /// <summary>
        /// Shows the window if it is hidden, restores it if it is minimized, then activates and
        /// focuses it.
        /// </summary>
        public static void BringFocusAndActivate(this Window window)
        {
            if (!window.IsVisible)
            {
                window.Show();
            }
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
            window.Focus();
        }
    }
}
