/*
 * Implements the IDataViewAndReport members as placeholders: Datas starts as an empty collection,
 * Frame_Report stays null until assigned, and both methods do nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using PropertyChanged;
using BriveLix.Models.DataBase;
using BriveLix.Pages;

namespace BriveLix.DataViewAndReport;

/// <summary>
///     Page_DataViewAndReport.xaml에 대한 상호 작용 논리
/// </summary>
public partial class Page_DataViewAndReport : Page, IDataViewAndReport
{
    public Page_DataViewAndReport()
    {
        InitializeComponent();
    }

    public ObservableCollection<Data> Datas { get; set; } = new ObservableCollection<Data>();

    public IReportPage Frame_Report { get; set; }

    public void DataGrid_UpdateAvailable()
    {
    }

    /// <summary>
    /// Ignores both the records and the extra arguments; nothing is displayed or forwarded.
    /// </summary>
    public void Reload(List<Data> datas, params object[] additional)
    {
    }
}
