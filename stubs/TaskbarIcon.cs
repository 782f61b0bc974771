/*
 * Stand-in for Hardcodet.NotifyIcon.Wpf's TaskbarIcon, which is not served here. It hands on to
 * H.NotifyIcon.Wpf's TaskbarIcon, which does the work (Icon, balloons, commands, Dispose).
 */
using System;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        // H.NotifyIcon creates the tray icon of a TaskbarIcon declared as a resource only on
        // ForceCreate, where Hardcodet's shows by itself; false leaves the process's priority as it is.
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ForceCreate(false);
        }
    }
}
