/*
 * Shows one asset mail list for editing and sending: assigning AssetMailList loads its attachments
 * and recipients, then fills the subject, body, recipient boxes and the attachment list. Each
 * attachment row gets a delete handler and an open-on-click handler. The sizes of attachment files
 * found under the HTML folder are summed and compared with a configured threshold to show or hide
 * a warning row. Save copies the boxes back into the model, rebuilds its recipients and stores it.
 * Send saves first, then hands the list to the mailer, whose callback records the list's status as
 * "Sent" or "Error". AssetMailList must be assigned before Update, save or send run, since each of
 * them reads it.
 */
using BribeRen.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using BribeRen.Communication.AssetMailList;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using BribeRen.Communication;
using Util;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;

namespace BribeRen.UI
{
    public partial class AssetMailListDetailControl : UserControl
    {
        /// <summary>
        /// Built once in the constructor and passed to the mailer on every send; the second
        /// argument is extra detail that is logged only on failure.
        /// </summary>
        private readonly Action<AssetMailSendResult, object> sendEmailCallback;
        private AssetMailList assetMailList;
        private List<MailAttachment> assetMailListAttachments;
        /// <summary>
        /// Byte total of the attachment files that exist on disk; it is reset and summed again in
        /// Update and after each delete, so it never keeps values from removed rows.
        /// </summary>
        private double assetMailListAttachmentsSize;
        private List<MailRecipient> assetMailListRecipients;

        /// <summary>
        /// The setter collects attachments and recipients before calling Update, because Update and
        /// prefillRecipientTextBoxes read both lists.
        /// </summary>
        public AssetMailList AssetMailList
        {
            get { return assetMailList; }
            set
            {
                assetMailList = value;
                CollectAttachments();
                CollectRecipients();
                Update();   
            }
        }

        public List<MailAttachment> AssetMailListAttachments
        {
            get { return assetMailListAttachments; }
            set { assetMailListAttachments = value; }
        }

        void CollectAttachments()
        {
            AssetMailListAttachments = assetMailList.MailAttachments().ToList();            
        }

        public List<MailRecipient> AssetMailListRecipients
        {
            get { return assetMailListRecipients; }
            set { assetMailListRecipients = value; }
        }

        void CollectRecipients()
        {
            AssetMailListRecipients = assetMailList.MailRecipients().ToList();
        }

        /// <summary>
        /// Rebuilds the view from the model; clearing the items box and zeroing the size first lets
        /// repeated calls, as from Localize, avoid duplicate rows and a doubled total.
        /// </summary>
        void Update()
        {
            subjectBox.Text = assetMailList.Subject;
            bodyBox.Text = assetMailList.Body;
            prefillRecipientTextBoxes();
            titleLabel.Text = string.Format("  >  {0}", assetMailList.Title);

            assetMailListItemsBox.Items.Clear();
            assetMailListAttachmentsSize = 0;

            foreach (MailAttachment assetMailListAttachment in assetMailListAttachments)
            {
                var itemControl = new AssetMailListItemControl();
                itemControl.Item = assetMailListAttachment;
                addAttachmentSize(assetMailListAttachment);
                UpdateListOnAdd(itemControl, assetMailListAttachment);
            }

            displayAttachmentSizeWarning();
        }

        /// <summary>
        /// The attachment path is resolved relative to the configured HTML folder; a file that no
        /// longer exists adds nothing, so it neither counts toward the warning nor raises an error
        /// here.
        /// </summary>
        void addAttachmentSize(MailAttachment assetMailListAttachment)
        {
            var path = Path.Combine(Shared.Config.HtmlFolderPath, assetMailListAttachment.AssetFileReference);
            var fileInfo = new FileInfo(path);

            if (fileInfo.Exists)
            {
                assetMailListAttachmentsSize += fileInfo.Length; 
            }
        }

