using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DataModels.Models.Administration;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// A facility dataset uploaded to the server, as the server lists it for download.
    /// </summary>
    [DataContract]
    public class UploadedDataset : IdentityModelBase
    {
        [DataMember, ForeignKey("Facility")]
        public int FacilityId { get; set; }

        [DataMember]
        public virtual Facility Facility { get; set; }

        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string FileUrl { get; set; }

        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_PARAGRAPH)]
        public string OriginalFilename { get; set; }

        /// <summary>
        /// The connection string the dataset was uploaded with.
        /// </summary>
        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_PARAGRAPH)]
        public string Connection { get; set; }

        [DataMember, StringLength(2000)]
        public string Checksum { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }
    }
}
