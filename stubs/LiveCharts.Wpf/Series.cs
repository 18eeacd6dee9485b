// Stand-in for the chart library LiveCharts.Wpf 0.9 (not served by any registry): the series a
// chart plots. They hold their values and looks; nothing draws them.
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public abstract class Series : FrameworkElement, ISeriesView
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public object Configuration { get; set; }
        public int ScalesYAt { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 2;
    }

    public class LineSeries : Series
    {
        public double LineSmoothness { get; set; } = 0.7;
        public double PointGeometrySize { get; set; } = 8;
    }
}
