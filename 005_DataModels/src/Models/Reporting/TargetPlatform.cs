/*
 * Defines a named target platform with a Guid and a stored Checksum, serialized through
 * DataContract, and builds a hash of its identity fields for IHashable.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using DataModels.Security;

namespace DataModels.Models.Reporting
{
    [DataContract]
    public class TargetPlatform : UniqueNameDescriptionBasedModel, IHashable
    {
        public const string TELBEZO2 = "TELBEZO2";

        public const string PHARMACY_MODULE = "PHARMACY_MODULE";

        public const string TELBEZO3 = "TELBEZO3";

        [DataMember]
        [StringLength(250)]
        public string Guid { get; set; }

        [DataMember]
        [StringLength(256)]
        public string Checksum { get; set; }
        
        public string GetHash()
        {
            // Joins the trimmed Guid, Name and Description with commas, using "*" for any null or
            // blank field, then hashes the result. For example, Guid " ab ", a null Name and
            // Description "x" give "ab,*,x".
            return DataTransformation.Hash(string.Format("{0},{1},{2}", string.IsNullOrWhiteSpace(Guid) ? "*" : Guid.Trim(), string.IsNullOrWhiteSpace(Name) ? "*" : Name.Trim(), string.IsNullOrWhiteSpace(Description) ? "*" : Description.Trim()));
        }

        public string GetGuid()
        {
            return Guid;
        }
    }
}
