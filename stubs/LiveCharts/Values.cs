// Stand-in for the chart library LiveCharts 0.9 (not served by any registry): the value
// collections a series plots and the collection of series a chart holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>The values of one series, read without knowing their type.</summary>
    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    /// <summary>One plotted series as the chart sees it.</summary>
    public interface ISeriesView
    {
        string Title { get; set; }
        IChartValues Values { get; set; }
        /// <summary>The mapper (Mappers.Xy) that turns each value into a point; null for plain numbers.</summary>
        object Configuration { get; set; }
        /// <summary>Index of the Y axis the series is measured on.</summary>
        int ScalesYAt { get; set; }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }

    public enum LegendLocation
    {
        None
    }

    public enum ZoomingOptions
    {
        None,
        X
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>A value at a moment in time.</summary>
    public class DateTimePoint
    {
        public DateTimePoint(DateTime dateTime, double value)
        {
            DateTime = dateTime;
            Value = value;
        }

        public DateTime DateTime { get; set; }
        public double Value { get; set; }
    }
}
