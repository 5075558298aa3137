/*
 * Error log entry for a routine task. It repeats the version strings, HFRCode, generation date and
 * upload date found on the extracted data records, but it does not inherit their facility and
 * period key. It adds the task id, parameters, network and internet availability, the error text,
 * context and extra information.
 */
using DataModels.Models.Reporting;
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace DataModels.Models.Sync
{
    public class RoutineTaskError : IdentityModelBase
    {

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

        [DataMember]
        public DateTime? DateUploaded { get; set; }

        /// <summary>
        /// Non-nullable, unlike DateUploaded, so every error row carries a generation date.
        /// </summary>
        [DataMember]
        public DateTime DateGenerated { get; set; }

        [DataMember]
        [StringLength(250)]
        public string TaskId { get; set; }

        [DataMember]
        [StringLength(3000)]
        public string Parameters { get; set; }

        /// <summary>
        /// Both availability flags are nullable, so a stored false stays distinct from a value that
        /// was never recorded.
        /// </summary>
        [DataMember]        
        public bool? IsNetworkAvailable { get; set; }

        [DataMember]        
        public bool? IsInternetAvailable { get; set; }

        /// <summary>
        /// MaxLength without a number leaves the error text unbounded. By contrast, Parameters,
        /// Context and ExtraInformation are each capped at 3000 characters.
        /// </summary>
        [DataMember]
        [MaxLength] 
        public string ErrorDescription { get; set; }

        [DataMember]
        [StringLength(3000)]
        public string Context { get; set; }
        [DataMember]
        [StringLength(3000)]
        public string ExtraInformation { get; set; }

    }
}
