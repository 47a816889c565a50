/*
 * A modal window that takes the user through a queue of terms files. It shows the front file in an
 * embedded WebControl. On accept, a "prinotor" or "torberio" file is confirmed with the server; on
 * success it moves to the next file, and once the queue is empty every confirmed file is recorded
 * through AGBManager and the window closes. A first start, meaning no general, expert or
 * Bestellfix update stored, shows a decline button and can't be closed by the user. Otherwise
 * decline isn't offered, and closing without accepting shuts the application down. Programmatic
 * closes set Closable and ClosedOnAccept first, so the Closing handler lets them through.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Awesomium.Windows.Controls;

using BribeRen.Communication;
using BribeRen.Model;


namespace BribeRen.UI
{
    public partial class AGBWindow : Window
    {
        /// <summary>
        /// The Closing handler cancels any close while this is false.
        /// </summary>
        private bool Closable { get; set; }
        /// <summary>
        /// Set only by closeWindow; tells the Closing handler not to shut the application down.
        /// </summary>
        private bool ClosedOnAccept { get; set; }
        /// <summary>
        /// Handed to MainWindow.Instance.NextDialogToOpen when the user accepts every file.
        /// </summary>
        public Window WindowToOpenOnAccept { get; set; }
        
        WebControl Browser;
        
        /// <summary>
        /// A queue whose element 0 is the file currently shown and being confirmed; confirmed files
        /// are removed from the front.
        /// </summary>
        private List<string> agbFilesToConfirm;
        /// <summary>
        /// Server-confirmed files are collected here; they are recorded locally only when the whole
        /// queue is done.
        /// </summary>
        private List<string> confirmedAgbFiles;
        private Dictionary<string, Dictionary<string, object>> agbFiles;
        
        bool _loading = false;
        bool fromBackground = false;

        public AGBWindow()
        {
            InitializeComponent();
            this.ClosedOnAccept = false;

            this.agbFiles = Shared.Config.agbFiles;
            this.confirmedAgbFiles = new List<string>();

            // SetupWebView reads element 0 of this list, so at least one pending file is needed
            // when the window is built.
            this.agbFilesToConfirm = AGBManager.GetAGBToConfirm();
            DateTime? general = Database.GetGeneralNullableValue<DateTime>(BribeRen.Model.GeneralValue.Key.LastUpdate);
            bool hasGeneral = general.HasValue; 

            bool hasExpert = Database.GetGeneralNullableValue<DateTime>(BribeRen.Model.GeneralValue.Key.LastExpertUpdate).HasValue;
            
            bool hasBestellfix = Database.isBestellfixUpdatePresent();
            
            // Example: with no LastUpdate, no LastExpertUpdate and no Bestellfix update stored,
            // firstStart is true; any one of the three makes it false.
            bool firstStart = (!hasGeneral && !hasExpert && !hasBestellfix);
            
            this.FontFamily = Shared.Fonts.DefaultFontFamily;
            this.Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();

            titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            titleLabel.Content = StringLocalization.Localized(titleLabel.Content as string);
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

            errorTextBlock.Foreground = Shared.Colors.textColorError.ToSolidColorBrush();
            errorTextBlock.FontSize = Shared.Dimensions.GeneralTextFontSize;
            errorTextBlock.Text = StringLocalization.Localized(errorTextBlock.Text);
            this.toggleVisibility(errorTextBlock, false);

            contentArea.Stroke = Shared.Colors.lightColor.ToSolidColorBrush();

            progressBar.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();

            this.SourceInitialized += delegate 
            {
                // Minimize and maximize are always removed; the icon and close button are removed
                // only on first start. This runs here because the native handle exists only from
                // SourceInitialized on.
                this.HideTitleButtons(firstStart, true, true, firstStart);
            };

            acceptButton.SetupAsTextButton();
            acceptButton.MouseDown += delegate(object sender, MouseButtonEventArgs args)
            {
                handleAcceptButton();
            };          

            // On first start the user can't close the window; only accept or decline close it, by
            // setting Closable themselves.
            this.Closable = (!firstStart);

            this.toggleVisibility(declineButton, firstStart);            
            declineButton.SetupAsTextButton();
            // Decline signs out, wipes user data and tracks the wipe. It clears the next dialog so
            // nothing opens after this window, and sets Closable before Close so the Closing
            // handler doesn't cancel. The login window opens last.
            declineButton.MouseDown += delegate(object sender, MouseButtonEventArgs args)
            {
                Session.Logout();
                Session.resetUserData(firstStart);
                UsageTracking.UsageTracker.Provider.Track(
                    "Internal_Wipe_Data",
                    new Dictionary<string, string>() {
                        { "reason", "agb_denied" }
                    }
                );

                MainWindow.Instance.NextDialogToOpen = null;
                this.Closable = true;
                this.Close();
                MainWindow.Instance.ShowLoginWindow(false, true);    

            };

            this.Closing += delegate(object sender, System.ComponentModel.CancelEventArgs args)
            {
                // With Closable false the close is cancelled, but the shutdown check below still
                // runs.
                args.Cancel = !this.Closable;

                // Leaving a non-first-start window without accepting ends the application. On
                // first start the decline button handles leaving instead.
                if (!this.ClosedOnAccept && !firstStart)
                {
                    MainWindow.Instance.NextDialogToOpen = null;
                    Application.Current.Shutdown(); 
                }
            
            };

            this.SetupWebView();
        }

        private void toggleVisibility(UIElement control, bool visible)
        {
            control.Visibility = (visible) ? Visibility.Visible : Visibility.Hidden;
            control.IsEnabled = (visible);
        }

        private void handleAcceptButton()
        {
            this.handleAGBFiles();
        }

        private void handleAGBFiles()
        {
            // Only "prinotor" and "torberio" go to the server. Any other key at the front
            // completes right away: files confirmed so far are recorded and the window closes, and
            // later queue entries are never shown.
            string currentAGB = this.agbFilesToConfirm[0];
            switch (currentAGB)
            {
                case "prinotor":
                case "torberio":
                    // Shows the progress bar and hides and disables the accept button until the
                    // server answers.
                    this.Loading = true;
                    this.toggleVisibility(this.errorTextBlock, false);
                    Communicator.ConfirmAGB(currentAGB, GetConfirmAGBCallback(true));                        
                    break;
                default:
                    this.completeAgbConfirmation();
                    break;
            }
        }

        /// <summary>
        /// Builds the server callback. The first attempt passes true, so a NotAuthorized result
        /// opens the login window to renew the token and retries once with false. A second
        /// NotAuthorized then shows the error instead of prompting again.
        /// </summary>
        private Action<string, Communicator.AGBConfirmationResult, Dictionary<string, object>> GetConfirmAGBCallback(bool retryIfUnauthorized)
        {
            return (string currentAGB, Communicator.AGBConfirmationResult resultEnum, Dictionary<string, object> result) =>
            {
                switch (resultEnum)
                {
                    case Communicator.AGBConfirmationResult.Successful:
                        this.Loading = false;
                        this.handleConfirmationSuccessful(currentAGB);
                        break;
                    case Communicator.AGBConfirmationResult.NotAuthorized:
                        if (retryIfUnauthorized)
                        {
                            // Loading stays true during the login prompt, so the accept button
                            // stays hidden until the retry finishes or fails.
                            MainWindow.Instance.ShowLoginWindow(true, false, (renewTokenResult) =>{
                                if (renewTokenResult == Communicator.LoginResultStatus.Successful)
                                {
                                    Communicator.ConfirmAGB(currentAGB, GetConfirmAGBCallback(false));
                                }
                                else
                                {
                                    this.handleAGBConfirmationError();
                                }
                            });                            
                        }
                        else
                        {
                            this.handleAGBConfirmationError();
                        }
                        
                        break;
                    case Communicator.AGBConfirmationResult.UnknownError:
                    case Communicator.AGBConfirmationResult.ConnectionError:
                    case Communicator.AGBConfirmationResult.InternalError:
                        this.handleAGBConfirmationError();                        
                        break;
                    // Any other result changes nothing, so Loading and the error text keep their
                    // current state.
                    default:
                        break;
                }
            };
        }
           
        
        /// <summary>
        /// Example: with the queue [prinotor, torberio], the first success leaves [torberio] and
        /// loads it into the browser. The second success empties the queue and completes.
        /// </summary>
        private void handleConfirmationSuccessful(string confirmedAgb)
        {
            this.confirmedAgbFiles.Add(confirmedAgb);
            this.agbFilesToConfirm.RemoveAt(0);

            if (this.agbFilesToConfirm.Count > 0)
            {
                this.LoadAGBFile(this.agbFilesToConfirm[0]);
            }
            else
            {
               this.completeAgbConfirmation();
            }
        }

        private void completeAgbConfirmation()
        {
            // Local confirmation happens only here, after every server confirmation in the queue
            // has succeeded.
            foreach (string file in this.confirmedAgbFiles)
            {
                AGBManager.confirmAGB(file);
            }
            this.closeWindow();
        }

        private void closeWindow()
        {
            // ClosedOnAccept must be set before Close so the Closing handler doesn't shut the
            // application down; Closable keeps the close from being cancelled.
            this.ClosedOnAccept = true;
            MainWindow.Instance.NextDialogToOpen = this.WindowToOpenOnAccept;
            this.Closable = true;
            this.Close();
        }
        
        private void SetupWebView()
        {
            this.Browser = new WebControl();
            // Puts the browser in row 2, column 1 of the window's grid, then shows the first
            // pending file.
            Grid.SetRow(this.Browser, 2);
            Grid.SetColumn(this.Browser, 1);
            this.grid.Children.Add(this.Browser);
            this.LoadAGBFile(this.agbFilesToConfirm[0]);
        }

        private void LoadAGBFile(string agbFile)
        {
            string agbFilePath = AGBManager.GetAGBFile(agbFile);
            // A null path leaves the browser showing whatever it already showed.
            if (agbFilePath != null)
            {
                this.Browser.Source = new Uri(agbFilePath);    
            }            
        }

        private void handleAGBConfirmationError()
        {
            this.Loading = false;
            this.toggleVisibility(this.errorTextBlock, true);
        }        

        /// <summary>
        /// Loading drives two opposite states: the progress bar shows only while loading, the
        /// accept button only while not.
        /// </summary>
        bool Loading { 
            get { return _loading;  } 
            set
            {
                this._loading = value;
                this.progressBar.Visibility = (this._loading) ? Visibility.Visible : Visibility.Hidden;
                this.acceptButton.Visibility = (!this._loading) ? Visibility.Visible : Visibility.Hidden;
                this.acceptButton.IsEnabled = (!this._loading);
            } 
        }     

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Resets to the non-loading state, so the accept button is visible and enabled once
            // the window has loaded.
            this.Loading = false;
        }             
    }
}