        /// <summary>
        /// The comparison is strict, so a total exactly at the threshold hides the row. Example:
        /// threshold 10,000,000 and files of 6,000,000 and 5,000,000 bytes give 11,000,000, so the
        /// row is 96 high; after deleting the larger file it drops to 0.
        /// </summary>
        void displayAttachmentSizeWarning()
        {
            var fileSizeThreshold = Shared.Config.AssetMailListAttachmentSizeThreshold;

            if (fileSizeThreshold < assetMailListAttachmentsSize)
            {
                warningRow.Height = new System.Windows.GridLength(96);
            }
            else
            {
                warningRow.Height = new System.Windows.GridLength(0);
            }
        }

        /// <summary>
        /// Addresses are grouped by their Type string, and any type other than "recipient" or
        /// "copyrecipient" is dropped. Two recipients "a" and "b" become "a; b". A box is written
        /// only when its group is non-empty, so an empty group leaves the box's earlier text in
        /// place.
        /// </summary>
        void prefillRecipientTextBoxes()
        {
            List<string> recipientsList = new List<string>();
            List<string> copyRecipientsList = new List<string>();

            foreach (MailRecipient r in AssetMailListRecipients)
            {
                switch (r.Type) 
                {
                    case "recipient":
                        recipientsList.Add(r.Address);
                        break;
                    case "copyrecipient":
                        copyRecipientsList.Add(r.Address);
                        break;
                    default:
                        break;
                }
            }

            if (recipientsList.Count > 0)
            {
                recipientsBox.Text = String.Join("; ", recipientsList);
            }

            if (copyRecipientsList.Count > 0)
            {
                copyRecipientsBox.Text = String.Join("; ", copyRecipientsList);
            }
        }

