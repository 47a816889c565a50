/*
 * Runs one download session against the server for one of three purposes, and reports status
 * through delegate fields that the host must set before Start, because they are invoked without
 * null checks. For UpdateUserData, Start first asks Communicator for an update, which may call
 * AskUserForWipe. A successful result records the total size of FileDownloadList and begins
 * downloading. The other purposes begin downloading at once. Each download's completion callback
 * removes the file from FileDownloadList and, after a success, starts the next download, so files
 * are fetched one at a time until the list is empty or a download fails. When the list is empty,
 * the session is finished in a way that depends on DownloadPurpose, and the updating window is
 * closed.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using Util;
using BribeRen.Communication;
using BribeRen.UI;
using BribeRen.UsageTracking;

namespace BribeRen
{
    public class UpdateProcess
    {
        // public fields

        public Func<bool> AskUserForWipe;

        /// <summary>
        /// Receives the name of the file being downloaded, and an empty string when an update is
        /// canceled.
        /// </summary>
        public Action<string> SetInfoMessage;
        public Action<string> SetErrorMessage;

        /// <summary>
        /// Raised with the new value every time UpdateRequestInProgress is assigned.
        /// </summary>
        public Action<bool> RunStateChanged;
        /// <summary>
        /// Receives a fraction of all bytes when the total size is known. Otherwise it receives the
        /// per-file value, or -1 when that value is out of range.
        /// </summary>
        public Action<double> ProgressChanged;
        public Action NotifyUserAboutSuccessfulUpdate;
        public Action CloseUpdatingWindow;


        // public properties

        public WebRequest CurrentRequest { get; set; }
        /// <summary>
        /// Set to the file whose completion callback ran last, whatever the result was.
        /// </summary>
        private FileDownloadInfo? lastFileDownloaded;
        /// <summary>
        /// Holds the file in flight, so that Cancel can delete its partial output. It is cleared in
        /// the completion callback.
        /// </summary>
        private FileDownloadInfo? currentFileDownloadInfo;
        /// <summary>
        /// Adds up the lengths of files that downloaded successfully. It serves as the numerator of
        /// the overall progress.
        /// </summary>
        private long TotalLengthOfFinishedFiles { get; set; }
        /// <summary>
        /// Set from FileDownloadList.TotalFileLength only after a successful user-data update. When
        /// it is 0, progress falls back to per-file values.
        /// </summary>
        private long InitialTotalLengthOfFilesToDownload { get; set; }


        /// <summary>
        /// Decides whether an update request comes before downloading, and what happens once the
        /// list is empty.
        /// </summary>
        public enum Purpose
        {
            UpdateUserData,
            UpdateClient,
            DownloadDynamicContent
        }

        private Purpose _purpose;
        public Purpose DownloadPurpose
        {
            get { return _purpose; }
            set { _purpose = value; }
        }

        public void Start()
        {
            if (DownloadPurpose == Purpose.UpdateUserData)
            {
                // Setting this before the request fires RunStateChanged(true), and the callback
                // later fires it with false.
                UpdateRequestInProgress = true;
                Communicator.Update(AskUserForWipe, (updateResult) =>
                {
                    UpdateRequestInProgress = false;

                    Util.Log.WriteLine("updateResult: " + updateResult);
                    switch (updateResult)
                    {
                        case Communicator.UpdateResult.Successful:
                            // The total is taken before any file is removed, so it stays the fixed
                            // denominator for the whole session.
                            InitialTotalLengthOfFilesToDownload = FileDownloadList.TotalFileLength;
                            DownloadNextFile();
                            break;
                        case Communicator.UpdateResult.Canceled:
                            InitialTotalLengthOfFilesToDownload = 0;
                            // An empty message is sent so the spinner and its message are cleared.
                            SetInfoMessage(""); // for spinner and spinner message
                            // Clears any pending dialog so that nothing opens after the window
                            // closes.
                            MainWindow.Instance.NextDialogToOpen = null;
                            CloseUpdatingWindow();
                            break;
                        default:
                            string localizedErrorMessage;
                            // Every failure is shown as a localized message. Results not listed
                            // here fall back to the unknown-error text.
                            switch (updateResult)
                            {
                                case Communicator.UpdateResult.ConnectionError:
                                    localizedErrorMessage = StringLocalization.Localized("ConnectionErrorMessage");
                                    break;
                                case Communicator.UpdateResult.NotAuthorized:
                                    localizedErrorMessage = StringLocalization.Localized("WrongCredentialsErrorMessage");
                                    break;
                                case Communicator.UpdateResult.InternalError:
                                    localizedErrorMessage = StringLocalization.Localized("InternalErrorMessage");
                                    break;
                                default:
                                    localizedErrorMessage = StringLocalization.Localized("UnknownErrorMessage");
                                    break;
                            }
                            SetErrorMessage(localizedErrorMessage);
                            break;
                    }
                });
            }
            else
            {
                // No update request happens for these purposes, but the assignment still raises
                // RunStateChanged(false).
                UpdateRequestInProgress = false;
                string destinationDirectory;
                // Only a client update needs its target folder to exist beforehand. The local
                // variable is used for nothing beyond creating it.
                if (DownloadPurpose == Purpose.UpdateClient)
                {
                    destinationDirectory = Shared.Config.UpdateFolderPath;
                    if (!Directory.Exists(destinationDirectory))
                    {
                        Directory.CreateDirectory(destinationDirectory);
                    }
                }
                DownloadNextFile();
            }
        }

        private bool updateRequestInProgress;
        private bool UpdateRequestInProgress
        {
            get { return updateRequestInProgress; }
            set
            {
                updateRequestInProgress = value;
                RunStateChanged(updateRequestInProgress);
            }
        }

        /// <summary>
        /// Aborts the current request, if there is one, and tries to delete the partly written
        /// file. A failed delete is only logged. Only user-data updates are tracked as canceled.
        /// </summary>
        public void Cancel()
        {
            if (CurrentRequest != null)
            {
                CurrentRequest.Abort();
                if (currentFileDownloadInfo.HasValue)
                {
                    try
                    {
                        File.Delete(currentFileDownloadInfo.Value.AbsoluteDestinationPath);
                    }
                    catch (Exception e)
                    {
                        Util.Log.WriteLine(e);
                    }
                }
            }
            if (DownloadPurpose == Purpose.UpdateUserData)
            {
                UsageTracker.Provider.Track("Update_Cancel", null);
            }
        }

        private double progress;
        /// <summary>
        /// Every assignment is forwarded to ProgressChanged, even when the value has not changed.
        /// </summary>
        public double Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                ProgressChanged(progress);
            }
        }

        /// <summary>
        /// Downloads the head of FileDownloadList, and the completion callback calls this method
        /// again, so the list is consumed one file per call. An empty list ends the session.
        /// </summary>
        private void DownloadNextFile()
        {
            if (FileDownloadList.Count > 0)
            {
                // The file stays in the list until its completion callback runs, so it is still
                // counted in the list while it downloads.
                FileDownloadInfo fileInfo = FileDownloadList.First;
                SetInfoMessage(Path.GetFileName(fileInfo.SourcePath));
                currentFileDownloadInfo = fileInfo;
                CurrentRequest = Communicator.DownloadFile(fileInfo, (progress) =>
                {
                    // For example, with 300 bytes finished, a 200-byte file at 0.5 and a total of
                    // 1000, the progress is (300 + 100) / 1000 = 0.4.
                    bool progressInformationIsAvailable = InitialTotalLengthOfFilesToDownload > 0;
                    if (progressInformationIsAvailable)
                    {
                        Progress = (TotalLengthOfFinishedFiles + ((double)fileInfo.Length * progress)) / InitialTotalLengthOfFilesToDownload;
                    }
                    else
                    {
                        // For example, a value of 150 becomes -1, while 40 is passed through as it
                        // is.
                        Progress = (progress < 0 || progress > 100) ? -1 : progress; // value of -1 means: no progress info available
                    }
                },
                (result) =>
                {
                    Util.Log.WriteLine(String.Format("file download finished: {0}", result));
                    // Cleared first, so that a later Cancel will not abort a request that has
                    // already finished.
                    CurrentRequest = null;
                    lastFileDownloaded = fileInfo;
                    currentFileDownloadInfo = null;
                    // The file is removed whatever the result was.
                    FileDownloadList.Remove(fileInfo);
                    bool downloadWasSuccessful = false;
                    if (result == Communicator.FileDownloadResult.Canceled)
                    {
                        MainWindow.Instance.NextDialogToOpen = null;
                        CloseUpdatingWindow();
                    }
                    else if (result == Communicator.FileDownloadResult.Successful)
                    {
                        downloadWasSuccessful = true;
                        TotalLengthOfFinishedFiles += fileInfo.Length;
                        bool progressInformationIsAvailable = InitialTotalLengthOfFilesToDownload > 0;
                        if (progressInformationIsAvailable)
                        {
                            // Snaps the progress to the exact finished fraction. For example, 500
                            // finished bytes of 1000 gives 0.5.
                            Progress = (double)TotalLengthOfFinishedFiles / InitialTotalLengthOfFilesToDownload;
                        }
                        // Becomes false only when unpacking throws a ZipException. This stops the
                        // chain and shows the unknown-error message.
                        bool isInUpdateParameters = true;
                        // Dynamic content is never unpacked. Archives for the other purposes are
                        // extracted through Zip.UnpackAndDelete.
                        if (DownloadPurpose != Purpose.DownloadDynamicContent)
                        {
                            string absoluteDestinationPath = fileInfo.AbsoluteDestinationPath;
                            if (fileInfo.Unpackable)
                            {
                                try
                                {
                                    Zip.UnpackAndDelete(absoluteDestinationPath);
                                }
                                catch (ZipException e)
                                {
                                    Util.Log.WriteLine(e);
                                    isInUpdateParameters = false;
                                }
                            }
                        }
                        if (isInUpdateParameters)
                        {
                            DownloadNextFile();
                        }
                        else
                        {
                            SetErrorMessage(StringLocalization.Localized("UnknownErrorMessage"));
                        }
                    }
                    else if (result == Communicator.FileDownloadResult.InternalError)
                    {
                        SetErrorMessage(StringLocalization.Localized("InternalErrorMessage"));
                    }
                    else if (result == Communicator.FileDownloadResult.ConnectionError)
                    {
                        SetErrorMessage(StringLocalization.Localized("ConnectionErrorMessage"));
                    }
                    else
                    {
                        SetErrorMessage(StringLocalization.Localized("UnknownErrorMessage"));
                    }
                    // After a cancel or any error, the destination file is deleted, and a failed
                    // delete is only logged.
                    if (!downloadWasSuccessful)
                    {
                        try
                        {
                            File.Delete(fileInfo.AbsoluteDestinationPath);
                        }
                        catch (Exception e)
                        {
                            Util.Log.WriteLine(e);
                        }
                    }
                });
            }
            else // no (more files to download)
            {
                bool isForUserDataUpdate = DownloadPurpose == Purpose.UpdateUserData;
                if (isForUserDataUpdate)
                {
                    MainWindow.Instance.NavigateToStartPage();
                    // The pending action runs once and is then cleared, so a later update will not
                    // repeat it.
                    Session.ActionToPerformAfterUpdateFilesDownload.InvokeIfNotNull();
                    Session.ActionToPerformAfterUpdateFilesDownload = null;
                    // The acknowledgement does not block, and its result is only logged.
                    Acknowledge();
                    // If there were remarks, an UpdateCompletedWindow is queued to open next. If
                    // not, the user is notified directly.
                    bool wereRemarks = Session.RemarksCount > 0;
                    if (wereRemarks)
                    {
                        MainWindow.Instance.NextDialogToOpen = new UpdateCompletedWindow();
                    }
                    else
                    {
                        MainWindow.Instance.NextDialogToOpen = null;
                        NotifyUserAboutSuccessfulUpdate();
                    }
                }
                else if (DownloadPurpose == Purpose.UpdateClient)
                {
                    MainWindow.Instance.NextDialogToOpen = null;
                    // The client updater is launched once every update file is in place.
                    MainWindow.Instance.LaunchClientUpdater();
                }
                else if (DownloadPurpose == Purpose.DownloadDynamicContent)
                {
                    MainWindow.Instance.NextDialogToOpen = null;
                }
                bool isForDynamicContent = DownloadPurpose == Purpose.DownloadDynamicContent;
                // Both update purposes rebuild the web browser and return to the start page.
                // Dynamic content leaves the current page alone.
                if (!isForDynamicContent)
                {
                    MainWindow.Instance.SetupWebBrowser();
                    MainWindow.Instance.NavigateToStartPage();
                }
                CloseUpdatingWindow();
            }
        }

        /// <summary>
        /// Tells the server the update succeeded, and only logs the server's reply.
        /// </summary>
        private void Acknowledge()
        {
            Communicator.AcknowledgeUpdateSuccessful((result) =>
            {
                Util.Log.WriteLine("update successful acknowledgement result: " + result);
            });
        }
    }
}
