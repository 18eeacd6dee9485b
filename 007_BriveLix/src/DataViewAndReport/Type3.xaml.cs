/*
 * Shows dated readings with SYS, DIA and HR values in a grid grouped by local day, next to a
 * report page that computes averages from them. Reload sorts the readings, hands them to the
 * report, and inserts a header row before each day. It then puts three rows holding the report's
 * rounded averages at the top and numbers the rows. Clicking the Exclude column toggles readings
 * or whole days and keeps each day header in step with its rows. It then renumbers, reloads the
 * report and rewrites the three average rows by index, so it relies on Reload having put them at
 * positions 0 to 2.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using PropertyChanged;
using BriveLix.Windows;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Pages;

namespace BriveLix.DataViewAndReport
{
    /// <summary>
    /// Interaction logic for <seealso cref="Type3"/>
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class Type3 : Page, IDataViewAndReport
    {
        /// <summary>
        /// The report page behind this view. Report is the same object cast to Report_Type3 so that
        /// averageBox and CalcAverage can be reached; the cast throws if Frame_Report holds another
        /// IReportPage type.
        /// </summary>
        public IReportPage Frame_Report { get; set; } = new Report_Type3();
        public Report_Type3 Report => (Report_Type3)Frame_Report;
        public ObservableCollection<Data> Datas { get; set; }
        public Option Options { get; set; }

        /// <summary>
        /// Taken from Reload's first extra argument, or 1 when none is given, and passed back to
        /// Report.Reload after every Exclude toggle.
        /// </summary>
        private int Column;

        public Type3()
        {
            InitializeComponent();
            DataContext = this;
        }
        public void Reload(List<Data> datas, params object[] additional)
        {
            // A first extra argument must be a boxed int, since the cast unboxes it.
            Column = additional.Length>0 ? (int)additional[0] : 1;
            List<Data> temp = new List<Data>(datas.OrderBy(x => x.Date));
            int dayOfYear = 0;
            int fakenum = 1;

            // Header and summary rows copy the first reading's Option, so the list must hold at
            // least one reading.
            Option option = temp.FirstOrDefault().Option;

            // This runs before any header or summary row is added to temp.
            Frame_Report.Reload(temp);

            for (var index = 0; index < temp.Count; index++)
            {
                // dayOfYear starts at 0 and DayOfYear is 1 to 366, so the first reading always
                // gets a header.
                if (dayOfYear != DateTimeOffset.FromUnixTimeSeconds(temp[index].Date).ToLocalTime().DayOfYear)
                {
                    dayOfYear = DateTimeOffset.FromUnixTimeSeconds(temp[index].Date).ToLocalTime().DayOfYear;
                    // Each new local day gets a header row with a unique negative Date. After the
                    // insert, index points at the header, so the next pass reaches the same
                    // reading with dayOfYear already matching and does not insert again.
                    temp.Insert(index, new Data { Date = ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayN - fakenum++ , Option = option });
                }
            }

            Report.CalcAverage(Frame_Report.Datas, Report.averageBox.WithoutFirstX);

            // Values are rounded half away from zero, so 120.5 becomes 121 and 79.4 becomes 79.
            // The order here fixes Datas[0], [1] and [2], which the click handler overwrites by
            // position.
            temp.InsertRange(0, new[]
            {
                new Data
                {
                    Date = ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_Average,
                    SYS = Convert.ToInt32(Math.Round(Report.averageBox.SYS, 0, MidpointRounding.AwayFromZero)),
                    DIA = Convert.ToInt32(Math.Round(Report.averageBox.DIA, 0, MidpointRounding.AwayFromZero)),
                    HR = Convert.ToInt32(Math.Round(Report.averageBox.HR, 0, MidpointRounding.AwayFromZero)),
                    Option = option,
                },
                new Data
                {
                    Date = ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayAverage,
                    SYS = Convert.ToInt32(Math.Round(Report.averageBox.SYS_D, 0, MidpointRounding.AwayFromZero)),
                    DIA = Convert.ToInt32(Math.Round(Report.averageBox.DIA_D, 0, MidpointRounding.AwayFromZero)),
                    HR = Convert.ToInt32(Math.Round(Report.averageBox.HR_D, 0, MidpointRounding.AwayFromZero)),
                    Option = option,
                },
                new Data
                {
                    Date = ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_NightAverage,
                    SYS = Convert.ToInt32(Math.Round(Report.averageBox.SYS_N, 0, MidpointRounding.AwayFromZero)),
                    DIA = Convert.ToInt32(Math.Round(Report.averageBox.DIA_N, 0, MidpointRounding.AwayFromZero)),
                    HR = Convert.ToInt32(Math.Round(Report.averageBox.HR_N, 0, MidpointRounding.AwayFromZero)),
                    Option = option,
                },
            });

            // Options becomes the OR of every row's flags; starting from None keeps flags from an
            // earlier load from carrying over.
            Options = Option.None;
            temp.ForEach(x => Options |= x.Option);
            // The collection is replaced rather than edited, so the PropertyChanged weaving raises
            // a change notification and the grid rebinds.
            Datas = new ObservableCollection<Data>(temp);

            DataGrid_UpdateAvailable();
        }
        void IDataViewAndReport.DataGrid_UpdateAvailable() => DataGrid_UpdateAvailable();
        /// <summary>
        /// Only rows with a positive Date are numbered, which leaves out the negative-dated day
        /// headers. Excluded rows get an empty label and use up no number, so readings r1, r2
        /// (excluded) and r3 are labelled 1, empty, 2.
        /// </summary>
        private void DataGrid_UpdateAvailable()
        {
            List<Data> filtered = Datas.Where(x => x.Date > 0).ToList();

            int count = 1;
            foreach (Data data in filtered)
            {
                if (data.Exclude)
                    data.Available = "";
                else
                    data.Available = (count++).ToString();
            }
        }

        /// <summary>
        /// The new value is the opposite of the current item's Exclude flag.
        /// </summary>
        private void DataGrid_MeasureMent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DataGridCell _dataGridCell = new DataGridCell();

            // Only a click whose source is exactly a Border is handled; its templated parent is
            // the DataGridCell that was hit.
            if (e.OriginalSource.GetType() == typeof(Border))
            {
                _dataGridCell = ((e.OriginalSource as Border).TemplatedParent as DataGridCell);

                // The column is recognised by its header text, so that header must equal the
                // localized "Exclude" string.
                if (_dataGridCell != null && (string)_dataGridCell.Column.Header == LocalizeHelper.GetLocalizedValue<string>("Exclude"))
                {
                    bool exclude = !((e.Source as DataGrid).CurrentItem as Data).Exclude;

                    List<Data> temp = ((e.Source as DataGrid).Items.Cast<Data>()).ToList();

                    // A "Day n" header row (Date below SevenDay_DayN, as Reload inserts them)
                    // passes the value to the rows after it, up to the next header.
                    if (((e.Source as DataGrid).CurrentItem as Data).Date < ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayN)
                    {
                        int selectedIndex = (e.Source as DataGrid).SelectedIndex;

                        for (int currentIndex = selectedIndex + 1; currentIndex < temp.Count(); currentIndex++)
                        {
                            if (temp[currentIndex].Date < ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayN)
                                break;
                            else
                                temp[currentIndex].Exclude = exclude;

                        }
                    }

                    // With either Shift key held, every selected row takes the new value;
                    // otherwise only the selected row does.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        foreach (object obj in (e.Source as DataGrid).SelectedItems)
                        {
                            ((Data)obj).Exclude = exclude;
                        }
                    }
                    else
                        ((Data)(e.Source as DataGrid).SelectedItem).Exclude = exclude;

                    // For H1, a (excluded), b, H2, c (excluded), the walk sets H2 excluded and H1
                    // not excluded, because b is not excluded.
                    bool state = true;
                    // Walking backwards, each day header becomes excluded only if every row up to
                    // the next header is excluded. A group with no rows counts as excluded.
                    for (int i = temp.Count - 1; i >= 0; i--)
                    {
                        if (temp[i].Date < ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayN)
                        {
                            temp[i].Exclude = state;
                            state = true;
                        }
                        else
                            state &= temp[i].Exclude;
                    }

                    DataGrid_UpdateAvailable();

                    // The same report object is reloaded twice: first with every row and Column,
                    // then with only positive-Date rows, and CalcAverage then reads
                    // Frame_Report.Datas.
                    Report.Reload(Datas.ToList(), Column);
                    Frame_Report.Reload(Datas.Where(x => x.Date > 0).ToList());

                    Report.CalcAverage(Frame_Report.Datas, Report.averageBox.WithoutFirstX);

                    // The new averages go into the summary rows by position, so Datas must still
                    // start with the three rows in the order Reload inserted them.
                    Datas[0].SYS = Convert.ToInt32(Math.Round(Report.averageBox.SYS, 0, MidpointRounding.AwayFromZero));
                    Datas[0].DIA = Convert.ToInt32(Math.Round(Report.averageBox.DIA, 0, MidpointRounding.AwayFromZero));
                    Datas[0].HR = Convert.ToInt32(Math.Round(Report.averageBox.HR, 0, MidpointRounding.AwayFromZero));
                    Datas[1].SYS = Convert.ToInt32(Math.Round(Report.averageBox.SYS_D, 0, MidpointRounding.AwayFromZero));
                    Datas[1].DIA = Convert.ToInt32(Math.Round(Report.averageBox.DIA_D, 0, MidpointRounding.AwayFromZero));
                    Datas[1].HR = Convert.ToInt32(Math.Round(Report.averageBox.HR_D, 0, MidpointRounding.AwayFromZero));
                    Datas[2].SYS = Convert.ToInt32(Math.Round(Report.averageBox.SYS_N, 0, MidpointRounding.AwayFromZero));
                    Datas[2].DIA = Convert.ToInt32(Math.Round(Report.averageBox.DIA_N, 0, MidpointRounding.AwayFromZero));
                    Datas[2].HR = Convert.ToInt32(Math.Round(Report.averageBox.HR_N, 0, MidpointRounding.AwayFromZero));
                }
            }

        }
        /// <summary>
        /// Text is measured with the current culture and this page's DPI. The width is padded by a
        /// fixed 35 units, and the height is returned as measured.
        /// </summary>
        public System.Drawing.SizeF MeasureString(string text, double fontSize, Typeface typeFace)
        {
            FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                typeFace, fontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);

            return new System.Drawing.SizeF((float)formattedText.Width + 35, (float)formattedText.Height);
        }

        private void DataGrid_MeasureMent_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = (e.Source as DataGrid);

            // A chart window opens only when the selected row has at least one PVPWave entry;
            // other rows are ignored.
            if (dataGrid.SelectedItem != null && (dataGrid.SelectedItem as Data)?.PVPWave?.Count > 0)
            {
                Window_Chart window_Chart = new Window_Chart(dataGrid.SelectedItem as Data);
                // The owner is this page's Parent, which this cast requires to be a Window.
                window_Chart.Owner = (Window)this.Parent;
                window_Chart.Show();
            }
        }

        private void TabControl_RightDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that also bubbles up from selectors inside the
            // tabs, such as the grid, so only changes raised by a TabControl are handled.
            if (e.Source is TabControl)
            {
                TabControl tabControl = e.Source as TabControl;

                if (tabControl.SelectedIndex == 1)
                {
                    // On the second tab, the report is reloaded with every row in Datas, headers
                    // and summary rows included, and its averages are recomputed.
                    Frame_Report.Reload(Datas.ToList());
                    Report.CalcAverage(Frame_Report.Datas, Report.averageBox.WithoutFirstX);
                }
            }
        }
    }
}
