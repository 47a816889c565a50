namespace BribeRen {
    /// <summary>
    /// Represents the base set of keys used for encryption and for the tracking service.
    /// </summary>
    public abstract class Keys {
        /// <summary>
        /// Gets the key used to encrypt credentials
        /// </summary>
        /// <returns></returns>
        public virtual string CredentialsEncryptionKey { get { return "CREDENTIALS_ENCRYPTION_KEY_PLACEHOLDER"; } }

        /// <summary>
        ///  The encryption key for the device id field.
        /// </summary>
        public virtual string DeviceIdEncryptionKey { get { return "DEVICE_ID_ENCRYPTION_KEY_PLACEHOLDER"; } }

        /// <summary>
        ///  The device id encryption key for the tracking service.
        /// </summary>
        public virtual string TrackingServiceDeviceIdEncryptionKey { get { return "TRACKING_DEVICE_ID_KEY_PLACEHOLDER"; } }

        /// <summary>
        /// The vector used for encryption
        /// </summary>
        /// <returns>The vector key used to encrypt various values</returns>
        public abstract string CryptographyVector { get; }

        /// <summary>
        /// The salt used for encryption
        /// </summary>
        /// <returns>The salt key used to encrypt various values</returns>
        public abstract string CryptographySalt { get; }

        /// <summary>
        /// Gets the key used when communicating with the tracking service
        /// </summary>
        public abstract string TrackingServiceKey { get; }
    }
}
