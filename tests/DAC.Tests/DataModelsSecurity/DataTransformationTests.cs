using System;
using DataModels.Security;
using Xunit;

namespace DAC.Tests.DataModelsSecurity
{
    public class DataTransformationTests
    {
        [Fact]
        public void EncryptThenDecryptReturnsTheText()
        {
            var text = "Server=localhost;Database=DAC;Integrated Security=true";

            var cipherText = DataTransformation.Encrypt(text);

            Assert.NotEqual(text, cipherText);
            Assert.Equal(text, DataTransformation.Decrypt(cipherText));
        }

        [Fact]
        public void ChangedCipherTextDoesNotDecryptToTheText()
        {
            var text = "Server=localhost;Database=DAC;Integrated Security=true";
            var bytes = Convert.FromBase64String(DataTransformation.Encrypt(text));
            bytes[bytes.Length - 1] ^= 0x01;

            Assert.NotEqual(text, DataTransformation.Decrypt(Convert.ToBase64String(bytes)));
        }
    }
}
