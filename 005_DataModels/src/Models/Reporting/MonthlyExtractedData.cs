/*
 * Stores one facility's extracted indicator counts for one period as an entity, linked to its
 * facility and period by foreign keys. Uploaded, mapped to a column with another name, and
 * DateUploaded record whether and when the server accepted it. Only properties marked DataMember
 * take part in the data contract serialization.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DataModels.Models.Administration;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// The monthly indicator counts extracted for one facility and month, kept until they have been
    /// uploaded to the server.
    /// </summary>
    [DataContract]
    public class MonthlyExtractedData : IdentityModelBase
    {
        /// <summary>
        /// The foreign key names the Facility navigation below; that navigation carries no
        /// DataMember, so only the id is serialized.
        /// </summary>
        [DataMember, ForeignKey("Facility")]
        public int FacilityId { get; set; }
        public virtual Facility Facility { get; set; }

        [DataMember, ForeignKey("Period")]
        public int PeriodId { get; set; }
        /// <summary>
        /// Unlike Facility, the Period navigation is a data member and is serialized along with its
        /// id.
        /// </summary>
        [DataMember]
        public virtual Period Period { get; set; }

        /// <summary>
        /// Short codes capped at ModelBase's small length, which validation and the mapped column
        /// both use.
        /// </summary>
        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string HFRCode { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string TELBEZO2Version { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string DACVersion { get; set; }

        [DataMember]
        public DateTime? DateGenerated { get; set; }

        /// <summary>
        /// False until the server has accepted the record.
        /// </summary>
        [DataMember, Column("UploadedFromOriginalSource")]
        public bool Uploaded { get; set; }

        [DataMember]
        public DateTime? DateUploaded { get; set; }

        /// <summary>
        /// Each indicator count is nullable, so a count that was not extracted stays distinct from
        /// zero.
        /// </summary>
        [DataMember] public int? SDI_0_7 { get; set; }
        [DataMember] public int? SDI_8_14 { get; set; }
        [DataMember] public int? SDI_15 { get; set; }
        [DataMember] public int? TX_PREV { get; set; }
        [DataMember] public int? TX_CURR { get; set; }
        [DataMember] public int? XFER_IN { get; set; }
        [DataMember] public int? XFER_OUT { get; set; }
        [DataMember] public int? XFER_DEATH { get; set; }
        [DataMember] public int? MMS_1 { get; set; }
        [DataMember] public int? MMS_2 { get; set; }
        [DataMember] public int? MMS_3 { get; set; }
        [DataMember] public int? TB_PREV_D { get; set; }
        [DataMember] public int? TB_PREV_N { get; set; }
        [DataMember] public int? TB_PREV_NEW { get; set; }
        [DataMember] public int? VL_ELIG { get; set; }
        [DataMember] public int? VL_D { get; set; }
        [DataMember] public int? VL_N { get; set; }
        [DataMember] public int? TX_NEW_M { get; set; }
        [DataMember] public int? TX_NEW_F { get; set; }
        [DataMember] public int? TX_NEW_PEDS { get; set; }
        [DataMember] public int? REFILL { get; set; }
        [DataMember] public int? LCM_A { get; set; }
    }
}
