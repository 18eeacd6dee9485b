/*
 * Builds a casual blood-pressure report for one patient's readings, as a paginated PDF from HTML
 * templates through TuesPechkin or as a workbook from an EPPlus template. Reload takes the rows
 * and the column count, writes each row's Exclude flag back to the database, and sets up the
 * options, the physician and the footer device details. Init registers GeneratePDF and
 * GenerateXLSX on Messenger tokens. Each generator saves the page settings, drops excluded rows
 * and stops if no reading has a positive SYS. Both generators fill placeholders from the shared
 * dictionary through ReplaceString, which shares the field sb with GetTableBody. The PDF path also
 * writes a second copy whose header shows "--" for patient and physician details.
 */
using Flier.Toolbox.Text;
using GalaSoft.MvvmLight.Messaging;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TuesPechkin;
using BriveLix.Models.Enums;
using BriveLix.Models.Report;
using BriveLix.Services.Report;
using static BriveLix.Views.Customization;
using BriveLix.Models.DataBase;
using PropertyChanged;
using static BriveLix.Services.Report.Tools;
using MessageBox = BriveLix.Windows.MessageBox;

namespace BriveLix.Pages
{
    /// <summary>
    /// Report type 8 (casual) for O3 devices
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class Report_Type8_O3I_Casual : Page, IReportPage
    {
        /// <summary> Settings </summary>

        public static JsonSettings Settings { get; set; } = new JsonSettings();
        #region public properties


        // inhert from IReportPage

        public List<Data> Datas
        {
            // Holds the rows the report is built from. Reload sets it, and each generator replaces
            // it with the non-excluded subset, so excluded rows stay out until the next Reload.
            get => datas;
            set
            {
                if (Equals(Datas, value)) return;
                datas = value;
            }
        }

        // inhert from IReportPage
        public BriveLix.Models.Enums.Option Options
        {
            // Flag set for the loaded rows. Its AFIB flag enables the AFIB option and picks the
            // footer model, and HasCBP picks the CBP table and workbook layouts.
            get => options;
            set
            {
                if (options == value) return;
                options = value;
            }
        }

        // inhert from IReportPage
        public Property Customization
        {
            // Carries the Messenger tokens, the output folder, the hospital, the logo and the
            // patient and physician IDs. Init creates a fresh instance before any tokens are
            // registered.
            get => customization;
            set
            {
                if (Equals(customization, value)) return;
                customization = value;
            }
        }

        /// <summary>
        /// Averages shown in the report. The generators read the private field directly, so the
        /// values come from CalcAverage and are zero until it runs.
        /// </summary>
        public Class_AverageBox AverageBox
        {
            get => averageBox;
            set
            {
                if (Equals(averageBox, value)) return;
                averageBox = value;
            }
        }

        /// <summary>
        /// Entered SYS and DIA values. SaveData copies them onto the patient record before each
        /// generation.
        /// </summary>
        public int SYS
        {
            get => sys;
            set
            {
                if (sys == value) return;
                sys = value;
            }
        }

        public int DIA
        {
            get => dia;
            set
            {
                if (dia == value) return;
                dia = value;
            }
        }

        /// <summary>
        /// Page checkbox for hiding failed readings. SaveData stores it as HideErrorMessage, and
        /// the table and workbook filters read that setting rather than this property.
        /// </summary>
        public bool HideError_IsChecked
        {
            get => hideErrorIsChecked;
            set
            {
                if (hideErrorIsChecked == value) return;
                hideErrorIsChecked = value;
            }
        }

        /// <summary>
        /// When true, the PDF gets "d-none" on the AFIB placeholders and the workbook skips or
        /// blanks its AFIB cells. Reload forces it true whenever the data has no AFIB flag.
        /// </summary>
        public bool HideAFIB_IsChecked
        {
            get => hideAfibIsChecked;
            set
            {
                if (hideAfibIsChecked == value) return;
                hideAfibIsChecked = value;
            }
        }

        /// <summary>
        /// True only when the loaded options carry the AFIB flag. SaveData stores the AFIB choice
        /// only in that case.
        /// </summary>
        public bool HideAFIB_IsEnable
        {
            get => hideAfibIsEnable;
            set
            {
                if (hideAfibIsEnable == value) return;
                hideAfibIsEnable = value;
            }
        }

        public bool HideAFIB_Enable
        {
            get => hideAfibEnable;
            set
            {
                if (hideAfibEnable == value) return;
                hideAfibEnable = value;
            }
        }

        public bool HideAFIB
        {
            get => hideAfib;
            set
            {
                if (hideAfib == value) return;
                hideAfib = value;
            }
        }

        public bool HideError
        {
            get => hideError;
            set
            {
                if (hideError == value) return;
                hideError = value;
            }
        }

        #endregion
        #region private field/properties

        /// <summary>
        /// Patient of the first loaded row. Every placeholder, the database update and the output
        /// file name depend on it, so generation needs a Reload with at least one row first.
        /// </summary>
        private Patient patient;

        private List<Data> datas;
        private BriveLix.Models.Enums.Option options;
        private Property customization;
        private int sys;
        private int dia;
        private bool hideErrorIsChecked;
        private bool hideAfibIsChecked;
        private bool hideAfibIsEnable;
        private bool hideAfibEnable;
        private bool hideAfib;
        private bool hideError;

        /// <summary>
        /// Can become null when Reload finds no physician with the patient's Physician ID. DicInit
        /// and DicInitForTitle catch the resulting NullReferenceException and put a blank in its
        /// place.
        /// </summary>
        private Physician Physician = new Physician();
        /// <summary>
        /// Starts with every value at zero, so an average row shows zeros unless CalcAverage has
        /// run.
        /// </summary>
        private Class_AverageBox averageBox = new Class_AverageBox();

        private int Column = 1;
        private int ItemCount_FirstPage_OneRow = 0;
        private int Doc_NoCBP_Column = 0;
        private int Doc_CBP_Column = 0;

        /// <summary>
        /// Device ID, firmware, serial, options and model taken from the last loaded row, and
        /// written into the PDF footer by ReplaceFooterInfo.
        /// </summary>
        private PdfFooterSupportInfo pdfFooterSupport = new PdfFooterSupportInfo();

        /// <summary> to store DIC value of PDF Header Footer </summary>  
        private readonly Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Shared buffer. GetTableBody and ReplaceString each clear it on entry, so neither may run
        /// while the other is still using it.
        /// </summary>
        private readonly StringBuilder sb = new StringBuilder();
        #endregion

        #region constructor
        /// <summary> initial variables and load other functions </summary>
        public Report_Type8_O3I_Casual()
        {
            // DataContext is set to the page itself so the XAML bindings reach the properties
            // above.
            InitializeComponent();

            DataContext = this;

            // Runs after InitializeComponent, so the page and its controls exist before the
            // handlers are registered.
            Init();
        }
        #endregion

        #region private function
        /// <summary> Init and register messenger </summary>
        private void Init()
        {
            // The handlers use this instance's tokens, so a later Customization object with other
            // tokens would not reach them.
            this.Customization = new Property();

            // The message payload is ignored. A message on either token only starts the matching
            // generator.
            Extension.EventRegister(Messenger.Default, this, this.Customization.GeneratePDFToken, (object message) => GeneratePDF(), true);
            Extension.EventRegister(Messenger.Default, this, this.Customization.GenerateXLSXToken, (object message) => GenerateXLSX(), true);


            // Fills the output folder at construction, before any data arrives.
            CustomPathOnText();

        }

        /// <summary> Reload data when page is loaded  </summary>
        /// <param name="Datas"> Display datas </param>
        /// <param name="Additional"> Number of column </param>
        public void Reload(List<Data> Datas, params object[] Additional)
        {
            // Additional must hold at least one element, and that element must be an int, or the
            // cast throws. It becomes the PDF column count.
            Column = (int)Additional[0];
            #region Reload "Special Indicator: Irregular Heartreat" status from Report page & store in to db 
            // Each passed row is looked up by ID, its Exclude flag is copied onto the stored row,
            // and the stored row is written back, so exclusions chosen on the report page persist.
            App.DataBase.CN.RunInTransaction(() => Datas.ForEach(x =>
            {
                var fDs = App.DataBase.CN.Table<Data>().First(y => y.ID == x.ID);
                fDs.Exclude = x.Exclude;
                App.DataBase.CN.InsertOrReplace(fDs);
            }));
            #endregion

            // Stored before the empty check, so an empty list still replaces the previous rows
            // while patient and options keep their earlier values.
            this.Datas = Datas;


            if (Datas.Count == 0)
                return;
            // The whole report is taken to belong to the first row's patient.
            var firstPatient = Datas[0].Patient;
            patient = firstPatient;

            App.SettingsReload();

            // The result is cast to the Option flags enum that drives the AFIB and CBP branches.
            Options = (BriveLix.Models.Enums.Option)Datas.Or(x => x.Option);

            HideAFIB_IsEnable = Options.HasFlag(Option.AFIB);
            // Example: options without AFIB give IsEnable false and IsChecked true, so AFIB is
            // hidden whatever the saved setting is. With AFIB, the saved HideAFIB value applies.
            HideAFIB_IsChecked = HideAFIB_IsEnable ? App.Settings.Report.HideAFIB : true;

            // FirstOrDefault yields null when no physician matches, which DicInit handles.
            this.Physician = App.DataBase.CN.Table<Physician>().Where(x => x.ID == patient.Physician).FirstOrDefault();


            // Copies patient and saved report settings into Customization, so the page shows the
            // last used hospital and logo.
            Customization.PatientID = patient.ID;
            Customization.Physician = patient.Physician;
            Customization.CentreHospital = App.Settings.Report.Hospital;
            Customization.CustomizedLogo = App.Settings.Report.LogoPath;

            // Footer details come from the last row, while the header device text and the file
            // name use the first.
            pdfFooterSupport.PdfTitle_DeviceID = Datas.Last().DeviceID;

            pdfFooterSupport.PdfTitle_DeviceFW = Datas.Last().DeviceFwVersion;

            pdfFooterSupport.PdfTitle_DeviceSN = Datas.Last().DeviceSN;

            pdfFooterSupport.Options = Datas.Last().Option;

            // Needs Options and Datas set, so it runs after both are assigned.
            DefinePdfTitleDeviceMode();

            // Runs again so a folder chosen on the page is copied into the settings, or an empty
            // one is filled.
            CustomPathOnText();
        }

        /// <summary> Define PDF footer device model (O3 Mini/3/Mini+) </summary>
        private void DefinePdfTitleDeviceMode()
        {
            // Only the two device kinds below set a model. For any other value the footer model
            // fields keep their previous values.
            var device = Datas.Last().Device;
            switch (device)
            {
                // With the AFIB flag, a fixed model key replaces the one looked up by device.
                // Either way, the model name is then looked up from that key.
                case (int)ConnectionHelper.DeviceEnum.TalleTixO3_I_7Days:

                    if (Options.HasFlag(Option.AFIB))
                    {
                        //check if there is AFIB
                        pdfFooterSupport.PdfTitle_DeviceModel = "O3 Afib 1G";
                        pdfFooterSupport.PdfTitle_DeviceModelName =
                            ConnectionHelper.PDFDeviceModelNumDictionary[
                                pdfFooterSupport.PdfTitle_DeviceModel];

                    }
                    else
                    {
                        pdfFooterSupport.PdfTitle_DeviceModel =
                            ConnectionHelper.PDFDeviceDictionary[device];
                        pdfFooterSupport.PdfTitle_DeviceModelName =
                            ConnectionHelper.PDFDeviceModelNumDictionary[
                                pdfFooterSupport.PdfTitle_DeviceModel];

                    }
                    break;

                case (int)ConnectionHelper.DeviceEnum.TalleTixO3_I_Manual:

                    if (Options.HasFlag(Option.AFIB))
                    {
                        //check if there is AFIB
                        pdfFooterSupport.PdfTitle_DeviceModel = "O3 Afib 1G";
                        pdfFooterSupport.PdfTitle_DeviceModelName =
                            ConnectionHelper.PDFDeviceModelNumDictionary[
                                pdfFooterSupport.PdfTitle_DeviceModel];

                    }
                    else
                    {
                        pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[device];
                        pdfFooterSupport.PdfTitle_DeviceModelName =
                            ConnectionHelper.PDFDeviceModelNumDictionary[
                                pdfFooterSupport.PdfTitle_DeviceModel];

                    }
                    break;
            }
        }

        /// <summary> Calc Average for data </summary>
        /// <param name="Datas"> Data of measurements </param>
        /// <param name="WithoutFirstData"> Ignor 1st data and result average value. </param>
        public void CalcAverage(List<Data> Datas, bool WithoutFirstData)
        {
     
            // Each value is cast to double? so that Average over an empty sequence gives null,
            // which ?? turns into 0. Values of zero or below are left out. Example: SYS 140, 0,
            // 120, 130 with WithoutFirstData gives (120+130)/2 = 125.
            averageBox.SYS = Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.SYS).Where(x => x > 0).Average() ?? 0;
            averageBox.DIA = Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.DIA).Where(x => x > 0).Average() ?? 0;
            averageBox.HR = Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.HR).Where(x => x > 0).Average() ?? 0;
            averageBox.PP = Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.PP).Where(x => x > 0).Average() ?? 0;

            // Central values follow the same rule, so a rowset without CBP data gets zero CBP
            // averages.
            averageBox.CSYS = Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.CSYS).Where(x => x > 0).Average() ?? 0;
            averageBox.CDIA = Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.CDIA).Where(x => x > 0).Average() ?? 0;
            averageBox.CPP = Datas.Skip(WithoutFirstData ? 1 : 0).Select(x => (double?)x.CPP).Where(x => x > 0).Average() ?? 0;
        }

        /// <summary> Find default output folder </summary>
        private void CustomPathOnText()
        {
            // Default folder is a Report subfolder of App.BasePath.
            var SystemPath = Path.Combine(App.BasePath, "Report");          

            var CustomizeFolderPathjs = App.Settings.Report.CustomizeFolderPathjs;

            // An empty page folder is filled from the saved setting, or from the default when that
            // is also empty. A non-empty page folder is copied into the settings, but SaveData is
            // the step that writes settings to storage.
            if (string.IsNullOrEmpty(Customization.Customizedfolder))
            {
                if (string.IsNullOrEmpty(CustomizeFolderPathjs))
                {
                    //default
                    Customization.Customizedfolder = SystemPath;
                }
                else
                {
                    Customization.Customizedfolder = CustomizeFolderPathjs;
                }
            }
            else
            {
                //save new path
                App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            }
        }
        /// <summary> Save data </summary>
        private void SaveData()
        {
            // Writes the entered SYS and DIA values to the patient row, then persists the page
            // options. It runs before the data check, so choices are kept even when generation
            // stops.
            patient.SYS = SYS;
            patient.DIA = DIA;

            App.DataBase.CN.InsertOrReplace(patient);

            // Saved only when the data has AFIB, so a forced hide on data without AFIB does not
            // overwrite the stored preference.
            if (Options.HasFlag(Option.AFIB))
                App.Settings.Report.HideAFIB = HideAFIB_IsChecked;

            // The table builder and the workbook filter read this setting, not the checkbox, so it
            // must be stored before they run.
            App.Settings.Report.HideErrorMessage = HideError_IsChecked;
            App.Settings.Report.Hospital = Customization.CentreHospital;
            App.Settings.Report.LogoPath = Customization.CustomizedLogo;
            App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            App.SettingsSave();
        }

        #region PDF/xlsx generator

        /// <summary> Generate pdf function </summary>
        private async void GeneratePDF()
        {
            #region empty/not valid datas check: All excluded/ True SYS count = 0
            this.SaveData();

            // Reassigns the property, so later calls see only the non-excluded rows.
            Datas = Datas.Where(x => !x.Exclude).ToList();
            

            // Stops with a message when every remaining reading has SYS of zero or below,
            // including when no rows remain.
            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            #endregion

            Cursor = Cursors.Wait;
            // Awaiting hands control back to the UI thread briefly, so pending work such as the
            // wait cursor can be processed before the long synchronous steps.
            await Task.Delay(20);

            // This local builder is separate from the field sb used by GetTableBody and
            // ReplaceString.
            var sb = new StringBuilder();
            var asm = System.Reflection.Assembly.GetEntryAssembly();

            var Html_bootstrap = "";
            var Html_style = "";
            string Html_header = "",
                html_Home = "",
                html_RowData = "",
                TableTemplate_Row = "",
                Html_headerAnonymous = "";

            // Resource names are the entry assembly name with spaces changed to underscores,
            // followed by the folder path. A missing resource yields a null stream, and the
            // StreamReader constructor then throws.
            using (var stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.bootstrap.min.css"), Encoding.UTF8))
                Html_bootstrap = stream.ReadToEnd();

            using (var stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.style.css"), Encoding.UTF8))
                Html_style = stream.ReadToEnd();
            using (var stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
                Html_header = stream.ReadToEnd();
            // The page template is chosen by Column. Example: Column 2 loads the file ending in
            // _2C.html, which must offer {@HtmlPart_Column0@} and {@HtmlPart_Column1@}.
            using (var stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type8_O3I_Casual.HtmlTemplate_Type8_O3I_Casual_" + Column + "C.html"), Encoding.UTF8))
                html_Home = stream.ReadToEnd();
            using (var stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type8_O3I_Casual.HtmlPart_Row.hp"), Encoding.UTF8))
                TableTemplate_Row = stream.ReadToEnd();
            using (var stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type8_O3I_Casual.HtmlPart_RowData.hp"), Encoding.UTF8))
                html_RowData = stream.ReadToEnd();

            // "d-none" is the Bootstrap class that hides an element, so AFIB cells and headers
            // disappear from the page, row and wrapper templates.
            if (HideAFIB_IsChecked)
            {
                html_Home = html_Home.Replace("{@AFIB_Class@}", "d-none");
                TableTemplate_Row = TableTemplate_Row.Replace("{@AFIB_Class@}", "d-none");
                html_RowData = html_RowData.Replace("{@AFIB_Class@}", "d-none");
            }

            // Without CBP, the central SYS, DIA and PP cells are hidden the same way in the row
            // templates.
            var isCBP = Options.HasCBP();
            if (!Options.HasCBP())
            {
                TableTemplate_Row = TableTemplate_Row.Replace("{@CBP_Class@}", "d-none");
                html_RowData = html_RowData.Replace("{@CBP_Class@}", "d-none");
            }

            Cursor = Cursors.Wait;

            // Refreshes the dictionary each time, because DicInitForTitle may have left "--"
            // values from an earlier anonymous pass.
            DicInit();
            // FR: Report String
            html_Home = App.FR.ReplaceAll(html_Home);
            Html_header = App.FR.ReplaceAll(Html_header);
            html_RowData = App.FR.ReplaceAll(html_RowData);

            // Device title message
            Html_header = ReplaceDeviceInfo(Html_header, Datas[0].Device);

            // Runs after ReplaceDeviceInfo and after DicInit, so the device text is already in
            // place and the dictionary holds current values. Placeholders not in the dictionary
            // stay as written.
            Html_header = ReplaceString(Html_header);
            html_Home = ReplaceString(html_Home);
            html_RowData = ReplaceString(html_RowData);

            // The logo placeholder is filled from application resources, separately from the
            // dictionary's {@Logo@} path.
            html_Home = html_Home.Replace("{@Miretix_Logo@}", Properties.Resources.Logo);

            html_Home = pdfFooterSupport.ReplaceFooterInfo(html_Home); //replace the footer information

            // CSS is inserted after ReplaceString, so the stylesheet text is never scanned for
            // placeholders.
            Html_header = Html_header.Replace("{$bootstrap$}", Html_bootstrap);
            html_Home = html_Home.Replace("{$bootstrap$}", Html_bootstrap);
            Html_header = Html_header.Replace("{$style$}", Html_style);
            html_Home = html_Home.Replace("{$style$}", Html_style);

            sb.Clear();

            // Row and column placeholders in TableTemplate_Row are filled inside GetTableBody, not
            // by ReplaceString.
            var Data_PagesString = GetTableBody(TableTemplate_Row, Column);

            var Page = new List<string>();

            // Each page array becomes one HTML page: slot i is wrapped in the row-data template
            // and placed at {@HtmlPart_Column{i}@}. A null slot makes Replace drop the row marker,
            // which leaves an empty wrapper.
            Data_PagesString.ForEach(x =>
            {
                var aa = html_Home;
                for (int i = 0; i < x.Length; i++)
                {
                    aa = aa.Replace($"{{@HtmlPart_Column{i}@}}", html_RowData.Replace("{!HtmlPart_Row!}", x[i]));
                }
                Page.Add(aa);
            });

            // PDF process 
            IConverter converter =
                new StandardConverter(
                    new PdfToolset(
                        new WinAnyCPUEmbeddedDeployment(
                            new TempFolderDeployment())));

            // The header is passed by file path (HtmlUrl), so it is written to a temporary file
            // with a unique GUID name.
            var headerPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
            File.WriteAllText(headerPath, Html_header);

            var headerSettings = new HeaderSettings
            {
                HtmlUrl = headerPath
            };

            // The top margin leaves room for the HTML header, and the footer text goes in the
            // bottom margin.
            var document = new HtmlToPdfDocument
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
                        Left = 0,
                        Right = 0,
                        Unit = Unit.Centimeters
                    }
                },
            };


            // One object per page string, so each page from GetTableBody is rendered separately
            // with the same header and footer.
            Page.ForEach(x =>
            {
                document.Objects.Add(new ObjectSettings
                {
                    LoadSettings = new LoadSettings
                    {
                        ZoomFactor = 1.3333333333333333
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
                // The finally block deletes the temporary header file even if Convert throws.
                File.Delete(headerPath);
            }
            // PDF process 

            var folder = Path.Combine(Path.Combine(App.BasePath, "Report"), patient.ID);
            // Creates a per-patient folder under the Report base path. GenerateFileName decides
            // the actual output path.
            Directory.CreateDirectory(folder);
            var filepath = GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.pdf, patient);

            // The named report is written before the anonymous copy is attempted, so it stays on
            // disk if the second step fails.
            File.WriteAllBytes(filepath, result);

            Cursor = Cursors.Wait;
                //anonymous replacement header
                #region Generate one anonymous pdf with same contents
                var filepathAnonymous = GenerateAnonymFile(FileFormat.pdf, patient);

                // When GenerateAnonymFile returns the marker "OV5", a message is shown and no
                // anonymous file is written. On this path the folder prompt is not offered.
                if (filepathAnonymous.Equals("OV5"))
                {
                    Cursor = null;
                    MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>(" PDFOccopied"));
                }
                else
                {
                    // The header template is read again because the earlier copy already has its
                    // placeholders filled.
                    using (var stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
                        Html_headerAnonymous = stream.ReadToEnd();
                    // With false, patient and physician entries become "--". The dictionary keeps
                    // these values until the next DicInit.
                    DicInitForTitle(false);

                    Html_headerAnonymous = App.FR.ReplaceAll(Html_headerAnonymous);

                    // Runs the same steps as the named header so both headers match apart from the
                    // blanked fields.
                    Html_headerAnonymous = ReplaceDeviceInfo(Html_headerAnonymous, Datas[0].Device);

                    Html_headerAnonymous = ReplaceString(Html_headerAnonymous);

                    Html_headerAnonymous = Html_headerAnonymous.Replace("{$bootstrap$}", Html_bootstrap);
                    Html_headerAnonymous = Html_headerAnonymous.Replace("{$style$}", Html_style);

                    // PDF process 
                    IConverter converter01 =
                        new TuesPechkin.StandardConverter(
                            new PdfToolset(
                                new WinAnyCPUEmbeddedDeployment(
                                    new TempFolderDeployment())));

                    // Only the header differs from the first document. The body pages in Page are
                    // the same strings already filled with patient data.
                    var headerPathAnonymous = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
                    File.WriteAllText(headerPathAnonymous, Html_headerAnonymous);

                    var headerSettingsAnonymous = new HeaderSettings
                    {
                        HtmlUrl = headerPathAnonymous
                    };

                    var documentAnonymous = new HtmlToPdfDocument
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
                            Left = 0,
                            Right = 0,
                            Unit = Unit.Centimeters
                        }
                    },
                    };

                    Page.ForEach(x =>
                    {
                        documentAnonymous.Objects.Add(new ObjectSettings
                        {
                            LoadSettings = new LoadSettings
                            {
                                ZoomFactor = 1.3333333333333333
                            },
                            HtmlText = x,
                            HeaderSettings = headerSettingsAnonymous,
                            FooterSettings = new FooterSettings
                            {
                                CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer")
                            }
                        });
                    });



                    byte[] result01;
                    try
                    {
                        result01 = converter01.Convert(documentAnonymous);
                    }
                    finally
                    {
                        // Deleted in finally, like the first header file.
                        File.Delete(headerPathAnonymous);
                    }
                    Cursor = Cursors.Wait;

                    //Write the header and result.
                    File.WriteAllBytes(filepathAnonymous, result01);

                    Cursor = null;

                    // The folder prompt uses the named report's path.
                    PrivateFunction.Report.AskOpenfolder(filepath);
                }

                #endregion
            }
        
        /// <summary> Generate Xlsx function </summary>
        private void GenerateXLSX()
        {

            #region empty/not valid datas check: All excluded/ True SYS count = 0
            this.SaveData();

            // Same filtering and validity check as GeneratePDF, so both outputs skip excluded rows
            // and refuse sets with no positive SYS.
            Datas = Datas.Where(x => !x.Exclude).ToList();

            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            #endregion

            Cursor = Cursors.Wait;


            var asm = System.Reflection.Assembly.GetEntryAssembly();

            Stream templateStream;
            // The CBP template has extra columns. The per-row column numbers below depend on which
            // template was loaded.
            if (Options.HasCBP())
            {
                templateStream = asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Type8_O3I_Casual.TemplateForCBP.xlsx");
            }
            else
            {
                templateStream = asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Type8_O3I_Casual.Template.xlsx");
            }
            //O3  Casual Template

            DicInit();

            // DicInit runs before this, so ReplaceString sees current patient values and not "--"
            // left by an anonymous PDF.
            var filepath = GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.xlsx, patient);

            // EPPlus loads the embedded template and saves the filled workbook into the new file
            // stream. FileMode.Create overwrites an existing file.
            using (var fs = new FileStream(filepath, FileMode.Create))
            using (var ep = new ExcelPackage(fs, templateStream))
            {
                // The template must contain a worksheet named "Report". The cell loops below need
                // its used range.
                var w = ep.Workbook.Worksheets["Report"];

                var address = w.Dimension;
                for (int r = address.Start.Row; r <= address.End.Row; r++)
                {
                    for (int c = address.Start.Column; c <= address.End.Column; c++)
                    {
                        // Merged cells are skipped here and handled by the merged-range loop
                        // below, so their text is replaced once.
                        if (w.Cells[r, c].Merge) continue;
                        var value = PrivateFunction.Report.GetRangeText(w.Cells[r, c]);
                        if (string.IsNullOrEmpty(value)) continue;

                        // Dictionary placeholders are filled first, then the result goes through
                        // App.FR.ReplaceAll.
                        w.Cells[r, c].Value = App.FR.ReplaceAll(ReplaceString(value));

                        // The check looks at the template text before replacement, and ToLower
                        // makes it case-insensitive. Example: a header "AFib" is cleared when AFIB
                        // is hidden.
                        if (HideAFIB_IsChecked)
                        {
                            if (value.ToLower().Contains("afib"))
                                w.Cells[r, c].Value = "";
                        }
                    }
                }

                // Merged ranges are read and written by address, so the whole merged block gets
                // one value.
                foreach (string address2 in w.MergedCells)
                {
                    var value = PrivateFunction.Report.GetRangeText(w.Cells[address2]);

                    if (string.IsNullOrEmpty(value)) continue;

                    // The logo placeholder becomes a picture named "Logo" at the range's top-left
                    // cell when the saved logo file exists. Otherwise, or when loading fails,
                    // nothing is drawn.
                    if (value == "{@Logo@}")
                    {
                        if (string.IsNullOrWhiteSpace(App.Settings.Report.LogoPath) || !File.Exists(App.Settings.Report.LogoPath))
                            w.Cells[address2].Value = "";
                        else
                        {
                            try
                            {
                                var img = System.Drawing.Image.FromFile(App.Settings.Report.LogoPath);
                                var pic = w.Drawings.AddPicture("Logo", img);

                                // SetPosition is zero-based, so one is subtracted from the cell's
                                // row and column.
                                pic.SetPosition(w.Cells[address2].Start.Row - 1, 0, w.Cells[address2].Start.Column - 1, 0);
                                // Scales the longer side to 170 pixels and keeps the aspect ratio.
                                // Example: 340×170 gives ratio 0.5 and a size of 170×85.
                                var ratio = 170.0 / Math.Max(img.Width, img.Height);
                                pic.SetSize((int)(img.Width * ratio), (int)(img.Height * ratio));
                            }
                            catch
                            {
                                w.Cells[address2].Value = "";
                            }
                        }

                        // The placeholder text is cleared in every case, so the cell never shows
                        // the literal marker.
                        w.Cells[address2].Value = "";
                    }
                    else
                        w.Cells[address2].Value = App.FR.ReplaceAll(ReplaceString(value));
                }

                // With HideErrorMessage on, readings with SYS of zero or below are dropped unless
                // their Condition is 5. This is the same rule GetTableBody uses.
                var ds = Datas.Where(x => !(App.Settings.Report.HideErrorMessage && (x.SYS <= 0)) || x.Condition == 5).ToList();

                // Row i+1 receives ds[i-14], so the first reading lands on worksheet row 15.
                const int RowStart = 14;
                for (int i = RowStart; i <= ds.Count + RowStart - 1; i++)
                {
                    // A Date equal to this value is shown as dashes instead of a converted time.
                    if (ds[i - RowStart].Date == -62135596800)
                    {
                        w.SetValue(i + 1, 1, "---");
                        w.SetValue(i + 1, 2, "---");
                    }
                    else
                    {
                        // Columns A and B get the same DateTime. The number formats applied below
                        // make one show the date and the other the time.
                        w.SetValue(i + 1, 1, DateTimeOffset.FromUnixTimeSeconds(ds[i - RowStart].Date).ToLocalTime().DateTime);
                        w.SetValue(i + 1, 2, DateTimeOffset.FromUnixTimeSeconds(ds[i - RowStart].Date).ToLocalTime().DateTime);
                    }

                    // Zero measurements are written as empty strings, so the cells stay blank
                    // instead of showing 0.
                    w.SetValue(i + 1, 3, ds[i - RowStart].SYS == 0 ? "" : (object)ds[i - RowStart].SYS);
                    w.SetValue(i + 1, 4, ds[i - RowStart].DIA == 0 ? "" : (object)ds[i - RowStart].DIA);
                    w.SetValue(i + 1, 5, ds[i - RowStart].HR == 0 ? "" : (object)ds[i - RowStart].HR);
                    w.SetValue(i + 1, 6, ds[i - RowStart].PP == 0 ? "" : (object)ds[i - RowStart].PP);

                    // CBP layout: central values in columns 7 to 9, AFIB star in 10 and code in
                    // 11. The non-CBP layout puts the star in 7 and the code in 8.
                    if (Options.HasCBP()) // native CBP data in RowData
                    {
                        w.SetValue(i + 1, 7, ds[i - RowStart].CSYS == 0 ? "" : (object)ds[i - RowStart].CSYS);
                        w.SetValue(i + 1, 8, ds[i - RowStart].CDIA == 0 ? "" : (object)ds[i - RowStart].CDIA);
                        w.SetValue(i + 1, 9, ds[i - RowStart].CPP == 0 ? "" : (object)ds[i - RowStart].CPP);

                        // When AFIB is hidden, the star column is left untouched, but the code
                        // keeps its column.
                        if (HideAFIB_IsChecked)
                        {
                            w.SetValue(i + 1, 11, ds[i - RowStart].CODE);
                        }
                        else
                        {
                            w.SetValue(i + 1, 10, ds[i - RowStart].AFIB == 1 ? "★" : "");
                            w.SetValue(i + 1, 11, ds[i - RowStart].CODE);
                        }
                    }
                    else
                    {
                        if (HideAFIB_IsChecked)
                        {
                            w.SetValue(i + 1, 8, ds[i - RowStart].CODE);
                        }
                        else
                        {
                            w.SetValue(i + 1, 7, ds[i - RowStart].AFIB == 1 ? "★" : "");
                            w.SetValue(i + 1, 8, ds[i - RowStart].CODE);
                        }
                    }
                }

                // Formats are applied from row 2 to row 400, so rows beyond 400 keep the
                // template's formatting.
                w.Cells["A2:A400"].Style.Numberformat.Format = App.Settings.General.DateFormat;
                w.Cells["B2:B400"].Style.Numberformat.Format = App.Settings.General.TimeFormat;

                if (HideAFIB_IsChecked)
                {
                    w.SetValue(RowStart, 7, w.GetValue(RowStart, 7));
                }

                // Autofit covers the final used range, including the rows just written.
                w.Cells[w.Dimension.Address].AutoFitColumns();

                w.View.PageLayoutView = false;

                // Save writes the package into the FileStream opened above before both are
                // disposed.
                ep.Save();
            }

            Cursor = null;
            // Clears the wait cursor and offers to open the folder of the written file.
            PrivateFunction.Report.AskOpenfolder(filepath);

        }

        /// <summary> One Customization of page table function
        /// <para> One Customization: Same as the option page. Make sure total data count <br/>
        /// does not exceed one page while with very data at each row </para>
        /// <para>Two Customization: Double the item count per page. While the values of SYS and <br/>
        /// DIA are very big values and require two row </para> 
        /// </summary>
        /// 
        /// 
        /// <param name="TableTemplate"> Table template </param>
        /// <param name="Column"> number of column </param>
        /// <returns> Returns a List of ***data cells</returns>
        private List<string[]> GetTableBody(string TableTemplate, int Column, int ItemCount_FirstPage_OneRow = -1)
        {
            // Clears the shared buffer before filling it with rows, because it may still hold text
            // from ReplaceString.
            sb.Clear();

            var pages = new List<string[]>();
            // Capacity of one column on pages after the first. The first page uses
            // ItemCount_FirstPage_OneRow per column, which defaults to the same 35.
            const int itemCount = 35;
            var nextPageCount = 0;

            if (ItemCount_FirstPage_OneRow == -1)
                ItemCount_FirstPage_OneRow = itemCount;

            // firstPage holds the first page's column bodies and nextPage the page being filled
            // after it. Each slot is one column's HTML rows.
            var firstPage = new string[Column];
            var nextPage = new string[Column];

            // firstPageCount counts lines on the first page only. Example with Column 2: capacity
            // is 70 and the average block takes 2, so 68 readings fit, and slot 0 holds 33 of them.
            float firstPageCount = 0;
            // With more than one column, the average row and a note line go at the top of the
            // first page and use two of its slots. With one column, the average goes after the
            // readings.
            if (Column > 1) //Double Customization
            {
                sb.Append(TableTemplate
                    .Replace("{@Date@}", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average"))
                    .Replace("{@Time@}", "")
                    .Replace("{@SYS_Class@}", "")
                    .Replace("{@SYS@}", PrivateFunction.Report.ValueToString(averageBox.SYS, "0"))
                    .Replace("{@DIA_Class@}", "")
                    .Replace("{@DIA@}", PrivateFunction.Report.ValueToString(averageBox.DIA, "0"))
                    .Replace("{@HR_Class@}", "")
                    .Replace("{@HR@}", PrivateFunction.Report.ValueToString(averageBox.HR, "0"))
                    .Replace("{@PP_Class@}", "")
                    .Replace("{@PP@}", PrivateFunction.Report.ValueToString(averageBox.PP, "0"))

                    .Replace("{@cSYS_Class@}", "")
                    .Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(averageBox.CSYS, "0"))
                    .Replace("{@cDIA_Class@}", "")
                    .Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(averageBox.CDIA, "0"))
                    .Replace("{@cPP_Class@}", "")
                    .Replace("{@cPP@}", PrivateFunction.Report.ValueToString(averageBox.CPP, "0"))

                    .Replace("{@AFIB_Class@}", "")
                    .Replace("{@AFIB@}", "")
                    .Replace("{@CODE@}", "")
                    );
                firstPageCount += 2; //occupancy lines

                //sub title
                if (averageBox.WithoutFirstX)
                    sb.AppendFormat("<tr><td colspan=11>※{0}</td></tr>", LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement"));
                else
                    sb.Append("<tr><td colspan=11>　</td></tr>");
            }

            // Walks the rows in list order. Each appended row is kept in sb until a column is
            // full.
            foreach (var item in Datas)
            {
                // With HideErrorMessage on, readings with SYS of zero or below are skipped unless
                // Condition is 5. Skipped rows take no slot.
                if (App.Settings.Report.HideErrorMessage && (item.SYS <= 0 && item.Condition != 5))
                    continue;

                var time = DateTimeOffset.FromUnixTimeSeconds(item.Date).ToLocalTime();

                // Each field placeholder in the row template is filled. Class placeholders become
                // empty, and AFIB shows a star only when AFIB equals 1.
                sb.Append(TableTemplate
                    .Replace("{@Date@}", item.Date == -62135596800 ? "---" : Extension.GetFormatedDateString(time))
                    .Replace("{@Time@}", item.Date == -62135596800 ? "---" : Extension.GetFormatedTimeString(time))
                    .Replace("{@SYS_Class@}", "")
                    .Replace("{@SYS@}", PrivateFunction.Report.ValueToString(item.SYS))
                    .Replace("{@DIA_Class@}", "")
                    .Replace("{@DIA@}", PrivateFunction.Report.ValueToString(item.DIA))
                    .Replace("{@HR_Class@}", "")
                    .Replace("{@HR@}", PrivateFunction.Report.ValueToString(item.HR))
                    .Replace("{@PP_Class@}", "")
                    .Replace("{@PP@}", PrivateFunction.Report.ValueToString(item.PP))

                    .Replace("{@cSYS_Class@}", "")
                    .Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(item.CSYS))
                    .Replace("{@cDIA_Class@}", "")
                    .Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(item.CDIA))
                    .Replace("{@cPP_Class@}", "")
                    .Replace("{@cPP@}", PrivateFunction.Report.ValueToString(item.CPP))

                    .Replace("{@AFIB_Class@}", "")
                    .Replace("{@AFIB@}", item.AFIB == 1 ? "★" : " ")
                    .Replace("{@CODE@}", item.CODE)
                    .Replace("{@NOTE@}", PrivateFunction.GetNoteFromCode(item.CODE))
                    );

                // Until the first page is full, every reading counts toward firstPageCount. After
                // that, readings go to the following pages and are counted by nextPageCount.
                if (firstPageCount != ItemCount_FirstPage_OneRow * Column)
                {
                    firstPageCount++;
                    // Each time firstPageCount reaches a multiple of 35, the buffered rows close
                    // one column of the first page. Example: firstPageCount 35 fills firstPage[0]
                    // and firstPageCount 70 fills firstPage[1].
                    if (firstPageCount % ItemCount_FirstPage_OneRow == 0)
                    {
                        firstPage[(int)(firstPageCount / ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
                        sb.Clear();
                    }
                }
                else
                {
                    // Later pages fill column by column. Example with Column 1: readings 36 to 70
                    // fill nextPage[0], and at count 35 that page is added and the counter
                    // restarts.
                    nextPageCount += 1;

                    if (nextPageCount % itemCount == 0)
                    {
                        nextPage[nextPageCount / itemCount - 1] = sb.ToString();
                        sb.Clear();

                        // A later page is added only when all of its columns are full. A partly
                        // filled page is handled after the loop.
                        if (nextPageCount == itemCount * Column)
                        {
                            nextPageCount = 0;
                            pages.Add(nextPage);
                            nextPage = new string[Column];
                        }
                    }
                }
            }


            // Example with Column 1 and 20 readings: the spacer and the average row follow the 20
            // rows, and the flush below stores all of them in firstPage[0].
            if (Column == 1)
            {
                sb.Append("<tr><td colspan=11>　</td></tr>");
                sb.Append(TableTemplate
                    .Replace("{@Date@}", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average"))
                    .Replace("{@Time@}", "")
                    .Replace("{@SYS_Class@}", "")
                    .Replace("{@SYS@}", PrivateFunction.Report.ValueToString(averageBox.SYS, "0"))
                    .Replace("{@DIA_Class@}", "")
                    .Replace("{@DIA@}", PrivateFunction.Report.ValueToString(averageBox.DIA, "0"))
                    .Replace("{@HR_Class@}", "")
                    .Replace("{@HR@}", PrivateFunction.Report.ValueToString(averageBox.HR, "0"))
                    .Replace("{@PP_Class@}", "")
                    .Replace("{@PP@}", PrivateFunction.Report.ValueToString(averageBox.PP, "0"))

                    .Replace("{@cSYS_Class@}", "")
                    .Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(averageBox.CSYS, "0"))
                    .Replace("{@cDIA_Class@}", "")
                    .Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(averageBox.CDIA, "0"))
                    .Replace("{@cPP_Class@}", "")
                    .Replace("{@cPP@}", PrivateFunction.Report.ValueToString(averageBox.CPP, "0"))

                    .Replace("{@AFIB_Class@}", "")
                    .Replace("{@AFIB@}", "")
                    .Replace("{@CODE@}", "")
                    );

                if (averageBox.WithoutFirstX)
                    sb.AppendFormat("<tr><td colspan=11>※{0}</td></tr>", LocalizeHelper.GetLocalizedValue<string>("Office_Averagewithoutfirstmeasurement"));
            }

            // Flushes the partly filled last column of the first page. Example: firstPageCount 40
            // with two columns puts the remainder in firstPage[1].
            if (firstPageCount != ItemCount_FirstPage_OneRow * Column)
            {
                firstPage[(int)(firstPageCount / ItemCount_FirstPage_OneRow)] = sb.ToString();
                sb.Clear();
            }

            // Flushes a partly filled column of a later page that has not been added yet.
            // Whatever is still in sb (at least the average row) is stored, also when the
            // row count is an exact multiple of the column size.
            if (sb.Length > 0)
            {
                nextPage[nextPageCount / itemCount] = sb.ToString();
                sb.Clear();
            }


            // The page still being filled is added only if one of its slots holds text, so no
            // empty trailing page is produced.
            for (int i = 0; i < Column; i++)
            {
                if (!string.IsNullOrEmpty(nextPage[i]))
                {
                    pages.Add(nextPage);
                    break;
                }
            }

            // The first page is inserted at index 0 and comes before all later pages. Example:
            // Column 1 with 50 readings returns two pages, the second holding readings 36 to 50
            // and the average.
            pages.Insert(0, firstPage);

            return pages;
        }
        #endregion

        private void Cobobox_SelectedChange(object sender, SelectionChangedEventArgs e)
        {
            // Marking the routed SelectionChanged as handled keeps it from reaching handlers on
            // parent elements.
            e.Handled = true;
        }
        #endregion

        #region dictionary replace 
        private void AddOrUpdate(string key, string newValue)
        {
            if (dictionary.TryGetValue(key, out var oldValue))
            {
                dictionary[key] = newValue;
            }
            else
            {
                dictionary.Add(key, newValue);
            }
        }

        /// <summary> Dictionary init for PDF header </summary>
        private void DicInit()
        {
            //global
            AddOrUpdate("{@Patient ID@}", patient.ID);
            // Every value here is recomputed on each call, which restores real patient data after
            // DicInitForTitle(false).
            AddOrUpdate("{@Patient ID@}", patient.ID);
            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            // "d-none" hides the logo element in the HTML when the saved logo path does not point
            // to an existing file.
            AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
            AddOrUpdate("{@Name@}", patient.Name);
            AddOrUpdate("{@Sex@}", patient.Gender.ToLocString());
            AddOrUpdate("{@Age@}", patient.Age.ToString());
            AddOrUpdate("{@Day of Birth@}", Extension.GetFormatedDateString(DateTimeOffset.FromUnixTimeSeconds(patient.DOB)));
            // When the first row's Date equals the no-time value, its UpdateTime is shown as the
            // measurement date.
            AddOrUpdate("{@Measurement date@}", Extension.GetFormatedDateString(DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date == -62135596800 ? Datas[0].UpdateTime : Datas[0].Date)));
            AddOrUpdate("{@AverageOption@}", "");
            AddOrUpdate("{@AverageSYS@}", PrivateFunction.Report.ValueToString(averageBox.SYS, "0"));
            AddOrUpdate("{@AverageDIA@}", PrivateFunction.Report.ValueToString(averageBox.DIA, "0"));
            AddOrUpdate("{@AverageHR@}", PrivateFunction.Report.ValueToString(averageBox.HR, "0"));

            // Physician is null when Reload found no match. The catch writes a single space
            // instead, and the same pattern covers email and phone.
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

        /// <summary> Dictionary init for Anonymous header pdf </summary>
        private void DicInitForTitle(bool result)
        {
            //global
            AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
            // With false, name, sex, age, birth date, patient ID and physician details become
            // "--". Hospital, logo and measurement date keep their real values.
            AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
            AddOrUpdate("{@Name@}", result ? patient.Name : "--");
            AddOrUpdate("{@Sex@}", result ? patient.Gender.ToLocString() : "--");
            AddOrUpdate("{@Age@}", result ? patient.Age.ToString() : "--");
            AddOrUpdate("{@Day of Birth@}", result ? Extension.GetFormatedDateString(DateTimeOffset.FromUnixTimeSeconds(patient.DOB)) : "--");
            AddOrUpdate("{@Measurement date@}", Extension.GetFormatedDateString(DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date)));
            try
            {
                // With false, the ternary never reads Physician, so no exception occurs. The catch
                // matters only when result is true.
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
            // Only the manual device kind fills the name and message placeholders. For any other
            // device the string comes back unchanged.
            switch (device)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixO3_I_Manual:
                    str = str
                    .Replace("{@DeviceName@}", "TalleTix O3")
                    .Replace("{@DeviceMessage1@}", "")
                    .Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;
            }

            return str;
        }

        /// <summary> Replace Html string with page information </summary>
        /// <param name="str"> Template format </param>
        /// <returns> Data </returns>
        private string ReplaceString(string str)
        {
            // Fills the dictionary on first use. A non-empty dictionary is used as it stands, so
            // callers refresh it with DicInit when values may be stale.
            if (dictionary.Count == 0)
                DicInit();

            // Builds the result in the field sb, which discards anything GetTableBody had left in
            // it.
            sb.Clear();

            int position = 0;
            int start = 0;
            int end = 0;
            while (true)
            {
                // Copies text up to each "{@", then the dictionary value for the full "{@…@}" key,
                // or the key itself when unknown. Example: "ID {@Patient ID@}." with ID A1 gives
                // "ID A1.".
                start = str.IndexOf("{@", position); // indicating the start of the word
                if (start >= 0)
                {
                    end = str.IndexOf("@}", start); // indicating the end of the word

                    int newLength = end - start + 2;
                    sb.Append(str.Substring(position, start - position));

                    var key = str.Substring(start, newLength);
                    if (dictionary.ContainsKey(key))
                        sb.Append(dictionary[str.Substring(start, newLength)]);
                    else
                        sb.Append(key);

                    // Resumes after the closing "@}", so a value containing "{@" is never scanned
                    // again.
                    position = end + 2;
                }
                else
                {
                    // Math.Min keeps Substring in range when the last placeholder ends exactly at
                    // the end of the string.
                    sb.Append(str.Substring(Math.Min(position, str.Length)));
                    break;
                }
            }
            return sb.ToString();
        }
        #endregion   

        /// <summary> Average values shown in the report </summary>
        [AddINotifyPropertyChangedInterface]
        public class Class_AverageBox
        {
            /// <summary>
            /// When true, GetTableBody adds a note to the average block. CalcAverage does not set
            /// this flag.
            /// </summary>
            public bool WithoutFirstX { get; set; }
            public double SYS { get; set; }
            public double DIA { get; set; }
            public double HR { get; set; }
            public double PP { get; set; }
            public double AFIB { get; set; }
            public double CSYS { get; set; }
            public double CDIA { get; set; }
            public double CPP { get; set; }
        }
    }
}
