/*
 * Backs a notification balloon: clicking its close image only closes the balloon, while clicking
 * the message also brings the main window forward and asks its embedded browser to open that
 * message.
 */
using CefSharp;
using NotificationHandler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIDALIN.WD
{
    /// <summary>
    /// Interaction logic for NotifyBalloon.xaml
    /// </summary>
    public partial class NotifyBalloon : UserControl
    {
        public NotifyBalloon()
        {
            InitializeComponent();
        }

        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            App.notifyIcon.CloseBalloon();
        }

        private void grdMessage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                App.notifyIcon.CloseBalloon();
                Wpf.Common.Common.BringFocusAndActivate(Application.Current.MainWindow);

                var b = Application.Current.MainWindow as BrowserWindow;
                // The token comes from the balloon's NotifyData DataContext; any other DataContext
                // throws here, and the empty catch then skips the script and the sound stop.
                var script = string.Format("goToNotifierMsg('{0}');", (DataContext as NotifyData).superToken);
                b.browserControl.WebBrowser.ExecuteScriptAsync(script);
                NotificationHandler.NotificationHandler.StopSoundIfAny();

            }
            catch { }
        }
    }
}
