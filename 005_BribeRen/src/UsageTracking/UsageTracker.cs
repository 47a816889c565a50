/*
 * Common base for the tracking services. It provides a static Provider slot for the active
 * tracker, a persisted event queue, a device id and a notification raised as events are tracked.
 * Subclasses implement Track and supply the short service name used as a log prefix.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Util;

namespace BribeRen.UsageTracking
{
    /// <summary>
    /// Defines an interface for a hit watching object that contains some common objects and methods used by concrete implementations.
    /// </summary>
    public abstract class UsageTracker
    {
        public static UsageTracker Provider {get; set;}
        public delegate void EventQueuedHandler(object sender, string eventName, Dictionary<string, string> parameters);
        /// <summary>
        /// The event is backed by this protected delegate so that subclasses can raise it directly.
        /// Callers null-check it because it stays null while nothing is subscribed.
        /// </summary>
        protected EventQueuedHandler eventQueued;

        public EventQueue EventQueue
        {
            get { return eventQueue; }
        }

        public event EventQueuedHandler EventQueued
        {
            add
            {
                eventQueued += value;
            }
            remove
            {
                eventQueued -= value;
            }
        }

        protected string DeviceId { get; set; }

        public abstract void Track(string eventName, Dictionary<string, string> parameters = null);

        public abstract string ServiceShortNameForLog { get; }

        /// <summary>
        /// Hashes the device info, as UTF-8, with MD5 and writes the 16 bytes as 32 uppercase hex
        /// characters. That text is then passed with the tracking device-id key to
        /// Cryptography.Encrypt. Null input returns null.
        /// </summary>
        protected string EncryptedHash(string deviceInfo)
        {
            if (deviceInfo != null)
            {
                var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(deviceInfo));
                StringBuilder builder = new StringBuilder();
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("X2"));
                }
                string hashString = builder.ToString();
                string encryptedHashString = Cryptography.Encrypt(hashString, Shared.Keys.TrackingServiceDeviceIdEncryptionKey);
                return encryptedHashString;
            }
            return null;
        }

        protected EventQueue eventQueue = new EventQueue();
    }
}
