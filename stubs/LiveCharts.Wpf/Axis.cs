// Stand-in for the chart library LiveCharts.Wpf 0.9 (not served by any registry): a chart axis
// with its separator and sections. Setting MinValue or MaxValue raises PreviewRangeChanged with
// the range about to be shown, then RangeChanged once it is.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Events;

namespace LiveCharts.Wpf
{
    public class Axis : Control
    {
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, OnRangeChanged, (d, value) => ((Axis)d).Preview((double)value, ((Axis)d).MaxValue, value)));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN, OnRangeChanged, (d, value) => ((Axis)d).Preview(((Axis)d).MinValue, (double)value, value)));

        private double dataMin = double.NaN;
        private double dataMax = double.NaN;

        public string Title { get; set; }
        public double Unit { get; set; } = 1;
        public Separator Separator { get; set; } = new Separator();
        public SectionsCollection Sections { get; set; } = new SectionsCollection();

        public Func<double, string> LabelFormatter
        {
            get => (Func<double, string>)GetValue(LabelFormatterProperty);
            set => SetValue(LabelFormatterProperty, value);
        }

        public double MinValue
        {
            get => (double)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public double MaxValue
        {
            get => (double)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public double ActualMinValue => double.IsNaN(MinValue) ? dataMin : MinValue;
        public double ActualMaxValue => double.IsNaN(MaxValue) ? dataMax : MaxValue;

        public event PreviewRangeChangedEventHandler PreviewRangeChanged;
        public event RangeChangedEventHandler RangeChanged;

        internal void SetActualRange(IList<double> values)
        {
            dataMin = values.Count == 0 ? 0 : values.Min();
            dataMax = values.Count == 0 ? 1 : values.Max();
        }

        /// <summary>Raises PreviewRangeChanged with the range about to be shown; the new value stays as given.</summary>
        private object Preview(double min, double max, object value)
        {
            // In this stub the preview is raised from the coerce callback on every set of MinValue
            // or MaxValue, even when the value does not change. The value is always returned as
            // given, so a handler cannot hold back or cancel the new range, unlike LiveCharts,
            // whose zoom and pan preview can be cancelled.
            PreviewRangeChanged?.Invoke(new PreviewRangeChangedEventArgs { Axis = this, PreviewMinValue = min, PreviewMaxValue = max });
            return value;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var axis = (Axis)d;
            axis.RangeChanged?.Invoke(new RangeChangedEventArgs { Axis = axis });
        }
    }

    public class Separator : FrameworkElement
    {
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register(
            nameof(Step), typeof(double), typeof(Separator), new PropertyMetadata(double.NaN));

        public double Step
        {
            get => (double)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        public Brush Stroke { get; set; }
    }

    /// <summary>A band on an axis, from Value over SectionWidth.</summary>
    public class AxisSection : FrameworkElement
    {
        public double Value { get; set; }
        public double SectionWidth { get; set; }
        public Brush Fill { get; set; }
    }

    public class SectionsCollection : ObservableCollection<AxisSection>
    {
    }
}