        /// <summary>
        /// Wires one attachment row before adding it to the list box; the lambdas capture this row
        /// and this attachment, which the delete handler later removes.
        /// </summary>
        void UpdateListOnAdd(AssetMailListItemControl itemControl, MailAttachment assetMailListAttachment)
        {
            itemControl.deleteButton.Source = Shared.Images.SourceForImageName("trash.png");
            itemControl.deleteButton.MouseDown += (sender, args) =>
            {
                // Marking the event handled keeps the row's own MouseDown handler, which opens the
                // file, from also running for a click on the trash icon.
                args.Handled = true;
                string messageTitle = StringLocalization.Localized("ClcRemoveFolderCaption");
                string messageText = string.Format(StringLocalization.Localized("ClcRemoveFolderMessageFormat"), assetMailListAttachment != null ? assetMailListAttachment.AssetFileName : "");

                if (MessageBox.Show(messageText, messageTitle, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The attachment is deleted from the database, then from the in-memory list
                    // and the list box, and the size is summed again from the remaining
                    // attachments so the warning matches what is left.
                    Database.DeleteEntityWithId<MailAttachment>(assetMailListAttachment.Id);
                    assetMailListAttachments.Remove(assetMailListAttachment);
                    UpdateListOnDelete(itemControl);
                    assetMailListAttachmentsSize = 0;
                    assetMailListAttachments.ForEach(addAttachmentSize);
                    displayAttachmentSizeWarning();
                }
            };

            // The edit button is both hidden and excluded from hit testing, so it takes no clicks.
            itemControl.editButton.Visibility = Visibility.Hidden;
            itemControl.editButton.IsHitTestVisible = false;

            itemControl.MouseDown += (sender, args) =>
            {
                var attachment = itemControl.Item as MailAttachment;
                if (attachment != null)
                {
                    // The HTML folder is created if it does not exist before the path is built; if
                    // the file is gone, a localized error is shown instead of navigating.
                    var attachmentPath = Path.Combine(FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(Shared.Config.HtmlFolderPath), attachment.AssetFileReference);
                    var fileInfo = new FileInfo(attachmentPath);
                    if (fileInfo.Exists)
                    {
                        MainWindow.Instance.NavigateToFile(attachmentPath);
                    }
                    else
                    {
                       MessageBox.Show(MainWindow.Instance, StringLocalization.Localized("AmlAttachmentNoLongerAvailableError"));
                    }
                }
            };

            itemControl.Update();
            assetMailListItemsBox.Items.Add(itemControl);
            // Processes pending window messages after each row is added, as Update adds rows one
            // by one in a loop.
            System.Windows.Forms.Application.DoEvents();
        }

        void UpdateListOnDelete(AssetMailListItemControl itemControl)
        {
            assetMailListItemsBox.Items.Remove(itemControl);
            itemControl = null;
            System.Windows.Forms.Application.DoEvents();
        }

        void NavigateToParent()
        {
            MainWindow.Instance.OpenAssetMailListControl();
        }

        /// <summary>
        /// Sets up visuals, localized texts and event handlers; the model is not touched until
        /// AssetMailList is assigned.
        /// </summary>
        public AssetMailListDetailControl()
        {            
            InitializeComponent();

            Background = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.mainWindowColorBackground);

            // The Image control is only used to load the picture; its Source becomes an image
            // brush that replaces the solid background set just above.
            ImageBrush backgroundBrush = new ImageBrush();
            Image imageControl = new Image();
            imageControl.Source = Shared.Images.SourceForImageName("bg.png");
            imageControl.Stretch = Stretch.None;
            imageControl.Margin = new Thickness(0, 0, 0, 0);
            backgroundBrush.ImageSource = imageControl.Source;
            backgroundBrush.Stretch = Stretch.Uniform;
            backgroundBrush.AlignmentY = AlignmentY.Top;
            backgroundBrush.AlignmentX = AlignmentX.Center;
            Background = backgroundBrush;

            warningLabel.FontSize = Shared.Dimensions.LocalContentItemFontSize;
            warningLabel.Foreground = ColorToSolidColorBrush.ToSolidColorBrush(Shared.Colors.textColorPrimary);
            
            // The warning text includes the human-readable form of the same threshold that
            // displayAttachmentSizeWarning compares against.
            warningLabel.Text = string.Format(StringLocalization.Localized("AmlAttachmentSizeWarning"), Shared.Config.AssetMailListAttachmentSizeThresholdHuman);
            warningIcon.Source = Shared.Images.SourceForImageName("btn_info.png");

            titleLabel.FontSize = Shared.Dimensions.BreadCrumbFontSize;
            rootLabel.FontSize = Shared.Dimensions.BreadCrumbFontSize;
            rootLabel.Text = StringLocalization.Localized("AmlRootTitle");

            rootLabel.Cursor = Cursors.Hand;
            rootLabel.MouseDown += (sender, args) =>
            {
                NavigateToParent();
            };

            rootLabel.MouseEnter += (sender, args) =>
            {
                rootLabel.TextDecorations.Add(System.Windows.TextDecorations.Underline);
            };
            rootLabel.MouseLeave += (sender, args) =>
            {
                rootLabel.TextDecorations.Clear();                
            };

            backButton.Source = Shared.Images.SourceForImageName("back_arrow.png");
            backButton.MouseDown += (sender, args) =>
            {
                NavigateToParent();
            };

            bodyBox.PlaceholderColor = Shared.Colors.lightColor;
            subjectBox.PlaceholderColor = Shared.Colors.lightColor;
            copyRecipientsBox.PlaceholderColor = Shared.Colors.lightColor;
            recipientsBox.PlaceholderColor = Shared.Colors.lightColor;

            attachmentLabel.FontSize = Shared.Dimensions.ModalWindowTitleFontSize;
            attachmentLabel.Content = StringLocalization.Localized("AmlAttachments");

            bodyBox.Placeholder = StringLocalization.Localized("AmlBodyPlaceholder");
            subjectBox.Placeholder = StringLocalization.Localized("AmlSubjectPlaceholder");
            recipientsBox.Placeholder = StringLocalization.Localized("AmlRecipientsPlaceholder");
            copyRecipientsBox.Placeholder = StringLocalization.Localized("AmlCopyRecipientsPlaceholder");

            saveButton.SetupAsTextButton(StringLocalization.Localized("AmlSaveFolder"));

            sendButton.SetupAsTextButton(StringLocalization.Localized("AmlSendFolder"));
            
            // Saving persists the current box contents and then confirms with a message; the list
            // is not sent.
            saveButton.MouseDown += (sender, args) =>
            {
                saveAssetMailList();
                MessageBox.Show(MainWindow.Instance, StringLocalization.Localized("AmlSaveSuccessful"));
            };

            // Saving first means the mailer receives the current subject, body and the parsed
            // recipient boxes rather than the last stored values.
            sendButton.MouseDown += (sender, args) =>
            {
                saveAssetMailList();
                sendAssetMailList();
            };

            // Any result not listed in the switch leaves the status and database unchanged and
            // shows nothing.
            sendEmailCallback = (assetMailSendResult, result) =>
            {
                switch (assetMailSendResult)
                {
                    case AssetMailSendResult.SendSuccessful:
                        notifySendMailSuccess();
                        break;
        
                    case AssetMailSendResult.SendFailedNoRecipients:
                        notifySendMailError("AmlSendFailedNoRecipients", result);
                        break;

                    case AssetMailSendResult.SendFailedAttachmentsMissing:
                        notifySendMailError("AmlSendFailedAttachmentsMissing", result);
                        break;

                    case AssetMailSendResult.SendFailedException:
                        notifySendMailError("AmlSendFailedException", result);
                        break;
                }
            };
        }

