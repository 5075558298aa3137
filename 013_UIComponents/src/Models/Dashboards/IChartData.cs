/*
 * Exposes chart data through one GetData call returning an untyped object.
 */
namespace UIComponents.Models.Dashboards
{
    public interface IChartData
    {
        object GetData();
    }
}
