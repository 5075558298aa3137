/*
 * Concrete data-contract record that adds four optional version strings and the HFRCode to the
 * facility, period and generation-date key it inherits.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Models.Administration;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    [DataContract]
    public class AutoExtractedData : AutoExtractedDataBase
    {
        #region Versions

        /// <summary>
        /// Each of these strings is capped at 50 characters. None is Required, so any can be null.
        /// </summary>
        [DataMember]
        [StringLength(50)]
        public string TELBEZO2Version { get; set; }

        [DataMember]
        [StringLength(50)]
        public string DACVersion { get; set; }

        [DataMember]
        [StringLength(50)]
        public string AnalyticsVersion { get; set; }

        [DataMember]
        [StringLength(50)]
        public string HFRCode { get; set; }

        #endregion
    }
}
