// Stand-in for the chart library LiveCharts.Wpf 0.9 (not served by any registry): a cartesian
// chart. It is a plain control that holds its series, axes and visual elements; Update gives it
// default axes and works out each axis' data range. No chart is drawn.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LiveCharts.Definitions.Charts;
using LiveCharts.Helpers;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Chart : Control, IChartView
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(Chart));

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
        public bool DisableAnimations { get; set; }
        public LegendLocation LegendLocation { get; set; }
        public ZoomingOptions Zoom { get; set; }

        /// <summary>
        /// Adds a default axis where none was given and sets each axis' actual range: its own
        /// MinValue/MaxValue where set, else the smallest and largest point of the series on it.
        /// </summary>
        public void Update(bool restartView = false, bool force = false)
        {
            if (AxisX.Count == 0) AxisX.Add(new Axis());
            if (AxisY.Count == 0) AxisY.Add(new Axis());
            var series = Series?.ToList() ?? new System.Collections.Generic.List<ISeriesView>();
            var xs = series.SelectMany(PointMapping.Points).Select(p => p.X).ToList();
            foreach (var axis in AxisX) axis.SetActualRange(xs);
            for (int i = 0; i < AxisY.Count; i++)
            {
                int index = i;
                AxisY[i].SetActualRange(series.Where(s => s.ScalesYAt == index).SelectMany(PointMapping.Points).Select(p => p.Y).ToList());
            }
        }
    }
}

namespace LiveCharts.Wpf
{
    public class CartesianChart : Chart
    {
        public VisualElementsCollection VisualElements { get; set; } = new VisualElementsCollection();
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    /// <summary>A UI element placed on the chart at a data point.</summary>
    public class VisualElement : FrameworkElement
    {
        public double X { get; set; }
        public double Y { get; set; }
        public UIElement UIElement { get; set; }
    }

    public class VisualElementsCollection : ObservableCollection<VisualElement>
    {
    }
}
