/*
 * Builds an Outlook mail item from an asset mail list and shows it to the user, reporting the
 * outcome through a callback rather than a return value. deliverAssetMailList stores a new Outlook
 * application object in a static field. assembleEmail then fills body and subject, adds
 * recipients, and copies asset files into a staging folder to attach them, stopping at the first
 * failing step. Only a fully assembled message is displayed, and the staged files are deleted
 * afterwards whatever the result. Any exception is reported as SendFailedException, with the
 * exception as the callback's second argument.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Forms;
using BribeRen.Model;

namespace BribeRen.Communication.AssetMailList {
   public class AssetListMailer {
      private static Microsoft.Office.Interop.Outlook.Application outlookAppInterface;

      internal static void deliverAssetMailList(BribeRen.Model.AssetMailList assetMailList, System.Action<AssetMailSendResult, Object> sendEmailCallback) {
         try {
            initializeOutlookApplicationInterface();
            assembleEmail(assetMailList, sendEmailCallback);

         } catch (System.Exception ex) {
            sendEmailCallback(AssetMailSendResult.SendFailedException, ex);
         }
      }

      private static void assembleEmail(BribeRen.Model.AssetMailList assetMailList, System.Action<AssetMailSendResult, Object> sendEmailCallback) {
         var sendResult = AssetMailSendResult.SendSuccessful;

         var outlookMsg = (Microsoft.Office.Interop.Outlook.MailItem)outlookAppInterface.CreateItem(OlItemType.olMailItem);
         // A null body becomes an empty string, so the HTMLBody.Length read when positioning
         // attachments always has a string to measure.
         outlookMsg.HTMLBody = assetMailList.Body ?? "";
         outlookMsg.Subject = assetMailList.Subject;

         // add recipients
         sendResult = assembleRecipients(outlookMsg, assetMailList.MailRecipients());

         // add attachments
         if (sendResult == AssetMailSendResult.SendSuccessful) { 
            // assembleRecipients returns SendSuccessful in every case, so in practice this runs
            // whenever no exception occurred.
            sendResult = assembleAttachments(outlookMsg, assetMailList.MailAttachments());
         }

         if(sendResult == AssetMailSendResult.SendSuccessful) {
            Inspector inspector = outlookMsg.GetInspector;
            // Passing true shows the message window modally, so the cleanup below waits until the
            // user closes it.
            inspector.Display(true);
         }

         cleanupMailAttachmentsDirectory();

         sendEmailCallback(sendResult, null);
         outlookMsg = null;
      }

      private static AssetMailSendResult assembleAttachments(MailItem outlookMsg, IEnumerable<MailAttachment> mailAttachments) {
         var attachmentsFolderPath = Shared.Config.AssetMailAttachmentsFolderPath;

         // The staging folder is wiped and recreated first, so files left from an earlier message
         // are never attached.
         FileSystem.DeleteDirectoryWithContents(attachmentsFolderPath);
         FileSystem.DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(attachmentsFolderPath);

         // copy attachment files to outgoing mail directory
         foreach (BribeRen.Model.MailAttachment mailAttachment in mailAttachments) {
            var fileName = mailAttachment.AssetFileName;
            var assetSourceFilePath = Path.Combine(Shared.Config.HtmlFolderPath, mailAttachment.AssetFileReference);

            if (File.Exists(assetSourceFilePath)) {
               var destFilePath = Path.Combine(attachmentsFolderPath, fileName);

               // Overwrite is on, so two attachments with the same AssetFileName become one file
               // on disk, though the message gets an attachment for each.
               File.Copy(assetSourceFilePath, destFilePath, true);

               if (File.Exists(destFilePath)) {
                  // Outlook Attachment API = https://msdn.microsoft.com/en-us/VBA/Outlook-VBA/articles/attachments-add-method-outlook
                  var position = outlookMsg.HTMLBody.Length + 1;
                  int attachType = (int)Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue;

                  outlookMsg.Attachments.Add(destFilePath, attachType, position);
               } else {
                  return AssetMailSendResult.SendFailedAttachmentsMissing;
               }
            } else {
               // The first missing source file ends the loop; attachments already added stay on
               // the message, but assembleEmail then does not display it.
               return AssetMailSendResult.SendFailedAttachmentsMissing;
            }
         }

         // An empty attachment list reaches here directly and counts as success.
         return AssetMailSendResult.SendSuccessful;
      }

      private static AssetMailSendResult assembleRecipients(MailItem outlookMsg, IEnumerable<MailRecipient> mailRecipients) {
         var recipientsCollection = outlookMsg.Recipients;

         foreach (var mailRecipient in mailRecipients) {
            var recipient = recipientsCollection.Add(mailRecipient.Address);

            // Types other than these two strings keep whatever type Outlook gave the recipient on
            // Add.
            switch (mailRecipient.Type) {
               case "recipient":
                  recipient.Type = (int)OlMailRecipientType.olTo;
                  break;

               case "copyrecipient":
                  recipient.Type = (int)OlMailRecipientType.olCC;
                  break;
            }
         }

         // The return value of ResolveAll is ignored, so unresolved addresses do not change the
         // result.
         outlookMsg.Recipients.ResolveAll();

         return AssetMailSendResult.SendSuccessful;
      }

      private static void cleanupMailAttachmentsDirectory() {
         var attachmentsFolderPath = Shared.Config.AssetMailAttachmentsFolderPath;
         var attachmentsFolder = new DirectoryInfo(attachmentsFolderPath);

         // Only files directly in the folder are deleted; the folder itself stays for the next
         // message.
         foreach (var file in attachmentsFolder.GetFiles()) {
            file.Delete();
         }
      }

      private static void initializeOutlookApplicationInterface() {
         // Each delivery creates a new Application object, replacing the previous one in the
         // shared static field.
         outlookAppInterface = new Microsoft.Office.Interop.Outlook.Application();
      }
   }
}
