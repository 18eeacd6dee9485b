/*
 * Contract for a report page that holds Data records and reloads them with optional extra
 * arguments.
 */
using System.Collections.Generic;
using BriveLix.Models.DataBase;

namespace BriveLix.Pages
{
    public interface IReportPage
    {
        void Reload(List<Data> Datas, params object[] Additional);

        List<Data> Datas { get; set; }
    }
}
