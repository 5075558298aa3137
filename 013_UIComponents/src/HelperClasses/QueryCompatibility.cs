/*
 * Chooses between SqlServer and MSAccess; SqlServer is the zero default.
 */
namespace UIComponents.HelperClasses
{
    public enum QueryCompatibility
    {
        SqlServer,
        MSAccess
    }
}
