/*
 * Builds a home blood-pressure series report for one patient from a list of readings and exports
 * it as a PDF and as an Excel workbook. Reload stores each reading's Exclude flag and keeps the
 * patient's remaining readings. It also sets up the limits, physician, customisation and footer
 * state that both exports read, so it must run before either export. The exports start through
 * messenger tokens registered in Init. Each one saves limits and settings, fills the
 * case-insensitive placeholder dictionary from the patient, physician and AverageBox, and
 * substitutes {@key@} markers in embedded templates; for the PDF, GetTableBody splits the rows
 * into pages of Column chunks that are rendered twice, once with patient details in the header and
 * once masked. The dictionary and the StringBuilder field are shared state reused across calls.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using TuesPechkin;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Models.Report;
using BriveLix.Properties;
using BriveLix.Services.Report;
using static BriveLix.Views.Customization;
using BriveLix.Windows;

namespace BriveLix.Pages
{
    /// <summary>
    /// Report_Type5_HomeSeries_Usual.xaml 的互動邏輯
    /// </summary>
    public partial class Report_Type5_HomeSeries_Usual : Page, IReportPage
    {
        /// <summary>
        /// Patient of the first kept reading; null after a Reload that left no readings, which
        /// SaveData checks before writing limits back.
        /// </summary>
        private Patient patient;
        private readonly Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Shared builder used by ReplaceString and GetTableBody; each clears it on entry, so one
        /// must not be called while the other is still building its result.
        /// </summary>
        private readonly StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Reload replaces this with a database lookup that may return null, which is why the
        /// placeholder code catches NullReferenceException around its fields.
        /// </summary>
        private Physician Physician = new Physician();
        public Class_AverageBox AverageBox { get; set; } = new Class_AverageBox();

        /// <summary>
        /// Values offered for the systolic limit, 95 to 150 in steps of 5, reachable from XAML
        /// because the page is its own DataContext.
        /// </summary>
        public List<int> SYSList_ItemSource { get; set; } = new List<int>() { 95, 100, 105, 110, 115, 120, 125, 130, 135, 140, 145, 150 };

        /// <summary>
        /// Diastolic counterpart of the list above, 55 to 90 in steps of 5.
        /// </summary>
        public List<int> DIAList_ItemSource { get; set; } = new List<int>() { 55, 60, 65, 70, 75, 80, 85, 90 };
        /// <summary>
        /// Device identity for the PDF footer, filled at the end of Reload and applied to the body
        /// template in GeneratePDF.
        /// </summary>
        private readonly PdfFooterSupportInfo pdfFooterSupport = new PdfFooterSupportInfo();

        /// <summary>
        /// Number of table columns per PDF page. It selects the body template
        /// HtmlTemplate_Office_{Column}C.html and is the chunk count per page in GetTableBody.
        /// Above 1 it moves the average row to the top and hides the CBP cells.
        /// </summary>
        private int Column = 1;

        public Report_Type5_HomeSeries_Usual()
        {
            InitializeComponent();
            // Init needs the component tree already built; pointing DataContext at the page lets
            // bindings reach SYS, DIA, AverageBox and the list properties.
            DataContext = this;
            Init();
        }

        private void Init()
        {
            // A fresh Property is created before the handlers are registered, because the PDF and
            // XLSX tokens are read from it; each message on those tokens runs the matching export.
            Customization = new Property();
            Extension.EventRegister(Messenger.Default, this, Customization.GeneratePDFToken, (message) => GeneratePDF(), true);
            Extension.EventRegister(Messenger.Default, this, Customization.GenerateXLSXToken, (message) => GenerateXLSX(), true);
            // Resolves the report folder for the new Property from settings, or else the default
            // Report folder under App.BasePath.
            CustomPathOnText();
        }

        /// <summary>
        /// Saves each reading's Exclude flag to the database in one transaction before filtering.
        /// First throws if a reading's ID is not in the table. Readings without a patient are
        /// neither saved nor shown. With no readings left, the method clears the patient and
        /// returns before any other patient-dependent state is set.
        /// </summary>
        public void Reload(List<Data> Datas, params object[] Additional)
        {
            // Each stored row is read again and only its Exclude flag is replaced before
            // InsertOrReplace, so the row's other stored columns are written back as they were;
            // the whole batch runs in one transaction.
            App.DataBase.CN.RunInTransaction(() => Datas.ForEach(x =>
            {
                if (x.Patient != null)
                {
                    var newData = App.DataBase.CN.Table<Data>().First(y => y.ID == x.ID);
                    newData.Exclude = x.Exclude;
                    App.DataBase.CN.InsertOrReplace(newData);
                }
            }));

            // Filtering happens after the save, so excluded readings still have their flag stored
            // even though they are dropped from the report.
            Datas = Datas.Where(x => x.Patient != null && !x.Exclude).ToList();
            this.Datas = Datas;
            // An empty list leaves the limits, physician and footer as set before; the exports
            // then stop at their SYS > 0 check with the no-valid-data message, and SaveData skips
            // the patient.
            if (Datas.Count == 0) { patient = null; return; }
            // The first reading's patient stands for the whole list; the filter above does not
            // separate readings by patient.
            patient = Datas[0].Patient;
            // A stored limit of 0 counts as unset and falls back to 140 systolic and 90 diastolic;
            // SaveData later writes whatever SYS and DIA hold back to the patient.
            SYS = patient.SYS == 0 ? 140 : patient.SYS;
            DIA = patient.DIA == 0 ? 90 : patient.DIA;
            App.SettingsReload();
            Options = (Option)Datas.Or(x => x.Option);
            HideAFIB_IsEnable = Options.HasFlag(Option.AFIB);
            // Hiding AFIB is selectable only when Options includes the AFIB flag, and then it
            // starts from the HideAFIB report setting; otherwise it is forced on.
            HideAFIB_IsChecked = HideAFIB_IsEnable ? (App.Settings.Report.HideAFIB ? true : false) : true;
            // FirstOrDefault gives null when no physician row matches; Customization.Physician
            // then becomes null through ?. and the placeholder builders fall back to blank text.
            Physician = App.DataBase.CN.Table<Physician>().Where(x => x.ID == patient.Physician).FirstOrDefault();
            Customization.PatientID = patient.ID;
            Customization.Physician = Physician?.ID;
            Customization.CentreHospital = App.Settings.Report.Hospital;
            Customization.CustomizedLogo = App.Settings.Report.LogoPath;

            // Footer device id, firmware, serial number and options come from the last kept
            // reading, while DefinePdfTitleDeviceMode reads the first one.
            pdfFooterSupport.PdfTitle_DeviceID = Datas.Last().DeviceID;
            pdfFooterSupport.PdfTitle_DeviceFW = Datas.Last().DeviceFwVersion;
            pdfFooterSupport.PdfTitle_DeviceSN = Datas.Last().DeviceSN;
            pdfFooterSupport.Options = Datas.Last().Option;
            DefinePdfTitleDeviceMode();

            CustomPathOnText();
        }

        /// <summary>
        /// Sets the footer's device model and model name from the first reading. TalleTix Home uses
        /// its own device number as the key. TalleTix Home A uses the fixed key 6341 when
        /// BleFunctionSupport is above 0, and its own number otherwise. In both cases the name is
        /// looked up from the model just chosen. Any other device leaves both fields as they were.
        /// </summary>
        private void DefinePdfTitleDeviceMode()
        {
            int TempDevice = Datas[0].Device;
            int TempfwSupport = Datas[0].BleFunctionSupport;

            switch (TempDevice)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixHome:
                    pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[TempDevice];
                    pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                    break;

                case (int)ConnectionHelper.DeviceEnum.TalleTixHomeA:
                    if (TempfwSupport > 0)
                    {
                        pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[6341];
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                    }
                    else
                    {
                        pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[TempDevice];
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                    }
                    break;

                default:
                    break;
            }
        }

        #region ==== Dictionary ====

        /// <summary>
        /// Inserts the key or overwrites its value, so repeated calls for one key keep the last
        /// value.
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
        /// Fills the placeholders from the patient, the first reading, the logo setting, AverageBox
        /// and the physician; needs a non-null patient and at least one reading. Each physician
        /// field is set in its own try, so a null physician gives a single space for that key
        /// instead of ending the method. Both exports call this directly so values left by
        /// DicInitForTitle are replaced.
        /// </summary>
        private void DicInit()
        {
            AddOrUpdate("{@Patient ID@}", patient.ID);
            AddOrUpdate("{@Patient ID@}", patient.ID);
            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            // Bootstrap's d-none class hides the logo element when the configured file is missing;
            // an existing file gives no class.
            AddOrUpdate("{@Class_Logo@}", System.IO.File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
            AddOrUpdate("{@Name@}", patient.Name);
            AddOrUpdate("{@Sex@}", patient.Gender.ToLocString());
            AddOrUpdate("{@Age@}", patient.Age.ToString());
            AddOrUpdate("{@Day of Birth@}", DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString());
            // A Date of -62135596800 is the value the code treats as no date (table rows print ---
            // for it), so the first reading's UpdateTime is shown instead.
            AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date == -62135596800 ? Datas[0].UpdateTime : Datas[0].Date).GetFormatedDateString());
            AddOrUpdate("{@AverageOption@}", " ");
            // AverageBox is read as it stands at this point; CalcAverage is the method shown here
            // that refreshes it.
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
        /// Header placeholders for the masked PDF. With result false every patient field and the
        /// three physician fields become --, and Physician is never dereferenced, so no exception
        /// arises. With true they get the same values as in DicInit. The measurement date uses the
        /// first reading's Date directly, without DicInit's UpdateTime fallback. Average keys are
        /// left untouched.
        /// </summary>
        private void DicInitForTitle(bool result)
        {
            AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
            AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            AddOrUpdate("{@Class_Logo@}", System.IO.File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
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

        private string ReplaceDeviceInfo(string str, int device)
        {
            switch (device)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixHome:
                    str = str.Replace("{@DeviceName@}", "TalleTix Home")
                      .Replace("{@DeviceMessage1@}", "")
                      .Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;

                case (int)ConnectionHelper.DeviceEnum.TalleTixHomeA:
                    str = str.Replace("{@DeviceName@}", "TalleTix Home A")
                      .Replace("{@DeviceMessage1@}", "")
                      .Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;

                default:
                    break;
            }

            return str;
        }

        private string ReplaceString(string str)
        {
            if (dictionary.Count == 0) DicInit();
            sb.Clear();

            int position = 0;
            int start = 0;
            int end = 0;

            while (start != -1)
            {
                // Example: for a{@Name@}b, start is 1 and end is 7; a is copied, the 8-character
                // key {@Name@} is looked up, position moves to 9, the next search returns -1 and b
                // is appended, which ends the loop.
                start = str.IndexOf("{@", position);
                if (start >= 0)
                {
                    end = str.IndexOf("@}", start);
                    sb.Append(str.Substring(position, start - position));
                    // The key keeps both delimiters, matching how the dictionary keys are written.
                    var key = str.Substring(start, end - start + 2);

                    if (dictionary.ContainsKey(key))
                        sb.Append(dictionary[str.Substring(start, end - start + 2)]);
                    else
                        sb.Append(key);

                    position = end + 2;
                }
                else
                {
                    // After the last marker the rest of the string is copied; Math.Min keeps the
                    // start index within the string, and the loop ends because start is -1.
                    sb.Append(str.Substring(Math.Min(position, str.Length)));
                }
            }

            return sb.ToString();
        }

        #endregion ==== Dictionary ====

        /// <summary>
        /// Readings after Reload's filter. The exports and GetTableBody index Datas[0], relying on
        /// the valid-data check before them.
        /// </summary>
        public List<Data> Datas { get; set; }
        public Option Options { get; set; }
        public Property Customization { get; set; }
        /// <summary>
        /// SYS and DIA are the current limits; SaveData copies them to the patient, whose SYS and
        /// DIA then drive the text-danger marking in GetTableBody.
        /// </summary>
        public int SYS { get; set; }
        public int DIA { get; set; }
        public bool HideError_IsChecked { get; set; }
        public bool HideAFIB_IsChecked { get; set; }
        public bool HideAFIB_IsEnable { get; set; }

        /// <summary>
        /// Averages each measure over the readings, optionally skipping the first, and ignores
        /// values of 0 or below. The nullable cast makes Average return null for an empty set,
        /// which ?? turns into 0. Example: SYS 130, 0, 120 averages to 125; with WithoutFirstData
        /// the 130 is skipped and the result is 120. AverageBox.WithoutFirstX is not set here.
        /// </summary>
        public void CalcAverage(List<Data> Datas, bool WithoutFirstData)
        {
            AverageBox.SYS = Datas.Select(x => (double?)x.SYS).Skip(WithoutFirstData ? 1 : 0).Where(x => x > 0).Average() ?? 0;
            AverageBox.DIA = Datas.Select(x => (double?)x.DIA).Skip(WithoutFirstData ? 1 : 0).Where(x => x > 0).Average() ?? 0;
            AverageBox.HR = Datas.Select(x => (double?)x.HR).Skip(WithoutFirstData ? 1 : 0).Where(x => x > 0).Average() ?? 0;
            AverageBox.PP = Datas.Select(x => (double?)x.PP).Skip(WithoutFirstData ? 1 : 0).Where(x => x > 0).Average() ?? 0;
        }

        /// <summary>
        /// With no folder chosen on Customization, takes the CustomizeFolderPathjs setting or, if
        /// that is empty, the Report folder under App.BasePath. With a folder chosen, copies it
        /// into the setting instead. Settings change only in memory here; SaveData saves them.
        /// </summary>
        private void CustomPathOnText()
        {
            var defaultPath = Path.Combine(App.BasePath, "Report");
            var specifyPath = App.Settings.Report.CustomizeFolderPathjs;
            if (string.IsNullOrEmpty(Customization.Customizedfolder))
            {
                if (string.IsNullOrEmpty(specifyPath))
                {
                    Customization.Customizedfolder = defaultPath;
                }
                else
                {
                    Customization.Customizedfolder = specifyPath;
                }
            }
            else
            {
                App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            }
        }

        /// <summary>
        /// Saves the limits to the patient row, when readings are shown, and the report settings.
        /// This runs before the valid-data check, so it happens even when the export stops there.
        /// </summary>
        private void SaveData()
        {
            if (patient != null)
            {
                patient.SYS = SYS;
                patient.DIA = DIA;
                App.DataBase.CN.InsertOrReplace(patient);
            }
            App.Settings.Report.Hospital = Customization.CentreHospital;
            App.Settings.Report.LogoPath = Customization.CustomizedLogo;
            App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            App.SettingsSave();
        }

        /// <summary>
        /// Renders the readings as a PDF twice. The first copy carries patient details and is saved
        /// to the name GenerateFileName returns. The second has its header rebuilt through
        /// DicInitForTitle(false) and goes to the name GenerateAnonymFile returns. Templates and
        /// CSS are embedded resources named after the entry assembly, with spaces turned into
        /// underscores.
        /// </summary>
        private async void GeneratePDF()
        {
            SaveData();
            if (Datas.Count(x => x.SYS > 0) == 0) { MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata")); return; }

            Cursor = Cursors.Wait;
            // The await lets the UI thread show the wait cursor before the synchronous work below
            // starts.
            await Task.Delay(20);
            // This local builder shadows the sb field, so ReplaceString and GetTableBody keep
            // using their own buffer.
            StringBuilder sb = new StringBuilder();
            Assembly asm = Assembly.GetEntryAssembly();

            string Html_bootstrap = "";
            string Html_style = "";
            string Html_header = "";
            string html_Home;
            string TableTemplate_Row = "";
            string html_RowData;
            string Html_headerAnonymous = "";

            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.bootstrap.min.css"), Encoding.UTF8))
            {
                Html_bootstrap = stream.ReadToEnd();
            }
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.style.css"), Encoding.UTF8))
            {
                Html_style = stream.ReadToEnd();
            }
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
            {
                Html_header = stream.ReadToEnd();
            }
            // Column picks the body template, for example HtmlTemplate_Office_1C.html when Column
            // is 1.
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + $".HtmlTemplate.Type5_HomeSeries_Usual.HtmlTemplate_Office_{Column}C.html"), Encoding.UTF8))
            {
                html_Home = stream.ReadToEnd();
            }
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type5_HomeSeries_Usual.HtmlPart_Row.hp"), Encoding.UTF8))
            {
                TableTemplate_Row = stream.ReadToEnd();
            }
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type5_HomeSeries_Usual.HtmlPart_RowData.hp"), Encoding.UTF8))
            {
                html_RowData = stream.ReadToEnd();
            }
            #region Home

            // TalleTix Home readings get the d-none class on every AFIB cell, hiding that column
            // in all three templates.
            if (Datas[0].Device == (int)ConnectionHelper.DeviceEnum.TalleTixHome)
            {
                html_Home = html_Home.Replace("{@AFIB_Class@}", "d-none");
                TableTemplate_Row = TableTemplate_Row.Replace("{@AFIB_Class@}", "d-none");
                html_RowData = html_RowData.Replace("{@AFIB_Class@}", "d-none");
            }

            // With more than one column per page the CBP cells are hidden in both row templates.
            if (Column > 1)
            {
                TableTemplate_Row = TableTemplate_Row.Replace("{@CBP_Class@}", "d-none");
                html_RowData = html_RowData.Replace("{@CBP_Class@}", "d-none");
            }
            #endregion Home

            Cursor = Cursors.Wait;
            // Refreshes every placeholder, replacing any -- values that an earlier masked header
            // left in the dictionary.
            DicInit();
            // App.FR.ReplaceAll runs on each template before the device markers and the dictionary
            // pass.
            html_Home = App.FR.ReplaceAll(html_Home);
            Html_header = App.FR.ReplaceAll(Html_header);
            html_RowData = App.FR.ReplaceAll(html_RowData);
            Html_header = ReplaceDeviceInfo(Html_header, Datas[0].Device);
            Html_header = ReplaceString(Html_header);
            html_Home = ReplaceString(html_Home);
            html_RowData = ReplaceString(html_RowData);

            html_Home = html_Home.Replace("{@Miretix_Logo@}", BriveLix.Properties.Resources.Logo);

            html_Home = pdfFooterSupport.ReplaceFooterInfo(html_Home);

            // CSS is inlined last, after the placeholder passes, so its text is never scanned for
            // markers.
            Html_header = Html_header.Replace("{$bootstrap$}", Html_bootstrap);
            html_Home = html_Home.Replace("{$bootstrap$}", Html_bootstrap);
            Html_header = Html_header.Replace("{$style$}", Html_style);
            html_Home = html_Home.Replace("{$style$}", Html_style);
            sb.Clear();
            // Each entry is one page holding Column chunks of rows; the first entry is the first
            // page.
            List<string[]> Data_PagesString = GetTableBody(TableTemplate_Row, Column);

            List<string> Page = new List<string>();

            Data_PagesString.ForEach(x =>
            {
                // With Column 2 this fills {@HtmlPart_Column0@} and {@HtmlPart_Column1@}. A null
                // chunk, left for a column without rows, makes Replace remove {!HtmlPart_Row!},
                // leaving an empty wrapper.
                var tmp = html_Home;
                for (int i = 0; i < x.Length; i++)
                {
                    tmp = tmp.Replace($"{{@HtmlPart_Column{i}@}}", html_RowData.Replace("{!HtmlPart_Row!}", x[i]));
                }

                Page.Add(tmp);
            });

            #region Pdf

            // The converter carries the embedded wkhtmltopdf toolset, deployed into a temp folder.
            IConverter converter = new StandardConverter(
                new PdfToolset(
                    new WinAnyCPUEmbeddedDeployment(
                        new TempFolderDeployment())));

            // The header is written to a uniquely named temp file because HeaderSettings takes a
            // URL; the finally below deletes it even when conversion throws.
            string headerPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
            File.WriteAllText(headerPath, Html_header);

            HeaderSettings headerSettings = new HeaderSettings()
            {
                HtmlUrl = headerPath,
            };

            // The 3.5 cm top margin is the space in which wkhtmltopdf draws the header above each
            // page.
            HtmlToPdfDocument document = new HtmlToPdfDocument()
            {
                GlobalSettings =
                {
                    DPI = 300,
                    ImageDPI = 600,
                    ProduceOutline = true,
                    ColorMode = GlobalSettings.DocumentColorMode.Color,
                    DocumentTitle = "TalleTix Analyzer Report",
                    PaperSize = (PechkinPaperSize)PaperKind.A4,
                    Margins = new MarginSettings()
                    {
                        Top = 3.50,
                        Bottom = 0.90,
                        Left = 0.00,
                        Right = 0.00,
                        Unit = Unit.Centimeters
                    },
                }
            };

            // Every page becomes its own object, sharing the same header and the localised
            // PDF_footer text.
            Page.ForEach(x =>
              document.Objects.Add(new ObjectSettings()
              {
                  LoadSettings = new LoadSettings()
                  {
                      ZoomFactor = 1.3333333333333333333333333333333,
                  },
                  HtmlText = x,
                  HeaderSettings = headerSettings,
                  FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
              })
            );

            byte[] result;
            try
            {
                result = converter.Convert(document);
            }
            finally
            {
                File.Delete(headerPath);
            }

            // Creates the patient's folder under BasePath/Report; CreateDirectory does nothing if
            // it already exists.
            var folder = Path.Combine(Path.Combine(App.BasePath, "Report"), patient.ID);
            Directory.CreateDirectory(folder);
            var filepath = BriveLix.Services.Report.Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.pdf, patient);
            File.WriteAllBytes(filepath, result);

            Cursor = null;

            // GenerateAnonymFile can return OV5 instead of a path, which ends the method with a
            // message; the named PDF is already written by then.
            string filepathAnonymous = BriveLix.Services.Report.Tools.GenerateAnonymFile(FileFormat.pdf, patient);
            if (filepathAnonymous.Equals("OV5"))
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>(" PDFOccopied"));
                return;
            }
            #endregion Pdf

            #region PDF

            // The header template is read again because Html_header already holds the patient's
            // details.
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
            {
                Html_headerAnonymous = stream.ReadToEnd();
            }
            // Masks patient and physician fields with --; the body pages in Page are reused
            // unchanged, so only the header differs between the two files.
            DicInitForTitle(false);
            Html_headerAnonymous = App.FR.ReplaceAll(Html_headerAnonymous);
            Html_headerAnonymous = ReplaceDeviceInfo(Html_headerAnonymous, Datas[0].Device);
            Html_headerAnonymous = ReplaceString(Html_headerAnonymous);
            Html_headerAnonymous = Html_headerAnonymous.Replace("{$bootstrap$}", Html_bootstrap);
            Html_headerAnonymous = Html_headerAnonymous.Replace("{$style$}", Html_style);

            IConverter converterAnonymous = new StandardConverter(
                new PdfToolset(
                    new WinAnyCPUEmbeddedDeployment(
                        new TempFolderDeployment())));

            string headerPathAnonymous = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");

            File.WriteAllText(headerPathAnonymous, Html_headerAnonymous);
   
            HeaderSettings headerSettingsAnonymous = new HeaderSettings()
            {
                HtmlUrl = headerPathAnonymous,
            };

            HtmlToPdfDocument documentAnonymous = new HtmlToPdfDocument()
            {
                GlobalSettings =
                {
                    DPI = 300,
                    ImageDPI = 600,
                    ProduceOutline = true,
                    ColorMode = GlobalSettings.DocumentColorMode.Color,
                    DocumentTitle = "TalleTix Analyzer Report",
                    PaperSize = (PechkinPaperSize)PaperKind.A4,
                    Margins = new MarginSettings()
                    {
                        Top = 3.50,
                        Bottom = 0.90,
                        Left = 0.00,
                        Right = 0.00,
                        Unit = Unit.Centimeters
                    },
                }
            };

            Page.ForEach(x =>
              documentAnonymous.Objects.Add(new ObjectSettings()
              {
                  LoadSettings = new LoadSettings()
                  {
                      ZoomFactor = 1.3333333333333333333333333333333,
                  },
                  HtmlText = x,
                  HeaderSettings = headerSettingsAnonymous,
                  FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
              })
            );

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
            // Offers to open the folder of the named PDF, not of the masked one.
            PrivateFunction.Report.AskOpenfolder(filepath);

            #endregion PDF
        }

        private void GenerateXLSX()
        {
            SaveData();
            if (Datas.Count(x => x.SYS > 0) == 0) { MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata")); return; }
            Cursor = Cursors.Wait;
            Assembly asm = Assembly.GetEntryAssembly();
            Stream stream = asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Report_Type5_HomeSeries_Usual.Template.xlsx");
            DicInit();
            // AFIB cells and the AFIB heading stay hidden except for TalleTix Home A; any other
            // device keeps this default.
            var HideAFIB = true;
            switch (Datas[0].Device)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixHome:
                    HideAFIB = true;
                    break;

                case (int)ConnectionHelper.DeviceEnum.TalleTixHomeA:
                    HideAFIB = false;
                    break;
            }
            var fileName = BriveLix.Services.Report.Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.xlsx, patient);
            // FileMode.Create overwrites an existing report of the same name.
            using (FileStream objFileStrm = new FileStream(fileName, FileMode.Create))
            using (ExcelPackage excel = new ExcelPackage(objFileStrm, stream))
            {
                var worksheet = excel.Workbook.Worksheets["Report"];
                var dimensions = worksheet.Dimension;
                for (int i = dimensions.Start.Row; i <= dimensions.End.Row; i++)
                {
                    for (int j = dimensions.Start.Column; j <= dimensions.End.Column; j++)
                    {
                        // Merged cells are skipped here and handled by the loop over MergedCells
                        // below.
                        if (worksheet.Cells[i, j].Merge) continue;
                        var t = PrivateFunction.Report.GetRangeText(worksheet.Cells[i, j]);
                        if (string.IsNullOrEmpty(t)) continue;
                        // Unlike the PDF path, the dictionary pass runs before App.FR.ReplaceAll.
                        worksheet.Cells[i, j].Value = App.FR.ReplaceAll(ReplaceString(t));
                        // The test reads the template text t, not the replaced value, so any cell
                        // whose template mentions afib in any letter case is blanked.
                        if (HideAFIB && t.ToLower().Contains("afib"))
                        {
                            worksheet.Cells[i, j].Value = "";
                        }
                    }
                }
                foreach (var item in worksheet.MergedCells)
                {
                    var t = PrivateFunction.Report.GetRangeText(worksheet.Cells[item]); if (string.IsNullOrEmpty(t)) continue;
                    switch (t)
                    {
                        // Only a merged cell whose whole text is exactly {@Logo@} gets the
                        // picture; its marker text is cleared afterwards whether or not the
                        // picture was added.
                        case "{@Logo@}":
                            if (string.IsNullOrWhiteSpace(App.Settings.Report.LogoPath) || !File.Exists(App.Settings.Report.LogoPath))
                            {
                                worksheet.Cells[item].Value = "";
                            }
                            else
                            {
                                try
                                {
                                    System.Drawing.Image img = System.Drawing.Image.FromFile(App.Settings.Report.LogoPath);
                                    var pic = worksheet.Drawings.AddPicture("Logo", img);
                                    // EPPlus picture positions are zero-based while cell rows and
                                    // columns are one-based, hence the minus one.
                                    pic.SetPosition(worksheet.Cells[item].Start.Row - 1, 0, worksheet.Cells[item].Start.Column - 1, 0);
                                    // Scales the longer side to 170 pixels and keeps the aspect
                                    // ratio; a 400 by 200 image gives r = 0.425 and a 170 by 85
                                    // picture.
                                    var r = 170d / Math.Max(img.Width, img.Height);
                                    pic.SetSize((int)(img.Width * r), (int)(img.Height * r));
                                }
                                catch
                                {
                                    // A file that cannot be loaded as an image leaves just an
                                    // empty cell.
                                    worksheet.Cells[item].Value = "";
                                }
                            }
                            worksheet.Cells[item].Value = "";
                            break;

                        default:
                            worksheet.Cells[item].Value = App.FR.ReplaceAll(ReplaceString(t));
                            break;
                    }
                }

                // With HideErrorMessage on, only readings with SYS above 0 or Condition 5 are
                // kept, the same rule GetTableBody applies to the PDF rows.
                var Results = Datas.Where(x => (!App.Settings.Report.HideErrorMessage || x.Condition == 5 || x.SYS > 0)).ToList();

                var RecordStartRow = 14;

                // Readings start at row RecordStartRow + 1; with 3 readings they fill rows 15, 16
                // and 17, while row 14 gets the AFIB heading below.
                for (int i = RecordStartRow; i <= Results.Count + RecordStartRow - 1; i++)
                {
                    // The no-date value shows --- in both the date and the time column.
                    if (Results[i - RecordStartRow].Date == -62135596800)
                    {
                        worksheet.SetValue(i + 1, 1, "---");
                        worksheet.SetValue(i + 1, 2, "---");
                    }
                    else
                    {
                        // Columns A and B hold the same local DateTime; the number formats set
                        // below make A show the date and B the time.
                        worksheet.SetValue(i + 1, 1, DateTimeOffset.FromUnixTimeSeconds(Results[i - RecordStartRow].Date).ToLocalTime().DateTime);
                        worksheet.SetValue(i + 1, 2, DateTimeOffset.FromUnixTimeSeconds(Results[i - RecordStartRow].Date).ToLocalTime().DateTime);
                    }
                    // Zero values are written as empty strings rather than 0.
                    worksheet.SetValue(i + 1, 3, Results[i - RecordStartRow].SYS == 0 ? "" : (object)Results[i - RecordStartRow].SYS);
                    worksheet.SetValue(i + 1, 4, Results[i - RecordStartRow].DIA == 0 ? "" : (object)Results[i - RecordStartRow].DIA);
                    worksheet.SetValue(i + 1, 5, Results[i - RecordStartRow].HR == 0 ? "" : (object)Results[i - RecordStartRow].HR);
                    worksheet.SetValue(i + 1, 6, Results[i - RecordStartRow].PP == 0 ? "" : (object)Results[i - RecordStartRow].PP);
                    if (HideAFIB == false)
                    {
                        worksheet.SetValue(i + 1, 7, Results[i - RecordStartRow].AFIB == 1 ? "★" : "");
                    }
                }
                // These formats cover rows 2 to 400.
                worksheet.Cells["A2:A400"].Style.Numberformat.Format = App.Settings.General.DateFormat;
                worksheet.Cells["B2:B400"].Style.Numberformat.Format = App.Settings.General.TimeFormat;

                if (HideAFIB.Equals(false))
                {
                    worksheet.SetValue(RecordStartRow, 7, "AFIB");
                }
                else
                {
                    // Null clears column 7 of the heading row when AFIB is hidden.
                    worksheet.SetValue(RecordStartRow, 7, null);
                }

                // Column widths are fitted over the whole used range once every value is in place.
                worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
                worksheet.View.PageLayoutView = false;

                excel.Save();
            }
            Cursor = null;
            PrivateFunction.Report.AskOpenfolder(fileName);
        }

        /// <summary>
        /// Splits the table rows into pages for the PDF. Each page is a string array of Column
        /// chunks. The first page holds ItemCount_FirstPage_OneRow slots per chunk (35 when -1 is
        /// passed), later pages TableSize rows per chunk. Readings are filtered by the workbook's
        /// HideErrorMessage rule. The average row goes first when Column is above 1 and last when
        /// it is 1; unfilled chunks stay null.
        /// </summary>
        private List<string[]> GetTableBody(string TableTemplate, int Column, int ItemCount_FirstPage_OneRow = -1)
        {
            #region RowData

            sb.Clear();
        
            List<string[]> Data_Pages = new List<string[]>();
            int TableSize = 35;

            int CountInTable = 0;
            if (ItemCount_FirstPage_OneRow == -1) ItemCount_FirstPage_OneRow = TableSize;
            string[] Data_Pages_FirstPage = new string[Column];

            string[] Data_Pages_Page = new string[Column];

            float CountInDataList = 0;

            // With several columns the average row and the note row under it open the first chunk
            // and take two of its slots.
            if (Column > 1)
            {
                sb.Append(TableTemplate
                    .Replace("{@Date@}", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average"))
                    .Replace("{@Time@}", "")
                    .Replace("{@SYS_Class@}", AverageBox.SYS >= patient.SYS ? "text-danger" : "")
                    .Replace("{@SYS@}", PrivateFunction.Report.ValueToString(AverageBox.SYS, "0", null, ""))
                    .Replace("{@DIA_Class@}", AverageBox.DIA >= patient.DIA ? "text-danger" : "")
                    .Replace("{@DIA@}", PrivateFunction.Report.ValueToString(AverageBox.DIA, "0", null, ""))
                    .Replace("{@HR_Class@}", "")
                    .Replace("{@HR@}", PrivateFunction.Report.ValueToString(AverageBox.HR, "0", null, ""))
                    .Replace("{@PP_Class@}", "")
                    .Replace("{@PP@}", PrivateFunction.Report.ValueToString(AverageBox.PP, "0", null, ""))
                    .Replace("{@AFIB_Class@}", "")
                    .Replace("{@AFIB@}", "")
                    );
                CountInDataList += 2;
                if (AverageBox.WithoutFirstX)
                    sb.AppendFormat("<tr><td colspan=11>※{0}</td></tr>", LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement"));
                else 
                    sb.Append("<tr><td colspan=11>　</td></tr>");
            }

            foreach (var data in Datas)
            {
                // When error messages are hidden, readings without a systolic value are dropped
                // unless their Condition is 5.
                if (App.Settings.Report.HideErrorMessage && data.SYS <= 0 && data.Condition != 5) { continue; }
                var date = DateTimeOffset.FromUnixTimeSeconds(data.Date).ToLocalTime();
                // Values at or above the patient's limit get Bootstrap's text-danger class; with a
                // limit of 140, a SYS of 140 is marked.
                sb.Append(TableTemplate
                  .Replace("{@Date@}", data.Date == -62135596800 ? "---" : date.GetFormatedDateString())
                  .Replace("{@Time@}", data.Date == -62135596800 ? "---" : date.GetFormatedTimeString())
                  .Replace("{@SYS_Class@}", data.SYS >= patient.SYS ? "text-danger" : "")
                  .Replace("{@SYS@}", PrivateFunction.Report.ValueToString(data.SYS, "", null, ""))
                  .Replace("{@DIA_Class@}", data.DIA >= patient.DIA ? "text-danger" : "")
                  .Replace("{@DIA@}", PrivateFunction.Report.ValueToString(data.DIA, "", null, ""))
                  .Replace("{@HR_Class@}", "")
                  .Replace("{@HR@}", PrivateFunction.Report.ValueToString(data.HR, "", null, ""))
                  .Replace("{@PP_Class@}", "")
                  .Replace("{@PP@}", PrivateFunction.Report.ValueToString(data.PP, "", null, ""))
                  .Replace("{@AFIB_Class@}", "")
                  .Replace("{@AFIB@}", data.AFIB == 1 ? "★" : " ")
                  );
                // While the first page has room the row counts toward it; once CountInDataList
                // equals ItemCount_FirstPage_OneRow * Column, later rows fill the following pages.
                if ((CountInDataList != ItemCount_FirstPage_OneRow * Column))
                {
                    CountInDataList++;
                    if (CountInDataList % ItemCount_FirstPage_OneRow == 0)
                    {
                        // Every ItemCount_FirstPage_OneRow slots close a chunk: with 35, slot 35
                        // closes chunk 0 and slot 70 chunk 1. With Column 2 the two average slots
                        // mean the 33rd reading closes chunk 0.
                        Data_Pages_FirstPage[(int)(CountInDataList / ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
                        sb.Clear();
                    }
                }
                else
                {
                    CountInTable++;
                    if (CountInTable % TableSize == 0)
                    {
                        Data_Pages_Page[CountInTable / TableSize - 1] = sb.ToString();
                        sb.Clear();
                        // A page is complete when all Column chunks hold TableSize rows; it is
                        // added and a new array is started.
                        if (CountInTable == TableSize * Column)
                        {
                            CountInTable = 0;
                            Data_Pages.Add(Data_Pages_Page);
                            Data_Pages_Page = new string[Column];
                        }
                    }
                }
            }
            // With one column the average row, after a blank spacer row, ends the last chunk.
            if (Column == 1)
            {
                sb.Append("<tr><td colspan=11>　</td></tr>");
                sb.Append(TableTemplate
                    .Replace("{@Date@}", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average"))
                    .Replace("{@Time@}", "")
                    .Replace("{@SYS_Class@}", AverageBox.SYS >= patient.SYS ? "text-danger" : "")
                    .Replace("{@SYS@}", PrivateFunction.Report.ValueToString(AverageBox.SYS, "0", null, ""))
                    .Replace("{@DIA_Class@}", AverageBox.DIA >= patient.DIA ? "text-danger" : "")
                    .Replace("{@DIA@}", PrivateFunction.Report.ValueToString(AverageBox.DIA, "0", null, ""))
                    .Replace("{@HR_Class@}", "")
                    .Replace("{@HR@}", PrivateFunction.Report.ValueToString(AverageBox.HR, "0", null, ""))
                    .Replace("{@PP_Class@}", "")
                    .Replace("{@PP@}", PrivateFunction.Report.ValueToString(AverageBox.PP, "0", null, ""))
                    .Replace("{@AFIB_Class@}", "")
                    .Replace("{@AFIB@}", "")
                    );
                if (AverageBox.WithoutFirstX)
                    sb.AppendFormat("<tr><td colspan=11>※{0}</td></tr>", LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement"));
            }
            // A partly filled first page gets the leftover rows in the chunk CountInDataList
            // points to. Example: Column 2 with 40 readings reaches 35 slots at the 33rd reading,
            // and the last 7 readings bring it to 42, stored in chunk 1.
            if (CountInDataList != ItemCount_FirstPage_OneRow * Column)
            {
                Data_Pages_FirstPage[(int)(CountInDataList / ItemCount_FirstPage_OneRow)] = sb.ToString();
                sb.Clear();
            }
            // Whatever is still in sb (at least the average row) is stored, also when the
            // row count is an exact multiple of the column size.
            if (sb.Length > 0)
            {
                // Leftover rows after the first page go into the chunk CountInTable points to; one
                // column and 50 readings leave 15 rows plus the average in chunk 0 of a second
                // page.
                Data_Pages_Page[CountInTable / TableSize] = sb.ToString();
                sb.Clear();
            }
            // The last page array is added only when at least one chunk has text, so a page
            // already added as full is not added again.
            for (int i = 0; i < Column; i++)
            {
                if (!string.IsNullOrEmpty(Data_Pages_Page[i]))
                {
                    Data_Pages.Add(Data_Pages_Page);
                    break;
                }
            }
            // The first page goes to the front even when some of its chunks are null.
            Data_Pages.Insert(0, Data_Pages_FirstPage);

            #endregion RowData

            return Data_Pages;
        }

        /// <summary>
        /// Holds the averages shown in the report and the WithoutFirstX flag that decides whether
        /// the note about the skipped first measurement follows the average row; CalcAverage fills
        /// SYS, DIA, HR and PP.
        /// </summary>
        public class Class_AverageBox : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public bool WithoutFirstX { get; set; }
            public double SYS { get; set; }
            public double DIA { get; set; }
            public double HR { get; set; }
            public double PP { get; set; }
            public double AFIB { get; set; }
        }
    }
}
