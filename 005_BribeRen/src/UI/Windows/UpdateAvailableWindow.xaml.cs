/*
 * Announces that updates are available, naming the affected modules through a localized format
 * string. The Update button queues an UpdatingWindow as the main window's next dialog, closes this
 * window, then returns the main window to its start page. The Update Later button works only while
 * three update markers are present in the database and the session's forced delay has not expired.
 * Otherwise it is dimmed and left without a handler. A Closable flag blocks every close that does
 * not come from these buttons.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BribeRen.UI
{
    /// <summary>
    /// Interaction logic for UpdateAvailableWindow.xaml
    /// </summary>
    public partial class UpdateAvailableWindow : Window
    {
        public UpdateAvailableWindow()
        {
            InitializeComponent();
            FontFamily = Shared.Fonts.DefaultFontFamily;

            Background = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.windowColorBackground);
            Width = Shared.Dimensions.ModalWindowWidth;

            titleLabel.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorPrimary);
            titleLabel.Content = (titleLabel.Content as string).Localized();
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            messageLabel.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorSecondary);
            // The localized text is used as a format string, and the list of modules with updates
            // fills its {0} placeholder.
            messageLabel.Content = string.Format((messageLabel.Content as string).Localized(), Session.GetModulesWithUpdateAvailable());
            messageLabel.FontSize = Shared.Dimensions.GeneralTextFontSize;

            image.Source = Shared.Images.SourceForImageName("update_available@2x.png");

            SourceInitialized += (sender, args) =>
            {
                this.HideTitleButtons();
            };

            // Both buttons are wired, and the database is read, only once the window has loaded.
            Loaded += (sender, args) =>
            {
                updateButton.SetupAsTextButton();

                updateButton.MouseDown += (s, a) => StartUpdate();

                var mandatoryUpdateSince = Model.Database.GetGeneralNullableValue<DateTime>(Model.GeneralValue.Key.LastUpdate);
                var mandatoryExpertUpdateSince = Model.Database.GetGeneralNullableValue<DateTime>(Model.GeneralValue.Key.LastExpertUpdate);
                var bestellfixUpdatePresent = Model.Database.isBestellfixUpdatePresent();

                updateLaterButton.SetupAsTextButton();
                // Deferring the update is allowed only when both update dates are stored, a
                // Bestellfix update is present, and the forced delay has not expired. If any one
                // of these fails, the button gets no click handler.
                if (mandatoryUpdateSince != null && mandatoryExpertUpdateSince != null && bestellfixUpdatePresent && !Session.MandatoryUpdateForceDelayExpired)
                {
                    updateLaterButton.MouseDown += (s, a) => HandleUpdateLaterButton();
                }
                else
                {
                    // The button only looks disabled: it stays enabled but does nothing, because
                    // no handler was attached.
                    updateLaterButton.Opacity = 0.5;
                    updateLaterButton.Cursor = null;
                }
            };
        }

        void StartUpdate()
        {
            // The follow-up dialog is queued before this window closes.
            MainWindow.Instance.NextDialogToOpen = new UpdatingWindow();
            Closable = true;
            Close();
            MainWindow.Instance.NavigateToStartPage();
        }

        void HandleUpdateLaterButton()
        {
            MainWindow.Instance.NextDialogToOpen = null;
            // The tracked update type depends only on whether MandatoryUpdateAvailableSince is
            // stored. If it is stored, the type is "mandatory"; if not, it is "optional".
            var mandatoryUpdateSince = Model.Database.GetGeneralNullableValue<DateTime>(Model.GeneralValue.Key.MandatoryUpdateAvailableSince);
            var updateType = mandatoryUpdateSince != null ? "mandatory" : "optional";
            UsageTracking.UsageTracker.Provider.Track("Update_Later", new System.Collections.Generic.Dictionary<string, string> { { "update", updateType } });
            Closable = true;
            Close();
        }
        bool Closable { get; set; }

        /// <summary>
        /// Closing is cancelled unless a button handler set Closable first.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = !Closable;
        }
    }
}
