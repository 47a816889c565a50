/*
 * Decrypts Base64 text that was encrypted with AES in CBC mode, using a key and IV that are
 * derived from a shared secret and the current user's email. The 256-bit key is the SHA-256 hash
 * of the shared secret followed by the trimmed, lowercased email. The IV is the first 16 bytes of
 * that email repeated. Instance keeps one object and rebuilds it whenever the session user differs
 * from the email it was built for. Callers decrypt through decryptString or decryptStrings.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using BribeRen;

namespace Prinotor.Expertensystem
{
    internal class ExpertCryptography
    {
        /// <summary>
        /// Creates the object lazily, and replaces it when isExpired reports a user change, so the
        /// key always follows the logged-in user.
        /// </summary>
        public static ExpertCryptography Instance
        {
            get
            {
                if ((instance == null) || instance.isExpired())
                {
                    instance = new ExpertCryptography();
                }
                return instance;
            }
        }

        /// <summary>
        /// When no session user is set, the email is taken from the saved credentials and the other
        /// saved values are ignored.
        /// </summary>
        internal ExpertCryptography()
        {
            
            email = Session.User;
            if (email == null)
            {
                string savedUser;
                string savedPassword;
                string savedProducerGuid;
                string savedBestellfixToken;
                DateTime? savedBestellfixTokenExpiryDate;
                Session.LoadCredentials(out savedUser, out savedPassword, out savedProducerGuid, out savedBestellfixToken, out savedBestellfixTokenExpiryDate);
                email = savedUser;
            }


            email = email.ToLower().Trim();

            SHA256Managed CipherKeyMaker = new SHA256Managed();
            string cipherKeyString = sharedKeyBase + email;

            key = CipherKeyMaker.ComputeHash(Encoding.UTF8.GetBytes(cipherKeyString));

            StringBuilder ivStringBuilder = new StringBuilder();

            while (ivStringBuilder.Length <= 15)
            {
                ivStringBuilder.Append(email);
            }


            byte[] ivStringBytes = Encoding.UTF8.GetBytes(ivStringBuilder.ToString());

            iv = new byte[16];

            Array.Copy(ivStringBytes, 0, iv, 0, 16);
        }

        /// <summary>
        /// A missing session user counts as not expired, so an instance built from saved
        /// credentials stays in use. The comparison is against the normalized email.
        /// </summary>
        private bool isExpired()
        {
            string sessionEmail = Session.User;
            if (sessionEmail == null)
            {
                return false;
            }
            return (this.email != sessionEmail);
        }

        /// <summary>
        /// Decrypts the array in place and returns the same array. If one element throws, the
        /// earlier elements have already been replaced.
        /// </summary>
        public string[] decryptStrings(string[] dataStrings)
        {
            string data;
            // Loop through the given data
            for (int j = 0; j < dataStrings.Length; j++)
            {
                data = dataStrings[j];

                data = decryptString(data);

                // Put data in the return array
                dataStrings[j] = data;
            }

            return dataStrings;
        }

        public string decryptString(string base64CipherText)
        {
            // Tries to decrypt string, will throw exception if error occurs

            return decrypt(base64CipherText);
        }


        private string decrypt(string base64CipherText)
        {
            // Check arguments.
            if (base64CipherText == null)
                throw new ArgumentNullException("cipherText is null");
            // An empty string comes back unchanged instead of going through the cipher.
            if (base64CipherText.Length == 0)
                return base64CipherText;

            if (key == null || key.Length <= 0)
                throw new ArgumentNullException("key is empty");
            if (iv == null || iv.Length <= 0)
                throw new ArgumentNullException("iv is empty");

            // Create an RijndaelManaged object
            // with the specified key and IV.
            byte[] cipherText = Convert.FromBase64String(base64CipherText);
            // The 32-byte SHA-256 key gives AES-256. The block size and padding keep
            // RijndaelManaged's defaults.
            using (RijndaelManaged rijAlg = new RijndaelManaged() { Key = key, IV = iv, Mode = CipherMode.CBC })
            {

                // Create the streams used for decryption.   
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    // Reading the stream to its end removes the padding, and StreamReader decodes
                    // the bytes as UTF-8 by default.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, rijAlg.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                    {
                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        return new StreamReader(csDecrypt).ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Returns raw ciphertext bytes, not Base64, and rejects empty input, whereas decrypt
        /// passes empty input through.
        /// </summary>
        private byte[] encrypt(string plainText)
        {
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (key == null || key.Length <= 0)
                throw new ArgumentNullException("key");
            if (iv == null || iv.Length <= 0)
                throw new ArgumentNullException("iv");
            byte[] encrypted;
            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = key;
                rijAlg.IV = iv;
                rijAlg.Mode = CipherMode.CBC;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.   
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // The StreamWriter is disposed before this line, which closes the
                        // CryptoStream and writes the final padded block. That is why ToArray
                        // holds the complete ciphertext.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
 
            return encrypted;
        }

        /// <summary>
        /// Set in the static initializer by casting the shared keys object to Keys. The cast throws
        /// if that object is of another type.
        /// </summary>
        internal static string sharedKeyBase = ((Keys)BribeRen.Shared.Keys).ExpertensystemSharedSecretKey;
        /// <summary>
        /// Cached object returned by Instance.
        /// </summary>
        private static ExpertCryptography instance = null;
        /// <summary>
        /// Normalized email that the key and IV were derived from, and the value isExpired compares
        /// against.
        /// </summary>
        private string email;
        private byte[] key;
        private byte[] iv;
    }

    /// <summary>
    /// Adds the expert system's shared secret to the shared key set. ExpertCryptography reads it
    /// through a cast.
    /// </summary>
    public abstract class Keys : BribeRen.Keys
    {
        public abstract string ExpertensystemSharedSecretKey { get; }
    }
}
