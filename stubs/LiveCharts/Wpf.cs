// Stand-in for the LiveCharts.Wpf package: only the members that 013's ClientProfile and
// WeightHVLChartData use. CartesianChart draws each series as a polyline (step series as steps)
// on the axes it scales at, with the axis titles and the X labels from LabelFormatter.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class Axis
    {
        public string Title { get; set; }
        public Func<double, string> LabelFormatter { get; set; }
        public double MinValue { get; set; } = double.NaN;
        public double MaxValue { get; set; } = double.NaN;
        public AxisPosition Position { get; set; }
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public int ScalesXAt { get; set; }
        public int ScalesYAt { get; set; }
    }

    public class StepLineSeries : LineSeries
    {
        public Brush AlternativeStroke { get; set; }
    }

    public class CartesianChart : FrameworkElement
    {
        private static readonly Brush[] SeriesBrushes = { Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen, Brushes.DarkOrange };
        private const double Margin = 40;

        private SeriesCollection series;
        private AxesCollection axisX;
        private AxesCollection axisY;

        public SeriesCollection Series { get { return series; } set { series = value; InvalidateVisual(); } }
        public AxesCollection AxisX { get { return axisX; } set { axisX = value; InvalidateVisual(); } }
        public AxesCollection AxisY { get { return axisY; } set { axisY = value; InvalidateVisual(); } }
        public LegendLocation LegendLocation { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
            if (series == null || RenderSize.Width <= 2 * Margin || RenderSize.Height <= 2 * Margin)
                return;

            var plot = new Rect(Margin, Margin / 2, RenderSize.Width - 2 * Margin, RenderSize.Height - 1.5 * Margin);
            var axisPen = new Pen(Brushes.Gray, 1);
            dc.DrawRectangle(null, axisPen, plot);

            var allPoints = series.Where(s => s.Values != null).SelectMany(s => s.Values).ToList();
            // Only the first X axis is read and each series' ScalesXAt is ignored, whereas
            // LiveCharts places a series on the X axis its ScalesXAt names.
            Axis x = axisX != null && axisX.Count > 0 ? axisX[0] : new Axis();
            double xMin = Limit(x.MinValue, allPoints.Select(p => p.X), Enumerable.Min);
            double xMax = Limit(x.MaxValue, allPoints.Select(p => p.X), Enumerable.Max);
            DrawText(dc, x.Title, new Point(plot.Left + plot.Width / 2, plot.Bottom + Margin / 2));
            // Only the lowest and highest X values get labels and the Y axes get none, unlike
            // LiveCharts, which labels points along each axis.
            if (x.LabelFormatter != null && xMax > xMin)
            {
                DrawText(dc, x.LabelFormatter(xMin), new Point(plot.Left, plot.Bottom + 2));
                DrawText(dc, x.LabelFormatter(xMax), new Point(plot.Right, plot.Bottom + 2));
            }

            int index = 0;
            foreach (ISeriesView view in series)
            {
                var points = view.Values == null ? new List<IChartPoint>() : view.Values.ToList();
                Axis y = axisY != null && view.ScalesYAt < axisY.Count ? axisY[view.ScalesYAt] : new Axis();
                double yMin = Limit(y.MinValue, points.Select(p => p.Y), Enumerable.Min);
                double yMax = Limit(y.MaxValue, points.Select(p => p.Y), Enumerable.Max);
                Brush brush = SeriesBrushes[index % SeriesBrushes.Length];
                var pen = new Pen(brush, 2);

                bool right = y.Position == AxisPosition.RightTop;
                DrawText(dc, y.Title, new Point(right ? plot.Right : plot.Left, plot.Top - Margin / 2 + 2), brush);
                // Series titles are always written inside the plot and LegendLocation is never
                // read, unlike LiveCharts, which draws no legend for None.
                DrawText(dc, view.Title, new Point(plot.Left + plot.Width / 2, plot.Top + 4 + 14 * index), brush);

                Point? previous = null;
                foreach (IChartPoint p in points.OrderBy(p => p.X))
                {
                    var point = new Point(Scale(p.X, xMin, xMax, plot.Left, plot.Right), Scale(p.Y, yMin, yMax, plot.Bottom, plot.Top));
                    if (previous.HasValue)
                    {
                        // AlternativeStroke is ignored, so both parts of a step use the series
                        // brush, whereas LiveCharts strokes the vertical parts with
                        // AlternativeStroke.
                        if (view is StepLineSeries)
                        {
                            var corner = new Point(point.X, previous.Value.Y);
                            dc.DrawLine(pen, previous.Value, corner);
                            dc.DrawLine(pen, corner, point);
                        }
                        else
                        {
                            dc.DrawLine(pen, previous.Value, point);
                        }
                    }
                    dc.DrawEllipse(brush, null, point, 3, 3);
                    previous = point;
                }
                index++;
            }
        }

        private static double Limit(double set, IEnumerable<double> values, Func<IEnumerable<double>, double> pick)
        {
            if (!double.IsNaN(set))
                return set;
            var list = values.ToList();
            return list.Count == 0 ? 0 : pick(list);
        }

        private static double Scale(double value, double min, double max, double from, double to)
        {
            if (max <= min)
                return (from + to) / 2;
            return from + (value - min) / (max - min) * (to - from);
        }

        private void DrawText(DrawingContext dc, string text, Point centre, Brush brush = null)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 11, brush ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(formatted, new Point(centre.X - formatted.Width / 2, centre.Y));
        }
    }
}
