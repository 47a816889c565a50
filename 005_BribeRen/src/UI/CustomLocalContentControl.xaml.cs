/*
 * Browses user-chosen local files grouped into folders, and opens a file in its associated
 * application when it is selected. The current folder is held in Folder, whose setter rebuilds the
 * view through Update. The folders navigated away from are kept in parentFolders, so the back
 * arrow and the root breadcrumb can each step back one level. Here folders are only created at the
 * root, and files are only added inside a non-root folder, through the add button or by drag and
 * drop. Every change to the tree is followed by CustomLocalContentManager.Shared.Save and a fresh
 * Update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;           /* Win32Exception */
using System.Linq;
using System.IO;                       /* File, FileInfo */
using System.Diagnostics;              /* Process */
using System.Windows;
using System.Windows.Input;            /* MouseButtonEventArgs, MouseEventArgs */
using System.Windows.Media;
using System.Windows.Controls;         /* TextBlock */
using Util;

namespace BribeRen.UI {
    /// <summary>
    /// Interaction logic for CustomLocalContentControl.xaml
    /// </summary>
    public partial class CustomLocalContentControl : System.Windows.Controls.UserControl {

        private CustomLocalContentFolder folder;
        /// <summary>
        /// Assigning a folder immediately rebuilds the breadcrumb and the item list; assigning null
        /// leaves the current display as it is, because Update does nothing then.
        /// </summary>
        public CustomLocalContentFolder Folder {
            get { return folder; }
            set {
                folder = value;
                this.Update();
            }
        }
        /// <summary>
        /// Stack of folders navigated away from, whose last entry is the direct parent of Folder;
        /// it is pushed when a subfolder is opened and popped by NavigateToParent.
        /// </summary>
        private List<CustomLocalContentFolder> parentFolders = new List<CustomLocalContentFolder>();

