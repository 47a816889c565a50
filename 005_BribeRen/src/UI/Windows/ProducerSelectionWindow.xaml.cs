/*
 * Modal list that makes the user pick one producer from Session.ProducersForLogin and saves its id
 * as a general database value. Labels are added on Loaded in the same order as the session list,
 * so a list index maps directly to a producer. Closing is refused until a selection sets Closable.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Util;
using System.Windows.Threading;
using BribeRen.Model;

namespace BribeRen.UI
{
	/// <summary>
	/// Interaction logic for ProducerSelectionWindow.xaml
	/// </summary>
	public partial class ProducerSelectionWindow : Window
	{
		public ProducerSelectionWindow ()
		{
			InitializeComponent ();
			FontFamily = Shared.Fonts.DefaultFontFamily;
			Background = Shared.Colors.windowColorBackground.ToSolidColorBrush();
			Width = Shared.Dimensions.ModalWindowWidth;

			titleLabel.Foreground = Shared.Colors.textColorPrimary.ToSolidColorBrush ();
			titleLabel.Content = StringLocalization.Localized(titleLabel.Content as string);
			titleLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;

			listBox.FontSize = Shared.Dimensions.GeneralTextFontSize;
			listBox.Foreground = Shared.Colors.textColorSecondary.ToSolidColorBrush ();

			SourceInitialized += (sender, e) => {
				this.HideTitleButtons();
			};

			this.Loaded += (sender, e) => {
				PopulateList();
			};

			listBox.SelectionChanged += (sender, e) => {
				HandleSelection(listBox.SelectedIndex);
			};
		}

		private void HandleSelection(int selectedIndex)
		{
			// The list index is used directly on ProducersForLogin, which relies on PopulateList
			// adding exactly one label per producer, in order.
			Database.SetGeneralValue (GeneralValue.Key.ProducerId, Session.ProducersForLogin [selectedIndex].Id);
			Closable = true;
			Close();
		}

		private void PopulateList()
		{
			// With a null producer list nothing is added, nothing can be selected, and the close
			// veto below keeps the window open.
			if (Session.ProducersForLogin != null) {
				foreach (var producer in Session.ProducersForLogin) {
					var label = new Label () {
						Content = producer.Name,
						Cursor = Cursors.Hand,
						Foreground = listBox.Foreground
					};
					listBox.Items.Add (label);
				}
			}
		}

		private bool Closable { get; set; }

		protected override void OnClosing (CancelEventArgs e)
		{
			base.OnClosing (e);

			e.Cancel = ! Closable;
		}
	}
}