        /// <summary>
        /// Success only records the "Sent" status and stores the list; no message is shown.
        /// </summary>
        void notifySendMailSuccess()
        {
            assetMailList.Status = "Sent";
            Database.AddEntity(assetMailList); 
        }

        /// <summary>
        /// The result is dynamic, so the log uses its ToString when present, and a null result
        /// gives a shorter line. The status is stored as "Error" before the localized message for
        /// the given key is shown.
        /// </summary>
        void notifySendMailError(string messageKey, dynamic result)
        {
            if (result != null)
            {
                Log.WriteLine(String.Format(@"could not send asset mail list. ID: {0} Title: {1} Exception: {2}", assetMailList.Id, assetMailList.Title, result.ToString())); 
            }
            else
            {
                Log.WriteLine(String.Format(@"could not send asset mail list. ID: {0} Title: {1}", assetMailList.Id, assetMailList.Title)); 
            }
                        
            assetMailList.Status = "Error";
            Database.AddEntity(assetMailList);            
            MessageBox.Show(MainWindow.Instance, StringLocalization.Localized(messageKey));
        }

        /// <summary>
        /// Reruns Update, which also reloads the boxes from the model, so text typed but not saved
        /// is replaced.
        /// </summary>
        internal void Localize()
        {            
            Update();
        }

        /// <summary>
        /// The boxes are copied into the model and the recipients parsed before AddEntity, so the
        /// stored entity carries the edited values.
        /// </summary>
        internal void saveAssetMailList()
        {
            assetMailList.Subject = subjectBox.Text;
            assetMailList.Body = bodyBox.Text;          
            
            parseEmailRecipients();
            Database.AddEntity(assetMailList);
        }
        
        /// <summary>
        /// Recipients come before copy recipients in the new list, which replaces both the model's
        /// recipients and the cached list used for prefilling.
        /// </summary>
        void parseEmailRecipients()
        {
            List<MailRecipient> recipientsList = new List<MailRecipient>();

            recipientsList.AddRange(addRecipientsFromString(recipientsBox.Text, "recipient"));
            recipientsList.AddRange(addRecipientsFromString(copyRecipientsBox.Text, "copyrecipient"));

            assetMailList.SetMailRecipients(recipientsList);
            AssetMailListRecipients = recipientsList;
        }

        List<MailRecipient> addRecipientsFromString(string recipientsString, string type)
        {
            List<MailRecipient> recipients = new List<MailRecipient>();

            Regex re = new Regex("[ ;,\\s]+");
            string result = re.Replace(recipientsString, ";");

            var recipientStrings = result.Split(';');
            foreach (string emailAddress in recipientStrings)
            {
                if (emailAddress.Length > 0)
                {
                    recipients.Add(new MailRecipient {AssetMailListId = assetMailList.Id, Address = emailAddress, Type = type });
                }
            }
            return recipients;
        }

        /// <summary>
        /// Delivery outcomes are reported only through sendEmailCallback, which updates the status
        /// and database.
        /// </summary>
        internal void sendAssetMailList()
        {
            AssetListMailer.deliverAssetMailList(assetMailList, sendEmailCallback);
        }
    }
}
