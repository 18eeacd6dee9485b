using Dragablz;
using PropertyChanged;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Pages;
using BriveLix.Windows;
using SizeF = System.Drawing.SizeF;

#nullable disable
namespace BriveLix.DataViewAndReport
{
  [DoNotNotify]
  // Partial: the XAML compiler generates InitializeComponent, Connect and the named fields.
  public partial class Type6HomeSeries7Days : Page, IDataViewAndReport, INotifyPropertyChanged
	{

		public IReportPage Frame_Report
		{
			get
			{
				return frame_Report;
			}
			set
			{
				if (object.Equals(frame_Report, value))
					return;
				frame_Report = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Report)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Frame_Report)));
			}
		}

		public Report_Type6_HomeSeries_7Days Report
		{
			get
			{
				return (Report_Type6_HomeSeries_7Days) this.Frame_Report;
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<Data> datas;

		public ObservableCollection<Data> Datas
		{
			get
			{
				return this.datas;
			}
			set
			{
				if (object.Equals(Datas, value))
					return;
				this.datas = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Datas)));
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Option options;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IReportPage frame_Report = new Report_Type6_HomeSeries_7Days();
		private int Column;

		public Option Options
		{
			get
			{
				return this.options;
			}
			set
			{
				if (this.options == value)
					return;
				this.options = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Options)));
			}
		}

		public Type6HomeSeries7Days()
		{
			this.InitializeComponent();
			this.DataContext = this;
		}

		/// <inheritdoc />
		public void Reload(List<Data> datas, params object[] additional)
		{
			datas = new List<Data>(datas.OrderBy(x => x.Date));
			int dayOfYear = 0;
			int fakenum = 1;
			Option option = datas.FirstOrDefault().Option;
			this.Frame_Report.Reload(datas);
			for (int index = 0; index < datas.Count; ++index)
			{
				if (dayOfYear != DateTimeOffset.FromUnixTimeSeconds(datas[index].Date).ToLocalTime().DayOfYear)
				{
					dayOfYear = DateTimeOffset.FromUnixTimeSeconds(datas[index].Date).ToLocalTime().DayOfYear;
					datas.Insert(index, new Data()
					{
						Date = ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayN - fakenum++,
						Option = option
					});
				}
			}
			this.Report.CalcAverage(this.Frame_Report.Datas, this.Report.averageBox.WithoutFirstX);
			datas.InsertRange(0, new Data[3]
			{
				new Data()
				{
					Date = ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_Average,
					SYS = Convert.ToInt32(Math.Round(this.Report.averageBox.SYS, 0, MidpointRounding.AwayFromZero)),
					DIA = Convert.ToInt32(Math.Round(this.Report.averageBox.DIA, 0, MidpointRounding.AwayFromZero)),
					HR = Convert.ToInt32(Math.Round(this.Report.averageBox.HR, 0, MidpointRounding.AwayFromZero)),
					Option = option
				},
				new Data()
				{
					Date = ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayAverage,
					SYS = Convert.ToInt32(Math.Round(this.Report.averageBox.SYS_D, 0, MidpointRounding.AwayFromZero)),
					DIA = Convert.ToInt32(Math.Round(this.Report.averageBox.DIA_D, 0, MidpointRounding.AwayFromZero)),
					HR = Convert.ToInt32(Math.Round(this.Report.averageBox.HR_D, 0, MidpointRounding.AwayFromZero)),
					Option = option
				},
				new Data()
				{
					Date = ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_NightAverage,
					SYS = Convert.ToInt32(Math.Round(this.Report.averageBox.SYS_N, 0, MidpointRounding.AwayFromZero)),
					DIA = Convert.ToInt32(Math.Round(this.Report.averageBox.DIA_N, 0, MidpointRounding.AwayFromZero)),
					HR = Convert.ToInt32(Math.Round(this.Report.averageBox.HR_N, 0, MidpointRounding.AwayFromZero)),
					Option = option
				}
			});
			this.Options = Option.None;
			datas.ForEach(x => this.Options |= x.Option);
			this.Datas = new ObservableCollection<Data>(datas);
			this.DataGrid_UpdateAvailable();
		}

		void IDataViewAndReport.DataGrid_UpdateAvailable()
    {
			this.DataGrid_UpdateAvailable();
		}

		private void DataGrid_UpdateAvailable()
		{
			List<Data> list = this.Datas.Where(x => x.Date > 0L).ToList();
			int num = 1;
			foreach (Data data in list)
				data.Available = data.Exclude ? "" : (num++).ToString();
		}

		private void TabControl_RightDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!(e.Source is System.Windows.Controls.TabControl source))
				return;
			if (source.SelectedIndex == 1)
			{
				this.Frame_Report.Reload(this.Datas.ToList());
				this.Report.CalcAverage(this.Frame_Report.Datas, this.Report.averageBox.WithoutFirstX);
			}
		}

		private void DataGrid_MeasureMent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			DataGridCell source;
			if (!(e.OriginalSource.GetType() == typeof(Border)))
				return;
			source = ((Border) e.OriginalSource).TemplatedParent as DataGridCell;
			if (source == null || (string) source.Column.Header != LocalizeHelper.GetLocalizedValue<string>("Exclude"))
				return;
			bool exclude = !(((System.Windows.Controls.DataGrid) e.Source).CurrentItem as Data).Exclude;
			List<Data> list = ((System.Windows.Controls.DataGrid) e.Source).Items.Cast<Data>().ToList();
			if ((((System.Windows.Controls.DataGrid) e.Source).CurrentItem as Data).Date < ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayN)
			{
				int selectedIndex = ((System.Windows.Controls.DataGrid) e.Source).SelectedIndex;
				for (int index = selectedIndex + 1; index < list.Count; ++index)
				{
					if (list[index].Date < ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayN)
						break;
					list[index].Exclude = exclude;
				}
			}
			if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
			{
				foreach (Data selectedItem in ((System.Windows.Controls.DataGrid) e.Source).SelectedItems)
					selectedItem.Exclude = exclude;
			}
			else
				((Data) ((System.Windows.Controls.DataGrid) e.Source).SelectedItem).Exclude = exclude;
			bool state = true;
			for (int index = list.Count - 1; index >= 0; --index)
			{
				if (list[index].Date < ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_DayN)
				{
					list[index].Exclude = state;
					state = true;
				}
				else
					state &= list[index].Exclude;
			}
			this.DataGrid_UpdateAvailable();
			this.Report.Reload(this.Datas.ToList(), this.Column);
			this.Frame_Report.Reload(this.Datas.Where(x => x.Date > 0L).ToList());
			this.Report.CalcAverage(this.Frame_Report.Datas, this.Report.averageBox.WithoutFirstX);

			this.Datas[0].SYS = Convert.ToInt32(Math.Round(this.Report.averageBox.SYS, 0, MidpointRounding.AwayFromZero));
			this.Datas[0].DIA = Convert.ToInt32(Math.Round(this.Report.averageBox.DIA, 0, MidpointRounding.AwayFromZero));
			this.Datas[0].HR = Convert.ToInt32(Math.Round(this.Report.averageBox.HR, 0, MidpointRounding.AwayFromZero));

			this.Datas[1].SYS = Convert.ToInt32(Math.Round(this.Report.averageBox.SYS_D, 0, MidpointRounding.AwayFromZero));
			this.Datas[1].DIA = Convert.ToInt32(Math.Round(this.Report.averageBox.DIA_D, 0, MidpointRounding.AwayFromZero));
			this.Datas[1].HR = Convert.ToInt32(Math.Round(this.Report.averageBox.HR_D, 0, MidpointRounding.AwayFromZero));

			this.Datas[2].SYS = Convert.ToInt32(Math.Round(this.Report.averageBox.SYS_N, 0, MidpointRounding.AwayFromZero));
			this.Datas[2].DIA = Convert.ToInt32(Math.Round(this.Report.averageBox.DIA_N, 0, MidpointRounding.AwayFromZero));
			this.Datas[2].HR = Convert.ToInt32(Math.Round(this.Report.averageBox.HR_N, 0, MidpointRounding.AwayFromZero));
		}

		public SizeF MeasureString(string text, double fontSize, Typeface typeFace)
		{
			FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeFace, fontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
			return new SizeF((float) formattedText.Width + 35f, (float) formattedText.Height);
		}

		private void DataGrid_MeasureMent_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			System.Windows.Controls.DataGrid source = (System.Windows.Controls.DataGrid) e.Source;
			if (source.SelectedItem == null || !(source.SelectedItem is Data selected && selected.PVPWave?.Count > 0))
				return;
			Window_Chart windowChart = new Window_Chart((Data) source.SelectedItem)
			{
				Owner = (Window) this.Parent
			};
			windowChart.Show();
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		
		[GeneratedCode("PropertyChanged.Fody", "3.2.9.0")]
		[DebuggerNonUserCode]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged == null)
				return;
			propertyChanged(this, eventArgs);
		}
	}
}
