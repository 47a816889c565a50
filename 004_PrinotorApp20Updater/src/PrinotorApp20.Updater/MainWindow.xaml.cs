/*
 * Runs one update pass as soon as the window loads. It kills any running target process, then a
 * BackgroundWorker waits for that process to disappear. The worker then copies everything staged
 * under the per-user update folder to paths relative to the working directory, removes the staging
 * folder and starts the target again. The completion handler reports a timeout or an error, then
 * closes the window in every case.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Windows.Markup;
using System.Linq;

namespace Updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        Config config;
        /// <summary>
        /// Combines the local application data folder, the target's user folder and the staging
        /// folder, giving for example ...\Prinotor App 2.0\tempUpdateData. It is recomputed on
        /// every read.
        /// </summary>
        private string SourceFolderPath { get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), config.TargetAppUserFolderName, config.TargetAppUpdateFolderName); } }
        /// <summary>
        /// With these values the wait loop gives up once the accumulated wait exceeds 5000 ms,
        /// which happens after the 51st sleep of 100 ms (5100 ms).
        /// </summary>
        int appProcessKilledCheckRateMs = 100;
        int appProcessKilledCheckTimeoutMs = 5000;
        HashSet<string> filesToDeletePaths = new HashSet<string>();
        bool removeUpdateFolderWhenDone = true;

        public MainWindow()
        {
            config = new Config();
            InitializeComponent();
            Title = Properties.Resources.MainWindowTitle;
            contentLabel.Content = Properties.Resources.MainWindowText;
            // Starting from Loaded rather than from the constructor lets the window appear before
            // the update begins.
            this.Loaded += (object sender, RoutedEventArgs args) =>
            { // Code runs when window is loaded
                PerformUpdate();
            };
        }

        private void PerformUpdate()
        {
            try
            {
                // Attempt to kill target application if it is running
                foreach (var process in Process.GetProcessesByName(config.TargetAppName))
                {
                    // Kill only requests termination, so the worker polls until the process is
                    // gone before it touches any files.
                    process.Kill();
                }

                // Perform most update tasks on a background thread to prevent UI lag
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += (object sender, DoWorkEventArgs args) =>
                {
                    // Wait for target application to close before modifying files, timout after `appProcessKilledCheckTimeoutMs` ms
                    var killCheckDurationMs = 0;
                    while (Process.GetProcessesByName(config.TargetAppName).Count() > 0)
                    {
                        Thread.Sleep(appProcessKilledCheckRateMs);
                        killCheckDurationMs += appProcessKilledCheckRateMs;
                        if (killCheckDurationMs > appProcessKilledCheckTimeoutMs)
                        {
                            // Setting Cancel makes RunWorkerCompleted see Cancelled and show the
                            // kill-failure message. No files have been changed at that point.
                            args.Cancel = true;
                            return;
                        }
                    }

                    // Delete all files marked as to be deleted
                    foreach (var path in filesToDeletePaths)
                    {
                        if (new FileInfo(path).Exists)
                        {
                            File.Delete(path);
                        }
                    }

                    // Copy all files from source folder to corrisponding location
                    var sourceDirectory = new DirectoryInfo(SourceFolderPath);
                    // If the staging folder is absent, copying, cleanup and the success message
                    // are skipped, but the target is still launched.
                    var wasUpdateDataDownloaded = sourceDirectory.Exists;
                    if (wasUpdateDataDownloaded)
                    {
                        // PathsInDirectory lists a folder's entry before its contents, so each
                        // destination directory is created before files are copied into it.
                        foreach (var sourcePath in PathsInDirectory(SourceFolderPath, true))
                        {
                            // Strips the staging prefix, so ...\tempUpdateData\lib\a.dll becomes
                            // \lib\a.dll and then lib\a.dll. File.Copy and CreateDirectory resolve
                            // that path against the current working directory.
                            var destinationPath = sourcePath.Substring(SourceFolderPath.Length);
                            if (destinationPath.StartsWith("/") || destinationPath.StartsWith("\\")){
                               destinationPath = destinationPath.Substring(1);
                            }
                            if (PathIsDirectory(sourcePath))
                            {
                               Directory.CreateDirectory(destinationPath);
                            }
                            else
                            {
                               var updaterExecutableName = System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
	                            // The updater cannot overwrite itself while it is running, work around that limitation 
	                            if (destinationPath.Equals(updaterExecutableName))
	                            {
	                               // Only a top-level entry named like the running updater is
	                               // redirected to a _new copy. The true argument lets every copy
	                               // overwrite an existing file.
	                               File.Copy(sourcePath, destinationPath + "_new", true);
	                            }
	                            else
	                            {
	                               File.Copy(sourcePath, destinationPath, true);
	                            }
                            }    
                        }
                        
                        // Remove temp folder 
                        if (removeUpdateFolderWhenDone)
                        {
                            // A recursive delete removes the staged copies, so a later run without
                            // new data skips the copy step.
                            Directory.Delete(SourceFolderPath, true); 
                        }
                    }

                    if (wasUpdateDataDownloaded)
                    {
                        System.Windows.MessageBox.Show(Properties.Resources.UpdateSuccessfulMessage);
                     }

                     // Launch target application
                     Process.Start(new ProcessStartInfo(config.TargetAppLaunchFilePath));
                 };
                 // An exception thrown in DoWork arrives here as args.Error.
                 backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
                 {
                     if (args.Cancelled)
                     {
                         System.Windows.MessageBox.Show(Properties.Resources.FailedToKillAppMessage);
                     }
                     else if (args.Error != null)
                     {
                         System.Windows.MessageBox.Show(args.Error.Message);
                     }
                     Close();
                 };
                 backgroundWorker.RunWorkerAsync(); // Start Updating!
            }
            catch (Exception e)
            {
                // Catches failures raised before the worker starts, such as from
                // GetProcessesByName or Kill. Exceptions from the worker itself are reported in
                // RunWorkerCompleted instead.
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns a folder's files first, then each subdirectory, followed by that subdirectory's
        /// own entries when recursive. An exception at any level stops listing that level and keeps
        /// what was gathered there.
        /// </summary>
        static private List<string> PathsInDirectory(string path, bool recursive)
        {
            var results = new List<string>();
            try
            {
                foreach (var file in Directory.GetFiles(path))
                {
                    results.Add(file);
                }
                foreach (var directory in Directory.GetDirectories(path))
                {
                    results.Add(directory);
                    if (recursive)
                    {
                        results.AddRange(PathsInDirectory(directory, recursive));
                    }
                }
            }
            catch (Exception)
            {
            }
            return results;
        }

        static private bool PathIsDirectory(string path)
        {
            // Works for files and folders alike, and throws if the path does not exist.
            return File.GetAttributes(path).HasFlag(FileAttributes.Directory);
        }
    }
}
