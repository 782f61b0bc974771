/*
 * Hosts the browser control with a context menu handler and two objects for the page's script, and
 * shows the updater's install and restart prompts and its download progress.
 */
using System.Windows;

namespace PRIDALIN.WD
{
    /// <summary>
    /// Interaction logic for BrowserWindow.xaml
    /// </summary>
    public partial class BrowserWindow : Window
    {
        public BrowserWindow()
        {
            InitializeComponent();
            // InitializeComponent creates browserControl, so these lines must come after it; the
            // page's script reaches the objects by these two names.
            browserControl.MenuHandler = new ContextMenuHandler();
            browserControl.RegisterJsObject("desktopFeatures", new DesktopFeatures());
            browserControl.RegisterJsObject("desktopActions", new DesktopActions());
        }

        public void ShowUpdatesReadyPrompt()
        {
            if (MessageBox.Show(this, "An update of VelraRen is ready. Install it now?", "VelraRen - Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                AutoUpdater.UpdateDelta();
            }
        }

        public void ShowRestartPrompt()
        {
            if (MessageBox.Show(this, "VelraRen must restart to finish the update. Restart now?", "VelraRen - Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                AutoUpdater.RelaunchApp();
            }
        }

        public void UpdateProgress(int file, int total, int percent)
        {
            // For file 2, total 5 and percent 40, the title reads "VelraRen - downloading update
            // file 2 of 5 (40%)".
            Title = string.Format("VelraRen - downloading update file {0} of {1} ({2}%)", file, total, percent);
        }
    }
}
