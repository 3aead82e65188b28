using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TalvoNix.UtilityServices.Configuration
{
    /// <summary>
    /// Contains common helper methods related to configuration.
    /// </summary>
    [ComVisible(true)]
    public static class ConfigUtils
    {
        /// <summary>
        /// Values starting with this marker are treated as already encrypted: Encrypt leaves them
        /// alone and Decrypt strips the marker before decoding. A plain-text password that happens
        /// to start with it is never encrypted.
        /// </summary>
        public const string EncrypedPasswordPrefix = "[~>";

        private static readonly byte[] salt = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        /// <summary>
        /// This method is used when we want to stored encrypt
        /// passwords and so on.  It returns an encrypted version
        /// of the given password.
        /// </summary>
        /// 
        /// <param name="password">plain text</param>
        /// <param name="key">key</param>
        /// <returns>[~]cipher text</returns>
        public static string Encrypt(string password, string key)
        {
            // With no entry assembly (for example when the class is reached through COM from
            // unmanaged code), both directions pass the value through unchanged.
            if (Assembly.GetEntryAssembly() == null)
                return password;

            string success = password;
            // Null, empty and already-prefixed values are returned as given, so calling Encrypt
            // twice does not double-encrypt.
            if (success != null && success != String.Empty && !success.StartsWith(EncrypedPasswordPrefix))
                success = EncrypedPasswordPrefix + InternalEncrypt(password, key);

            return success;
        }

        /// <summary>
        /// Converts T type to a string
        /// </summary>
        /// <typeparam name="T">type</typeparam>
        /// <param name="src">value</param>
        /// <returns>convert result</returns>
        public static string ConvertToString<T>(T src)
        {
           // Convert.ToString of a null reference yields null for reference types, so the coalesce
           // guarantees callers can call Trim on the result.
           return Convert.ToString(src) ?? string.Empty;
        }

        /// <summary>
        /// This method is used when we want to retrieve
        /// an encrypted password (like username/password
        /// combinations from the registry).
        /// </summary>
        /// 
        /// <param name="password">[~]cipher text</param>
        /// <param name="key">key</param>
        /// <returns>plain text</returns>
        public static string Decrypt(string password, string key)
        {
            if (Assembly.GetEntryAssembly() == null)
                return password;

            string success = password;
            // Only prefixed values are decrypted; anything else, including plain text stored
            // earlier, is returned as it is.
            if (success != null && success.StartsWith(EncrypedPasswordPrefix))
                success = InternalDecrypt(password.Substring(EncrypedPasswordPrefix.Length), key);

            return success;
        }

        /// <summary>
        /// Does the actual encryption.
        /// </summary>
        /// 
        /// <param name="decrypted">plain text</param>
        /// <param name="key">key</param>
        /// <returns>cipher text</returns>
        private static string InternalEncrypt(string decrypted, string key)
        {
            try
            {
                // UTF-16 bytes are used here and must match the Encoding.Unicode decode in
                // InternalDecrypt.
                byte[] decryptedBytes = Encoding.Unicode.GetBytes(decrypted);
                // The key and IV both come from the same PasswordDeriveBytes instance, so the 32
                // key bytes must be read before the 16 IV bytes in both directions, or decryption
                // will not match.
                PasswordDeriveBytes derivedKey = new PasswordDeriveBytes(key, salt);

                return Convert.ToBase64String(Encrypt(decryptedBytes, derivedKey.GetBytes(32), derivedKey.GetBytes(16)));
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                // On failure the plain text is returned and the caller still adds the prefix, so a
                // later Decrypt fails to decode it and returns the value without the prefix.
                return decrypted; // return plain text
            }
        }

        /// <summary>
        /// Encrypts the given bytes with Rijndael.
        /// </summary>
        /// 
        /// <param name="clearData">bytes to be modified</param>
        /// <param name="Key">key</param>
        /// <param name="IV">initialization vector</param>
        /// <returns>modified bytes</returns>
        private static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Closing the CryptoStream writes the final padded block; reading ms before this would
            // lose the tail of the cipher text.
            cs.Close();
            alg.Clear();
            return ms.ToArray();
        }

        /// <summary>
        /// Does the actual decryption using the given key.
        /// </summary>
        /// 
        /// <param name="encrypted">cipher text</param>
        /// <param name="key">key</param>
        /// <returns>plain text</returns>
        private static string InternalDecrypt(string encrypted, string key)
        {
            try
            {
                byte[] encryptedBytes = Convert.FromBase64String(encrypted);
                PasswordDeriveBytes derivedKey = new PasswordDeriveBytes(key, salt);
                byte[] decryptedBytes = Decrypt(encryptedBytes, derivedKey.GetBytes(32), derivedKey.GetBytes(16));

                return Encoding.Unicode.GetString(decryptedBytes);
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                // A Base64 or padding failure (for example a wrong key) returns the cipher text
                // without its prefix instead of throwing.
                return encrypted; // return cipher text
            }
        }

        /// <summary>
        /// Decrypts the given bytes with Rijndael.
        /// </summary>
        /// 
        /// <param name="cipherData">bytes to be modified</param>
        /// <param name="Key">key</param>
        /// <param name="IV">initialization vector</param>
        /// <returns>modified bytes</returns>
        private static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            // Close runs the final padding check, so a wrong key usually surfaces here as a
            // CryptographicException.
            cs.Close();
            alg.Clear();
            return ms.ToArray();
        }
		
		
        /// <summary>
        /// Serializes the instance to an Xml string with Encoding.UTF8 for XmlEncoding.
        /// </summary>
        /// <typeparam name="T">Type of the this instance.</typeparam>
        /// <param name="obj">The instance to serialize.<remarks>The instance type must be annotated for Xml Serialization.</remarks></param>
        /// <returns>Serialized instance as Xml string.</returns>
        public static string SerializeToUTF8<T>(this T obj)
        {
            // bail if the object is null
            if (obj != null)
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // The empty prefix and namespace pair suppresses the default xsi and xsd namespace
                // declarations on the root element.
                ns.Add("", "");
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
                    {
                        xmlSerializer.Serialize(xmlTextWriter, obj, ns);
                        // Flush pushes buffered output into the memory stream before it is rewound
                        // and read.
                        xmlTextWriter.Flush();
                        using (var reader = new StreamReader(memoryStream))
                        {
                            // The stream position is at the end after writing and must be rewound
                            // first. Because the writer emits a UTF-8 preamble, the StreamReader
                            // detects it and returns text starting at the XML declaration.
                            memoryStream.Seek(0, SeekOrigin.Begin);
                            return reader.ReadToEnd();
                        }
                    }
                }
            }

            // A null instance yields null rather than an empty document.
            return null;
        }

        /// <summary>
        /// Deserializes an instance from an Xml string.
        /// </summary>
        /// <typeparam name="T">Type of the this instance.</typeparam>
        /// <param name="xml">The serialized instance.</param>
        /// <returns>The deserialized instance.</returns>
        public static T DeserializeFromUTF8<T>(this string xml) where T : class
        {
            // Null or empty input yields null; malformed XML throws from Deserialize.
            if (string.IsNullOrEmpty(xml))
                return default(T);

            XmlSerializer ser = new XmlSerializer(typeof(T), "");

            using (StringReader sr = new StringReader(xml))
            {
                // The as cast returns null if the root type does not match T.
                return ser.Deserialize(sr) as T;
            }
        }
    }
}
