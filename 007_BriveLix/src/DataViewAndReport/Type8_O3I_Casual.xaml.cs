using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PropertyChanged;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Pages;
using BriveLix.Windows;

namespace BriveLix.DataViewAndReport
{
    /// <summary>
    /// Data view of an O3 I casual measurement set, with Report_Type8_O3I_Casual on its report tab.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class Type8_O3I_Casual : Page, IDataViewAndReport
    {
        /// <summary>
        /// Report casts this to Report_Type8_O3I_Casual, so storing a different IReportPage here
        /// makes each Report access throw InvalidCastException.
        /// </summary>
        public IReportPage Frame_Report { get; set; } = new Report_Type8_O3I_Casual();
        public Report_Type8_O3I_Casual Report => (Report_Type8_O3I_Casual)Frame_Report;
        public ObservableCollection<Data> Datas { get; set; }
        public Option Options { get; set; }

        private int Column;

        public Type8_O3I_Casual()
        {
            InitializeComponent();
            DataContext = this;
        }

        public void Reload(List<Data> datas, params object[] additional)
        {
            // Report_Type8_O3I_Casual needs the column count, so it defaults to 1 like the other views.
            Column = additional.Length > 0 ? (int)additional[0] : 1;
            Options = Option.None;
            // Each reading's flags are ORed in, so an empty list leaves Options at Option.None.
            datas.ForEach(x => Options |= x.Option);
            Datas = new ObservableCollection<Data>(datas);
            DataGrid_UpdateAvailable();
            ReloadReport();
        }

        private void ReloadReport()
        {
            // The average is taken from the non-excluded readings the report holds.
            Report.Reload(Datas.ToList(), Column);
            // CalcAverage works on Report.Datas as refilled by the Reload call just before, which
            // fixes the order of the two calls.
            Report.CalcAverage(Report.Datas.Where(x => !x.Exclude).ToList(), Report.AverageBox.WithoutFirstX);
        }

        public void DataGrid_UpdateAvailable()
        {
            var num = 1;
            // Excluded rows show an empty label and take no number, so flags true, false, false
            // give blank, 1, 2. Rows with a Date of 0 or less keep their previous label.
            foreach (var data in Datas.Where(x => x.Date > 0))
                data.Available = data.Exclude ? string.Empty : (num++).ToString();
        }

        private void DataGrid_MeasureMent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is Border border) || !(border.TemplatedParent is DataGridCell cell)) return;
            if ((string)cell.Column.Header != LocalizeHelper.GetLocalizedValue<string>("Exclude")) return;

            var grid = (DataGrid)e.Source;
            // Shift makes all selected rows take the inverse of the current row's flag, so they
            // end up alike instead of each being flipped.
            var exclude = !((Data)grid.CurrentItem).Exclude;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                foreach (var item in grid.SelectedItems) ((Data)item).Exclude = exclude;
            else
                ((Data)grid.SelectedItem).Exclude = exclude;

            DataGrid_UpdateAvailable();
            ReloadReport();
        }

        private void DataGrid_MeasureMent_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The chart opens only when the selected reading has at least one PVPWave point, and
            // it is shown without blocking, owned by this page's window.
            if (((DataGrid)e.Source).SelectedItem is Data { PVPWave.Count: > 0 } data)
                new Window_Chart(data) { Owner = Window.GetWindow(this) }.Show();
        }

        private void TabControl_RightDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the report tab, which reloads on every visit.
            if (e.Source is TabControl tabControl && tabControl.SelectedIndex == 1) ReloadReport();
        }
    }
}
