/*
 * Updates an installed version folder and restarts the app from it. After a pause, it replaces a
 * folder under the base directory with its "_New" sibling when one exists, then starts the
 * executable inside with a "relaunch" argument. Main must set baseFolderPath before the helpers
 * run, and the relaunch happens only after a successful swap.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Diagnostics;

namespace PelviTo
{
    class Program
    {
        static string baseFolderPath;
        static void Main(string[] args)
        {
            baseFolderPath = AppDomain.CurrentDomain.BaseDirectory;
            // A "relaunch" call must also pass the folder name as a second argument; otherwise the
            // default "Program" folder is used.
            if(args != null && args.Length >= 2 && args[0] == "relaunch")
            {
                InstallApp(args[1]);
                return;
            }
            InstallApp("Program");
        }

        static void InstallApp(string originalFolder)
        {
            Console.WriteLine("Installing the application ...");
            if (SwapFolderWithNewVersion(originalFolder))
            {
                RelaunchAppFromInter(originalFolder);
            }
        }

        public static bool SwapFolderWithNewVersion(string originalFolder)
        {
            string currentVersionPath = Path.Combine(baseFolderPath, originalFolder);
            string newVersionPath = Path.Combine(baseFolderPath, originalFolder + "_New");

            // There are up to ten attempts, each after a 3-second pause, so it can wait about 30
            // seconds. Any exception simply moves on to the next attempt.
            for (int i = 1; i <= 10; i++)
            {
                try
                {
                    Thread.Sleep(3000);
                    if (Directory.Exists(currentVersionPath) && Directory.Exists(newVersionPath))
                    {
                        Directory.Delete(currentVersionPath, true);
                    }
                    if(Directory.Exists(newVersionPath))
                        Directory.Move(newVersionPath, currentVersionPath);

                    // This also returns true when no "_New" folder exists, so the current version
                    // is still relaunched.
                    return true;
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return false;
        }

        static string getPageType()
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i=0;i<args.Length; i++)
            {
                if (args[i] == "single-login-page")
                {
                    // The leading space lets the result follow "relaunch" directly, giving
                    // "relaunch single-login-page".
                    return " " + args[i];
                }
            }
            return "";
        }

        static void RelaunchAppFromInter(string originalFolder) {
            string currentVersionPath = Path.Combine(baseFolderPath, originalFolder);

            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // An entry assembly named "App_Launcher" yields "App.exe" inside the version folder.
            string exeFileName = entryAssembly.GetName().Name.Replace("_Launcher", "") + ".exe";
            string exeFilePath = Path.Combine(currentVersionPath, exeFileName);

            string commandLineArgs = "relaunch";
            commandLineArgs += getPageType();

            ProcessStartInfo psi = new ProcessStartInfo(exeFilePath, commandLineArgs);
            // The working directory is the version folder's parent, the base directory.
            psi.WorkingDirectory = Path.GetDirectoryName(currentVersionPath);
            Process.Start(psi);
        }
    }
}
