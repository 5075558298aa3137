/*
 * Same shape as IChartData: one GetData method returning an untyped object.
 */
namespace UIComponents.Models.Dashboards
{
    public interface IChartsData
    {
        object GetData();
    }
}
