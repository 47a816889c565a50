/*
 * Modal dialog that asks the server to reset the password of UserName. It shows a progress bar
 * while the request runs and a localized message when the request fails. The constructor styles
 * and localizes the controls, Window_Loaded wires up the buttons and puts the user name into the
 * message, and Proceed sends the request and handles its result. The Loading property is the
 * single switch that swaps the buttons for the progress bar, and through the Closing handler it
 * keeps the window open while a request is pending.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Util;
using System.Windows.Threading;
using BribeRen.Communication;

namespace BribeRen.UI
{
	/// <summary>
	/// Interaction logic for PasswordResetWindow.xaml
	/// </summary>
	public partial class PasswordResetWindow : Window
	{
		/// <summary>
		/// Backing field for Loading, which the Closing handler also reads to veto closing while a
		/// request is in flight.
		/// </summary>
		private bool _loading = false;
		private string ErrorMessage {
			get { 
				return errorMessageTextBox.Text;
			}
			set { 
				errorMessageTextBox.Text = value ?? string.Empty;
			}
		}

		public string UserName { get; set; }

		public PasswordResetWindow ()
		{
			InitializeComponent ();
			FontFamily = Shared.Fonts.DefaultFontFamily;
			Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();

			titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush ();
			titleLabel.Content = StringLocalization.Localized(titleLabel.Content as string);
			titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

			messageTextBox.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush ();
			messageTextBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
			messageTextBox.Text = StringLocalization.Localized (messageTextBox.Text);

			errorMessageTextBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
			errorMessageTextBox.Foreground = Shared.Colors.textColorError.ToSolidColorBrush();

			progressBar.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush ();

			SourceInitialized += (sender, e) => {
				this.HideTitleButtons();
			};
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Clearing through the setter stores an empty string, never null.
			ErrorMessage = null;
			Loading = false;

			cancelButton.SetupAsTextButton ();
			cancelButton.MouseDown += (o, args) => { Close (); };

			proceedButton.SetupAsTextButton ();
			proceedButton.MouseDown += (o, args) => { Proceed (); };

			Closing += (o, args) => {
				args.Cancel = Loading;
			};

			// The localized message is a format string whose {0} receives UserName, so UserName
			// must be set before the window loads. The constructor has already localized the text
			// by this point.
			messageTextBox.Text = string.Format (messageTextBox.Text, UserName);
		}

		private void Proceed ()
		{
			Loading = true;
			ErrorMessage = null;

			Communicator.ResetPassword(UserName, result => {
				// Loading is reset before Close; otherwise the Closing handler would cancel the
				// close after a successful reset.
				Loading = false;
				if(result == Communicator.PasswordResetResult.Successful) {
					Close();
				}

				else if(result == Communicator.PasswordResetResult.UserNotFound) {
					ErrorMessage = StringLocalization.Localized("UserNotFoundErrorMessage");
				}

				else if(result == Communicator.PasswordResetResult.InternalError) {
					ErrorMessage = StringLocalization.Localized("InternalErrorMessage");
				}

				else if(result == Communicator.PasswordResetResult.ConnectionError) {
					ErrorMessage = StringLocalization.Localized("ConnectionErrorMessage");
				}

				else {
					ErrorMessage = StringLocalization.Localized("UnknownErrorMessage");
				}
			});
		}

		private bool Loading {
			get {
				return _loading;
			}
			set {
				_loading = value;
				progressBar.Visibility = _loading ? Visibility.Visible : Visibility.Hidden;
				proceedButton.Visibility = (! _loading) ? Visibility.Visible : Visibility.Hidden;
				proceedButton.IsEnabled = ! _loading;
				cancelButton.Visibility = (! _loading) ? Visibility.Visible : Visibility.Hidden;
				cancelButton.IsEnabled = ! _loading;
			}
		}

	}
}
