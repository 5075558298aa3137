/*
 * Three dataset kinds, numbered 0 to 2 by declaration order since no values are set.
 */
namespace UIComponents.Models
{
    public enum DatasetType
    {
        EXPORT_FOR_ANALYSIS_FOR_SQL_SERVER,
        FACILITY_RAW_LINKED_DATASET_FROM_SQL_SERVER,
        NonFacilityMode
    }
}
