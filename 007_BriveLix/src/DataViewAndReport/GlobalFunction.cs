/*
 * Contract for data views: a settable data context plus item and grid refresh hooks.
 */
namespace BriveLix.DataViewAndReport
{
    interface GlobalFunction
    {
        object Data_DataContext { get; set; }
        void Items_Refresh();
        void DataGrid_UpdateAvailable();
    }
}