        public CustomLocalContentControl () {
            InitializeComponent ();
            this.Background = ColorToSolidColorBrush.ToSolidColorBrush (Shared.Colors.mainWindowColorBackground);

            titleLabel.FontSize = Shared.Dimensions.BreadCrumbFontSize;
            // Selection is the click action here: selecting a folder opens it, and selecting a
            // file launches it.
            this.itemsListBox.SelectionChanged += (object sender, SelectionChangedEventArgs args) => {
                int index = this.itemsListBox.SelectedIndex;
                // SelectedIndex is -1 after the list is cleared or the selection is reset, so the
                // range check ignores those changes. Rows are built in the same order as
                // Folder.Items, so the index maps straight to an item.
                if (0 <= index && index < Folder.Items.Count) {
                    CustomLocalContentItem item = Folder.Items[index];

                    CustomLocalContentFolder folder;
                    CustomLocalContentFile file;
                    if ((folder = item as CustomLocalContentFolder) != null) {
                        // Push the current folder before switching, so that back navigation
                        // returns here.
                        parentFolders.Add(this.Folder);
                        this.Folder = folder;
                        this.Update();
                    } else if ((file = item as CustomLocalContentFile) != null) {
                        // Clearing the selection lets the same file be opened again by clicking
                        // it, since SelectionChanged only fires when the selection changes. This
                        // re-enters the handler with index -1, which the range check ignores.
                        this.itemsListBox.SelectedIndex = -1;

                        string filePath = file.FilePath;
                        if (File.Exists(filePath)) {
                            try {
                                // Starts the file path itself, so the system opens it with
                                // whatever application is associated with its type.
                                Process.Start(filePath);
                            } catch (Exception ex) {
                                Util.Log.WriteLine (ex);
                                // The first callback runs for a Win32Exception and logs its codes;
                                // the second covers any other exception type. Both end in the same
                                // message, except in the cancel case noted below.
                                ex.As<Win32Exception>(win32Ex => {
                                    int errorCode = win32Ex.ErrorCode;
                                    int nativeErrorCode = win32Ex.NativeErrorCode;
                                    Util.Log.WriteLine(string.Format("ErrorCode: {0}   NativeErrorCode: {1}",errorCode,nativeErrorCode));

                                    /* 1223: The operation was canceled by the user. */
                                    if (nativeErrorCode == 1223)
                                        return;

                                    MessageBox.Show(string.Format(StringLocalization.Localized("CouldNotOpenFileErrorMessage"), filePath));
                                }, ()=>{
                                    MessageBox.Show(string.Format(StringLocalization.Localized("CouldNotOpenFileErrorMessage"), filePath));
                                });
                            }
                        } else {
                            // A missing file only produces a message; its entry stays in the
                            // folder.
                            MessageBox.Show(string.Format(StringLocalization.Localized ("ClcFileNotFoundMessageFormat"), filePath, System.Environment.NewLine));
                        }
                    }
                }
            };

            backButton.Source = Shared.Images.SourceForImageName("back_arrow.png");
            // Sizes the image element to the rounded width and height of its source image.
            backButton.Width = Math.Round(backButton.Source.Width);
            backButton.Height = Math.Round(backButton.Source.Height);
            this.backButton.MouseDown += (object sender, MouseButtonEventArgs args) => {
                // At the root there is nothing to go back to, so the arrow closes the whole
                // control instead.
                if (Folder.IsRoot) {
                    MainWindow.Instance.CloseCustomLocalContentControl();
                } else {
                    NavigateToParent();
                }
            };

            this.addButton.SetupAsTextButton();
            this.addButton.MouseDown += (object sender, MouseButtonEventArgs args) => {
                // What the button does depends on the level: at the root it creates a folder from
                // a name dialog; inside a folder it adds one or more files picked in an open
                // dialog.
                if (this.folder.IsRoot) {
                    CustomLocalContentCreateFolderWindow folderNameWindow;
                    (folderNameWindow = new CustomLocalContentCreateFolderWindow {
                        Mode = CustomLocalContentCreateFolderWindow.PurposeMode.CreateNew
                    }).WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // ShowDialog returns a nullable bool, and null is treated like Cancel.
                    if (folderNameWindow.ShowDialog(MainWindow.Instance) ?? false) {
                        string folderName = folderNameWindow.folderNameTextBox.Text ?? "";
                        this.Folder.AddFolder(folderName);
                        CustomLocalContentManager.Shared.Save();
                        this.Update();
                    }
                } else {
                    var fileDialog = new Microsoft.Win32.OpenFileDialog() {
                        Multiselect = true
                    };
                    if (fileDialog.ShowDialog(MainWindow.Instance) ?? false) {
                        string badAssetFileNames = "";
                        foreach (string filePath in fileDialog.FileNames) {
                            string fileName = new FileInfo(filePath).Name;

                            // A file counts as already present only when both its name and its
                            // full path match an existing entry, so a\x.pdf and b\x.pdf can both
                            // be added. Duplicates are skipped and listed together in one message
                            // after the loop.
                            if (this.folder.Items.Exists(x => {
                                    return x.TypeId == "file"
                                        && ((CustomLocalContentFile)x).Name == fileName
                                        && ((CustomLocalContentFile)x).FilePath == filePath;
                                })) {
                                badAssetFileNames += "- " + fileName + System.Environment.NewLine;
                                continue;
                            } else {
                                this.Folder.AddFile(filePath, fileName);
                            }
                        }
                        // Saved once after the loop, even when every picked file was a duplicate.
                        CustomLocalContentManager.Shared.Save();

                        if (badAssetFileNames != "") {
                            MessageBox.Show(MainWindow.Instance,
                              string.Format(StringLocalization.Localized ("multipleAssetsAlreadyInCustomLocalContentFolder"),
                                badAssetFileNames)
                            );
                        }

                        this.Update();
                    }
                }
            };
        }

        private void NavigateToParent() {
            // Steps back one level through parentFolders; with an empty stack nothing changes.
            // Folder is set before the pop, and its setter runs Update.
            CustomLocalContentFolder parentFolder = (this.parentFolders.Count > 0)
                ? this.parentFolders.Last()
                : null;

            if (parentFolder != null) {
                this.Folder = parentFolder;
                this.parentFolders.RemoveAt(this.parentFolders.Count - 1);
            }
        }

