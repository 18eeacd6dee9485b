/*
 * Shows a measurement's waveforms in two LiveCharts line charts, along with its numeric readings
 * and an optional second set of readings, through WPF bindings. The constructor walks every wave
 * in data.PVPWave. For each wave, resolution and type decide which chart series, X-axis step and
 * label formatter are set, and then Print copies readings into the notifying properties. The
 * window is its own DataContext, so every setter that raises PropertyChanged pushes its value to
 * the view. The axis range handlers share two flags: a preview handler records whether the
 * requested range leaves the data, and the matching range handler then clamps the axis, so they
 * rely on firing in that order.
 */
using System;
using System.ComponentModel;
using System.Linq;
using LiveCharts.Wpf;
using BriveLix.Models.DataBase;
using LiveCharts;
using BriveLix.Models.Enums;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Events;

namespace BriveLix.Windows
{
    public partial class Window_Chart_HandLeg_Type4 : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the main reading block, filled from Print's first argument.
        /// </summary>
        private long date;
        private int sys;
        private int dia;
        private int hr;
        private int opp;
        private int map;
        private int pp;
        private int csys;
        private int cdia;
        private int cpp;
        private string afib;
        /// <summary>
        /// Backing fields for the chart01 block, filled from Print's second argument when it is not
        /// null; otherwise they keep their earlier values.
        /// </summary>
        private long dateI2;
        private int sysI2;
        private int diaI2;
        private int hrI2;
        private int oppI2;
        private int mapI2;
        private int ppI2;
        private int cSYSchartI2;
        private int cDIAchartI2;
        private int cPPchartI2;
        private string aFIBchartI2;
        /// <summary>
        /// Starts as Visibility.Visible, the enum's default, so the chart01 block shows until Print
        /// receives a null second argument.
        /// </summary>
        private Visibility chart01DataVisibility;
        private SeriesCollection series1;
        private SeriesCollection series2;
        /// <summary>
        /// X-axis separator spacing and label formatters for Chart1 and Chart2; they stay 0 and
        /// null if no wave sets them.
        /// </summary>
        private double step1_X;
        private double step2_X;
        private Func<double, string> formater1;
        private Func<double, string> formater2;
        /// <summary>
        /// Created at construction so the constructor can hand them to the charts before any wave
        /// adds markers.
        /// </summary>
        private VisualElementsCollection visualElements1 = new VisualElementsCollection();
        private VisualElementsCollection visualElements2 = new VisualElementsCollection();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one property; every setter below calls it only after its
        /// value has actually changed.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds the charts from data's waves and fills the reading blocks. datapre may be null
        /// while Print receives it as its second argument, because Print then only hides the
        /// chart01 block.
        /// </summary>
        public Window_Chart_HandLeg_Type4(Data data, Data datapre, bool hasPreviousItem)
        {
            Console.WriteLine("Window_Chart_HandLeg_Type4");
            // InitializeComponent creates Chart1 and Chart2 from the markup, so it has to run
            // before the next lines touch them.
            InitializeComponent();
            Chart1.VisualElements = VisualElements1;
            Chart2.VisualElements = VisualElements2;
            // With the window as its own DataContext, bindings read the properties below, and each
            // later setter call updates the view.
            DataContext = this;


            //逐筆新增 SeriesList
            data.PVPWave.ForEach(x =>
            {
                // The mini-resolution check comes before any type check, so a wave of any type at
                // this resolution feeds only Chart1 and collapses Chart2. A later wave can still
                // set Series2 or Chart2's axis, but Chart2 stays collapsed.
                if (x.Resolution == WaveResolution.CBP_Mini_resolution)
                {
                    Chart2.Visibility = Visibility.Collapsed;
                    Chart1.AxisX[0].Title = null;
                    Step1_X = 22;
                    Formater1 = delegate (double val)
                    {
                        // Step1_X places a separator every 22 samples and the formatter divides by
                        // 22, so the tick at 44 reads "2.0 s".
                        return (val / 22.0).ToString("0.0") + " s";
                    };
                    SeriesCollection tmp = new SeriesCollection
                    {
                        new LineSeries
                        {
                            Values = new ChartValues<int>(x.Points.Select(y => (int)y).ToList()),
                            LineSmoothness = 0,
                            PointGeometrySize = 0
                        }
                    };
                    // Replaces Series1 outright, so when several such waves occur, only the last
                    // one's series is kept.
                    Series1 = tmp;
                }
                else
                {
                    // Sample indexes of the peak and of the lowest point before it; the CalCBP
                    // mapper and markers use them.
                    double indexOfMax = 0;
                    double indexOfMin = 0;

                    switch (x.Type)
                    {
                        case WaveType.CBP:
                            // Low resolution puts a separator every 16 samples, so the tick at 32
                            // reads "2"; full resolution uses 256, so 512 reads "2". Any other
                            // resolution leaves Step1_X and Formater1 as earlier waves set them.
                            switch (x.Resolution)
                            {
                                case WaveResolution.CBP_Low_resolution:
                                    Step1_X = 0x10;
                                    Formater1 = (delegate (double value) { return (value / 16.0).ToString(); });
                                    break;
                                case WaveResolution.CBP_Full_resolution:
                                    Step1_X = 0x100;
                                    Formater1 = (delegate (double value) { return (value / 256.0).ToString(); });
                                    break;
                            }
                            // Like the mini branch, this replaces Series1 rather than adding to
                            // it.
                            SeriesCollection TESTSeriesCollection = new SeriesCollection
                            {
                                new LineSeries
                                {
                                    Title = Lang.GetStr.Basic.CBP,
                                    Values = new ChartValues<int>(x.Points.Select(y => (int)y).ToList()),
                                    LineSmoothness = 0,
                                    PointGeometrySize = 0,
                                }
                            };
                            Series1 = TESTSeriesCollection;
                            break;
                        case WaveType.CalCBP:
                            // Chart2 gets a separator every 16 samples, and its formatter shows
                            // value/256*1000, so the tick at 16 reads 62.5.
                            Step2_X = 0x10;
                            Formater2 = (delegate (double value) { return (value / 256.0 * 1000).ToString(); });

                            // Each sample is divided by 100 in floating point, so 12000 becomes
                            // 120.0.
                            var values = x.Points.Select(y => y / 100.0).ToList();

                            var maxPressure = values.Max();
                            // IndexOf returns the first occurrence, so a flat peak is marked at
                            // its leftmost sample. Example: values 80, 75, 90, 120, 110 give
                            // maxPressure 120 at index 3.
                            indexOfMax = values.IndexOf(maxPressure);
                            // The DIA point is the lowest sample before the peak. If the peak is
                            // the first sample, the prefix holds that sample alone. An empty wave
                            // already throws at Max.
                            var minPressure = values.Take(Math.Max(1, (int)indexOfMax)).Min();
                            // LastIndexOf picks the latest occurrence of the minimum within the
                            // prefix, and since the prefix starts at 0 that index is also the
                            // index in values. Continuing the example, the prefix is 80, 75, 90,
                            // so minPressure is 75 at index 1.
                            indexOfMin = values.Take(Math.Max(1, (int)indexOfMax)).ToList().LastIndexOf(minPressure);


                            // Each point's X is its position in the list, which matches indexOfMax
                            // and indexOfMin. Only those two points get a red fill and stroke;
                            // every other point gets null.
                            var config = Mappers.Xy<double>()
                                .X((value, index) => index) // use the index as X value
                                .Y((value, index) => value)
                                .Fill((value, index) => (index == indexOfMax || index == indexOfMin) ? Brushes.Red : null)
                                .Stroke((value, index) => (index == indexOfMax || index == indexOfMin) ? Brushes.Red : null);

                            SeriesCollection seriesCollection = new SeriesCollection
                            {
                                new LineSeries
                                {
                                    Title = Lang.GetStr.Basic.CalCBP,
                                    Values = new ChartValues<double>(values),
                                    LineSmoothness = 0,
                                    PointGeometrySize = 0,
                                    Configuration = config,
                                }
                            };

                            // The SYS label sits 3% of the peak-to-minimum span above the peak:
                            // with 120 and 75 the span is 45, so Y is 121.35.
                            VisualElements2.Add(new VisualElement
                            {
                                X = indexOfMax,
                                Y = maxPressure + (maxPressure - minPressure) * 0.03,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Top,
                                UIElement = new TextBlock
                                {
                                    Text = Lang.GetStr.Basic.SYS,
                                    FontWeight = FontWeights.Bold,
                                    Foreground = Brushes.Black,
                                    FontSize = 16,
                                    Opacity = 1
                                }
                            });
                            // A 7-pixel red dot centred on the peak sample.
                            VisualElements2.Add(new VisualElement
                            {
                                X = indexOfMax,
                                Y = maxPressure,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                UIElement = new System.Windows.Shapes.Ellipse
                                {
                                    Fill = Brushes.Red,
                                    Width = 7,
                                    Height = 7,
                                },
                            });
                            // The DIA label sits the same 3% below the minimum, at 73.65 in the
                            // example. Its X is at least 6, so a minimum at index 1 puts the label
                            // at 6 while its dot stays at 1.
                            VisualElements2.Add(new VisualElement
                            {
                                X = Math.Max(6, indexOfMin), //根據實際應用調整
                                Y = minPressure - (maxPressure - minPressure) * 0.03,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Bottom,
                                UIElement = new TextBlock
                                {
                                    Text = Lang.GetStr.Basic.DIA,
                                    FontWeight = FontWeights.Bold,
                                    Foreground = Brushes.Black,
                                    FontSize = 16,
                                    Opacity = 1
                                }
                            });
                            // A 7-pixel red dot centred on the minimum sample.
                            VisualElements2.Add(new VisualElement
                            {
                                X = indexOfMin,
                                Y = minPressure,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                UIElement = new System.Windows.Shapes.Ellipse
                                {
                                    Fill = Brushes.Red,
                                    Width = 7,
                                    Height = 7,
                                },
                            });


                            Series2 = seriesCollection;
                            // The Y range comes from every marker in VisualElements2, padded by
                            // 16; in the example that is 57.65 to 137.35. Markers from an earlier
                            // CalCBP wave stay in the collection and so widen this range.
                            Chart2.AxisY[0].MaxValue = VisualElements2.Max(y => y.Y) + 0x10;
                            Chart2.AxisY[0].MinValue = VisualElements2.Min(y => y.Y) - 0x10;
                            break;
                        // ABI waves add to the series collections instead of replacing them, so
                        // arm waves accumulate in Series1 and leg waves in Series2. A wave whose
                        // part is neither adds no series but still sets the axis steps.
                        case WaveType.ABI:
                            if (Series1 == null) Series1 = new SeriesCollection();
                            if (x.Part.IsArm())
                            {
                                Series1.Add(new LineSeries
                                {
                                    Title = Lang.GetStr.Basic.Arm,
                                    Values = new ChartValues<int>(x.Points.Select(y => (int)y).ToList()),
                                    LineSmoothness = 0,
                                    PointGeometrySize = 0,
                                });
                            }
                            // Series2 is created even for an arm wave, so Chart2 is bound to an
                            // empty collection rather than null.
                            if (Series2 == null) Series2 = new SeriesCollection();
                            if (x.Part.IsLeg())
                            {
                                Series2.Add(new LineSeries
                                {
                                    Title = Lang.GetStr.Basic.Leg,
                                    Values = new ChartValues<int>(x.Points.Select(y => (int)y).ToList()),
                                    LineSmoothness = 0,
                                    PointGeometrySize = 0,
                                    Stroke = new SolidColorBrush(Color.FromRgb(200, 0, 0)),
                                    Fill = new SolidColorBrush(Color.FromArgb(40, 255, 50, 50)),
                                });
                            }
                            // Unlike the CBP branch, this sets both charts' step and formatter
                            // together. PWV full resolution puts a separator every 1024 samples,
                            // so the tick at 2048 reads "2".
                            switch (x.Resolution)
                            {
                                case WaveResolution.CBP_Low_resolution:
                                    Step1_X = 0x10;
                                    Formater1 = (delegate (double value) { return (value / 16.0).ToString(); });
                                    Step2_X = 0x10;
                                    Formater2 = (delegate (double value) { return (value / 16.0).ToString(); });
                                    break;
                                case WaveResolution.CBP_Full_resolution:
                                    Step1_X = 0x100;
                                    Formater1 = (delegate (double value) { return (value / 256.0).ToString(); });
                                    Step2_X = 0x100;
                                    Formater2 = (delegate (double value) { return (value / 256.0).ToString(); });
                                    break;
                                case WaveResolution.PWV_Full_resolution:
                                    Step1_X = 0x400;
                                    Formater1 = (delegate (double value) { return (value / 1024.0).ToString(); });
                                    Step2_X = 0x400;
                                    Formater2 = (delegate (double value) { return (value / 1024.0).ToString(); });
                                    break;
                            }
                            break;
                    }
                }

                //數據區塊
                switch (x.Type)
                {
                    // Print runs once per wave, always with the same pair of readings, so with
                    // several waves the blocks end as the last call leaves them. Only an ABI wave
                    // can swap the pair.
                    case WaveType.CBP:
                        Print(data, datapre);
                        break;
                    case WaveType.CalCBP:
                        Print(data, datapre);
                        break;
                    case WaveType.ABI:
                        // When hasPreviousItem is false the roles swap: datapre fills the main
                        // block and data fills the chart01 block. datapre must then be non-null,
                        // because Print reads its first argument without a check.
                        if (hasPreviousItem.Equals(true))
                        {
                            Print(data, datapre);
                        }
                        else
                        {
                            Print(datapre, data);
                        }
                        break;
                    default:
                        Print(data, datapre);
                        break;
                }


            });
        }

