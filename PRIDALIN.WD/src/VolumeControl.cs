/*
 * Changes the system volume by sending WM_APPCOMMAND volume commands to the WPF main window's
 * handle. Each public method looks up the handle and sends one command, and SetVolumeToMax repeats
 * volume-up a configured number of times.
 */
using System;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PRIDALIN.WD
{
    public class VolumeControl
    {
        /// <summary>
        /// WM_APPCOMMAND carries the command in the high word of lParam, hence the 16-bit shift.
        /// </summary>
        private const int APPCOMMAND_VOLUME_MUTE = 0x80000;
        private const int APPCOMMAND_VOLUME_UP = 0xa0000;
        private const int APPCOMMAND_VOLUME_DOWN = 0x90000;
        private const int WM_APPCOMMAND = 0x319;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageW(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The handle is zero until the main window's native window exists.
        /// </summary>
        private static IntPtr GetMainWindowHandle()
        {
         
            // Obtain the handle of the WPF main window
            return new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
        }

        public static void IncreaseVolume()
        {
            var hWnd = GetMainWindowHandle();
            SendMessageW(hWnd, WM_APPCOMMAND, hWnd,
                        (IntPtr)APPCOMMAND_VOLUME_UP);
        }

        public static void DecreaseVolume()
        {
            var hWnd = GetMainWindowHandle();
            SendMessageW(hWnd, WM_APPCOMMAND, hWnd,
                        (IntPtr)VolumeControl.APPCOMMAND_VOLUME_DOWN);
        }

        public static void Mute()
        {
            var hWnd = GetMainWindowHandle();
            SendMessageW(hWnd, WM_APPCOMMAND, hWnd,
                        (IntPtr)VolumeControl.APPCOMMAND_VOLUME_MUTE);
        }

        public static void SetVolumeToMax()
        {
            // The press count is half the setting, with integer division, so "30" and "31" both
            // give 15. A missing or blank setting keeps 50, and non-numeric text makes
            // Convert.ToInt32 throw.
            string volumeLevelStr = ConfigurationManager.AppSettings["PrioritySoundIncreaseByLevel"];
            int step = 50;
            if (!string.IsNullOrWhiteSpace(volumeLevelStr))
            {
                step = Convert.ToInt32(volumeLevelStr) / 2;
            }
            var hWnd = GetMainWindowHandle();
            // A zero or negative count sends nothing.
            for (int i = 1; i <= step; i++)
            {
                SendMessageW(hWnd, WM_APPCOMMAND, hWnd,
                        (IntPtr)VolumeControl.APPCOMMAND_VOLUME_UP);
            }
        }
    }
}
