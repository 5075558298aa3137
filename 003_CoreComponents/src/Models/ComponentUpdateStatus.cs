/*
 * Integer status codes a component update can report.
 */
using CoreComponents.Logging;
namespace CoreComponents.Models
{
    public enum ComponentUpdateStatus : int { OK = 0, CLOSE = 1, RESTART = 2, RESTORE = 3, UNKNOWN = 4, RESERVED = 100 }
}