        /// <summary>
        /// Running Update again re-reads every localized string it places in the view.
        /// </summary>
        public void Localize () {
            Update ();
        }

        public void Update () {
            if (this.folder != null) {
                // The breadcrumb is rebuilt from scratch each time, so titleLabel is removed here
                // and added back below.
                this.breadCrumbStackPanel.Children.Clear ();

                bool isRoot = this.folder.IsRoot;
                string rootTitle = StringLocalization.Localized("ClcRootTitle");

                if (isRoot) {
                    this.titleLabel.Text = rootTitle;
                    this.breadCrumbStackPanel.Children.Add(titleLabel);
                } else {
                    // Below the root the breadcrumb reads root title > folder name, and the root
                    // part acts as a link back one level, underlined while hovered.
                    TextBlock rootLabel = new TextBlock() {
                        Text = rootTitle,
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        FontSize = Shared.Dimensions.BreadCrumbFontSize
                    };
                    rootLabel.Cursor = Cursors.Hand;
                    rootLabel.MouseDown += (object sender, MouseButtonEventArgs args) => {
                        this.NavigateToParent();
                    };
                    rootLabel.MouseEnter += (object sender, MouseEventArgs args) => {
                        rootLabel.TextDecorations.Add(TextDecorations.Underline);
                    };
                    rootLabel.MouseLeave += (object sender, MouseEventArgs args) => {
                        rootLabel.TextDecorations.Clear();
                    };

                    this.titleLabel.Text = "  >  " + this.folder.Name;

                    this.breadCrumbStackPanel.Children.Add(rootLabel);
                    this.breadCrumbStackPanel.Children.Add(titleLabel);
                }

                this.addButton.Content = StringLocalization.Localized("ClcAddFolder");


                // Dropping files is only allowed inside a folder, which matches the add button
                // adding files only there.
                this.itemsListBox.AllowDrop = !isRoot;
                
                this.itemsListBox.Items.Clear ();
                // Iterates a copy of Items, so changes to the folder made while DoEvents runs
                // below cannot invalidate this loop.
                foreach (CustomLocalContentItem item in this.folder.Items.ToList()) {
                    CustomLocalContentItemControl itemControl = new CustomLocalContentItemControl ();
                    itemControl.Item = item;

                    // Captured for each item, so every row's delete and edit handlers see the
                    // right kind of item.
                    bool isFolder = item is CustomLocalContentFolder;

                    itemControl.deleteButton.Source = Shared.Images.SourceForImageName ("trash.png");
                    itemControl.deleteButton.MouseDown += (object sender, MouseButtonEventArgs args) => {
                        // Marks the mouse event handled so that it stops bubbling past the button.
                        args.Handled = true;

                        string messageCaption = isFolder
                            ? StringLocalization.Localized("ClcRemoveFolderCaption")
                            : StringLocalization.Localized("ClcRemoveFileCaption");
                        string messageText = string.Format(isFolder
                                ? StringLocalization.Localized("ClcRemoveFolderMessageFormat")
                                : StringLocalization.Localized("ClcRemoveFileMessageFormat"),
                            item.Name
                        );
                        // The dialog's default result is No, so pressing Enter does not delete.
                        MessageBoxResult result = MessageBox.Show(
                            messageText,
                            messageCaption,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.None,
                            MessageBoxResult.No
                        );
                        if (result == MessageBoxResult.Yes) {
                            itemControl.Item.Remove();
                            CustomLocalContentManager.Shared.Save();
                            this.Update();
                        }
                    };

                    // Only folders can be renamed; for files the edit button is taken out of the
                    // row's button panel rather than hidden.
                    bool displayEditButton = isFolder;
                    if (displayEditButton) {
                        itemControl.editButton.Source = Shared.Images.SourceForImageName ("edit.png");
                        itemControl.editButton.MouseDown += (object sender, MouseButtonEventArgs args) => {
                            args.Handled = true;
                            CustomLocalContentCreateFolderWindow folderNameWindow;
                            (folderNameWindow = new CustomLocalContentCreateFolderWindow {
                                Mode = CustomLocalContentCreateFolderWindow.PurposeMode.Rename,
                                InitialFolderName = item.Name
                            }).WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            if (folderNameWindow.ShowDialog(MainWindow.Instance) ?? false) {
                                string folderName = folderNameWindow.folderNameTextBox.Text ?? "";
                                // Whatever text the dialog holds becomes the name, with null
                                // turned into an empty string.
                                item.Name = folderName;
                                CustomLocalContentManager.Shared.Save();
                                this.Update();
                            }
                        };
                    } else {
                        itemControl.rightButtonsStackPanel.Children.Remove (itemControl.editButton);
                    }

                    itemControl.Update ();
                    this.itemsListBox.Items.Add (itemControl);

                    System.Windows.Forms.Application.DoEvents ();       /* Refresh UI to give impression of speediness */
                    if (!this.itemsListBox.Items.Contains (itemControl)) {
                        return;                                          /* an Update run while the events were handled has built the list */
                    }
                }
            }
        }

