// Stand-in for the chart library LiveCharts 0.9 (not served by any registry): the events an
// axis raises when its shown range changes.
namespace LiveCharts.Events
{
    public class PreviewRangeChangedEventArgs
    {
        /// <summary>The axis whose range is about to change.</summary>
        public object Axis { get; set; }
        public double PreviewMinValue { get; set; }
        public double PreviewMaxValue { get; set; }
    }

    public class RangeChangedEventArgs
    {
        /// <summary>The axis whose range changed.</summary>
        public object Axis { get; set; }
    }

    public delegate void PreviewRangeChangedEventHandler(PreviewRangeChangedEventArgs eventArgs);

    public delegate void RangeChangedEventHandler(RangeChangedEventArgs eventArgs);
}
