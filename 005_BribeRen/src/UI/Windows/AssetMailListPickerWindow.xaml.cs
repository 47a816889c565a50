/*
 * Dialog that lets the user pick an asset mail list, or create a new one, and reports the choice
 * through FolderSelectionConfirmed. On Loaded it reads all lists from the database, fills the list
 * box with their titles in the same order, and preselects the list whose id was stored as the last
 * selection. A list box index is later used directly as an index into assetMailLists, so the two
 * must stay in step; creating a list appends to both. Confirming stores the chosen id for next
 * time before invoking the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using BribeRen.Model;

namespace BribeRen.UI
{
    ///<summary>
    ///Interaction logic for AssetMailListPickerWindow.xaml
    ///</summary>
    public partial class AssetMailListPickerWindow : Window
    {
        #region Public Members

        /// <summary>
        /// Called with the chosen list on OK or double-click; confirming does not close the window.
        /// </summary>
        public Action<AssetMailList> FolderSelectionConfirmed = null;

        #endregion

        #region Private Members

        private List<AssetMailList> assetMailLists = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Replaced on Loaded with the database contents, so a value set before the window loads is
        /// overwritten.
        /// </summary>
        public List<AssetMailList> AssetMailLists { get { return assetMailLists; } set { assetMailLists = value; } }

        #endregion

        public AssetMailListPickerWindow()
        {
            InitializeComponent();

            Loaded += (s, a) =>
              {
                  Title = StringLocalization.Localized("AmlAddToFolderWindowTitle");
                  listLabel.Content = StringLocalization.Localized("AmlAddToFolderListLabel");
                  okButton.Content = StringLocalization.Localized("AmlAddToFolderButton");
                  newButton.Content = StringLocalization.Localized("AmlNewFolderButton");

                  assetMailLists = Database.GetEntitiesInBatches<AssetMailList>().ToList();

                  int? lastSelectedAssetMailListId = Database.GetGeneralNullableValue<int>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey);

                  listBox.SelectionChanged += (sender, args) =>
                    {
                        UpdateOkButton();
                    };

                  foreach (var assetMailList in assetMailLists)
                  {
                      var title = assetMailList.Title;
                      listBox.Items.Add(title);

                      // HasValue is checked first because Id is nullable: without it, a missing
                      // stored value would match any list whose Id is still null.
                      if (lastSelectedAssetMailListId.HasValue && (lastSelectedAssetMailListId == assetMailList.Id))
                      {
                          listBox.SelectedItem = title;
                          listBox.Focus();
                      }
                  }
              };
        }
        #region UI

        private void UpdateOkButton()
        {
            okButton.IsEnabled = listBox.SelectedItems.Count > 0;
        }

        private void ConfirmSelectedFolder()
        {
            var selectedIndex = listBox.SelectedIndex;
            // The bounds check covers an empty selection, which gives an index of -1.
            if ((selectedIndex >= 0) && (selectedIndex < assetMailLists.Count))
            {
                var selectedFolder = assetMailLists[selectedIndex];

                // Saved before the callback runs so that the next opening preselects this list.
                Database.SetGeneralValue<int?>(GeneralValue.Key.LastSelectedAssetMailListPrimaryKey, selectedFolder.Id);

                if (FolderSelectionConfirmed != null)
                {
                    FolderSelectionConfirmed(selectedFolder);
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ConfirmSelectedFolder();
        }

        /// <summary>
        /// Opens the create-folder dialog modally over this window. On confirmation, the typed name
        /// becomes both the title and the subject of a new list with an empty body. The list is
        /// stored in the database and then appended to both assetMailLists and the list box, which
        /// keeps the indexes aligned.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            AssetMailListCreateFolderWindow window = new AssetMailListCreateFolderWindow();
            window.Mode = AssetMailListCreateFolderWindow.PurposeMode.CreateNew;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (window.ShowDialog(this) == true)
            {
                string folderName = window.folderNameTextBox.Text ?? "";

                var assetMailList = new AssetMailList();
                assetMailList.Body = "";
                assetMailList.Subject = folderName;
                assetMailList.Title = folderName;
                Database.AddEntity(assetMailList);

                assetMailLists.Add(assetMailList);

                var title = assetMailList.Title;
                listBox.Items.Add(title);

                // Pumps pending window messages so the new row is drawn at once.
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private void ListBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ConfirmSelectedFolder();
        }
    }

    #endregion
}
