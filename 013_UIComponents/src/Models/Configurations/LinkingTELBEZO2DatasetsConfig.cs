/*
 * Holds string settings for linking datasets on top of whatever BaseConfig supplies. It has no
 * logic, so each property stays null until something assigns it.
 */
namespace UIComponents.Models.Configurations
{
    public class LinkingTELBEZO2DatasetsConfig : BaseConfig
    {
        /// <summary>
        /// Both modes are plain strings, not booleans or enums, so the code that reads them must
        /// parse or compare their values.
        /// </summary>
        public string PRIVACY_PROTECTION_MODE { get; set; }
        public string PRIVILEGED_MODE { get; set; }

        /// <summary>
        /// Passwords and connection-string templates are separate properties, and nothing here
        /// combines them, so callers must fill any template.
        /// </summary>
        public string INTERNAL_EXPORT_FOR_ANALYSIS_PASSWORD { get; set; }
        public string INTERNAL_FACILITY_DATASET_PASSWORD { get; set; }
        public string INTERNAL_EXPORT_FOR_ANALYSIS_CONNECTION_STRING_TEMPLATE { get; set; }
        public string INTERNAL_FACILITY_DATASET_CONNECTION_STRING_TEMPLATE { get; set; }


        public string EXPORT_FOR_ANALYSIS_CONNECTION_STRING_TEMPLATE { get; set; }
        public string EXPORT_FOR_ANALYSIS_SECURED_CONNECTION_STRING_TEMPLATE { get; set; }
        public string PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE { get; set; }
        public string PHARMACY_DATASET_SECURED_CONNECTION_STRING_TEMPLATE { get; set; }
        /// <summary>
        /// This class does not decide which of the two version-split templates applies.
        /// </summary>
        public string DATASET_CONNECTION_STRING_TEMPLATE_BEFORE_v9 { get; set; }
        public string DATASET_CONNECTION_STRING_TEMPLATE_AFTER_v9 { get; set; }
    }
}
