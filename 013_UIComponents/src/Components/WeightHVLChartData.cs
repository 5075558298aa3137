/*
 * Turns weight records and HVL test records into LiveCharts date-time points and builds a chart
 * with one X axis and two Y axes. The constructor fills the point arrays and finds the earliest
 * date. BuildChartContents must be called afterwards to create the series and axes, which stay
 * null until then. X values are DateTime ticks, which DateLabelFormatter turns into month and year
 * labels.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace UIComponents.Components
{
	/// <summary>
	/// This class holds data that need to be bound to the UI container for displaying the
	/// chart contents. The WeightHVLChart view has a container where this class will
	/// be displayed. 
	/// </summary>	
	class WeightHVLChartData
	{
		private readonly DateTimePoint[] weightPoints;
		private readonly DateTimePoint[] hvlPoints;

		private readonly DateTime minimumDate;

		/// <summary>
		/// A single HVL record gets a copy dated one month later, added to the caller's own list,
		/// so the step line has two points; for example, a test on day D is joined by one on D plus
		/// one month. Null lists throw here.
		/// </summary>
		public WeightHVLChartData(List<WeightData> weightDatas, List<HVLData> hvlDatas)
		{
			if (hvlDatas.Count == 1)
			{
				HVLData hvlData = hvlDatas[0];
				HVLData newHVLData = new HVLData()
				{
					Result = hvlData.Result,
					TestDate = hvlData.TestDate.AddMonths(1)
				};

				hvlDatas.Add(newHVLData);
			}



			// Find the minimum date or the X axis minimum value
			minimumDate = DateTime.MaxValue;

			// If both lists are empty, minimumDate stays DateTime.MaxValue.
			weightPoints = new DateTimePoint[weightDatas.Count];
			for (int i = 0; i < weightPoints.Length; i++)
			{
				WeightData weightData = weightDatas[i];
				weightPoints[i] = new DateTimePoint()
				{
					DateTime = weightData.VisitDate,
					Value = weightData.Weight
				};

				if (weightData.VisitDate < minimumDate)
					minimumDate = weightData.VisitDate;
			}

			hvlPoints = new DateTimePoint[hvlDatas.Count];
			for (int i = 0; i < hvlPoints.Length; i++)
			{
				HVLData hvlData = hvlDatas[i];
				hvlPoints[i] = new DateTimePoint()
				{
					DateTime = hvlData.TestDate,
					Value = hvlData.Result
				};

				if (hvlData.TestDate < minimumDate)
					minimumDate = hvlData.TestDate;
			}
		}

		public SeriesCollection SeriesCollection { get; private set; }

		public AxesCollection XAxes { get; private set; }

		public AxesCollection YAxes { get; private set; }

		public void BuildChartContents()
		{
			// Only the minimum of the X axis is fixed, at the earliest point. The maximum is left
			// to the chart unless the single-point case below sets it.
			XAxes = new AxesCollection
			{
				new Axis
				{
					Title = "Months",
					LabelFormatter = DateLabelFormatter,
					MinValue = minimumDate.Ticks,
				}
			};

			YAxes = new AxesCollection
			{
				new Axis
				{
					Title = "Weight in kg",
					Position = AxisPosition.LeftBottom
				},
				new Axis
				{
					Title = "Viral Load in copies/ml",
					Position = AxisPosition.RightTop
				}
			};

			// With only one point the axis would have no width, so it is widened by a month on
			// each side. For example, one weight point on day D and no HVL points gives a range
			// from D minus one month to D plus one month. maxLen is at least 1 inside this block,
			// so at least one of the two dates has a value.
			int maxLen = Math.Max(weightPoints.Length, hvlPoints.Length);
			if (maxLen == 1)
			{
				// When we only have one point for the chart data, we need obtain
				// minimum and maximum values and update the X axis
				Axis xAxis = XAxes[0];

				DateTime? weightDate = weightPoints.Length > 0 ? (DateTime?)weightPoints[0].DateTime : null;
				DateTime? hvlDate = hvlPoints.Length > 0 ? (DateTime?)hvlPoints[0].DateTime : null;

				if (!weightDate.HasValue)
				{
					xAxis.MinValue = hvlDate.Value.AddMonths(-1).Ticks;
					xAxis.MaxValue = hvlDate.Value.AddMonths(1).Ticks;
				}
				else if (!hvlDate.HasValue)
				{
					xAxis.MinValue = weightDate.Value.AddMonths(-1).Ticks;
					xAxis.MaxValue = weightDate.Value.AddMonths(1).Ticks;
				}
				else
				{
					DateTime min = weightDate.Value < hvlDate.Value ? weightDate.Value : hvlDate.Value;
					DateTime max = weightDate.Value > hvlDate.Value ? weightDate.Value : hvlDate.Value;

					xAxis.MinValue = min.AddMonths(-1).Ticks;
					xAxis.MaxValue = max.AddMonths(1).Ticks;
				}
			}

			// Both series share X axis 0. Weight is plotted against the left Y axis (index 0) and
			// viral load against the right Y axis (index 1).
			SeriesCollection = new SeriesCollection
			{

				new LineSeries
				{
					Title = "Weight",
					Values = new ChartValues<DateTimePoint>(weightPoints),
					ScalesXAt = 0,
					ScalesYAt = 0
				},
				new StepLineSeries
				{
					Title = "Viral Load",
					AlternativeStroke = Brushes.Transparent,
					Values = new ChartValues<DateTimePoint>(hvlPoints),
					ScalesXAt = 0,
					ScalesYAt = 1
				}
					
			};
		}

		/// <summary>
		/// Converts the axis value back from ticks to a date and shows a three-letter month name
		/// and a two-digit year in the current culture.
		/// </summary>
		private string DateLabelFormatter(double arg)
		{
			DateTime tickDate = new DateTime((long)arg);
			return $"{tickDate:MMM yy}";
		}
	}
}
