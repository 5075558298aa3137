/*
 * Checks that DataTransformation.Decrypt gives back what Encrypt made from a connection string,
 * and that the cipher text differs from the input.
 */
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
    }
}
