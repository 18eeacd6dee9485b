/*
 * Turns a list of measurement rows into a report page and exports it as a PDF (HTML templates
 * rendered with TuesPechkin) or as an XLSX file (an EPPlus template). Reload must run before
 * either export: it writes the rows' Exclude flags back, keeps the included rows, and sets the
 * patient, thresholds, Column, Options, hide flags and footer data that both exports read. Init
 * registers the two exports as Messenger handlers. Each export saves settings, fills the shared
 * placeholder dictionary, and swaps {@key@} tokens through ReplaceString and App.FR.ReplaceAll.
 * For the PDF, GetTableBody cuts the rows into pages of Column blocks of 35 rows, and the document
 * is rendered twice: once with a normal header and once with patient fields shown as "--".
 */
using GalaSoft.MvvmLight.Messaging;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TuesPechkin;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Models.Report;
using BriveLix.Properties;
using BriveLix.Services.Report;
using BriveLix.ViewModels.Converter;
using static BriveLix.Views.Customization;
using BriveLix.Windows;
using MessageBox = BriveLix.Windows.MessageBox;

namespace BriveLix.Pages
{
	public partial class Report_Type2 : Page, IReportPage, INotifyPropertyChanged
	{
		/// <summary>
		/// Bindable holder for the averages shown in the average row and in the placeholder
		/// dictionary. Each setter raises PropertyChanged only when the value actually changes.
		/// CalcAverage fills SYS, DIA, HR, OPP, MAP and PP, and GetTableBody and DicInit read them.
		/// </summary>
		public class Class_AverageBox : INotifyPropertyChanged
		{
			private bool _withoutFirstX;

			private double _sys;

			private double _dia;

			private double _hr;

			private double _map;

			private double _opp;

			private double _pp;

			private double _afib;

			private double _csys;

			private double _cdia;

			private double _cpp;

			public bool WithoutFirstX
			{
				get => _withoutFirstX;
				set
				{
					if (_withoutFirstX != value)
					{
						_withoutFirstX = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(WithoutFirstX)));
					}
				}
			}