        /// <summary>
        /// Copies one Data into the main block and, when the second argument is given, another into
        /// the chart01 block. Each setter notifies the view only when the value differs.
        /// </summary>
        private void Print(Data data, Data datachart1)
        {
            Date = data.Date;
            SYS = data.SYS;
            DIA = data.DIA;
            HR = data.HR;
            // OPP takes data.MAP while MAP takes data.MAPbySWformula; the chart01 block uses the
            // same pairing.
            OPP = data.MAP;
            MAP = data.MAPbySWformula;
            PP = data.PP;
            cSYS = data.CSYS;
            cDIA = data.CDIA;
            cPP = data.CPP;
            // For a numeric AFIB, the three-section custom format yields a star when the value is
            // positive and a single space when it is negative or zero.
            AFIB = string.Format("{0:★; ; }", data.AFIB);

            //printdataLeft
            if (datachart1 == null)
            {
                // This only hides the block: the chart01 properties keep whatever an earlier call
                // set, and this method never sets the block back to Visible.
                Chart01DataVisibility = Visibility.Hidden;
            }
            else
            {
                Datechart01 = datachart1.Date;
                SYSchart01 = datachart1.SYS;
                DIAchart01 = datachart1.DIA;
                HRchart01 = datachart1.HR;
                OPPchart01 = datachart1.MAP;
                MAPchart01 = datachart1.MAPbySWformula;
                PPchart01 = datachart1.PP;
                cSYSchart01 = datachart1.CSYS;
                cDIAchart01 = datachart1.CDIA;
                cPPchart01 = datachart1.CPP;
                AFIBchart01 = string.Format("{0:★; ; }", datachart1.AFIB);
            }
        }