        /// <summary>
        /// Sets the drag effect during DragEnter and DragOver: Link only when every dropped path is
        /// an existing file, and None as soon as one is missing or is a directory. When the data
        /// carries no file-drop format, the flag stays true and Link is still shown.
        /// </summary>
        private void HandleDraggedFiles(object sender, DragEventArgs e) {
            bool allFilesAreSupported = true;
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true) {
                string[] filePaths = (string[])e.Data.GetData (DataFormats.FileDrop, true);
                foreach (string filePath in filePaths) {
                    bool fileExists = File.Exists (filePath);
                    if (!fileExists) {
                        allFilesAreSupported = false;
                        break;
                    }

                    if (FileSystem.IsDirectory (filePath)) {
                        allFilesAreSupported = false;
                        break;
                    }
                }
            }
            e.Effects = allFilesAreSupported ? DragDropEffects.Link : DragDropEffects.None;
            e.Handled = true;
        }

        private void itemsListBox_PreviewDragEnter(object sender, DragEventArgs e) {
        }

        private void itemsListBox_DragEnter(object sender, DragEventArgs e) {
            HandleDraggedFiles(sender, e);
        }

        private void itemsListBox_DragOver(object sender, DragEventArgs e) {
            HandleDraggedFiles(sender, e);
        }

        /// <summary>
        /// Unlike the drag check, a drop with some bad paths is still accepted: missing paths and
        /// directories are skipped silently, duplicates are reported, and the rest are added. Save
        /// and Update run only if at least one file was added.
        /// </summary>
        private void itemsListBox_Drop(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true) {
                string[] filePaths = (string[])e.Data.GetData (DataFormats.FileDrop, true);
                bool anyValidFiles = false;
                string badAssetFileNames = "";
                foreach (string filePath in filePaths) {
                    if (File.Exists (filePath) && !FileSystem.IsDirectory (filePath)) {
                        string fileName = new FileInfo(filePath).Name;

                        // Uses the same name-and-path duplicate rule as the add button.
                        if (this.folder.Items.Exists(x => {
                                return x.TypeId == "file"
                                    && ((CustomLocalContentFile)x).Name == fileName
                                    && ((CustomLocalContentFile)x).FilePath == filePath;
                            })) {
                            badAssetFileNames += "- " + fileName + System.Environment.NewLine;
                            continue;
                        } else {
                            this.Folder.AddFile(filePath, fileName);
                            anyValidFiles = true;
                        }
                    }
                }

                if (badAssetFileNames != "") {
                    MessageBox.Show(MainWindow.Instance,
                      string.Format(StringLocalization.Localized ("multipleAssetsAlreadyInCustomLocalContentFolder"),
                        badAssetFileNames)
                    );
                }

                if (anyValidFiles) {
                    CustomLocalContentManager.Shared.Save();
                    this.Update();
                }
            }
        }
    }
}
