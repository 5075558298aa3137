namespace DataModels.Security
{
    /// <summary>
    /// An entity that gives a checksum of its fields and the Guid it is known by.
    /// </summary>
    public interface IHashable
    {
        string GetHash();
        string GetGuid();
    }
}
