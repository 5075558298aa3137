/*
 * Levels numbered 1 to 6; the default value 0 names no member.
 */
namespace UIComponents.HelperClasses.CQI
{
    public enum ReportLevels
    {
        National = 1,
        Agency = 2,
        Partner = 3,
        Region = 4,
        Council = 5,
        Facility = 6
    }
}
