/*
 * Lets the page in the browser act on the desktop: report the login state, show a notification
 * balloon with an optional sound, and change the system volume. Registered for the page's script
 * as "desktopActions"; the engine calls it off the WPF thread.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using NotificationHandler;

namespace PRIDALIN.WD
{
    class DesktopActions
    {
        public void setLoggedIn(bool loggedIn)
        {
            Global.isLoggedIn = loggedIn;
        }

        public void notify(string superToken, string message, string sound, bool priority)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (priority)
                {
                    VolumeControl.SetVolumeToMax();
                }
                NotifyBalloon balloon = new NotifyBalloon { DataContext = new NotifyData { superToken = superToken, message = message } };
                App.notifyIcon.ShowCustomBalloon(balloon, PopupAnimation.Slide, null);
                if (!string.IsNullOrEmpty(sound))
                {
                    NotificationHandler.NotificationHandler.PlaySound(sound);
                }
            }));
        }

        public void increaseVolume()
        {
            VolumeControl.IncreaseVolume();
        }

        public void decreaseVolume()
        {
            VolumeControl.DecreaseVolume();
        }

        public void mute()
        {
            VolumeControl.Mute();
        }
    }
}
