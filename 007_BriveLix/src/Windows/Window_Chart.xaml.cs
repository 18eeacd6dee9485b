/*
 * Builds a window that plots the waveforms of one measurement record and lists its summary
 * readings. The constructor walks each wave in the record and, by resolution and then wave type,
 * fills either the top chart (Series1, Step1_X, Formater1) or the bottom chart (Series2, Step2_X,
 * Formater2). It hides the chart that is not used, and for a CalCBP wave it places SYS and DIA
 * markers in VisualElements2. The bound properties are woven with change notification, so values
 * set after the DataContext is assigned still reach the bindings. Paired preview and range
 * handlers share two flags that keep the X axis from going below zero or past the last sample.
 */
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Definitions.Charts;
using LiveCharts.Defaults;
using LiveCharts.Helpers;
using LiveCharts.Wpf;
using LiveCharts.Events;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Lang;
using System.Windows.Media;
using System.Windows.Shapes;
using Line = System.Windows.Shapes.Line;
using System.Windows.Controls;

namespace BriveLix.Windows
{
    /// <summary>
    /// Window_Chart.xaml 的互動邏輯
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class Window_Chart : Window
    {
        /// <summary>
        /// Set by a PreviewRangeChanged handler and read by the RangeChanged handler that follows;
        /// both charts' handler pairs share these two flags.
        /// </summary>
        private bool limitMin = false;
        private bool limitMax = false;

        public Window_Chart(Data data)
        {
            InitializeComponent();
            // The property initializers have already created these collections before this body
            // runs, so markers added to VisualElements2 later appear on Chart2.
            Chart1.VisualElements = VisualElements1;
            Chart2.VisualElements = VisualElements2;
            // Bindings resolve against this window's properties, and because those properties
            // raise change notification, the series and formatters set below still update the
            // charts.
            this.DataContext = this;

            // A later wave that writes Series1 or Formater1 replaces what an earlier wave set,
            // while ABI waves add to Series2.
            data.PVPWave.ForEach(x =>
            {
                // The mini resolution ignores the wave type: it always draws on Chart1, hides
                // Chart2 and drops the X axis title.
                if(x.Resolution == BriveLix.Models.Enums.WaveResolution.CBP_Mini_resolution)
                {
                    Chart2.Visibility = System.Windows.Visibility.Collapsed;
                    Chart1.AxisX[0].Title = null;
                    Step1_X = 22;
                    // Labels show the index divided by 22 with one decimal, e.g. index 44 gives
                    // "2.0 s", and with Step1_X of 22 a label falls on each whole second.
                    Formater1 = val => $"{val / 22:0.0} s";

                    var series = new SeriesCollection
                    {
                        new LineSeries
                            {
                                Values = new ChartValues<int>(x.Points.Select(y =>(int)y).ToList()),
                                LineSmoothness = 0,
                                PointGeometrySize = 0
                            }
                    };
                    Series1 =  series;

                }
                else
                {
                    // Only the CalCBP case assigns these; they are doubles and the mapper below
                    // compares them with each point's index.
                    double indexOfMax, indexOfMin;
                    switch (x.Type)
                    {
                        case WaveType.CBP:
                            switch (x.Resolution)
                            {
                                // Step and divisor match, so labels read 0, 1, 2 every 16 samples,
                                // e.g. index 32 shows "2".
                                case WaveResolution.CBP_Low_resolution:
                                    Step1_X = 16;
                                    Formater1 = value => (value / 16).ToString();
                                    break;
                                // Same pairing with 256, e.g. index 512 shows "2".
                                case WaveResolution.CBP_Full_resolution:
                                    Step1_X = 256;
                                    Formater1 = value => (value / 256).ToString();
                                    break;
                            }

                            var series1 = new SeriesCollection
                            {
                                new LineSeries
                                {
                                    Title = GetStr.Basic.CBP,
                                    Values = new ChartValues<int>(x.Points.Select(y => (int)y).ToList()),
                                    LineSmoothness = 0,
                                    PointGeometrySize = 0
                                }
                            };
                            Series1 = series1;
                            break;

                        case WaveType.CalCBP:
                            Step2_X = 16;
                            Formater2 = value => (value / 256).ToString();

                            // Scales each point down by 100, e.g. 12345 becomes 123.45; the list
                            // must be non-empty, since Max throws on an empty sequence.
                            List<double> list = x.Points.Select(y => y / 100d).ToList();
                            int count = list.Count;
                            var max = list.Max();
                            // IndexOf returns the first occurrence, so when the peak is tied the
                            // earliest sample is marked.
                            indexOfMax = list.IndexOf(max);
                            // The minimum is searched only before the peak, which places the
                            // diastolic mark ahead of the systolic one. If the peak is the first
                            // sample, the prefix holds that sample alone.
                            var min = list.Take(Math.Max(1, (int)indexOfMax)).Min();
                            // LastIndexOf picks the latest of tied minima in that prefix. Example:
                            // [80, 75, 70, 72, 120, 90] peaks at index 4, the prefix is the first
                            // four values, and the minimum 70 sits at index 2.
                            indexOfMin = list.Take(Math.Max(1, (int)indexOfMax)).ToList().LastIndexOf(min);

                            // Returns red for the two marked indices and null for every other
                            // point.
                            var yourMapper = Mappers.Xy<double>().X((value, index) => index).Y((value, index) => value)
                                  .Fill((value, index) => (index == indexOfMax || index == indexOfMin) ? Brushes.Red : null)
                                  .Stroke((value, index) => (index == indexOfMax || index == indexOfMin) ? Brushes.Red : null);
                            var series2 = new SeriesCollection
                            {
                                new LineSeries
                                {
                                    Title = GetStr.Basic.CalCBP,
                                    Values = new ChartValues<double>(list),
                                    LineSmoothness = 0,
                                    PointGeometrySize = 0,
                                    Configuration = yourMapper
                                }
                            };
                            // The SYS label sits above the peak by 3% of the peak-to-trough span;
                            // in the example, 120 + 50 × 0.03 = 121.5.
                            VisualElements2.Add(new VisualElement
                            {
                                X = indexOfMax,
                                Y = max + (max - min) * 0.03d,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                                UIElement = new TextBlock { Text = $"{GetStr.Basic.SYS}", FontWeight = FontWeights.Bold, Foreground = Brushes.Black, FontSize = 16, Opacity = 1 }
                            });
                            VisualElements2.Add(new VisualElement
                            {
                                X = indexOfMax,
                                Y = max,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                UIElement = new System.Windows.Shapes.Ellipse { Fill = Brushes.Red, Width = 7, Height = 7 }
                            });
                            // The DIA label sits the same margin below the trough (70 − 1.5 =
                            // 68.5), and its X is held at 6 or more, so a trough at index 2 gets
                            // its label at X 6 while its dot stays at 2.
                            VisualElements2.Add(new VisualElement
                            {
                                X = Math.Max(6, indexOfMin),
                                Y = min - (max - min) * 0.03d,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                                UIElement = new TextBlock { Text = $"{GetStr.Basic.DIA}", FontWeight = FontWeights.Bold, Foreground = Brushes.Black, FontSize = 16, Opacity = 1 }
                            });
                            VisualElements2.Add(new VisualElement
                            {
                                X = indexOfMin,
                                Y = min,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                UIElement = new System.Windows.Shapes.Ellipse { Fill = Brushes.Red, Width = 7, Height = 7 }
                            });
                            Series2 = series2;
                            // The Y range spans the four markers, whose outermost points are the
                            // two labels, plus 16 on each side: 121.5 + 16 = 137.5 and 68.5 − 16 =
                            // 52.5.
                            Chart2.AxisY[0].MaxValue = VisualElements2.Max(y => y.Y) + 16;
                            Chart2.AxisY[0].MinValue = VisualElements2.Min(y => y.Y) - 16;
                            break;
                        case WaveType.ABI:
                            // Arm and leg waves share one collection, so the first ABI wave
                            // creates it and later ones append; a part that is neither arm nor leg
                            // adds no series but still sets the axis step.
                            if (Series2 == null)
                                Series2 = new SeriesCollection();
                            if (x.Part.IsArm())
                            {
                                Series2.Add(new LineSeries
                                {
                                    Title = GetStr.Basic.Arm,
                                    Values = new ChartValues<int>(x.Points.Select(y => (int)y).ToList()),
                                    LineSmoothness = 0,
                                    PointGeometrySize = 0
                                });
                            }
                            else if (x.Part.IsLeg())
                            {
                                Series2.Add(new LineSeries
                                {
                                    Title = GetStr.Basic.Leg,
                                    Values = new ChartValues<int>(x.Points.Select(y => (int)y).ToList()),
                                    LineSmoothness = 0,
                                    PointGeometrySize = 0
                                });
                            }

                            // ABI also accepts PWV full resolution with a step and divisor of
                            // 1024; any other resolution leaves Step2_X and Formater2 as they
                            // were.
                            switch (x.Resolution)
                            {
                                case WaveResolution.CBP_Low_resolution:
                                    Step2_X = 16;
                                    Formater2 = value => (value / 16).ToString();
                                    break;
                                case WaveResolution.CBP_Full_resolution:
                                    Step2_X = 256;
                                    Formater2 = value => (value / 256).ToString();
                                    break;
                                case WaveResolution.PWV_Full_resolution:
                                    Step2_X = 1024;
                                    Formater2 = value => (value / 1024).ToString();
                                    break;
                            }
                            // ABI waves show only Chart2.
                            Chart1.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                    }
                }
                // Runs inside the loop, so the summary is copied once per wave; with no waves it
                // never runs and the properties keep their defaults.
                Print(data);
            });
        }

        #region Print
        /// <summary>
        /// Copies the record's summary into bound properties; OPP receives data.MAP while MAP
        /// receives data.MAPbySWformula.
        /// </summary>
        private void Print(Data data)
        {
            Date = data.Date;
            SYS = data.SYS;
            DIA = data.DIA;
            HR = data.HR;
            OPP = data.MAP;
            MAP = data.MAPbySWformula;
            PP = data.PP;
            cSYS = data.CSYS;
            cDIA = data.CDIA;
            cPP = data.CPP;
            // Three-section numeric format: a positive value prints a star, and a negative value
            // or zero prints a single space.
            AFIB = string.Format("{0:★; ; }", data.AFIB);
        }


        public long Date { get; set; }
        public int SYS { get; set; }
        public int DIA { get; set; }
        public int HR { get; set; }
        public int OPP { get; set; }
        public int MAP { get; set; }
        public int PP { get; set; }
        public int cSYS { get; set; }
        public int cDIA { get; set; }
        public int cPP { get; set; }
        public string AFIB { get; set; }

        #endregion
        #region Normal
        public SeriesCollection Series1 { get; set; }
        public SeriesCollection Series2 { get; set; }
        public double Step1_X { get; set; }
        public double Step2_X { get; set; }
        public Func<double, string> Formater1 { get; set; }
        public Func<double, string> Formater2 { get; set; }

        /// <summary>
        /// Runs before the CBP axis range is applied and flags a proposed maximum past the point
        /// count of Series1's first series, or a minimum below zero. Example: 1000 points panned to
        /// 980–1040 sets limitMax.
        /// </summary>
        private void Axis_PreviewRangeChanged_CBP(PreviewRangeChangedEventArgs eventArgs)
        {
            this.limitMax = eventArgs.PreviewMaxValue > Series1[0].Values.Count;
            this.limitMin = eventArgs.PreviewMinValue < 0;
        }

        /// <summary>
        /// Applies the flags from the preview step and clamps the axis to 0 through the point
        /// count; in the example the maximum becomes 1000.
        /// </summary>
        private void Axis_RangeChanged_CBP(RangeChangedEventArgs eventArgs)
        {
            var axis = (Axis)eventArgs.Axis;

            if (this.limitMax) axis.MaxValue = Series1[0].Values.Count;
            if (this.limitMin) axis.MinValue = 0;
        }

        /// <summary>
        /// Same check against the first series of Series2; for ABI waves that is whichever series
        /// was added first.
        /// </summary>
        private void Axis_PreviewRangeChanged_CalCBP(PreviewRangeChangedEventArgs eventArgs)
        {
            this.limitMax = eventArgs.PreviewMaxValue > Series2[0].Values.Count;
            this.limitMin = eventArgs.PreviewMinValue < 0;
        }

        /// <summary>
        /// Clamps the CalCBP axis to 0 through the point count of Series2's first series, using the
        /// flags set by the preceding preview.
        /// </summary>
        private void Axis_RangeChanged_CalCBP(RangeChangedEventArgs eventArgs)
        {
            var axis = (Axis)eventArgs.Axis;

            if (this.limitMax) axis.MaxValue = Series2[0].Values.Count;
            if (this.limitMin) axis.MinValue = 0;
        }

        /// <summary>
        /// Created at declaration so the constructor can hand them to the charts before any marker
        /// is added.
        /// </summary>
        public VisualElementsCollection VisualElements1 { get; set; } = new VisualElementsCollection();
        public VisualElementsCollection VisualElements2 { get; set; } = new VisualElementsCollection();

        #endregion
    }
}
