/*
 * Keeps the application folder in step with a manifest published at a configured URL. Changed
 * files are downloaded into a copy of the folder, and that copy is swapped in as a sibling "_New"
 * folder that a launcher exe starts. Turning isAutoUpdateOn on picks a platform URL, starts a
 * periodic timer and compares the downloaded AppManifest.xml with the local one as text; a
 * difference stops the timer and asks the BrowserWindow to prompt. UpdateDelta works out the
 * changed entries, renames files marked Delete, copies the folder to a GUID "_TempFolder" and
 * downloads Add entries one after another into it. When the queue empties, MarkDownloadCompletion
 * moves the copy to "_New" and installs the manifest and launcher, and RelaunchApp hands over to
 * the launcher; all state lives in static fields shared by these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Xml.Linq;
using System.Diagnostics;

namespace PRIDALIN.WD
{
    /// <summary>
    /// All members are static: the fields below carry one update's state from the manifest check
    /// through download, folder move and relaunch.
    /// </summary>
    public class AutoUpdater
    {
        /// <summary>
        /// Manifest name both on the server, where it is appended to baseUpdateAppUrl, and in the
        /// running folder, where the last installed copy is kept for comparison.
        /// </summary>
        private const string MANIFEST_FILENAME = "AppManifest.xml";
        // The folder for which we want to get updates for
        private static List<ManifestFile> assembliesToBeUpdated = null;
        /// <summary>
        /// Expected to end with a directory separator. StartUpdates strips the last character, and
        /// the folder helpers take Directory.GetParent(...).Parent, relying on that: "C:\App\v1\"
        /// gives the parent "C:\App".
        /// </summary>
        private static string baseFolderPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Path of the most recently downloaded server manifest. It gets a GUID name ending in
        /// .OldFile, so a later DelOldFiles pass removes it, and each check or update replaces it.
        /// </summary>
        private static string tempManifestFileName;
        /// <summary>
        /// Working copy of the application folder that receives the downloads; after a successful
        /// move it names the "_New" folder instead.
        /// </summary>
        private static string tempBaseFolderPath;

        /// <summary>
        /// Config URL plus the platform subfolder chosen by SetPlatformSpecificUrl. Manifest and
        /// file URLs are built by appending to it, so the config value must end with "/".
        /// </summary>
        private static string baseUpdateAppUrl;
        private static bool _isAutoUpdateOn = false;
        /// <summary>
        /// Queue size when the queue was built, kept so progress can show the current file number
        /// while assembliesToBeUpdated shrinks.
        /// </summary>
        private static int totFilesTobeDownloaded = 0;
        /// <summary>
        /// Created on first enabling and reused afterwards; stopped while the user is prompted and
        /// restarted when an update attempt ends with auto-update on.
        /// </summary>
        private static System.Timers.Timer tmrAutoUpdater;

        private static void SetPlatformSpecificUrl()
        {
            // Reassigned from config on every call, so enabling auto-update again does not stack a
            // second platform suffix onto the URL.
            baseUpdateAppUrl = ConfigurationManager.AppSettings["appUpdateUrl"];

            // System.Environment.OSVersion.Version.Major is not very accurate.  Windows XP is reporting 
            // Version.Major > 4.
            // check for XP, DLL hell if not.

            // https://msdn.microsoft.com/en-us/library/system.environment.version(v=vs.110).aspx

            if (Environment.OSVersion.Version.Major == 5)
            {
                // Major version 5 covers Windows 2000, XP and Server 2003. It is tested first, so
                // those systems get this folder whatever runtime is installed.
                baseUpdateAppUrl += "XP/";
                return;
            }

            // check for .net 4.5.2 or higher.  DLL Hell if not.
            // https://msdn.microsoft.com/en-us/library/system.environment.version(v=vs.110).aspx

            if (Environment.Version.Major > 4
                || Environment.Version.Minor > 0
                || Environment.Version.Build > 30319
                || (Environment.Version.Build == 30319 && Environment.Version.Revision > 34000))
            {
                // A runtime of 4.0.30319.42000 passes the last test (same build, revision above
                // 34000) and gets this folder; 4.0.30319.17929 fails every test and falls through
                // to "x86/".
                baseUpdateAppUrl += "4.5.2/";
                return;
            }

            // default case.

            baseUpdateAppUrl += "x86/";
        }

        /// <summary>
        /// Setting the property starts or stops periodic checking; the getter only reports the
        /// flag.
        /// </summary>
        public static bool isAutoUpdateOn
        {
            get
            { return _isAutoUpdateOn; }
            set
            {
                // Only a real change acts, so assigning the current value neither restarts the
                // timer nor triggers another check.
                if (value != _isAutoUpdateOn)
                {
                    _isAutoUpdateOn = value;
                    // A process running from a "_New" folder is already the updated copy, so it
                    // does not check; in that case, and when turning off, the timer is only
                    // stopped if it exists.
                    if (_isAutoUpdateOn && !IsAppRunningUnderNewVersion())
                    {
                        SetPlatformSpecificUrl();
                        if (tmrAutoUpdater == null)
                        {
                            // The setting is in minutes: a value of 30 gives an interval of 60000
                            // * 30 = 1,800,000 ms.
                            int intFrequency = Convert.ToInt32(ConfigurationManager.AppSettings["autoUpdateCheckFrequency"]);
                            tmrAutoUpdater = new System.Timers.Timer(60000 * intFrequency);
                            // Hook up the Elapsed event for the timer.
                            tmrAutoUpdater.Enabled = true;
                            // The handler is attached only inside this null check, so it is added
                            // once however often the property is toggled.
                            tmrAutoUpdater.Elapsed += tmrAutoUpdater_Elapsed;
                        }

                        // Start runs on every enabling, including when the timer already exists
                        // from an earlier toggle.
                        tmrAutoUpdater.Start();
                        // Checks once right away instead of waiting for the first interval.
                        CheckIfAnyUpdates();
                    }
                    else
                    {
                        if (tmrAutoUpdater != null)
                        {
                            tmrAutoUpdater.Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Timers.Timer raises Elapsed on a thread-pool thread. The check is queued to the WPF
        /// dispatcher because its completion works with the main window.
        /// </summary>
        private static void tmrAutoUpdater_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Because it is being triggered from timer thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CheckIfAnyUpdates();
            }));
        }

        /// <summary>
        /// Starts an asynchronous manifest download, and manifestDownloader_DownloadFileCompleted
        /// decides whether to prompt. Each check uses a new WebClient and a new temp file name.
        /// </summary>
        private static void CheckIfAnyUpdates()
        {
            // Removes temp manifests and renamed files left in the base folder by earlier checks
            // or updates before writing another.
            DelOldFiles(baseFolderPath);

            WebClient manifestDownloader = new WebClient();

            tempManifestFileName = Path.Combine(baseFolderPath, GetTempFileName());

            // The handler is attached before the download starts, so its completion is always
            // seen.
            manifestDownloader.DownloadFileCompleted += manifestDownloader_DownloadFileCompleted;
            // Fetches baseUpdateAppUrl + "AppManifest.xml", for example
            // ".../4.5.2/AppManifest.xml".
            manifestDownloader.DownloadFileAsync(new Uri(baseUpdateAppUrl + MANIFEST_FILENAME), tempManifestFileName);
        }

        private static void manifestDownloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // We are using changed delegate to not to have cross-thread exceptions.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // If the manifest was downloaded and the app has not already been updated.
                if (e.Error == null && !IsAppUpdated())
                {
                    // Stopping the timer keeps later checks from prompting again while the user
                    // decides; a failed download or an identical manifest leaves the timer
                    // running.
                    tmrAutoUpdater.Stop();
                    (Application.Current.MainWindow as BrowserWindow).ShowUpdatesReadyPrompt();
                }
            }));
        }

        /// <summary>
        /// Returns true only when a local manifest exists and its full text equals the downloaded
        /// one. A missing local manifest counts as not updated, so an update is offered.
        /// </summary>
        private static bool IsAppUpdated()
        {
            string strLocalManifest = string.Empty;
            if (File.Exists(Path.Combine(baseFolderPath, MANIFEST_FILENAME)))
            {
                using (StreamReader streamReader = File.OpenText(Path.Combine(baseFolderPath, MANIFEST_FILENAME)))
                {
                    strLocalManifest = streamReader.ReadToEnd();
                }

                string strWebManifest = string.Empty;
                using (StreamReader streamReader = File.OpenText(tempManifestFileName))
                {
                    strWebManifest = streamReader.ReadToEnd();
                }

                // Ordinal text comparison, so any difference at all, including whitespace, counts
                // as a new version.
                return strLocalManifest.Equals(strWebManifest); 
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a full update. It clears leftovers, fetches the manifest synchronously, works out
        /// the changed entries and renames the files to delete; StartUpdates then copies the folder
        /// and begins the download chain.
        /// </summary>
        public static void UpdateDelta()
        {
            string strNewBaseFolderPath;

            try
            {
                // A "_New" folder left by an earlier update is removed so the later Directory.Move
                // into that name can succeed.
                strNewBaseFolderPath = GetNewBaseFolderPath();
                if (Directory.Exists(strNewBaseFolderPath))
                {
                    Directory.Delete(strNewBaseFolderPath, true);
                }
                // Runs with exceptions not ignored and no initial sleep, so a locked temp folder
                // or launcher throws here and lands in the catch below.
                CleanUpTemps(null, false, false);
            }
            catch (Exception)
            {
                // Restarts the asynchronous check before the dialog, so the updates-ready prompt
                // returns once the manifests are compared again.
                CheckIfAnyUpdates();
                showFailureDialog("VelraRen - Update Failed", "Unable to complete update because required files were in use by another application.\n\nPlease close other applications and try again.");
                return;
            }

            WebClient manifestDownloader = new WebClient();
            // Fresh GUID .OldFile name for this update's manifest, replacing the one from the last
            // check.
            tempManifestFileName = Path.Combine(baseFolderPath, GetTempFileName());

            try
            {
                // Synchronous download of manifest file.
                manifestDownloader.DownloadFile(new Uri(baseUpdateAppUrl + MANIFEST_FILENAME), tempManifestFileName);
            }
            catch (WebException)
            {
                // ShowDownloadFailure restarts the timer when auto-update is on, then tells the
                // user.
                ShowDownloadFailure();
                return;
            }

            // File.OpenRead throws if the local manifest is missing; the web manifest is read from
            // the file just downloaded.
            using (FileStream currentFiles = File.OpenRead(Path.Combine(baseFolderPath, MANIFEST_FILENAME)))
            {
                var localManifest = XDocument.Load(currentFiles);
                using (FileStream latestFiles = File.OpenRead(tempManifestFileName))
                {
                    // Left join of server entries to local ones by FilePath: an entry is kept when
                    // it is absent locally or its Version or Action differs. For example, server
                    // "Core.dll" version 2 against local version 1 is kept and an unchanged
                    // "Ui.dll" is dropped; entries found only locally are never selected.
                    var webManifest = XDocument.Load(latestFiles);

                    // Update files differences.

                    var filesChanged =
                        from files in webManifest.Descendants("File")
                        join oldFiles in localManifest.Descendants("File")
                        on files.Element("FilePath").Value equals oldFiles.Element("FilePath").Value
                            into g
                        from oldFiles in g.DefaultIfEmpty()
                        where oldFiles == null
                           || files.Element("Version").Value != oldFiles.Element("Version").Value
                           || files.Element("Action").Value != oldFiles.Element("Action").Value
                        select new ManifestFile
                        {
                            // Each File element needs FilePath, Version, Category, Action and
                            // FileType children. Any Action other than "Add" becomes Delete, and
                            // any FileType other than "Binary" becomes Xml.
                            FilePath = files.Element("FilePath").Value,
                            Version = files.Element("Version").Value,
                            Category = files.Element("Category").Value,
                            Action = files.Element("Action").Value == "Add" ? FileAction.Add : FileAction.Delete,
                            Type = files.Element("FileType").Value == "Binary" ? FileType.Binary : FileType.Xml
                        };

                    // filesChanged is a deferred query, evaluated once here and again for the Add
                    // list. Delete entries are renamed to a GUID .OldFile name in the running
                    // folder rather than removed, which also keeps DirectoryCopy from carrying
                    // them into the working copy.
                    foreach (var fileToDelete in filesChanged.Where(p => p.Action == FileAction.Delete))
                    {
                        // Delete files scenario.
                        GetActualFilePath(baseFolderPath, fileToDelete.FilePath, true);
                    }

                    // Add entries become the download queue; DownloadUpdatedFiles always takes
                    // item 0 and removes it only after that file downloads successfully.
                    assembliesToBeUpdated = filesChanged.Where(p => p.Action == FileAction.Add).ToList();
                }
            }

            if (assembliesToBeUpdated != null)
            {
                // The total is fixed here; with 3 files, progress reads 1 of 3, 2 of 3, then 3 of
                // 3 as the queue shrinks.
                totFilesTobeDownloaded = assembliesToBeUpdated.Count;
            }
            else
            {
                totFilesTobeDownloaded = 0;
            }

            StartUpdates();
        }

        private static void StartUpdates()
        {
            // Drops the trailing separator and appends a GUID name, so "C:\App\v1\" becomes
            // "C:\App\v1<guid>_TempFolder", a sibling of the running folder.
            tempBaseFolderPath = baseFolderPath.Substring(0, baseFolderPath.Length - 1) + GetTempFolderName();
            // The copy must follow the building of assembliesToBeUpdated, because DirectoryCopy
            // skips files that are queued for download.
            DirectoryCopy(baseFolderPath, tempBaseFolderPath, true);
            DownloadUpdatedFiles();
        }

        /// <summary>
        /// Recursive tree copy that leaves out .OldFile files, files queued for download and any
        /// subfolder whose name ends in "_TempFolder".
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                // Renamed leftovers are not copied, and queued files are left for the download to
                // write; WillFileGetDownloaded receives a full path built from the file name.
                if ((!file.Name.EndsWith(".OldFile")) && (!WillFileGetDownloaded(Path.GetFullPath(file.Name))))
                {
                    string temppath = Path.Combine(destDirName, file.Name);
                    // No overwrite: the copy throws if the destination already has the file, so
                    // the destination is expected to be the fresh GUID folder.
                    file.CopyTo(temppath, false);
                }
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    // Skips working copies so an existing temp folder inside the tree is not
                    // copied into the new one.
                    if (!subdir.Name.EndsWith("_TempFolder"))
                    {
                        string temppath = Path.Combine(destDirName, subdir.Name);
                        DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive match of a full path against the queued manifest paths after removing
        /// the base folder text. For example, "C:\App\v1\Core.dll" becomes "core.dll" and matches
        /// an entry "Core.dll", so manifest paths must be relative with no leading separator.
        /// </summary>
        private static bool WillFileGetDownloaded(string fullSourceFileName)
        {
            bool ret = false;
            foreach (var fileToBeDownloaded in assembliesToBeUpdated)
            {
                if (
                    fullSourceFileName.Replace(baseFolderPath,string.Empty).ToLower() == fileToBeDownloaded.FilePath.ToLower())
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        private static void DownloadUpdatedFiles()
        {
            // An empty queue means every download finished, or nothing needed downloading, so the
            // working copy is finalized.
            if ((assembliesToBeUpdated == null) || (assembliesToBeUpdated.Count == 0))
            {
                // Success offers a restart into the new folder. On failure a dialog has already
                // been shown and a check restarted, and the updates-ready prompt is shown again so
                // the user can retry.
                if (MarkDownloadCompletion())
                {
                    (Application.Current.MainWindow as BrowserWindow).ShowRestartPrompt();
                }
                else
                {
                    (Application.Current.MainWindow as BrowserWindow).ShowUpdatesReadyPrompt();
                }
                // Checks resume only with auto-update on; the timer was stopped when the updates
                // prompt appeared.
                if (_isAutoUpdateOn)
                {
                    tmrAutoUpdater.Start();
                }
            }
            else
            {
                (Application.Current.MainWindow as BrowserWindow).UpdateProgress((totFilesTobeDownloaded - assembliesToBeUpdated.Count) + 1, totFilesTobeDownloaded, 0);

                // Start by updating assemblies (update in place with the downloaded temp file created and renamed in the current folder itself).
                // After updating assemblies, swap temp folder with base folder for deeper folders.
                // Finally when all files are update, swap temp base folder with base folder.

                var filePathToDownload = GetActualFilePath(tempBaseFolderPath, assembliesToBeUpdated[0].FilePath, false);
                // The progress call above shows the file number as total minus remaining plus one:
                // 4 queued with 4 left gives file 1 of 4 at 0%. Each file gets its own WebClient
                // and handlers.
                WebClient clientAssemblyDownloader = new WebClient();
                clientAssemblyDownloader.DownloadProgressChanged += clientAssemblyDownloader_DownloadProgressChanged;
                clientAssemblyDownloader.DownloadFileCompleted += clientAssemblyDownloader_DownloadFileCompleted;
                // Manifest paths use backslashes and become URL segments, so "plugins\x.dll" is
                // fetched from baseUpdateAppUrl + "plugins/x.dll" and saved at the same relative
                // path in the working copy.
                clientAssemblyDownloader.DownloadFileAsync(new Uri(baseUpdateAppUrl + assembliesToBeUpdated[0].FilePath.Replace("\\", "/")), filePathToDownload);
            }
        }

        /// <summary>
        /// Resolves a manifest-relative path under folderPath and creates its directory. With
        /// markFileForDeletion it also renames an existing file there to a GUID .OldFile name, and
        /// it returns the resolved path either way.
        /// </summary>
        private static string GetActualFilePath(string folderPath, string relativeFilePath, bool markFileForDeletion)
        {
            string strFileName = Path.GetFileName(relativeFilePath);
            // Normalized folder with exactly one trailing separator, so "C:\App\v1" does not
            // accept a sibling such as "C:\App\v10\x.dll" through a plain prefix match.
            string strFullFolder = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string strFullPath = Path.GetFullPath(Path.Combine(folderPath, relativeFilePath));
            if (!strFullPath.StartsWith(strFullFolder, StringComparison.OrdinalIgnoreCase))
            {
                // Paths such as "..\..\x.dll" resolve outside the folder and are refused with this
                // exception.
                throw new UnauthorizedAccessException("Manifest file path is outside the application folder: " + relativeFilePath);
            }
            string strDir = Path.GetDirectoryName(strFullPath);

            if (!Directory.Exists(strDir))
            {
                // Creating the directory lets nested entries download into subfolders that the
                // working copy does not have yet.
                Directory.CreateDirectory(strDir);
            }
            var actualFilePath = Path.Combine(strDir, strFileName);

            if (markFileForDeletion && File.Exists(actualFilePath))
            {
                // The file is renamed, not deleted; DelOldFiles on a later check, or CleanUpTemps,
                // removes it.
                File.Move(actualFilePath, Path.Combine(strDir, GetTempFileName()));
            }

            return actualFilePath;
        }

        private static string GetTempFileName()
        {
            // ".OldFile" is the marker that DelOldFiles deletes and DirectoryCopy skips.
            return Guid.NewGuid().ToString() + ".OldFile";
        }

        private static string GetTempFolderName()
        {
            // "_TempFolder" is the suffix that DirectoryCopy skips and CleanUpTemps deletes.
            return Guid.NewGuid().ToString() + "_TempFolder";
        }

        /// <summary>
        /// On success it reports 100% for the file just finished, drops it from the head of the
        /// queue and starts the next, so files download strictly one after another.
        /// </summary>
        private static void clientAssemblyDownloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // We are using changed delegate to not to have cross-thread exceptions.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (Application.Current.MainWindow as BrowserWindow).UpdateProgress((totFilesTobeDownloaded - assembliesToBeUpdated.Count) + 1, totFilesTobeDownloaded, 100);
                    // delete the processed files.
                    assembliesToBeUpdated.RemoveAt(0);
                    DownloadUpdatedFiles();
                }));
            }
            else
            {
                // On error the queue is left as it is and the chain stops; the working copy stays
                // until a later CleanUpTemps deletes it.
                Application.Current.Dispatcher.BeginInvoke(new Action(ShowDownloadFailure));
            }
        }

        // A failed download ends this update: checks go on if auto-update is on, and the user is told.
        private static void ShowDownloadFailure()
        {
            if (_isAutoUpdateOn)
            {
                tmrAutoUpdater.Start();
            }
            showFailureDialog("VelraRen - Update Failed", "Unable to download the update.\n\nPlease check your connection and try again.");
        }

        /// <summary>
        /// Percentages refer to the current file only, not to the whole update.
        /// </summary>
        private static void clientAssemblyDownloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // We are using changed delegate to not to have cross-thread exceptions.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                (Application.Current.MainWindow as BrowserWindow).UpdateProgress((totFilesTobeDownloaded - assembliesToBeUpdated.Count) + 1, totFilesTobeDownloaded, e.ProgressPercentage);
            }));
        }

        /// <summary>
        /// Finishes an update by installing the new launcher beside the version folders and putting
        /// the server manifest into the working copy. It then renames that copy to the "_New"
        /// folder and updates the running folder's manifest, returning false if the folder cannot
        /// be moved.
        /// </summary>
        private static bool MarkDownloadCompletion()
        {
            // Originally expecting baseFolderPath to end with a "\" character.
            string strParentFolder = Directory.GetParent(baseFolderPath).Parent.FullName;

            // Update launcher utlity exe.
            Assembly assem = Assembly.GetEntryAssembly();
            // The launcher is named after the entry assembly, so "MyApp" gives
            // "MyApp_Launcher.exe"; the copy from the working folder overwrites any older one in
            // the parent.
            string strExeName = assem.GetName().Name + "_Launcher.exe";
            File.Copy(Path.Combine(tempBaseFolderPath, strExeName), Path.Combine(strParentFolder, strExeName), true);

            // Copy the new manifest file into the temp folder before moving the entire temp folder into the new version folder.  
            File.Copy(tempManifestFileName, tempBaseFolderPath + "\\" + MANIFEST_FILENAME, true);

            string strNewBaseFolderPath = GetNewBaseFolderPath();

            try
            {
                // With "C:\App\v1\" this moves the working copy to "C:\App\v1_New".
                Directory.Move(tempBaseFolderPath, strNewBaseFolderPath);
            }
            catch (Exception)
            {
                // 1 second * 5 = 5 seconds.  

                Int16 i = 0;
                // A failed first move is retried up to five more times, sleeping one second after
                // each failure, which blocks the calling thread for about five seconds at most.
                while (i < 5)
                {
                    try
                    {
                        Directory.Move(tempBaseFolderPath, strNewBaseFolderPath);
                        break;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(1000);
                        i++;
                    }
                }

                // i reaches 5 only when every retry failed; a successful retry breaks out earlier
                // with i below 5.
                if (i == 5)
                {
                    // Deletes working copies while ignoring errors, restarts a check so the update
                    // can be offered again, and reports failure to the caller.
                    CleanUpTemps(null, true, false);
                    CheckIfAnyUpdates();
                    showFailureDialog("VelraRen - Update Failed", "Unable to complete update because required files were in use by another application.\n\nPlease close other applications and try again.");
                    return false;
                }
            }
            // From here tempBaseFolderPath names the installed "_New" folder. The server manifest
            // is then copied over the running folder's own, so IsAppUpdated reports true on later
            // checks and the same update is not offered again.
            tempBaseFolderPath = strNewBaseFolderPath;

            // Update the current manifest file to the latest version.
            File.Copy(tempManifestFileName, baseFolderPath + "\\" + MANIFEST_FILENAME, true);

            return true;
        }

        /// <summary>
        /// With baseFolderPath "C:\App\v1\", GetParent gives "C:\App\v1" and its Parent gives
        /// "C:\App", so the result is "C:\App\v1_New".
        /// </summary>
        private static string GetNewBaseFolderPath()
        {
            // We are going one level below base folder.
            string strParentFolder = Directory.GetParent(baseFolderPath).Parent.FullName;

            // Move the new base path off to a different folder.
            string strNewFolderPath = Path.Combine(strParentFolder, Directory.GetParent(baseFolderPath).Name + "_New");
            return strNewFolderPath;
        }

        private static string GetOriginalBaseFolderPath()
        {
            // Currently assuming we are in the directory before the last working directory, and modifications 
            // to location of the SolnoRen launcher exe would break this.
            string originalBaseFolderPath = Directory.GetParent(baseFolderPath).Parent.FullName;
            // Reverses GetNewBaseFolderPath: "C:\App\v1_New\" gives "C:\App\v1".
            return Path.Combine(originalBaseFolderPath, Directory.GetParent(baseFolderPath).Name.Replace("_New", String.Empty));
        }

        /// <summary>
        /// Launcher path in the given folder, named from the entry assembly as in
        /// MarkDownloadCompletion.
        /// </summary>
        private static string GetLauncherExePath(string strFolder)
        {
            Assembly assem = Assembly.GetEntryAssembly();
            string strExeName = assem.GetName().Name + "_Launcher.exe";
            return Path.Combine(strFolder, strExeName);
        }

        /// <summary>
        /// Starts the launcher from the parent folder and then shuts this application down, passing
        /// along which version folder the relaunch came from.
        /// </summary>
        public static void RelaunchApp()
        {
            // Fills tempBaseFolderPath with the "_New" path when no update ran in this process,
            // such as when the new version was installed in an earlier session.
            if (tempBaseFolderPath == null)
            {
                tempBaseFolderPath = GetNewBaseFolderPath();
            }

            // Originally expecting baseFolderPath to end with a "\" character.
            string strParentFolder = Directory.GetParent(baseFolderPath).Parent.FullName;

            // With "C:\App\v1\" the launcher is "C:\App\<entry>_Launcher.exe" and the arguments
            // begin "relaunch v1".
            string strExePath = GetLauncherExePath(strParentFolder);

            // Provide application parameters so that the relauched application knows where to do its work.
            string strProcessParams = "relaunch " + Directory.GetParent(baseFolderPath).Name;

            // The login mode is passed on so the relaunched application opens with the same
            // single-page login.
            if (Global.loginMode == Global.pageType.SINGLE_PAGE)
            {
                strProcessParams += " single-login-page";
            }

            ProcessStartInfo relaunchProcessInfo = new ProcessStartInfo(strExePath, strProcessParams);
            relaunchProcessInfo.WorkingDirectory = Directory.GetParent(baseFolderPath).Parent.FullName;
            Process.Start(relaunchProcessInfo);
            // Shutdown follows Process.Start, so the launcher is already running when this process
            // exits.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// True when running from an original folder whose "_New" sibling exists; a process inside
        /// a "_New" folder always gets false.
        /// </summary>
        public static bool IsNewVersionAlreadyInstalled()
        {
            // Check if this not the new folder.
            if (!Path.GetDirectoryName(baseFolderPath).EndsWith("_New"))
            {
                string strNewFolderPath = GetNewBaseFolderPath();
                if (Directory.Exists(strNewFolderPath))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// GetDirectoryName of a path ending in a separator returns the folder itself, so
        /// "C:\App\v1_New\" tests the name "v1_New".
        /// </summary>
        public static bool IsAppRunningUnderNewVersion()
        {
            if (Path.GetDirectoryName(baseFolderPath).EndsWith("_New"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Its single object parameter fits one-argument callbacks such as WaitCallback. It cleans
        /// up after the 5-second wait and ignores errors.
        /// </summary>
        public static void CleanUpTemps(Object o)
        {
            CleanUpTemps(o, true, true);
        } 

        /// <summary>
        /// Deletes working copies in the parent and base folders, .OldFile files in the base folder
        /// and its direct subfolders, and the launcher in the parent folder. With ignoreExceptions
        /// false, the first failure is rethrown and the remaining items are left in place.
        /// </summary>
        public static void CleanUpTemps(Object o, bool ignoreExceptions = true, bool useInitialSleep = true )
        {
            // Giving 5 seconds for the update function to get out. Increase the number if exceptions are thrown.
            // Will adjust further based on feedback.
            if (useInitialSleep)
            {
                System.Threading.Thread.Sleep(5000);
            }
            
            // Working copies from StartUpdates are siblings of the base folder, so they are
            // searched for in its parent.
            String strParentDir = Directory.GetParent(baseFolderPath).Parent.FullName;
            string[] strListOfDirs = Directory.GetDirectories(strParentDir);

            foreach (string strDir in strListOfDirs)
            {
                try
                {
                    if (strDir.EndsWith("_TempFolder"))
                    {
                        Directory.Delete(strDir, true);
                    }
                }
                catch (Exception ex)
                {
                    // Eat exception for now.
                    // This would mean that some directories which were locked, can be sticking around for long.
                    if (!ignoreExceptions)
                    {
                        throw ex;
                    }
                }
            }

            // The subfolder list is read before DelOldFiles runs, and only the first level of
            // subfolders is visited.
            string[] strList = Directory.GetDirectories(baseFolderPath);
            // Clean temp files from Exe folder.
            DelOldFiles(baseFolderPath, ignoreExceptions);
            foreach (string strFolder in strList)
            {
                if (strFolder.EndsWith("_TempFolder"))
                {
                    try
                    {
                        Directory.Delete(strFolder, true);
                    }
                    catch (Exception ex)
                    {
                        // Eat exception for now.
                        // This would mean that some directories which were locked, can be sticking around for long.

                        if (!ignoreExceptions)
                        {
                            throw ex;
                        }
                    }
                }
                else
                {
                    // Other subfolders get their .OldFile files removed, one level deep only,
                    // since DelOldFiles does not recurse.
                    DelOldFiles(strFolder, ignoreExceptions);
                }
            }

            // Delete the launcher utilityexe from parent folder.
            strParentDir = Directory.GetParent(baseFolderPath).Parent.FullName;
            // Removes the launcher from the parent folder; MarkDownloadCompletion puts a fresh one
            // there on the next successful update.
            string strExePath = GetLauncherExePath(strParentDir);
            if (File.Exists(strExePath))
            {
                try
                {
                    File.Delete(strExePath);
                }
                catch (Exception ex)
                {
                    if (!ignoreExceptions)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes files matching *.OldFile directly in strFolder, not in its subfolders; a failed
        /// delete is skipped unless ignoreExceptions is false.
        /// </summary>
        private static void DelOldFiles(string strFolder, bool ignoreExceptions = true)
        {
            // Not deleting folder as it may contain other handles (fonts and other subfolders).
            string[] tmpFiles = Directory.GetFiles(strFolder, "*.OldFile");
            foreach (string tmpFile in tmpFiles)
            {
                try
                {
                    File.Delete(tmpFile);
                }
                catch (Exception ex)
                {
                    if (!ignoreExceptions)
                    {
                        throw ex;
                    }
                }
            }
        }

        public static void showFailureDialog(string dialogTitle, string messageBody)
        {
            // The box has no owner window and, with DefaultDesktopOnly, is shown on the default
            // desktop; the call blocks until OK is pressed.
            MessageBox.Show(messageBody, dialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly);
        }
    }
}
