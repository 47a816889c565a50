/*
 * Shows a modal notice listing which data modules are scheduled to be wiped, and on confirmation
 * resets the local user data and hands over to the login window. The window refuses every close
 * request until the login callback sets Closable, so the user leaves it only by confirming and
 * going through login. Loading swaps the confirm button for the progress bar once confirmation
 * starts.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Util;
using System.Windows.Media;

namespace BribeRen.UI
{
    /// <summary>
    /// Interaktionslogik für PendingDataWipeWindow.xaml
    /// </summary>
    public partial class PendingDataWipeWindow : Window
	{
        private bool _loading = false;

        public PendingDataWipeWindow()
        {
            InitializeComponent();
            this.FontFamily = Shared.Fonts.DefaultFontFamily;

            Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();
            Width = Shared.Dimensions.ModalWindowWidth;
            
            titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            titleLabel.Content = (titleLabel.Content as string).Localized();
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            messageTextBlock.FontSize = Shared.Dimensions.GeneralTextFontSize;
            messageTextBlock.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            // The localized message is a format string whose {0} receives the newline-separated
            // module list built by dataWipeMessage.
            messageTextBlock.Text = string.Format(messageTextBlock.Text.Localized(), dataWipeMessage());

            SourceInitialized += (sender, e) =>
            {
                this.HideTitleButtons();
            };

            progressBar.Visibility = System.Windows.Visibility.Hidden;
            progressBar.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            confirmButton.SetupAsTextButton();
            confirmButton.MouseDown += (s, e) =>
            {
                // The progress bar is shown and the user data reset before the login window opens.
                // The callback ignores the login status and closes this window whatever the
                // result.
                Loading = true;
                Session.resetUserData(false);
                Action<Communication.Communicator.LoginResultStatus> loginResultCallback = (resultStatus) =>
                {
                    Closable = true;
                    Close();
                };
                MainWindow.Instance.ShowLoginWindow(true, true, loginResultCallback);
            };
        }

        /// <summary>
        /// False by default, so OnClosing blocks closing until the login callback sets it.
        /// </summary>
        private bool Closable { get; set; }

        private bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                progressBar.Visibility = _loading ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                confirmButton.Visibility = !_loading ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                confirmButton.IsEnabled = !_loading;
            }
        }

        /// <summary>
        /// Cancel is set after the base call, so it overrides whatever the Closing handlers
        /// decided.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            e.Cancel = !Closable;
        }

        /// <summary>
        /// Collects the localized titles of the modules whose wipe flag is set, one per line, and
        /// trims the trailing newline. With only the Mediathek and Expert flags set, the result is
        /// those two titles joined by a single newline; with no flags set, it is empty. The titles
        /// are dictionary keys, so two titles that localize to the same text would throw when the
        /// dictionary is built.
        /// </summary>
        private string dataWipeMessage()
        {
            var modulesWithWipeFlag = new Dictionary<string, bool>{
                {"MediathekTitle".Localized(), Session.wipeMediathek},
                {"ExpertTitle".Localized(), Session.wipeExpert},
                {"BestellfixTitle".Localized(), Session.wipeBestellfix},
                {"BestellfixOrderTitle".Localized(), Session.wipeBestellfixOrders},
            };

            string modulesMessage = "";
            modulesWithWipeFlag.ForEach(keyValuePair =>
            {
                if (keyValuePair.Value)
                {
                    modulesMessage += keyValuePair.Key;
                    modulesMessage += "\n";
                }
            });
            return modulesMessage.TrimEnd('\n');
        }
	}
}