        #region printdata
        /// <summary>
        /// Every property in this region notifies only on a real change, so repeated Print calls
        /// with equal readings raise no events.
        /// </summary>
        public long Date
        {
            get => this.date;
            set
            {
                if (this.date == value) return;
                this.date = value;
                this.RaisePropertyChanged(nameof(Date));
            }
        }

        public int SYS
        {
            get => this.sys;
            set
            {
                if (this.sys == value) return;
                this.sys = value;
                this.RaisePropertyChanged(nameof(SYS));
            }
        }

        public int DIA
        {
            get => this.dia;
            set
            {
                if (this.dia == value) return;
                this.dia = value;
                this.RaisePropertyChanged(nameof(DIA));
            }
        }

        public int HR
        {
            get => this.hr;
            set
            {
                if (this.hr == value) return;
                this.hr = value;
                this.RaisePropertyChanged(nameof(HR));
            }
        }

        public int OPP
        {
            get => this.opp;
            set
            {
                if (this.opp == value) return;
                this.opp = value;
                this.RaisePropertyChanged(nameof(OPP));
            }
        }

        public int MAP
        {
            get => this.map;
            set
            {
                if (this.map == value) return;
                this.map = value;
                this.RaisePropertyChanged(nameof(MAP));
            }
        }

        public int PP
        {
            get => this.pp;
            set
            {
                if (this.pp == value) return;
                this.pp = value;
                this.RaisePropertyChanged(nameof(PP));
            }
        }

