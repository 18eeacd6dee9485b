/*
 * Presents a report page for a patient's list of Data measurements and exports it as a PDF (plus
 * an anonymized copy) or as an XLSX workbook. Reload receives the measurements, writes their
 * Exclude flags back to the database and loads the patient, physician, option flags and device
 * details. The export methods are triggered by Messenger tokens registered in Init; each first
 * persists the page's settings through SaveData and drops excluded rows. The PDF path fills
 * embedded HTML templates: placeholders are resolved through the case-insensitive dictionary that
 * DicInit fills and ReplaceString reads, and GetTableBody splits the rows into pages of column
 * chunks. The XLSX path fills an embedded workbook template cell by cell. Both paths share the sb
 * builder and the dictionary, so ReplaceString and GetTableBody must not run interleaved.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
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
using BriveLix;
using BriveLix.Models.DataBase;
using BriveLix.Models.Report;
using BriveLix.Services.Report;
using static BriveLix.Views.Customization;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using TuesPechkin;
using BriveLix.Models.Enums;
using BriveLix.Properties;
using BriveLix.Windows;

namespace BriveLix.Pages
{
	public partial class Report_Type7_O3_Manual : Page, IReportPage, INotifyPropertyChanged
	{
		/// <summary>
		/// Holds the per-metric averages that CalcAverage computes and that GetTableBody and
		/// DicInit print. MAP holds the average of MAPbySWformula and OPP the average of the
		/// device's MAP field, the same pairing the table rows use.
		/// </summary>
		public class Class_AverageBox : INotifyPropertyChanged
		{
			/// <summary>
			/// When true, GetTableBody adds a footnote row after the average row. CalcAverage does
			/// not set it, so only the caller keeps it in step with the WithoutFirstData argument.
			/// </summary>
			public bool WithoutFirstX { get; set; }

			public double SYS { get; set; }

			public double DIA { get; set; }

			public double HR { get; set; }

			public double MAP { get; set; }

			public double OPP { get; set; }

			public double PP { get; set; }

			public double AFIB { get; set; }

			public double CSYS { get; set; }

			public double CDIA { get; set; }

			public double CPP { get; set; }

			public event PropertyChangedEventHandler PropertyChanged;
		}

		public static JsonSettings Settings { get; set; } = new JsonSettings();

		/// <summary>
		/// Measurements from the last Reload. Each export replaces this list with its non-excluded
		/// subset, so after an export the excluded rows are gone from it.
		/// </summary>
		public List<Data> Datas { get; set; }

		/// <summary>
		/// Combined option flags of the loaded measurements. They gate the AFIB toggle, the CBP
		/// templates and the CBP columns.
		/// </summary>
		public Option Options { get; set; }

		public Property Customization { get; set; }

		public Report_Type7_O3_Manual.Class_AverageBox AverageBox { get; set; } = new Class_AverageBox();

		/// <summary>
		/// SaveData writes this value, and DIA below, into the patient record before each export.
		/// </summary>
		public int SYS { get; set; }

		public int DIA { get; set; }

		/// <summary>
		/// Saved as the HideErrorMessage setting. GetTableBody and GenerateXLSX read that setting
		/// to drop rows with SYS &lt;= 0 unless Condition is 5.
		/// </summary>
		public bool HideError_IsChecked { get; set; }

		/// <summary>
		/// Hides AFIB in both exports. Reload forces it to true when no measurement has the AFIB
		/// option.
		/// </summary>
		public bool HideAFIB_IsChecked { get; set; }

		public bool HideAFIB_IsEnable { get; set; }

		public bool HideAFIB_Enable { get; set; }

		public bool HideAFIB { get; set; }

		public bool HideError { get; set; }

		public bool HideOPP_Enable { get; set; }

		/// <summary>
		/// Hides the OPP column, which is filled from the device MAP value, in both exports.
		/// </summary>
		public bool HideOPP { get; set; }

		public bool HideMAP_Enable { get; set; }

		/// <summary>
		/// Hides the MAP column, which is filled from MAPbySWformula, in both exports.
		/// </summary>
		public bool HideMAP { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Taken from the first measurement in Reload. The export methods dereference it, so they
		/// assume a non-empty Reload came first.
		/// </summary>
		private Patient patient;

		/// <summary>
		/// Reload replaces this with a lookup that can yield null. DicInit and DicInitForTitle
		/// catch the resulting NullReferenceException and print a blank.
		/// </summary>
		private Physician Physician = new Physician();

		private int ItemCount_FirstPage_OneRow;

		private int Doc_NoCBP_Column;

		private int Doc_CBP_Column;

		/// <summary>
		/// Number of table columns per PDF page, set from the first Reload argument. It selects the
		/// HtmlTemplate_Office_{Column}C template and the number of chunks per page in
		/// GetTableBody.
		/// </summary>
		private int Column = 1;

		/// <summary>
		/// Collects device ID, firmware, serial, options and model from Reload and
		/// DefinePdfTitleDeviceMode, and fills the footer placeholders of the PDF body.
		/// </summary>
		private PdfFooterSupportInfo pdfFooterSupport = new PdfFooterSupportInfo();

		/// <summary>
		/// Placeholder-to-value map used by ReplaceString. Keys include the {@ and @} delimiters
		/// and match case-insensitively.
		/// </summary>
		private readonly Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Shared by GetTableBody and ReplaceString. Each clears it first, so a call to one wipes
		/// any text the other is still building.
		/// </summary>
		private readonly StringBuilder sb = new StringBuilder();

		/// <summary>
		/// Sets the page itself as DataContext so XAML bindings resolve against its properties,
		/// then registers the export handlers and resolves the output folder.
		/// </summary>
		public Report_Type7_O3_Manual()
		{
			InitializeComponent();
			base.DataContext = this;
			Init();
		}

		/// <summary>
		/// Creates a fresh Customization and subscribes to its PDF and XLSX tokens on the default
		/// Messenger; the handlers ignore the message payload. CustomPathOnText then runs against
		/// the new, empty folder field, so it loads the saved or default folder.
		/// </summary>
		private void Init()
		{
			Customization = new Property();
			Extension.EventRegister(GalaSoft.MvvmLight.Messaging.Messenger.Default, this, Customization.GeneratePDFToken, delegate(object message)
			{
				GeneratePDF();
			}, true);
			Extension.EventRegister(GalaSoft.MvvmLight.Messaging.Messenger.Default, this, Customization.GenerateXLSXToken, delegate(object message)
			{
				GenerateXLSX();
			}, true);
			CustomPathOnText();
		}

		public void Reload(List<Data> Datas, params object[] Additional)
		{
			// Additional[0] must be a boxed int; the unboxing cast throws for any other type or
			// for a missing argument.
			Column = (int)Additional[0];
			// The Exclude choice of each passed item is copied onto its stored row inside one
			// transaction, so the stored rows keep their other fields. First throws if an item's
			// ID has no stored row.
			App.DataBase.CN.RunInTransaction(delegate
			{
				Datas.ForEach(delegate(Data x)
				{
					Data data = App.DataBase.CN.Table<Data>().First((Data y) => y.ID == x.ID);
					data.Exclude = x.Exclude;
					App.DataBase.CN.InsertOrReplace(data);
				});
			});
			this.Datas = Datas;
			// With an empty list only Datas is replaced; the patient, options and footer details
			// keep any earlier values.
			if (Datas.Count == 0)
			{
				return;
			}

			// The patient comes from the first item. The footer device ID, firmware, serial and
			// options below come from the last item, while DefinePdfTitleDeviceMode reads the
			// first item's Device.
			patient = Datas[0].Patient;
			App.SettingsReload();

			// Options is built by Datas.Or from each item's Option value. When AFIB is absent the
			// hide flag is forced on; otherwise the saved preference applies.
			Options = (Option)Datas.Or(x => x.Option);
			HideAFIB_IsEnable = Options.HasFlag(Option.AFIB);
			HideAFIB_IsChecked = !HideAFIB_IsEnable || App.Settings.Report.HideAFIB;
			HideOPP = App.Settings.Report.HideOPP;
			HideMAP = App.Settings.Report.HideMAP;

			// FirstOrDefault yields null when the patient's physician is not in the table. DicInit
			// and DicInitForTitle handle that case by catching NullReferenceException.
			Physician = App.DataBase.CN.Table<Physician>().Where((Physician x) => x.ID == patient.Physician).FirstOrDefault();
			Customization.PatientID = patient.ID;
			Customization.Physician = patient.Physician;
			Customization.CentreHospital = App.Settings.Report.Hospital;
			Customization.CustomizedLogo = App.Settings.Report.LogoPath;
			pdfFooterSupport.PdfTitle_DeviceID = Datas.Last().DeviceID;
			pdfFooterSupport.PdfTitle_DeviceFW = Datas.Last().DeviceFwVersion;
			pdfFooterSupport.PdfTitle_DeviceSN = Datas.Last().DeviceSN;
			pdfFooterSupport.Options = Datas.Last().Option;
			DefinePdfTitleDeviceMode();
			CustomPathOnText();
		}

		/// <summary>
		/// Looks up the model, and the model name keyed by that model string, only for the two O3
		/// manual device codes. For any other code the footer keeps its previous values. Both
		/// dictionary lookups throw KeyNotFoundException when a code has no entry.
		/// </summary>
		private void DefinePdfTitleDeviceMode()
		{
			int device = Datas[0].Device;
			switch (device)
			{
				case (int)ConnectionHelper.DeviceEnum.TalleTixO3_II_Manua:
					pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[device];
					pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
					break;
				case (int)ConnectionHelper.DeviceEnum.TalleTixO3_I_Manual:
					pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[device];
					pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
					break;
			}
		}

		/// <summary>
		/// Averages each metric over positive values only, optionally skipping the first item. Zero
		/// or negative readings are ignored rather than pulling the mean down, and a metric with no
		/// positive value averages to null, which GetValueOrDefault turns into 0. Example: SYS
		/// values of 120, 0 and 130 give 125; with WithoutFirstData true the 120 is skipped and the
		/// result is 130.
		/// </summary>
		public void CalcAverage(List<Data> Datas, bool WithoutFirstData)
		{
			AverageBox.SYS = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.SYS)
							  where x > 0.0
							  select x).Average().GetValueOrDefault();
			AverageBox.DIA = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.DIA)
							  where x > 0.0
							  select x).Average().GetValueOrDefault();
			AverageBox.HR = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.HR)
							 where x > 0.0
							 select x).Average().GetValueOrDefault();
			AverageBox.PP = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.PP)
							 where x > 0.0
							 select x).Average().GetValueOrDefault();
			// MAP averages the MAPbySWformula field and OPP the device's MAP field, matching the
			// {@MAP@} and {@OPP@} cells in GetTableBody.
			AverageBox.MAP = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.MAPbySWformula)
							  where x > 0.0
							  select x).Average().GetValueOrDefault();
			AverageBox.OPP = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.MAP)
							  where x > 0.0
							  select x).Average().GetValueOrDefault();
			AverageBox.CSYS = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.CSYS)
							   where x > 0.0
							   select x).Average().GetValueOrDefault();
			AverageBox.CDIA = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.CDIA)
							   where x > 0.0
							   select x).Average().GetValueOrDefault();
			AverageBox.CPP = (from x in Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.CPP)
							  where x > 0.0
							  select x).Average().GetValueOrDefault();
		}

		/// <summary>
		/// A non-empty Customization folder wins and is copied into the settings, which are
		/// persisted only by a later SettingsSave. An empty folder is filled from the saved
		/// setting, or from the Report folder under App.BasePath when that setting is empty too.
		/// </summary>
		private void CustomPathOnText()
		{
			string defaultFolder = Path.Combine(App.BasePath, "Report");
			string customizeFolderPathjs = App.Settings.Report.CustomizeFolderPathjs;
			if (string.IsNullOrEmpty(Customization.Customizedfolder))
			{
				if (string.IsNullOrEmpty(customizeFolderPathjs))
				{
					Customization.Customizedfolder = defaultFolder;
				}
				else
				{
					Customization.Customizedfolder = customizeFolderPathjs;
				}
			}
			else
			{
				App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
			}
		}

		/// <summary>
		/// Writes the page's edits back before an export: the entered SYS and DIA go into the
		/// patient row, then the report preferences go into settings. The AFIB preference is stored
		/// only when AFIB is available, so the value forced in Reload does not overwrite the saved
		/// choice.
		/// </summary>
		private void SaveData()
		{
			patient.SYS = SYS;
			patient.DIA = DIA;
			App.DataBase.CN.InsertOrReplace(patient);
			if (Options.HasFlag(Option.AFIB))
			{
				App.Settings.Report.HideAFIB = HideAFIB_IsChecked;
			}
			App.Settings.Report.HideErrorMessage = HideError_IsChecked;
			App.Settings.Report.HideOPP = HideOPP;
			App.Settings.Report.HideMAP = HideMAP;
			App.Settings.Report.Hospital = Customization.CentreHospital;
			App.Settings.Report.LogoPath = Customization.CustomizedLogo;
			App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
			App.SettingsSave();
		}

		/// <summary>
		/// Builds the PDF pages from embedded templates, converts them and writes the named report.
		/// It then writes a second PDF whose header shows '--' in place of patient and physician
		/// details; the page bodies are reused unchanged.
		/// </summary>
		private async void GeneratePDF()
		{
			SaveData();
			// Excluded rows are dropped from the Datas field itself, so GetTableBody, DicInit and
			// the file name all see the filtered list. The export is refused when no remaining row
			// has a positive SYS.
			Datas = Datas.Where((Data x) => !x.Exclude).ToList();
			if (Datas.Count((Data x) => x.SYS > 0) == 0)
			{
				BriveLix.Windows.MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
				return;
			}
			string html_Home = "";
			string html_RowData = "";
			// The short await yields to the dispatcher so the wait cursor can be drawn before the
			// synchronous template and conversion work occupies the UI thread.
			Cursor = Cursors.Wait;
			await Task.Delay(20);
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			string html_bootstrap_min_css = "";
			string html_styleType1_css = "";
			string html_Header = "";
			string tableTemplate_Row = "";
			string Html_headerAnonymous = "";
			// Each resource name is the entry assembly name with spaces turned into underscores,
			// followed by the folder path. A missing resource gives a null stream, which makes the
			// StreamReader constructor throw.
			using (StreamReader streamReader = new StreamReader(entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.bootstrap.min.css"), Encoding.UTF8))
			{
				html_bootstrap_min_css = streamReader.ReadToEnd();
			}
			using (StreamReader streamReader = new StreamReader(entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.style.css"), Encoding.UTF8))
			{
				html_styleType1_css = streamReader.ReadToEnd();
			}
			using (StreamReader streamReader = new StreamReader(entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
			{
				html_Header = streamReader.ReadToEnd();
			}
			// The body template is chosen by Column. For example, Column 2 loads
			// HtmlTemplate_Office_2C.html, and the page loop below fills {@HtmlPart_Column0@} and
			// {@HtmlPart_Column1@} in it.
			using (StreamReader streamReader = new StreamReader(entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + $".HtmlTemplate.Type7_O3_Manual.HtmlTemplate_Office_{Column}C.html"), Encoding.UTF8))
			{
				html_Home = streamReader.ReadToEnd();
			}
			using (StreamReader streamReader = new StreamReader(entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type7_O3_Manual.HtmlPart_Row.hp"), Encoding.UTF8))
			{
				tableTemplate_Row = streamReader.ReadToEnd();
			}
			using (StreamReader streamReader = new StreamReader(entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type7_O3_Manual.HtmlPart_RowData.hp"), Encoding.UTF8))
			{
				html_RowData = streamReader.ReadToEnd();
			}

			// Hidden columns get the d-none class before GetTableBody runs. GetTableBody replaces
			// any remaining {@AFIB_Class@}, {@OPP_Class@} and {@MAP_Class@} in the row template
			// with an empty class, which would undo the hiding.
			if (HideAFIB_IsChecked)
			{
				html_Home = html_Home.Replace("{@AFIB_Class@}", "d-none");
				tableTemplate_Row = tableTemplate_Row.Replace("{@AFIB_Class@}", "d-none");
				html_RowData = html_RowData.Replace("{@AFIB_Class@}", "d-none");
			}
			if (HideOPP)
			{
				html_Home = html_Home.Replace("{@OPP_Class@}", "d-none");
				tableTemplate_Row = tableTemplate_Row.Replace("{@OPP_Class@}", "d-none");
				html_RowData = html_RowData.Replace("{@OPP_Class@}", "d-none");
			}
			if (HideMAP)
			{
				html_Home = html_Home.Replace("{@MAP_Class@}", "d-none");
				tableTemplate_Row = tableTemplate_Row.Replace("{@MAP_Class@}", "d-none");
				html_RowData = html_RowData.Replace("{@MAP_Class@}", "d-none");
			}

			// Only the two row templates lose their CBP cells here; html_Home is left as it is.
			if (!Options.HasCBP())
			{
				tableTemplate_Row = tableTemplate_Row.Replace("{@CBP_Class@}", "d-none");
				html_RowData = html_RowData.Replace("{@CBP_Class@}", "d-none");
			}
			Cursor = Cursors.Wait;
			// DicInit refreshes the dictionary from the current patient, physician and averages.
			// This also replaces the '--' values that a previous anonymous export left in it.
			DicInit();
			html_Home = App.FR.ReplaceAll(html_Home);
			html_Header = App.FR.ReplaceAll(html_Header);
			html_RowData = App.FR.ReplaceAll(html_RowData);
			html_Header = ReplaceDeviceInfo(html_Header, Datas[0].Device);
			html_Header = ReplaceString(html_Header);
			html_Home = ReplaceString(html_Home);
			html_RowData = ReplaceString(html_RowData);
			html_Home = html_Home.Replace("{@Miretix_Logo@}", BriveLix.Properties.Resources.Logo);
			html_Home = pdfFooterSupport.ReplaceFooterInfo(html_Home);
			// The stylesheets are inlined only after placeholder replacement, so ReplaceString
			// never scans the CSS text.
			html_Header = html_Header.Replace("{$bootstrap$}", html_bootstrap_min_css);
			html_Home = html_Home.Replace("{$bootstrap$}", html_bootstrap_min_css);
			html_Header = html_Header.Replace("{$style$}", html_styleType1_css);
			html_Home = html_Home.Replace("{$style$}", html_styleType1_css);
			sb.Clear();
			// Each entry of the result is one PDF page: an array with one HTML chunk of rows per
			// column.
			List<string[]> body_pages_string = GetTableBody(tableTemplate_Row, Column);
			List<string> page = new List<string>();

			// Each page copies the body template and fills column i with the row wrapper holding
			// chunk i. A null chunk, for a column with no rows, makes String.Replace remove the
			// row marker and leaves an empty wrapper.
			body_pages_string.ForEach(delegate (string[] x)
			{
				string pageHtml = html_Home;
				for (int i = 0; i < x.Length; i++)
				{
					pageHtml = pageHtml.Replace($"{{@HtmlPart_Column{i}@}}", html_RowData.Replace("{!HtmlPart_Row!}", x[i]));
				}
				page.Add(pageHtml);
			});
			IConverter converter = new StandardConverter(new PdfToolset(new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));
			// The header is passed by file path. It is written to a uniquely named temp file, and
			// the finally block removes it even when conversion throws.
			string headerPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
			File.WriteAllText(headerPath, html_Header);
			HeaderSettings headerSettings = new HeaderSettings
			{
				HtmlUrl = headerPath
			};
			// The 3.5 cm top margin leaves room for the HTML header that is drawn on every page.
			HtmlToPdfDocument htmlToPdfDocument = new HtmlToPdfDocument
			{
				GlobalSettings = 
	{
		DPI = 300,
		ImageDPI = 600,
		ProduceOutline = true,
		ColorMode = GlobalSettings.DocumentColorMode.Color,
		DocumentTitle = "TalleTix Analyzer Report",
		PaperSize = (PechkinPaperSize)PaperKind.A4,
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

			// Every page becomes its own object sharing one header and the localized footer text,
			// all rendered at a 4/3 zoom.
			page.ForEach(delegate (string x)
			{
				htmlToPdfDocument.Objects.Add(new ObjectSettings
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
			byte[] bytes;
			try
			{
				bytes = converter.Convert(htmlToPdfDocument);
			}
			finally
			{
				File.Delete(headerPath);
			}
			// Directory.CreateDirectory does nothing when the folder already exists; the file path
			// itself comes from Tools.GenerateFileName.
			string folder = Path.Combine(Path.Combine(App.BasePath, "Report"), patient.ID);
			Directory.CreateDirectory(folder);
			string filepath = Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.pdf, patient);
			File.WriteAllBytes(filepath, bytes);
			Cursor = null;
			// GenerateAnonymFile can return the string "OV5" instead of a path. In that case a
			// message is shown, no anonymous file is written and the folder prompt is skipped.
			string filepathAnonymous = Tools.GenerateAnonymFile(FileFormat.pdf, patient);

			if (filepathAnonymous.Equals("OV5"))
			{
				BriveLix.Windows.MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>(" PDFOccopied"));
			}
			else
			{
				using (StreamReader streamReader = new StreamReader(entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
				{
					Html_headerAnonymous = streamReader.ReadToEnd();
				}
				// DicInitForTitle(false) replaces the patient's name, ID, sex, age, birth date and
				// the physician details with '--', but only this header is rebuilt. The pages list
				// still holds bodies built from the DicInit values.
				DicInitForTitle(result: false);
				Html_headerAnonymous = App.FR.ReplaceAll(Html_headerAnonymous);
				Html_headerAnonymous = ReplaceDeviceInfo(Html_headerAnonymous, Datas[0].Device);
				Html_headerAnonymous = ReplaceString(Html_headerAnonymous);
				Html_headerAnonymous = Html_headerAnonymous.Replace("{$bootstrap$}", html_bootstrap_min_css);
				Html_headerAnonymous = Html_headerAnonymous.Replace("{$style$}", html_styleType1_css);
				// A separate converter and temp header are built for the anonymous copy, with the
				// same document settings as the named report.
				IConverter converter01 = new StandardConverter(new PdfToolset(new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));
				string headerPathAnonymous = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
				File.WriteAllText(headerPathAnonymous, Html_headerAnonymous);
				HeaderSettings headerSettingsAnonymous = new HeaderSettings
				{
					HtmlUrl = headerPathAnonymous
				};
				HtmlToPdfDocument htmlToPdfDocumentAnonymous = new HtmlToPdfDocument
				{
					GlobalSettings =
						{
							DPI = 300,
							ImageDPI = 600,
							ProduceOutline = true,
							ColorMode = GlobalSettings.DocumentColorMode.Color,
							DocumentTitle = "TalleTix Analyzer Report",
							PaperSize = (PechkinPaperSize)PaperKind.A4,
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

				page.ForEach(delegate (string x)
				{
					htmlToPdfDocumentAnonymous.Objects.Add(new ObjectSettings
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
				byte[] bytes01;
				try
				{
					bytes01 = converter01.Convert(htmlToPdfDocumentAnonymous);
				}
				finally
				{
					File.Delete(headerPathAnonymous);
				}
				File.WriteAllBytes(filepathAnonymous, bytes01);
				Cursor = null;
				// The open-folder prompt points at the named report and runs only on this branch.
				PrivateFunction.Report.AskOpenfolder(filepath);
			}
		}

		/// <summary>
		/// Synchronous counterpart of GeneratePDF. It does the same save, filter and valid-data
		/// check, then copies the workbook template chosen by the CBP option into a new file and
		/// fills it in place.
		/// </summary>
		private void GenerateXLSX()
		{
			SaveData();
			Datas = Datas.Where((Data x) => !x.Exclude).ToList();
			if (Datas.Count((Data x) => x.SYS > 0) == 0)
			{
				BriveLix.Windows.MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
				return;
			}
			Cursor = Cursors.Wait;
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			Stream templateStream;
			if (Options.HasCBP())
			{
				templateStream = entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Type7_O3_Manual.TemplateForCBP.xlsx");
			}
			else
			{
				templateStream = entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Type7_O3_Manual.Template.xlsx");
			}
			DicInit();
			string path = Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.xlsx, patient);
			// EPPlus loads the template stream into a package bound to the output FileStream; Save
			// writes the package there before both are disposed.
			using (FileStream stream = new FileStream(path, FileMode.Create))
			{
				using (ExcelPackage excelPackage = new ExcelPackage(stream, templateStream))
				{
					// The sheet named Report must exist. Every unmerged, non-empty cell in its
					// used range gets the same placeholder passes as the HTML. A cell whose
					// original text contains afib, opp or map in any case is blanked when that
					// item is hidden.
					ExcelWorksheet excelWorksheet = excelPackage.Workbook.Worksheets["Report"];
					ExcelAddressBase dimension = excelWorksheet.Dimension;
					for (int i = dimension.Start.Row; i <= dimension.End.Row; i++)
					{
						for (int j = dimension.Start.Column; j <= dimension.End.Column; j++)
						{
							// Merged cells are skipped here and handled by the merged-range loop
							// below.
							if (!excelWorksheet.Cells[i, j].Merge)
							{
								string cellText = PrivateFunction.Report.GetRangeText(excelWorksheet.Cells[i, j]);
								if (string.IsNullOrEmpty(cellText))
								{
									continue;
								}
								excelWorksheet.Cells[i, j].Value = App.FR.ReplaceAll(ReplaceString(cellText));
								if (HideAFIB_IsChecked && cellText.ToLower().Contains("afib"))
								{
									excelWorksheet.Cells[i, j].Value = "";
								}
								if (HideOPP && cellText.ToLower().Contains("opp"))
								{
									excelWorksheet.Cells[i, j].Value = "";
								}
								if (HideMAP && cellText.ToLower().Contains("map"))
								{
									excelWorksheet.Cells[i, j].Value = "";
								}
							}
						}
					}
					// The {@Logo@} range becomes a picture anchored at its top-left cell when the
					// logo file loads. Other merged ranges get the placeholder passes.
					foreach (string mergedCell in excelWorksheet.MergedCells)
					{
						string mergedText = PrivateFunction.Report.GetRangeText(excelWorksheet.Cells[mergedCell]);
						if (string.IsNullOrEmpty(mergedText))
						{
							continue;
						}
						if (mergedText == "{@Logo@}")
						{
							if (string.IsNullOrWhiteSpace(App.Settings.Report.LogoPath) || !File.Exists(App.Settings.Report.LogoPath))
							{
								excelWorksheet.Cells[mergedCell].Value = "";
							}
							else
							{
								try
								{
									System.Drawing.Image image = System.Drawing.Image.FromFile(App.Settings.Report.LogoPath);
									ExcelPicture excelPicture = excelWorksheet.Drawings.AddPicture("Logo", image);
									excelPicture.SetPosition(excelWorksheet.Cells[mergedCell].Start.Row - 1, 0, excelWorksheet.Cells[mergedCell].Start.Column - 1, 0);
									// Scales the longer side to 170 pixels and keeps the aspect
									// ratio. For example, a 400x200 image gives a scale of 0.425
									// and a 170x85 picture.
									double scale = 170.0 / (double)Math.Max(image.Width, image.Height);
									excelPicture.SetSize((int)((double)image.Width * scale), (int)((double)image.Height * scale));
								}
								catch
								{
									excelWorksheet.Cells[mergedCell].Value = "";
								}
							}
							// The placeholder text is cleared whether or not the picture was
							// added.
							excelWorksheet.Cells[mergedCell].Value = "";
						}
						else
						{
							excelWorksheet.Cells[mergedCell].Value = App.FR.ReplaceAll(ReplaceString(mergedText));
						}
					}
					// Uses the same row filter as GetTableBody: with HideErrorMessage on, rows
					// with SYS <= 0 are dropped unless Condition is 5.
					List<Data> rows = Datas.Where((Data x) => !(App.Settings.Report.HideErrorMessage && x.SYS <= 0) || x.Condition == 5).ToList();
					// Data is written from sheet row firstRow + 1, so with firstRow 14 the first
					// measurement lands on row 15; k - firstRow indexes rows.
					int firstRow = 14;
					for (int k = firstRow; k <= rows.Count + (firstRow - 1); k++)
					{
						// Rows carrying this sentinel Date show '---'. Otherwise columns 1 and 2
						// both get the local DateTime, and the date and time number formats set
						// after the loop tell them apart.
						if (rows[k - firstRow].Date == -62135596800L)
						{
							excelWorksheet.SetValue(k + 1, 1, "---");
							excelWorksheet.SetValue(k + 1, 2, "---");
						}
						else
						{
							DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(rows[k - firstRow].Date);
							excelWorksheet.SetValue(k + 1, 1, dateTimeOffset.ToLocalTime().DateTime);
							dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(rows[k - firstRow].Date);
							excelWorksheet.SetValue(k + 1, 2, dateTimeOffset.ToLocalTime().DateTime);
						}
						// Zero readings are written as empty text instead of 0.
						excelWorksheet.SetValue(k + 1, 3, (rows[k - firstRow].SYS == 0) ? "" : ((object)rows[k - firstRow].SYS));
						excelWorksheet.SetValue(k + 1, 4, (rows[k - firstRow].DIA == 0) ? "" : ((object)rows[k - firstRow].DIA));
						excelWorksheet.SetValue(k + 1, 5, (rows[k - firstRow].HR == 0) ? "" : ((object)rows[k - firstRow].HR));
						// A hidden OPP or MAP column is not written at all, so its template cells
						// keep their content.
						if (!HideOPP)
						{
							excelWorksheet.SetValue(k + 1, 6, (rows[k - firstRow].MAP == 0) ? "" : ((object)rows[k - firstRow].MAP));
						}
						if (!HideMAP)
						{
							excelWorksheet.SetValue(k + 1, 7, (rows[k - firstRow].MAPbySWformula == 0) ? "" : ((object)rows[k - firstRow].MAPbySWformula));
						}
						excelWorksheet.SetValue(k + 1, 8, (rows[k - firstRow].PP == 0) ? "" : ((object)rows[k - firstRow].PP));
						// With CBP, columns 9 to 11 hold the central values, column 12 the AFIB
						// star and column 13 CODE. Without CBP, column 9 holds the AFIB star and
						// column 10 CODE. When AFIB is hidden, only the CODE cell is written.
						if (Options.HasCBP())
						{
							excelWorksheet.SetValue(k + 1, 9, (rows[k - firstRow].CSYS == 0) ? "" : ((object)rows[k - firstRow].CSYS));
							excelWorksheet.SetValue(k + 1, 10, (rows[k - firstRow].CDIA == 0) ? "" : ((object)rows[k - firstRow].CDIA));
							excelWorksheet.SetValue(k + 1, 11, (rows[k - firstRow].CPP == 0) ? "" : ((object)rows[k - firstRow].CPP));
							if (HideAFIB_IsChecked)
							{
								excelWorksheet.SetValue(k + 1, 13, rows[k - firstRow].CODE);
							}
							else
							{
								excelWorksheet.SetValue(k + 1, 12, (rows[k - firstRow].AFIB == 1) ? "★" : "");
								excelWorksheet.SetValue(k + 1, 13, rows[k - firstRow].CODE);
							}
						}
						else if (HideAFIB_IsChecked)
						{
							excelWorksheet.SetValue(k + 1, 10, rows[k - firstRow].CODE);
						}
						else
						{
							excelWorksheet.SetValue(k + 1, 9, (rows[k - firstRow].AFIB == 1) ? "★" : "");
							excelWorksheet.SetValue(k + 1, 10, rows[k - firstRow].CODE);
						}
					}

					// Only sheet rows 2 to 400 get the date and time formats; rows past 400 keep
					// the template's formatting.
					excelWorksheet.Cells["A2:A400"].Style.Numberformat.Format = App.Settings.General.DateFormat;
					excelWorksheet.Cells["B2:B400"].Style.Numberformat.Format = App.Settings.General.TimeFormat;
					if (HideAFIB_IsChecked)
					{
						excelWorksheet.SetValue(firstRow, 8, excelWorksheet.GetValue(firstRow, 8));
					}
					if (HideAFIB_IsChecked)
					{
						excelWorksheet.SetValue(firstRow, 7, excelWorksheet.GetValue(firstRow, 7));
					}
					// Columns are auto-fitted over the final used range, and the sheet is switched
					// to normal view before saving.
					excelWorksheet.Cells[excelWorksheet.Dimension.Address].AutoFitColumns();
					excelWorksheet.View.PageLayoutView = false;
					excelPackage.Save();
				}
			}
			Cursor = null;
			PrivateFunction.Report.AskOpenfolder(path);
		}

		/// <summary>
		/// Splits the filtered rows into PDF pages. Each page is an array of Column chunks of up to
		/// rowsPerColumn (35) rows; the first page holds ItemCount_FirstPage_OneRow slots per
		/// chunk, which defaults to 35 when -1 is passed. This parameter hides the field of the
		/// same name. The average row goes at the top of the first page when Column &gt; 1, and
		/// after the last row when Column is 1. The first page is inserted at index 0 at the end.
		/// </summary>
		private List<string[]> GetTableBody(string TableTemplate, int Column, int ItemCount_FirstPage_OneRow = -1)
		{
			sb.Clear();
			List<string[]> pages = new List<string[]>();
			int rowsPerColumn = 35;
			int nextPageCount = 0;
			if (ItemCount_FirstPage_OneRow == -1)
			{
				ItemCount_FirstPage_OneRow = rowsPerColumn;
			}
			string[] firstPage = new string[Column];
			string[] nextPage = new string[Column];
			float firstPageCount = 0f;
			if (Column > 1)
			{
				// Averages are printed through ValueToString with the format "0"; the AFIB and
				// CODE cells stay empty.
				sb.Append(TableTemplate.Replace("{@Date@}", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average")).Replace("{@Time@}", "").Replace("{@SYS_Class@}", "")
					.Replace("{@SYS@}", PrivateFunction.Report.ValueToString(AverageBox.SYS, "0"))
					.Replace("{@DIA_Class@}", "")
					.Replace("{@DIA@}", PrivateFunction.Report.ValueToString(AverageBox.DIA, "0"))
					.Replace("{@HR_Class@}", "")
					.Replace("{@HR@}", PrivateFunction.Report.ValueToString(AverageBox.HR, "0"))
					.Replace("{@OPP_Class@}", "")
					.Replace("{@OPP@}", PrivateFunction.Report.ValueToString(AverageBox.OPP, "0"))
					.Replace("{@MAP_Class@}", "")
					.Replace("{@MAP@}", PrivateFunction.Report.ValueToString(AverageBox.MAP, "0"))
					.Replace("{@PP_Class@}", "")
					.Replace("{@PP@}", PrivateFunction.Report.ValueToString(AverageBox.PP, "0"))
					.Replace("{@cSYS_Class@}", "")
					.Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(AverageBox.CSYS, "0"))
					.Replace("{@cDIA_Class@}", "")
					.Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(AverageBox.CDIA, "0"))
					.Replace("{@cPP_Class@}", "")
					.Replace("{@cPP@}", PrivateFunction.Report.ValueToString(AverageBox.CPP, "0"))
					.Replace("{@AFIB_Class@}", "")
					.Replace("{@AFIB@}", "")
					.Replace("{@CODE@}", ""));
				// The average row and the footnote or blank row after it take two of the first
				// page's slots.
				firstPageCount += 2f;
				if (AverageBox.WithoutFirstX)
				{
					sb.AppendFormat("<tr><td colspan=11>※{0}</td></tr>", LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement"));
				}
				else
				{
					sb.Append("<tr><td colspan=11>　</td></tr>");
				}
			}
			// Rows skipped by the HideErrorMessage rule take no slot.
			foreach (Data data in Datas)
			{
				if (App.Settings.Report.HideErrorMessage && data.SYS <= 0 && data.Condition != 5)
				{
					continue;
				}
				DateTimeOffset date = DateTimeOffset.FromUnixTimeSeconds(data.Date).ToLocalTime();
				sb.Append(TableTemplate.Replace("{@Date@}", (data.Date == -62135596800L) ? "---" : date.GetFormatedDateString()).Replace("{@Time@}", (data.Date == -62135596800L) ? "---" : date.GetFormatedTimeString())
					.Replace("{@SYS_Class@}", "")
					.Replace("{@SYS@}", PrivateFunction.Report.ValueToString(data.SYS))
					.Replace("{@DIA_Class@}", "")
					.Replace("{@DIA@}", PrivateFunction.Report.ValueToString(data.DIA))
					.Replace("{@HR_Class@}", "")
					.Replace("{@HR@}", PrivateFunction.Report.ValueToString(data.HR))
					.Replace("{@OPP_Class@}", "")
					.Replace("{@OPP@}", PrivateFunction.Report.ValueToString(data.MAP))
					.Replace("{@MAP_Class@}", "")
					.Replace("{@MAP@}", PrivateFunction.Report.ValueToString(data.MAPbySWformula))
					.Replace("{@PP_Class@}", "")
					.Replace("{@PP@}", PrivateFunction.Report.ValueToString(data.PP))
					.Replace("{@cSYS_Class@}", "")
					.Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(data.CSYS))
					.Replace("{@cDIA_Class@}", "")
					.Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(data.CDIA))
					.Replace("{@cPP_Class@}", "")
					.Replace("{@cPP@}", PrivateFunction.Report.ValueToString(data.CPP))
					.Replace("{@AFIB_Class@}", "")
					.Replace("{@AFIB@}", (data.AFIB == 1) ? "★" : " ")
					.Replace("{@CODE@}", data.CODE)
					.Replace("{@NOTE@}", PrivateFunction.GetNoteFromCode(data.CODE)));
				// Once the first page holds ItemCount_FirstPage_OneRow * Column slots, rows go to
				// follow-on pages. Every 35 rows close the chunk at index nextPageCount/35 - 1.
				// When all Column chunks are filled, the array becomes a page and the counter
				// restarts at 0.
				if (firstPageCount == (float)(ItemCount_FirstPage_OneRow * Column))
				{
					nextPageCount++;
					if (nextPageCount % rowsPerColumn == 0)
					{
						nextPage[nextPageCount / rowsPerColumn - 1] = sb.ToString();
						sb.Clear();
						if (nextPageCount == rowsPerColumn * Column)
						{
							nextPageCount = 0;
							pages.Add(nextPage);
							nextPage = new string[Column];
						}
					}
					continue;
				}
				// Before the first page is full, every 35th slot closes chunk slot/35 - 1. Example
				// with Column 2: the average takes slots 1 and 2, and 33 rows close chunk 0 at
				// slot 35. The next 35 rows close chunk 1 at slot 70, and the 69th row starts a
				// follow-on page.
				firstPageCount += 1f;
				if (!(firstPageCount % (float)ItemCount_FirstPage_OneRow == 0f))
				{
					continue;
				}
				firstPage[(int)(firstPageCount / (float)ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
				sb.Clear();
			}
			// With one column, the blank separator and the average row follow the last data row,
			// so they land in whichever chunk is still open.
			if (Column == 1)
			{
				sb.Append("<tr><td colspan=11>　</td></tr>");
				sb.Append(TableTemplate.Replace("{@Date@}", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average")).Replace("{@Time@}", "").Replace("{@SYS_Class@}", "")
					.Replace("{@SYS@}", PrivateFunction.Report.ValueToString(AverageBox.SYS, "0"))
					.Replace("{@DIA_Class@}", "")
					.Replace("{@DIA@}", PrivateFunction.Report.ValueToString(AverageBox.DIA, "0"))
					.Replace("{@HR_Class@}", "")
					.Replace("{@HR@}", PrivateFunction.Report.ValueToString(AverageBox.HR, "0"))
					.Replace("{@MAP_Class@}", "")
					.Replace("{@MAP@}", PrivateFunction.Report.ValueToString(AverageBox.MAP, "0"))
					.Replace("{@OPP_Class@}", "")
					.Replace("{@OPP@}", PrivateFunction.Report.ValueToString(AverageBox.OPP, "0"))
					.Replace("{@PP_Class@}", "")
					.Replace("{@PP@}", PrivateFunction.Report.ValueToString(AverageBox.PP, "0"))
					.Replace("{@cSYS_Class@}", "")
					.Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(AverageBox.CSYS, "0"))
					.Replace("{@cDIA_Class@}", "")
					.Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(AverageBox.CDIA, "0"))
					.Replace("{@cPP_Class@}", "")
					.Replace("{@cPP@}", PrivateFunction.Report.ValueToString(AverageBox.CPP, "0"))
					.Replace("{@AFIB_Class@}", "")
					.Replace("{@AFIB@}", "")
					.Replace("{@CODE@}", ""));
				if (AverageBox.WithoutFirstX)
				{
					sb.AppendFormat("<tr><td colspan=11>※{0}</td></tr>", LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement"));
				}
			}
			// An unfilled first page stores its open chunk at index slot/35. For example, 50 slots
			// with Column 2 put the last 15 rows into chunk 1.
			if (firstPageCount != (float)(ItemCount_FirstPage_OneRow * Column))
			{
				firstPage[(int)(firstPageCount / (float)ItemCount_FirstPage_OneRow)] = sb.ToString();
				sb.Clear();
			}
			// Whatever is still in sb (at least the average row) is stored, also when the
			// row count is an exact multiple of the column size.
			if (sb.Length > 0)
			{
				nextPage[nextPageCount / rowsPerColumn] = sb.ToString();
				sb.Clear();
			}
			// A follow-on page is added only when at least one of its chunks has text; completed
			// follow-on pages were already added inside the loop.
			for (int i = 0; i < Column; i++)
			{
				if (!string.IsNullOrEmpty(nextPage[i]))
				{
					pages.Add(nextPage);
					break;
				}
			}
			pages.Insert(0, firstPage);
			return pages;
		}

		/// <summary>
		/// Marks the selection change as handled so the routed event does not bubble to handlers
		/// further up the tree.
		/// </summary>
		private void Cobobox_SelectedChange(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Has the same effect as assigning dictionary[key] = newValue; keys compare
		/// case-insensitively.
		/// </summary>
		private void AddOrUpdate(string key, string newValue)
		{
			if (dictionary.TryGetValue(key, out var _))
			{
				dictionary[key] = newValue;
			}
			else
			{
				dictionary.Add(key, newValue);
			}
		}

		/// <summary>
		/// Fills the placeholder map from the patient, settings, first measurement and averages.
		/// The averages are copied as text, so this must run after they are computed. The
		/// measurement date falls back to the first row's UpdateTime when its Date is the sentinel
		/// value.
		/// </summary>
		private void DicInit()
		{
			AddOrUpdate("{@Patient ID@}", patient.ID);
			AddOrUpdate("{@Patient ID@}", patient.ID);
			AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
			AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
			// {@Class_Logo@} becomes d-none when the logo file is missing, which hides the logo
			// element.
			AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
			AddOrUpdate("{@Name@}", patient.Name);
			AddOrUpdate("{@Sex@}", patient.Gender.ToLocString());
			AddOrUpdate("{@Age@}", patient.Age.ToString());
			AddOrUpdate("{@Day of Birth@}", DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString());
			AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds((Datas[0].Date == -62135596800L) ? Datas[0].UpdateTime : Datas[0].Date).GetFormatedDateString());
			AddOrUpdate("{@AverageOption@}", "");
			AddOrUpdate("{@AverageSYS@}", PrivateFunction.Report.ValueToString(AverageBox.SYS, "0"));
			AddOrUpdate("{@AverageDIA@}", PrivateFunction.Report.ValueToString(AverageBox.DIA, "0"));
			AddOrUpdate("{@AverageHR@}", PrivateFunction.Report.ValueToString(AverageBox.HR, "0"));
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
		/// With result false, identifying fields become '--' while hospital, logo and measurement
		/// date keep their real values. The conditional evaluates only the chosen branch, so a null
		/// Physician throws only when result is true. These values stay in the dictionary until the
		/// next DicInit.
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
			AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds((Datas[0].Date == -62135596800L) ? Datas[0].UpdateTime : Datas[0].Date).GetFormatedDateString());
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
		/// Only DeviceEnum.TalleTixO3_II_Manua gets its device name and messages filled; for any
		/// other code the string is returned unchanged.
		/// </summary>
		private string ReplaceDeviceInfo(string str, int device)
		{
			if (device == (int)ConnectionHelper.DeviceEnum.TalleTixO3_II_Manua)
			{
				str = str.Replace("{@DeviceName@}", "TalleTix O3").Replace("{@DeviceMessage1@}", "").Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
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
					// When no token remains, the rest of the string is appended, and start, now
					// -1, ends the loop.
					sb.Append(str.Substring(Math.Min(position, str.Length)));
				}
			}

			return sb.ToString();
		}
	}
}
