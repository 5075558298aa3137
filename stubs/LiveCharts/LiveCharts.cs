// Stand-in for the LiveCharts package (namespaces LiveCharts, LiveCharts.Defaults): only the members
// that 013's ClientProfile and WeightHVLChartData use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public enum AxisPosition
    {
        LeftBottom,
        RightTop
    }

    public enum LegendLocation
    {
        None,
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>A point of a series: X and Y on the chart's scale.</summary>
    public interface IChartPoint
    {
        double X { get; }
        double Y { get; }
    }

    public interface IChartValues : IEnumerable<IChartPoint>
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues where T : IChartPoint
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }

        IEnumerator<IChartPoint> IEnumerable<IChartPoint>.GetEnumerator()
        {
            foreach (T value in this)
                yield return value;
        }
    }

    public interface ISeriesView
    {
        string Title { get; }
        IChartValues Values { get; }
        int ScalesXAt { get; }
        int ScalesYAt { get; }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>A value at a date; X is the date's ticks.</summary>
    public class DateTimePoint : IChartPoint
    {
        public DateTime DateTime { get; set; }
        public double Value { get; set; }

        double IChartPoint.X => DateTime.Ticks;
        double IChartPoint.Y => Value;
    }
}
