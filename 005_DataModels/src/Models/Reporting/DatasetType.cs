/*
 * Describes a kind of uploaded dataset as an entity with a unique name and a file location prefix
 * that defaults to empty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// A kind of dataset that facilities upload (export for analysis, raw dataset...).
    /// </summary>
    [DataContract]
    public class DatasetType : IdentityModelBase
    {
        /// <summary>
        /// The unique index makes the database reject a second type with the same name.
        /// </summary>
        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_MEDIUM_SMALL), Index(IsUnique = true)]
        public string Name { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_PARAGRAPH)]
        public string Description { get; set; }

        /// <summary>
        /// Empty is allowed and is the starting value, so a type with no file location still
        /// validates.
        /// </summary>
        [DataMember, Required(AllowEmptyStrings = true), StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string FileUrlBase { get; set; } = string.Empty;
    }
}
