/*
 * Turns a list of blood-pressure readings from a Type3 device into a PDF report, an anonymous PDF
 * copy and an XLSX workbook, and shows them on a WPF page. Reload must run first. It saves each
 * reading's Exclude flag to the database and keeps only the readings that are not excluded. It
 * also sets the patient, physician, option flags, customization and footer info that both
 * generators read. GeneratePDF and GenerateXLSX run when the messenger tokens registered in Init
 * arrive, and each fills templates from embedded resources by swapping {@...@} tokens through the
 * shared dictionary built by DicInit and ReplaceString. The averages in that dictionary stay zero
 * until CalcAverage has filled averageBox, and GetTableBody cuts the reading rows into page-sized
 * HTML chunks.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TuesPechkin;
using BriveLix.Models;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Models.Report;
using BriveLix.Services;
using BriveLix.Services.Report;
using static BriveLix.Views.Customization;
using BriveLix.Windows;
using WPFLocalizeExtension.Engine;
using static BriveLix.PrivateFunction.Report;
using MessageBox = BriveLix.Windows.MessageBox;

#pragma warning disable IDE0060 // 미사용 매개 변수 제거
#pragma warning disable IDE0051 // 사용되지 않는 private 멤버를 제거합니다.

namespace BriveLix.Pages
{
    /// <summary>
    /// Report_Type3.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Report_Type3 : Page, IReportPage, INotifyPropertyChanged
    {
        #region --- Class ---
        /// <summary>
        /// Bindable holder for the report means; the attribute from the PropertyChanged (Fody)
        /// library adds change notification to these auto-properties so the page's bindings refresh
        /// when CalcAverage writes them.
        /// </summary>
        [AddINotifyPropertyChangedInterface]
        public class AverageBox
        {
            /// <summary>
            /// Records the WithoutFirstDay argument of the last public CalcAverage call; true means
            /// the readings from the first calendar day were left out of every mean below.
            /// </summary>
            public bool WithoutFirstX { get; set; } = false;
            /// <summary>
            /// Means over all kept readings, each taken over positive values only; 0 when no
            /// reading has a positive value for that measure.
            /// </summary>
            public double SYS { get; set; } = 0;
            public double DIA { get; set; } = 0;
            public double HR { get; set; } = 0;
            public double MAP { get; set; } = 0;
            public double PP { get; set; } = 0;

            /// <summary>
            /// Same means restricted to readings whose local hour IsDay accepts (4 to 12
            /// inclusive).
            /// </summary>
            public double SYS_D { get; set; } = 0;
            public double DIA_D { get; set; } = 0;
            public double HR_D { get; set; } = 0;
            public double MAP_D { get; set; } = 0;
            public double PP_D { get; set; } = 0;

            /// <summary>
            /// Same means over the remaining readings, i.e. local hours 0 to 3 and 13 to 23.
            /// </summary>
            public double SYS_N { get; set; } = 0;
            public double DIA_N { get; set; } = 0;
            public double HR_N { get; set; } = 0;
            public double MAP_N { get; set; } = 0;
            public double PP_N { get; set; } = 0;

        }
        #endregion

        #region --- Variable ---
        Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Shared buffer used by both ReplaceString and GetTableBody; each clears it on entry, so
        /// neither may be called while the other is still building output.
        /// </summary>
        StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Null until Reload has run with at least one kept reading; DicInit, SaveData and both
        /// generators dereference it.
        /// </summary>
        Models.DataBase.Patient patient = null;
        /// <summary>
        /// Starts as an empty object but Reload replaces it with a FirstOrDefault lookup, so it can
        /// become null; the token code catches the resulting NullReferenceException.
        /// </summary>
        Models.DataBase.Physician Physician = new Models.DataBase.Physician();

        #region - View Binding Members -

        /// <summary>
        /// Read by DicInit and DicInitForTitle; replaced by a new instance when CalcAverage gets an
        /// empty list.
        /// </summary>
        public AverageBox averageBox = new AverageBox();

        #endregion


        /// <summary>
        /// Rows that fit in one column of the first PDF page; GeneratePDF sets it per language
        /// before calling GetTableBody.
        /// </summary>
        int ItemCount_FirstPage_OneRow;


        /// <summary>
        /// Device ID, firmware, serial, model and options for the PDF footer, filled by Reload and
        /// DefinePdfTitleDeviceMode and applied by ReplaceFooterInfo.
        /// </summary>
        PdfFooterSupportInfo pdfFooterSupport { get; set; } = new PdfFooterSupportInfo();
        #endregion
        /// <summary>
        /// Bindings in the XAML resolve against the page itself, so public properties such as
        /// averageBox, Customization and the HideAFIB flags are the binding sources.
        /// </summary>
        public Report_Type3()
        {
            InitializeComponent();
            DataContext = this;
            #region -- CBP Tab Events, MessageToken Register--
            Init();
            #endregion
        }

#region - Internal Func-
        /// <summary>
        /// Customization must be created before the handlers are registered and before
        /// CustomPathOnText, which reads Customization.Customizedfolder.
        /// </summary>
        void Init()
        {
            Customization = new Property();
            // The two messenger tokens come from this page's own Customization object, so only
            // messages sent with this instance's tokens start GeneratePDF or GenerateXLSX.
            Messenger.Default.EventRegister(this, Customization.GeneratePDFToken, (message) => GeneratePDF(), true);
            Messenger.Default.EventRegister(this, Customization.GenerateXLSXToken, (message) => GenerateXLSX(), true);
            CustomPathOnText();

        }

        void AddOrUpdate(string key, string newValue)
        {
            // If the key exists, update its value
            if (dictionary.TryGetValue(key, out _))
            {
                dictionary[key] = newValue;
            }
            else
            {
                // If the key does not exist, add a new key-value pair
                dictionary.Add(key, newValue);
            }
        }

        /// <summary>
        /// Fills every token with real patient, physician, hospital and average values; it reads
        /// Datas[0], so it needs at least one kept reading.
        /// </summary>
        void DicInit()
        {

            // 이렇게 보완할 수밖에 없음. 2022-03-23
            AddOrUpdate("{@Patient ID@}", patient.ID);
            AddOrUpdate("{@Patient ID@}", patient.ID);


            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            // The empty string leaves the logo element visible, while "d-none" (the Bootstrap
            // class that hides an element) is used when the configured logo file does not exist.
            AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
            AddOrUpdate("{@Name@}", patient.Name);
            AddOrUpdate("{@Sex@}", patient.Gender.ToLocString());
            AddOrUpdate("{@Age@}", patient.Age.ToString());
            AddOrUpdate("{@Day of Birth@}", DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString());
            // The measurement date is the first kept reading's Unix-seconds timestamp, formatted
            // by the project's GetFormatedDateString extension.
            AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date).GetFormatedDateString());
            // Physician can be null after Reload; the catch turns that case into a single space so
            // the token never stays in the output.
            try { AddOrUpdate("{@Physician@}", Physician.ID); } catch (NullReferenceException) { AddOrUpdate("{@Physician@}", " "); }
            try { AddOrUpdate("{@Email@}", Physician.Email); } catch (NullReferenceException) { AddOrUpdate("{@Email@}", " "); }
            try { AddOrUpdate("{@Phone@}", Physician.Phone); } catch (NullReferenceException) { AddOrUpdate("{@Phone@}", " "); }

            // Only SYS, DIA and HR means go into the dictionary; the MAP and PP means in
            // averageBox have no token here.
            AddOrUpdate("{@AverageSYS@}", averageBox.SYS.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageDIA@}", averageBox.DIA.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageHR@}", averageBox.HR.ValueToString(format: "0.0"));

            AddOrUpdate("{@AverageSYS_D@}", averageBox.SYS_D.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageDIA_D@}", averageBox.DIA_D.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageHR_D@}", averageBox.HR_D.ValueToString(format: "0.0"));

            AddOrUpdate("{@AverageSYS_N@}", averageBox.SYS_N.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageDIA_N@}", averageBox.DIA_N.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageHR_N@}", averageBox.HR_N.ValueToString(format: "0.0"));
        }
        /// <summary>
        /// Variant of DicInit for the header of the anonymous PDF: with result false, patient ID,
        /// name, sex, age, birth date and physician fields become "--", while hospital, logo,
        /// measurement date and averages keep their real values.
        /// </summary>
        void DicInitForTitle(bool result)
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
            // When result is false the ternary never touches Physician, so "--" is written even if
            // Physician is null; the catch is reached only for true with a null Physician.
            try { AddOrUpdate("{@Physician@}", result ? Physician.ID : "--"); } catch (NullReferenceException) { AddOrUpdate("{@Physician@}", " "); }
            try { AddOrUpdate("{@Email@}", result ? Physician.Email : "--"); } catch (NullReferenceException) { AddOrUpdate("{@Email@}", " "); }
            try { AddOrUpdate("{@Phone@}", result ? Physician.Phone : "--"); } catch (NullReferenceException) { AddOrUpdate("{@Phone@}", " "); }

            AddOrUpdate("{@AverageSYS@}", averageBox.SYS.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageDIA@}", averageBox.DIA.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageHR@}", averageBox.HR.ValueToString(format: "0.0"));

            AddOrUpdate("{@AverageSYS_D@}", averageBox.SYS_D.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageDIA_D@}", averageBox.DIA_D.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageHR_D@}", averageBox.HR_D.ValueToString(format: "0.0"));

            AddOrUpdate("{@AverageSYS_N@}", averageBox.SYS_N.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageDIA_N@}", averageBox.DIA_N.ValueToString(format: "0.0"));
            AddOrUpdate("{@AverageHR_N@}", averageBox.HR_N.ValueToString(format: "0.0"));
        }
        /// <summary>
        /// Fills the device name and the two localized title lines in the header HTML; any device
        /// value other than Type3 returns the string unchanged, leaving those tokens in place.
        /// </summary>
        string ReplaceDeviceInfo(string str, int device)
        {
            int deviceKind = device;
            switch (deviceKind)
            {
                case (int)ConnectionHelper.DeviceEnum.Type3:
                    str = str.Replace("{@DeviceName@}", "TalleTix O3 ").Replace("{@DeviceMessage1@}", LocalizeHelper.GetLocalizedValue<string>("AmbulatoryBloodPressure")).Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;
            }
            return str;
        }

        string ReplaceString(string str)
        {
            // Builds the dictionary lazily only when it is empty; once filled, later calls reuse
            // whatever values it holds at that moment.
            if (dictionary.Count == 0)
                DicInit();

            sb.Clear();

            int offset = 0;
            int startIndex = 0;
            int closeIndex = 0;
            while (startIndex != -1)
            {
                // Each pass searches from just past the previous token; once none is left, the
                // else branch copies the tail and startIndex of -1 ends the loop.
                startIndex = str.IndexOf("{@", offset);
                if (startIndex >= 0)
                {
                    closeIndex = str.IndexOf("@}", startIndex);
                    sb.Append(str.Substring(offset, startIndex - offset));
                    // The token length includes both 2-character delimiters, hence closeIndex -
                    // startIndex + 2.
                    string tmp = str.Substring(startIndex, closeIndex - startIndex + 2);
                    if (dictionary.ContainsKey(tmp))
                        sb.Append(dictionary[str.Substring(startIndex, closeIndex - startIndex + 2)]);
                    else
                        sb.Append(tmp);
                    // Skips past "@}" so the next search starts after the token just handled.
                    offset = closeIndex + 2;
                }
                else
                    sb.Append(str.Substring(Math.Min(offset, str.Length)));
            }
            // The returned string is a copy, so clearing sb in later calls does not affect it.
            return sb.ToString();
        }

        #region -- Property Factory --



        /// <summary>
        /// The kept readings set by Reload, in the order of the list passed in; GetTableBody groups
        /// rows by day only where readings of one day are contiguous.
        /// </summary>
        public List<Data> Datas { get; set; }
        /// <summary>
        /// Option flags of the kept readings, combined by the Or extension in Reload; AFIB decides
        /// the model name and whether the AFIB controls apply.
        /// </summary>
        public Option Options { get; set; }
        public Property Customization { get; set; }
        /// <summary>
        /// True hides AFIB columns in both reports; Reload forces it true when the data has no AFIB
        /// flag and otherwise loads the saved setting.
        /// </summary>
        public bool HideAFIB_IsChecked { get; set; }
        /// <summary>
        /// True only when the loaded readings carry the AFIB option, so the page can let the user
        /// toggle HideAFIB_IsChecked.
        /// </summary>
        public bool HideAFIB_IsEnable { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #endregion

        #region - Interface-
        /// <summary>
        /// Must run before either generator. The parameter Datas shadows the property, so the
        /// filtering below works on the local list until it is stored at the end.
        /// </summary>
        public void Reload(List<Data> Datas, params object[] Additional)
        {

            // Keeps readings newer than the SevenDay_Average timestamp; Exclude flags of older
            // readings are not written back below.
            Datas = Datas.Where(x => x.Date > ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_Average).ToList();

            //해당 데이터 Exclude 후Import 

            App.DataBase.CN.RunInTransaction(() =>
            {
                // Writes each reading's Exclude flag into its stored row inside one transaction;
                // First throws if a reading's ID has no row.
                Datas.ForEach(x =>
                {
                    var currentData = App.DataBase.CN.Table<Models.DataBase.Data>().First(y => y.ID == x.ID);
                    currentData.Exclude = x.Exclude;
                    App.DataBase.CN.InsertOrReplace(currentData);
                });
            });


            // 제외 후 필터(false, 표시됨)
            Datas = Datas.Where(x => x.Exclude == false).ToList();

            // The property is set before the empty check, so an empty result clears the page's
            // data while patient, Options and footer info keep their previous values.
            this.Datas = Datas;

            if (Datas.Count == 0)
                return;

            // Reloads settings so the hospital, logo, folder and HideAFIB values copied below are
            // the ones currently stored.
            App.SettingsReload();

            patient = Datas[0].Patient;

            // The combined flags come from every kept reading, so one AFIB reading is enough to
            // turn on the AFIB model name and controls.
            Options = (Option)Datas.Or(x => x.Option);

            HideAFIB_IsEnable = Options.HasFlag(Option.AFIB);
            // Example: with no AFIB flag the result is true whatever the setting says; with AFIB
            // it equals the saved HideAFIB setting.
            HideAFIB_IsChecked = !HideAFIB_IsEnable || App.Settings.Report.HideAFIB;

            // FirstOrDefault yields null when the patient's physician is not in the table, and the
            // null-conditional below copes with that.
            Physician = App.DataBase.CN.Table<Models.DataBase.Physician>().Where(x => x.ID == patient.Physician).FirstOrDefault();

            // Seeds the editable customization fields that SaveData later writes back to settings.
            Customization.PatientID = patient.ID;
            Customization.Physician = Physician?.ID;
            Customization.CentreHospital = App.Settings.Report.Hospital;
            Customization.CustomizedLogo = App.Settings.Report.LogoPath;

            // Footer device details come from the last kept reading, while the model in
            // DefinePdfTitleDeviceMode comes from the first reading's Device value.
            pdfFooterSupport.PdfTitle_DeviceID = Datas.Last().DeviceID;
            pdfFooterSupport.PdfTitle_DeviceFW = Datas.Last().DeviceFwVersion;
            pdfFooterSupport.PdfTitle_DeviceSN = Datas.Last().DeviceSN;
            pdfFooterSupport.Options = Datas.Last().Option;

            DefinePdfTitleDeviceMode();

            // Runs again after the settings reload so an empty folder field picks up the stored
            // path or the default one.
            CustomPathOnText();
        }

        /// <summary>
        /// Sets the footer model and model number for Type3 recordings; any other device leaves
        /// both footer fields unchanged.
        /// </summary>
        void DefinePdfTitleDeviceMode()
        {
            int deviceKind = Datas[0].Device;

            switch (deviceKind)
            {
                case (int)ConnectionHelper.DeviceEnum.Type3:

                    // AFIB data uses the fixed "O3 Afib 1G" model key; otherwise the key comes
                    // from the device-kind table. Both lookups use the dictionary indexer, which
                    // throws KeyNotFoundException for a missing key.
                    if (Options.HasFlag(Option.AFIB))
                    {
                        pdfFooterSupport.PdfTitle_DeviceModel = "O3 Afib 1G";
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                    }
                    else
                    {   
                        pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[deviceKind];
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                    }
                    break;

            }
        }

        /// <summary>
        /// Keeps the customization folder and the stored setting in step: an empty folder field
        /// takes the stored path, or App.BasePath\Report when none is stored, and a non-empty field
        /// is written into settings.
        /// </summary>
        void CustomPathOnText()

        {
            string path = System.IO.Path.Combine(App.BasePath, "Report");

            string path2 = App.Settings.Report.CustomizeFolderPathjs;
            if (string.IsNullOrEmpty(Customization.Customizedfolder))
            {
                if (string.IsNullOrEmpty(path2)) { Customization.Customizedfolder = path; } else
                { Customization.Customizedfolder = path2; }

            }
            else
            {
                // This only changes the in-memory settings; SaveData calls App.SettingsSave to
                // store them.
                App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            }
        }

        /// <summary>
        /// Reads Options, so Reload must have run with data first; the HideAFIB choice is stored
        /// only when the data actually has AFIB.
        /// </summary>
        private void SaveData()
        {
            // Without AFIB data HideAFIB_IsChecked is forced true, so skipping this line keeps
            // that forced value out of the user's saved setting.
            if (Options.HasFlag(Option.AFIB)) App.Settings.Report.HideAFIB = HideAFIB_IsChecked;
            App.Settings.Report.Hospital = Customization.CentreHospital;
            App.Settings.Report.LogoPath = Customization.CustomizedLogo;
            App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            App.SettingsSave();
        }

        /// <summary>
        /// async void because it is a message handler; everything after the short delay runs on the
        /// UI thread.
        /// </summary>
        private async void GeneratePDF()
        {
            SaveData();

            // Stops with a message when no reading has a positive systolic value, since every
            // table and average would then be empty.
            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }

            #region -- Create Summarisation Report --
            this.Cursor = Cursors.Wait;
            // Yields to the dispatcher so the wait cursor is drawn before the long synchronous
            // template and PDF work starts.
            await Task.Delay(20);
            int Doc_NoCBP_Column = 1;

            // Russian text needs more vertical space, so the first page holds 30 rows instead of
            // 35.
            string lang = App.Settings.General.Lang;
            if (lang.Equals("ru"))
            { ItemCount_FirstPage_OneRow = 30; }
            else
            { ItemCount_FirstPage_OneRow = 35; }

            DateTime FirstTime = DateTimeOffset.FromUnixTimeSeconds(Datas.First().Date).LocalDateTime;

            StringBuilder sb = new StringBuilder();
            Assembly asm = Assembly.GetEntryAssembly();
            string Html_bootstrap = "";
            string Html_style = "";
            string Html_header = "";
            string TableTemplate_NoCBP = "";
            string Html_headerAnonymous = "";
            // Manifest resource names are the entry assembly name with spaces turned into
            // underscores, followed by the folder path joined with dots.
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + @".HtmlTemplate.bootstrap.min.css"), Encoding.UTF8))
            { Html_bootstrap = stream.ReadToEnd(); }
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + @".HtmlTemplate.style.css"), Encoding.UTF8))
            { Html_style = stream.ReadToEnd(); }
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + @".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
            { Html_header = stream.ReadToEnd(); }

            string html_template;
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + @".HtmlTemplate.Type3.HtmlTemplate.html"), Encoding.UTF8))
            { html_template = stream.ReadToEnd(); }
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + @".HtmlTemplate.Type3.HtmlPart_Row.hp"), Encoding.UTF8))
            { TableTemplate_NoCBP = stream.ReadToEnd(); }
            string html_RowData_NotCBP;
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + @".HtmlTemplate.Type3.HtmlPart_RowData_NotCBP.hp"), Encoding.UTF8))
            { html_RowData_NotCBP = stream.ReadToEnd(); }
            // AFIB cells are hidden first with the Bootstrap "d-none" class, so the later token
            // pass never sees their AFIB placeholders.
            if (HideAFIB_IsChecked)
            {
                html_template = html_template.Replace("{@AFIB_Class@}", "d-none");
                TableTemplate_NoCBP = TableTemplate_NoCBP.Replace("{@AFIB_Class@}", "d-none");
                html_RowData_NotCBP = html_RowData_NotCBP.Replace("{@AFIB_Class@}", "d-none");
            }

            this.Cursor = Cursors.Wait;

            // Rebuilds the dictionary with real patient values, overwriting any "--" left by an
            // earlier anonymous header.
            DicInit();
            html_template = App.FR.ReplaceAll(html_template);
            Html_header = App.FR.ReplaceAll(Html_header);


            html_RowData_NotCBP = App.FR.ReplaceAll(html_RowData_NotCBP);

            // Device tokens are replaced before ReplaceString, which would otherwise copy them
            // unchanged because the dictionary holds no device keys.
            Html_header = ReplaceDeviceInfo(Html_header, Datas[0].Device);
            Html_header = ReplaceString(Html_header);
            html_template = ReplaceString(html_template);
            html_RowData_NotCBP = ReplaceString(html_RowData_NotCBP);

            html_template = html_template.Replace("{@Miretix_Logo@}", Properties.Resources.Logo);
            html_template = pdfFooterSupport.ReplaceFooterInfo(html_template);

            // The CSS is added after every token pass, so ReplaceString never scans the stylesheet
            // text.
            Html_header = Html_header.Replace("{$bootstrap$}", Html_bootstrap);
            html_template = html_template.Replace("{$bootstrap$}", Html_bootstrap);
            Html_header = Html_header.Replace("{$style$}", Html_style);
            html_template = html_template.Replace("{$style$}", Html_style);

            string html_CBP_Page1 = html_template;

            // The row-data fragment is spliced into the page body; the per-row table chunks go
            // into the placeholders below.
            html_template = html_template.Replace("{@RowData@}", html_RowData_NotCBP);


            sb.Clear();
            // With one column, element [0] is the first-page array holding a single chunk of up to
            // ItemCount_FirstPage_OneRow rows.
            List<string[]> Data_PagesString = GetTableBody(TableTemplate_NoCBP, Doc_NoCBP_Column, ItemCount_FirstPage_OneRow);

            // Only the first-page array is placed into the template; placeholder i takes chunk i,
            // and a null chunk also marks that row block hidden.
            for (int i = 0; i < Data_PagesString[0].Length; i++)
            {
                if (Data_PagesString[0][i] == null)
                    html_template = html_template.Replace("{@visibility_row" + i + "@}", "hidden");
                html_template = html_template.Replace("{!HtmlPart_Row" + i + "!}", Data_PagesString[0][i]);
            }



            // TuesPechkin converter that runs the embedded wkhtmltopdf toolset unpacked into a
            // temp folder.
            IConverter converter =
                        new StandardConverter(
                            new PdfToolset(
                                new WinAnyCPUEmbeddedDeployment(
                                    new TempFolderDeployment())));
            // The header has to be given as an HTML file URL, so it is written to a uniquely named
            // temp file.
            string headerPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");

            File.WriteAllText(headerPath, Html_header);

            var headerSettings = new HeaderSettings
            {
                HtmlUrl = headerPath
            };

            // A4 at 300 DPI; the 3.5 cm top margin is the space kept for the HTML header on each
            // page.
            HtmlToPdfDocument document = new HtmlToPdfDocument
            {
                GlobalSettings = {
                    DPI = 300,
                    ImageDPI = 600,
                    ProduceOutline = true,
                    ColorMode = GlobalSettings.DocumentColorMode.Color,
                    DocumentTitle = "TalleTix Analyzer" + " Report",
                    PaperSize = (PechkinPaperSize)PaperKind.A4,
                    Margins = new MarginSettings
                    {
                        Top = 3.5,
                        Bottom = 0.9,
                        Left = 0,
                        Right = 0,
                        Unit = Unit.Centimeters
                    }
                },
                Objects = {
                    new ObjectSettings {
                        // 96/72 (about 1.33) is the ratio of CSS pixels to PDF points, used to
                        // scale the page.
                        LoadSettings = new LoadSettings { ZoomFactor = 96d / 72d},
                        HtmlText = html_template,
                        HeaderSettings = headerSettings,
                        FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                    }
                 }
            };

            byte[] result;
            // The finally block removes the temp header file even when conversion throws.
            try
            {
                result = converter.Convert(document);
            }
            finally
            {
                File.Delete(headerPath);
            }

            // The file name is built from the first reading's device kind, the file format and the
            // patient.
            string filepath = Services.Report.Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.pdf, patient);
            File.WriteAllBytes(filepath, result);

            this.Cursor = null;

            //Anonymous File
            string filepathAnonymous = Services.Report.Tools.GenerateAnonymFile(FileFormat.pdf, patient);
            // When GenerateAnonymFile returns "OV5", a message is shown and the method returns:
            // the named PDF is already saved, but no anonymous copy is made and AskOpenfolder is
            // not called.
            if (filepathAnonymous.Equals("OV5"))
            { MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>(" PDFOccopied")); return; }
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + @".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
            { Html_headerAnonymous = stream.ReadToEnd(); }
            // Only the header is rebuilt with "--" patient fields; the dictionary keeps these
            // values until the next DicInit.
            DicInitForTitle(false);
            Html_headerAnonymous = App.FR.ReplaceAll(Html_headerAnonymous);
            Html_headerAnonymous = ReplaceDeviceInfo(Html_headerAnonymous, Datas[0].Device);
            Html_headerAnonymous = ReplaceString(Html_headerAnonymous);
            Html_headerAnonymous = Html_headerAnonymous.Replace("{$bootstrap$}", Html_bootstrap);
            Html_headerAnonymous = Html_headerAnonymous.Replace("{$style$}", Html_style);
            IConverter converter01 =
                        new StandardConverter(
                            new PdfToolset(
                                new WinAnyCPUEmbeddedDeployment(
                                    new TempFolderDeployment())));
            string headerPathAnonymous = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");

            File.WriteAllText(headerPathAnonymous, Html_headerAnonymous);

            var headerSettingsAnonymous = new HeaderSettings
            {
                HtmlUrl = headerPathAnonymous
            };

            HtmlToPdfDocument documentAnonymous = new HtmlToPdfDocument
            {
                GlobalSettings = {
                    DPI = 300,
                    ImageDPI = 600,
                    ProduceOutline = true,
                    ColorMode = GlobalSettings.DocumentColorMode.Color,
                    DocumentTitle = "TalleTix Analyzer" + " Report",
                    PaperSize = (PechkinPaperSize)PaperKind.A4,
                    Margins = new MarginSettings
                    {
                        Top = 3.5,
                        Bottom = 0.9,
                        Left = 0,
                        Right = 0,
                        Unit = Unit.Centimeters
                    }
                },
                Objects = {
                    new ObjectSettings {
                        // The body is the same html_template as the named report; only the header
                        // file differs between the two documents.
                        LoadSettings = new LoadSettings { ZoomFactor = 96d / 72d},
                        HtmlText = html_template,
                        HeaderSettings = headerSettingsAnonymous,
                        FooterSettings = new FooterSettings { CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer") }
                    }
                 }
            };

            byte[] result01;
            try
            {
                result01 = converter01.Convert(documentAnonymous);
            }
            finally
            {
                File.Delete(headerPathAnonymous);
            }
            // Only the named report's path is offered to the user below; the anonymous copy is
            // written next to whatever path GenerateAnonymFile chose.
            File.WriteAllBytes(filepathAnonymous, result01);

            this.Cursor = null;

            AskOpenfolder(filepath);
            #endregion
        }

        /// <summary>
        /// Builds the XLSX report from the embedded workbook template: tokens in the "Report" sheet
        /// are replaced, the logo is placed, and one row is written per kept reading.
        /// </summary>
        private void GenerateXLSX()
        {
            SaveData();

            // Same guard as the PDF: no reading with a positive SYS means no report.
            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            #region -- Create Detail Report --
            this.Cursor = Cursors.Wait;
            Assembly asm = Assembly.GetEntryAssembly();
            // Template bytes come from an embedded resource named like the HTML templates.
            Stream stream = asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + @".ExcelTemplate.Type3.Template.xlsx");

            DicInit();
            string filepath = Services.Report.Tools.GenerateFileName((ConnectionHelper.DeviceEnum)Datas.First().Device, FileFormat.xlsx, patient);
            // EPPlus opens the template stream and Save writes the filled workbook into the newly
            // created file at filepath.
            using (FileStream newfile = new FileStream(filepath, FileMode.Create))
            using (ExcelPackage excelPackage = new ExcelPackage(newfile, stream))
            {
                // The template must contain a sheet named "Report"; the indexer returns null
                // otherwise.
                ExcelWorksheet wp = excelPackage.Workbook.Worksheets["Report"];

                // Dimension covers only cells that hold data, so the loops visit just the used
                // block of the template.
                ExcelAddressBase ArrayRange = wp.Dimension;
                #region -- Text Replace --
                for (int iRow = ArrayRange.Start.Row; iRow <= ArrayRange.End.Row; iRow++)
                {
                    for (int iCol = ArrayRange.Start.Column; iCol <= ArrayRange.End.Column; iCol++)
                    {
                        // Cells inside merged ranges are skipped here and handled once per range
                        // in the merged-cell loop below.
                        if (wp.Cells[iRow, iCol].Merge) continue;
                        string i = GetRangeText(wp.Cells[iRow, iCol]);
                        if (string.IsNullOrEmpty(i)) continue;
                        // ReplaceString runs before App.FR.ReplaceAll on each cell, the reverse of
                        // the PDF path.
                        wp.Cells[iRow, iCol].Value = App.FR.ReplaceAll(ReplaceString(i));
                        // The AFIB test uses the cell's original text, so any template cell
                        // mentioning "afib" in any case is blanked when AFIB is hidden.
                        if (HideAFIB_IsChecked && i.ToLower().Contains("afib"))
                            wp.Cells[iRow, iCol].Value = "";
                    }
                }
                #endregion


                // MergedCells yields range addresses such as "A1:C3"; wp.Cells[i] reads the text
                // of the whole range.
                foreach (string i in wp.MergedCells)
                {
                    string text = GetRangeText(wp.Cells[i]);
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    else if (text == "{@Logo@}")
                    {
                        switch (text)
                        {
                            case "{@Logo@}":
                                // A missing or blank logo path only clears the token; any failure
                                // loading or placing the image also clears it in the catch.
                                if (string.IsNullOrWhiteSpace(App.Settings.Report.LogoPath) || !File.Exists(App.Settings.Report.LogoPath))
                                {
                                    wp.Cells[i].Value = "";
                                }
                                else
                                {
                                    try
                                    {
                                        System.Drawing.Image img = System.Drawing.Image.FromFile(App.Settings.Report.LogoPath);
                                        ExcelPicture picture = wp.Drawings.AddPicture("Logo", img);
                                        // SetPosition takes zero-based row and column indices,
                                        // hence the -1 on the one-based cell address.
                                        picture.SetPosition(wp.Cells[i].Start.Row - 1, 0, wp.Cells[i].Start.Column - 1, 0);

                                        // Fits the longer side to 170 pixels and keeps the aspect
                                        // ratio; a 340x170 image gives scale 0.5 and a 170x85
                                        // picture.
                                        double scale = 170.0 / Math.Max(img.Width, img.Height);

                                        picture.SetSize((int)(img.Width * scale), (int)(img.Height * scale));
                                    }
                                    catch
                                    {
                                        wp.Cells[i].Value = "";
                                    }
                                }
                                break;
                        }

                        // The token text is cleared after a logo is placed as well, so the picture
                        // sits over an empty merged cell.
                        wp.Cells[i].Value = "";

                        continue;
                    }

                    // Other merged ranges get the same two-stage replacement as single cells.
                    wp.Cells[i].Value = App.FR.ReplaceAll(ReplaceString(text));
                }


                //Tabular Data
                List<Data> LData = Datas.ToList();
                // Data rows start one row below BaseIndex: reading 0 goes to row 15 and reading n
                // to row 15 + n, under the heading row 14.
                int BaseIndex = 14;
                for (int i = BaseIndex; i <= LData.Count + BaseIndex - 1; i++)
                {
                    // Columns A and B get the same local DateTime; the number formats set below
                    // show A as a date and B as a time.
                    wp.SetValue(i + 1, 1, DateTimeOffset.FromUnixTimeSeconds(LData[i - BaseIndex].Date).ToLocalTime().DateTime);
                    wp.SetValue(i + 1, 2, DateTimeOffset.FromUnixTimeSeconds(LData[i - BaseIndex].Date).ToLocalTime().DateTime);
                    // Zero values are written as empty strings so missing measurements show as
                    // blank cells instead of 0.
                    wp.SetValue(i + 1, 3, LData[i - BaseIndex].SYS == 0 ? "" : (object)LData[i - BaseIndex].SYS);
                    wp.SetValue(i + 1, 4, LData[i - BaseIndex].DIA == 0 ? "" : (object)LData[i - BaseIndex].DIA);
                    wp.SetValue(i + 1, 5, LData[i - BaseIndex].HR == 0 ? "" : (object)LData[i - BaseIndex].HR);
                    wp.SetValue(i + 1, 6, LData[i - BaseIndex].PP == 0 ? "" : (object)LData[i - BaseIndex].PP);

                    // With AFIB hidden, CODE moves into column 7 and column 8 stays empty;
                    // otherwise column 7 holds a star for AFIB readings and column 8 the code.
                    if (HideAFIB_IsChecked)
                    {
                        wp.SetValue(i + 1, 7, LData[i - BaseIndex].CODE);
                    }
                    else
                    {
                        wp.SetValue(i + 1, 7, LData[i - BaseIndex].AFIB == 1 ? "★" : "");
                        wp.SetValue(i + 1, 8, LData[i - BaseIndex].CODE);
                    }
                }
                // Formats are applied to fixed ranges A2:A400 and B2:B400 using the user's
                // configured date and time formats.
                wp.Cells["A2:A400"].Style.Numberformat.Format = App.Settings.General.DateFormat;
                wp.Cells["B2:B400"].Style.Numberformat.Format = App.Settings.General.TimeFormat;
                // Keeps the heading in step with the shifted data: the column 8 heading moves into
                // column 7 and column 8's heading is cleared.
                if (HideAFIB_IsChecked)
                {
                    wp.SetValue(BaseIndex, 7, wp.GetValue(BaseIndex, 8));
                    wp.SetValue(BaseIndex, 8, null);
                }

                // Column widths are fitted after all values are written, over the final used
                // range.
                wp.Cells[wp.Dimension.Address].AutoFitColumns();
                wp.View.PageLayoutView = false;
                // Save writes to the FileStream passed to the package; disposing the using blocks
                // closes the file.
                excelPackage.Save();
            }

            this.Cursor = null;
            AskOpenfolder(filepath);
            #endregion
        }

        /// <summary>
        /// Splits reading rows into HTML chunks per page and per column. Element [0] holds the
        /// first page, with Column chunks of ItemCount_FirstPage_OneRow rows each; the following
        /// elements hold later pages, with Column chunks of PageStandard (60) rows each. Day header
        /// rows count toward these limits like data rows.
        /// </summary>
        List<string[]> GetTableBody(string TableTemplate, int Column, int ItemCount_FirstPage_OneRow)
        {
            sb.Clear();
            List<string[]> Data_DetailPages = new List<string[]>();
            // Row count of one column on every page after the first.
            int PageStandard = 60;
            int TableIndex = 0;
            // Slot c holds the HTML of column c of the first page; an unused slot stays null,
            // which GeneratePDF treats as a hidden row block.
            string[] Data_DetailPages_FirstPage = new string[Column];
            string[] Data_DetailPages_TempPage = new string[Column];
            // Day-of-month of the previous reading; 0 matches no real day, so the first reading
            // always starts with a day header.
            int index = 0;
            int day = 1;
            float TableCount = 0;



            foreach (Data item in Datas)
            {
                DateTimeOffset DTO = DateTimeOffset.FromUnixTimeSeconds(item.Date).ToLocalTime();
                // A new "Day N" header row goes in whenever the local day-of-month differs from
                // the previous reading's; N counts up from 1.
                if (index != DTO.Day)
                {
                    // The header row's date cell spans four columns and every value cell is hidden
                    // with "d-none".
                    sb.Append(TableTemplate
                        .Replace("{@DateTimeAddenRule@}", "colspan=\"4\"")
                        .Replace("{@Date@}", "<b>" + string.Format(LocalizeHelper.GetLocalizedValue<string>("SevenDay_DayX"), day++) + "</b>")
                        .Replace("{@Time@}", "")
                        .Replace("{@SYS_Class@}", "d-none")
                        .Replace("{@SYS@}", "")
                        .Replace("{@DIA_Class@}", "d-none")
                        .Replace("{@DIA@}", "")
                        .Replace("{@HR_Class@}", "d-none")
                        .Replace("{@HR@}", "")
                        .Replace("{@MAP_Class@}", "d-none")
                        .Replace("{@MAP@}", "")
                        .Replace("{@PP_Class@}", "d-none")
                        .Replace("{@PP@}", "")
                        .Replace("{@cSYS_Class@}", "d-none")
                        .Replace("{@cSYS@}", "")
                        .Replace("{@cDIA_Class@}", "d-none")
                        .Replace("{@cDIA@}", "")
                        .Replace("{@cPP_Class@}", "d-none")
                        .Replace("{@cPP@}", "")
                        .Replace("{@AFIB_Class@}", "d-none")
                        .Replace("{@AFIB@}", "")
                        .Replace("{@CODE@}", "")
                        .Replace("{@NOTE@}", "")
                        );


                    //페이지 분기
                    if (TableCount != ItemCount_FirstPage_OneRow * Column)
                    {
                        #region First
                        // First-page phase: TableCount counts rows up to
                        // ItemCount_FirstPage_OneRow * Column. Example with 35 rows per column:
                        // when row 35 is counted, the buffer becomes chunk 0 and the buffer starts
                        // empty again.
                        TableCount++;
                        if ((TableCount) % ItemCount_FirstPage_OneRow == 0)
                        {
                            // TableCount / ItemCount_FirstPage_OneRow is the 1-based number of the
                            // column just filled, so -1 gives its slot.
                            Data_DetailPages_FirstPage[(int)(TableCount / ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
                            sb.Clear();
                        }
                        #endregion
                    }
                    else
                    {
                        #region Else
                        // Later-page phase, entered once the first page is full: every 60 rows
                        // close one column, and after Column columns the finished page is added
                        // and a fresh array is started.
                        TableIndex++;
                        if (TableIndex % PageStandard == 0)
                        {
                            Data_DetailPages_TempPage[TableIndex / PageStandard - 1] = sb.ToString();
                            sb.Clear();
                            if (TableIndex == PageStandard * Column)
                            {
                                TableIndex = 0;
                                Data_DetailPages.Add(Data_DetailPages_TempPage);
                                Data_DetailPages_TempPage = new string[Column];
                            }
                        }
                        #endregion
                    }

                    // Updated only when a header is emitted, so readings on the same day add no
                    // further headers.
                    index = DTO.Day;
                }


                bool Day = IsDay(DTO.Hour);

                // Data row for one reading; ValueToString("") presumably gives an empty cell for
                // missing values, AFIB shows a star, and the note text comes from the reading's
                // code.
                sb.Append(TableTemplate
                    .Replace("{@Date@}", DTO.GetFormatedDateString())
                    .Replace("{@Time@}", DTO.GetFormatedTimeString())
                    .Replace("{@SYS_Class@}", "")
                    .Replace("{@SYS@}", item.SYS.ValueToString(""))
                    .Replace("{@DIA_Class@}", "")
                    .Replace("{@DIA@}", item.DIA.ValueToString(""))
                    .Replace("{@HR_Class@}", "")
                    .Replace("{@HR@}", item.HR.ValueToString(""))
                    .Replace("{@MAP_Class@}", "")
                    .Replace("{@MAP@}", item.MAP.ValueToString(""))
                    .Replace("{@PP_Class@}", "")
                    .Replace("{@PP@}", item.PP.ValueToString(""))
                    .Replace("{@cSYS_Class@}", "")
                    .Replace("{@cSYS@}", item.CSYS.ValueToString(""))
                    .Replace("{@cDIA_Class@}", "")
                    .Replace("{@cDIA@}", item.CDIA.ValueToString(""))
                    .Replace("{@cPP_Class@}", "")
                    .Replace("{@cPP@}", item.CPP.ValueToString(""))
                    .Replace("{@AFIB_Class@}", "")
                    .Replace("{@AFIB@}", item.AFIB == 1 ? "★" : " ")
                    .Replace("{@CODE@}", item.CODE)
                    .Replace("{@NOTE@}", PrivateFunction.GetNoteFromCode(item.CODE))
                    );


                // The same page-counting step as after the day header, applied to the data row
                // just appended.
                if (TableCount != ItemCount_FirstPage_OneRow * Column)
                {
                    #region First
                    TableCount++;
                    if ((TableCount) % ItemCount_FirstPage_OneRow == 0)
                    {
                        Data_DetailPages_FirstPage[(int)(TableCount / ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
                        sb.Clear();
                    }
                    #endregion
                }
                else
                {
                    #region Else
                    TableIndex++;
                    if (TableIndex % PageStandard == 0)
                    {
                        Data_DetailPages_TempPage[TableIndex / PageStandard - 1] = sb.ToString();
                        sb.Clear();
                        if (TableIndex == PageStandard * Column)
                        {
                            TableIndex = 0;
                            Data_DetailPages.Add(Data_DetailPages_TempPage);
                            Data_DetailPages_TempPage = new string[Column];
                        }
                    }
                    #endregion
                }
            }

            // FirstPage의 마지막 토막, 
            if (TableCount != ItemCount_FirstPage_OneRow * Column)
            {
                // Leftover rows of an unfilled first page go into the next free column slot; with
                // Column 1 and 20 rows, 20 / 35 = 0 puts them in slot 0.
                Data_DetailPages_FirstPage[(int)(TableCount / ItemCount_FirstPage_OneRow)] = sb.ToString();
                sb.Clear();
            }
            // SecondPage의 마지막 토막
            if (TableIndex % PageStandard != 0)
            {
                // Leftover rows of a partly filled later page go into the column after the last
                // full one.
                Data_DetailPages_TempPage[TableIndex / PageStandard] = sb.ToString();
                sb.Clear();
            }

            // The partial last page is added only when one of its slots has content, so an array
            // left empty after a reset is dropped.
            for (int i = 0; i < Column; i++)
            {
                if (!string.IsNullOrEmpty(Data_DetailPages_TempPage[i]))
                {
                    Data_DetailPages.Add(Data_DetailPages_TempPage);
                    break;
                }
            }


            // The first page is inserted in front so callers always find it at index 0, even when
            // no later pages exist.
            Data_DetailPages.Insert(0, Data_DetailPages_FirstPage);
            return Data_DetailPages;
        }

        /// <summary>
        /// Local hours 4 through 12 inclusive count as day: 12:59 is day, while 13:00 and 03:59 are
        /// night.
        /// </summary>
        bool IsDay(int Hour)
        {
            return (Hour >= 4 && Hour <= 12);
        }

        /// <summary>
        /// Public entry that can drop the first calendar day before averaging; an empty list resets
        /// averageBox to all zeros.
        /// </summary>
        public void CalcAverage(List<Data> Datas, bool WithoutFirstDay)
        {
            #region -- 맨처음은 전체 평균 --
            if (Datas.Count == 0)
            {
                averageBox = new AverageBox();
                return;
            }
            DateTimeOffset DTO = DateTimeOffset.FromUnixTimeSeconds(Datas.First().Date);
            var localTime = DTO.ToLocalTime();
            int year = localTime.Year;
            int month = localTime.Month;
            int day = localTime.Day;
            int hour = 0;
            int minute = 0;
            int second = 0;
            // Local midnight of the first reading's date, built with the machine's current UTC
            // offset rather than the offset in force on that date.
            DTO = new DateTimeOffset(year, month, day, hour, minute, second, DateTimeOffset.Now.Offset);
            // Cut-off for WithoutFirstDay: a first reading at 21:30 gives the next midnight, so
            // every reading before it is left out.
            var first = DTO.AddDays(1);

            #endregion

            averageBox.WithoutFirstX = WithoutFirstDay;
            // The list passed on may be empty after filtering, in which case the private overload
            // sets every mean to 0.
            CalcAverage(WithoutFirstDay ? Datas.Where(x => x.Date >= first.ToUnixTimeSeconds()).ToList() : Datas);
        }

        /// <summary>
        /// Fills every mean in averageBox from the given readings, using only values above zero.
        /// </summary>
        private void CalcAverage(List<Data> Datas)
        {
            // The cast to double? makes Average return null instead of throwing when no positive
            // value exists, and ?? maps that to 0. Example: SYS values 120, 0 and 130 give 125.
            averageBox.SYS = Datas.Select(x => x.SYS).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.DIA = Datas.Select(x => x.DIA).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.HR = Datas.Select(x => x.HR).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.MAP = Datas.Select(x => x.MAP).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.PP = Datas.Select(x => x.PP).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;

            List<Data> DayData = new List<Data>();
            List<Data> NightData = new List<Data>();

            // Each reading goes to exactly one of the two lists, by the local hour of its
            // timestamp as judged by IsDay.
            Datas.ForEach(x =>
            {
                DateTimeOffset DTO = DateTimeOffset.FromUnixTimeSeconds(x.Date);
                var localTime = DTO.ToLocalTime();
                if (IsDay(localTime.Hour))
                {
                    DayData.Add(x);
                }
                else
                {
                    NightData.Add(x);
                }
            }
            );

            // Day means use the same positive-only, zero-on-empty rule as the overall means.
            averageBox.SYS_D = DayData.Select(x => x.SYS).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.DIA_D = DayData.Select(x => x.DIA).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.HR_D = DayData.Select(x => x.HR).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.MAP_D = DayData.Select(x => x.MAP).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.PP_D = DayData.Select(x => x.PP).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;

            // Night means over the readings IsDay rejects, with the same rule.
            averageBox.SYS_N = NightData.Select(x => x.SYS).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.DIA_N = NightData.Select(x => x.DIA).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.HR_N = NightData.Select(x => x.HR).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.MAP_N = NightData.Select(x => x.MAP).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
            averageBox.PP_N = NightData.Select(x => x.PP).Where(x => x > 0).Select(x => (double?)x).Average() ?? 0;
        }





        #endregion
    }
}
