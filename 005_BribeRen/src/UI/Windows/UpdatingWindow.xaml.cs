/*
 * Runs a modal download window that fetches, unpacks or deletes the files queued in
 * DownloadOperationList and shows progress as a ring of dots plus a percentage label. When the
 * window loads, the update purpose first chains the server requests StartBestellfixUpdate,
 * StartExpertUpdate and StartUserDataUpdate, and each of them ends in ProcessNextFile. The other
 * purposes start ProcessNextFile at once. ProcessNextFile takes one queue entry at a time and
 * calls itself again after each finished entry until the queue is empty, then runs the work for
 * the chosen purpose and closes. The cancelling flag and CurrentRequest are shared between the
 * cancel button and the asynchronous callbacks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Ionic.Zip;
using Newtonsoft.Json;
using Util;
using BribeRen.Communication;
using BribeRen.Model;
using BribeRen.UsageTracking;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace BribeRen.UI
{
    /// <summary>
    /// Interaction logic for UpdatingWindow.xaml
    /// </summary>
    public partial class UpdatingWindow : Window
    {
        /// <summary>
        /// Number of ellipses in the progress ring; UpdateProgress fills a share of them in
        /// proportion to Progress.
        /// </summary>
        private const int NumberOfDots = 16;
        private readonly Ellipse[] _dots;
        private bool cancelling = false;
        /// <summary>
        /// Cycles 1, 2, 3 to animate the label when no valid percentage is known; starting at 3
        /// makes the first tick show one dot.
        /// </summary>
        private int numberOfDotsForUnknownFileSize = 3;
        /// <summary>
        /// Set to the last entry whose download completed with any result, so the dynamic content
        /// purpose can open it when the queue is empty.
        /// </summary>
        private FileDownloadInfo? lastFileDownloaded = null;
        /// <summary>
        /// Backing field of UpdateRequestInProgress; use the property so the bar and label
        /// visibility stay in sync.
        /// </summary>
        private bool updateRequestInProgress;

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(UpdatingWindow),
                                        new PropertyMetadata(0.0));

        /// <summary>
        /// Non-null only while a file download runs, which lets the cancel button abort it instead
        /// of closing at once.
        /// </summary>
        private WebRequest CurrentRequest { get; set; }
        private long TotalLengthOfFinishedFiles { get; set; }

        /// <summary>
        /// Byte total of the queue taken when the file phase starts. Only StartUserDataUpdate
        /// assigns it, so for the other purposes it stays 0 and progress is shown per file.
        /// </summary>
        private long InitialTotalLengthOfFilesToDownload { get; set; }

        private Purpose _purpose;

        public enum Purpose
        {
            UpdateUserData,
            UpdateClient,
            DownloadDynamicContent
        }

        /// <summary>
        /// A null value is stored as an empty string, so Message = null clears the text.
        /// </summary>
        private string Message
        {
            get { return errorTextBlock.Text; }
            set { errorTextBlock.Text = value ?? string.Empty; }
        }

        private Color MessageColor
        {
            set { errorTextBlock.Foreground = new SolidColorBrush(value); }
        }

        /// <summary>
        /// Setting through this property also redraws the dots and label, because the setter calls
        /// UpdateProgress after storing the value.
        /// </summary>
        public double Progress
        {
            get { return (double) GetValue(ProgressProperty); }
            set
            {
                SetValue(ProgressProperty, value);
                UpdateProgress();
            }
        }

        /// <summary>
        /// Must be set before the window loads, because the Loaded handler picks the workflow from
        /// it. Both update purposes use the same title key.
        /// </summary>
        public Purpose DownloadPurpose
        {
            get { return _purpose; }
            set
            {
                titleLabel.Content = value == Purpose.UpdateClient
                                     ? StringLocalization.Localized("UpdatingWindowTitle")
                                     : value == Purpose.UpdateUserData
                                       ? StringLocalization.Localized("UpdatingWindowTitle")
                                       : StringLocalization.Localized("DownloadingDynamicContentWindowTitle");
                _purpose = value;
            }
        }

        public UpdatingWindow()
        {
            InitializeComponent();

            FontFamily = Shared.Fonts.DefaultFontFamily;

            Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();
            Width = Shared.Dimensions.ModalWindowWidth;

            progressLabel.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            requestProgressBar.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();

            errorTextBlock.FontSize = Shared.Dimensions.GeneralTextFontSize;
            errorTextBlock.Foreground = Shared.Colors.textColorError.ToSolidColorBrush();

            titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            // The XAML content is used as a localization key and replaced by its translated text.
            titleLabel.Content = StringLocalization.Localized(titleLabel.Content as string);
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            SourceInitialized += (sender, args) =>
             {
                 // Hides the title bar buttons, so closing is only possible through the code paths
                 // that set Closable.
                 WindowExtensions.HideTitleButtons(this);
             };

            _dots = new Ellipse[NumberOfDots];

            LabelSetupAsTextButton.SetupAsTextButton(cancelButton);
            cancelButton.MouseDown += (sender, args) => { HandleCancelButton(); };
            // Everything that needs the laid-out window runs here: the dots need the final size of
            // progressAnimationArea, and the workflow starts only after they exist because setting
            // Progress redraws them.
            Loaded += (sender, args) =>
            {
                AddProgressCircle();
                Message = null;
                Progress = 0;

                if (DownloadPurpose == Purpose.UpdateUserData)
                {
                    // Server requests come first, so the indeterminate bar is shown until a file
                    // phase begins.
                    UpdateRequestInProgress = true;

                    if (Session.BestellfixUpdateAvailable)
                    {
                        StartBestellfixUpdate();
                    }
                    else if (Session.ExpertUpdateAvailable)
                    {
                        StartExpertUpdate();
                    }
                    else
                    {
                        StartUserDataUpdate();
                    }
                }
                else
                {
                    UpdateRequestInProgress = false;

                    if (DownloadPurpose == Purpose.UpdateClient)
                    {
                        string updateFolderPath = Shared.Config.UpdateFolderPath;
                        // Downloads for the client update go into this folder, so it is created
                        // before the first file is fetched.
                        if (!Directory.Exists(updateFolderPath))
                        {
                            Directory.CreateDirectory(updateFolderPath);
                        }
                    }

                    ProcessNextFile();
                }
            };
        }

        private bool UpdateRequestInProgress
        {
            get { return updateRequestInProgress; }
            set
            {
                updateRequestInProgress = value;
                requestProgressBar.Visibility = updateRequestInProgress ? Visibility.Visible : Visibility.Hidden;
                progressLabel.Visibility = updateRequestInProgress ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Passed to Communicator.Update as a callback, so the server flow can ask the user to
        /// confirm a full update. It returns true only for Yes.
        /// </summary>
        private bool AskUserForWipe()
        {
            string messageBoxText = StringLocalization.Localized("FullUpdateMessage");
            MessageBoxResult result = MessageBox.Show(messageBoxText, "", MessageBoxButton.YesNo);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// First step of the update chain. On success it moves on to the expert step or the user
        /// data step, depending on Session. Any other result hides the bar and shows a localized
        /// error, and the chain stops there.
        /// </summary>
        private void StartBestellfixUpdate()
        {
            Communicator.BestellfixUpdate(resultEnum =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // After a cancel a late server reply is ignored, so it cannot restart the
                    // chain or write to a closing window.
                    if (cancelling)
                    {
                        return;
                    }

                    Util.Log.WriteLine("BestellfixUpdate result: " + resultEnum);
                    if (resultEnum == Communicator.BestellfixUpdateResult.Successful)
                    {
                        if (Session.ExpertUpdateAvailable)
                        {
                            StartExpertUpdate();
                        }
                        else
                        {
                            StartUserDataUpdate();
                        }
                    }
                    else
                    {
                        string message = resultEnum == Communicator.BestellfixUpdateResult.ConnectionError
                                         ? StringLocalization.Localized("ConnectionErrorMessage")
                                         : resultEnum == Communicator.BestellfixUpdateResult.InternalError
                                           ? StringLocalization.Localized("InternalErrorMessage")
                                           : StringLocalization.Localized("UnknownErrorMessage");
                        
                        UpdateRequestInProgress = false;
                        SetErrorMessage(message);
                    }
                }));
            });
        }

        /// <summary>
        /// Second step of the update chain. Credentials are read from Session before the request
        /// starts. Ready and NoUpdateAvailable both continue with the user data step, and any other
        /// result stops with an error message.
        /// </summary>
        private void StartExpertUpdate()
        {
            string user = Session.User;
            string password = Session.Password;

            Communicator.ExpertGenerateUpdate((resultEnum, resultData) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (cancelling)
                    {
                        return;
                    }

                    Util.Log.WriteLine("ExpertGenerateUpdate result: " + resultEnum + Environment.NewLine + Json.Serialize(resultData ?? ""));
                    if (resultEnum == Communicator.ExpertUpdateResult.Ready)
                    {
                        // delete expert system folder
                        string[] folderPaths = { Shared.Config.DataExpertSystemFolderPath };
                        // If the folder cannot be deleted, the step stops with an error and the
                        // expert files are not queued, so old and new files are never mixed.
                        foreach (string folderPath in folderPaths)
                        {
                            DirectoryInfo di = new DirectoryInfo(folderPath);
                            if (di.Exists)
                            {
                                try
                                {
                                    Directory.Delete(folderPath, true);
                                }
                                catch (Exception e)
                                {
                                    Util.Log.WriteLine(e);
                                    UpdateRequestInProgress = false;
                                    SetErrorMessage(StringLocalization.Localized("CannotDeleteUserDataErrorMessage"));
                                    return;
                                }
                            }
                        }

                        // let server initialize expert system on next update check
                        Database.DeleteGeneralValue(GeneralValue.Key.LastExpertUpdate);

                        // Queues the expert files from the server result, so they are fetched in
                        // the same file phase as the user data files.
                        Communicator.AddExpertFilesToFileDownloadList(resultData);
                        StartUserDataUpdate();
                    }
                    else if (resultEnum == Communicator.ExpertUpdateResult.NoUpdateAvailable)
                    {
                        StartUserDataUpdate();
                    }
                    else
                    {
                        string message = resultEnum == Communicator.ExpertUpdateResult.ConnectionError
                                         ? StringLocalization.Localized("ConnectionErrorMessage")
                                         : resultEnum == Communicator.ExpertUpdateResult.InternalError
                                           ? StringLocalization.Localized("InternalErrorMessage")
                                           : StringLocalization.Localized("UnknownErrorMessage");
                        
                        UpdateRequestInProgress = false;
                        SetErrorMessage(message);
                    }
                }));
            }, user, password);
        }

        /// <summary>
        /// Last step of the update chain. If Session reports no update, it goes straight to the
        /// file phase with whatever is already queued.
        /// </summary>
        private void StartUserDataUpdate()
        {
            if (Session.UpdateAvailable)
            {
                Communicator.Update(AskUserForWipe, updateResult =>
                {
                    if (cancelling)
                    {
                        return;
                    }

                    UpdateRequestInProgress = false;
                    Util.Log.WriteLine("updateResult: " + updateResult);
                    if (updateResult == Communicator.UpdateResult.Successful)
                    {
                        // Captures the queue size only now, after Communicator.Update has filled
                        // the list, so the total progress covers every file.
                        InitialTotalLengthOfFilesToDownload = DownloadOperationList.TotalFileLength;
                        ProcessNextFile();
                    }
                    else if (updateResult == Communicator.UpdateResult.Canceled)
                    {
                        // A cancelled update closes without a follow-up dialog. Closable must be
                        // true first, or OnClosing would block the close.
                        InitialTotalLengthOfFilesToDownload = 0;
                        SetInfoMessage("");
                        MainWindow.Instance.NextDialogToOpen = null;
                        Closable = true;
                        Close();
                    }
                    else
                    {
                        string message = updateResult == Communicator.UpdateResult.ConnectionError
                                         ? StringLocalization.Localized("ConnectionErrorMessage")
                                         : updateResult == Communicator.UpdateResult.InternalError
                                           ? StringLocalization.Localized("InternalErrorMessage")
                                           : updateResult == Communicator.UpdateResult.NotAuthorized
                                             ? StringLocalization.Localized("WrongCredentialsErrorMessage")
                                             : StringLocalization.Localized("UnknownErrorMessage");
                        
                        SetErrorMessage(message);
                    }
                });
            }
            else
            {
                InitialTotalLengthOfFilesToDownload = DownloadOperationList.TotalFileLength;
                ProcessNextFile();
            }
        }

        /// <summary>
        /// Clearing the queue first makes sure that ProcessNextFile, when the aborted download
        /// reports back, finds nothing more to fetch.
        /// </summary>
        private void HandleCancelButton()
        {
            cancelling = true;

            DownloadOperationList.Clear();

            if (CurrentRequest != null)
            {
                CurrentRequest.Abort(); // will throw WebException inside download callback; not to be handled as error; window will be closed on the "Canceled" result
            }
            else
            {
                // No download is running, for example while a server request is pending, so
                // nothing else would close the window; it closes here.
                MainWindow.Instance.NextDialogToOpen = null;
                Closable = true;
                Close();
            }

            // track cancel
            if (DownloadPurpose == Purpose.UpdateUserData)
            {
                UsageTracker.Provider.Track("Update_Cancel");
            }
        }

        private void SetErrorMessage(string text)
        {
            MessageColor = Shared.Colors.textColorError;
            Message = text;
        }

        private void SetInfoMessage(string text)
        {
            MessageColor = Shared.Colors.textColorPrimary;
            Message = text;
        }

        /// <summary>
        /// Handles the first queue entry and removes it before going on. Downloads continue from
        /// their completion callback, while deletes continue at once, so the queue drains one entry
        /// per call. When the queue is empty it runs the final work for the purpose and closes.
        /// </summary>
        private void ProcessNextFile()
        {
            if (DownloadOperationList.Count > 0)
            {
                FileDownloadInfo fileInfo = DownloadOperationList.First;

                if (fileInfo.Operation == FileDownloadInfo.OperationType.Update)
                {
                    // can be done on background thread, but will always be called on UI thread, as per DownloadFile() documentation
                    Action<float> progressCallback = progress =>
                    {
                        // Example: 300 bytes already done, a 200 byte file at 0.5 and a total of
                        // 1000 give (300 + 0.5 * 200) / 1000 = 0.4.
                        bool totalProgressForSeriesOfFilesIsAvailable = InitialTotalLengthOfFilesToDownload > 0;
                        if (totalProgressForSeriesOfFilesIsAvailable)
                        {
                            Progress = (TotalLengthOfFinishedFiles + fileInfo.Length * (double) progress) / InitialTotalLengthOfFilesToDownload;
                        }
                        else
                        {
                            // Without a total, values from 0 to 100 are passed on unchanged and
                            // anything else becomes -1. UpdateProgress treats any value outside 0
                            // to 1 as unknown and animates the label instead.
                            Progress = progress >= 0 && progress <= 100 ? progress : -1;
                        }
                    };

                    // can be done on background thread, but will always be called on UI thread, as per DownloadFile() documentation
                    Action<Communicator.FileDownloadResult> completionCallback = result =>
                    {
                        Util.Log.WriteLine(string.Format("file download finished: {0}", result));

                        CurrentRequest = null;
                        lastFileDownloaded = fileInfo;
                        // The entry is removed whatever the result, so a failed file is not tried
                        // again. On an error the queue simply stops and the message stays on
                        // screen.
                        DownloadOperationList.Remove(fileInfo);

                        if (result == Communicator.FileDownloadResult.Canceled)
                        {
                            MainWindow.Instance.NextDialogToOpen = null;
                            Closable = true;
                            Close();
                        }
                        else if (result == Communicator.FileDownloadResult.Successful)
                        {
                            // Counting the whole file length here keeps the overall fraction
                            // correct for the next file's progress callbacks.
                            TotalLengthOfFinishedFiles += fileInfo.Length;

                            bool totalProgressForSeriesOfFilesIsAvailable = InitialTotalLengthOfFilesToDownload > 0;
                            if (totalProgressForSeriesOfFilesIsAvailable)
                            {
                                Progress = (double) TotalLengthOfFinishedFiles / InitialTotalLengthOfFilesToDownload;
                            }

                            if (DownloadPurpose != Purpose.DownloadDynamicContent)
                            {
                                // unzip if needed
                                string filePath = fileInfo.AbsoluteDestinationPath;
                                FileInfo fi = new FileInfo(filePath);
                                // Only update downloads are unpacked, and the archive is deleted
                                // afterwards. Dynamic content is kept exactly as downloaded.
                                if (fi.Extension.Equals(".zip"))
                                {
                                    Zip.UnpackAndDelete(filePath);
                                }
                            }

                            ProcessNextFile();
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
                    };

                    // can only be called from UI thread
                    CurrentRequest = Communicator.DownloadFile(fileInfo, progressCallback, completionCallback);
                }
                else if (fileInfo.Operation == FileDownloadInfo.OperationType.Delete)
                {
                    // A file that cannot be deleted is only logged, and the queue continues.
                    try
                    {
                        FileInfo fi = new FileInfo(fileInfo.AbsoluteDestinationPath);
                        if (fi.Exists)
                        {
                            File.Delete(fileInfo.AbsoluteDestinationPath);
                        }
                    }
                    catch (Exception e)
                    {
                        Util.Log.WriteLine(string.Format("failed to remove file {0}. Exception: {1}", fileInfo.AbsoluteDestinationPath, e.Message));
                    }

                    DownloadOperationList.Remove(fileInfo);
                    ProcessNextFile();
                }
            }
            else
            {
                if (DownloadPurpose == Purpose.UpdateUserData)
                {
                    // reload menu, documents, etc.
                    MainWindow.Instance.ReloadWebControls();

                    // Each pending action runs once and is then cleared, so a later update does
                    // not run it again.
                    Session.ActionToPerformAfterUpdateFilesDownload.InvokeIfNotNull();
                    Session.ActionToPerformAfterUpdateFilesDownload = null;

                    Session.ActionToPerformAfterExpertFilesDownload.InvokeIfNotNull();
                    Session.ActionToPerformAfterExpertFilesDownload = null;

                    Session.ActionToPerformAfterBestellfixFilesDownload.InvokeIfNotNull();
                    Session.ActionToPerformAfterBestellfixFilesDownload = null;

                    // The acknowledgement is sent without waiting; its result is only logged.
                    Acknowledge();

                    if (Session.RemarksCount > 0)
                    {
                        // The remarks dialog is left for MainWindow to open after this window
                        // closes; without remarks a message box confirms success instead.
                        MainWindow.Instance.NextDialogToOpen = new UpdateCompletedWindow();
                    }
                    else
                    {
                        MainWindow.Instance.NextDialogToOpen = null;
                        MessageBox.Show(this, StringLocalization.Localized("UpdateCompletedSuccessfullyText"));
                    }
                }
                else if (DownloadPurpose == Purpose.UpdateClient)
                {
                    MainWindow.Instance.NextDialogToOpen = null;
                    // With the queue empty, every client update file is in place for the updater
                    // to take over.
                    MainWindow.Instance.LaunchClientUpdater();
                }
                else
                {
                    if (lastFileDownloaded.HasValue)
                    {
                        MainWindow.Instance.NavigateToFile(lastFileDownloaded.Value.AbsoluteDestinationPath);
                    }

                    MainWindow.Instance.NextDialogToOpen = null;
                }

                Closable = true;
                Close();
            }
        }

        /// <summary>
        /// Tells the server the update finished. The callback only writes the result to the log,
        /// and nothing waits for it.
        /// </summary>
        private void Acknowledge()
        {
            Communicator.AcknowledgeUpdateSuccessful(result =>
            {
                Util.Log.WriteLine("update successful acknowledgement result: " + result);
            });
        }

        /// <summary>
        /// Places the dots evenly on a circle inside progressAnimationArea. Each position is
        /// shifted by 7 so that the 14-pixel ellipse is centered on its point.
        /// </summary>
        private void AddProgressCircle()
        {
            Point center = new Point(progressAnimationArea.Width*0.5, progressAnimationArea.Height*0.5);
            // Example: a 100 x 100 area gives center (50, 50) and radius 50 - 8 = 42.
            double radius = Math.Min(center.X, center.Y) - 7 - 1; // dot has diameter 14 + 2 to be sure that it doesn't overflow the drawing area
            for (int i = 0; i < NumberOfDots; i++)
            {
                // Adding half a step (pi / 16) puts the first dot just right of the top instead of
                // on it, so the ring is symmetric about the vertical axis.
                double angle = i*2*Math.PI/NumberOfDots + Math.PI/NumberOfDots;
                double sin = Math.Sin(angle);
                // Negating the cosine makes the angle start at the top, and a rising angle moves
                // clockwise on screen, where y grows downward.
                double cos = -Math.Cos(angle);
                Point dotCenter = new Point(center.X + sin*radius - 7, center.Y + cos*radius - 7);

                Ellipse ellipse = new Ellipse();

                ellipse.HorizontalAlignment = HorizontalAlignment.Left;
                ellipse.VerticalAlignment = VerticalAlignment.Top;
                ellipse.Width = 14;
                ellipse.Height = 14;
                ellipse.Margin = new Thickness(dotCenter.X, dotCenter.Y, 0, 0);

                progressAnimationArea.Children.Add(ellipse);
                _dots[i] = ellipse;
            }
        }

        /// <summary>
        /// Redraws dots and label from Progress. Values from 0 to 1 fill a proportional number of
        /// dots and show a percentage. Any other value clears all dots and advances the 1 to 3 dot
        /// label animation on each call.
        /// </summary>
        public void UpdateProgress()
        {
            double progress = Progress;
            bool progressValueIsAmongValidValues = progress >= 0 && progress <= 1;
            // Rounds to the nearest dot: 0.4 * 16 + 0.5 = 6.9, which gives 6 filled dots and a
            // label of 40%.
            int nbOfDotsToFillIn = progressValueIsAmongValidValues ? (int) (NumberOfDots*progress + 0.5) : 0;
            for (int i = 0; i < NumberOfDots; i++)
            {
                bool fillIn = i < nbOfDotsToFillIn;
                Color fillColor = Shared.Config.ProgressDotsFilledColorIsSecondaryTextColor
                                  ? Shared.Colors.textColorSecondary
                                  : Shared.Colors.colorPrimary;
                _dots[i].Fill = new SolidColorBrush(fillIn ? fillColor : Shared.Colors.lightColor);
            }

            if (progressValueIsAmongValidValues)
            {
                progressLabel.Content = string.Format("{0:0}%", progress*100);
            }
            else
            {
                numberOfDotsForUnknownFileSize++;
                if (numberOfDotsForUnknownFileSize > 3)
                {
                    numberOfDotsForUnknownFileSize = 1;
                }
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < numberOfDotsForUnknownFileSize; i++)
                {
                    sb.Append(".");
                }
                progressLabel.Content = sb.ToString();
            }
        }

        /// <summary>
        /// False until one of the close paths sets it, so every other close request is refused.
        /// </summary>
        private bool Closable { get; set; }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Applied after the base call, so this flag decides whether the window closes.
            e.Cancel = !Closable;
        }
    }
}
