/*
 * Shows the imprint, and optionally privacy and terms pages, as local HTML files in an embedded
 * Awesomium web control inside a styled modal window. The constructor applies shared fonts, colors
 * and images, then fills a combo box with one entry per available page; its selection handler maps
 * each entry's Tag to a file path and navigates the browser there. The privacy and terms paths
 * come from database reference values joined to the configured HTML folder, and their entries are
 * only offered when a value exists. Closing the window clears the main window's pending dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BribeRen.Model;
using Util;
using Awesomium.Core;

namespace BribeRen.UI {
    public partial class InfoWindow : Window {

        /// <summary>
        /// Absolute path of the imprint page, shown first and whenever the "Imprint" entry is
        /// selected.
        /// </summary>
        public string impressumHtmlFilePath;

        private Awesomium.Windows.Controls.WebControl browser = new Awesomium.Windows.Controls.WebControl();

        public InfoWindow(string impressumHtmlFilePath) {
            InitializeComponent();

            this.impressumHtmlFilePath = impressumHtmlFilePath;

            this.FontFamily = Shared.Fonts.DefaultFontFamily;

            this.Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();

            contentArea.Stroke = Shared.Colors.lightColor.ToSolidColorBrush();

            titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();

            // The label's XAML text acts as the localization key.
            titleLabel.Content = (titleLabel.Content as string).Localized();
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            closeButton.Source = Shared.Images.SourceForImageName("btn_close.png");
            closeButton.MouseDown += (o, mea) => {
                this.Close();
            };
            // SourceInitialized fires once the native window exists, so the title-bar buttons are
            // hidden only at that point.
            this.SourceInitialized += delegate {
                this.HideTitleButtons(iconButton: true, minimizeButton: true, maximizeButton: true, closeButton: true);
            };
            this.Closing += delegate(object sender, System.ComponentModel.CancelEventArgs args) {
                MainWindow.Instance.NextDialogToOpen = null;
            };

            versionLabel.FontSize = Shared.Dimensions.GeneralTextFontSize;
            versionLabel.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
            versionLabel.Content = Shared.Config.VersionToDisplayInUI;

            // Read once here, because each property getter queries the database; the selection
            // handler below closes over these locals.
            var privacyFilePath = PrivacyFilePath;
            var agbFilePath = TermsOfUseFilePath;

            comboBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
            comboBox.Items.Add(new ComboBoxItem {
                Content = "Imprint".Localized(),
                Tag = "Imprint"
            });
            if (privacyFilePath != null) {
                comboBox.Items.Add(new ComboBoxItem {
                    Content = "PrivacyNote".Localized(),
                    Tag = "PrivacyNote"
                });
            }
            if (agbFilePath != null) {
                comboBox.Items.Add(new ComboBoxItem {
                    Content = "AGB".Localized(),
                    Tag = "AGB"
                });
            }
            if (comboBox.Items.Count > 0) {
                comboBox.SelectedIndex = 0;
            }
            // With only the imprint entry there is nothing to switch to, so the combo box is
            // hidden.
            if (comboBox.Items.Count < 2) {
                comboBox.Visibility = System.Windows.Visibility.Hidden;
            }
            // Attached after SelectedIndex is set, so the initial selection does not navigate;
            // SetupWebView loads the imprint instead.
            comboBox.SelectionChanged += delegate(object sender, SelectionChangedEventArgs args) {
                var comboBoxItem = comboBox.SelectedItem as ComboBoxItem;
                if (comboBoxItem != null) {
                    if (((string)comboBoxItem.Tag) == "Imprint") {
                        NavigateTo(impressumHtmlFilePath);
                    }
                    else if (((string)comboBoxItem.Tag) == "PrivacyNote") {
                        NavigateTo(privacyFilePath);
                    }
                    else if (((string)comboBoxItem.Tag) == "AGB") {
                        NavigateTo(agbFilePath);
                    }
                }
            };

            SetupWebView();
        }

        private string PrivacyFilePath {
            get {
                // For example, a stored value "privacy.html" yields that name combined with
                // HtmlFolderPath; an empty or whitespace value yields null and hides the entry.
                var referenceValue = Database.GetGeneralReferenceValue<string>(GeneralValue.Key.DynamicPrivacyFileName);
                if (!referenceValue.IsNullOrWhiteSpace()) {
                    return System.IO.Path.Combine(Shared.Config.HtmlFolderPath, referenceValue);
                }
                else {
                    return null;
                }
            }
        }

        private string TermsOfUseFilePath {
            get {
                var referenceValue = Database.GetGeneralReferenceValue<string>(GeneralValue.Key.DynamicTermsOfUseFileName);
                if (!referenceValue.IsNullOrWhiteSpace()) {
                    return System.IO.Path.Combine(Shared.Config.HtmlFolderPath, referenceValue);
                }
                else {
                    return null;
                }
            }
        }

        /// <summary>
        /// The browser is created in code and placed into row 2, column 1 of the XAML grid, with a
        /// 1-pixel margin inside the content frame.
        /// </summary>
        private void SetupWebView() {
            Grid.SetRow(browser, 2);
            Grid.SetColumn(browser, 1);

            browser.Margin = new Thickness(1);
            grid.Children.Add(browser);

            NavigateTo(impressumHtmlFilePath);
        }

        /// <summary>
        /// A null path leaves the current page unchanged; new Uri expects an absolute path and
        /// throws on a relative one.
        /// </summary>
        private void NavigateTo(string path) {
            if (path != null) {
                var uri = new Uri(path);
                browser.Source = uri;
            }
        }

    }

}
