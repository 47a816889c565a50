/*
 * Stores a mail list together with its recipients and attachments, which are separate entities
 * linked back to it through AssetMailListId. The list needs an Id before recipients or attachments
 * are set, because each child is stamped with that Id when it is inserted. Recipients are replaced
 * as a whole inside one database transaction, while attachments are only ever appended. Both kinds
 * are read back through the same Database lookup by list id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util;
using BribeRen;

namespace BribeRen.Model
{
	public class AssetMailList : AutoincrementEntity
	{
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Status { get; set; }

        public struct SendStatus {
            public const string Sent = "Sent";
            public const string Pending = "Pending";
            public const string Error = "Error";
        };

        public IEnumerable<MailRecipient> MailRecipients()
        {
            return Database.FindMailListDetailsByAssetMailListId<MailRecipient>(this.Id);
        }

        /// <summary>
        /// Replaces rather than merges: every stored recipient for this list is deleted before the
        /// given ones are inserted, all between BeginTransaction and Commit. When HasItems is false
        /// for the argument, the call only clears the existing recipients.
        /// </summary>
        public void SetMailRecipients(List<MailRecipient> mailRecipients) {
            Database.Connection.BeginTransaction();
            DeleteMailRecipients();
            if (mailRecipients.HasItems()) {
                foreach (MailRecipient mailRecipient in mailRecipients) {
                    mailRecipient.AssetMailListId = this.Id;
                    Database.AddEntity(mailRecipient);
                }
            }
            Database.Connection.Commit();
        }
        private void DeleteMailRecipients() {
            foreach (MailRecipient mailRecipient in MailRecipients()) {
                Database.DeleteEntityWithId<MailRecipient>(mailRecipient.Id);
            }
        }

        public IEnumerable<MailAttachment> MailAttachments()
        {
            return Database.FindMailListDetailsByAssetMailListId<MailAttachment>(this.Id);
        }

        /// <summary>
        /// Appends the given attachments without removing any already stored for this list, and
        /// without a transaction.
        /// </summary>
        public void SetMailAttachments(List<MailAttachment> mailAttachments) {
            if (mailAttachments.HasItems()) {
                foreach (MailAttachment mailAttachment in mailAttachments) {
                    addMailAttachment(mailAttachment);
                }
            }
        }
        public void addMailAttachment(MailAttachment mailAttachment) {
            mailAttachment.AssetMailListId = this.Id;
            Database.AddEntity(mailAttachment);
        }
        /// <summary>
        /// Queries the MailAttachment table directly instead of going through MailAttachments(),
        /// and returns only the asset ids, or an empty list when nothing is attached.
        /// </summary>
        public List<long> getMailAttachmentAssetIds() {
            return Database
              .Connection.Table<MailAttachment>()
              .Where(x => x.AssetMailListId == this.Id)
              .Select(mailAttachment => mailAttachment.AssetId)
              .ToList();
        }
    }

    public abstract class MailListDetail : AutoincrementEntity {
        /// <summary>
        /// Nullable; the Set and add methods above fill it with the owning list's Id before each
        /// insert.
        /// </summary>
        public long? AssetMailListId { get; set; }
    }
    public class MailRecipient : MailListDetail {
        public struct Types {
            public const string Recipient = "recipient";
            public const string CopyRecipient = "copyrecipient";
        };

        public string Type { get; set; }
        public string Address { get; set; }
    }
    public class MailAttachment : MailListDetail {
        public long AssetId { get; set; }
        public string AssetFileName { get; set; }
        public string AssetFileReference { get; set; }
    }
    public class AssetReference : Entity
    {
        public long AssetId { get; set; }
        public string ReferenceType { get; set; }
        public long ReferenceId { get; set; }
    }
}
