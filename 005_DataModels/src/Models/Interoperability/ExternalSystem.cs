/*
 * Mapped entity for one external system, whose Name must be unique across all rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Interoperability
{
    /// <summary>
    /// Another system DAC exchanges data with (DATIM, DHIS2).
    /// </summary>
    [DataContract]
    public class ExternalSystem : IdentityModelBase
    {
        [DataMember, Required, StringLength(2000), Index(IsUnique = true)]
        public string Name { get; set; }

        /// <summary>
        /// Column maps Url to the BaseAPIUrl column, so hand-written SQL must use that column name.
        /// </summary>
        [DataMember, StringLength(2000), Column("BaseAPIUrl")]
        public string Url { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_PARAGRAPH)]
        public string Description { get; set; }

        /// <summary>
        /// AllowEmptyStrings together with the string.Empty initialiser lets an empty code pass
        /// validation, but a null code still fails.
        /// </summary>
        [DataMember, Required(AllowEmptyStrings = true), StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string Code { get; set; } = string.Empty;
    }
}
