/*
 * A modal contact window with mail actions. On load it styles the text and wires a close image and
 * two buttons, each of which opens a mail form and then closes the window. The producer button
 * addresses the current producer's email; the company button uses a localized address. The
 * producer button is shown only when Shared.Config enables it; when it is hidden, the company
 * button's bottom margin and the text block's height grow to take up its space. All title-bar
 * buttons are removed once the native handle exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BribeRen.Model;
using Util;

namespace BribeRen.UI
{
    public partial class ContactWindow : Window
    {
        public ContactWindow()
        {
            InitializeComponent();
            this.FontFamily = Shared.Fonts.DefaultFontFamily;
            this.Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();
            this.Width = Shared.Dimensions.ModalWindowWidth;

            titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush();
            titleLabel.Content = StringLocalization.Localized(titleLabel.Content as string);
            titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;
            
            this.SourceInitialized += delegate 
            { 
                // Removes icon, minimize, maximize and close, so the close image below is the only
                // way to leave besides the mail buttons.
                this.HideTitleButtons(true, true, true, true);
            };

            this.Loaded += delegate(object sender, RoutedEventArgs args) 
            {
                // Set texts
                textBlock.FontSize = Shared.Dimensions.GeneralTextFontSize;
                textBlock.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush();
                textBlock.Text = StringLocalization.Localized(textBlock.Text);

                closeButton.Source = Shared.Images.SourceForImageName("btn_close.png");
                closeButton.MouseDown += delegate
                {
                    this.Close();
                };


                producerButton.SetupAsTextButton();
                producerButton.MouseDown += delegate
                {
                    // `??` turns a null result into an empty recipient, so the form still opens
                    // when no producer email is known.
                    string destination = (Database.GetCurrentProducer().NullSafe(producer => producer.Email) ?? "");
                    string subject = StringLocalization.Localized("ContactMailSubject");
                    
                    // Only recipient and subject are filled; the body is left null.
                    Email.OpenMailForm(destination, subject, null);
                    this.Close();
                };
                bool producerButtonEnabled = Shared.Config.ProducerContactButtonEnabled;
                producerButton.IsEnabled = producerButtonEnabled;
				// Hidden, unlike Collapsed, still takes up layout space, which is why the margins
				// are adjusted below when the button is hidden.
				producerButton.Visibility = (producerButtonEnabled) ? Visibility.Visible : Visibility.Hidden;

                companyButton.SetupAsTextButton();
                companyButton.MouseDown += delegate
                {
                    string destination = (StringLocalization.Localized("EmailAdress"));
                    string subject = StringLocalization.Localized("ContactMailSubject");
                    
                    Email.OpenMailForm(destination, subject, null);

                    this.Close();
                };

                if(!producerButtonEnabled)
                {
					Thickness companyButtonMargin = this.companyButton.Margin;
					// Example: with a producer button 60 units high, the company button's bottom
					// margin grows by Floor(60/3) = 20 and the text block grows by 60/2 = 30.
					companyButtonMargin.Bottom += Math.Floor(producerButton.Height/3);
					this.companyButton.Margin = companyButtonMargin;
					textBlock.Height += (producerButton.Height/2);
				}
            };
        }
    }
}
