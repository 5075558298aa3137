/*
 * Exposes chart series data through GetChartData, returning an untyped object.
 */
namespace UIComponents.Models.Dashboards
{
    public interface IChartSeriesData
    {
        object GetChartData();
    }
}
