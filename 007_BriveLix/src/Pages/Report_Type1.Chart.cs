/*
 * Draws a three-part report chart off screen with LiveCharts (SYS/DIA in mmHg, heart rate in bpm,
 * and a medication strip) and returns the three PNG renders stitched into one System.Drawing
 * image. From the first SYS reading and the page's AwakeTime and AsleepTime it builds a list of
 * hour-aligned boundaries covering about 27 hours. Every threshold band, shaded axis section, grid
 * line and X range is keyed to that list, while threshold values come from the page's patient
 * object and IsDay, and medication rows come from Datas. Each chart is hosted in a Viewbox,
 * measured, arranged and updated before its axes are tuned and it is rendered. The main chart's X
 * range and series extents feed the two lower charts, so the three blocks must run in order. The
 * SYS, DIA and HR collections passed in are changed by appended NaN points.
 */
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BriveLix.Models;
using BriveLix.Services;

namespace BriveLix.Pages
{
    /// <summary>
    /// Report_Type1.xaml 的互動邏輯
    /// </summary>
    public partial class Report_Type1 : System.Windows.Controls.Page, IReportPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the report image for one recording. SYS and HR need at least one point each,
        /// because First() is read on both. DIA needs at least one positive value for the grid
        /// minimum, and HR needs one positive value so the heart-rate series exists for the later
        /// series3[0] accesses. The span list lands on the awake and asleep hours when FirstTime
        /// and the first SYS point fall in the same hour.
        /// </summary>
        public System.Drawing.Image MakeChart(DateTime FirstTime, ChartValues<DateTimePoint> ChartValues_SYS, ChartValues<DateTimePoint> ChartValues_DIA, ChartValues<DateTimePoint> ChartValues_HR)
        {
            // Both factors go to every ImageHelper render and pixel-offset conversion below, so
            // changing one rescales all three images and the merge offsets together.
            double ChartFactors_PX = 600;
            double ChartFactors_PY = 600;
            bool showM = false;
            // With this true, the measured SYS, DIA and HR lines get 3-unit point markers; false
            // would set the size to 0.
            bool ShowPointGeometry = true;

            // SYS, DIA and HR all use the same blue; brushHR is also reused for the dot in the
            // heart-rate legend further down.
            System.Windows.Media.Brush brushSYS = System.Windows.Media.Brushes.Blue;
            System.Windows.Media.Brush brushDIA = System.Windows.Media.Brushes.Blue;
            System.Windows.Media.Brush brushHR = System.Windows.Media.Brushes.Blue;
            // sleepBrush paints the 5-minute strip one hour after the first reading in all three
            // charts. dayBrush and nightBrush colour the threshold bands, and AFIBBrush strokes
            // the horizontal grid lines and the Y separators.
            System.Windows.Media.Brush sleepBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#13868e");
            System.Windows.Media.Brush dayBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#c0c0c0");
            System.Windows.Media.Brush nightBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#808080");
            System.Windows.Media.Brush AFIBBrush = System.Windows.Media.Brushes.LightSlateGray;

            #region BPChart
            // X in ticks keeps the series in the same unit as the AxisSection values and the
            // MinValue/MaxValue set later. The Fill and Stroke lambdas ignore item and test only
            // FirstTime.Hour against AsleepTime and AwakeTime, so every point in the series gets
            // the same brush.
            var dayConfig_DIA = Mappers.Xy<DateTimePoint>()
                .X(dayModel => dayModel.DateTime.Ticks)   //use DateTime.Ticks as X
                .Y(dayModel => dayModel.Value)           //use the value property as Y
                .Fill((DateTimePoint item) => FirstTime.Hour >= AsleepTime && FirstTime.Hour < AwakeTime ? nightBrush : dayBrush)   // 必須指定點的填充顔色，漸變色也可以
                .Stroke((DateTimePoint item) => FirstTime.Hour >= AsleepTime && FirstTime.Hour < AwakeTime ? nightBrush : dayBrush);

            // Same mapping as the DIA one: one colour for all SYS points, chosen from
            // FirstTime.Hour alone.
            var dayConfig_SYS = Mappers.Xy<DateTimePoint>()
                .X(dayModel => dayModel.DateTime.Ticks)   //use DateTime.Ticks as X
                .Y(dayModel => dayModel.Value)           //use the value property as Y
                .Fill((DateTimePoint item) => FirstTime.Hour >= AsleepTime && FirstTime.Hour < AwakeTime ? nightBrush : dayBrush)   // 必須指定點的填充顔色，漸變色也可以
                .Stroke((DateTimePoint item) => FirstTime.Hour >= AsleepTime && FirstTime.Hour < AwakeTime ? nightBrush : dayBrush);

            // Same mapping again for heart rate, used by the HR series of the second chart.
            var dayConfig_HR = Mappers.Xy<DateTimePoint>()
                .X(dayModel => dayModel.DateTime.Ticks)   //use DateTime.Ticks as X
                .Y(dayModel => dayModel.Value)           //use the value property as Y
                .Fill((DateTimePoint item) => FirstTime.Hour >= AsleepTime && FirstTime.Hour < AwakeTime ? nightBrush : dayBrush)   // 必須指定點的填充顔色，漸變色也可以
                .Stroke((DateTimePoint item) => FirstTime.Hour >= AsleepTime && FirstTime.Hour < AwakeTime ? nightBrush : dayBrush);

            // Holds everything the main chart draws. Fills are layered in the order series are
            // added, so the band order below matters. The collection is also scanned for the Y
            // grid range and for the earliest and latest timestamps used to pad the lower charts.
            SeriesCollection series = new SeriesCollection();

            // isDay decides two things for every band: whether the day or night patient thresholds
            // apply, and whether the first span list[0]..list[1] counts as the day or non-day
            // period.
            bool isDay = IsDay(FirstTime.Hour);
            // There are 36,000,000,000 ticks in an hour, so the integer divide-then-multiply
            // floors to the hour; for example, 08:47:12 becomes 08:00.
            List<DateTime> list = new List<DateTime>(4) { new DateTime(ChartValues_SYS.First().DateTime.Ticks / (36000000000) * (36000000000)) }; //x軸要先求大致的第一區間，再加上該符合的值
            int firstSpan;
            // Both differences are at most zero only when neither boundary lies later in the day. Each
            // is then moved to the next day with +24, and the nearer one wins. With awake 6,
            // asleep 22 and hour 23 this gives min(7, 23) = 7.
            if (AwakeTime - FirstTime.Hour <= 0 && AsleepTime - FirstTime.Hour <= 0)
            {
                firstSpan = Math.Min(AwakeTime + 24 - FirstTime.Hour, AsleepTime + 24 - FirstTime.Hour);
            }
            else
            {
                // 1000 is a sentinel that excludes a boundary which is not later in the day. With
                // awake 6, asleep 22 and hour 8, toAwake stays 1000 and toAsleep is 14, giving
                // firstSpan 14. At hour 6 the awake difference is 0, so the span is 16 to the
                // asleep hour.
                int toAwake = 1000;
                int toAsleep = 1000;
                if (AwakeTime - FirstTime.Hour > 0) toAwake = AwakeTime - FirstTime.Hour;
                if (AsleepTime - FirstTime.Hour > 0) toAsleep = AsleepTime - FirstTime.Hour;
                firstSpan = Math.Min(toAwake, toAsleep);
            }
            // list[1] is the first boundary hour after the start, firstSpan hours after the
            // floored first reading.
            list.Add(list[0].AddHours(firstSpan));
            // Adds list[2] and list[3] by stepping from one boundary to the other. With awake 6
            // and asleep 22 from list[1] = 22:00: 22 is not the smaller hour, so add 24 - 16 = 8,
            // giving 06:00; then 6 is the smaller hour, so add 16, giving 22:00.
            for (int i = 1; i < 3; i++)
            {
                // temp_a is the later and temp_b the earlier of the two boundary hours, so temp_a
                // - temp_b is the length of the span between them within one day.
                int temp_a = Math.Max(AwakeTime, AsleepTime);
                int temp_b = Math.Min(AwakeTime, AsleepTime);
                // At the earlier boundary the next one is later the same day; otherwise the step
                // wraps past midnight by the remaining 24 - (temp_a - temp_b) hours.
                if (list[i].Hour == temp_b)
                {
                    list.Add(list[i].AddHours(temp_a - temp_b));
                }
                else
                {
                    list.Add(list[i].AddHours(24 - (temp_a - temp_b)));
                }
            }
            // When the steps alternate, list[1]..list[3] is 24 hours, so list[3] - list[0] is
            // firstSpan + 24 and the result is positive only for a firstSpan of 1 or 2. Example:
            // first reading at 20:30, awake 6, asleep 22 gives 20:00, 22:00, 06:00, 22:00, a
            // 26-hour span, and 27 - 26 = 1.
            int hoursUntilFinalDesiredTime = (int)(27 - new TimeSpan(list[3].Ticks - list[0].Ticks).TotalHours);
            // A non-positive result pulls list[3] back to 27 hours after list[0], leaving four
            // entries. A positive one appends a fifth entry, which is the only way list.Count
            // reaches 5 and enables the extra list[3]..list[4] spans below.
            if (hoursUntilFinalDesiredTime <= 0) list[3] = list[3].AddHours(hoursUntilFinalDesiredTime); else list.Add(list[3].AddHours(hoursUntilFinalDesiredTime));
            // The last entry is then overwritten with the first SYS time plus 27 hours, rounded up
            // to the hour. For a first reading at 20:30 that is 23:30 the next day, which becomes
            // 00:00 of the day after.
            list[list.Count - 1] = new DateTime((long)Math.Ceiling((ChartValues_SYS.First().DateTime.AddHours(27).Ticks) / 36000000000.0) * 36000000000);

            // If the readings stop before the last boundary, a NaN point at that boundary is
            // appended to each caller-supplied collection. The series then reach the right edge
            // without drawing a line segment there.
            if (ChartValues_SYS.Last().DateTime.Ticks < list.Max(temp_a => temp_a.Ticks))
            {
                ChartValues_SYS.Add(new DateTimePoint(new DateTime(list.Max(temp_a => temp_a.Ticks)), double.NaN));
                ChartValues_DIA.Add(new DateTimePoint(new DateTime(list.Max(temp_a => temp_a.Ticks)), double.NaN));
                ChartValues_HR.Add(new DateTimePoint(new DateTime(list.Max(temp_a => temp_a.Ticks)), double.NaN));
            }

            // Main SYS/DIA chart. All three charts share width 480, so their time axes line up
            // when the renders are stacked; animations are off so the single Update calls draw the
            // final state.
            CartesianChart myLineChart = new LiveCharts.Wpf.CartesianChart()
            {
                DisableAnimations = true,
                LegendLocation = LiveCharts.LegendLocation.None,
                Width = 480,
                Height = 274,
                Background = System.Windows.Media.Brushes.White,
            };

            // Heart-rate chart, 81 units high.
            CartesianChart myLineChart2 = new LiveCharts.Wpf.CartesianChart()
            {
                DisableAnimations = true,
                LegendLocation = LiveCharts.LegendLocation.None,
                Width = 480,
                Height = 81,
                Background = System.Windows.Media.Brushes.White,
            };

            // Medication chart, 61 units high; only a 41-unit slice of its render is kept in the
            // final image.
            CartesianChart myLineChart3 = new LiveCharts.Wpf.CartesianChart()
            {
                DisableAnimations = true,
                LegendLocation = LiveCharts.LegendLocation.None,
                Width = 480,
                Height = 61,
                Background = System.Windows.Media.Brushes.White,
            };

            #region Sleep Chart
            // Every band uses this six-point pattern: a flat run list[0]..list[1], a NaN one tick
            // later to break the line, then a run list[2]..list[3] and another break. The fill
            // therefore covers only the spans of the first period's kind, never list[1]..list[2].
            ChartValues<DateTimePoint> ChartValues_Sleep_SYS = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[0], isDay == false ? patient.NightSYS : patient.DaySYS),
                new DateTimePoint(list[1], isDay == false ? patient.NightSYS : patient.DaySYS),
                new DateTimePoint(list[1].AddTicks(1), double.NaN),
                new DateTimePoint(list[2], isDay == false ? patient.NightSYS : patient.DaySYS),
                new DateTimePoint(list[3], isDay == false ? patient.NightSYS : patient.DaySYS),
                new DateTimePoint(list[3].AddTicks(1), double.NaN)
            };
            // A transparent stroke and zero point size leave only the filled area under the
            // threshold line.
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Sleep_SYS,
                Fill = dayBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });

            // Lower edge of the grey SYS band. At night it is 100 when NightSYS is 120, otherwise
            // 90; by day it is 120 when DaySYS is 135, otherwise 100. For DaySYS 130 the visible
            // grey band runs from 130 down to 100.
            ChartValues<DateTimePoint> ChartValues_Sleep_Warning_SYS = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[0], isDay == false ? patient.NightSYS != 120 ? 90 : 100 : patient.DaySYS != 135 ? 100 : 120),
                new DateTimePoint(list[1], isDay == false ? patient.NightSYS != 120 ? 90 : 100 : patient.DaySYS != 135 ? 100 : 120),
                new DateTimePoint(list[1].AddTicks(1), double.NaN),
                new DateTimePoint(list[2], isDay == false ? patient.NightSYS != 120 ? 90 : 100 : patient.DaySYS != 135 ? 100 : 120),
                new DateTimePoint(list[3], isDay == false ? patient.NightSYS != 120 ? 90 : 100 : patient.DaySYS != 135 ? 100 : 120),
                new DateTimePoint(list[3].AddTicks(1), double.NaN)
            };
            // Grey fill again; together with the white mask added later this leaves a grey band
            // between the two SYS values.
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Sleep_Warning_SYS,
                Fill = dayBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });

            // 夜間高血壓 X
            ChartValues<DateTimePoint> ChartValues_Waring_SYS = new ChartValues<DateTimePoint>();
            // The darker SYS layer is added only for the exact thresholds 135 (day) or 120
            // (night); with any other threshold the collection stays empty and no series is added.
            if (isDay)
            {
                // Day with DaySYS 135: dark fill from 120 down, which the 100-level layer and
                // white mask below reduce to a dark 120–100 band beneath the grey 135–120 one.
                if (patient.DaySYS == 135)
                {
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[0], 120));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[1], 120));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[1].AddTicks(1), double.NaN));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[2], 120));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[3], 120));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[3].AddTicks(1), double.NaN));
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Waring_SYS,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            else
            {
                // Night with NightSYS 120: dark fill from 100 down, later cut off at 90.
                if (patient.NightSYS == 120)
                {
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[0], 100));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[1], 100));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[1].AddTicks(1), double.NaN));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[2], 100));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[3], 100));
                    ChartValues_Waring_SYS.Add(new DateTimePoint(list[3].AddTicks(1), double.NaN));
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Waring_SYS,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            // 夜間高血壓 Y
            ChartValues<DateTimePoint> ChartValues_Waring_SYS_Y = new ChartValues<DateTimePoint>();
            // Second dark layer at the lower SYS value, built under the same two conditions as the
            // layer above.
            if (isDay)
            {
                if (patient.DaySYS == 135)
                {
                    // Day with DaySYS 135: dark fill from 100, matching the white mask height so
                    // the dark band ends at 100.
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[0], 100));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[1], 100));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[1].AddTicks(1), double.NaN));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[2], 100));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[3], 100));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[3].AddTicks(1), double.NaN));
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Waring_SYS_Y,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            else
            {
                if (patient.NightSYS == 120)
                {
                    // Night with NightSYS 120: dark fill from 90, again equal to the white mask
                    // height for night.
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[0], 90));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[1], 90));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[1].AddTicks(1), double.NaN));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[2], 90));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[3], 90));
                    ChartValues_Waring_SYS_Y.Add(new DateTimePoint(list[3].AddTicks(1), double.NaN));
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Waring_SYS_Y,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            // White fill from 90 (night) or 100 (day) down. Added after the grey and dark layers,
            // it hides everything beneath that level, so only bands above it stay visible on the
            // first-period spans.
            ChartValues<DateTimePoint> ChartValues_Same_SYS_X = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[0], isDay == false ? 90 : 100),
                new DateTimePoint(list[1], isDay == false ? 90 : 100),
                new DateTimePoint(list[1].AddTicks(1), double.NaN),
                new DateTimePoint(list[2], isDay == false ? 90 : 100),
                new DateTimePoint(list[3], isDay == false ? 90 : 100),
                new DateTimePoint(list[3].AddTicks(1), double.NaN)
            };
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Same_SYS_X,
                Fill = new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF") as System.Windows.Media.Brush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });
            #endregion
            #region Sleep DIA
            // Diastolic version of the banding, on the same list[0]..list[1] and list[2]..list[3]
            // spans, starting from the patient's day or night DIA threshold.
            ChartValues<DateTimePoint> ChartValues_Sleep_DIA = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[0], isDay == false ? patient.NightDIA : patient.DayDIA),
                new DateTimePoint(list[1], isDay == false ? patient.NightDIA : patient.DayDIA),
                new DateTimePoint(list[1].AddTicks(1), double.NaN),
                new DateTimePoint(list[2], isDay == false ? patient.NightDIA : patient.DayDIA),
                new DateTimePoint(list[3], isDay == false ? patient.NightDIA : patient.DayDIA),
                new DateTimePoint(list[3].AddTicks(1), double.NaN)
            };
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Sleep_DIA,
                Fill = dayBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });
            // Lower edge of the grey DIA band. At night it is 65 when NightDIA is 70, otherwise
            // 50; by day it is 80 when DayDIA is 85, otherwise 65.
            ChartValues<DateTimePoint> ChartValues_Sleep_Warning_DIA = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[0], isDay == false ? patient.NightDIA != 70 ? 50 : 65 : patient.DayDIA != 85 ? 65 : 80),
                new DateTimePoint(list[1], isDay == false ? patient.NightDIA != 70 ? 50 : 65 : patient.DayDIA != 85 ? 65 : 80),
                new DateTimePoint(list[1].AddTicks(1), double.NaN),
                new DateTimePoint(list[2], isDay == false ? patient.NightDIA != 70 ? 50 : 65 : patient.DayDIA != 85 ? 65 : 80),
                new DateTimePoint(list[3], isDay == false ? patient.NightDIA != 70 ? 50 : 65 : patient.DayDIA != 85 ? 65 : 80),
                new DateTimePoint(list[3].AddTicks(1), double.NaN)
            };
            // Grey fill for the DIA band, masked below by the white DIA layer.
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Sleep_Warning_DIA,
                Fill = dayBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });
            // 夜間高血壓 X
            ChartValues<DateTimePoint> ChartValues_Waring_DIA = new ChartValues<DateTimePoint>();
            // The dark DIA layer exists only for the exact thresholds 85 (day) or 70 (night).
            if (isDay)
            {
                if (patient.DayDIA == 85)
                {
                    // Day with DayDIA 85: dark fill from 80, giving a dark 80–65 band beneath the
                    // grey 85–80 one.
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[0], 80));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[1], 80));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[1].AddTicks(1), double.NaN));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[2], 80));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[3], 80));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[3].AddTicks(1), double.NaN));
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Waring_DIA,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            else
            {
                if (patient.NightDIA == 70)
                {
                    // Night with NightDIA 70: dark fill from 65, cut off at 50 by the mask.
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[0], 65));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[1], 65));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[1].AddTicks(1), double.NaN));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[2], 65));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[3], 65));
                    ChartValues_Waring_DIA.Add(new DateTimePoint(list[3].AddTicks(1), double.NaN));
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Waring_DIA,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            // 夜間低血壓 Y
            ChartValues<DateTimePoint> ChartValues_Waring_DIA_Y = new ChartValues<DateTimePoint>();
            // Lower dark DIA layer under the same conditions: 65 by day, 50 at night, equal to the
            // white mask height.
            if (isDay)
            {
                if (patient.DayDIA == 85)
                {
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[0], 65));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[1], 65));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[1].AddTicks(1), double.NaN));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[2], 65));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[3], 65));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[3].AddTicks(1), double.NaN));
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Waring_DIA_Y,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            else
            {
                if (patient.NightDIA == 70)
                {
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[0], 50));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[1], 50));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[1].AddTicks(1), double.NaN));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[2], 50));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[3], 50));
                    ChartValues_Waring_DIA_Y.Add(new DateTimePoint(list[3].AddTicks(1), double.NaN));
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Waring_DIA_Y,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }

            // White DIA mask from 50 (night) or 65 (day) down, hiding every earlier fill below
            // that level on the first-period spans.
            ChartValues<DateTimePoint> ChartValues_Same_DIA_Y = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[0], isDay == false ? 50 : 65),
                new DateTimePoint(list[1], isDay == false ? 50 : 65),
                new DateTimePoint(list[1].AddTicks(1), double.NaN),
                new DateTimePoint(list[2], isDay == false ? 50 : 65),
                new DateTimePoint(list[3], isDay == false ? 50 : 65),
                new DateTimePoint(list[3].AddTicks(1), double.NaN)
            };
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Same_DIA_Y,
                Fill = new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF") as System.Windows.Media.Brush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });
            #endregion


            #region AFIB
            // This region repeats the banding on the opposite spans: list[1]..list[2], plus
            // list[3]..list[4] when a fifth boundary exists. The thresholds are therefore
            // inverted, with isDay choosing the night values here. The trailing NaN keeps the
            // first run from joining the second.
            ChartValues<DateTimePoint> ChartValues_Throbe_Sleep_SYS = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[1], isDay ? patient.NightSYS : patient.DaySYS),
                new DateTimePoint(list[2], isDay ? patient.NightSYS : patient.DaySYS),
                new DateTimePoint(list[2].AddTicks(1), double.NaN)
            };
            // Only when the boundary loop appended a fifth entry (a firstSpan of 1 or 2) is there
            // a second opposite-period span to cover.
            if (list.Count >= 5)
            {
                ChartValues_Throbe_Sleep_SYS.Add(new DateTimePoint(list[3], isDay ? patient.NightSYS : patient.DaySYS));
                ChartValues_Throbe_Sleep_SYS.Add(new DateTimePoint(list[4], isDay ? patient.NightSYS : patient.DaySYS));
            }
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Throbe_Sleep_SYS,
                Fill = dayBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });

            // Lower edge for the opposite period: if isDay, 100 when NightSYS is 120 else 90;
            // otherwise 120 when DaySYS is 135 else 100.
            ChartValues<DateTimePoint> ChartValues_Throbe_Sleep_Warning_SYS = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[1], isDay ? patient.NightSYS != 120 ? 90 : 100 : patient.DaySYS != 135 ? 100 : 120),
                new DateTimePoint(list[2], isDay ? patient.NightSYS != 120 ? 90 : 100 : patient.DaySYS != 135 ? 100 : 120),
                new DateTimePoint(list[2].AddTicks(1), double.NaN)
            };
            if (list.Count >= 5)
            {
                ChartValues_Throbe_Sleep_Warning_SYS.Add(new DateTimePoint(list[3], isDay ? patient.NightSYS != 120 ? 90 : 100 : patient.DaySYS != 135 ? 100 : 120));
                ChartValues_Throbe_Sleep_Warning_SYS.Add(new DateTimePoint(list[4], isDay ? patient.NightSYS != 120 ? 90 : 100 : patient.DaySYS != 135 ? 100 : 120));
            }
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Throbe_Sleep_Warning_SYS,
                Fill = dayBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });

            // Dark SYS layer for the opposite period. When the first period is not day, this span
            // is day, so the test is on DaySYS 135.
            ChartValues<DateTimePoint> ChartValues_Throbe_X = new ChartValues<DateTimePoint>();
            if (!isDay)
            {
                if (patient.DaySYS == 135)
                {
                    // Opposite span is day with DaySYS 135: dark fill from 120.
                    ChartValues_Throbe_X.Add(new DateTimePoint(list[1], 120));
                    ChartValues_Throbe_X.Add(new DateTimePoint(list[2], 120));
                    ChartValues_Throbe_X.Add(new DateTimePoint(list[2].AddTicks(1), double.NaN));
                    if (list.Count >= 5)
                    {
                        ChartValues_Throbe_X.Add(new DateTimePoint(list[3], 120));
                        ChartValues_Throbe_X.Add(new DateTimePoint(list[4], 120));
                    }

                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Throbe_X,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            else
            {
                if (patient.NightSYS == 120)
                {
                    // Opposite span is night with NightSYS 120: dark fill from 100.
                    ChartValues_Throbe_X.Add(new DateTimePoint(list[1], 100));
                    ChartValues_Throbe_X.Add(new DateTimePoint(list[2], 100));
                    ChartValues_Throbe_X.Add(new DateTimePoint(list[2].AddTicks(1), double.NaN));
                    if (list.Count >= 5)
                    {
                        ChartValues_Throbe_X.Add(new DateTimePoint(list[3], 100));
                        ChartValues_Throbe_X.Add(new DateTimePoint(list[4], 100));
                    }
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Throbe_X,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }


            // Second dark SYS layer on the opposite spans, with heights 100 (day) or 90 (night)
            // that match the white mask that follows.
            ChartValues<DateTimePoint> ChartValues_Throbe_Y = new ChartValues<DateTimePoint>();
            if (!isDay)
            {
                if (patient.DaySYS == 135)
                {
                    ChartValues_Throbe_Y.Add(new DateTimePoint(list[1], 100));
                    ChartValues_Throbe_Y.Add(new DateTimePoint(list[2], 100));
                    ChartValues_Throbe_Y.Add(new DateTimePoint(list[2].AddTicks(1), double.NaN));
                    if (list.Count >= 5)
                    {
                        ChartValues_Throbe_Y.Add(new DateTimePoint(list[3], 100));
                        ChartValues_Throbe_Y.Add(new DateTimePoint(list[4], 100));
                    }

                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Throbe_Y,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            else
            {
                if (patient.NightSYS == 120)
                {
                    ChartValues_Throbe_Y.Add(new DateTimePoint(list[1], 90));
                    ChartValues_Throbe_Y.Add(new DateTimePoint(list[2], 90));
                    ChartValues_Throbe_Y.Add(new DateTimePoint(list[2].AddTicks(1), double.NaN));
                    if (list.Count >= 5)
                    {
                        ChartValues_Throbe_Y.Add(new DateTimePoint(list[3], 90));
                        ChartValues_Throbe_Y.Add(new DateTimePoint(list[4], 90));
                    }

                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Throbe_Y,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }

            // White SYS mask for the opposite spans: 90 when those spans are night (isDay true),
            // 100 when they are day.
            ChartValues<DateTimePoint> ChartValues_Throbe_Same_X = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[1], isDay ? 90 : 100),
                new DateTimePoint(list[2], isDay ? 90 : 100),
                new DateTimePoint(list[2].AddTicks(1), double.NaN)
            };
            if (list.Count >= 5)
            {
                ChartValues_Throbe_Same_X.Add(new DateTimePoint(list[3], isDay ? 90 : 100));
                ChartValues_Throbe_Same_X.Add(new DateTimePoint(list[4], isDay ? 90 : 100));
            }
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Throbe_Same_X,
                Fill = new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF") as System.Windows.Media.Brush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });

            // Grey DIA band for the opposite spans, with the inverted day/night threshold choice.
            ChartValues<DateTimePoint> ChartValues_Throbe_Sleep_DIA = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[1], isDay ? patient.NightDIA : patient.DayDIA),
                new DateTimePoint(list[2], isDay ? patient.NightDIA : patient.DayDIA),
                new DateTimePoint(list[2].AddTicks(1), double.NaN)
            };
            if (list.Count >= 5)
            {
                ChartValues_Throbe_Sleep_DIA.Add(new DateTimePoint(list[3], isDay ? patient.NightDIA : patient.DayDIA));
                ChartValues_Throbe_Sleep_DIA.Add(new DateTimePoint(list[4], isDay ? patient.NightDIA : patient.DayDIA));
            }
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Throbe_Sleep_DIA,
                Fill = dayBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });

            // Lower edge for the opposite DIA band: if isDay, 65 when NightDIA is 70 else 50;
            // otherwise 80 when DayDIA is 85 else 65.
            ChartValues<DateTimePoint> ChartValues_Throbe_Sleep_Warning_DIA = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[1], isDay ? patient.NightDIA != 70 ? 50 : 65 : patient.DayDIA != 85 ? 65 : 80),
                new DateTimePoint(list[2], isDay ? patient.NightDIA != 70 ? 50 : 65 : patient.DayDIA != 85 ? 65 : 80),
                new DateTimePoint(list[2].AddTicks(1), double.NaN)
            };
            if (list.Count >= 5)
            {
                ChartValues_Throbe_Sleep_Warning_DIA.Add(new DateTimePoint(list[3], isDay ? patient.NightDIA != 70 ? 50 : 65 : patient.DayDIA != 85 ? 65 : 80));
                ChartValues_Throbe_Sleep_Warning_DIA.Add(new DateTimePoint(list[4], isDay ? patient.NightDIA != 70 ? 50 : 65 : patient.DayDIA != 85 ? 65 : 80));
            }
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Throbe_Sleep_Warning_DIA,
                Fill = dayBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });

            // 夜間低血壓
            ChartValues<DateTimePoint> ChartValues_Throbe_Waring_DIA = new ChartValues<DateTimePoint>();
            // Dark DIA layer for the opposite spans, only for the exact thresholds 85 (day) or 70
            // (night).
            if (!isDay)
            {
                if (patient.DayDIA == 85)
                {
                    ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[1], 80));
                    ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[2], 80));
                    ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[2].AddTicks(1), double.NaN));
                    if (list.Count >= 5)
                    {
                        ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[3], 80));
                        ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[4], 80));
                    }

                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Throbe_Waring_DIA,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            else
            {
                if (patient.NightDIA == 70)
                {
                    ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[1], 65));
                    ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[2], 65));
                    ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[2].AddTicks(1), double.NaN));
                    if (list.Count >= 5)
                    {
                        ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[3], 65));
                        ChartValues_Throbe_Waring_DIA.Add(new DateTimePoint(list[4], 65));
                    }
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Throbe_Waring_DIA,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }

            // Lower dark DIA layer on the opposite spans: 65 for day, 50 for night, the same as
            // the white mask heights.
            ChartValues<DateTimePoint> ChartValues_Throbe_Same_Y = new ChartValues<DateTimePoint>();
            if (!isDay)
            {
                if (patient.DayDIA == 85)
                {
                    ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[1], 65));
                    ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[2], 65));
                    ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[2].AddTicks(1), double.NaN));
                    if (list.Count >= 5)
                    {
                        ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[3], 65));
                        ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[4], 65));
                    }
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Throbe_Same_Y,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }
            else
            {
                if (patient.NightDIA == 70)
                {
                    ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[1], 50));
                    ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[2], 50));
                    ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[2].AddTicks(1), double.NaN));
                    if (list.Count >= 5)
                    {
                        ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[3], 50));
                        ChartValues_Throbe_Same_Y.Add(new DateTimePoint(list[4], 50));
                    }
                    series.Add(new LineSeries
                    {
                        Title = null,
                        Values = ChartValues_Throbe_Same_Y,
                        Fill = nightBrush,
                        Stroke = System.Windows.Media.Brushes.Transparent,
                        PointGeometrySize = 0,
                    });
                }
            }

            // White DIA mask for the opposite spans: 50 when those spans are night, 65 when they
            // are day.
            ChartValues<DateTimePoint> ChartValues_Throbe_Same_Waring_DIA = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(list[1], isDay ? 50 : 65),
                new DateTimePoint(list[2], isDay ? 50 : 65),
                new DateTimePoint(list[2].AddTicks(1), double.NaN),
            };
            if (list.Count >= 5)
            {
                ChartValues_Throbe_Same_Waring_DIA.Add(new DateTimePoint(list[3], isDay ? 50 : 65));
                ChartValues_Throbe_Same_Waring_DIA.Add(new DateTimePoint(list[4], isDay ? 50 : 65));
            }
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_Throbe_Same_Waring_DIA,
                Fill = new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF") as System.Windows.Media.Brush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });
            #endregion

            #region Grid lines
            // At this point series holds only the band series, since the measured SYS and DIA
            // lines are appended later, so maxValue comes from the band values. The Value > 0
            // filter in the minimum also drops the NaN break points, and Min throws if a band
            // series has no positive value.
            int maxValue = (int)series.Max(temp_a => temp_a.Values.Cast<LiveCharts.Defaults.DateTimePoint>().Max(temp_d => temp_d.Value));
            int minValue = (int)series.Min(temp_a => temp_a.Values.Cast<LiveCharts.Defaults.DateTimePoint>().Where(temp_d => temp_d.Value > 0).Min(temp_d => temp_d.Value));
            // The lowest positive DIA reading can pull the minimum below the bands; with no
            // positive DIA value this Min throws.
            minValue = (int)Math.Min(minValue, ChartValues_DIA.Where(item => item.Value > 0).Min(item => item.Value));
            // Both ends are snapped outward to multiples of 20. For example, a band maximum of 135
            // becomes 140, and a minimum of 47 becomes 40.
            maxValue = (int)(Math.Ceiling(maxValue / 20d) * 20d);
            minValue = (int)(Math.Floor(minValue / 20d) * 20d);
            // One horizontal line per multiple of 20, spanning list[0] to the last boundary; from
            // 40 to 140 that is six lines. They are added after the range is computed, so they do
            // not affect it.
            for (int gridValue = minValue; gridValue <= maxValue; gridValue += 20)
            {
                ChartValues<DateTimePoint> ChartValues_Grid = new ChartValues<DateTimePoint>
                {
                    new DateTimePoint(list[0], gridValue),
                    new DateTimePoint(list[list.Count - 1], gridValue)
                };
                series.Add(new LineSeries
                {
                    Title = null,
                    Values = ChartValues_Grid,
                    Fill = System.Windows.Media.Brushes.Transparent,
                    Stroke = AFIBBrush,
                    PointGeometrySize = 0,
                });
            }
            #endregion

            #region Throbe With 16 hour
            // A light-blue tint at threshold height over the first span that falls outside IsDay's
            // day: list[0]..list[1] when isDay is false, otherwise list[1]..list[2].
            ChartValues<DateTimePoint> ChartValues_Throbe = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(isDay == false ? list[0] : list[1], isDay == false ? patient.NightSYS : patient.DaySYS),
                new DateTimePoint(isDay == false ? list[1] : list[2], isDay == false ? patient.NightSYS : patient.DaySYS)
            };
            // A single semi-transparent brush is shared by all the tint series; the matching axis
            // sections below build their own SkyBlue brushes with the same 0.4 opacity.
            System.Windows.Media.Brush throbeBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FF87CEEB");
            throbeBrush.Opacity = 0.4;
            series.Add(new LineSeries()
            {
                Title = null,
                Values = ChartValues_Throbe,
                Fill = throbeBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });
            #endregion
            #region Throbe With 24 hour

            // When the first period is not day, list[2]..list[3] is the same kind of span and gets
            // the same tint.
            if (!isDay)
            {
                ChartValues<DateTimePoint> ChartValues_Throbe_2 = new ChartValues<DateTimePoint>
                {
                    new DateTimePoint(list[2], isDay == false ? patient.NightSYS : patient.DaySYS),
                    new DateTimePoint((list[3]), isDay == false ? patient.NightSYS : patient.DaySYS)
                };
                series.Add(new LineSeries()
                {
                    Title = null,
                    Values = ChartValues_Throbe_2,
                    Fill = throbeBrush,
                    Stroke = System.Windows.Media.Brushes.Transparent,
                    PointGeometrySize = 0,
                });
            }
            // A fifth boundary adds a final span list[3]..list[4], tinted only when IsDay reports
            // the hour at list[3] as not day.
            if (list.Count > 4 && !IsDay(list[3].AddTicks(1).Hour))
            {
                ChartValues<DateTimePoint> ChartValues_Throbe_3 = new ChartValues<DateTimePoint>
                {
                    new DateTimePoint(list[3], isDay == false ? patient.NightSYS : patient.DaySYS),
                    new DateTimePoint((list[4]), isDay == false ? patient.NightSYS : patient.DaySYS)
                };
                series.Add(new LineSeries()
                {
                    Title = null,
                    Values = ChartValues_Throbe_3,
                    Fill = throbeBrush,
                    Stroke = System.Windows.Media.Brushes.Transparent,
                    PointGeometrySize = 0,
                });
            }
            #endregion

            #region First_BP_Throbe
            // A 5-minute block starting one hour after the first SYS reading, in sleepBrush; the
            // same position is marked by an AxisSection in each of the three charts.
            ChartValues<DateTimePoint> ChartValues_First_Throbe = new ChartValues<DateTimePoint>
            {
                new DateTimePoint(ChartValues_SYS.First().DateTime.AddHours(1), isDay == false ? patient.NightSYS : patient.DaySYS),
                new DateTimePoint(ChartValues_SYS.First().DateTime.AddHours(1).AddMinutes(5), isDay == false ? patient.NightSYS : patient.DaySYS),
            };
            series.Add(new LineSeries
            {
                Title = null,
                Values = ChartValues_First_Throbe,
                Fill = sleepBrush,
                Stroke = System.Windows.Media.Brushes.Transparent,
                PointGeometrySize = 0,
            });
            #endregion

            // Y 軸夜間高血壓
            series.Add(new LineSeries
            {
                Values = ChartValues_SYS,
                Title = LocalizeHelper.GetLocalizedValue<string>("SYS"),
                Fill = System.Windows.Media.Brushes.Transparent,
                Stroke = brushSYS,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                PointGeometrySize = ShowPointGeometry == false ? 0 : 3,
                StrokeThickness = 1,
                Configuration = dayConfig_SYS,

            });
            // Y 軸夜間低血壓
            series.Add(new LineSeries
            {
                Values = ChartValues_DIA,
                Title = LocalizeHelper.GetLocalizedValue<string>("DIA"),
                Fill = System.Windows.Media.Brushes.Transparent,
                Stroke = brushDIA,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                PointGeometrySize = ShowPointGeometry == false ? 0 : 3,
                StrokeThickness = 1,
                Configuration = dayConfig_DIA,

            });
            // The measured SYS and DIA lines were appended last, so they are drawn over every
            // band, tint and grid line.
            myLineChart.Series = series;

            #region AXIS
            // The Y axis is added explicitly, so AxisY[0] refers to this axis when its minimum and
            // separators are set below.
            myLineChart.AxisY.Add(new LiveCharts.Wpf.Axis
            {
                Foreground = System.Windows.Media.Brushes.DodgerBlue,
                Title =
                    LocalizeHelper.GetLocalizedValue<string>("mmHg") +
                    $" ({LocalizeHelper.GetLocalizedValue<string>("SYS")},{LocalizeHelper.GetLocalizedValue<string>("DIA")})"
            });
            #endregion

            #region 數據中位數
            if (showM)
            {
                var VA_SYS = ChartValues_SYS[ChartValues_SYS.Count - 1].Value > ChartValues_SYS[ChartValues_SYS.Count - 2].Value ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                var VA_DIA = ChartValues_DIA[ChartValues_DIA.Count - 1].Value > ChartValues_DIA[ChartValues_DIA.Count - 2].Value ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                if (ChartValues_SYS.Where(item => item.Value > 0).Count() > 0)
                {
                    myLineChart.VisualElements.Add(new LiveCharts.Wpf.VisualElement
                    {
                        X = (double)ChartValues_SYS.Last().DateTime.AddMinutes(-30).Ticks,
                        Y = ChartValues_SYS.Last().Value + 5 * (VA_SYS == VerticalAlignment.Top ? 1 : -1),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = VA_SYS,
                        UIElement = new System.Windows.Controls.TextBlock
                        {
                            Text = LocalizeHelper.GetLocalizedValue<string>("SYS"),
                            FontWeight = System.Windows.FontWeights.Bold,
                            Foreground = brushSYS,
                            FontSize = 9,
                            Opacity = 0.6
                        },
                    });
                }
                if (ChartValues_DIA.Where(item => item.Value > 0).Count() > 0)
                {
                    myLineChart.VisualElements.Add(new LiveCharts.Wpf.VisualElement
                    {
                        X = (double)ChartValues_DIA.Last().DateTime.AddMinutes(-30).Ticks,
                        Y = ChartValues_DIA.Last().Value + 5 * (VA_DIA == VerticalAlignment.Top ? 1 : -1),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = VA_DIA,
                        UIElement = new System.Windows.Controls.TextBlock
                        {
                            Text = LocalizeHelper.GetLocalizedValue<string>("DIA"),
                            FontWeight = System.Windows.FontWeights.Bold,
                            Foreground = brushDIA,
                            FontSize = 9,
                            Opacity = 0.6
                        },
                    });
                }
            }
            #endregion

            // The chart is never shown on screen, so it is hosted in a Viewbox and measured and
            // arranged by hand to give it a layout before rendering.
            System.Windows.Controls.Viewbox viewbox = new System.Windows.Controls.Viewbox
            {
                Child = myLineChart
            };
            viewbox.Measure(myLineChart.RenderSize);
            viewbox.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), myLineChart.RenderSize));
            // The X axis collection is never added to here; AxisX[0] is read only after this
            // Update.
            myLineChart.Update(true, true);


            var ax = myLineChart.AxisX[0];
            // list[0] is already on the hour, so flooring leaves it unchanged. The maximum is the
            // first reading plus 27 hours, not rounded, so the last boundary can lie up to an hour
            // beyond the visible edge.
            ax.MinValue = list[0].Ticks / (36000000000) * (36000000000);
            ax.MaxValue = ChartValues_SYS.First().DateTime.AddHours(27).Ticks;
            myLineChart.AxisY[0].MinValue = minValue;
            // Ten minutes times six is one hour in ticks, which matches the hour-only "HH" labels;
            // separators are hidden but stepped every two hours.
            myLineChart.AxisX[0].Unit = new TimeSpan(0, 10, 0).Ticks * 6; // defines the separators step size 
            myLineChart.AxisX[0].LabelFormatter = value => new System.DateTime((long)value).ToString("HH");
            myLineChart.AxisX[0].Separator.IsEnabled = false;
            myLineChart.AxisX[0].Separator.Step = System.TimeSpan.FromHours(2).Ticks;
            // The shaded sections mirror the light-blue tint series: the first non-day span, plus
            // list[2]..list[3] and the optional fifth span under the same conditions as before.
            myLineChart.AxisX[0].Sections = new SectionsCollection
            {
                new AxisSection
                {
                    Value = isDay == false ? list[0].Ticks : list[1].Ticks,
                    SectionWidth = isDay == false ? list[1].Ticks - list[0].Ticks : list[2].Ticks - list[1].Ticks,
                    Fill = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.SkyBlue, Opacity = 0.4 },
                }
            };
            if (isDay == false)
            {
                myLineChart.AxisX[0].Sections.Add(new AxisSection
                {
                    Value = list[2].Ticks,
                    SectionWidth = list[3].Ticks - list[2].Ticks,
                    Fill = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.SkyBlue, Opacity = 0.4 },
                });
            }
            if (list.Count > 4 && !IsDay(list[3].AddTicks(1).Hour))
            {
                myLineChart.AxisX[0].Sections.Add(new AxisSection
                {
                    Value = list[3].Ticks,
                    SectionWidth = list[4].Ticks - list[3].Ticks,
                    Fill = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.SkyBlue, Opacity = 0.4 },
                });
            }
            // An axis section marking the same 5-minute block as the sleepBrush series, one hour
            // after the first SYS reading.
            myLineChart.AxisX[0].Sections.Add(new AxisSection
            {
                Value = ChartValues_SYS.First().DateTime.AddHours(1).Ticks,
                Fill = sleepBrush,
                SectionWidth = TimeSpan.FromMinutes(5).Ticks,
            });

            // The step of 20 matches the grid-line spacing, and the Y minimum was already set to
            // the rounded minValue, so separators fall on the drawn grid lines.
            myLineChart.AxisY[0].Separator.Step = 20;
            myLineChart.AxisY[0].Separator.Stroke = AFIBBrush;
            // A second Update and UpdateLayout apply the axis changes before the chart is rendered
            // to an image.
            myLineChart.Update(true, true);
            viewbox.UpdateLayout();
            #endregion

            #region Heart Rate

            // The main chart is rendered before the heart-rate chart is built; image_1 is merged
            // with the others at the end.
            System.Drawing.Image image_1 = ImageHelper.FrameworkElementToImage(myLineChart, ImageHelper.ImageEncode.PNG, myLineChart.Width, myLineChart.Height, ChartFactors_PX, ChartFactors_PY);
            SeriesCollection series3 = new SeriesCollection();

            // The HR series is added only if some reading is positive. The later series3[0]
            // accesses depend on it existing, and they append NaN points at the main chart's
            // earliest and latest timestamps to this same ChartValues_HR collection.
            if (ChartValues_HR.Where(item => item.Value > 0).Count() > 0)
            {
                series3.Add(new LineSeries
                {
                    Values = ChartValues_HR,
                    Title = LocalizeHelper.GetLocalizedValue<string>("HR"),
                    Fill = System.Windows.Media.Brushes.Transparent,
                    Stroke = brushHR,
                    LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                    PointGeometrySize = ShowPointGeometry == false ? 0 : 3,
                    StrokeThickness = 1,
                    ScalesYAt = 0,
                    Configuration = dayConfig_HR,
                });
            }

            myLineChart2.Series = series3;
            #region AXIS
            // The bpm axis is added by hand, like the main chart's Y axis, so AxisY[0] is known
            // when its range is adjusted below.
            myLineChart2.AxisY.Add(new LiveCharts.Wpf.Axis
            {
                Foreground = System.Windows.Media.Brushes.DodgerBlue,
                Title = "bpm" + $" ({LocalizeHelper.GetLocalizedValue<string>("HR")})",
            });
            #endregion

            #region 數據中位數
            if (showM)
            {
                var VA_HR = ChartValues_HR[ChartValues_HR.Count - 1].Value > ChartValues_HR[ChartValues_HR.Count - 2].Value ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                if (ChartValues_HR.Where(item => item.Value > 0).Count() > 0)
                {
                    myLineChart2.VisualElements.Add(new LiveCharts.Wpf.VisualElement
                    {
                        X = ChartValues_HR.Last().DateTime.AddMinutes(-30).Ticks,
                        Y = ChartValues_HR.Last().Value + 5 * (VA_HR == VerticalAlignment.Top ? 1 : -1),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = VA_HR,
                        UIElement = new System.Windows.Controls.TextBlock
                        {
                            Text = LocalizeHelper.GetLocalizedValue<string>("HR"),
                            FontWeight = System.Windows.FontWeights.Bold,
                            Foreground = brushHR,
                            FontSize = 9,
                            Opacity = 0.6
                        },
                    });
                }
            }
            #endregion

            #region Adding SYS to compute MAX
            (series3[0].Values as ChartValues<DateTimePoint>).Add(new DateTimePoint(series.Max(temp_a => temp_a.Values.Cast<LiveCharts.Defaults.DateTimePoint>().Max(temp_d => temp_d.DateTime)), Double.NaN));
            #endregion
            #region Adding SYS to compute MIN
            (series3[0].Values as ChartValues<DateTimePoint>).Add(new DateTimePoint(series.Min(temp_a => temp_a.Values.Cast<LiveCharts.Defaults.DateTimePoint>().Min(temp_d => temp_d.DateTime)), Double.NaN));
            #endregion


            // By now ChartValues_HR also carries the NaN points at the main chart's earliest and
            // latest times, so the HR chart's data range spans the same period.
            System.Windows.Controls.Viewbox viewbox2 = new System.Windows.Controls.Viewbox
            {
                Child = myLineChart2
            };
            viewbox2.Measure(myLineChart2.RenderSize);
            viewbox2.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), myLineChart2.RenderSize));
            myLineChart2.Update(true, true);

            // The Y axis tops out at no less than 100. If the computed maximum is 88 the axis is
            // forced to 100; if it is 130 the current MaxValue is written back unchanged.
            myLineChart2.AxisY[0].MaxValue = myLineChart2.AxisY[0].ActualMaxValue < 100 ? 100 : myLineChart2.AxisY[0].MaxValue;

            // The X range is copied from the main chart so both renders share one time scale when
            // stacked.
            myLineChart2.AxisX[0].MinValue = myLineChart.AxisX[0].MinValue;
            myLineChart2.AxisX[0].MaxValue = myLineChart.AxisX[0].MaxValue;
            // Hourly unit, "HH" labels and hidden 2-hour separators, the same as the main chart.
            myLineChart2.AxisX[0].Unit = new TimeSpan(0, 10, 0).Ticks * 6; // defines the separators step size 
            myLineChart2.AxisX[0].LabelFormatter = value => new System.DateTime((long)value).ToString("HH");
            myLineChart2.AxisX[0].Separator.IsEnabled = false;
            myLineChart2.AxisX[0].Separator.Step = System.TimeSpan.FromHours(2).Ticks;

            // Y separators every 20 bpm, stroked like the main chart's grid lines.
            myLineChart2.AxisY[0].Separator.Step = 20;
            myLineChart2.AxisY[0].Separator.Stroke = AFIBBrush;
            myLineChart2.Update(true, true);

            // The same non-day shading as in the main chart, rebuilt from list with new brushes.
            myLineChart2.AxisX[0].Sections = new SectionsCollection
            {
                new AxisSection
                {
                    Value = isDay == false ? list[0].Ticks : list[1].Ticks,
                    SectionWidth = isDay == false ? list[1].Ticks - list[0].Ticks : list[2].Ticks - list[1].Ticks,
                    Fill = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.SkyBlue, Opacity = 0.4 },
                }
            };
            if (isDay == false)
            {
                myLineChart2.AxisX[0].Sections.Add(new AxisSection
                {
                    Value = list[2].Ticks,
                    SectionWidth = list[3].Ticks - list[2].Ticks,
                    Fill = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.SkyBlue, Opacity = 0.4 },
                });
            }
            if (list.Count > 4 && !IsDay(list[3].AddTicks(1).Hour))
            {
                myLineChart2.AxisX[0].Sections.Add(new AxisSection
                {
                    Value = list[3].Ticks,
                    SectionWidth = list[4].Ticks - list[3].Ticks,
                    Fill = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.SkyBlue, Opacity = 0.4 },
                });
            }
            // The 5-minute marker here is taken from the first HR point instead of the first SYS
            // point, one hour after it.
            myLineChart2.AxisX[0].Sections.Add(new AxisSection
            {
                Value = ChartValues_HR.First().DateTime.AddHours(1).Ticks,
                Fill = sleepBrush,
                SectionWidth = TimeSpan.FromMinutes(5).Ticks,
            });

            #region display abnormal markers
            // Max over a bool selector is true if any value exceeds 500. The collection cannot be
            // empty here, since HR points exist and the padding points were added.
            if (ChartValues_HR.Max(item => item.Value > 500))
            {
                // A small legend row: a red star with the localized "AFIB" label, then an
                // HR-coloured dot with the localized "Normal" label.
                System.Windows.Controls.DockPanel dockPanel2 = new System.Windows.Controls.DockPanel();
                dockPanel2.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = "★",
                    Foreground = System.Windows.Media.Brushes.Red,
                    FontSize = 10,
                });
                dockPanel2.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = LocalizeHelper.GetLocalizedValue<string>("AFIB"),
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = System.Windows.Media.Brushes.Black,
                    FontSize = 9,
                    Opacity = 0.6,
                    Margin = new System.Windows.Thickness(0, 0, 5, 0)
                });
                dockPanel2.Children.Add(new System.Windows.Shapes.Ellipse()
                {
                    Width = 3,
                    Height = 3,
                    Fill = brushHR,
                    Margin = new System.Windows.Thickness(3, 0, 3, 0)
                });
                dockPanel2.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = LocalizeHelper.GetLocalizedValue<string>("Normal"),
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = System.Windows.Media.Brushes.Black,
                    FontSize = 9,
                    Opacity = 0.6,
                    Margin = new System.Windows.Thickness(0, 0, 5, 0),
                });
                // The legend is anchored at the X axis maximum and the computed Y minimum, aligned
                // by its left and top edges.
                myLineChart2.VisualElements.Add(new LiveCharts.Wpf.VisualElement
                {
                    X = myLineChart2.AxisX[0].MaxValue,
                    Y = myLineChart2.AxisY[0].ActualMinValue,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    UIElement = dockPanel2,
                });
                // Each reading above 500 gets a red star plotted at its value minus 500; a value
                // of 572 puts the star at 72.
                foreach (var i in ChartValues_HR)
                {
                    if (i.Value > 500)
                    {
                        myLineChart2.VisualElements.Add(new LiveCharts.Wpf.VisualElement
                        {
                            X = (double)i.DateTime.Ticks,
                            Y = i.Value - 500,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            UIElement = new System.Windows.Controls.TextBlock
                            {
                                Text = "★",
                                Foreground = System.Windows.Media.Brushes.Red,
                                FontSize = 10,
                                Margin = new Thickness(0, -.5, 0, 0)
                            },
                        });
                    }
                }
            }
            #endregion
            // The chart is updated and laid out again so the added visual elements appear in the
            // render.
            myLineChart2.Update(true, true);
            viewbox2.UpdateLayout();


            // Heart-rate image, rendered with the same factors as the main chart so their pixel
            // widths match.
            System.Drawing.Image image_2 = ImageHelper.FrameworkElementToImage(myLineChart2, ImageHelper.ImageEncode.PNG, myLineChart2.Width, myLineChart2.Height, ChartFactors_PX, ChartFactors_PY);

            #endregion

            #region Medication
            // The handler's fields are filled here, and its UpdataPillData fills the handler's
            // series3, which becomes the medication chart's series.
            PTB_MedicationHandler PTB_MH = new PTB_MedicationHandler();
            // The latest HR time already includes the padding point, so lastsec is at least the
            // main chart's latest timestamp, converted to Unix seconds with a zero offset.
            PTB_MH.lastsec = new DateTimeOffset(ChartValues_HR.Max(item => item.DateTime), TimeSpan.Zero).ToUnixTimeSeconds();
            // Rows are selected by comparing their Medication value with lastsec in seconds.
            var TempListDatas = Datas.Where(item => item.Medication >= PTB_MH.lastsec).ToList();
            if (TempListDatas.Count > 0)
            {
                PTB_MH.firstID = (int)TempListDatas.First().ID;
                // Last cannot come up empty, because the row that supplied firstID itself has an
                // ID within firstID + 10.
                PTB_MH.last = Datas.Last(temp_data => temp_data.ID <= PTB_MH.firstID + 10);
                // The value of 100 equals the fixed Y maximum set on the medication chart below.
                PTB_MH.value_Pill = 100;
                TempListDatas.ForEach(PTB_MH.UpdataPillData);
            }


            // With no medication rows the handler's collection can be empty. A transparent
            // placeholder series keeps series3[0] available for the NaN padding added next, which
            // spans the main chart's earliest and latest times.
            if (PTB_MH.series3.Count == 0)
            {
                PTB_MH.series3.Add(new LineSeries
                {
                    Title = null,
                    Stroke = System.Windows.Media.Brushes.Transparent,
                    PointGeometrySize = 0,
                    Values = new ChartValues<DateTimePoint>(),
                });
            }

            (PTB_MH.series3[0].Values as ChartValues<DateTimePoint>).Add(new DateTimePoint(series.Max(temp_a => temp_a.Values.Cast<LiveCharts.Defaults.DateTimePoint>().Max(temp_d => temp_d.DateTime)), Double.NaN));

            (PTB_MH.series3[0].Values as ChartValues<DateTimePoint>).Add(new DateTimePoint(series.Min(temp_a => temp_a.Values.Cast<LiveCharts.Defaults.DateTimePoint>().Min(temp_d => temp_d.DateTime)), Double.NaN));

            // The chart holds the same collection object as PTB_MH.series3, so the series added to
            // it afterwards also appears in the chart.
            myLineChart3.Series = PTB_MH.series3;
            // An invisible series that reuses the HR chart's value collection, including its
            // padding, with both fill and stroke transparent, so the medication chart's data
            // covers the same times.
            LiveCharts.Wpf.LineSeries lineserie = new LiveCharts.Wpf.LineSeries()
            {
                Values = myLineChart2.Series[0].Values,
                Title = null,
                Fill = System.Windows.Media.Brushes.Transparent,
                Stroke = System.Windows.Media.Brushes.Transparent,
                LineSmoothness = 0, //0: straight lines, 1: really smooth lines
                PointGeometrySize = ShowPointGeometry == false ? 0 : 3,
                StrokeThickness = 1,
                ScalesYAt = 0,
            };
            PTB_MH.series3.Add(lineserie);

            // The Y axis title is set here but hidden below by a transparent foreground; it is
            // drawn onto the image with GDI+ instead.
            myLineChart3.AxisY.Add(new LiveCharts.Wpf.Axis
            {
                Foreground = System.Windows.Media.Brushes.DodgerBlue,
                Title = "Med."
            });

            // The same off-screen layout steps as the other two charts, required before AxisX[0]
            // is configured.
            System.Windows.Controls.Viewbox viewbox3 = new System.Windows.Controls.Viewbox
            {
                Child = myLineChart3
            };
            viewbox3.Measure(myLineChart3.RenderSize);
            viewbox3.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), myLineChart3.RenderSize));
            myLineChart3.Update(true, true);

            // The X range is copied from the main chart, like the HR chart, so the medication
            // strip aligns with both.
            myLineChart3.AxisX[0].MinValue = myLineChart.AxisX[0].MinValue;
            myLineChart3.AxisX[0].MaxValue = myLineChart.AxisX[0].MaxValue;
            myLineChart3.AxisX[0].Unit = new TimeSpan(0, 10, 0).Ticks * 6; // defines the separators step size 
            myLineChart3.AxisX[0].LabelFormatter = value => new System.DateTime((long)value).ToString("HH");
            myLineChart3.AxisX[0].Separator.IsEnabled = false;
            myLineChart3.AxisX[0].Separator.Step = System.TimeSpan.FromHours(2).Ticks;
            // Only this chart shows its X labels in black; its render is the bottom slice of the
            // final image.
            myLineChart3.AxisX[0].Foreground = System.Windows.Media.Brushes.Black;
            myLineChart3.AxisX[0].Sections.Add(new AxisSection
            {
                Value = ChartValues_HR.First().DateTime.AddHours(1).Ticks,
                Fill = sleepBrush,
                SectionWidth = TimeSpan.FromMinutes(5).Ticks,
            });
            // The transparent foreground hides the Y labels and title. The axis is fixed to 0..100
            // with one step and no separators, so the strip has a stable height.
            myLineChart3.AxisY[0].Foreground = System.Windows.Media.Brushes.Transparent;
            myLineChart3.AxisY[0].MaxValue = 100;
            myLineChart3.AxisY[0].MinValue = 0;
            myLineChart3.AxisY[0].Separator.Step = 100;
            myLineChart3.AxisY[0].Separator.IsEnabled = false;
            myLineChart3.AxisY[0].Separator.Stroke = AFIBBrush;
            myLineChart3.Update(true, true);

            viewbox3.UpdateLayout();


            // The medication chart is rendered first and then annotated in place with
            // System.Drawing.
            System.Drawing.Image image_3 = ImageHelper.FrameworkElementToImage(myLineChart3, ImageHelper.ImageEncode.PNG, myLineChart3.Width, myLineChart3.Height, ChartFactors_PX, ChartFactors_PY);
            // The GDI+ font is taken from the first family name of the WPF axis font, at size 9.
            System.Drawing.Font font = new System.Drawing.Font(myLineChart3.AxisY[0].FontFamily.FamilyNames.First().Value, 9, System.Drawing.FontStyle.Regular);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(image_3))
            {
                // After a -90 degree rotation, a point (x, y) draws at (y, -x), so drawing at (-d,
                // 0) starts the text at the left edge, d down, running upwards.
                graphics.RotateTransform(-90);
                // d comes from the chart height minus 10 (51 units), passed through
                // ConvertPointToPixelPoint with the Y factor. The text colour is taken from the
                // heart-rate chart's Y axis foreground.
                graphics.DrawString(myLineChart3.AxisY[0].Title, font, ImageHelper.BrushToBrush(myLineChart2.AxisY[0].Foreground), -1 * ImageHelper.ConvertPointToPixelPoint((int)myLineChart3.Height - 10, false, ChartFactors_PY), 0);
            }

            // The HR image is merged at an offset of 258 units, 16 less than the main chart's
            // 274-unit height, with the offset converted by the same factors used for rendering.
            System.Drawing.Image chartImage = ImageHelper.ImageMerge(image_1, image_2, ImageHelper.ConvertPointToPixelPoint(new System.Drawing.Point(0, 258), ChartFactors_PX, ChartFactors_PY), true);
            // Only the rows from 21 to 62 units of the 61-unit medication render are cut out and
            // merged at 258 + 65 = 323 units, which is 16 units before the HR chart's 81-unit
            // bottom edge.
            chartImage = ImageHelper.ImageMerge(chartImage, ImageHelper.ImageCutting(image_3, new System.Drawing.Rectangle(0, ImageHelper.ConvertPointToPixelPoint(21, false, ChartFactors_PY), image_3.Width, ImageHelper.ConvertPointToPixelPoint(41, false, ChartFactors_PY))), ImageHelper.ConvertPointToPixelPoint(new System.Drawing.Point(0, 258 + 65), ChartFactors_PX, ChartFactors_PY), true);

            #endregion

            // The stacked image of the main, heart-rate and medication charts is returned.
            return chartImage;
        }
    }
}
