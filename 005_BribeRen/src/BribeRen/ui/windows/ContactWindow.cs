using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BribeRen.Shared;
using BribeRen.Administration;
using BribeRen.Model;
using Util;
using BribeRen.Notifications;

namespace BribeRen.UI
{
    public partial class ContactWindow : Window
    {
        public ContactWindow()
        {
            InitializeComponent();
            this.FontFamily = Fonts.DefaultFontFamily;
            this.Background = Colors.windowColorBackground.ToSolidColorBrush();
            this.Width = Dimensions.ModalWindowWidth;

            titleLabel.Foreground = Colors.textColorPrimary.ToSolidColorBrush();
            titleLabel.Content = StringLocalization.Localized(titleLabel.Content as string);
            titleLabel.FontSize = Dimensions.ModalWindowTitleFontSize;
            
            this.SourceInitialized += delegate 
            { 
                this.HideTitleButtons(true, true, true, true);
            };

            this.Loaded += delegate(object sender, RoutedEventArgs args) 
            {
                // Set texts
                textBlock.FontSize = Dimensions.GeneralTextFontSize;
                textBlock.Foreground = Colors.textColorSecondary.ToSolidColorBrush();
                textBlock.Text = StringLocalization.Localized(textBlock.Text);

                closeButton.Source = Images.SourceForImageName("btn_close.png");
                closeButton.MouseDown += delegate (object param0, MouseButtonEventArgs param1)
                {
                    this.Close();
                };


                producerButton.SetupAsTextButton();
                producerButton.MouseDown += delegate (object param0, MouseButtonEventArgs param1)
                {
                    string destination = (Database.GetCurrentProducer().NullSafe(producer => producer.Email) ?? "");
                    string subject = StringLocalization.Localized("ContactMailSubject");
                    
                    Email.OpenMailForm(destination, subject, null);
                    this.Close();
                };
                bool producerButtonEnabled = Config.ProducerContactButtonEnabled;
                producerButton.IsEnabled = producerButtonEnabled;
				producerButton.Visibility = (producerButtonEnabled) ? Visibility.Visible : Visibility.Hidden;

                companyButton.SetupAsTextButton();
                companyButton.MouseDown += delegate (object param0, MouseButtonEventArgs param1)
                {
                    string destination = (StringLocalization.Localized("EmailAdress"));
                    string subject = StringLocalization.Localized("ContactMailSubject");
                    
                    Email.OpenMailForm(destination, subject, null);

                    this.Close();
                };

                if(!producerButtonEnabled)
                {
					Thickness com_margin = this.companyButton.Margin;
					com_margin.Bottom += Math.Floor(producerButton.Height/3);
					this.companyButton.Margin = com_margin;
					textBlock.Height += (producerButton.Height/2);
				}
            };
        }
    }
}
