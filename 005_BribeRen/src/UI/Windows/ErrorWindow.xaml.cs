/*
 * Shows error text in a text box, set directly or taken from an exception, and opens the
 * configured help address when the window's hyperlink is clicked.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace BribeRen.UI
{
	/// <summary>
	/// Interaction logic for ErrorWindow.xaml
	/// </summary>
	public partial class ErrorWindow : Window
	{
		public string Message
		{
			get { return messageBox.Text ?? string.Empty; }
			// Null becomes an empty string, so the text box and the getter never hold null.
			set { messageBox.Text = value ?? string.Empty; }
		}

		public ErrorWindow()
		{
			InitializeComponent();
		}


		public void SetExceptionMessage(Exception ex)
		{
			// Exception.ToString gives the type, message and stack trace, not just the message.
			messageBox.Text = ex.ToString();
		}
		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(Shared.Config.HelpUrl);
		}
	}
}
