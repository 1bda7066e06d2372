using System;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
	/// <summary>
	/// Decrypts the passwords kept in StartUp.Xml and ConexionNEL.xml. The text is the Base64 of
	/// OpenSSL's salted format ("Salted__", 8 bytes of salt, then AES-256-CBC), whose key and IV
	/// are derived from the key string with PBKDF2 (HMAC-SHA1, 10000 iterations), as written by
	/// openssl enc -aes-256-cbc -pbkdf2 -md sha1 -iter 10000 -a -A -pass pass:KEY
	/// </summary>
	public class Encryption
	{
		public static string Decrypt (string cipherText, string key)
		{
			byte[] data = Convert.FromBase64String (cipherText);
			byte[] salt = new byte[8];
			Array.Copy (data, 8, salt, 0, 8);
			using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes (key, salt, 10000))
			using (Aes aes = Aes.Create ())
			{
				aes.Key = derived.GetBytes (32);
				aes.IV = derived.GetBytes (16);
				using (ICryptoTransform decryptor = aes.CreateDecryptor ())
					return Encoding.UTF8.GetString (decryptor.TransformFinalBlock (data, 16, data.Length - 16));
			}
		}
	}
}
