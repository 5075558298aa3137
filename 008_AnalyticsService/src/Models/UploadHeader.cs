/*
 * JSON header saved beside each zipped report, holding the HFR code and two version strings.
 */
using Newtonsoft.Json;
using System;

namespace Analytics.Service.Models
{
    public class UploadHeader
    {
        public String HFRCode { get; set; }

        public string TELBEZO2Version { get; set; }

        public string DACVersion { get; set; }
    }
}
