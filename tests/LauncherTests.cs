/*
 * Tests the launcher as a separate process. Each run builds a throwaway install folder under the
 * temp path with an App folder, and optionally an App_New folder. It compiles a tiny executable
 * into the folder the app should start from, copies the launcher beside them and runs it with
 * relaunch arguments. The tests then check which folder remains and what the started app recorded.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace Tests
{
    public class LauncherTests
    {
        // A stand-in SolnoRen.exe that writes its working folder and arguments to started.txt.
        static void WriteFakeApp(string folder)
        {
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(folder, "SolnoRen.exe") };
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "class P { static void Main(string[] a) { System.IO.File.WriteAllText(\"started.txt\", System.Environment.CurrentDirectory + \"|\" + string.Join(\" \", a)); } }");
            Assert.Empty(results.Errors);
        }

        // Runs the launcher from a new install folder and returns that folder once the app has started.
        static string RunLauncher(bool withNewVersion)
        {
            string install = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string appFolder = Path.Combine(install, "App");
            Directory.CreateDirectory(appFolder);
            File.WriteAllText(Path.Combine(appFolder, "old.txt"), "old");
            if (withNewVersion)
            {
                // The fake app goes only into App_New, so in this case App holds no executable
                // until the new folder takes its place.
                appFolder = Path.Combine(install, "App_New");
                Directory.CreateDirectory(appFolder);
                File.WriteAllText(Path.Combine(appFolder, "new.txt"), "new");
            }
            WriteFakeApp(appFolder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolnoRen_Launcher.exe"), Path.Combine(install, "SolnoRen_Launcher.exe"));

            var launcher = Process.Start(new ProcessStartInfo(Path.Combine(install, "SolnoRen_Launcher.exe"), "relaunch App single-login-page") { UseShellExecute = false });
            Assert.True(launcher.WaitForExit(60000));
            // Polls up to 300 times at 100 ms, about 30 s, because the app runs as its own process
            // and may still be starting after the launcher exits; the extra 200 ms lets its write
            // finish.
            for (int i = 0; i < 300 && !File.Exists(Path.Combine(install, "started.txt")); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            return install;
        }

        [Fact]
        public void RelaunchSwapsInTheNewFolderAndStartsTheApp()
        {
            string install = RunLauncher(true);

            Assert.True(File.Exists(Path.Combine(install, "App", "new.txt")));
            Assert.False(File.Exists(Path.Combine(install, "App", "old.txt")));
            Assert.False(Directory.Exists(Path.Combine(install, "App_New")));
            // started.txt lands in the install folder, so the app ran with that folder as working
            // directory, and the folder name App was not passed on to it.
            Assert.Equal(install + "|relaunch single-login-page", File.ReadAllText(Path.Combine(install, "started.txt")));
        }

        [Fact]
        public void RelaunchWithoutNewFolderKeepsTheOldOneAndStartsTheApp()
        {
            string install = RunLauncher(false);

            Assert.True(File.Exists(Path.Combine(install, "App", "old.txt")));
            Assert.Equal(install + "|relaunch single-login-page", File.ReadAllText(Path.Combine(install, "started.txt")));
        }
    }
}
