/*
 * Modal dialog that asks for a folder name when creating or renaming an asset mail list. The
 * caller must set Mode and InitialFolderName before showing it, because the Loaded handler reads
 * them to pick the captions and prefill the text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Util;
using BribeRen.Model;

namespace BribeRen.UI
{
	public partial class AssetMailListCreateFolderWindow : Window
	{
		public PurposeMode Mode;
		public enum PurposeMode {
			CreateNew,
			Rename
		}

		public string InitialFolderName = "";

		public AssetMailListCreateFolderWindow ()
		{
			InitializeComponent ();

			this.Loaded += (object s, RoutedEventArgs a) => {

				if (Mode == PurposeMode.CreateNew) {
					okButton.Content = (StringLocalization.Localized ("AmlAddFolder"));
					folderNameLabel.Content = (StringLocalization.Localized ("AmlNewFolderNameLabel"));
					Title = StringLocalization.Localized ("AmlCreateFolderWindowTitle"); 
				}
				else if (Mode == PurposeMode.Rename) {
					okButton.Content = (StringLocalization.Localized ("AmlRenameFolder"));
					folderNameLabel.Content = (StringLocalization.Localized ("AmlRenameFolderNameLabel"));

					Title = StringLocalization.Localized ("AmlRenameFolderWindowTitle"); 
				}

				folderNameTextBox.Text = InitialFolderName;
				folderNameTextBox.Focus ();
				// The prefilled name is selected so typing replaces it.
				folderNameTextBox.SelectAll ();
				UpdateOkButton ();

				#region setup folderNameTextBox Events


				folderNameTextBox.KeyDown += (object sender, System.Windows.Input.KeyEventArgs args) => {
					// Enter accepts only while OK is enabled; setting DialogResult closes the
					// dialog and makes ShowDialog return true.
					if ((args.Key == Key.Enter || args.Key == Key.Return) && okButton.IsEnabled) {
						this.DialogResult = true;
					}
				};

				folderNameTextBox.TextChanged += (object sender, TextChangedEventArgs args) => {
					UpdateOkButton ();
				};
				#endregion

				icon.Source = Shared.Images.SourceForImageName ("button_icon_collect.png");
			};


		}

		void UpdateOkButton ()
		{
			var folderNameLength = folderNameTextBox.Text.Length;

			// OK is enabled only for 1 to MaxLength characters; with MaxLength 30, for example, an
			// empty box or 31 characters disables it.
			okButton.IsEnabled = folderNameLength > 0 && folderNameLength <= folderNameTextBox.MaxLength;
		}

		private void Button_Click (object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}
