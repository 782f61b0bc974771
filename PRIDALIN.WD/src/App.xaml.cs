/*
 * Starts the application: it enforces one running copy per Windows session, relaunches when an
 * installed update is pending, configures and starts the browser engine, loads the tray icon and
 * opens the browser window, optionally pointed at a single sign-on URL. Order matters: the
 * single-instance and update checks end startup before the engine is initialized, and the engine
 * is initialized before the window that hosts it is created. OnExit disposes the shared tray icon.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using PRIDALIN.Wpf.Common;

namespace PRIDALIN.WD
{
    public partial class App : Application
    {
        public static Hardcodet.Wpf.TaskbarNotification.TaskbarIcon notifyIcon;

        [DllImport( "user32.dll" )]    //Get the  Dll 
        public static extern void SwitchToThisWindow ( IntPtr hWnd, bool fAltTab );   //DLL Method and params
        /// <summary>
        /// Shown when another copy is running but has no main window handle, which is the case when
        /// it is hidden to the tray.
        /// </summary>
        void ShowVelraRenInSystemTrayMsg ()
        {
            MessageBox.Show( "VelraRen is currently running. To open the application, please click on the VelraRen icon in your system tray.", "VelraRen", MessageBoxButton.OK, MessageBoxImage.Error );
        }

        protected override void OnStartup ( StartupEventArgs e )
        {
            Process current = Process.GetCurrentProcess();    //Get the current process
            // A first argument of "relaunch" skips the single-instance check, so that copy starts
            // even while another process of the same name is still running.
            if ( ( e.Args == null ) || ( e.Args.Length <= 0 ) || e.Args[ 0 ] != "relaunch" )
            {
                string procName = current.ProcessName;
                // With a debugger attached, the lookup uses "SolnoRen" instead of this process's
                // own name.
                if ( System.Diagnostics.Debugger.IsAttached ) procName = "SolnoRen";
                Process[] runningVelraRen = Process.GetProcessesByName( procName );
                // Only another process in the same Windows session counts, so copies run by other
                // users on the same machine do not block this one.
                Process velraRenProcess = runningVelraRen.Where( p => p.Id != current.Id && p.SessionId == current.SessionId ).FirstOrDefault();

                if ( velraRenProcess != null )
                {
                    try
                    {
                        // A zero handle means the other copy has no visible main window, so the
                        // user is pointed to the tray; otherwise that window is brought forward.
                        if ( velraRenProcess.MainWindowHandle.ToString() == "0" )
                        {
                            ShowVelraRenInSystemTrayMsg();
                        }
                        else
                        {
                            SwitchToThisWindow( velraRenProcess.MainWindowHandle, true );   //Set the window state
                        }
                    }
                    catch ( Exception )
                    {
                        ShowVelraRenInSystemTrayMsg();
                    }

                    // Shutdown does not stop this method from continuing, so the return is needed
                    // to keep the rest of startup from running.
                    Current.Shutdown();
                    return;
                }
            }

            base.OnStartup( e );
            if ( e.Args != null && e.Args.Contains( Global.SINGLE_PAGE_LOGIN ) ) Global.loginMode = Global.pageType.SINGLE_PAGE;

            // Check whether a new version of the app is already installed. In this case we re-launch the app to complete
            // the installation.
            if ( AutoUpdater.IsNewVersionAlreadyInstalled() )
            {
                AutoUpdater.RelaunchApp();
                Current.Shutdown();
                return;
            }

            CefSettings settings = new CefSettings();
            // The cache lives under the roaming AppData folder in a subfolder named after the
            // process, e.g. AppData\<ProcessName>\Cache\Browser\.
            settings.CachePath = string.Format( @"{0}\{1}\Cache\Browser\", Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), current.ProcessName );

            // Settings take effect only if set before Cef.Initialize; session cookies are kept on
            // disk, GPU use is off and media streams are enabled.
            settings.CefCommandLineArgs.Add( "persist_session_cookies", "1" );
            settings.CefCommandLineArgs.Add( "disable-gpu", "1" );
            settings.CefCommandLineArgs.Add( "enable-media-stream", "1" );

            settings.UserAgent = "Mozilla/4.0 (Windows NT 6.2; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2272.104 Safari/537.36";

            settings.LogSeverity = LogSeverity.Disable;
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            CefSharpSettings.WcfEnabled = false;
            Cef.Initialize( settings );

            // Allow the login page to query the API
            Cef.AddCrossOriginWhitelistEntry( "https://login.app.example",
                                              "https",
                                              "looker-api.app.example",
                                              allowTargetSubdomains: true );
            // For UAT
            Cef.AddCrossOriginWhitelistEntry( "https://login.app.example",
                                              "https",
                                              "uat-looker-api.app.example",
                                              allowTargetSubdomains: true );

            // The tray icon is declared as an application resource; only its image is set here,
            // from an embedded 16x16 icon.
            notifyIcon = ( Hardcodet.Wpf.TaskbarNotification.TaskbarIcon )FindResource( "NotifyIconLight" );
            notifyIcon.Icon = new System.Drawing.Icon( Common.GetImageStreamFromResource( "Icons/tt_offline.ico" ), new System.Drawing.Size( 16, 16 ) );

            BrowserWindow window = new BrowserWindow();

            // Load autologin URL if available
            string url_to_auth = SSO.GetUrlToAuthenticate();
            // If either lookup returns null or empty, the window keeps its default address.
            if ( !string.IsNullOrEmpty( url_to_auth ) )
            {
                string magic_url = SSO.GetMagicUrl( url_to_auth );
                if ( !string.IsNullOrEmpty( magic_url ) )
                    window.browserControl.Address = magic_url;
            }
            window.Show();
            AutoUpdater.isAutoUpdateOn = true;

            // Temp cleanup runs on a pool thread after the window is shown, so it does not delay
            // startup.
            ThreadPool.QueueUserWorkItem( AutoUpdater.CleanUpTemps );
        }

        protected override void OnExit ( ExitEventArgs e )
        {
            if ( notifyIcon != null ) notifyIcon.Dispose(); // Kill icon in task bar on shutdown.

            base.OnExit( e );
        }
    }
}
