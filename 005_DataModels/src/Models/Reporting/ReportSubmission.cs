/*
 * Records one uploaded facility file and how it was processed: facility details and versions from
 * the upload, where the file is stored, when it arrived, its status, and the processing times with
 * any error.
 */
using System;

namespace DataModels.Models.Reporting
{
    public class ReportSubmission : IdentityModelBase
    {
        public int FacilityId { get; set; }

        public string Region { get; set; }

        public string Council { get; set; }

        public string Facility { get; set; }
        
        public string HFRCode { get; set; }

        public string TELBEZO2Version { get; set; }

        public DateTime LastUploadDate { get; set; }

        public string DACVersion { get; set; }

        public int? FacilityTier { get; set; }

        public string FY20Partner { get; set; }

        public string SiteCategorization { get; set; }

        public string FileStatus { get; set; }

        public string FilePath { get; set; }

        public DateTime DateReceived { get; set; }

        /// <summary>
        /// Both processing times are nullable because a received file may not yet have started or
        /// finished processing.
        /// </summary>
        public DateTime? TimeStartedProcessing { get; set; }

        public DateTime? TimeEndedProcessing { get; set; }

        public string ErrorMessage { get; set; }

        public string Remarks { get; set; }
    }
}
