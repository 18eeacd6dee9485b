/*
 * Shows measurement records in a data grid next to a home-series report page that has an average
 * box. Reload hands all incoming records and the Column to the report, recalculates its averages
 * over non-excluded records, gathers the Option flags, then fills Datas and numbers the rows. The
 * average checkbox recalculates the averages and writes the rounded results into the first record.
 * Clicking the Exclude column flips exclusion, renumbers, reloads the report and recalculates
 * averages. Properties raise PropertyChanged for bindings that use this page as their DataContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dragablz;
using PropertyChanged;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Pages;
using BriveLix.Windows;

namespace BriveLix.DataViewAndReport;

/// <summary>
///     Type5HomeSeries.xaml에 대한 상호 작용 논리
/// </summary>
public partial class Type5HomeSeries : Page, INotifyPropertyChanged, IDataViewAndReport
{
    /// <summary>
    /// Starts as a Report_Type5_HomeSeries_Usual; Report casts to that type, so any other
    /// IReportPage assigned here breaks Report.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IReportPage frame_Report = new Report_Type5_HomeSeries_Usual();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ObservableCollection<Data> datas;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Option options;

    /// <summary>
    /// Set by Reload from its first extra argument, or to 1 when there is none; reused when
    /// exclusion changes.
    /// </summary>
    private int Column;

#region 초기화 및 이벤트 메소드

    public Type5HomeSeries()
    {
        InitializeComponent();
        DataContext = this;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public IReportPage Frame_Report
    {
        get => frame_Report;
        set
        {
            if (Equals(frame_Report, value)) return;
            frame_Report = value;
            // Report is derived from Frame_Report, so both names are raised.
            OnPropertyChanged(nameof(Report));
            OnPropertyChanged(nameof(Frame_Report));
        }
    }

    public ObservableCollection<Data> Datas
    {
        get => datas;
        set
        {
            if (Equals(Datas, value)) return;
            datas = value;
            OnPropertyChanged(nameof(Datas));
        }
    }

    public Option Options
    {
        get => options;
        set
        {
            if (options == value) return;
            options = value;
            OnPropertyChanged(nameof(Options));
        }
    }

    public Report_Type5_HomeSeries_Usual Report => (Report_Type5_HomeSeries_Usual)Frame_Report;

    public void Reload(List<Data> datas, params object[] additional)
    {
        // additional[0] must be a boxed int; for example Reload(list, 3) gives Column 3.
        Column = additional.Length != 0 ? (int)additional[0] : 1;

        // First() throws on an empty list, so Reload needs at least one record.
        var device = datas.First().Device;

        // The report is loaded from the incoming list before Datas is replaced. Its averages keep
        // the current WithoutFirstX setting and, unlike the handlers below, include records whose
        // Patient is null.
        Report.Reload(datas.ToList(), Column);
        Report.CalcAverage(datas.Where(x => !x.Exclude).ToList(), Report.AverageBox.WithoutFirstX); //Exclude
        Options = Option.None;
        // Options ends as the bitwise OR of every record's Option flags.
        datas.ForEach(x => Options |= x.Option);

        Datas = new ObservableCollection<Data>(datas);
        DataGrid_UpdateAvailable();
    }

    private void Measurement_AverageBox_Checked(object sender, RoutedEventArgs e)
    {
        var ch = sender as CheckBox;
        // The checkbox state goes in the position where the other calls pass
        // AverageBox.WithoutFirstX. Records without a Patient or marked excluded are left out.
        Report.CalcAverage(Datas.Where(x => x.Patient != null && !x.Exclude).ToList(), ch.IsChecked.Value);

//평균치 Edit, Save
        Datas[0].SYS = Convert.ToInt32(Math.Round(Report.AverageBox.SYS, 0, MidpointRounding.AwayFromZero));
        // SYS, DIA, HR and PP of Datas[0] are rounded half away from zero, so 120.5 becomes 121
        // and 79.4 becomes 79; Datas must hold at least one record.
        Datas[0].DIA = Convert.ToInt32(Math.Round(Report.AverageBox.DIA, 0, MidpointRounding.AwayFromZero));
        Datas[0].HR = Convert.ToInt32(Math.Round(Report.AverageBox.HR, 0, MidpointRounding.AwayFromZero));
        Datas[0].PP = Convert.ToInt32(Math.Round(Report.AverageBox.PP, 0, MidpointRounding.AwayFromZero));
    }

    public void DataGrid_UpdateAvailable()
    {
        // Numbers dated records from 1 and leaves excluded ones blank; rows A, B (excluded), C get
        // "1", "", "2".
        var d = Datas.Where(x => x.Date > 0);
        var num = 1;
        foreach (var data in d)
            if (data.Exclude)
                data.Available = string.Empty;
            else
                data.Available = (num++).ToString();
    }

    #region DataGridLayout

    //리포트 작성 페이지에서 측정데이터 제외 메소드
    private void DataGrid_MeasureMent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        var dataGridCell = new DataGridCell();

        // Handles only clicks on a cell Border whose column header matches the localized "Exclude"
        // text.
        if (e.OriginalSource.GetType() == typeof(Border))
        {
            dataGridCell = ((Border)e.OriginalSource).TemplatedParent as DataGridCell;
            if (dataGridCell == null) return;
            if ((string)dataGridCell.Column.Header == LocalizeHelper.GetLocalizedValue<string>("Exclude"))
            {
                // One value, the inverse of the current item's flag, goes to the whole selection
                // when Shift is held, otherwise to the selected row only.
                var exclude = !(((DataGrid)e.Source).CurrentItem as Data).Exclude;

#region SelectAll

                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    foreach (var item in ((DataGrid)e.Source).SelectedItems)
                        ((Data)item).Exclude = exclude;
                else
                    ((Data)((DataGrid)e.Source).SelectedItem).Exclude = exclude;

#endregion

                DataGrid_UpdateAvailable();

                // Reloads the report with the stored Column, then recalculates averages without
                // Patient-less or excluded records.
                Report.Reload(Datas.ToList(), Column);
                Report.CalcAverage(Datas.Where(x => x.Patient != null && !x.Exclude).ToList(), Report.AverageBox.WithoutFirstX); //Exclude
            }
        }
    }

    public SizeF MeasureString(string text, double fontSize, Typeface typeFace)
    {
        var formattedText = new FormattedText(
            text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            typeFace,
            fontSize,
            System.Windows.Media.Brushes.Black,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);

        // Adds a fixed 35 to the measured width; text is measured at this page's DPI.
        return new SizeF((float)formattedText.Width + 35, (float)formattedText.Height);
    }

#endregion

    #endregion

    #region Dialog

    private void DataGrid_MeasureMent_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        var dataGrid = (DataGrid)e.Source;

        // Only a Data row with PVPWave entries opens a chart, and it opens modeless; Owner needs
        // the page's Parent to be a Window.
        if (dataGrid.SelectedItem is Data { PVPWave.Count: > 0 })
        {
            var window = new Window_Chart((Data)dataGrid.SelectedItem)
            {
                Owner = (Window)Parent
            };
            window.Show();
        }
    }

#endregion

    private void TabControl_RightDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores SelectionChanged bubbling up from inner selectors; selecting index 1, the second
        // tab, reloads the report without a column argument.
        if (e.Source is TabControl)
        {
            var tabCon = e.Source as TabControl;
            if (tabCon.SelectedIndex == 1) Frame_Report.Reload(Datas.ToList());
        }
    }
}
