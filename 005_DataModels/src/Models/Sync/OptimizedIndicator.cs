/*
 * Named model whose public constants list indicator codes, each value equal to its constant's
 * name. The set covers a composite score, two data-quality checks, SDI, several retention
 * measures, 3- and 6-month dispensing, appointment adherence, DTG uptake, pediatric ART, IPT
 * achievement, viral load coverage and suppression, transfer and death rates, and EID at 2 and 12
 * months.
 */
namespace DataModels.Models.Sync
{
    public class OptimizedIndicator : UniqueNameDescriptionBasedModel
    {

        /// <summary>
        /// These are compile-time constants, so their values are copied into the code that uses
        /// them at build time. Changing a value means rebuilding every assembly that reads it.
        /// </summary>
        public const string INDICATOR_COMPOSITE_SCORE = "INDICATOR_COMPOSITE_SCORE";
        public const string INDICATOR_VISIT_DATA_QUALITY = "INDICATOR_VISIT_DATA_QUALITY";
        public const string INDICATOR_TX_CURR_DATA_QUALITY = "INDICATOR_TX_CURR_DATA_QUALITY";
        public const string INDICATOR_SDI = "INDICATOR_SDI";
        public const string INDICATOR_EARLY_RETENTION = "INDICATOR_EARLY_RETENTION";
        public const string INDICATOR_3_MONTH_DISPENSING = "INDICATOR_3_MONTH_DISPENSING";
        public const string INDICATOR_6_MONTH_DISPENSING = "INDICATOR_6_MONTH_DISPENSING";
        public const string INDICATOR_APPOINTMENT_ADHERENCE = "INDICATOR_APPOINTMENT_ADHERENCE";
        public const string INDICATOR_RECENT_RETENTION = "INDICATOR_RECENT_RETENTION";
        public const string INDICATOR_DTG_UPTAKE = "INDICATOR_DTG_UPTAKE";
        public const string INDICATOR_PEDIATRIC_ART = "INDICATOR_PEDIATRIC_ART";
        public const string INDICATOR_IPT_ACHIEVEMENT = "INDICATOR_IPT_ACHIEVEMENT";
        public const string INDICATOR_VIRAL_LOAD_COVERAGE = "INDICATOR_VIRAL_LOAD_COVERAGE";
        public const string INDICATOR_VIRAL_LOAD_SUPPRESSION = "INDICATOR_VIRAL_LOAD_SUPPRESSION";
        public const string INDICATOR_TRANSFER_RATE  = "INDICATOR_TRANSFER_RATE";
        public const string INDICATOR_DEATH_RATE  = "INDICATOR_DEATH_RATE";
        public const string INDICATOR_12_MONTH_RETENTION  = "INDICATOR_12_MONTH_RETENTION";
        public const string INDICATOR_EID_2_MONTH  = "INDICATOR_EID_2_MONTH";
        public const string INDICATOR_EID_12_MONTH  = "INDICATOR_EID_12_MONTH";
                      
    }
}
