/*
 * Shows the stored asset mail lists as rows in a list box and lets the user open, add, rename and
 * delete them. The entity list and the list box items are kept in the same order, because a
 * selection is mapped back to an entity by index. Update rebuilds every row from the list, adding
 * appends to both, and deleting removes from both. UpdateListOnAdd wires each row's edit and
 * delete buttons, and the naming dialog supplies names for new and renamed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using BribeRen.Model;
using Util;
using Awesomium.Core;

namespace BribeRen.UI
{
	public partial class AssetMailListControl : UserControl
	{
		/// <summary>
		/// Must not be null, since the setter calls Update, which enumerates it straight away.
		/// </summary>
		public List<AssetMailList> AssetMailLists {
			get { return assetMailLists; }
			set { 
				assetMailLists = value;
				Update ();
			}
		}

		List<AssetMailList> assetMailLists;

		public AssetMailListControl ()
		{
			InitializeComponent ();

			// Loads every stored list and, through the setter, builds the initial rows before the
			// handlers below are attached.
			AssetMailLists = Database.GetEntitiesInBatches<AssetMailList> ().ToList ();

			this.Background = ColorToSolidColorBrush.ToSolidColorBrush (Shared.Colors.mainWindowColorBackground);

			var myBrush = new System.Windows.Media.ImageBrush ();
			#region from background_with_wallimage.xaml
			Image image1 = new Image ();
			image1.Source = Shared.Images.SourceForImageName ("bg.png");
			image1.Stretch = Stretch.None;
			image1.Margin = new Thickness (0, 0, 0, 0);
			myBrush.ImageSource = image1.Source;
			//image brush: Define stretch and alignment
			myBrush.Stretch = Stretch.Uniform; //scale fits horizontally
			myBrush.AlignmentY = AlignmentY.Top;
			myBrush.AlignmentX = AlignmentX.Center;
			this.Background = myBrush;
			#endregion
			#region setup color and layout
			titleLabel.FontSize = Shared.Dimensions.BreadCrumbFontSize;
			#endregion

			#region set up inital list content and event handlers
			this.itemsListBox.SelectionChanged += (sender, args) => {
				var selectedIndex = this.itemsListBox.SelectedIndex;

				// The selected index is used directly as an index into assetMailLists, which only
				// holds while row order matches list order; the -1 seen after the rows are cleared
				// is skipped by this range check.
				if (selectedIndex >= 0 && selectedIndex < this.assetMailLists.Count) {
					var clickedListItem = assetMailLists [selectedIndex];

					if (clickedListItem is AssetMailList) {
						MainWindow.Instance.OpenAssetMailListDetailControl (clickedListItem);
					}
				}
			
			};
			#endregion

			#region Add backButton behavior

			this.backButton.Source = Shared.Images.SourceForImageName ("back_arrow.png");

			backButton.MouseDown += (sender, args) => {
				MainWindow.Instance.closeAssetMailListControl ();
			};
			#endregion

			#region add new

			LabelSetupAsTextButton.SetupAsTextButton (this.addButton);

			// A new list gets the entered name as both Title and Subject and an empty Body; a
			// cancelled or closed dialog adds nothing.
			addButton.MouseDown += (object sender, MouseButtonEventArgs args) => {
				AssetMailListCreateFolderWindow dialogue = new AssetMailListCreateFolderWindow ();
				dialogue.Mode = AssetMailListCreateFolderWindow.PurposeMode.CreateNew;
				dialogue.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				if (dialogue.ShowDialog (MainWindow.Instance).GetValueOrDefault (false)) {
					var folderName = dialogue.folderNameTextBox.Text ?? "";

					var assetMailList = new AssetMailList () {
						Body = "",
						Subject = folderName,
						Title = folderName
					};

					Database.AddEntity (assetMailList);

					// Appended to the list and the list box together so selection indexes stay
					// aligned, without rebuilding the other rows.
					assetMailLists.Add (assetMailList);

					var itemControl = new AssetMailListItemControl ();
					itemControl.Item = assetMailList;
					UpdateListOnAdd (itemControl, assetMailList);
					this.itemsListBox.Items.Add (itemControl);

					System.Windows.Forms.Application.DoEvents ();
				}
			};
			#endregion
		}

		public void Localize ()
		{
			Update ();
		}

		/// <summary>
		/// Clears and recreates every row, so the handlers on old rows go away with them; Localize
		/// also calls it to refresh the localized title.
		/// </summary>
		public void Update ()
		{
			#region update breadcrumb
			breadCrumbStackPanel.Children.Clear ();

			var rootTitle = StringLocalization.Localized ("AmlRootTitle");
			titleLabel.Text = rootTitle;

			breadCrumbStackPanel.Children.Add (titleLabel);
			#endregion

			#region update list

			itemsListBox.AllowDrop = false;
			itemsListBox.Items.Clear ();

			foreach (var assetMailList in assetMailLists) {
				
				var itemControl = new AssetMailListItemControl ();
				itemControl.Item = assetMailList;

				if (itemControl.Item is AssetMailList) { // same as folder

					UpdateListOnAdd (itemControl, assetMailList);
				}

				this.itemsListBox.Items.Add (itemControl);

				System.Windows.Forms.Application.DoEvents ();
			}
			#endregion
		}

		#region Editing

		/// <summary>
		/// Gives one row its trash and edit icons and click handlers; the handlers capture this row
		/// and entity, so each button acts only on its own list.
		/// </summary>
		private void UpdateListOnAdd (AssetMailListItemControl itemControl, AssetMailList assetMailList)
		{
			#region add delete handler
			itemControl.deleteButton.Source = Shared.Images.SourceForImageName ("trash.png");

			itemControl.deleteButton.MouseDown += (sender, args) => {
				// Marking the event handled keeps the click from also being processed further up
				// the element tree.
				args.Handled = true;

				var messageBoxCaption = StringLocalization.Localized ("ClcRemoveFolderCaption");
				var messageBoxText = string.Format (StringLocalization.Localized ("ClcRemoveFolderMessageFormat"), assetMailList.Title);

				// No is the default result, so only an explicit Yes deletes the list from the
				// database, the list and the rows.
				if (MessageBox.Show (messageBoxText, messageBoxCaption, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No) == MessageBoxResult.Yes) {
					Database.DeleteAssetMailList (assetMailList);
					this.AssetMailLists.Remove (assetMailList);

					UpdateOnDelete (itemControl);
				}
			};
			#endregion
			#region add edit handler

			itemControl.editButton.Source = Shared.Images.SourceForImageName ("edit.png");

			itemControl.editButton.MouseDown += (sender, args) => {
				args.Handled = true;

				AssetMailListCreateFolderWindow dialogue = new AssetMailListCreateFolderWindow ();

				dialogue.Mode = AssetMailListCreateFolderWindow.PurposeMode.Rename;
				// A list without a title opens the rename dialog with a localized default name.
				dialogue.InitialFolderName = assetMailList.Title ?? StringLocalization.Localized ("InitialAssetMailListName");
				dialogue.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				if (dialogue.ShowDialog (MainWindow.Instance).GetValueOrDefault (false)) {
					var newName = dialogue.folderNameTextBox.Text ?? "";
					assetMailList.Title = newName;
					// Only Title changes on rename; Subject keeps the name given at creation.
					Database.AddEntity (assetMailList);
					itemControl.Update ();

					System.Windows.Forms.Application.DoEvents ();
				}
			};
			#endregion

			itemControl.Update ();
		}

		private void UpdateOnDelete (AssetMailListItemControl itemControl)
		{
			itemsListBox.Items.Remove (itemControl);
			itemControl = null;
			System.Windows.Forms.Application.DoEvents ();
		}
		#endregion

		#region Drag & Drop

		// Void Dragging/Drag-Over not allowed

		private void itemsListBox_PreviewDragEnter (object sender, DragEventArgs e)
		{
		}

		private void itemsListBox_DragEnter (object sender, DragEventArgs e)
		{
		}

		private void itemsListBox_DragOver (object sender, DragEventArgs e)
		{
		}

		private void itemsListBox_Drop (object sender, DragEventArgs e)
		{
		}
		#endregion
	}
}
