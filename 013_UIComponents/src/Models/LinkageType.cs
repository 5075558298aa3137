/*
 * Three linkage kinds, valued 0, 1 and 2 in declaration order, so QUICK_LINKAGE is the default.
 */
namespace UIComponents.Models
{
    public enum LinkageType
    {
        QUICK_LINKAGE,
        INDEPENDENT_COPY,
        TOKEN_ACCESS
    }
}
