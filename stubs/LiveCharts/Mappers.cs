// Stand-in for the chart library LiveCharts 0.9 (not served by any registry): the mapper that
// turns each value of a series into an X/Y point with an optional fill and stroke.
using System;

namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }

    public interface IPointMapper
    {
        (double X, double Y) Map(object value, int index);
    }

    public class CartesianMapper<T> : IPointMapper
    {
        private Func<T, int, double> x = (value, index) => index;
        private Func<T, int, double> y = (value, index) => Convert.ToDouble(value);

        public Func<T, int, object> FillOf { get; private set; }
        public Func<T, int, object> StrokeOf { get; private set; }

        public CartesianMapper<T> X(Func<T, double> x) => X((value, index) => x(value));
        public CartesianMapper<T> X(Func<T, int, double> x) { this.x = x; return this; }
        public CartesianMapper<T> Y(Func<T, double> y) => Y((value, index) => y(value));
        public CartesianMapper<T> Y(Func<T, int, double> y) { this.y = y; return this; }
        public CartesianMapper<T> Fill(Func<T, object> fill) => Fill((value, index) => fill(value));
        public CartesianMapper<T> Fill(Func<T, int, object> fill) { FillOf = fill; return this; }
        public CartesianMapper<T> Stroke(Func<T, object> stroke) => Stroke((value, index) => stroke(value));
        public CartesianMapper<T> Stroke(Func<T, int, object> stroke) { StrokeOf = stroke; return this; }

        public (double X, double Y) Map(object value, int index) => (x((T)value, index), y((T)value, index));
    }
}

namespace LiveCharts.Helpers
{
    using System.Collections.Generic;
    using LiveCharts.Configurations;
    using LiveCharts.Defaults;

    public static class PointMapping
    {
        /// <summary>
        /// The point of one value: through the series' mapper when it has one, else a number
        /// plotted at its index and a DateTimePoint at its time.
        /// </summary>
        public static (double X, double Y) Map(object configuration, object value, int index)
        {
            if (configuration is IPointMapper mapper) return mapper.Map(value, index);
            if (value is DateTimePoint point) return (point.DateTime.Ticks, point.Value);
            return (index, Convert.ToDouble(value));
        }

        /// <summary>Every point of a series, NaN values left out.</summary>
        public static IEnumerable<(double X, double Y)> Points(ISeriesView series)
        {
            if (series.Values == null) yield break;
            for (int i = 0; i < series.Values.Count; i++)
            {
                var point = Map(series.Configuration, series.Values[i], i);
                if (!double.IsNaN(point.X) && !double.IsNaN(point.Y)) yield return point;
            }
        }
    }
}

namespace LiveCharts.Definitions.Charts
{
    /// <summary>A chart that plots a collection of series.</summary>
    public interface IChartView
    {
        SeriesCollection Series { get; set; }
        void Update(bool restartView = false, bool force = false);
    }
}
