/*
 * Explicitly numbered 1 to 6; default(ReportType) is 0 and matches no member.
 */
namespace UIComponents.HelperClasses
{
    public enum ReportType
    {
        SITE_REPORT = 1,
        COUNCIL_REPORT = 2,
        REGION_REPORT = 3,
        PARTNER_REPORT = 4,
        SITES_REPORT = 5,
        NATIONAL_REPORT = 6
    }
}
