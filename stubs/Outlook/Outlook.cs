// Stand-in for Microsoft Outlook, which is not rebuilt: the mail item keeps what it is given and Display writes it to standard output.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAttachmentType
    {
        olByValue
    }

    public enum OlMailRecipientType
    {
        olTo,
        olCC
    }

    public class Application
    {
        /// <summary>The stand-in makes mail items only.</summary>
        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem();
        }
    }

    public class MailItem
    {
        public string HTMLBody { get; set; }
        public string Subject { get; set; }
        public Attachments Attachments { get; } = new AttachmentList();
        public Recipients Recipients { get; } = new RecipientList();
        public Inspector GetInspector => new Inspector(this);

        private class AttachmentList : List<Attachment>, Attachments
        {
            public Attachment Add(object Source, object Type, object Position, object DisplayName)
            {
                var attachment = new Attachment((string)Source);
                Add(attachment);
                return attachment;
            }
        }

        private class RecipientEntry : Recipient
        {
            public string Name;
            public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        }

        private class RecipientList : List<RecipientEntry>, Recipients
        {
            public Recipient Add(string Name)
            {
                var recipient = new RecipientEntry { Name = Name };
                Add(recipient);
                return recipient;
            }

            /// <summary>Without an address book only e-mail addresses resolve.</summary>
            public bool ResolveAll()
            {
                return TrueForAll(r => r.Name != null && r.Name.Contains("@"));
            }
        }

        internal void Write()
        {
            Console.WriteLine("Subject: " + Subject);
            foreach (RecipientEntry recipient in (RecipientList)Recipients)
                Console.WriteLine((recipient.Type == (int)OlMailRecipientType.olCC ? "CC: " : "To: ") + recipient.Name);
            foreach (Attachment attachment in (AttachmentList)Attachments)
                Console.WriteLine("Attachment: " + attachment.Source);
            Console.WriteLine(HTMLBody);
        }
    }

    public class Attachment
    {
        internal readonly string Source;

        internal Attachment(string source)
        {
            Source = source;
        }
    }

    public class Inspector : _Inspector
    {
        private readonly MailItem mailItem;

        internal Inspector(MailItem mailItem)
        {
            this.mailItem = mailItem;
        }

        /// <summary>Writes the assembled mail to standard output.</summary>
        public void Display(object Modal)
        {
            mailItem.Write();
        }
    }
}