        public int cSYS
        {
            get => this.csys;
            set
            {
                if (this.csys == value) return;
                this.csys = value;
                this.RaisePropertyChanged(nameof(cSYS));
            }
        }

        public int cDIA
        {
            get => this.cdia;
            set
            {
                if (this.cdia == value) return;
                this.cdia = value;
                this.RaisePropertyChanged(nameof(cDIA));
            }
        }

        public int cPP
        {
            get => this.cpp;
            set
            {
                if (this.cpp == value) return;
                this.cpp = value;
                this.RaisePropertyChanged(nameof(cPP));
            }
        }
        /// <summary>
        /// Compared ordinally, so null and an empty string count as different and that change is
        /// raised.
        /// </summary>
        public string AFIB
        {
            get => this.afib;
            set
            {
                if (string.Equals(this.afib, value, StringComparison.Ordinal)) return;
                this.afib = value;
                this.RaisePropertyChanged(nameof(AFIB));
            }
        }

        public long Datechart01
        {
            get => this.dateI2;
            set
            {
                if (this.dateI2 == value) return;
                this.dateI2 = value;
                this.RaisePropertyChanged(nameof(Datechart01));
            }
        }

        public int SYSchart01
        {
            get => this.sysI2;
            set
            {
                if (this.sysI2 == value) return;
                this.sysI2 = value;
                this.RaisePropertyChanged(nameof(SYSchart01));
            }
        }

