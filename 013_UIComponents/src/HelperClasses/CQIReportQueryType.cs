/*
 * Two query modes; ALL_IPS is the default, zero-valued member.
 */
namespace UIComponents.HelperClasses
{
    public enum CQIReportQueryType
    {
        ALL_IPS,
        SPECIFIC_IP
    }
}
