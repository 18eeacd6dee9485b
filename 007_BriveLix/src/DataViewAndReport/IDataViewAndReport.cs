/*
 * Contract for a view that shows Data records in an observable collection and links to a report
 * page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Pages;

namespace BriveLix.DataViewAndReport
{
    interface IDataViewAndReport
    {
        /// <summary>
        /// Takes a Data list plus any number of extra arguments.
        /// </summary>
        void Reload(List<Data> datas, params object[] additional);

        ObservableCollection<Data> Datas { get; set; }

        void DataGrid_UpdateAvailable();

        IReportPage Frame_Report { get; set; }
    }
}
