/*
 * Supplies the tray icon's commands, each built as a new DelegateCommand on every property read,
 * with actions that work on Application.Current.MainWindow. Show creates a BrowserWindow if there
 * is none or brings the existing one forward, and Hide hides it. Exit asks for confirmation before
 * shutdown, and Login and Logout create or close the main window. DelegateCommand ties
 * CanExecuteChanged to CommandManager.RequerySuggested, so WPF re-evaluates enabled states
 * whenever it requeries commands.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PRIDALIN.Wpf.Common;

namespace PRIDALIN.WD.ViewModel
{
    public class NotifyIconViewModel
    {
        public ICommand ShowWindowCommand
        {
            get
            {
                // Show is enabled unless the window is visible, active and not minimized; a
                // visible, active window in normal state disables it.
                return new DelegateCommand
                {
                    CanExecuteFunc = () => Application.Current.MainWindow == null ||
                                           !Application.Current.MainWindow.IsVisible ||
                                           !Application.Current.MainWindow.IsActive ||
                                           Application.Current.MainWindow.WindowState == WindowState.Minimized,
                    CommandAction = () =>
                    {
                        // The "as" cast also yields null when MainWindow is some other window
                        // type, and a new BrowserWindow is created in that case too.
                        BrowserWindow window = Application.Current.MainWindow as BrowserWindow;
                        if ( window == null )
                        {
                            window = new BrowserWindow();
                            window.Show();
                        }
                        else
                        {
#pragma warning disable CS0618 // Type or member is obsolete
                            window.BringFocusAndActivate();
#pragma warning restore CS0618 // Type or member is obsolete
                        }
                    }
                };
            }
        }
        public ICommand HideWindowCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => Application.Current.MainWindow.Hide(),
                    CanExecuteFunc = () => Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible
                };
            }
        }
        public ICommand ExitApplicationCommand
        {
            get
            {
                return new DelegateCommand { CommandAction = () =>
                {
                    // BeginInvoke queues the question on the dispatcher, so the command returns
                    // first; the box is owned by the main window, and only a Yes answer shuts
                    // down.
                    Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        if (MessageBox.Show(Application.Current.MainWindow, "Sure you want to quit VelraRen Messenger ?", "Quit VelraRen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            Application.Current.Shutdown();
                    }));
                }  };
            }
        }
        public ICommand LoginApplicationCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        // Only assigns a new BrowserWindow as MainWindow when there is none; it
                        // does not show it.
                        if ( Application.Current.MainWindow == null ) Application.Current.MainWindow = new BrowserWindow();
                    }
                };
            }
        }
        public ICommand LogoutApplicationCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => Application.Current.MainWindow.Close()
                };
            }
        }
    }
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute ( object parameter )
        {
            CommandAction();
        }

        public bool CanExecute ( object parameter )
        {
            // A command without CanExecuteFunc, such as Exit, Login or Logout, is always enabled.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }

}
