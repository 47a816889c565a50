/*
 * Shows a modal settings dialog with the signed-in user, data timestamps and buttons for update,
 * contact, info, logout and quit. An update runs as a chain of three asynchronous checks:
 * HandleUpdateButton, then CheckExpertUpdate, then checkBestellfixUpdate. Each stage passes on
 * whether anything needs downloading, and the last stage decides whether to open an UpdatingWindow
 * or show a message. The RequestPending property is shared by all stages: it locks the controls
 * and blocks closing while a request is out. Logout either wipes the default user's data before
 * showing the login window, or ends the session and shows a login window that may auto-login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BribeRen.Communication;
using BribeRen.Model;
using BribeRen.UsageTracking;
using Util;

namespace BribeRen.UI
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Status line under the buttons. Assigning null stores an empty string, so the getter
        /// never returns null.
        /// </summary>
        private string ResultMessage
        {
            get { return resultInfoText.Text; }
            set { resultInfoText.Text = value ?? string.Empty; }
        }

        /// <summary>
        /// Write-only; each assignment makes a new brush, so set it before or after ResultMessage
        /// in any order.
        /// </summary>
        private Color ResultMessageColor { set { resultInfoText.Foreground = new SolidColorBrush(value); } }

        public SettingsWindow()
        {
            InitializeComponent();

            FontFamily = Shared.Fonts.DefaultFontFamily;
            Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();
            Width = Shared.Dimensions.ModalWindowWidth;

            titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            titleLabel.Content = (titleLabel.Content as string).Localized();
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            updateCheckProgressBar.Visibility = Visibility.Hidden;

            // Hides the title bar buttons once the native window handle exists, which is the
            // earliest point they can be changed.
            SourceInitialized += (sender, args) => this.HideTitleButtons(true, true, true, true);

            Loaded += (sender, args) =>
            {
                // A default-user session, under a config where logout falls back to the default
                // user, shows no user name at all.
                if (Session.LoggedInAsDefaultUser() && Shared.Config.LogoutYieldsDefaultUser)
                {
                    loggedInAsLabel.Content = "";
                }
                else
                {
                    string loggedInAsLabelContent = (loggedInAsLabel.Content as string).Localized();
                    // The localized text is a format string whose {0} receives the session user,
                    // or "-" when Session.User is null.
                    loggedInAsLabel.Content = String.Format(loggedInAsLabelContent, (Session.User ?? ("-")));
                }

                loggedInAsLabel.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
                loggedInAsLabel.FontSize = Shared.Dimensions.GeneralTextFontSize;
                ResultMessage = null;
            };

            // Blocks every close attempt, including the close button and Close() calls, while a
            // request is pending. Code that closes the window must clear RequestPending first.
            Closing += (sender, args) => { args.Cancel = RequestPending; };

            closeButton.Source = Shared.Images.SourceForImageName("btn_close.png");
            closeButton.MouseDown += (sender, args) => Close();


            // Update is greyed out at half opacity while a background login runs. RequestPending
            // later re-enables the button whenever it flips.
            var active = !Session.BackgroundLoginRunning;
            updateButton.IsEnabled = active;
            updateButton.Opacity = active ? 1 : 0.5;
            updateButton.Source = Shared.Images.SourceForImageName("btn_update.png");
            updateButton.MouseDown += (sender, args) =>
            {
                HandleUpdateButton();
            };

            updateLabel.IsEnabled = active;
            updateLabel.Opacity = active ? 1 : 0.5;
            updateLabel.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            updateLabel.FontSize = Shared.Dimensions.ButtonFontSize;
            updateLabel.Content = (updateLabel.Content as string).Localized();
            updateLabel.MouseDown += (sender, args) => HandleUpdateButton();

            contactButton.Source = Shared.Images.SourceForImageName("btn_contact.png");
            contactButton.MouseDown += (sender, args) => HandleContactButton();

            contactLabel.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            contactLabel.FontSize = Shared.Dimensions.ButtonFontSize;
            contactLabel.Content = (contactLabel.Content as string).Localized();
            contactLabel.MouseDown += (sender, args) => HandleContactButton();

            infoButton.Source = Shared.Images.SourceForImageName("btn_info.png");
            infoButton.MouseDown += (sender, args) => HandleInfoButton();

            infoLabel.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            infoLabel.FontSize = Shared.Dimensions.ButtonFontSize;
            infoLabel.Content = (infoLabel.Content as string).Localized();
            infoLabel.MouseDown += (sender, args) => HandleInfoButton();

            resultInfoText.FontSize = Shared.Dimensions.GeneralTextFontSize;

            logoutButton.SetupAsTextButton();
            // The same button becomes a login button when the current session is the default user.
            if (Session.LoggedInAsDefaultUser() && Shared.Config.LogoutYieldsDefaultUser)
            {
                logoutButton.Content = "LoginButtonTitle".Localized();
            }

            // When users may not log out, the button gets no handler and is hidden, though it
            // still takes its layout space.
            if (Shared.Config.UserCanLogout)
                logoutButton.MouseDown += (sender, args) => HandleLogoutButton();
            else
                logoutButton.Visibility = Visibility.Hidden;

            quitAppButton.SetupAsTextButton();
            quitAppButton.MouseDown += (sender, args) => Application.Current.Shutdown();

            updateCheckProgressBar.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();

            UpdateInfoColor = Shared.Colors.textColorPrimary;
            // Tick zero marks an unset date. Nullable lookups fall back to it, and any date equal
            // to it is shown as the no-data text.
            var defaultValue = new DateTime(0, DateTimeKind.Utc);

            // Unlike the two lookups below, this value is converted to local time before it is
            // compared and formatted.
            DateTime bestellfixUpdateLocalDate = Database.GetLastUpdateBestellfix().ToLocalTime();
            DateTime expertUpdateLocalDate = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastExpertUpdate) ?? defaultValue;
            DateTime updateLocalDate = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastUpdate) ?? defaultValue;
            string noData = "NoDataMessage".Localized();

            string formatString = "dd.MM.yyyy, HH:mm:ss";
            // Day-first, 24-hour format; a date equal to defaultValue shows the localized no-data
            // text instead.
            string staticMediaDataDate = updateLocalDate == defaultValue ? noData : updateLocalDate.ToString(formatString);
            string expertDataDate = expertUpdateLocalDate == defaultValue ? noData : expertUpdateLocalDate.ToString(formatString);
            string bestellfixDataDate = bestellfixUpdateLocalDate == defaultValue ? noData : bestellfixUpdateLocalDate.ToString(formatString);

            // The labels in this text are fixed and not localized; only the no-data text comes
            // from localization.
            updateInfoText.Text = String.Format("Version: {0}\nStand Mediathek: {1}\nStand Variantenfinder: {2}\nStand Bestellfix: {3}",
                Shared.Config.VersionToDisplayInUI, staticMediaDataDate, expertDataDate, bestellfixDataDate);
        }

        /// <summary>
        /// Ignored while an update request is pending, so the session cannot change under a running
        /// check.
        /// </summary>
        private void HandleLogoutButton()
        {
            if (RequestPending) return;

            // Default-user branch: after confirmation, the local database and user data
            // directories are deleted before a real login is offered.
            if (Session.LoggedInAsDefaultUser() && Shared.Config.LogoutYieldsDefaultUser)
            {
                var result = MessageBox.Show(this, "LoginAfterDefaultUserConfirmationText".Localized(), "LoginButtonTitle".Localized(),
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);

                if (result == MessageBoxResult.Yes)
                {
                    // Wiping happens before the tracking calls and before the login window, so the
                    // new user starts with no stored data.
                    Database.Clear();
                    FileSystem.DeleteUserDataDirectoriesWithContent();

                    UsageTracker.Provider.Track("Logout");
                    UsageTracker.Provider.Track("Internal_Wipe_Data",  new Dictionary<string, string>
                    {
                        {"reason", "login_after_default_user"}
                    });

                    // Owner is read before Close() so the login dialog can still be parented to it
                    // afterwards.
                    var owner = Owner;

                    Close();

                    MainWindow.Instance.ResetWebBrowser();

                    (new LoginWindow()).ShowDialog(owner);
                }
            }
            else
            {
                // Normal logout: the default answer is No, so dismissing the box leaves the
                // session untouched.
                var result = MessageBox.Show(this, "LogoutConfirmationText".Localized(), "LogoutButtonTitle".Localized(),
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);

                if (result == MessageBoxResult.Yes)
                {
                    var owner = Owner;

                    // The browser is reset only when the owner is the main window; other owners
                    // skip this.
                    var mainWindowOwner = owner as MainWindow;
                    if (mainWindowOwner != null)
                        mainWindowOwner.ResetWebBrowser();

                    // The session ends before the window closes, so the credential handling below
                    // runs on a logged-out session.
                    Session.Logout();

                    Close();


                    // Default credentials are copied only when the owner is the main window and
                    // the config makes logout fall back to the default user. In every other case
                    // the saved password is removed.
                    if (mainWindowOwner != null && Shared.Config.LogoutYieldsDefaultUser)
                        Session.CopyDefaultCredentialsIfAvailableAndNeeded();
                    else
                        Session.removeSavedPassword();

                    var loginWindow = new LoginWindow();
                    // With fallback to the default user, the login window signs in by itself,
                    // presumably with the copied default credentials.
                    if (Shared.Config.LogoutYieldsDefaultUser)
                        loginWindow.AutoLogin = true;

                    loginWindow.ShowDialog(owner);

                    // If the login dialog ends without a session, the owner is closed too.
                    if (Session.LoggedIn == false)
                    {
                        owner.Close();
                    }
                }
            }
        }

        private bool requestPending;

        /// <summary>
        /// Setting this toggles close, logout and update to half opacity and disabled. It also
        /// swaps the update label for the progress bar, so a single assignment locks or unlocks the
        /// whole dialog.
        /// </summary>
        private bool RequestPending
        {
            get { return requestPending; }
            set
            {
                requestPending = value;

                closeButton.Opacity = requestPending ? .5f : 1f;
                closeButton.IsEnabled = !requestPending;

                logoutButton.Opacity = requestPending ? .5f : 1f;
                logoutButton.IsEnabled = !requestPending;

                updateButton.Opacity = requestPending ? .5f : 1f;
                updateButton.IsEnabled = !requestPending;
                updateLabel.Visibility = requestPending ? Visibility.Hidden : Visibility.Visible;
                updateLabel.IsEnabled = !requestPending;
                updateCheckProgressBar.Visibility = requestPending ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private Color UpdateInfoColor { set { updateInfoText.Foreground = new SolidColorBrush(value); } }

        /// <summary>
        /// First stage of the update chain; later stages run only when this check reports
        /// NoUpdateAvailable or UpdateAvailable.
        /// </summary>
        private void HandleUpdateButton()
        {
            if (RequestPending) return;
            ResultMessage = null;
            // The lock is set before the request so a second click returns at the guard above.
            RequestPending = true;
            Communicator.CheckIfUpdateAvailable(result =>
            {
                // Cleared before any branch runs, so the Close() in the data-wipe branch is not
                // cancelled by the Closing handler.
                RequestPending = false;
                switch (result)
                {
                    case Communicator.UpdateCheckResult.ConnectionError:
                        ResultMessageColor = Shared.Colors.textColorError;
                        ResultMessage = "ConnectionErrorMessage".Localized();
                        break;

                    case Communicator.UpdateCheckResult.InternalError:
                        ResultMessageColor = Shared.Colors.textColorError;
                        ResultMessage = "InternalErrorMessage".Localized();
                        break;

                    case Communicator.UpdateCheckResult.NotAuthorized:
                        ResultMessageColor = Shared.Colors.textColorError;
                        ResultMessage = "WrongCredentialsErrorMessage".Localized();
                        break;

                    // Nothing new at this stage; the expert check still runs, with updateAnyway
                    // false.
                    case Communicator.UpdateCheckResult.NoUpdateAvailable:
                        Session.UpdateAvailable = false;
                        CheckExpertUpdate(false);
                        break;

                    // The server rejected this app version; a client update is offered if one
                    // exists, otherwise an unknown-error message is shown.
                    case Communicator.UpdateCheckResult.InvalidAppVersion:
                        ResultMessage = null;
                        Communicator.CheckIfClientUpdateAvailable(
                            (clientUpdateAvailableResult, downloadInfo, appUpdateWillWipeData) =>
                            {
                                if (clientUpdateAvailableResult == Communicator.ClientUpdateCheckResult.UpdateAvailable)
                                {
                                    var clientUpdateResult = MessageBox.Show(
                                        "ErrorInvalidAppVersionTitle".Localized(),
                                        "",
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Question);

                                    if (clientUpdateResult == MessageBoxResult.Yes)
                                    {
                                        // The download info is queued before UpdatingWindow opens
                                        // in client-update mode, which presumably works from that
                                        // queue.
                                        DownloadOperationList.Add(downloadInfo.Value);
                                        var updatingWindow = new UpdatingWindow { DownloadPurpose = UpdatingWindow.Purpose.UpdateClient };
                                        updatingWindow.ShowDialog(this);
                                    }
                                }
                                else
                                {
                                    ResultMessageColor = Shared.Colors.textColorError;
                                    ResultMessage = "UnknownErrorMessage".Localized();
                                }
                            });
                        break;
                    // The settings window closes first, and the wipe dialog is parented to the
                    // main window.
                    case Communicator.UpdateCheckResult.DataWipePending:
                        Close();
                        var pendingDataWipeWindow = new PendingDataWipeWindow();
                        pendingDataWipeWindow.ShowDialog(MainWindow.Instance);
                        break;
                    // Marks the session and forces the later stages to open UpdatingWindow even
                    // when they find nothing new.
                    case Communicator.UpdateCheckResult.UpdateAvailable:
                        Session.UpdateAvailable = true;
                        CheckExpertUpdate(true);
                        break;
                    default:
                        ResultMessageColor = Shared.Colors.textColorError;
                        ResultMessage = "UnknownErrorMessage".Localized();
                        break;
                }
            });
            // Tracked on every click that gets past the pending guard, whatever the outcome.
            UsageTracker.Provider.Track("Update");
        }

        /// <summary>
        /// Second stage. updateAnyway carries the first stage's UpdateAvailable result forward.
        /// Example: first stage NoUpdateAvailable (false) and expert UpdateAvailable give true for
        /// the last stage.
        /// </summary>
        private void CheckExpertUpdate(bool updateAnyway)
        {
            RequestPending = true;
            Communicator.ExpertCheckUpdate(resultEnum =>
            {
                // The result is applied through the application dispatcher because it touches
                // window controls.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    RequestPending = false;

                    Log.WriteLine("ExpertUpdate result: " + resultEnum);
                    bool updateExpertSuccessful = false;
                    if (resultEnum == Communicator.ExpertUpdateResult.ConnectionError)
                    {
                        ResultMessageColor = Shared.Colors.textColorError;
                        ResultMessage = "ConnectionErrorMessage".Localized();
                    }
                    else if (resultEnum == Communicator.ExpertUpdateResult.InternalError)
                    {
                        ResultMessageColor = Shared.Colors.textColorError;
                        ResultMessage = "InternalErrorMessage".Localized();
                    }
                    else if (resultEnum == Communicator.ExpertUpdateResult.NoUpdateAvailable ||
                             resultEnum == Communicator.ExpertUpdateResult.UpdateAvailable)
                    {
                        // Session.ExpertUpdateAvailable is only ever set true here, never reset to
                        // false.
                        if(resultEnum == Communicator.ExpertUpdateResult.UpdateAvailable)
                        {
                            Session.ExpertUpdateAvailable = true;
                            updateExpertSuccessful = true;
                        }
                        // OR-ing keeps a true from the first stage; an expert NoUpdateAvailable
                        // cannot cancel it.
                        updateAnyway = updateAnyway || updateExpertSuccessful; 
                        checkBestellfixUpdate(updateAnyway); 
                    }
                    else
                    {
                        ResultMessageColor = Shared.Colors.textColorError;
                        ResultMessage = "UnknownErrorMessage".Localized();
                    }
                }));
            });
        }

        /// <summary>
        /// Last stage: it decides between opening UpdatingWindow and showing a message, based on
        /// this check and updateAnyway.
        /// </summary>
        private void checkBestellfixUpdate(bool updateAnyway)
        {
            RequestPending = true;
            Communicator.BestellfixCheckUpdate(delegate(Communicator.BestellfixUpdateResult BestellfixCheckUpdateResultEnum, dynamic result)
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate()
                {
                    RequestPending = false;

                    Log.WriteLine("BestellfixUpdate result: " + BestellfixCheckUpdateResultEnum);

                    // Shared result handler. It runs directly for most results, or after
                    // assembleBestellfixUpdateData when this check reports UpdateAvailable.
                    var assembleBestellfixUpdateMessaging = new Action<Communicator.BestellfixUpdateResult>(bestellfixFileUpdateResultEnum =>
                    {
                        bool bestellfixFilesSuccessfullyUpdated = false;
                        if (bestellfixFileUpdateResultEnum == Communicator.BestellfixUpdateResult.ConnectionError)
                        {
                            ResultMessageColor = Shared.Colors.textColorError;
                            ResultMessage = "ConnectionErrorMessage".Localized();
                        }
                        else if (bestellfixFileUpdateResultEnum == Communicator.BestellfixUpdateResult.InternalError)
                        {
                            ResultMessageColor = Shared.Colors.textColorError;
                            ResultMessage = "InternalErrorMessage".Localized();
                        }
                        else if (bestellfixFileUpdateResultEnum == Communicator.BestellfixUpdateResult.NoUpdateAvailable ||
                                 bestellfixFileUpdateResultEnum == Communicator.BestellfixUpdateResult.Successful)
                        {
                            if(bestellfixFileUpdateResultEnum == Communicator.BestellfixUpdateResult.Successful)
                            {
                                Session.BestellfixUpdateAvailable = true;
                                bestellfixFilesSuccessfullyUpdated = true;
                            }

                            // Example: first two stages report nothing (updateAnyway false) and
                            // this one returns NoUpdateAvailable, so the not-available message is
                            // shown. With Successful, or with updateAnyway true, the update window
                            // path is taken.
                            if (bestellfixFilesSuccessfullyUpdated || updateAnyway)
                            {
                                // The update window is not shown here; it is handed to the main
                                // window, which opens it after this dialog closes and the start
                                // page loads.
                                MainWindow.Instance.NextDialogToOpen = new UpdatingWindow();
                                
                                Close();
                                MainWindow.Instance.NavigateToStartPage();
                            }
                            else
                            {
                                ResultMessageColor = Shared.Colors.textColorError;
                                ResultMessage = "UpdateNotAvailableMessage".Localized();
                            }
                        }
                        else
                        {
                            ResultMessageColor = Shared.Colors.textColorError;
                            ResultMessage = "UnknownErrorMessage".Localized();
                        }
                    });


                    // Only UpdateAvailable needs extra data assembled from the raw result before
                    // the handler gets a final result.
                    if (BestellfixCheckUpdateResultEnum ==
                        Communicator.BestellfixUpdateResult.UpdateAvailable)
                    {
                        Communicator.assembleBestellfixUpdateData(assembleBestellfixUpdateMessaging, result);
                    }
                    else
                    {
                        assembleBestellfixUpdateMessaging(BestellfixCheckUpdateResultEnum);
                    }
                }));
            });
        }

        /// <summary>
        /// Tracks the click, then opens the contact dialog.
        /// </summary>
        private void HandleContactButton()
        {
            UsageTracker.Provider.Track("Contact");
            this.OpenDialog<ContactWindow>();
        }

        /// <summary>
        /// Looks for an info page: a database-named file in the HTML folder first, then the
        /// configured static file.
        /// </summary>
        private void HandleInfoButton()
        {
            Log.WriteLine();

            // A missing database value leaves dynamicInfoFile null and falls through to the static
            // file.
            var dynamicInfoFileName = Database.GetGeneralReferenceValue<string>(GeneralValue.Key.DynamicImpressumFileName);
            FileInfo dynamicInfoFile = dynamicInfoFileName == null ? null
                : new FileInfo(Path.Combine(Shared.Config.HtmlFolderPath, dynamicInfoFileName));

            // The dynamic file must also exist on disk; a stale name falls back to the static
            // file.
            if (dynamicInfoFile != null && dynamicInfoFile.Exists)
            {
                Log.WriteLine("opening dynamic info file");
                UsageTracker.Provider.Track("Info");

                var infoWindow = new InfoWindow(dynamicInfoFile.FullName);
                infoWindow.ShowDialog(this);
            }
            else
            {
                // The static file name is used as given, without the HTML folder, so it resolves
                // relative to the working directory unless it is absolute.
                var staticInfoFile = new FileInfo(Shared.Config.InfoHtmlFileName);
                if (staticInfoFile.Exists)
                {
                    Log.WriteLine("opening static info file");
                    UsageTracker.Provider.Track("Info");

                    var infoWindow = new InfoWindow(staticInfoFile.FullName);
                    infoWindow.ShowDialog(this);
                }
                else
                {
                    // With neither file present, the click only writes a log line; no message is
                    // shown and nothing is tracked.
                    Log.WriteLine("could not find info file");
                }
            }
        }
    }
}
