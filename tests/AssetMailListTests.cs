using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BribeRen;
using BribeRen.Communication.AssetMailList;
using BribeRen.Model;
using Xunit;

namespace Tests
{
    public class AssetMailListTests : ProgramTest
    {
        /// <summary>A list as AssetMailListControl creates it, with recipients as AssetMailListDetailControl saves them.</summary>
        private static AssetMailList SavedList(string attachmentFileReference)
        {
            var assetMailList = new AssetMailList { Title = "Angebot", Subject = "Ihr Angebot", Body = "<p>Anbei</p>" };
            Database.AddEntity(assetMailList);
            assetMailList.SetMailRecipients(new List<MailRecipient> {
                new MailRecipient { Address = "kunde@example.com", Type = MailRecipient.Types.Recipient },
                new MailRecipient { Address = "chef@example.com", Type = MailRecipient.Types.CopyRecipient }
            });
            assetMailList.addMailAttachment(new MailAttachment { AssetId = 7, AssetFileName = "Prospekt.pdf", AssetFileReference = attachmentFileReference });
            return assetMailList;
        }

        /// <summary>Sends the list as the detail control's send button does; returns the result and what Outlook displayed.</summary>
        private static Tuple<AssetMailSendResult, string> Send(AssetMailList assetMailList)
        {
            var deliver = typeof(AssetListMailer).GetMethod("deliverAssetMailList", BindingFlags.Static | BindingFlags.NonPublic);
            var output = new StringWriter();
            var console = Console.Out;
            var result = (AssetMailSendResult)(-1);
            Console.SetOut(output);
            try
            {
                deliver.Invoke(null, new object[] { assetMailList, (Action<AssetMailSendResult, object>)((sendResult, error) => result = sendResult) });
            }
            finally
            {
                Console.SetOut(console);
            }
            return Tuple.Create(result, output.ToString());
        }

        [Fact]
        public void ASavedListIsDisplayedAsOutlookMailWithItsRecipientsAndAttachment()
        {
            var file = Path.Combine(Shared.Config.HtmlFolderPath, "assets", "prospekt_7.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "pdf");

            var sent = Send(SavedList(Path.Combine("assets", "prospekt_7.pdf")));

            Assert.Equal(AssetMailSendResult.SendSuccessful, sent.Item1);
            var lines = sent.Item2.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] {
                "Subject: Ihr Angebot",
                "To: kunde@example.com",
                "CC: chef@example.com",
                "Attachment: " + Path.Combine(Shared.Config.AssetMailAttachmentsFolderPath, "Prospekt.pdf"),
                "<p>Anbei</p>"
            }, lines);
        }

        [Fact]
        public void AListWhoseDocumentIsGoneIsNotDisplayed()
        {
            var sent = Send(SavedList("assets/fehlt.pdf"));

            Assert.Equal(AssetMailSendResult.SendFailedAttachmentsMissing, sent.Item1);
            Assert.Equal("", sent.Item2);
        }

        [Fact]
        public void AListAndItsDetailsReadBackAndGoWhenItIsDeleted()
        {
            var assetMailList = SavedList("assets/prospekt_7.pdf");
            var other = SavedList("assets/anderes.pdf");
            // saving the list again, as the detail control saves and marks it, replaces its row and its recipients
            assetMailList.SetMailRecipients(new List<MailRecipient> {
                new MailRecipient { Address = "neu@example.com", Type = MailRecipient.Types.Recipient }
            });
            assetMailList.Status = AssetMailList.SendStatus.Sent;
            Database.AddEntity(assetMailList);

            Assert.Equal(2, Database.GetEntitiesInBatches<AssetMailList>().Count());
            var readBack = Database.GetEntitiesInBatches<AssetMailList>().Single(l => l.Id == assetMailList.Id);
            Assert.Equal(new[] { "Angebot", "Ihr Angebot", "<p>Anbei</p>", "Sent" }, new[] { readBack.Title, readBack.Subject, readBack.Body, readBack.Status });
            Assert.Equal(new[] { "recipient:neu@example.com" }, readBack.MailRecipients().Select(r => r.Type + ":" + r.Address));
            Assert.Equal(new[] { 7L }, readBack.getMailAttachmentAssetIds());

            Database.DeleteAssetMailList(readBack);

            Assert.Equal(new[] { other.Id }, Database.GetEntities<AssetMailList>().Select(l => l.Id));
            Assert.Empty(Database.FindMailListDetailsByAssetMailListId<MailRecipient>(assetMailList.Id));
            Assert.Empty(Database.FindMailListDetailsByAssetMailListId<MailAttachment>(assetMailList.Id));
            Assert.Equal(2, other.MailRecipients().Count());
            Assert.Single(other.MailAttachments());
        }
    }
}
