/*
 * Carries settings for a monthly report generator: parameter names, query names, section indexes,
 * worksheet layout numbers and label strings, all as public auto-properties with no logic beyond
 * what BaseConfig may add. Nothing validates or defaults the values, so unset ints read as 0 and
 * unset strings as null, and a missing setting shows up as index 0 or a null name rather than as
 * an error.
 */
namespace UIComponents.Models.Configurations
{
    public class MonthlyReportGeneratorConfig : BaseConfig
    {
        public string START_DATE_PARAMETER_NAME { get; set; }
        public string END_DATE_PARAMETER_NAME { get; set; }
        public string DAYS_BEFORE_LOST_PARAMETER_NAME { get; set; }
        /// <summary>
        /// Unlike the int indexes below, this is typed as a string, so a reader must convert it
        /// before using it as a number.
        /// </summary>
        public string MAXIMUM_IPT_FOLLOW_UP_MONTHS { get; set; }

        /// <summary>
        /// Nothing checks section indexes for range or uniqueness, so two sections can share an
        /// index and an unset one falls to 0.
        /// </summary>
        public int TREATMENT_INITIATION_SECTION_INDEX { get; set; }   
        public int ART_INITIATION_SECTION_INDEX { get; set; }   
        public int ACTIVE_ART_CLIENTS_SECTION_INDEX { get; set; }   
        public int MOVEMENT_AND_EXIT_STATUS_SECTION_INDEX { get; set; }   
        public int PRESCRIPTION_STRATEGY_SECTION_INDEX { get; set; }   
        public int TB_IPT_SECTION_INDEX { get; set; }   
        public int VIRAL_LOAD_SECTION_INDEX { get; set; }
        public int PMTCT_EID_SECTION_INDEX { get; set; }
        public int LINKAGE_CASE_MANAGEMENT_SECTION_INDEX { get; set; }


        public string ART_INIATION_QUERY_NAME { get; set; }
        public string ACTIVE_ART_CLIENTS_QUERY_NAME { get; set; }
        public string EXIT_STATUS_QUERY_NAME { get; set; }
        public string TRANSFER_IN_QUERY_NAME { get; set; }
        public string PRESCRIPTION_STRATEGY_QUERY_NAME { get; set; }
        public string RETENTION_QUERY_NAME { get; set; }
        public string TURN_AROUND_TIME_QUERY_NAME { get; set; }
        public string TB_IPT_SIMPLIFIED_QUERY_NAME { get; set; }
        public string TB_IPT_USING_COHORT_QUERY_NAME { get; set; }
        public string TB_IPT_STARTED_IPT_QUERY_NAME { get; set; }
        public string ACTIVE_CLIENTS_VIRAL_LOAD_SAMPLE_COLLECTION_QUERY_NAME { get; set; }
        public string CLIENTS_VIRAL_LOAD_SAMPLE_COLLECTION_QUERY_NAME { get; set; }
        public string ACTIVE_ELIGIBLE_FOR_VIRAL_LOAD_IN_RECENT_12_MONTHS_QUERY_NAME { get; set; }
        public string ELIGIBLE_FOR_VIRAL_LOAD_IN_RECENT_12_MONTHS_QUERY_NAME { get; set; }
        public string LINKAGE_CASE_MANAGEMENT_QUERY_NAME { get; set; }
        public string PMTCT_EID_QUERY_NAME { get; set; }


        public string TARGET_FACILITY_DATA_SHEET { get; set; }
        /// <summary>
        /// The row and column indexes have no stated base, so whether counting starts at 0 or 1
        /// depends on the reading code.
        /// </summary>
        public int FIRST_DATA_ROW { get; set; }
        public string COUNT { get; set; }
        public string DISAGGREGATE { get; set; }
        public int SITE_NAME_COLUMN_INDEX { get; set; }
        public int DATIM_ID_COLUMN_INDEX { get; set; }




        public string ART_INITIATION { get; set; }
        public string CHILDREN { get; set; }
        public string FEMALE { get; set; }
        public string MALE { get; set; }
        public string MORE_THAN_15_DAYS { get; set; }
        public string WITHIN_7_DAYS { get; set; }
        /// <summary>
        /// The leading underscore is needed because a C# identifier cannot start with a digit.
        /// </summary>
        public string _8_14_DAYS { get; set; }
        public string STATUS { get; set; }
        public string DIED { get; set; }
        public string OPTED_OUT { get; set; }
        public string TRANSFERRED_TO_ANOTHER_CLINIC { get; set; }
        public string MORE_THAN_2_MONTHS { get; set; }
        public string _1_2_MONTHS { get; set; }
        public string _1_MONTH_OR_LESS { get; set; }
        public string VL_RESULT { get; set; }
        public string COMPLETED_IPT { get; set; }
        public string START_IPT { get; set; }
        public string START_IPT_PRIOR { get; set; }
    }

}
