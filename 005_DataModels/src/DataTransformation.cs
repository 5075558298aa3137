using System;
using System.Data;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Text;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace DataModels
{
    /// <summary>
    /// Helpers for DataTable and DataSet serialization, symmetric and hybrid encryption, hashing,
    /// signing and gzip compression.
    /// </summary>
    public static class DataTransformation
    {
        #region fields

        private static readonly byte[] DEFAULT_KEY = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };
        private static readonly byte[] DEFAULT_IV = new byte[] { 0x01, 0x09, 0x08, 0x07, 0x00, 0x03, 0x01, 0x09 };
        /// <summary>
        /// These hash instances are shared by every caller. HashAlgorithm keeps state between
        /// calls, so concurrent hashing needs outside locking.
        /// </summary>
        private static System.Security.Cryptography.SHA1Managed hasher = new System.Security.Cryptography.SHA1Managed();
        private static System.Security.Cryptography.SHA256Managed sha256Hasher = new System.Security.Cryptography.SHA256Managed();
        private static MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();

        #endregion
        #region constructors

        /// <summary>
        /// Runs once, before the first use of any member. If it throws, every later access to this
        /// type throws TypeInitializationException wrapping the SecurityException. When there is no
        /// entry assembly, all checks are skipped.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        static DataTransformation()
        {
            // check if the application is allowed to use this library
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
                return;

            // Both the entry assembly and this assembly must carry exactly one non-blank
            // AssemblyTrademarkAttribute, and the two texts must match exactly, including letter
            // case.
            var att = entryAssembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
            if (att == null || att.Length != 1)
                throw new SecurityException("You are not authorized to use this library");
            AssemblyTrademarkAttribute atta = att[0] as AssemblyTrademarkAttribute;
            if (atta == null)
                throw new SecurityException("You are not authorized to use this library");
            if (string.IsNullOrWhiteSpace(atta.Trademark))
                throw new SecurityException("You are not authorized to use this library");

            att = Assembly.GetAssembly(typeof(DataTransformation)).GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
            if (att == null || att.Length != 1)
                throw new SecurityException("You are not authorized to use this library");
            var dataModelsTA = att[0] as AssemblyTrademarkAttribute;
            if (dataModelsTA == null)
                throw new SecurityException("You are not authorized to use this library");
            if (string.IsNullOrWhiteSpace(dataModelsTA.Trademark))
                throw new SecurityException("You are not authorized to use this library");

            if (dataModelsTA.Trademark == atta.Trademark)
                return;

            throw new SecurityException("You are not authorized to use this library");
        }

        #endregion

        #region serialization and deserialization

        /// <summary>
        /// This overload encrypts but never compresses; pair it with Deserialize. The DataSet
        /// overload also compresses; pair that one with DeserializeDataSet.
        /// </summary>
        public static string Serialize(DataTable dataTable, bool encrypt)
        {
            // serialize the table as string
            var copy = new DataSet();
            // The table is copied because a DataTable can belong to only one DataSet. Adding the
            // original would throw if it already sits in a set.
            copy.Tables.Add(dataTable.Copy());
            var memento = new MemoryStream();
            // WriteSchema embeds column types so that ReadXml with ReadSchema can rebuild them.
            copy.WriteXml(memento, XmlWriteMode.WriteSchema);
            // MemoryStream.ToArray still works after Close.
            memento.Close();
            var buff = memento.ToArray();
            var result = Encoding.UTF8.GetString(buff);
            if(encrypt)
                result = Encrypt(result);
            return result;
        }

        public static string Serialize(DataSet dataset, bool encrypt)
        {
            // serialize the table as string
            var memento = new MemoryStream();
            dataset.WriteXml(memento, XmlWriteMode.WriteSchema);
            memento.Close();
            var buff = memento.ToArray();
            var result = Encoding.UTF8.GetString(buff);
            if (encrypt)
                result = Encrypt(result);

            // Encryption comes before compression. DeserializeDataSet undoes them in reverse
            // order, so both must change together.
            result = Compress(result);
            return result;
        }

        public static string Serialize(DataTable dataTable)
        {
            return Serialize(dataTable, true);
        }

        public static DataTable Deserialize(string data, bool decrypt)
        {
            // get the string content as table
            if (decrypt)
                data = DataModels.Security.DataTransformation.Decrypt(data);

            var memento = new MemoryStream(Encoding.UTF8.GetBytes(data));
            var copy = new DataSet();
            copy.ReadXml(memento, XmlReadMode.ReadSchema);
            memento.Close();
            // Only the first table is returned; this throws if the XML holds no table. The copy
            // detaches it from the temporary DataSet.
            return copy.Tables[0].Copy();
        }

        public static DataSet DeserializeDataSet(string compressedData, bool decrypt)
        {
            // Decompress comes first because Serialize(DataSet) compresses last.
            var data = Decompress(compressedData);

            // get the string content as data set
            if (decrypt)
                data = DataModels.Security.DataTransformation.Decrypt(data);

            var memento = new MemoryStream(Encoding.UTF8.GetBytes(data));
            var copy = new DataSet();
            copy.ReadXml(memento, XmlReadMode.ReadSchema);
            memento.Close();
            return copy;
        }

        public static DataTable Deserialize(string data)
        {
            return Deserialize(data, true);
        }
        #endregion

        #region asymmetric encryption and decryption
        /// <summary>
        /// Encrypt the data with a new session key that is protected by the given RSA public key
        /// </summary>
        /// <param name="rsaPublicKey"></param>
        /// <param name="secretMessage"></param>
        /// <param name="iv">Initialization vector</param>
        /// <param name="encryptedSessionKey"></param>
        /// <param name="encryptedMessage"></param>
        public static void Encrypt(RSACryptoServiceProvider rsaPublicKey, byte[] secretMessage, out byte[] iv, out byte[] encryptedSessionKey, out byte[] encryptedMessage)
        {
            // A fresh AES key and IV are created on every call. The caller must keep iv,
            // encryptedSessionKey and encryptedMessage together to decrypt.
            using (var aes = new AesCryptoServiceProvider())
            {
                iv = aes.IV;
                var keyFormatter = new RSAPKCS1KeyExchangeFormatter(rsaPublicKey);
                // The session key is wrapped with the RSA public key using PKCS#1 v1.5 key
                // exchange.
                encryptedSessionKey = keyFormatter.CreateKeyExchange(aes.Key, aes.GetType());

                using (var ms = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(secretMessage, 0, secretMessage.Length);
                        // Close writes the final padded block into ms. Reading ms before this
                        // would miss that block.
                        cryptoStream.Close();
                        encryptedMessage = ms.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Decrypt the message using a private key
        /// </summary>
        /// <param name="rsaPrivateKey"></param>
        /// <param name="iv"></param>
        /// <param name="encryptedSessionKey"></param>
        /// <param name="encryptedMessage"></param>
        /// <param name="secretMessage"></param>
        public static void Decrypt(RSACryptoServiceProvider rsaPrivateKey, byte[] iv, byte[] encryptedSessionKey, byte[] encryptedMessage, out byte[] secretMessage)
        {
            // iv and encryptedSessionKey must be the ones produced together with encryptedMessage.
            // A wrong key or IV normally throws CryptographicException on the padding check.
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.IV = iv;
                var keyDeFormatter = new RSAPKCS1KeyExchangeDeformatter(rsaPrivateKey);
                aes.Key = keyDeFormatter.DecryptKeyExchange(encryptedSessionKey);

                using (var ms = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(encryptedMessage, 0, encryptedMessage.Length);
                        cryptoStream.Close();
                        secretMessage = ms.ToArray();
                    }
                }
            }
        }

        #endregion

        #region symetric encryption and decryption

        /// <summary>
        /// Encrypt the plain string, 16 kb max
        /// </summary>
        /// <param name="plainText">the plaintext, 16 kb max</param>
        /// <returns>the ciphertext </returns>
        internal static string Encrypt(string plainText)
        {
            // Uses DEFAULT_KEY and never throws. Any failure returns an empty string.
            return Encrypt(plainText, DataTransformation.DEFAULT_KEY, false);
        }

        /// <summary>
        /// Encrypt the plain string using a key derived from the secret
        /// </summary>
        /// <param name="plainText">the plaintext, 16 kb max</param>
        /// <param name="secret">the password used to encrypt the plain text</param>
        /// <returns>the ciphertext</returns>
        private static string Encrypt(string plainText, string secret)
        {
            // SHA-1 gives 20 bytes, which is 28 Base64 characters; the first 8 ASCII characters
            // become the 8-byte key that DES requires.
            var key = Hash(secret).Substring(0, 8);
            var decryptionKey = Encoding.ASCII.GetBytes(key);
            return Encrypt(plainText, decryptionKey, true);
        }
        /// <summary>
        /// Encrypt the plaintext
        /// </summary>
        /// <param name="plainText">the plaintext, 16 kb max</param>
        /// <param name="encryptionKey">the key size must be 8 bytes long</param>
        /// <param name="throwException"></param>
        /// <returns>the cyphertext</returns>
        private static string Encrypt(string plainText, byte[] encryptionKey, bool throwException)
        {
            // DES with a fixed IV: equal plaintext under the same key always gives equal
            // ciphertext.
            try
            {
                var clearBytes = Encoding.UTF8.GetBytes(plainText);

                using (var ms = new MemoryStream())
                {
                    using (var csp = new DESCryptoServiceProvider())
                    {
                        using (var encryptedStream = new CryptoStream(ms, csp.CreateEncryptor(encryptionKey, DataTransformation.DEFAULT_IV), CryptoStreamMode.Write))
                        {
                            encryptedStream.Write(clearBytes, 0, clearBytes.Length);
                            // FlushFinalBlock pads to the next multiple of 8 bytes. For example, 5
                            // UTF-8 bytes become 8 cipher bytes (12 Base64 characters), and 8
                            // bytes become 16 (24 characters).
                            encryptedStream.FlushFinalBlock();

                            return Convert.ToBase64String(ms.ToArray(), 0, (int)ms.Length);
                        }
                    }
                }
            }
            catch
            {
                // When throwException is false, any failure, including a null plainText, yields an
                // empty string.
                if (throwException)
                    throw;
                return string.Empty;
            }
        }

        /// <summary>
        /// Decrypt a crypted string or return an empty string if cannot decrypt
        /// </summary>
        /// <param name="cipherText">the text envrypted </param>
        /// <returns>decrypted text</returns>
        [Obsolete]
        internal static string Decrypt(string cipherText)
        {
            // Returns an empty string on bad Base64, a wrong key or a padding error, so callers
            // cannot tell an empty plaintext from a failure.
            return Decrypt(cipherText, DataTransformation.DEFAULT_KEY, false);
        }

        /// <summary>
        /// Decrypt the message using a shared secret
        /// </summary>
        /// <param name="cipherText">the encrypted text</param>
        /// <param name="secret">the secret used to decrypt the message</param>
        /// <returns>decrypted text</returns>
        [Obsolete]
        private static string Decrypt(string cipherText, string secret)
        {
            var key = Hash(secret).Substring(0, 8);
            var decryptionKey = Encoding.ASCII.GetBytes(key);
            return Decrypt(cipherText, decryptionKey, true);
        }

        /// <summary>
        /// Decrypt a crypted string or return an empty string if cannot decrypt
        /// </summary>
        /// <param name="cipherText">cipherText is the text encrypted using the encryption key and transformed in base64 string</param>
        /// <param name="throwException">if <c>true</c> throws any exception found while decrypt</param>
        /// <param name="decryptionKey">the key used to decrypt the string. The length of the key must be 8 bytes</param>
        /// <returns>decrypted text</returns>
        [Obsolete]
        private static string Decrypt(string cipherText, byte[] decryptionKey, bool throwException)
        {
            try
            {
                // FromBase64String throws FormatException on malformed input. The catch below
                // handles it.
                var aux = Convert.FromBase64String(cipherText);
                using (var ms = new MemoryStream(aux, 0, aux.Length))
                {
                    using (var csp = new DESCryptoServiceProvider())
                    {
                        using (var cryptoStreamDecr = new CryptoStream(ms, csp.CreateDecryptor(decryptionKey, DataTransformation.DEFAULT_IV), CryptoStreamMode.Read))
                        {
                            // StreamReader decodes as UTF-8 by default, matching the encoding used
                            // in Encrypt.
                            using (var sr = new StreamReader(cryptoStreamDecr))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch
            {
                if (throwException)
                    throw;
                return string.Empty;
            }
        }

        [Obsolete]
        private static SecureString SecureDecrypt(string cipherText, string secret)
        {
            var key = Hash(secret).Substring(0, 8);
            var decryptionKey = Encoding.ASCII.GetBytes(key);
            return SecureDecrypt(cipherText, decryptionKey, true);
        }

        [Obsolete]
        private static SecureString SecureDecrypt(string cipherText, byte[] decryptionKey, bool throwException)
        {
            try
            {
                var aux = Convert.FromBase64String(cipherText);
                using (var ms = new MemoryStream(aux, 0, aux.Length))
                {
                    using (var csp = new DESCryptoServiceProvider())
                    {
                        using (var cryptoStreamDecr = new CryptoStream(ms, csp.CreateDecryptor(decryptionKey, DataTransformation.DEFAULT_IV), CryptoStreamMode.Read))
                        {
                            using (var sr = new StreamReader(cryptoStreamDecr))
                            {
                                var result = new SecureString();

                                var ch = char.MinValue;
                                int b = 0;
                                while(true)
                                {
                                    b = sr.Read();
                                    if (b == -1) break;
                                    ch = (char)b;
                                    result.AppendChar(ch);
                                }
                                ch = char.MinValue;
                                b = 0;
                                sr.Close();

                                return result;
                            }
                        }
                    }
                }
            }
            catch
            {
                if (throwException)
                    throw;
                // On failure this returns an empty SecureString rather than null.
                return new SecureString();
            }
        }

        #endregion

        #region check sum and hash

        /// <summary>
        /// Create a hash code for the given password
        /// </summary>
        /// <param name="password"></param>
        /// <returns>string</returns>
        public static string Hash(string password)
        {
            // Convert the string to byte array
            var originalBytes = Encoding.UTF8.GetBytes(password);

            // Hash the original bytes
            var hashedBytes = hasher.ComputeHash(originalBytes);

            // Convert the hashed bytes to Base64 string
            var hashedPassword = Convert.ToBase64String(hashedBytes, 0, hashedBytes.Length);
            // The result is always 28 Base64 characters, from the 20-byte SHA-1 digest, ending in
            // "=".
            return hashedPassword;
        }

        /// <summary>
        /// Hashes the specified contents.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <returns></returns>
        public static string Hash(byte[] contents)
        {
            // Hash the original bytes
            var hashedBytes = hasher.ComputeHash(contents);

            // Convert the hashed bytes to Base64 string
            var hashedPassword = Convert.ToBase64String(hashedBytes, 0, hashedBytes.Length);
            return hashedPassword;
        }

        /// <summary>
        /// MD5 gives 16 bytes, so the result is 24 Base64 characters, not a hex string.
        /// </summary>
        public static string MD5(byte[] contents)
        {
            // Hash the original bytes
            var hashedBytes = md5Hasher.ComputeHash(contents);

            // Convert the hashed bytes to Base64 string
            var hashedPassword = Convert.ToBase64String(hashedBytes, 0, hashedBytes.Length);
            return hashedPassword;
        }

        public static string MD5(string text)
        {
            var contents = Encoding.UTF8.GetBytes(text);
            return MD5(contents);
        }

        /// <summary>
        /// SHA-256 gives 32 bytes, so the result is 44 Base64 characters.
        /// </summary>
        public static string SHA256(byte[] contents)
        {
            // Hash the original bytes
            var hashedBytes = sha256Hasher.ComputeHash(contents);

            // Convert the hashed bytes to Base64 string
            var hashedPassword = Convert.ToBase64String(hashedBytes, 0, hashedBytes.Length);
            return hashedPassword;
        }

        public static string SHA256(string text)
        {
            var contents = Encoding.UTF8.GetBytes(text);
            return SHA256(contents);
        }
        #endregion

        #region signature

        /// <summary>
        /// Signs the data.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <param name="privateKey">The private key.</param>
        /// <param name="hashAlgorithm">The hash algorithm.</param>
        /// <returns></returns>
        public static byte[] SignData(byte[] contents, RSACryptoServiceProvider privateKey, HashAlgorithm hashAlgorithm)
        {
            // RSACryptoServiceProvider signs with PKCS#1 v1.5 padding over the given hash.
            return privateKey.SignData(contents, hashAlgorithm);
        }

        /// <summary>
        /// Signs the data.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <param name="certicate">The certicate.</param>
        public static byte[] SignData(byte[] contents, X509Certificate2 certicate)
        {
            // Returns null when the certificate has no private key or the key is not an
            // RSACryptoServiceProvider, so callers must check for null. The hash is always
            // SHA-256.
            if (certicate.HasPrivateKey)
            {
                var csp = certicate.PrivateKey as RSACryptoServiceProvider;
                if (csp != null)
                {
                    HashAlgorithm hashAlg = new SHA256CryptoServiceProvider();
                    return SignData(contents, csp, hashAlg);
                }
            }
            return null;
        }

        /// <summary>
        /// Verifies the data.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <param name="signature">The signature.</param>
        /// <param name="publicKey">The public key.</param>
        /// <param name="hashAlgorithm">The hash algorithm.</param>
        /// <returns></returns>
        public static bool VerifyData(byte[] contents, byte[] signature, RSACryptoServiceProvider publicKey, HashAlgorithm hashAlgorithm)
        {
            return publicKey.VerifyData(contents, hashAlgorithm, signature);
        }

        /// <summary>
        /// Verifies the data.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <param name="signature">The signature.</param>
        /// <param name="certificate">The certificate.</param>
        public static bool VerifyData(byte[] contents, byte[] signature, X509Certificate2 certificate)
        {
            // Returns false when the public key is not an RSACryptoServiceProvider, the same
            // result as a bad signature. It must use the same SHA-256 hash as SignData(contents,
            // certicate).
            var csp = certificate.PublicKey.Key as RSACryptoServiceProvider;
            if (csp != null)
            {
                HashAlgorithm hashAlg = new SHA256CryptoServiceProvider();
                return VerifyData(contents, signature, csp, hashAlg);
            }
            return false;
        }

        #endregion

        #region file and string functions
        /// <summary>
        /// Compress the specified text
        /// </summary>
        /// <param name="text">text to be compressed</param>
        /// <returns></returns>
        public static string Compress(string text)
        {
            // Output layout: a 4-byte original length, written by BitConverter in machine byte
            // order, then the gzip bytes, all Base64-encoded. Decompress relies on this exact
            // layout.
            var content = Encoding.UTF8.GetBytes(text);

            // try to compress the data
            var ms = new MemoryStream();

            // leaveOpen keeps ms usable after the gzip stream is disposed. Disposal writes the
            // gzip footer, so ms is read only after the using block.
            using (var config = new GZipStream(ms, CompressionMode.Compress, true))
            {
                config.Write(content, 0, content.Length);
            }
            // Rewinds ms so it can be read from the start.
            ms.Position = 0;

            var buffer = new byte[ms.Length];
            ms.Read(buffer, 0, buffer.Length);

            var gZipBuffer = new byte[buffer.Length + 4];
            
            Buffer.BlockCopy(buffer, 0, gZipBuffer, 4, buffer.Length);
            // The header holds the UTF-8 byte count, not the character count. For example, "é"
            // counts as 2.
            Buffer.BlockCopy(BitConverter.GetBytes(content.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }

        /// <summary>
        /// Compresses the specified file information using GZip algorithm
        /// </summary>
        /// <param name="fileInfo">The file information</param>
        public static string Compress(FileInfo fileInfo)
        {
            string result = string.Empty;
            // Writes the output next to the source as name + ".gz", overwriting any existing file.
            // Hidden files and files ending in ".gz" produce no output and return an empty string.
            // The extension check is case-sensitive.
            using (var inFile = fileInfo.OpenRead())
            {
                    bool isHidden = (File.GetAttributes(fileInfo.FullName) & FileAttributes.Hidden) == FileAttributes.Hidden;

                    if (!isHidden & (fileInfo.Extension != ".gz"))
                    {
                        using (FileStream outFile = File.Create(fileInfo.FullName + ".gz"))
                        {
                            using (GZipStream Compress = new GZipStream(outFile, CompressionMode.Compress))
                            {
                                // Copy the source file into 
                                // the compression stream.
                                inFile.CopyTo(Compress);
                                result = fileInfo.FullName + ".gz";
                            }
                        }
                    }
                }

            return result;
        }

        /// <summary>
        /// Decompresses the specified file information using GZip algorithm
        /// </summary>
        /// <param name="fi">The file information</param>
        public static string Decompress(FileInfo fi)
        {
            using (FileStream inFile = fi.OpenRead())
            {
                string curFile = fi.FullName;
                // Strips the last extension only. For example, "data.csv.gz" is written to
                // "data.csv", which is overwritten if it exists.
                string origName = curFile.Remove(curFile.Length - fi.Extension.Length);

                using (FileStream outFile = File.Create(origName))
                {
                    using (GZipStream Decompress = new GZipStream(inFile,
                            CompressionMode.Decompress))
                    {
                        //Copy the decompression stream 
                        //into the output file.
                        Decompress.CopyTo(outFile);
                        return origName;
                    }
                }
            }
        }

        /// <summary>
        /// Decompresses the specified compressed data
        /// </summary>
        /// <param name="compressText">compressed data</param>
        /// <returns></returns>
        public static string Decompress(string compressText)
        {
            var gZipBuffer = Convert.FromBase64String(compressText);
            using (var ms = new MemoryStream())
            {
                byte[] buffer;
                // The first 4 bytes are the length header written by Compress, and the output
                // buffer is sized from it. If the gzip data yields fewer bytes, the rest stay zero
                // and decode as '\0' characters.
                var msgLength = BitConverter.ToInt32(gZipBuffer, 0);
                ms.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                buffer = new byte[msgLength];

                // Rewinds after writing so the gzip stream reads from the start.
                ms.Position = 0;
                using (var zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    int offset = 0, read;
                    // Read may return fewer bytes than asked, so the loop runs until the buffer is
                    // full or the stream ends.
                    while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0)
                        offset += read;
                }
                return Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// Copies to stream.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        /// <returns></returns>
        public static long CopyTo(this Stream source, Stream destination)
        {
            // Where Stream already defines an instance CopyTo(Stream), calls such as inFile.CopyTo
            // bind to that instance method, not to this extension.
            byte[] buffer = new byte[2048]; // Fairly arbitrary size
            int bytesRead;
            long totalBytes = 0;
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, bytesRead);
                // Copies from the source's current position to its end and returns the number of
                // bytes copied.
                totalBytes += bytesRead;
            }
            return totalBytes;
        }
        #endregion
    }
}
