/*
 * Defines one database row for the sqlite-net ORM, with each public property mapped to a column of
 * the same name unless a Column attribute renames it or Ignore leaves it unstored. The class also
 * lets callers read or write any property by its name through a string indexer. It exposes a
 * PropertyChanged event that fires only when OnPropertyChanged is called.
 */
using SQLite;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using BriveLix.Enums;
using BriveLix.Variable;

namespace BriveLix.Sqlite
{
	public class Data : INotifyPropertyChanged
	{
		/// <summary>
		/// SQLite generates the key on insert because of AutoIncrement, and sqlite-net writes the
		/// new value back into this property.
		/// </summary>
		[Indexed]
		[PrimaryKey]
		[AutoIncrement]
		[Unique]
		public long? ID
		{
			get;
			set;
		}

		public int Patient
		{
			get;
			set;
		}

		/// <summary>
		/// Ignored properties are not stored, so their values are lost when a row is reloaded from
		/// the database.
		/// </summary>
		[Ignore]
		public string Available { get; set; } = "";

		[Ignore]
		public string DateS
		{
			get;
			set;
		}

		[Column("SYS")]
		public int SYS
		{
			get;
			set;
		}

		[Column("DIA")]
		public int DIA
		{
			get;
			set;
		}

		[Column("MAP")]
		public int MAP
		{
			get;
			set;
		}

		[Column("PP")]
		public int PP
		{
			get;
			set;
		}

		[Ignore]
		public double ABI
		{
			get;
			set;
		}

		[Column("cSYS")]
		public int CSYS
		{
			get;
			set;
		}

		[Column("cDIA")]
		public int CDIA
		{
			get;
			set;
		}

		[Column("cPP")]
		public int CPP
		{
			get;
			set;
		}

		/// <summary>
		/// The Column attribute ties this property to the Spare3 column, so renaming the property
		/// leaves the schema unchanged; sqlite-net stores the enum as an integer.
		/// </summary>
		[Column("Spare3")]
		public Enum_Part Part
		{
			get;
			set;
		}

		[Column("Spare4")]
		public double Height
		{
			get;
			set;
		}

		public int HR
		{
			get;
			set;
		}

		public int AFIB
		{
			get;
			set;
		}

		/// <summary>
		/// The bool is stored as an integer in the Spare1 column.
		/// </summary>
		[Column("Spare1")]
		public bool Exclude
		{
			get;
			set;
		}

		[Ignore]
		public BitmapImage PVP_wave
		{
			get;
			set;
		}

		public string CODE { get; set; } = "";


		public string NOTE { get; set; } = "";

		public int Condition
		{
			get;
			set;
		}

		public int UpdateTime
		{
			get;
			set;
		}

		public int Device
		{
			get;
			set;
		}

		public long Date
		{
			get;
			set;
		}

		public string BPM
		{
			get;
			set;
		}

		public int AwakeTime
		{
			get;
			set;
		}

		public int AsleepTime
		{
			get;
			set;
		}

		public int Interval1
		{
			get;
			set;
		}

		public int Interval2
		{
			get;
			set;
		}

		public int Interval1C
		{
			get;
			set;
		}

		public int Interval2C
		{
			get;
			set;
		}

		public int Option
		{
			get;
			set;
		}

		[Column("Spare2")]
		public string PeriodAwakeAsleepTime
		{
			get;
			set;
		}

		[Column("Spare5")]
		public string Spare5
		{
			get;
			set;
		}

		[Column("Spare6")]
		public string Spare6
		{
			get;
			set;
		}

		[Column("Spare7")]
		public string Spare7
		{
			get;
			set;
		}

		[Column("Spare8")]
		public string Spare8
		{
			get;
			set;
		}

		[Column("Spare9")]
		public string Spare9
		{
			get;
			set;
		}

		[Column("Spare10")]
		public string Spare10
		{
			get;
			set;
		}

		[Column("Spare11")]
		public string Spare11
		{
			get;
			set;
		}

		[Column("Spare12")]
		public string Spare12
		{
			get;
			set;
		}

		[Column("Spare13")]
		public string Spare13
		{
			get;
			set;
		}

		[Column("Spare14")]
		public string Spare14
		{
			get;
			set;
		}

		[Column("Spare15")]
		public string Spare15
		{
			get;
			set;
		}

		[Column("Spare16")]
		public string Spare16
		{
			get;
			set;
		}

		[Column("Spare17")]
		public string Spare17
		{
			get;
			set;
		}

		[Column("Spare18")]
		public string Spare18
		{
			get;
			set;
		}

		[Column("Spare19")]
		public string Spare19
		{
			get;
			set;
		}

		/// <summary>
		/// OtherMessage is read from and written to the Spare20 column.
		/// </summary>
		[Column("Spare20")]
		public string OtherMessage
		{
			get;
			set;
		}

		/// <summary>
		/// The name lookup is case-sensitive: this["SYS"] returns a boxed int, an unknown name
		/// throws a NullReferenceException, and setting a value of the wrong type throws an
		/// ArgumentException.
		/// </summary>
		[Ignore]
		public object this[string propertyName]
		{
			get
			{
				return GetType().GetProperty(propertyName).GetValue(this, null);
			}
			set
			{
				GetType().GetProperty(propertyName).SetValue(this, value, null);
			}
		}

		/// <summary>
		/// The auto-property setters here never call OnPropertyChanged, so bound views are not
		/// notified of changes unless OnPropertyChanged is called.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}
}
