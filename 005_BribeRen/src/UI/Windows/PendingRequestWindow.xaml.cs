/*
 * Shows a modal progress dialog while a background request runs, and lets the user cancel it.
 * RequestPurpose picks the localized title. RequestPurpose and RequestOptions must be assigned
 * before the window loads, because the Loaded handler reads both. For LoadAssetMD5Checksum, that
 * handler shows the progress bar and passes the "asset" option and a close callback to
 * AssetManager.GetMD5Checksum. Every close goes through the Closable flag, which OnClosing checks,
 * so only code that sets it first can close the window.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Util;

namespace BribeRen.UI
{
    /// <summary>
    /// Interaction logic for PendingRequestWindow.xaml
    /// </summary>
    public partial class PendingRequestWindow : Window
    {
        public enum Purpose
        {
            LoadAssetMD5Checksum
        }

        bool cancelling = false;

        WebRequest CurrentRequest { get; set; }
        string Message
        {
            get { return errorTextBlock.Text; }
            // A null value is stored as an empty string, so the text block is never given null.
            set { errorTextBlock.Text = (value == null) ? string.Empty : value; }
        }
        Color MessageColor { set { errorTextBlock.Foreground = new SolidColorBrush(value); } }

        Purpose _purpose;

        /// <summary>
        /// The setter updates the visible title at once, so assigning the purpose after the window
        /// loads still changes the title, but it does not start a request.
        /// </summary>
        public Purpose RequestPurpose 
        {
            get
            {
                return _purpose;
            }
            set
            {
                switch (value)
                {
                    case Purpose.LoadAssetMD5Checksum: titleLabel.Content = "UpdatingWindowTitle".Localized(); break;
                    default: titleLabel.Content = "DownloadingDynamicContentWindowTitle".Localized(); break;
                }
                _purpose = value;
            }
        }

        Dictionary<string, object> _requestOptions;

        public Dictionary<string, object> RequestOptions
        {
            get { return _requestOptions; }
            set
            {
                _requestOptions = value;
            }
        }

        public PendingRequestWindow()
        {
            InitializeComponent();
            // Options start as null, so a caller that shows the window without assigning them
            // hands GetMD5Checksum no options dictionary.
            RequestOptions = null;

            FontFamily = Shared.Fonts.DefaultFontFamily;
            Background = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.windowColorBackground);
            Width = Shared.Dimensions.ModalWindowWidth;
            progressLabel.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorSecondary);
            requestProgressBar.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorSecondary);
            errorTextBlock.FontSize = Shared.Dimensions.GeneralTextFontSize;
            errorTextBlock.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorError);

            titleLabel.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorPrimary);
            titleLabel.Content = (titleLabel.Content as string).Localized();
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            SourceInitialized += (sender, args) => this.HideTitleButtons();

            cancelButton.SetupAsTextButton();
            cancelButton.MouseDown += (s, a) => HandleCancelButton();

            // The request starts only once the window is loaded, so the progress bar is visible
            // before the work begins. Message is cleared so that no leftover text appears.
            Loaded += (sender, args) =>
            {
                Message = null;
                switch (RequestPurpose)
                {
                    case Purpose.LoadAssetMD5Checksum:
                        UpdateRequestInProgress = true;
                        GetMD5Checksum();
                        break;
                } 
            };
        }

        /// <summary>
        /// When a request is tracked, it is aborted and the window stays open. Otherwise the window
        /// closes at once and clears the main window's queued follow-up dialog, so nothing opens
        /// after it.
        /// </summary>
        void HandleCancelButton()
        {
            cancelling = true;
            if (CurrentRequest !=null)
            {
                CurrentRequest.Abort();
            }
            else
            {
                MainWindow.Instance.NextDialogToOpen = null;
                // Closable must be set before Close, or OnClosing would cancel the close.
                Closable = true;
                Close();
            }
        }

        bool updateRequestInProgress = false;
        /// <summary>
        /// The bar and the label are always shown in opposite states: true shows the progress bar
        /// and hides the label, and false does the reverse.
        /// </summary>
        bool UpdateRequestInProgress
        {
            get
            {
                return updateRequestInProgress;
            }
            set
            {
                updateRequestInProgress = value;
                requestProgressBar.Visibility = updateRequestInProgress ? Visibility.Visible : Visibility.Hidden;
                progressLabel.Visibility = updateRequestInProgress ? Visibility.Hidden : Visibility.Visible;
            }
        }

        void SetErrorMessage(string text)
        {
            MessageColor = Shared.Colors.textColorError;
            Message = text;
        }

        void SetInfoMessage(string text)
        {
            MessageColor = Shared.Colors.textColorPrimary;
            Message = text;
        }

        void GetMD5Checksum()
        {
            // The asset is read from the options under the key "asset", and null is passed on if
            // that key is absent.
            dynamic asset = RequestOptions.GetOrDefault("asset", null);
            // The callback sets Closable before calling Close, so the checksum code can dismiss
            // the dialog when it finishes.
            Action closeWindow = () =>
            {
                Closable = true;
                Close();
                return;
            };
            AssetManager.GetMD5Checksum(asset, closeWindow);
        }

        bool Closable { get; set; }

        /// <summary>
        /// Any close that happens while Closable is false is cancelled, so the window only closes
        /// through the paths in this class.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = !Closable;
        }
    }
}
