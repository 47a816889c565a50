/*
 * Runs a modal dialog that offers to back up the data of the user named in UserName and reports
 * the outcome. The constructor only styles and localizes the XAML controls. Window_Loaded wires
 * the buttons and fills the user name into the localized message, so UserName has to be set before
 * the window loads. Proceed hands the request to Communicator.BackupData, and its callback turns
 * the result into either the finished layout or an error text. The Loading property ties the
 * progress bar, both buttons and the Closing handler together, so the dialog cannot be dismissed
 * while a request is pending.
 */
using System.Windows;
using Util;

namespace BribeRen.UI
{
    /// <summary>
    /// Interaktionslogik für BackupDataWindow.xaml
    /// </summary>
    public partial class BackupDataWindow : Window
	{
        /// <summary>
        /// Shown in the message and passed to the backup request; it is read only when the window
        /// loads and when proceeding.
        /// </summary>
        public string UserName {get; set;}

        private bool _loading = false;

        /// <summary>
        /// The error text lives in the error text box itself; assigning null clears the box instead
        /// of storing null.
        /// </summary>
        private string ErrorMessage
        {
            get { return errorMessageTextBox.Text; }
            set { errorMessageTextBox.Text = value ?? string.Empty; }
        }

        public BackupDataWindow()
        {
            InitializeComponent();
            this.FontFamily = Shared.Fonts.DefaultFontFamily;

            Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();
            
            titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            titleLabel.Content = (titleLabel.Content as string).Localized();
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            messageTextBox.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            messageTextBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
            messageTextBox.Text = messageTextBox.Text.Localized();

            errorMessageTextBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
            errorMessageTextBox.Foreground = Shared.Colors.textColorError.ToSolidColorBrush();
            
            progressBar.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();

            // The title buttons are hidden through HideTitleButtons once the native window exists,
            // because SourceInitialized is the first point where a window handle is available.
            SourceInitialized += (sender, e) =>
            {
                this.HideTitleButtons();
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ErrorMessage = null;
            Loading = false;

            cancelButton.SetupAsTextButton();
            cancelButton.MouseDown += (o, args) =>
            {
                Close();
            };

            proceedButton.SetupAsTextButton();
            proceedButton.MouseDown += (o, args) =>
            {
                Proceed();
            };

            // Cancelling the close while Loading is true keeps the window open until the backup
            // callback resets the flag.
            Closing += (o, args) =>
            {
                args.Cancel = Loading;
            };

            // The localized text is used as a format string whose {0} receives UserName. This is
            // done here rather than in the constructor because UserName is assigned after
            // construction.
            messageTextBox.Text = string.Format(messageTextBox.Text, UserName);
        }

        /// <summary>
        /// Switches to the finished state: the cancel button becomes a close button and proceed
        /// stays hidden, so the backup cannot be started again from this dialog.
        /// </summary>
        private void onSuccess()
        {
            errorMessageTextBox.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            cancelButton.Content = "CloseButtonTitle".Localized();
            proceedButton.Visibility = Visibility.Hidden;
        }

        private void Proceed()
        {
            Loading = true;
            ErrorMessage = null;

            // Loading must be cleared first in the callback, because that makes proceed visible
            // again and onSuccess then hides it.
            Communication.Communicator.BackupData(UserName, (result, statusMessage) =>
            {
                Loading = false;

                if (result == Communication.Communicator.DataBackupResult.Successful)
                {
                    onSuccess();
                    return;
                }
                else if (statusMessage != null)
                {
                    // A status message supplied with a failed result takes precedence over the
                    // generic localized messages below.
                    ErrorMessage = statusMessage;
                    return;
                }

                // Without a status message, each known failure result maps to its own localized
                // text, and any other value falls through to the unknown-error text.
                if (result == Communication.Communicator.DataBackupResult.UserNotFound)
                {
                    ErrorMessage = "UserNotFoundErrorMessage".Localized();
                }
                else if (result == Communication.Communicator.DataBackupResult.AlreadyInProgress)
                {
                    // The AlreadyInProgress text is a format string that receives the user name.
                    ErrorMessage = string.Format("AlreadyInProgressErrorMessage".Localized(), UserName);
                }
                else if (result == Communication.Communicator.DataBackupResult.InternalError)
                {
                    ErrorMessage = "InternalErrorMessage".Localized();
                }
                else if (result == Communication.Communicator.DataBackupResult.ConnectionError)
                {
                    ErrorMessage = "ConnectionErrorMessage".Localized();
                }
                else
                {
                    ErrorMessage = "UnknownErrorMessage".Localized();
                }
            });
        }

        /// <summary>
        /// While true, the progress bar shows and both buttons are hidden and disabled; false
        /// restores the buttons and hides the progress bar.
        /// </summary>
        private bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                progressBar.Visibility = _loading ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                proceedButton.Visibility = !_loading ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                proceedButton.IsEnabled = !_loading;
                cancelButton.Visibility = !_loading ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                cancelButton.IsEnabled = !_loading;
            }
        }
    }
}
