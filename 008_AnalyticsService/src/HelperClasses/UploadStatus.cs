/*
 * Result of one upload attempt for an HFR code, with an optional error category. ReportOutcome
 * holds it when an upload was tried.
 */
using System;

namespace Analytics.Service.HelperClasses
{
    public enum UploadStatusErrorEnum { NoInternet, ServerError }
    public class UploadStatus
    {
        public string HFRCode { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Nullable, so a successful upload can leave it unset.
        /// </summary>
        public UploadStatusErrorEnum? UploadStatusErrorEnum { get; set; }

        public DateTime SubmittedAt { get; set; }

        public override string ToString()
        {
            if (Success)
                return $"✓ Upload {HFRCode}: Submitted successfully";
            else
                return $"✗ Upload {HFRCode}: {ErrorMessage}";
        }
    }
}
