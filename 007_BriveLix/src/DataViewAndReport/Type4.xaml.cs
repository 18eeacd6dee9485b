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
    /// Data view of a two-arm (and with ABI four-limb) Office Vascular or Office I measurement set,
    /// with Report_Type4 on its report tab.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class Type4 : Page, IDataViewAndReport
    {
        public IReportPage Frame_Report { get; set; } = new Report_Type4();
        public Report_Type4 Report => (Report_Type4)Frame_Report;
        public ObservableCollection<Data> Datas { get; set; }
        public Option Options { get; set; }

        private object Device;

        public Type4()
        {
            InitializeComponent();
            DataContext = this;
        }

        public void Reload(List<Data> datas, params object[] additional)
        {
            // Report_Type4 needs the device (MainWindow passes it), and throws on an empty list.
            Device = additional[0];
            Options = Option.None;
            datas.ForEach(x => Options |= x.Option);
            Datas = new ObservableCollection<Data>(datas);
            DataGrid_UpdateAvailable();
            ReloadReport();
        }

        private void ReloadReport()
        {
            // Report_Type4 keeps the non-excluded readings and averages them per limb itself.
            Report.Reload(Datas.ToList(), Device);
        }

        public void DataGrid_UpdateAvailable()
        {
            var num = 1;
            foreach (var data in Datas.Where(x => x.Date > 0))
                data.Available = data.Exclude ? string.Empty : (num++).ToString();
        }

        private void DataGrid_MeasureMent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is Border border) || !(border.TemplatedParent is DataGridCell cell)) return;
            if ((string)cell.Column.Header != LocalizeHelper.GetLocalizedValue<string>("Exclude")) return;

            var grid = (DataGrid)e.Source;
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
            var grid = (DataGrid)e.Source;
            if (!(grid.SelectedItem is Data { PVPWave.Count: > 0 } data)) return;
            // The arm and leg readings of one ABI cycle share Date and IndexOfCycle: the chart
            // window takes the partner, the one before if there is one, else the one after.
            var index = Datas.IndexOf(data);
            var previous = index > 0 ? Datas[index - 1] : null;
            var hasPreviousItem = previous != null && previous.Date == data.Date && previous.IndexOfCycle == data.IndexOfCycle;
            var partner = hasPreviousItem ? previous : index + 1 < Datas.Count ? Datas[index + 1] : null;
            new Window_Chart_HandLeg_Type4(data, partner, hasPreviousItem) { Owner = Window.GetWindow(this) }.Show();
        }

        private void TabControl_RightDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the report tab, which reloads on every visit.
            if (e.Source is TabControl tabControl && tabControl.SelectedIndex == 1) ReloadReport();
        }
    }
}
