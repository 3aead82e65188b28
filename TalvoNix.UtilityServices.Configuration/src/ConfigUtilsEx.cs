using System;
using System.Security.Cryptography;
using System.Text;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Encryption of stored passwords with caller-supplied key material (AES with a PBKDF2-derived key).
	/// Like ConfigUtils, encrypted values carry the ConfigUtils.EncrypedPasswordPrefix marker: Encrypt leaves
	/// marked values alone and Decrypt returns unmarked (plain) values as they are.
	/// </summary>
	public static class ConfigUtilsEx
	{
		/// <summary>Global values the callers build their key material from (set by AppConfiguration.Initialize).</summary>
		public static ulong[] Init { get; set; }

		public static string Encrypt(string value, byte[] key, string passphrase, int iterations, Guid salt)
		{
			if (string.IsNullOrEmpty(value) || value.StartsWith(ConfigUtils.EncrypedPasswordPrefix))
				return value;
			try
			{
				using (Aes aes = CreateAes(key, passphrase, iterations, salt))
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] plain = Encoding.UTF8.GetBytes(value);
					return ConfigUtils.EncrypedPasswordPrefix + Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				return value;
			}
		}

		public static string Decrypt(string value, byte[] key, string passphrase, int iterations, Guid salt)
		{
			if (value == null || !value.StartsWith(ConfigUtils.EncrypedPasswordPrefix))
				return value;
			try
			{
				using (Aes aes = CreateAes(key, passphrase, iterations, salt))
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					byte[] cipher = Convert.FromBase64String(value.Substring(ConfigUtils.EncrypedPasswordPrefix.Length));
					return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				return null;
			}
		}

		private static Aes CreateAes(byte[] key, string passphrase, int iterations, Guid salt)
		{
			Aes aes = Aes.Create();
			using (var derive = new Rfc2898DeriveBytes(passphrase + Convert.ToBase64String(key), salt.ToByteArray(), Math.Max(iterations, 1)))
			{
				aes.Key = derive.GetBytes(32);
				aes.IV = derive.GetBytes(16);
			}
			return aes;
		}
	}
}
