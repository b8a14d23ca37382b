/*
 * Turns text into Base64 AES ciphertext and back, with the key and IV both drawn from one
 * password-based derivation of a fixed key string and a fixed salt.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

public static class EncryptionHelper
{
	public static string Encrypt(string clearText)
	{
		string key = "ENCRYPTION_KEY_PLACEHOLDER";

		byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
		using (Aes encryptor = Aes.Create())
		{
			Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
			// Key and IV come from successive output of the same derivation, 32 bytes then 16;
			// Decrypt repeats that exact sequence, so changing the string, the salt or the order
			// here stops anything already encrypted from decrypting.
			encryptor.Key = pdb.GetBytes(32);
			encryptor.IV = pdb.GetBytes(16);
			using (MemoryStream ms = new MemoryStream())
			{
				using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
				{
					cs.Write(clearBytes, 0, clearBytes.Length);
					cs.Close();
				}
				clearText = Convert.ToBase64String(ms.ToArray());
			}
		}
		return clearText;
	}

	public static string Decrypt(string cipherText)
	{
		string key = "ENCRYPTION_KEY_PLACEHOLDER";
		// Turns spaces back into '+', a Base64 character; left as spaces they would be skipped as
		// whitespace by FromBase64String and the bytes would decode wrongly.
		cipherText = cipherText.Replace(" ", "+");
		byte[] cipherBytes = Convert.FromBase64String(cipherText);
		using (Aes encryptor = Aes.Create())
		{
			Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
			encryptor.Key = pdb.GetBytes(32);
			encryptor.IV = pdb.GetBytes(16);
			using (MemoryStream ms = new MemoryStream())
			{
				using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
				{
					cs.Write(cipherBytes, 0, cipherBytes.Length);
					cs.Close();
				}
				// Decodes as UTF-16 to match the Encoding.Unicode bytes Encrypt started from.
				cipherText = Encoding.Unicode.GetString(ms.ToArray());
			}
		}
		return cipherText;
	}
}
