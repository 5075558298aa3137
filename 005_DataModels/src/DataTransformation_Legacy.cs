namespace DataModels.Security
{
    /// <summary>
    /// The cipher of the old Query.Definition column (DES with the default key), kept to read and
    /// write that column.
    /// </summary>
    public static class DataTransformation_Legacy
    {
        /// <summary>
        /// Returns an empty string when the text cannot be decrypted.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            return DataModels.DataTransformation.Decrypt(cipherText);
        }

        public static string Encrypt(string plainText)
        {
            return DataModels.DataTransformation.Encrypt(plainText);
        }
    }
}
