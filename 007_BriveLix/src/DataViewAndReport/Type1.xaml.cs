/*
 * Shows measurement records in a data grid next to a report page and keeps the two in step. Reload
 * first drops records according to their Condition codes, then copies the rest into Datas, numbers
 * the grid's Available column and passes the same list to the report. Clicking a cell in the
 * Exclude column flips exclusion, renumbers the rows and reloads the report with the stored
 * Column. Selecting the second tab also reloads the report. Datas, Options and Frame_Report raise
 * PropertyChanged, because the page is its own DataContext and its XAML bindings read these
 * properties.
 */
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
///     Type1.xaml에 대한 상호 작용 논리
/// </summary>
public partial class Type1 : Page, INotifyPropertyChanged, IDataViewAndReport
{
    /// <summary>
    /// Starts as a Report_Type1; Report casts to that type, so assigning any other IReportPage
    /// makes Report throw InvalidCastException.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IReportPage frame_Report = new Report_Type1();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ObservableCollection<Data> datas;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Option options;

    /// <summary>
    /// Column count passed to Report.Reload after an exclusion change; Reload sets it from its
    /// first extra argument, or to 1 when there is none.
    /// </summary>
    private int Column;

    public Type1()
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
            // Report is computed from Frame_Report, so its change is announced along with it.
            OnPropertyChanged(nameof(Report));
            OnPropertyChanged(nameof(Frame_Report));
        }
    }

    public Report_Type1 Report => (Report_Type1)Frame_Report;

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

    /// <summary>
    ///     측정 데이터 리로드
    /// </summary>
    public void Reload(List<Data> datas, params object[] additional)
    {
        // additional[0] must be a boxed int or the cast throws; Reload(list, 2) sets Column to 2.
        Column = additional.Length != 0 ? (int)additional[0] : 1;

        Options = Option.None;
        // Options becomes the bitwise OR of every record's Option flags, collected before
        // GetRuleDatas removes any records.
        datas.ForEach(x => Options |= x.Option);

        // Edits the caller's list in place and returns the same list.
        datas = GetRuleDatas(datas);

        Datas = new ObservableCollection<Data>(datas);
        DataGrid_UpdateAvailable();
        // Called here without the column argument, unlike the Exclude click handler.
        Frame_Report.Reload(Datas.ToList());
    }

    public void DataGrid_UpdateAvailable()
    {
        // Only records with Date > 0 are numbered, counting up from 1 and skipping excluded rows;
        // three dated rows with the second excluded get "1", "" and "2".
        var d = Datas.Where(x => x.Date > 0);
        var num = 1;
        foreach (var data in d)
            if (data.Exclude)
                data.Available = string.Empty;
            else
                data.Available = (num++).ToString();
    }

    /// <summary>
    /// Walks backward from the last record and lets each record's Condition remove neighbours
    /// before it, then steps i past them. With [A,B,C] and C.Condition 21 at i = 3, B and then A
    /// are removed, leaving [C]. With 24 instead, C and then A are removed, leaving [B].
    /// </summary>
    private List<Data> GetRuleDatas(List<Data> datas)
    {
        for (var i = datas.Count(); i > 0; i--)
        {
            if (i > 0)
            {
                var cond = datas[i - 1].Condition;
                if (cond >= 20 && cond < 24)
                {
                    datas.Remove(datas[i - 2]);
                    datas.Remove(datas[i - 3]);
                    i = i - 2;
                }
                else if (cond == 24)
                {
                    datas.Remove(datas[i - 1]);
                    datas.Remove(datas[i - 3]);
                    i = i - 2;
                }
                else if (cond >= 10 && cond < 14)
                {
                    datas.Remove(datas[i - 2]);
                    i--;
                }
                else if (cond == 14)
                {
                    datas.Remove(datas[i - 1]);
                    i--;
                }
            }
        }

        return datas;
    }

    #region DataGridLayout

    private void DataGrid_MeasureMent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        var dataGridCell = new DataGridCell();

        // Only clicks on a cell's Border are handled; its templated parent gives the cell, and the
        // cell gives its column header.
        if (e.OriginalSource.GetType() == typeof(Border))
        {
            dataGridCell = ((Border)e.OriginalSource).TemplatedParent as DataGridCell;
            if (dataGridCell == null) return;
            if ((string)dataGridCell.Column.Header == LocalizeHelper.GetLocalizedValue<string>("Exclude"))
            {
                // The new value is the opposite of the current item's flag. With Shift held that
                // one value is applied to every selected row, so mixed rows all end up the same.
                var exclude = !(((DataGrid)e.Source).CurrentItem as Data).Exclude;

#region SelectAll

                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    foreach (var item in ((DataGrid)e.Source).SelectedItems)
                        ((Data)item).Exclude = exclude;
                else
                    ((Data)((DataGrid)e.Source).SelectedItem).Exclude = exclude;

#endregion

                DataGrid_UpdateAvailable();

                // Renumbering comes first so the report receives the updated Available values.
                Report.Reload(Datas.ToList(), Column);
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

        // The measured width is padded by a fixed 35 before it is returned; the height is not
        // changed.
        return new SizeF((float)formattedText.Width + 35, (float)formattedText.Height);
    }

#endregion

    #region Dialog

    private void DataGrid_MeasureMent_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        var dataGrid = (DataGrid)e.Source;

        // Opens the chart only for a Data item that has at least one PVPWave entry. Setting Owner
        // needs the page's Parent to be a Window, or the cast throws.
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
        // SelectionChanged also bubbles up from nested selectors such as the DataGrid, so only
        // events raised by a TabControl are handled; index 1 is the second tab.
        if (e.Source is TabControl)
        {
            var tabCon = e.Source as TabControl;
            if (tabCon.SelectedIndex == 1) Frame_Report.Reload(Datas.ToList());
        }
    }
}
