/*
 * Turns a credential string into Base64 text of its AES-encrypted UTF-8 bytes and back again.
 * Aes.Create defaults are used, with the same key and IV in both directions. Null or empty input
 * gives empty output. Any exception is logged and also gives empty, so callers cannot tell a
 * failure from a blank value.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using log4net;

namespace Seltezo.DataSource.LiveDesign.Utils
{
    /// <summary>
    /// Encrypts the stored credentials (password, API token, session id) with the connector's AES key.
    /// Blank values stay empty; a value that cannot be handled becomes empty.
    /// </summary>
    public static class EncryptionHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EncryptionHelper));

        private static readonly byte[] AesKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly byte[] InitializationVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static string Encrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            try
            {
                using (var aes = Aes.Create())
                using (var stream = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(AesKey, InitializationVector), CryptoStreamMode.Write))
                    using (var writer = new StreamWriter(crypto))
                    {
                        writer.Write(value);
                    }
                    // This runs after the inner using ends: disposing the writer and the crypto
                    // stream flushes the final padded block, which ToArray would otherwise miss.
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while encrypting", e);
                return string.Empty;
            }
        }

        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            try
            {
                // Text that is not valid Base64 throws in FromBase64String, and the catch below
                // turns that into an empty result.
                using (var aes = Aes.Create())
                using (var crypto = new CryptoStream(new MemoryStream(Convert.FromBase64String(value)), aes.CreateDecryptor(AesKey, InitializationVector), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while decrypting", e);
                return string.Empty;
            }
        }
    }
}
