/*
 * Drives the login dialog: the constructor styles the controls, Window_Loaded wires input events
 * and pre-fills stored credentials, and Login sends the fields to Session.Login and branches on
 * the returned status. In foreground mode the window stays open, shows a busy state through the
 * Loading property and writes errors into errorTextBlock. In background mode the login action and
 * typed credentials are stored on MainWindow.Instance, this window closes at once, and errors are
 * shown in a fresh LoginWindow that receives its text through initialErrorMessage. On success an
 * update check runs first, then AfterLoginAction decides whether an AGB or update dialog must
 * follow. Connection and internal errors fall back to a local credential check.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Util;

using BribeRen.Model;
using BribeRen.Communication;

namespace BribeRen.UI
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Read only in Window_Loaded: when true and both fields are filled after credentials are
        /// loaded, login starts in background mode; foreground failures for wrong credentials or an
        /// unhandled status reset it to false.
        /// </summary>
        public bool AutoLogin {get; set;}
        /// <summary>
        /// Set to true only when a foreground connection or internal error is bridged by a matching
        /// local credential check; this window never reads it.
        /// </summary>
        public bool SkippingLogin {get; set;}
        /// <summary>
        /// When true, no login path calls NavigateToStartPage, so the caller keeps control of what
        /// the main window shows.
        /// </summary>
        public bool SkippingNavigation {get; set;}
        /// <summary>
        /// Invoked with the status at the end of each Session.Login callback, after the status
        /// branch and after BackgroundLoginRunning is cleared, not from inside the update-check
        /// callbacks.
        /// </summary>
        public Action<Communicator.LoginResultStatus> AfterLoginCallback { get; set; }

        /// <summary>
        /// Backing field for Loading; starts false, so the busy state is off until Loading is set.
        /// </summary>
        private bool _loading = false;
        /// <summary>
        /// Copied into the error text during Window_Loaded, so it must be set before the window is
        /// shown, as the error windows built in Login do through object initializers.
        /// </summary>
        public string initialErrorMessage = null;

        /// <summary>
        /// Wraps errorTextBlock.Text; writing null stores an empty string, which is how Login
        /// clears a previous error.
        /// </summary>
        private string loginErrorMessage
        {
            get
            {
                return errorTextBlock.Text;

            }

            set
            {
                errorTextBlock.Text = value != null ? value : String.Empty;
            }
        }

        /// <summary>
        /// Only applies shared fonts, colors, sizes and localized texts; event wiring waits for
        /// Window_Loaded, where the controls are fully loaded.
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();

            FontFamily = Shared.Fonts.DefaultFontFamily;
            Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();
            Width = Shared.Dimensions.ModalWindowWidth;
            logo.Source = Shared.Images.SourceForImageName("login_logo.png");

            welcomeLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;
            // The label's XAML content doubles as the localization key and is replaced by the
            // translated text; the placeholders and link buttons below follow the same pattern.
            welcomeLabel.Content = (welcomeLabel.Content as string).Localized();
            welcomeLabel.Foreground = Shared.Colors.strongColor.ToSolidColorBrush();

            userBox.Placeholder = userBox.Placeholder.Localized();
            userBox.PlaceholderColor = Shared.Colors.lightColor;
            userBox.TextColor = Shared.Colors.textColorSecondary;
            userBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
            userBox.SetBackgroundColor(Shared.Colors.inputTextFieldBackground);

            passwordBox.Placeholder = passwordBox.Placeholder.Localized();
            passwordBox.PlaceholderColor = Shared.Colors.lightColor;
            passwordBox.TextColor = Shared.Colors.textColorSecondary;
            passwordBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
            passwordBox.SetBackgroundColor(Shared.Colors.inputTextFieldBackground);



            errorTextBlock.Foreground = Shared.Colors.textColorError.ToSolidColorBrush();
            errorTextBlock.FontSize = Shared.Dimensions.GeneralTextFontSize;


            progressBar.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
        }



        /// <summary>
        /// Runs once per window: clears any queued follow-up dialog, wires the input handlers,
        /// fills the fields, then either starts a background login or leaves the form idle for
        /// manual entry.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Cleared so a dialog queued by an earlier login does not carry over; AfterLoginAction
            // sets it again when a follow-up is needed.
            MainWindow.Instance.NextDialogToOpen = null;

            loginButton.SetupAsTextButton();
            // Login is triggered on MouseDown rather than a click event, through the same
            // HandleLoginButton that Enter in the password box uses.
            loginButton.MouseDown += (o, args) => HandleLoginButton();

            userBox.GotFocus += (s, a) => userBox.textBox.SelectAll();
            passwordBox.GotFocus += (s, a) => passwordBox.textBox.SelectAll();

            // Enter in the user field only moves focus to the password field; Enter there submits.
            userBox.KeyDown += (o, args) =>
            {
                if (args.Key == Key.Enter)
                {
                    passwordBox.Focus();
                }
            };

            passwordBox.KeyDown += (o, args) =>
            {
                if (args.Key == Key.Enter)
                {
                    HandleLoginButton();
                }
            };

            passwordLostButton.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            passwordLostButton.FontSize = Shared.Dimensions.GeneralTextFontSize;
            passwordLostButton.Content = (passwordLostButton.Content as string).Localized();

            passwordLostButton.MouseDown += (o, args) => HandleResetPasswordButton();

            backupDataButton.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            backupDataButton.FontSize = Shared.Dimensions.GeneralTextFontSize;
            backupDataButton.Content = (backupDataButton.Content as string).Localized();

            backupDataButton.MouseDown += (o, args) => HandleBackupDataButton();

            // Shows an error handed in by the window that created this one, or clears the text
            // when none was given.
            loginErrorMessage = initialErrorMessage;


            // When logout returns to the default user, the fields start blank instead of showing
            // the default user's stored credentials, and Session is left untouched.
            if (Session.LoggedInAsDefaultUser() && Shared.Config.LogoutYieldsDefaultUser)
            {
                userBox.Text = "";
                passwordBox.Text = "";
            }
            else
            {
                string user, password, producerGuid, bestellfixToken;
                DateTime? bestellfixTokenExpiryDate;

                // The loaded values fill both the form and Session, so Session holds the stored
                // login even if the user never submits.
                Session.LoadCredentials(out user, out password, out producerGuid, out bestellfixToken, out bestellfixTokenExpiryDate);

                userBox.Text = user ?? String.Empty;
                passwordBox.Text = password ?? String.Empty;

                Session.BestellfixTokenExpiryDate = bestellfixTokenExpiryDate;
                Session.BestellfixToken = bestellfixToken;
                Session.ProducerGuid = producerGuid;
                Session.User = user;
                Session.Password = password;
            }

            // Automatic login needs both fields non-empty and always uses background mode, which
            // closes this window immediately.
            if (AutoLogin && !userBox.Text.IsNullOrEmpty() && !passwordBox.Text.IsNullOrEmpty())
            {
                Login(true);
            }
            else
            {
                // Goes through the property, not the field, so the controls become visible and
                // enabled for manual entry.
                Loading = false;
            }
        }



        /// <summary>
        /// Toggles the busy state: while true the progress bar shows and the login button, both
        /// text boxes and both link buttons are hidden or disabled; false reverses all of it.
        /// </summary>
        private bool Loading
        {
            get
            {
                return _loading;
            }

            set
            {
                _loading = value;

                progressBar.Visibility = _loading ? Visibility.Visible : Visibility.Hidden;


                loginButton.Visibility = !_loading ? Visibility.Visible : Visibility.Hidden;
                loginButton.IsEnabled = !_loading;

                userBox.IsEnabled = !_loading;
                passwordBox.IsEnabled = !_loading;

                //Special case if logoutYieldsDefaultUser is set
                if (Shared.Config.LogoutYieldsDefaultUser)
                {
                    // The credential boxes hide only while loading and only when the typed user
                    // equals the default user; for example, loading with default user "x" and "x"
                    // typed hides them, and setting Loading back to false shows them again.
                    string defaultUser = Session.DefaultUser();
                    bool isDefaultUser = _loading && defaultUser != null && defaultUser == userBox.Text;
                    userBox.Visibility = isDefaultUser ? Visibility.Hidden : Visibility.Visible;
                    passwordBox.Visibility = isDefaultUser ? Visibility.Hidden : Visibility.Visible;
                }

                passwordLostButton.IsEnabled = !_loading;
                passwordLostButton.Visibility = _loading ? Visibility.Hidden : Visibility.Visible;

                backupDataButton.IsEnabled = !_loading;
                backupDataButton.Visibility = _loading ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// inBackground false keeps this window open and reports errors inline; true closes it
        /// right away and reports errors through a new LoginWindow owned by MainWindow.Instance.
        /// </summary>
        private void Login(bool inBackground)
        {
            loginErrorMessage = null;
            // Entering the busy state first disables the inputs and makes HandleLoginButton refuse
            // a second submit while the request is pending.
            Loading = true;

            // Wrapped in an action so the foreground path can run it after the user-change check,
            // while the background path only stores it on MainWindow.Instance.
            Action loginAction = () =>
            {

                // The text boxes are read when the action runs, not when it is created.
                Session.Login(userBox.Text, passwordBox.Text, (Communicator.LoginResult result) =>
                {
                    // Every error branch prefers this server text and falls back to a localized
                    // default key only when it is null.
                    string humanErrorMessage = result.HumanMessage();
                    Communicator.LoginResultStatus loginStatus = result.loginResultStatus;

                    if (loginStatus == Communicator.LoginResultStatus.Successful)
                    {
                        // Only the foreground path navigates here; the background path already
                        // navigated before closing this window.
                        if (!inBackground)
                        {
                            MainWindow owner = this.Owner as MainWindow;

                            if (owner != null && !SkippingNavigation)
                            {
                                owner.NavigateToStartPage(null);
                            }
                        }

                        // The update check's callback decides whether an update dialog is offered,
                        // and only then runs AfterLoginAction.
                        Communicator.CheckIfClientUpdateAvailable((clientUpdateAvailableResult, downloadInfo, appUpdateWillWipeData) =>
                        {
                            if (!inBackground)
                            {
                                // In background mode the window is already closed, so the busy
                                // state is left as it is.
                                Loading = false;
                            }

                            if (clientUpdateAvailableResult == Communicator.ClientUpdateCheckResult.UpdateAvailable)
                            {
                                string title = "ClientUpdateAvailableDialogTitle".Localized();
                                string message = "ClientUpdateAvailableDialogMessage".Localized();

                                // Only an explicit true appends the data-wipe warning, separated
                                // by a blank line.
                                if (appUpdateWillWipeData == true)
                                {
                                    message += Environment.NewLine + Environment.NewLine + "ClientUpdateAvailableDialogMessageWipeAddition".Localized();
                                }

                                MessageBoxResult clientUpdateResult = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question);

                                if (clientUpdateResult == MessageBoxResult.Yes)
                                {
                                    // Cleared first so the client download is the only queued
                                    // operation when UpdatingWindow opens.
                                    DownloadOperationList.Clear();
                                    DownloadOperationList.Add(downloadInfo.Value);

                                    UpdatingWindow update = new UpdatingWindow() { DownloadPurpose = UpdatingWindow.Purpose.UpdateClient };

                                    // In background mode this window has closed, so the main
                                    // window becomes the update dialog's owner.
                                    if (inBackground)
                                    {
                                        update.ShowDialog(MainWindow.Instance);
                                    }
                                    else
                                    {
                                        update.ShowDialog(this);
                                    }
                                }
                            }

                            // Runs whether the update was offered, accepted or declined, and also
                            // when none is available.
                            AfterLoginAction(inBackground);

                        });
                    }
                    else if (loginStatus == Communicator.LoginResultStatus.DataWipePending)
                    {
                        // Created before this window closes, then shown modally on the main
                        // window.
                        var pendingDataWipeWindow = new PendingDataWipeWindow();
                        Loading = false;
                        this.Close();
                        pendingDataWipeWindow.ShowDialog(MainWindow.Instance);
                    }
                    else if (loginStatus == Communicator.LoginResultStatus.InvalidAppVersion)
                    {
                        // Used as the update prompt's text when an update exists, so the server's
                        // reason is shown as the question.
                        string message = humanErrorMessage != null ? humanErrorMessage : "ErrorInvalidAppVersionTitle".Localized();

                        if (!inBackground)
                        {
                            MainWindow owner = this.Owner as MainWindow;

                            if (owner != null && !SkippingNavigation)
                            {
                                owner.NavigateToStartPage(null);
                            }
                        }

                        // Same navigation and update check as the success path, but
                        // AfterLoginAction is never called; without an available update the error
                        // is reported instead.
                        Communicator.CheckIfClientUpdateAvailable((clientUpdateAvailableResult, downloadInfo, appUpdateWillWipeData) =>
                        {
                            if (!inBackground)
                            {
                                Loading = false;
                            }

                            if (clientUpdateAvailableResult == Communicator.ClientUpdateCheckResult.UpdateAvailable)
                            {
                                MessageBoxResult clientUpdateResult = MessageBox.Show(message, "", MessageBoxButton.YesNo, MessageBoxImage.Question);

                                if (clientUpdateResult == MessageBoxResult.Yes)
                                {
                                    DownloadOperationList.Add(downloadInfo.Value);

                                    UpdatingWindow update = new UpdatingWindow() { DownloadPurpose = UpdatingWindow.Purpose.UpdateClient };

                                    if (inBackground)
                                    {
                                        update.ShowDialog(MainWindow.Instance);
                                    }
                                    else
                                    {
                                        update.ShowDialog(this);
                                    }

                                }
                            }
                            else
                            {
                                if (inBackground)
                                {
                                    // The error window starts with AutoLogin off so it does not
                                    // log in again on load, and receives the message through
                                    // initialErrorMessage.
                                    LoginWindow errorWindow = new LoginWindow()
                                    {
                                        AutoLogin = false,
                                        Loading = false,
                                        initialErrorMessage = humanErrorMessage != null ? humanErrorMessage : "UnknownErrorMessage".Localized(),
                                    };
                                    errorWindow.ShowDialog(MainWindow.Instance);
                                }
                                else
                                {
                                    loginErrorMessage = humanErrorMessage != null ? humanErrorMessage : "UnknownErrorMessage".Localized();
                                }
                            }
                        });
                    }
                    else if (loginStatus == Communicator.LoginResultStatus.MultipleProducers)
                    {
                        // Producer selection opens on this window's owner, which background mode
                        // cannot use, so the status is only logged there.
                        if (inBackground)
                        {
                            Log.WriteLine("MultipleProducers. Opening ProducerSelectionWindow from background login is not possible.");
                        }
                        else
                        {
                            // After the selection dialog returns, the busy state is reset and the
                            // same fields are sent again in the foreground.
                            this.Owner.OpenDialog<ProducerSelectionWindow>();
                            Loading = false;
                            Login(false);
                        }
                    }
                    else if(loginStatus == Communicator.LoginResultStatus.NotAuthorized)
                    {
                        if (inBackground)
                        {
                            LoginWindow errorWindow = new LoginWindow()
                            {
                                AutoLogin = false,
                                Loading = false,
                                initialErrorMessage = humanErrorMessage != null ? humanErrorMessage : "WrongCredentialsErrorMessage".Localized(),
                            };
                            errorWindow.ShowDialog(MainWindow.Instance);
                        }
                        else
                        {
                            loginErrorMessage = humanErrorMessage != null ? humanErrorMessage : "WrongCredentialsErrorMessage".Localized();
                            // Cleared so the failed credentials are not retried automatically.
                            AutoLogin = false;
                            Loading = false;
                        }
                    }
                    else if (loginStatus == Communicator.LoginResultStatus.ConnectionError || loginStatus == Communicator.LoginResultStatus.InternalError)
                    {
                        if (inBackground)
                        {
                            // The background credentials come from MainWindow.Instance because
                            // this window's boxes belong to a closed window; the stored copies are
                            // blanked right after being read.
                            string user = MainWindow.Instance.backgroundLoginUser;
                            string pw = MainWindow.Instance.backgroundLoginPassword;
                            MainWindow.Instance.backgroundLoginUser = "";
                            MainWindow.Instance.backgroundLoginPassword = "";

                            string passwordHashed;

                            // On a local match the session is marked logged in with the hash
                            // returned by the check, and no error is shown.
                            if (Session.CheckCredentialsLocally(user, pw, out passwordHashed))
                            {
                                Session.setUserLoggedIn(user, pw, passwordHashed);
                            }
                            else
                            {
                                string message = humanErrorMessage;

                                // Connection and internal errors differ only in their fallback
                                // message key.
                                if (loginStatus == Communicator.LoginResultStatus.ConnectionError)
                                {
                                    message = humanErrorMessage != null ? humanErrorMessage : "ConnectionErrorMessage".Localized();
                                }
                                else
                                {
                                    message = humanErrorMessage != null ? humanErrorMessage : "InternalErrorMessage".Localized();
                                }

                                LoginWindow errorWindow = new LoginWindow()
                                {
                                    AutoLogin = false,
                                    Loading = false,
                                    initialErrorMessage = message,
                                };
                                errorWindow.ShowDialog(MainWindow.Instance);
                            }
                        }
                        else
                        {
                            string user = userBox.Text;
                            string pw = passwordBox.Text;
                            string passwordHashed;

                            if (Session.CheckCredentialsLocally(user, pw, out passwordHashed))
                            {
                                // The offline login marks SkippingLogin and closes the window
                                // before the owner navigates to the start page.
                                SkippingLogin = true;
                                Session.setUserLoggedIn(user, pw, passwordHashed);

                                this.Close();

                                MainWindow owner = this.Owner as MainWindow;

                                if (owner != null && !SkippingNavigation)
                                {
                                    owner.NavigateToStartPage(null);
                                }
                            }
                            else
                            {
                                if (loginStatus == Communicator.LoginResultStatus.ConnectionError)
                                {
                                    loginErrorMessage = humanErrorMessage != null ? humanErrorMessage : "ConnectionErrorMessage".Localized();
                                }
                                else
                                {
                                    loginErrorMessage = humanErrorMessage != null ? humanErrorMessage : "InternalErrorMessage".Localized();
                                }

                                // On a failed local check the inputs are re-enabled so the user
                                // can correct the credentials.
                                Loading = false;
                            }
                        }
                    }
                    else
                    {
                        if (inBackground)
                        {
                            string message = humanErrorMessage != null ? humanErrorMessage : "UnknownErrorMessage".Localized();

                            LoginWindow errorWindow = new LoginWindow()
                            {
                                AutoLogin = false,
                                Loading = false,
                                initialErrorMessage = message,
                            };
                            errorWindow.ShowDialog(MainWindow.Instance);
                        }
                        else
                        {
                            string message = humanErrorMessage != null ? humanErrorMessage : "UnknownErrorMessage".Localized();
                            loginErrorMessage = message;
                            AutoLogin = false;
                            Loading = false;
                        }
                    }

                    // Cleared after every status, including foreground logins that never set it.
                    Session.BackgroundLoginRunning = false;

                    if (AfterLoginCallback != null)
                    {
                        AfterLoginCallback(loginStatus);
                    }
                });
            };


            if (inBackground)
            {
                // The flag stays true until the stored action's callback clears it; the action is
                // not invoked here.
                Session.BackgroundLoginRunning = true;

                MainWindow.Instance.backgroundLoginAction = loginAction;
                MainWindow.Instance.backgroundLoginUser = userBox.Text;
                MainWindow.Instance.backgroundLoginPassword = passwordBox.Text;

                // Navigation happens before the window closes, so the main window shows the start
                // page while the login is pending.
                if (!SkippingNavigation)
                {
                    MainWindow.Instance.NavigateToStartPage(null);
                }
                this.Close();
            }
            else
            {
                // A foreground login discards any stored background action.
                MainWindow.Instance.backgroundLoginAction = null;

                // When Session.CheckPreviousUserPresent returns true for the typed credentials the
                // user must confirm; Yes resets user data via resetUserData(true) before sending,
                // while No, the default button, ends the busy state without sending anything.
                if (Session.CheckPreviousUserPresent(userBox.Text, passwordBox.Text))
                {
                    MessageBoxResult result = MessageBox.Show(this, "UserChangeConfirmationText".Localized(), "UserChangeConfirmationTitle".Localized(), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);

                    if (result == MessageBoxResult.Yes)
                    {
                        Session.resetUserData(true);
                        loginAction();
                    }
                    else
                    {
                        Loading = false;
                    }
                }
                else
                {
                    loginAction();
                }
            }
        }

        /// <summary>
        /// Decides follow-up dialogs: a minimum update is required when any of the three update
        /// flags is set or any of the three local update markers is missing; for example,
        /// LastUpdate present but LastExpertUpdate absent gives true even with all flags false. AGB
        /// confirmation takes precedence and, when an update is also required, AGBWindow gets an
        /// UpdateAvailableWindow as WindowToOpenOnAccept.
        /// </summary>
        private void AfterLoginAction(bool fromBackground)
        {
            bool database_lastUpdateTimeStamp_greaterThan0 = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastUpdate).HasValue;
            bool database_lastExpertUpdateTimeStamp_greaterThan0 = Database.GetGeneralNullableValue<DateTime>(GeneralValue.Key.LastExpertUpdate).HasValue;
            bool database_lastBestellfixUpdateTimeStamp_greaterThan0 = Database.isBestellfixUpdatePresent();
            bool minimumUpdateRequired = (Session.UpdateAvailable || Session.ExpertUpdateAvailable || Session.BestellfixUpdateAvailable || !database_lastUpdateTimeStamp_greaterThan0 || !database_lastExpertUpdateTimeStamp_greaterThan0 || !database_lastBestellfixUpdateTimeStamp_greaterThan0);

            bool agbToConfirm = AGBManager.GetAGBToConfirm().Count > 0;

            if (minimumUpdateRequired)
            {
                if(agbToConfirm)
                {
                    AGBWindow agbWindow = new AGBWindow();
                    agbWindow.WindowToOpenOnAccept = new UpdateAvailableWindow();

                    // Background: the dialog is shown modally on the main window, then
                    // MainWindow.OpenNextDialog runs; foreground: the dialog is queued in
                    // NextDialogToOpen and this window closes.
                    if (fromBackground)
                    {
                        agbWindow.ShowDialog(MainWindow.Instance);
                        MainWindow.Instance.OpenNextDialog();
                    }
                    else
                    {
                        MainWindow.Instance.NextDialogToOpen = agbWindow;
                        Close();
                    }
                }
                else
                {
                    UpdateAvailableWindow updateAvailableWindow = new UpdateAvailableWindow();

                    if (fromBackground)
                    {
                        updateAvailableWindow.ShowDialog(MainWindow.Instance);
                        MainWindow.Instance.OpenNextDialog();
                    }
                    else
                    {
                        MainWindow.Instance.NextDialogToOpen = updateAvailableWindow;
                        Close();
                    }
                }
            }
            else
            {
                if (agbToConfirm)
                {
                    AGBWindow agbWindow = new AGBWindow();

                    if (fromBackground)
                    {
                        agbWindow.ShowDialog(MainWindow.Instance);
                        MainWindow.Instance.OpenNextDialog();
                    }
                    else
                    {
                        MainWindow.Instance.NextDialogToOpen = agbWindow;
                        Close();
                    }
                }
                else
                {
                    // Nothing needs to follow, so the queue is cleared; in background mode the
                    // window is already closed, so Close runs only in the foreground.
                    MainWindow.Instance.NextDialogToOpen = null;

                    if (!fromBackground)
                    {
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Both fields are checked independently so both flash when both are empty; the user box
        /// also counts as empty while its placeholder is active, the password box only on an empty
        /// string, and no login starts while Loading is true.
        /// </summary>
        private void HandleLoginButton()
        {
            bool userFieldEmpty = String.IsNullOrEmpty(userBox.Text) || userBox.PlaceholderActive();
            bool passwordFieldEmpty = String.IsNullOrEmpty(passwordBox.Text);

            if (userFieldEmpty)
            {
                userBox.Flash(true);
            }

            if (passwordFieldEmpty)
            {
                passwordBox.Flash(true);
            }

            if (!userFieldEmpty && !passwordFieldEmpty && !Loading)
                Login(false);
        }

        /// <summary>
        /// Needs a user name: with none the user box flashes, otherwise the event is tracked and a
        /// reset window opens owned by this window with the typed name.
        /// </summary>
        private void HandleResetPasswordButton()
        {
            bool userFieldEmpty = String.IsNullOrEmpty(userBox.Text) || userBox.PlaceholderActive();

            if (userFieldEmpty)
            {
                userBox.Flash(false);
            }
            else
            {
                UsageTracking.UsageTracker.Provider.Track("Lost_Password", null);
                PasswordResetWindow resetWindow = new PasswordResetWindow();
                resetWindow.UserName = userBox.Text;
                resetWindow.ShowDialog(this);
            }
        }

        /// <summary>
        /// Same gate as the password reset: an empty user box flashes, otherwise the event is
        /// tracked and BackupDataWindow opens owned by this window with the typed name.
        /// </summary>
        private void HandleBackupDataButton()
        {
            bool userFieldEmpty = String.IsNullOrEmpty(userBox.Text) || userBox.PlaceholderActive();

            if (userFieldEmpty)
            {
                userBox.Flash(false);
            }
            else
            {
                UsageTracking.UsageTracker.Provider.Track("Backup_Data", null);
                BackupDataWindow backupWindow = new BackupDataWindow();
                backupWindow.UserName = userBox.Text;
                backupWindow.ShowDialog(this);
            }
        }
    }
}
