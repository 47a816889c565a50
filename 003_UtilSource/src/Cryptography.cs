/*
 * Encrypts and decrypts strings with a password using a symmetric cipher in CBC mode, AES by
 * default. Setup stores the salt and initialization vector in static state, and it must run before
 * Encrypt or Decrypt because both read them. Each call derives a 256-bit key from the password and
 * salt with Rfc2898DeriveBytes. Encrypt returns the ciphertext as Base64, and Decrypt turns that
 * back into UTF-8 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Util
{
	public static class Cryptography
	{
		private static int Iterations
		{
			get
			{
				return 2;
			}
		}

		private static int KeySize
		{
			get
			{
				return 256;
			}
		}

		/// <summary>
		/// Rfc2898DeriveBytes rejects salts shorter than 8 bytes, so this string's ASCII bytes must
		/// number at least 8.
		/// </summary>
		private static string Salt
		{
			get;
			set;
		}

		/// <summary>
		/// Its ASCII bytes become the IV, so they must fill exactly one cipher block, 16 bytes for
		/// AES.
		/// </summary>
		private static string Vector
		{
			get;
			set;
		}

		public static void Setup(string salt, string vector)
		{
			Salt = salt;
			Vector = vector;
		}

		public static string Encrypt(string value, string password)
		{
			return Encrypt<AesManaged>(value, password);
		}

		public static string Encrypt<T>(string value, string password)
			where T : SymmetricAlgorithm, new()
		{
			if (value == null)
			{
				return null;
			}
			var vectorBytes = Encoding.ASCII.GetBytes(Vector);
			var saltBytes = Encoding.ASCII.GetBytes(Salt);
			var valueBytes = Encoding.UTF8.GetBytes(value);

			byte[] encrypted;
			using (var cipher = new T())
			{
				var passwordBytes = new Rfc2898DeriveBytes(password, saltBytes, Iterations);
				// KeySize / 8 = 256 / 8 = 32 key bytes, an AES-256 key.
				var keyBytes = passwordBytes.GetBytes(KeySize / 8);

				cipher.Mode = CipherMode.CBC;

				using (var encryptor = cipher.CreateEncryptor(keyBytes, vectorBytes))
				{
					using (var to = new MemoryStream())
					{
						using (var writer = new CryptoStream(to, encryptor, CryptoStreamMode.Write))
						{
							writer.Write(valueBytes, 0, valueBytes.Length);
							// Writes out the final padded block before ToArray; without this the
							// last block would be missing.
							writer.FlushFinalBlock();
							encrypted = to.ToArray();
						}
					}
				}
				cipher.Clear();
			}
			return Convert.ToBase64String(encrypted);
		}

		public static string Decrypt(string value, string password)
		{
			return Decrypt<AesManaged>(value, password);
		}

		public static string Decrypt<T>(string value, string password) where T : SymmetricAlgorithm, new()
		{
			var vectorBytes = Encoding.ASCII.GetBytes(Vector);
			var saltBytes = Encoding.ASCII.GetBytes(Salt);
			// Base64 parsing runs before the try, so malformed text throws instead of returning
			// String.Empty.
			var valueBytes = Convert.FromBase64String(value);

			byte[] decrypted;
			int decryptedByteCount;

			using (var cipher = new T())
			{
				var passwordBytes = new Rfc2898DeriveBytes(password, saltBytes, Iterations);
				var keyBytes = passwordBytes.GetBytes(KeySize / 8);

				cipher.Mode = CipherMode.CBC;

				try
				{
					using (var decryptor = cipher.CreateDecryptor(keyBytes, vectorBytes))
					{
						using (var from = new MemoryStream(valueBytes))
						{
							using (var reader = new CryptoStream(from, decryptor, CryptoStreamMode.Read))
							{
								// Padded CBC plaintext is never longer than its ciphertext, so
								// this buffer is large enough; decryptedByteCount then trims it to
								// the bytes actually read.
								decrypted = new byte[valueBytes.Length];
								decryptedByteCount = reader.Read(decrypted, 0, decrypted.Length);
							}
						}
					}
				}
				catch (Exception)
				{
					// A wrong password or IV typically fails here on padding, and the caller gets
					// an empty string rather than an exception.
					return String.Empty;
				}
				finally
				{
					cipher.Clear();
				}
			}

			return Encoding.UTF8.GetString(decrypted, 0, decryptedByteCount);
		}
	}
}