        public int DIAchart01
        {
            get => this.diaI2;
            set
            {
                if (this.diaI2 == value) return;
                this.diaI2 = value;
                this.RaisePropertyChanged(nameof(DIAchart01));
            }
        }

        public int HRchart01
        {
            get => this.hrI2;
            set
            {
                if (this.hrI2 == value) return;
                this.hrI2 = value;
                this.RaisePropertyChanged(nameof(HRchart01));
            }
        }

        public int OPPchart01
        {
            get => this.oppI2;
            set
            {
                if (this.oppI2 == value) return;
                this.oppI2 = value;
                this.RaisePropertyChanged(nameof(OPPchart01));
            }
        }

        public int MAPchart01
        {
            get => this.mapI2;
            set
            {
                if (this.mapI2 == value) return;
                this.mapI2 = value;
                this.RaisePropertyChanged(nameof(MAPchart01));
            }
        }
        public int PPchart01
        {
            get => this.ppI2;
            set
            {
                if (this.ppI2 == value) return;
                this.ppI2 = value;
                this.RaisePropertyChanged(nameof(PPchart01));
            }
        }

        public int cSYSchart01
        {
            get => this.cSYSchartI2;
            set
            {
                if (this.cSYSchartI2 == value) return;
                this.cSYSchartI2 = value;
                this.RaisePropertyChanged(nameof(cSYSchart01));
            }
        }

        public int cDIAchart01
        {
            get => this.cDIAchartI2;
            set
            {
                if (this.cDIAchartI2 == value) return;
                this.cDIAchartI2 = value;
                this.RaisePropertyChanged(nameof(cDIAchart01));
            }
        }

        public int cPPchart01
        {
            get => this.cPPchartI2;
            set
            {
                if (this.cPPchartI2 == value) return;
                this.cPPchartI2 = value;
                this.RaisePropertyChanged(nameof(cPPchart01));
            }
        }

        public string AFIBchart01
        {
            get => this.aFIBchartI2;
            set
            {
                if (string.Equals(this.aFIBchartI2, value, StringComparison.Ordinal)) return;
                this.aFIBchartI2 = value;
                this.RaisePropertyChanged(nameof(AFIBchart01));
            }
        }

        public Visibility Chart01DataVisibility
        {
            get => this.chart01DataVisibility;
            set
            {
                if (this.chart01DataVisibility == value) return;
                this.chart01DataVisibility = value;
                this.RaisePropertyChanged(nameof(Chart01DataVisibility));
            }
        }
        #endregion printdata

