namespace BribeRen.Communication
{
    namespace AssetMailList
    {
        /// <summary>The result of sending an asset mail.</summary>
        public enum AssetMailSendResult
        {
            /// <summary>Sending was successful.</summary>
            SendSuccessful,

            /// <summary>Sending failed because of an unexpected exception.</summary>
            SendFailedException,

            /// <summary>Sending failed because there were no recipients specified.</summary>
            SendFailedNoRecipients,

            /// <summary>Sending failed because the required attachments were missing.</summary>
            SendFailedAttachmentsMissing,
        }
    }
}
