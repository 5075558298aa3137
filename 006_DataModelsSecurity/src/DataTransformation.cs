/*
 * Encrypts strings with AES in counter mode under one fixed key and returns Base64 of a random
 * 16-byte IV followed by the ciphertext. Decrypt splits that layout back apart and returns null on
 * any failure. Two hashing methods compute SHA-256 through the FIPS digest service: one returns
 * hex text and the other returns the raw bytes. Each call builds its own cipher or digest service,
 * so the key bytes are the only shared state.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Fips;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Utilities.IO;


namespace DataModels.Security
{
    public class DataTransformation
    {
        private static readonly byte[] KeyBytes = Hex.Decode("426bddd38f93148addc244bec14649ae4780c12feefab011b73faa6b804ab090");

        /// <summary>
        /// Encrypt and Decrypt each build a fresh key object from the shared bytes on every call.
        /// </summary>
        private static FipsAes.Key CreateKey() => 
            new FipsAes.Key(KeyBytes);

        public static string Encrypt(string plainText)
        {
            if (plainText == null) 
                throw new ArgumentNullException(nameof(plainText));

            var loCipher = CryptoServicesRegistrar.CreateService<IAeadBlockCipherService>(CreateKey());
            // A new random IV on each call makes the same text encrypt to different output each
            // time. Its 16 bytes are also the prefix length that Decrypt strips off.
            var loIv = new byte[16];
            new SecureRandom().NextBytes(loIv);

            using (var outputStream = new MemoryStream())
            {
                var cipher = loCipher.CreateEncryptorBuilder(FipsAes.Ctr.WithIV(loIv)).BuildCipher(outputStream);

                var inputBytes = Encoding.UTF8.GetBytes(plainText);

                // Closing the cipher stream before reading outputStream lets any buffered output
                // be written out first.
                using (var outStream00 = cipher.Stream) outStream00.Write(inputBytes, 0, inputBytes.Length);

                var cipherBytes = outputStream.ToArray();

                // Counter mode adds no padding, so a 5-byte input gives 5 ciphertext bytes, a
                // 21-byte combined array and a 28-character Base64 string.
                var combined = new byte[loIv.Length + cipherBytes.Length];

                Buffer.BlockCopy(loIv, 0, combined, 0, loIv.Length);
                Buffer.BlockCopy(cipherBytes, 0, combined, loIv.Length, cipherBytes.Length);

                return Convert.ToBase64String(combined);
            }
        }

        public static string Decrypt(string base64)
        {
            try
            {
                if (base64 == null) 
                    throw new ArgumentNullException(nameof(base64));

                byte[] combined = Convert.FromBase64String(base64);
                // Exactly 16 bytes passes this check and leaves an empty ciphertext, which
                // decrypts to an empty string.
                if (combined.Length < 16) 
                    throw new ArgumentException("Ciphertext too short", nameof(base64));

                byte[] iv = new byte[16];
                byte[] cipherBytes = new byte[combined.Length - 16];

                Buffer.BlockCopy(combined, 0, iv, 0, 16);
                Buffer.BlockCopy(combined, 16, cipherBytes, 0, cipherBytes.Length);

                var loCipher = CryptoServicesRegistrar.CreateService<IAeadBlockCipherService>(CreateKey());
                // The decryptor pulls cipherBytes as the reader consumes them, and the reader
                // decodes UTF-8 without byte-order-mark detection.
                using (var pfInputStream01 = loCipher.CreateDecryptorBuilder(FipsAes.Ctr.WithIV(iv)).BuildCipher(new MemoryInputStream(cipherBytes)).Stream)
                using (var reader = new StreamReader(pfInputStream01, Encoding.UTF8, false, 8192, false))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                // Null input, bad Base64, too-short data and decoding errors all end here, so
                // callers get null instead of an exception.
                return null;
            }
        }


        /// <summary>
        /// A null string fails inside GetBytes before it reaches the byte overload's own null
        /// check.
        /// </summary>
        public static string Hash(string input) =>
            Hash(Encoding.UTF8.GetBytes(input));

        public static string Hash(byte[] input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var digest = CryptoServicesRegistrar.CreateService<IDigestFactory<FipsShs.Parameters>>(FipsShs.Sha256);
            var digestCal = digest.CreateCalculator();

            using (var outputStream = digestCal.Stream)
            {
                byte[] inputBytes = input;
                outputStream.Write(inputBytes, 0, inputBytes.Length);
            }

            // The 32-byte digest becomes a 64-character hex string.
            return Hex.ToHexString(digestCal.GetResult().Collect());
        }

        public static byte[] SHA256(byte[] input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            var digest = CryptoServicesRegistrar.CreateService<IDigestFactory<FipsShs.Parameters>>(FipsShs.Sha256);
            var digestCal = digest.CreateCalculator();

            using (var outputStream = digestCal.Stream)
            {
                outputStream.Write(input, 0, input.Length);
            }

            // This is the same digest as Hash(byte[]), returned as 32 raw bytes instead of text.
            return digestCal.GetResult().Collect();
        }
    }
}