			public double SYS
			{
				get => _sys;
				set
				{
					if (_sys != value)
					{
						_sys = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(SYS)));
					}
				}
			}

			public double DIA
			{
				get => _dia;
				set
				{
					if (_dia != value)
					{
						_dia = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(DIA)));
					}
				}
			}

			public double HR
			{
				get => _hr;
				set
				{
					if (_hr != value)
					{
						_hr = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(HR)));
					}
				}
			}

			public double MAP
			{
				get => _map;
				set
				{
					if (_map != value)
					{
						_map = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(MAP)));
					}
				}
			}

			public double OPP
			{
				get => _opp;
				set
				{
					if (_opp != value)
					{
						_opp = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(OPP)));
					}
				}
			}

			public double PP
			{
				get => _pp;
				set
				{
					if (_pp != value)
					{
						_pp = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(PP)));
					}
				}
			}

			public double AFIB
			{
				get => _afib;
				set
				{
					if (_afib != value)
					{
						_afib = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(AFIB)));
					}
				}
			}

			public double CSYS
			{
				get => _csys;
				set
				{
					if (_csys != value)
					{
						_csys = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(CSYS)));
					}
				}
			}

			public double CDIA
			{
				get => _cdia;
				set
				{
					if (_cdia != value)
					{
						_cdia = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(CDIA)));
					}
				}
			}

			public double CPP
			{
				get => _cpp;
				set
				{
					if (_cpp != value)
					{
						_cpp = value;
						OnPropertyChanged(new PropertyChangedEventArgs(nameof(CPP)));
					}
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			/// <summary>
			/// Copies the handler to a local before the null check, so a subscriber removed between
			/// the check and the call cannot turn it null.
			/// </summary>
			protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
			{
				PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
				if (propertyChanged != null)
				{
					propertyChanged(this, eventArgs);
				}
			}
		}

		/// <summary>
		/// Patient of the first included row, or null after a Reload with no rows. Both exports
		/// return early unless some row has SYS above 0. That means Datas is non-empty, so Reload
		/// has set this field.
		/// </summary>
		private Patient patient;

		private List<Data> _datas;

		/// <summary>
		/// Starts as an empty instance and is replaced in Reload by the database match for the
		/// patient's physician, which can be null. DicInit catches the resulting
		/// NullReferenceException and writes a blank instead.
		/// </summary>
		private Physician Physician = new Physician();

		/// <summary>
		/// Option value built from all included rows. Reload and SaveData test its AFIB flag to
		/// decide whether the AFIB choice is offered and saved.
		/// </summary>
		private Option _options;

		private Class_AverageBox _averageBox = new Class_AverageBox();

		/// <summary>
		/// Supplies the Messenger tokens and the patient id, physician id, hospital, logo and
		/// output folder bound to the page. Init must create it before registering handlers,
		/// because the tokens are read from it.
		/// </summary>
		private Property _customization;

		/// <summary>
		/// Choices for the systolic threshold picker, in steps of 5 from 95 to 150. SYS itself is
		/// not checked against this list.
		/// </summary>
		private List<int> _sysListItemSource = new List<int> { 95, 100, 105, 110, 115, 120, 125, 130, 135, 140, 145, 150 };

		/// <summary>
		/// Choices for the diastolic threshold picker, in steps of 5 from 55 to 90.
		/// </summary>
		private List<int> _diaListItemSource = new List<int> { 55, 60, 65, 70, 75, 80, 85, 90 };

		/// <summary>
		/// Threshold at or above which systolic values get the text-danger class. SaveData stores
		/// it back into the patient row.
		/// </summary>
		private int _sys;

		private int _dia;

		private bool _hideErrorIsChecked;

		private bool _hideAfibIsChecked;

		private bool _hideAfibIsEnable;

		private bool _hideOppEnable;

		private bool _hideMapEnable;

		private bool _hideMapOffice;

		/// <summary>
		/// Number of side-by-side row blocks per PDF page, taken from Reload's first extra
		/// argument. It also picks the page template HtmlTemplate_Office_{Column}C.html and decides
		/// where the average row goes.
		/// </summary>
		private int Column = 1;

		private readonly Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// One builder shared by GetTableBody and ReplaceString, and each clears it on entry.
		/// Neither may be called while the other is still building, or the partial text is lost.
		/// </summary>
		private readonly StringBuilder sb = new StringBuilder();

		/// <summary>
		/// Device id, firmware, serial, options and model, filled in Reload and written into the
		/// page template's footer by ReplaceFooterInfo.
		/// </summary>
		private PdfFooterSupportInfo pdfFooterSupport = new PdfFooterSupportInfo();

		/// <summary>
		/// Equals on List compares references, so assigning a new list with the same rows still
		/// raises PropertyChanged.
		/// </summary>
		public List<Data> Datas
		{
			get => _datas;
			set
			{
				if (!Equals(Datas, value))
				{
					_datas = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(Datas)));
				}
			}
		}

		public Option Options
		{
			get => _options;
			set
			{
				if (_options != value)
				{
					_options = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(Options)));
				}
			}
		}

		public Class_AverageBox AverageBox
		{
			get => _averageBox;
			set
			{
				if (!Equals(_averageBox, value))
				{
					_averageBox = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(AverageBox)));
				}
			}
		}

		public Property Customization
		{
			get => _customization;
			set
			{
				if (!Equals(_customization, value))
				{
					_customization = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(Customization)));
				}
			}
		}

		public List<int> SYSList_ItemSource
		{
			get => _sysListItemSource;
			set
			{
				if (!Equals(SYSList_ItemSource, value))
				{
					_sysListItemSource = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(SYSList_ItemSource)));
				}
			}
		}

		public List<int> DIAList_ItemSource
		{
			get => _diaListItemSource;
			set
			{
				if (!Equals(DIAList_ItemSource, value))
				{
					_diaListItemSource = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(DIAList_ItemSource)));
				}
			}
		}

		public int SYS
		{
			get => _sys;
			set
			{
				if (_sys != value)
				{
					_sys = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(SYS)));
				}
			}
		}

		public int DIA
		{
			get => _dia;
			set
			{
				if (_dia != value)
				{
					_dia = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(DIA)));
				}
			}
		}

		public bool HideError_IsChecked
		{
			get => _hideErrorIsChecked;
			set
			{
				if (_hideErrorIsChecked != value)
				{
					_hideErrorIsChecked = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(HideError_IsChecked)));
				}
			}
		}

		public bool HideAFIB_IsChecked
		{
			get => _hideAfibIsChecked;
			set
			{
				if (_hideAfibIsChecked != value)
				{
					_hideAfibIsChecked = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(HideAFIB_IsChecked)));
				}
			}
		}

		public bool HideAFIB_IsEnable
		{
			get => _hideAfibIsEnable;
			set
			{
				if (_hideAfibIsEnable != value)
				{
					_hideAfibIsEnable = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(HideAFIB_IsEnable)));
				}
			}
		}

		public bool HideOPP_Enable
		{
			get => _hideOppEnable;
			set
			{
				if (_hideOppEnable != value)
				{
					_hideOppEnable = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(HideOPP_Enable)));
				}
			}
		}

		private bool _hideOppOffice;

		public bool HideOPPOffice
		{
			get => _hideOppOffice;
			set
			{
				if (_hideOppOffice != value)
				{
					_hideOppOffice = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(HideOPPOffice)));
				}
			}
		}

		public bool HideMAP_Enable
		{
			get => _hideMapEnable;
			set
			{
				if (_hideMapEnable != value)
				{
					_hideMapEnable = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(HideMAP_Enable)));
				}
			}
		}

		public bool HideMAPOffice
		{
			get => _hideMapOffice;
			set
			{
				if (_hideMapOffice != value)
				{
					_hideMapOffice = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(HideMAPOffice)));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// DataContext is the page itself, so XAML bindings resolve against the properties declared
		/// here.
		/// </summary>
		public Report_Type2()
		{
			InitializeComponent();
			DataContext = this;
			Init();
		}

		/// <summary>
		/// Init must run once, after InitializeComponent. The folder lookup here sees an empty
		/// Customizedfolder, so it takes the saved setting or the default.
		/// </summary>
		private void Init()
		{
			Customization = new Property();
			Extension.EventRegister(Messenger.Default, this, Customization.GeneratePDFToken, (object message) => GeneratePDF(), true);
			Extension.EventRegister(Messenger.Default, this, Customization.GenerateXLSXToken, (object message) => GenerateXLSX(), true);
			CustomPathOnText();
		}

		/// <summary>
		/// Requires Additional[0] to be the int column count; otherwise it throws ArgumentException
		/// before any state changes. It then writes Exclude flags to the database, keeps the
		/// included rows, and loads thresholds, options, hide flags, physician and footer details
		/// from them. With an empty result only patient is reset.
		/// </summary>
		public void Reload(List<Data> Datas, params object[] Additional)
		{
			if (Additional.Length == 0 || !(Additional[0] is int column))
			{
				throw new ArgumentException($"{"Additional"}[0] should be {typeof(int)}");
			}
			Column = column;
			// Each row with a patient is re-read by ID, and only its Exclude flag is copied before
			// InsertOrReplace, so other fields changed in memory are not written. All updates run
			// in one transaction. First throws when no stored row has that ID.
			App.DataBase.CN.RunInTransaction(delegate
			{
				Datas.ForEach(delegate (Data x)
				{
					if (x.Patient != null)
					{
						Data val = App.DataBase.CN.Table<Data>().First((Data y) => y.ID == x.ID);
						val.Exclude = x.Exclude;
						App.DataBase.CN.InsertOrReplace(val);
					}
				});
			});
			// The parameter hides the property: this line narrows the parameter, and the next one
			// publishes the result through the property setter. Rows without a patient are dropped
			// here as well as skipped in the write-back.
			Datas = Datas.Where((Data x) => x.Patient != null && !x.Exclude).ToList();
			this.Datas = Datas;
			// With no rows left, the patient is cleared; thresholds and settings keep their earlier
			// values.
			if (Datas.Count == 0)
			{
				patient = null;
				return;
			}
			patient = Datas[0].Patient;
			// A stored threshold of 0 means none was set, so 140 and 90 are used instead. For
			// example, patient SYS 0 and DIA 85 give SYS 140 and DIA 85.
			SYS = ((patient.SYS == 0) ? 140 : patient.SYS);
			DIA = ((patient.DIA == 0) ? 90 : patient.DIA);
			// Settings are reloaded before the hide flags, hospital, logo and folder are read from
			// them.
			App.SettingsReload();
			// Merges the Option of every included row into one value, whose AFIB flag decides the
			// AFIB controls.
			Options = (Option)Datas.Or((Data x) => x.Option);
			HideAFIB_IsEnable = Options.HasFlag(Option.AFIB);
			// Without the AFIB flag the checkbox is disabled and forced on, so AFIB columns stay
			// hidden. With the flag, the saved preference applies.
			HideAFIB_IsChecked = !HideAFIB_IsEnable || App.Settings.Report.HideAFIB;
			HideOPPOffice = App.Settings.Report.HideOPPOffice;
			HideMAPOffice = App.Settings.Report.HideMAPOffice;
			// FirstOrDefault yields null when no physician row has the patient's physician id. The
			// ?. below then leaves Customization.Physician null.
			Physician = App.DataBase.CN.Table<Physician>().Where((Physician x) => x.ID == patient.Physician).FirstOrDefault();
			Customization.PatientID = patient.ID;
			Customization.Physician = Physician?.ID;
			Customization.CentreHospital = App.Settings.Report.Hospital;
			Customization.CustomizedLogo = App.Settings.Report.LogoPath;
			// Footer details come from the last included row, while the device model and the
			// header device texts use the first row.
			pdfFooterSupport.PdfTitle_DeviceID = Datas.Last().DeviceID;
			pdfFooterSupport.PdfTitle_DeviceFW = Datas.Last().DeviceFwVersion;
			pdfFooterSupport.PdfTitle_DeviceSN = Datas.Last().DeviceSN;
			pdfFooterSupport.Options = Datas.Last().Option;
			// Needs the Datas property already assigned, since it reads Datas[0].
			DefinePdfTitleDeviceMode();
			// Init has already filled Customization.Customizedfolder, so this call copies it back
			// into the settings instead of reading them.
			CustomPathOnText();
		}

		/// <summary>
		/// Acts only for Office_II rows: it looks up the model from the device id, then the model
		/// name from the model. For any other device, pdfFooterSupport keeps whatever model it held
		/// before.
		/// </summary>
		private void DefinePdfTitleDeviceMode()
		{
			int device = Datas[0].Device;
			if (device != (int)ConnectionHelper.DeviceEnum.Office_II)
			{
				return;
			}
			pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[device];
			pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
		}

		/// <summary>
		/// Folder precedence: a value already in Customization wins and is copied into the
		/// settings; otherwise the saved setting is used; otherwise BasePath\Report. For example,
		/// the first call with an empty setting yields BasePath\Report.
		/// </summary>
		private void CustomPathOnText()
		{
			string path = Path.Combine(App.BasePath, "Report");
			string text = App.Settings.Report.CustomizeFolderPathjs;
			if (string.IsNullOrEmpty(Customization.Customizedfolder))
			{
				if (string.IsNullOrEmpty(text))
				{
					Customization.Customizedfolder = path;
					return;
				}
				Customization.Customizedfolder = text;
			}
			else
			{
				App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
			}
		}

		/// <summary>
		/// Averages each measure over the given rows, leaving out the first row when asked and
		/// ignoring values of 0 or below. An empty set averages to null, which becomes 0. For
		/// example, SYS 150, 120, 130 gives 125 without the first row and 133.33 with it. OPP comes
		/// from the MAP field and MAP from MAPbySWformula, matching the row columns.
		/// </summary>
		public void CalcAverage(List<Data> Datas, bool WithoutFirstData)
		{
			AverageBox.SYS = Datas.Skip(WithoutFirstData ? 1 : 0).Select((Data x) => (double?)x.SYS).Where((double? x) => x > 0.0).Average().GetValueOrDefault();
			AverageBox.DIA = Datas.Skip(WithoutFirstData ? 1 : 0).Select((Data x) => (double?)x.DIA).Where((double? x) => x > 0.0).Average().GetValueOrDefault();
			AverageBox.HR = Datas.Skip(WithoutFirstData ? 1 : 0).Select((Data x) => (double?)x.HR).Where((double? x) => x > 0.0).Average().GetValueOrDefault();
			AverageBox.OPP = Datas.Skip(WithoutFirstData ? 1 : 0).Select((Data x) => (double?)x.MAP).Where((double? x) => x > 0.0).Average().GetValueOrDefault();
			AverageBox.MAP = Datas.Skip(WithoutFirstData ? 1 : 0).Select((Data x) => (double?)x.MAPbySWformula).Where((double? x) => x > 0.0).Average().GetValueOrDefault();
			AverageBox.PP = Datas.Skip(WithoutFirstData ? 1 : 0).Select((Data x) => (double?)x.PP).Where((double? x) => x > 0.0).Average().GetValueOrDefault();
		}

		/// <summary>
		/// Runs at the start of each export, so the stored thresholds and report settings match
		/// what is printed.
		/// </summary>
		private void SaveData()
		{
			if (patient != null)
			{
				patient.SYS = SYS;
				patient.DIA = DIA;
				App.DataBase.CN.InsertOrReplace(patient);
			}
			// HideAFIB is stored only when the rows carry the AFIB flag. Otherwise Reload forced
			// the checkbox on, and saving it would replace the user's stored choice.
			if (Options.HasFlag(Option.AFIB))
			{
				App.Settings.Report.HideAFIB = HideAFIB_IsChecked;
			}
			App.Settings.Report.HideOPPOffice = HideOPPOffice;
			App.Settings.Report.HideMAPOffice = HideMAPOffice;
			App.Settings.Report.HideErrorMessage = HideError_IsChecked;
			App.Settings.Report.Hospital = Customization.CentreHospital;
			App.Settings.Report.LogoPath = Customization.CustomizedLogo;
			App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
			App.SettingsSave();
		}

		/// <summary>
		/// Builds the page HTML, converts it to PDF and writes the named file. Unless the anonymous
		/// file name comes back as "OV5", it then writes a second PDF whose header shows patient
		/// fields as "--". SaveData runs first, even when the export stops for lack of valid rows.
		/// </summary>
		private async void GeneratePDF()
		{
			string html_Home;
			string html_RowData;
			SaveData();
			// Stops when no row has SYS above 0. This also guarantees that Datas[0] and patient
			// exist for the steps below.
			if (Datas.Count((Data x) => x.SYS > 0) == 0)
			{
				MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
				return;
			}
			Cursor = Cursors.Wait;
			// Yields to the UI thread briefly so the wait cursor can appear before the long
			// synchronous work starts.
			await Task.Delay(20);
			StringBuilder sb = new StringBuilder();
			Assembly asm = Assembly.GetEntryAssembly();
			string Html_bootstrap = "";
			string Html_style = "";
			string Html_header = "";
			string TableTemplate_Row = "";
			string Html_headerAnonymous = "";
			// Resource names are the entry assembly name, with spaces replaced by underscores,
			// plus the dotted folder path. A missing resource yields a null stream, and the
			// StreamReader constructor then throws.
			using (StreamReader streamReader = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.bootstrap.min.css"), Encoding.UTF8))
			{
				Html_bootstrap = streamReader.ReadToEnd();
			}
			using (StreamReader streamReader = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.style.css"), Encoding.UTF8))
			{
				Html_style = streamReader.ReadToEnd();
			}
			using (StreamReader streamReader = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
			{
				Html_header = streamReader.ReadToEnd();
			}
			// The page template is chosen by Column: Column 2 loads HtmlTemplate_Office_2C.html.
			// That template must hold the tokens {@HtmlPart_Column0@} and {@HtmlPart_Column1@}.
			using (StreamReader streamReader = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + $".HtmlTemplate.Type2.HtmlTemplate_Office_{Column}C.html"), Encoding.UTF8))
			{
				html_Home = streamReader.ReadToEnd();
			}
			using (StreamReader streamReader = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type2.HtmlPart_Row.hp"), Encoding.UTF8))
			{
				TableTemplate_Row = streamReader.ReadToEnd();
			}
			using (StreamReader streamReader = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type2.HtmlPart_RowData.hp"), Encoding.UTF8))
			{
				html_RowData = streamReader.ReadToEnd();
			}
			// The class tokens must become d-none before GetTableBody runs. GetTableBody replaces
			// any remaining {@AFIB_Class@}, {@OPP_Class@} or {@MAP_Class@} with an empty class,
			// which would keep the column visible.
			if (HideAFIB_IsChecked)
			{
				html_Home = html_Home.Replace("{@AFIB_Class@}", "d-none");
				TableTemplate_Row = TableTemplate_Row.Replace("{@AFIB_Class@}", "d-none");
				html_RowData = html_RowData.Replace("{@AFIB_Class@}", "d-none");
			}
			if (HideOPPOffice)
			{
				html_Home = html_Home.Replace("{@OPP_Class@}", "d-none");
				TableTemplate_Row = TableTemplate_Row.Replace("{@OPP_Class@}", "d-none");
				html_RowData = html_RowData.Replace("{@OPP_Class@}", "d-none");
			}
			if (HideMAPOffice)
			{
				html_Home = html_Home.Replace("{@MAP_Class@}", "d-none");
				TableTemplate_Row = TableTemplate_Row.Replace("{@MAP_Class@}", "d-none");
				html_RowData = html_RowData.Replace("{@MAP_Class@}", "d-none");
			}
			// In multi-column layouts the CBP cells are hidden in both row templates.
			if (Column > 1)
			{
				TableTemplate_Row = TableTemplate_Row.Replace("{@CBP_Class@}", "d-none");
				html_RowData = html_RowData.Replace("{@CBP_Class@}", "d-none");
			}
			Cursor = Cursors.Wait;
			// DicInit refreshes patient, physician and average values. This also undoes the "--"
			// entries left by an earlier anonymous header.
			DicInit();
			// App.FR.ReplaceAll runs before ReplaceString here. ReplaceString copies any token it
			// does not know through unchanged, so tokens left for later steps survive.
			html_Home = App.FR.ReplaceAll(html_Home);
			Html_header = App.FR.ReplaceAll(Html_header);
			html_RowData = App.FR.ReplaceAll(html_RowData);
			// Device name and messages follow the first row's device. Devices other than Office_II
			// and TalleTixHome leave these tokens in place.
			Html_header = ReplaceDeviceInfo(Html_header, Datas[0].Device);
			Html_header = ReplaceString(Html_header);
			html_Home = ReplaceString(html_Home);
			html_RowData = ReplaceString(html_RowData);
			// The logo resource and the stylesheets are inserted after ReplaceString, so their
			// text is never scanned for placeholders.
			html_Home = html_Home.Replace("{@Miretix_Logo@}", Properties.Resources.Logo);
			html_Home = pdfFooterSupport.ReplaceFooterInfo(html_Home);
			Html_header = Html_header.Replace("{$bootstrap$}", Html_bootstrap);
			html_Home = html_Home.Replace("{$bootstrap$}", Html_bootstrap);
			Html_header = Html_header.Replace("{$style$}", Html_style);
			html_Home = html_Home.Replace("{$style$}", Html_style);
			// This local builder hides the sb field of the same name. GetTableBody fills the
			// field, not this one.
			sb.Clear();
			// Each array is one page, and each element holds the rows of one column block.
			List<string[]> Data_PagesString = GetTableBody(TableTemplate_Row, Column);
			List<string> Page = new List<string>();
			// For each page, every {@HtmlPart_Columni@} token receives the row-data wrapper with
			// block i inside. A null block leaves the wrapper empty, because String.Replace treats
			// a null replacement as empty.
			Data_PagesString.ForEach(delegate (string[] x)
			{
				string item = html_Home;
				for (int i = 0; i < x.Length; i++)
				{
					item = item.Replace($"{{@HtmlPart_Column{i}@}}", html_RowData.Replace("{!HtmlPart_Row!}", x[i]));
				}
				Page.Add(item);
			});
			// The header HTML goes to a uniquely named temp file because HeaderSettings takes a
			// URL. The finally block deletes that file whether or not Convert throws.
			IConverter converter = new StandardConverter(new PdfToolset(new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));
			string headerPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
			File.WriteAllText(headerPath, Html_header);
			HeaderSettings headerSettings = new HeaderSettings
			{
				HtmlUrl = headerPath
			};
			// A4 with zero side margins. The 3.5 cm top margin leaves room for the header file,
			// and 0.9 cm at the bottom holds the localized footer.
			HtmlToPdfDocument document = new HtmlToPdfDocument
			{
				GlobalSettings =
				{
					DPI = 300,
					ImageDPI = 600,
					ProduceOutline = true,
					ColorMode = GlobalSettings.DocumentColorMode.Color,
					DocumentTitle = "TalleTix Analyzer Report",
					PaperSize = PaperKind.A4,
					Margins = new MarginSettings
					{
						Top = 3.5,
						Bottom = 0.9,
						Left = 0.0,
						Right = 0.0,
						Unit = Unit.Centimeters
					}
				}
			};
			// Each page string becomes its own object with the same header and footer, loaded at a
			// zoom of 4/3.
			Page.ForEach(delegate (string x)
			{
				document.Objects.Add(new ObjectSettings
				{
					LoadSettings = new LoadSettings
					{
						ZoomFactor = 4.0 / 3.0
					},
					HtmlText = x,
					HeaderSettings = headerSettings,
					FooterSettings = new FooterSettings
					{
						CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer")
					}
				});
			});
			byte[] result;
			try
			{
				result = converter.Convert(document);
			}
			finally
			{
				File.Delete(headerPath);
			}
			// Creates the patient's report folder before writing. Directory.CreateDirectory does
			// nothing when the folder already exists.
			string folder = Path.Combine(Path.Combine(App.BasePath, "Report"), patient.ID);
			Directory.CreateDirectory(folder);
			string filepath = Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.pdf, patient);
			File.WriteAllBytes(filepath, result);
			Cursor = null;
			// When GenerateAnonymFile returns "OV5", a message is shown and neither the anonymous
			// copy nor the open-folder prompt follows. The named PDF has already been written by
			// then.
			string filepathAnonymous = Tools.GenerateAnonymFile(FileFormat.pdf, patient);
			if (filepathAnonymous.Equals("OV5"))
			{
				MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>(" PDFOccopied"));
			}
			else
			{
				// The header is read again from the resource because the earlier copy already has
				// patient values filled in.
				using (StreamReader streamReader = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
				{
					Html_headerAnonymous = streamReader.ReadToEnd();
				}
				// Puts "--" for patient and physician fields into the shared dictionary, where
				// they stay. The next export calls DicInit first and restores the real values.
				DicInitForTitle(result: false);
				Html_headerAnonymous = App.FR.ReplaceAll(Html_headerAnonymous);
				Html_headerAnonymous = ReplaceDeviceInfo(Html_headerAnonymous, Datas[0].Device);
				Html_headerAnonymous = ReplaceString(Html_headerAnonymous);
				Html_headerAnonymous = Html_headerAnonymous.Replace("{$bootstrap$}", Html_bootstrap);
				Html_headerAnonymous = Html_headerAnonymous.Replace("{$style$}", Html_style);
				// Same settings and page bodies as the first document; only the header file
				// differs.
				IConverter converterAnonymous = new StandardConverter(new PdfToolset(new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));
				string headerPathAnonymous = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
				File.WriteAllText(headerPathAnonymous, Html_headerAnonymous);
				HeaderSettings headerSettingsAnonymous = new HeaderSettings
				{
					HtmlUrl = headerPathAnonymous
				};
				HtmlToPdfDocument documentAnonymous = new HtmlToPdfDocument
				{
					GlobalSettings =
					{
						DPI = 300,
						ImageDPI = 600,
						ProduceOutline = true,
						ColorMode = GlobalSettings.DocumentColorMode.Color,
						DocumentTitle = "TalleTix Analyzer Report",
						PaperSize = PaperKind.A4,
						Margins = new MarginSettings
						{
							Top = 3.5,
							Bottom = 0.9,
							Left = 0.0,
							Right = 0.0,
							Unit = Unit.Centimeters
						}
					}
				};
				Page.ForEach(delegate (string x)
				{
					documentAnonymous.Objects.Add(new ObjectSettings
					{
						LoadSettings = new LoadSettings
						{
							ZoomFactor = 4.0 / 3.0
						},
						HtmlText = x,
						HeaderSettings = headerSettingsAnonymous,
						FooterSettings = new FooterSettings
						{
							CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer")
						}
					});
				});
				byte[] resultAnonymous;
				try
				{
					resultAnonymous = converterAnonymous.Convert(documentAnonymous);
				}
				finally
				{
					File.Delete(headerPathAnonymous);
				}
				File.WriteAllBytes(filepathAnonymous, resultAnonymous);
				Cursor = null;
				// Offers to open the folder of the named PDF, not of the anonymous copy.
				PrivateFunction.Report.AskOpenfolder(filepath);
			}
		}

		/// <summary>
		/// Fills the embedded Excel template in four passes: placeholders in plain cells, merged
		/// ranges including the logo, one row per measurement, then number formats and column
		/// widths. Everything runs synchronously on the UI thread.
		/// </summary>
		private void GenerateXLSX()
		{
			SaveData();
			if (Datas.Count((Data x) => x.SYS > 0) == 0)
			{
				MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
				return;
			}
			Cursor = Cursors.Wait;
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			// EPPlus loads the template stream, and Save writes the result to the file stream.
			// FileMode.Create replaces any existing file with the same name.
			Stream inputStream = entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Type2.Template.xlsx");
			DicInit();
			string excelpath = Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.xlsx, patient);
			using (FileStream fileStream = new FileStream(excelpath, FileMode.Create))
			{
				using (ExcelPackage excelPackage = new ExcelPackage(fileStream, inputStream))
				{
					// The template must contain a worksheet named "Report", whose used range
					// drives the cell scan below.
					ExcelWorksheet sheet = excelPackage.Workbook.Worksheets["Report"];
					ExcelAddressBase dimension = sheet.Dimension;
					for (int row = dimension.Start.Row; row <= dimension.End.Row; row++)
					{
						for (int col = dimension.Start.Column; col <= dimension.End.Column; col++)
						{
							// Merged cells are skipped here and handled once per range in the
							// MergedCells loop.
							if (sheet.Cells[row, col].Merge)
							{
								continue;
							}
							string text = PrivateFunction.Report.GetRangeText(sheet.Cells[row, col]);
							if (string.IsNullOrEmpty(text))
							{
								continue;
							}
							// Here ReplaceString runs before App.FR.ReplaceAll, the reverse of the
							// PDF path. The AFIB test looks at the original text, so a cell
							// holding "{@AFIB@}" is blanked when AFIB is hidden.
							sheet.Cells[row, col].Value = App.FR.ReplaceAll(ReplaceString(text));
							if (HideAFIB_IsChecked && text.ToLower().Contains("afib"))
							{
								sheet.Cells[row, col].Value = "";
							}
						}
					}
					foreach (string item in sheet.MergedCells)
					{
						string rangeText = PrivateFunction.Report.GetRangeText(sheet.Cells[item]);
						if (string.IsNullOrEmpty(rangeText))
						{
							continue;
						}
						// The logo range gets a picture anchored at its top-left cell; EPPlus
						// positions are zero-based, hence the -1. The picture is scaled so its
						// longer side is 170 px, so 340×170 becomes 170×85. A missing file or a
						// failed load leaves no picture, and the token text is cleared either way.
						if (rangeText == "{@Logo@}")
						{
							if (string.IsNullOrWhiteSpace(App.Settings.Report.LogoPath) || !File.Exists(App.Settings.Report.LogoPath))
							{
								sheet.Cells[item].Value = "";
							}
							else
							{
								try
								{
									System.Drawing.Image image = System.Drawing.Image.FromFile(App.Settings.Report.LogoPath);
									ExcelPicture excelPicture = sheet.Drawings.AddPicture("Logo", image);
									excelPicture.SetPosition(sheet.Cells[item].Start.Row - 1, 0, sheet.Cells[item].Start.Column - 1, 0);
									double scale = 170.0 / Math.Max(image.Width, image.Height);
									excelPicture.SetSize((int)(image.Width * scale), (int)(image.Height * scale));
								}
								catch
								{
									sheet.Cells[item].Value = "";
								}
							}
							sheet.Cells[item].Value = "";
						}
						else
						{
							sheet.Cells[item].Value = App.FR.ReplaceAll(ReplaceString(rangeText));
						}
					}
					// Same filter as GetTableBody: with HideErrorMessage on, rows with SYS of 0 or
					// below are dropped unless their Condition is 5.
					List<Data> list = Datas.Where((Data x) => !(App.Settings.Report.HideErrorMessage && x.SYS <= 0) || x.Condition == 5).ToList();
					// The loop counts from 14 but writes to row i+1, so three rows land in rows
					// 15, 16 and 17.
					int startIndex = 14;
					for (int i = startIndex; i <= list.Count + startIndex - 1; i++)
					{
						Data data = list[i - startIndex];
						// Rows whose Date equals this sentinel show "---" for date and time. Other
						// rows put the same local DateTime in both columns, and the formats set
						// below make one show the date and the other the time.
						if (data.Date == -62135596800L)
						{
							sheet.SetValue(i + 1, 1, "---");
							sheet.SetValue(i + 1, 2, "---");
						}
						else
						{
							sheet.SetValue(i + 1, 1, DateTimeOffset.FromUnixTimeSeconds(data.Date).ToLocalTime().DateTime);
							sheet.SetValue(i + 1, 2, DateTimeOffset.FromUnixTimeSeconds(data.Date).ToLocalTime().DateTime);
						}
						// Zero values are written as an empty string so the cell shows blank
						// instead of 0.
						sheet.SetValue(i + 1, 3, (data.SYS == 0) ? "" : (object)data.SYS);
						sheet.SetValue(i + 1, 4, (data.DIA == 0) ? "" : (object)data.DIA);
						sheet.SetValue(i + 1, 5, (data.HR == 0) ? "" : (object)data.HR);
						if (HideOPPOffice)
						{
							sheet.SetValue(i, 6, "");
						}
						else
						{
							sheet.SetValue(i + 1, 6, (data.MAP == 0) ? "" : (object)data.MAP);
						}
						if (HideMAPOffice)
						{
							sheet.SetValue(i, 7, "");
						}
						else
						{
							sheet.SetValue(i + 1, 7, (data.MAPbySWformula == 0) ? "" : (object)data.MAPbySWformula);
						}
						sheet.SetValue(i + 1, 8, (data.PP == 0) ? "" : (object)data.PP);
						sheet.SetValue(i + 1, 9, (data.CSYS == 0) ? "" : (object)data.CSYS);
						sheet.SetValue(i + 1, 10, (data.CDIA == 0) ? "" : (object)data.CDIA);
						sheet.SetValue(i + 1, 11, (data.CPP == 0) ? "" : (object)data.CPP);
						// With AFIB hidden, column 12 is not written for the row, and only the
						// code goes to column 13.
						if (HideAFIB_IsChecked)
						{
							sheet.SetValue(i + 1, 13, data.CODE);
						}
						else
						{
							sheet.SetValue(i + 1, 12, (data.AFIB == 1) ? "★" : "");
							sheet.SetValue(i + 1, 13, data.CODE);
						}
						sheet.SetValue(i + 1, 14, ((int)data.Posture == 0) ? "" : (object)data.Posture);
					}
					// The date and time formats cover rows 2 to 400; rows beyond 400 keep the
					// template's formatting.
					sheet.Cells["A2:A400"].Style.Numberformat.Format = App.Settings.General.DateFormat;
					sheet.Cells["B2:B400"].Style.Numberformat.Format = App.Settings.General.TimeFormat;
					if (HideAFIB_IsChecked)
					{
						sheet.SetValue(startIndex, 13, sheet.GetValue(startIndex, 13));
						sheet.SetValue(startIndex, 15, null);
					}
					// Autofits over the final used range after every value is written, then turns
					// off page layout view before saving.
					sheet.Cells[sheet.Dimension.Address].AutoFitColumns();
					sheet.View.PageLayoutView = false;
					excelPackage.Save();
				}
			}
			Cursor = null;
			PrivateFunction.Report.AskOpenfolder(excelpath);
		}

		/// <summary>
		/// Cuts the rows into pages, each a string[Column] whose elements hold up to 35 rows
		/// (ItemCount_FirstPage_OneRow on page one). With Column 2 the average and note rows open
		/// page one and count as 2. For 100 rows, 33 rows fill firstPage[0], 35 fill firstPage[1],
		/// and the last 32 form a second page. With Column 1 the average is appended after the rows
		/// instead. Page one is always at index 0.
		/// </summary>
		private List<string[]> GetTableBody(string TableTemplate, int Column, int ItemCount_FirstPage_OneRow = -1)
		{
			sb.Clear();
			List<string[]> list = new List<string[]>();
			int itemCount_OtherPage_OneRow = 35;
			int itemcount_OtherpageTemp = 0;
			if (ItemCount_FirstPage_OneRow == -1)
			{
				ItemCount_FirstPage_OneRow = itemCount_OtherPage_OneRow;
			}
			string[] firstPage = new string[Column];
			string[] nextPage = new string[Column];
			float firstPageCount = 0f;
			if (Column > 1)
			{
				// Multi-column average row: values at or above the patient thresholds get
				// text-danger. Averages use the "0" format, while AFIB, CODE and NOTE are blank
				// and posture shows the localized Unknown.
				sb.Append(TableTemplate.Replace("{@Date@}", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average")).Replace("{@Time@}", "").Replace("{@SYS_Class@}", (AverageBox.SYS >= patient.SYS) ? "text-danger" : "")
					.Replace("{@SYS@}", PrivateFunction.Report.ValueToString(AverageBox.SYS, "0", null, ""))
					.Replace("{@DIA_Class@}", (AverageBox.DIA >= patient.DIA) ? "text-danger" : "")
					.Replace("{@DIA@}", PrivateFunction.Report.ValueToString(AverageBox.DIA, "0", null, ""))
					.Replace("{@HR_Class@}", "")
					.Replace("{@HR@}", PrivateFunction.Report.ValueToString(AverageBox.HR, "0", null, ""))
					.Replace("{@OPP_Class@}", "")
					.Replace("{@OPP@}", PrivateFunction.Report.ValueToString(AverageBox.OPP, "0", null, ""))
					.Replace("{@MAP_Class@}", "")
					.Replace("{@MAP@}", PrivateFunction.Report.ValueToString(AverageBox.MAP, "0", null, ""))
					.Replace("{@PP_Class@}", "")
					.Replace("{@PP@}", PrivateFunction.Report.ValueToString(AverageBox.PP, "0", null, ""))
					.Replace("{@cSYS_Class@}", "")
					.Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(AverageBox.CSYS, "0", null, ""))
					.Replace("{@cDIA_Class@}", "")
					.Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(AverageBox.CDIA, "0", null, ""))
					.Replace("{@cPP_Class@}", "")
					.Replace("{@cPP@}", PrivateFunction.Report.ValueToString(AverageBox.CPP, "0", null, ""))
					.Replace("{@AFIB_Class@}", "")
					.Replace("{@AFIB@}", "")
					.Replace("{@Posture@}", EnumLocalizeTypeConverter.ConvertTo(Posture.Unknown))
					.Replace("{@CODE@}", "")
					.Replace("{@NOTE@}", ""));
				// The average row and the note or spacer row take 2 of the first page's slots.
				firstPageCount += 2f;
				if (AverageBox.WithoutFirstX)
				{
					sb.AppendFormat("<tr><td colspan=11>※{0}</td></tr>", LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement"));
				}
				else
				{
					sb.Append("<tr><td colspan=11>\u3000</td></tr>");
				}
			}
			// Applies the same error-row filter as the Excel export, then turns each row's Unix
			// time into local time for the date and time cells.
			foreach (Data data in Datas)
			{
				if (App.Settings.Report.HideErrorMessage && data.SYS <= 0 && !(data.Condition == 5))
				{
					continue;
				}
				DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(data.Date).ToLocalTime();
				bool isDay = IsDay(dateTimeOffset.Hour);
				// Each row fills every token. With a threshold of 140, SYS 140 is shown in red and
				// 139 is not. OPP takes MAP and MAP takes MAPbySWformula, AFIB 1 shows a star, and
				// NOTE is looked up from CODE.
				sb.Append(TableTemplate.Replace("{@Date@}", (data.Date == -62135596800L) ? "---" : Extension.GetFormatedDateString(dateTimeOffset)).Replace("{@Time@}", (data.Date == -62135596800L) ? "---" : Extension.GetFormatedTimeString(dateTimeOffset)).Replace("{@SYS_Class@}", (data.SYS >= patient.SYS) ? "text-danger" : "")
					.Replace("{@SYS@}", PrivateFunction.Report.ValueToString(data.SYS, "", null, ""))
					.Replace("{@DIA_Class@}", (data.DIA >= patient.DIA) ? "text-danger" : "")
					.Replace("{@DIA@}", PrivateFunction.Report.ValueToString(data.DIA, "", null, ""))
					.Replace("{@HR_Class@}", "")
					.Replace("{@HR@}", PrivateFunction.Report.ValueToString(data.HR, "", null, ""))
					.Replace("{@OPP_Class@}", "")
					.Replace("{@OPP@}", PrivateFunction.Report.ValueToString(data.MAP, "", null, ""))
					.Replace("{@MAP_Class@}", "")
					.Replace("{@MAP@}", PrivateFunction.Report.ValueToString(data.MAPbySWformula, "", null, ""))
					.Replace("{@PP_Class@}", "")
					.Replace("{@PP@}", PrivateFunction.Report.ValueToString(data.PP, "", null, ""))
					.Replace("{@cSYS_Class@}", "")
					.Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(data.CSYS, "", null, ""))
					.Replace("{@cDIA_Class@}", "")
					.Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(data.CDIA, "", null, ""))
					.Replace("{@cPP_Class@}", "")
					.Replace("{@cPP@}", PrivateFunction.Report.ValueToString(data.CPP, "", null, ""))
					.Replace("{@AFIB_Class@}", "")
					.Replace("{@AFIB@}", (data.AFIB == 1) ? "★" : " ")
					.Replace("{@Posture@}", EnumLocalizeTypeConverter.ConvertTo(data.Posture))
					.Replace("{@CODE@}", data.CODE)
					.Replace("{@NOTE@}", PrivateFunction.GetNoteFromCode(data.CODE)));
				// firstPageCount counts rows placed on the first page, including the 2 reserved for
				// the average in multi-column mode. Once it reaches 35 * Column, every further row
				// goes to the overflow counter instead.
				if (firstPageCount != (float)(ItemCount_FirstPage_OneRow * Column))
				{
					firstPageCount += 1f;
					// A block closes every 35 rows: firstPageCount 35 fills firstPage[0], 70 fills
					// firstPage[1], and so on.
					if (firstPageCount % (float)ItemCount_FirstPage_OneRow == 0f)
					{
						firstPage[(int)(firstPageCount / (float)ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
						sb.Clear();
					}
					continue;
				}
				// After page one is full, every 35 rows closes a block of nextPage. Once Column
				// blocks are closed the page is added and a new array started: with Column 1,
				// every 35 overflow rows become a page at once.
				itemcount_OtherpageTemp++;
				if (itemcount_OtherpageTemp % itemCount_OtherPage_OneRow == 0)
				{
					nextPage[itemcount_OtherpageTemp / itemCount_OtherPage_OneRow - 1] = sb.ToString();
					sb.Clear();
					if (itemcount_OtherpageTemp == itemCount_OtherPage_OneRow * Column)
					{
						itemcount_OtherpageTemp = 0;
						list.Add(nextPage);
						nextPage = new string[Column];
					}
				}
			}
			// Single-column layout puts the spacer, the average row and the optional note after
			// the data, in whichever block is open last.
			if (Column == 1)
			{
				sb.Append("<tr><td colspan=11>\u3000</td></tr>");
				sb.Append(TableTemplate.Replace("{@Date@}", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average")).Replace("{@Time@}", "").Replace("{@SYS_Class@}", (AverageBox.SYS >= patient.SYS) ? "text-danger" : "")
					.Replace("{@SYS@}", PrivateFunction.Report.ValueToString(AverageBox.SYS, "0", null, ""))
					.Replace("{@DIA_Class@}", (AverageBox.DIA >= patient.DIA) ? "text-danger" : "")
					.Replace("{@DIA@}", PrivateFunction.Report.ValueToString(AverageBox.DIA, "0", null, ""))
					.Replace("{@HR_Class@}", "")
					.Replace("{@HR@}", PrivateFunction.Report.ValueToString(AverageBox.HR, "0", null, ""))
					.Replace("{@OPP_Class@}", "")
					.Replace("{@OPP@}", PrivateFunction.Report.ValueToString(AverageBox.OPP, "0", null, ""))
					.Replace("{@MAP_Class@}", "")
					.Replace("{@MAP@}", PrivateFunction.Report.ValueToString(AverageBox.MAP, "0", null, ""))
					.Replace("{@PP_Class@}", "")
					.Replace("{@PP@}", PrivateFunction.Report.ValueToString(AverageBox.PP, "0", null, ""))
					.Replace("{@cSYS_Class@}", "")
					.Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(AverageBox.CSYS, "0", null, ""))
					.Replace("{@cDIA_Class@}", "")
					.Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(AverageBox.CDIA, "0", null, ""))
					.Replace("{@cPP_Class@}", "")
					.Replace("{@cPP@}", PrivateFunction.Report.ValueToString(AverageBox.CPP, "0", null, ""))
					.Replace("{@AFIB_Class@}", "")
					.Replace("{@AFIB@}", "")
					.Replace("{@Posture@}", EnumLocalizeTypeConverter.ConvertTo(Posture.Unknown))
					.Replace("{@CODE@}", "")
					.Replace("{@NOTE@}", ""));
				if (AverageBox.WithoutFirstX)
				{
					sb.AppendFormat("<tr><td colspan=11>※{0}</td></tr>", LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement"));
				}
			}
			// Stores the unfinished block of the first page. With Column 2 and firstPageCount 42
			// this is firstPage[1].
			if (firstPageCount != (float)(ItemCount_FirstPage_OneRow * Column))
			{
				firstPage[(int)(firstPageCount / (float)ItemCount_FirstPage_OneRow)] = sb.ToString();
				sb.Clear();
			}
			// Whatever is still in sb (at least the average row) is stored, also when the
			// row count is an exact multiple of the column size.
			if (sb.Length > 0)
			{
				nextPage[itemcount_OtherpageTemp / itemCount_OtherPage_OneRow] = sb.ToString();
				sb.Clear();
			}
			// The last overflow page is added only when some block holds text, so an array left
			// empty after a flush adds no blank page.
			for (int i = 0; i < Column; i++)
			{
				if (!string.IsNullOrEmpty(nextPage[i]))
				{
					list.Add(nextPage);
					break;
				}
			}
			list.Insert(0, firstPage);
			return list;
		}

		/// <summary>
		/// When AsleepTime is greater than AwakeTime, day runs from AwakeTime up to AsleepTime:
		/// with 7 and 22, hour 7 is day and 22 is night. Otherwise the range wraps midnight: with
		/// AwakeTime 20 and AsleepTime 6, hours 20–23 and 0–5 count as day. The bounds come from
		/// the first row only.
		/// </summary>
		private bool IsDay(int Hour)
		{
			if (Datas[0].AsleepTime > Datas[0].AwakeTime)
			{
				return Hour < Datas[0].AsleepTime && Hour >= Datas[0].AwakeTime;
			}
			return Hour < Datas[0].AsleepTime || Hour >= Datas[0].AwakeTime;
		}

		/// <summary>
		/// Marks the SelectionChanged routed event handled so it does not bubble to handlers higher
		/// in the element tree.
		/// </summary>
		private void Cobobox_SelectedChange(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Inserts the key or replaces its value. Lookup follows the dictionary's case-insensitive
		/// comparer.
		/// </summary>
		private void AddOrUpdate(string key, string newValue)
		{
			if (dictionary.TryGetValue(key, out _))
			{
				dictionary[key] = newValue;
			}
			else
			{
				dictionary.Add(key, newValue);
			}
		}

		/// <summary>
		/// Fills tokens with real patient, physician and average values. The measurement date uses
		/// UpdateTime when the first row's Date equals the sentinel. Class_Logo becomes d-none when
		/// the logo file does not exist. A null Physician throws NullReferenceException, which is
		/// caught, and a blank is written.
		/// </summary>
		private void DicInit()
		{
			AddOrUpdate("{@Patient ID@}", patient.ID);
			AddOrUpdate("{@Patient ID@}", patient.ID);
			AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
			AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
			AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
			AddOrUpdate("{@Name@}", patient.Name);
			AddOrUpdate("{@Sex@}", patient.Gender.ToLocString());
			AddOrUpdate("{@Age@}", patient.Age.ToString());
			AddOrUpdate("{@Day of Birth@}", DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString());
			AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds((Datas[0].Date == -62135596800L) ? Datas[0].UpdateTime : Datas[0].Date).GetFormatedDateString());
			AddOrUpdate("{@AverageOption@}", AverageBox.WithoutFirstX ? LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement") : LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithfirstmeasurement"));
			AddOrUpdate("{@AverageSYS@}", PrivateFunction.Report.ValueToString(AverageBox.SYS, "0", null, ""));
			AddOrUpdate("{@AverageDIA@}", PrivateFunction.Report.ValueToString(AverageBox.DIA, "0", null, ""));
			AddOrUpdate("{@AverageHR@}", PrivateFunction.Report.ValueToString(AverageBox.HR, "0", null, ""));
			try
			{
				AddOrUpdate("{@Physician@}", Physician.ID);
			}
			catch (NullReferenceException)
			{
				AddOrUpdate("{@Physician@}", " ");
			}
			try
			{
				AddOrUpdate("{@Email@}", Physician.Email);
			}
			catch (NullReferenceException)
			{
				AddOrUpdate("{@Email@}", " ");
			}
			try
			{
				AddOrUpdate("{@Phone@}", Physician.Phone);
			}
			catch (NullReferenceException)
			{
				AddOrUpdate("{@Phone@}", " ");
			}
		}

		/// <summary>
		/// With result false, the patient and physician tokens become "--" and Physician is never
		/// read. Hospital, logo and measurement date are filled as usual.
		/// </summary>
		private void DicInitForTitle(bool result)
		{
			AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
			AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
			AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
			AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
			AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
			AddOrUpdate("{@Name@}", result ? patient.Name : "--");
			AddOrUpdate("{@Sex@}", result ? patient.Gender.ToLocString() : "--");
			AddOrUpdate("{@Age@}", result ? patient.Age.ToString() : "--");
			AddOrUpdate("{@Day of Birth@}", result ? DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString() : "--");
			AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date).GetFormatedDateString());
			try
			{
				AddOrUpdate("{@Physician@}", result ? Physician.ID : "--");
			}
			catch (NullReferenceException)
			{
				AddOrUpdate("{@Physician@}", " ");
			}
			try
			{
				AddOrUpdate("{@Email@}", result ? Physician.Email : "--");
			}
			catch (NullReferenceException)
			{
				AddOrUpdate("{@Email@}", " ");
			}
			try
			{
				AddOrUpdate("{@Phone@}", result ? Physician.Phone : "--");
			}
			catch (NullReferenceException)
			{
				AddOrUpdate("{@Phone@}", " ");
			}
		}

		/// <summary>
		/// Fills the device name and two message tokens for Office_II and TalleTixHome devices. Any
		/// other device value returns the string unchanged.
		/// </summary>
		private string ReplaceDeviceInfo(string str, int device)
		{
			switch (device)
			{
			case (int)ConnectionHelper.DeviceEnum.Office_II:
				str = str.Replace("{@DeviceName@}", "TalleTix Office").Replace("{@DeviceMessage1@}", LocalizeHelper.GetLocalizedValue<string>("Hypertensionmanagement")).Replace("{@DeviceMessage2@}", "");
				break;
			case (int)ConnectionHelper.DeviceEnum.TalleTixHome:
				str = str.Replace("{@DeviceName@}", "TalleTix Home").Replace("{@DeviceMessage1@}", LocalizeHelper.GetLocalizedValue<string>("AmbulatoryBloodPressure")).Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
				break;
			}
			return str;
		}

		private string ReplaceString(string str)
		{
			if (dictionary.Count == 0)
			{
				DicInit();
			}
			sb.Clear();
			int position = 0;
			int start = 0;
			int end = 0;
			while (start != -1)
			{
				start = str.IndexOf("{@", position);
				if (start >= 0)
				{
					end = str.IndexOf("@}", start);
					sb.Append(str.Substring(position, start - position));
					// The key keeps its delimiters, matching how DicInit stores entries, and the
					// next search starts just after "@}".
					string key = str.Substring(start, end - start + 2);
					if (dictionary.ContainsKey(key))
					{
						sb.Append(dictionary[str.Substring(start, end - start + 2)]);
					}
					else
					{
						sb.Append(key);
					}
					position = end + 2;
				}
				else
				{
					// Copies the text after the last token. Because start is now -1, the loop
					// ends.
					sb.Append(str.Substring(Math.Min(position, str.Length)));
				}
			}
			return sb.ToString();
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, eventArgs);
			}
		}
	}
}