        #region printDataChart
        /// <summary>
        /// A preview handler sets these and the matching range handler reads them. Both charts'
        /// handlers share the two flags, so each preview needs its own range change to follow
        /// before the other axis previews.
        /// </summary>
        bool limitMin = false;
        bool limitMax = false;
        /// <summary>
        /// Flags a requested range that runs past the sample count of Series1's first series or
        /// below 0; Series1 must hold at least one series. Example: with 500 samples, a preview
        /// maximum of 520 sets limitMax.
        /// </summary>
        private void Axis_PreviewRangeChanged_CBP(PreviewRangeChangedEventArgs eventArgs)
        {
            limitMax = eventArgs.PreviewMaxValue > Series1[0].Values.Count;
            limitMin = eventArgs.PreviewMinValue < 0;
        }
        private void Axis_RangeChanged_CBP(RangeChangedEventArgs eventArgs)
        {
            // Clamps after the change: in the example the axis is pulled back to MaxValue 500, and
            // MinValue goes to 0 if it went negative. A change that stays in bounds leaves the
            // axis alone.
            var axis = (Axis)eventArgs.Axis;
            if (limitMax) axis.MaxValue = Series1[0].Values.Count;
            if (limitMin) axis.MinValue = 0;
        }

        /// <summary>
        /// The same check against the sample count of Series2's first series, which must exist.
        /// </summary>
        private void Axis_PreviewRangeChanged_CalCBP(PreviewRangeChangedEventArgs eventArgs)
        {
            limitMax = eventArgs.PreviewMaxValue > Series2[0].Values.Count;
            limitMin = eventArgs.PreviewMinValue < 0;
        }
        private void Axis_RangeChanged_CalCBP(RangeChangedEventArgs eventArgs)
        {
            var axis = (Axis)eventArgs.Axis;
            if (limitMax) axis.MaxValue = Series2[0].Values.Count;
            if (limitMin) axis.MinValue = 0;
        }

        /// <summary>
        /// Bound by Chart1. Assigning a different collection raises the change, while ABI waves add
        /// to the existing collection, which does not pass through this setter.
        /// </summary>
        public SeriesCollection Series1
        {
            get => this.series1;
            set
            {
                if (Equals(this.series1, value)) return;
                this.series1 = value;
                this.RaisePropertyChanged(nameof(Series1));
            }
        }
        public SeriesCollection Series2
        {
            get => this.series2;
            set
            {
                if (Equals(this.series2, value)) return;
                this.series2 = value;
                this.RaisePropertyChanged(nameof(Series2));
            }
        }
        /// <summary>
        /// Separator spacing, in samples, for Chart1's X axis; it stays 0 until a wave sets it.
        /// </summary>
        public double Step1_X
        {
            get => this.step1_X;
            set
            {
                if (this.step1_X == value) return;
                this.step1_X = value;
                this.RaisePropertyChanged(nameof(Step1_X));
            }
        }
        public double Step2_X
        {
            get => this.step2_X;
            set
            {
                if (this.step2_X == value) return;
                this.step2_X = value;
                this.RaisePropertyChanged(nameof(Step2_X));
            }
        }
        /// <summary>
        /// Turns an X value into its axis label text; it stays null until a wave assigns one.
        /// </summary>
        public Func<double, string> Formater1
        {
            get { return this.formater1; }
            set
            {
                if (Equals(Formater1, value)) return;
                this.formater1 = value;
                this.RaisePropertyChanged(nameof(Formater1));
            }
        }
        public Func<double, string> Formater2
        {
            get { return this.formater2; }
            set
            {
                if (Equals(Formater2, value)) return;
                this.formater2 = value;
                this.RaisePropertyChanged(nameof(Formater2));
            }
        }
        /// <summary>
        /// Marker collection given to Chart1 in the constructor.
        /// </summary>
        public VisualElementsCollection VisualElements1
        {
            get => this.visualElements1;
            set
            {
                if (Equals(this.visualElements1, value)) return;
                this.visualElements1 = value;
                this.RaisePropertyChanged(nameof(VisualElements1));
            }
        }
        /// <summary>
        /// Holds the CalCBP SYS and DIA labels and dots; Chart2's Y range is derived from it.
        /// </summary>
        public VisualElementsCollection VisualElements2
        {
            get => this.visualElements2;
            set
            {
                if (Equals(this.visualElements2, value)) return;
                this.visualElements2 = value;
                this.RaisePropertyChanged(nameof(VisualElements2));
            }
        }
        #endregion printDataChart
    }
}
