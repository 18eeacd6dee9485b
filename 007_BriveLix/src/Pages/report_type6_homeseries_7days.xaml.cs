/*
 * Builds a seven-day home blood pressure report from stored measurement records and exports it as
 * a PDF through TuesPechkin and as an XLSX workbook through EPPlus. Reload filters the records by
 * date, saves their Exclude flags, keeps the rest in Datas, and fills the patient, physician,
 * customization and footer fields; CalcAverage fills averageBox separately. GeneratePDF and
 * GenerateXLSX run when messages carrying Customization's tokens arrive: each loads embedded
 * templates, fills the shared placeholder dictionary through DicInit and swaps "{@key@}" markers
 * through ReplaceString, and the PDF path also splits rows into page columns with GetTableBody.
 * Reload must have kept at least one record before an export, since DicInit reads Datas[0] and
 * patient, and averages appear only if CalcAverage ran beforehand.
 */
using GalaSoft.MvvmLight.Messaging;
using LiveCharts;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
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
using BriveLix.Services.Report;
using static BriveLix.Views.Customization;
using static BriveLix.ConnectionHelper;
using MessageBox = BriveLix.Windows.MessageBox;

namespace BriveLix.Pages
{
    /// <summary>
    /// Report_Type6_HomeSeries_7Days.xaml 的互動邏輯
    /// </summary>
    public partial class Report_Type6_HomeSeries_7Days:Page, IReportPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Reload from the first kept record; stays null until Reload keeps at least one
        /// record, and every dictionary fill and file name depends on it.
        /// </summary>
        private Patient patient;
        /// <summary>
        /// Chosen in GeneratePDF from the UI language: 30 rows for "ru", 35 otherwise. It is passed
        /// to GetTableBody, whose parameter of the same name hides this field.
        /// </summary>
        private int ItemCount_FirstPage_OneRow;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The page is its own DataContext, so this event is what refreshes the XAML bindings.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //Normal usage
        #region Public Property
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Data> datas;

        /// <summary>
        /// Records kept by Reload after the date filter and exclusion. Datas[0] supplies the
        /// device, date and patient for the dictionary. Equals on a List compares references, so
        /// assigning any new list raises the change.
        /// </summary>
        public List<Data> Datas
        {
            get => datas;

            set
            {
                if (Equals(Datas, value)) return;
                datas = value;
                OnPropertyChanged(nameof(Datas));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Property customization;

        /// <summary>
        /// Created in Init before the messenger registrations, because its GeneratePDFToken and
        /// GenerateXLSXToken are the message keys. It also carries the hospital, logo and folder
        /// that SaveData writes back to settings.
        /// </summary>
        public Property Customization
        {
            get => customization;

            set
            {
                if (Equals(customization, value)) return;
                customization = value;
                OnPropertyChanged(nameof(Customization));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Option options;

        /// <summary>
        /// Reload reads the AFIB flag from this value into HideAFIB_IsEnable each time it keeps
        /// records.
        /// </summary>
        public Option Options
        {
            get => options;

            set
            {
                if (options == value) return;
                options = value;
                OnPropertyChanged(nameof(Options));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool hideAFIB_IsEnable;

        /// <summary>
        /// Refreshed by Reload from Options.HasFlag(Option.AFIB) and exposed for binding.
        /// </summary>
        public bool HideAFIB_IsEnable
        {
            get => hideAFIB_IsEnable;

            set
            {
                if (hideAFIB_IsEnable == value) return;
                hideAFIB_IsEnable = value;
                OnPropertyChanged(nameof(HideAFIB_IsEnable));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string pdfTitle_DeviceFW;

        public string PdfTitle_DeviceFW
        {
            get => pdfTitle_DeviceFW;

            set
            {
                if (string.Equals(pdfTitle_DeviceFW, value, StringComparison.Ordinal)) return;
                pdfTitle_DeviceFW = value;
                OnPropertyChanged(nameof(PdfTitle_DeviceFW));
            }
        }
        #endregion

        #region Dictionary Operation
        private readonly Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Inserts the key or overwrites its value, so the last write for a key wins.
        /// </summary>
        private void AddOrUpdate(string key, string newValue)
        {
            if (dictionary.TryGetValue(key, out var _)) dictionary[key] = newValue;
            else dictionary.Add(key, newValue);
        }
        /// <summary>
        /// Fills the dictionary from Datas[0], patient, App.Settings.Report, Physician and
        /// averageBox. Datas must be non-empty and patient non-null. Only the two listed devices
        /// set the device keys; for any other device those keys keep earlier values or stay absent,
        /// and ReplaceString then leaves the placeholder text unchanged.
        /// </summary>
        private void DicInit()
        {
            switch (this.Datas[0].Device)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixHome_Diagnostic: // TalleTix Home
                    AddOrUpdate("{@DeviceName@}", "TalleTix Home");
                    AddOrUpdate("{@DeviceMessage1@}", "");
                    AddOrUpdate("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;
                case (int)ConnectionHelper.DeviceEnum.TalleTixHomeA_Diagnostic: // TalleTix Home A
                    AddOrUpdate("{@DeviceName@}", "TalleTix Home A ");
                    AddOrUpdate("{@DeviceMessage1@}", "");
                    AddOrUpdate("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;
            }
            AddOrUpdate("{@Patient ID@}", patient.ID);
            AddOrUpdate("{@Patient ID@}", patient.ID);
            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            // "d-none" is the Bootstrap class that hides an element, so the logo block is hidden
            // when the configured file does not exist.
            AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");
            AddOrUpdate("{@Name@}", patient.Name);
            AddOrUpdate("{@Sex@}", patient.Gender.ToLocString());
            AddOrUpdate("{@Age@}", patient.Age.ToString());
            // DOB and Date are Unix seconds; FromUnixTimeSeconds turns them into offsets before
            // formatting.
            AddOrUpdate("{@Day of Birth@}", DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString());
            AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date).GetFormatedDateString());
            // Physician is null when Reload's FirstOrDefault found no match; reading a member then
            // throws, and the catch stores a single space instead.
            try{ AddOrUpdate("{@Physician@}", Physician.ID); }
            catch(NullReferenceException) { AddOrUpdate("{@Physician@}", " "); }
            try { AddOrUpdate("{@Email@}", Physician.Email); }
            catch (NullReferenceException) { AddOrUpdate("{@Email@}", " "); }
            try { AddOrUpdate("{@Phone@}", Physician.Phone); }
            catch (NullReferenceException) { AddOrUpdate("{@Phone@}", " "); }

            // Averages are whatever the last CalcAverage call left in averageBox, formatted with
            // "0.0"; if CalcAverage never ran they are the AverageBox defaults.
            AddOrUpdate("{@AverageSYS@}", PrivateFunction.Report.ValueToString(averageBox.SYS, "0.0", null, ""));
            AddOrUpdate("{@AverageDIA@}", PrivateFunction.Report.ValueToString(averageBox.DIA, "0.0", null, ""));
            AddOrUpdate("{@AverageHR@}", PrivateFunction.Report.ValueToString(averageBox.HR, "0.0", null, ""));
            AddOrUpdate("{@AverageSYS_D@}", PrivateFunction.Report.ValueToString(averageBox.SYS_D, "0.0", null, ""));
            AddOrUpdate("{@AverageDIA_D@}", PrivateFunction.Report.ValueToString(averageBox.DIA_D, "0.0", null, ""));
            AddOrUpdate("{@AverageHR_D@}", PrivateFunction.Report.ValueToString(averageBox.HR_D, "0.0", null, ""));
            AddOrUpdate("{@AverageSYS_N@}", PrivateFunction.Report.ValueToString(averageBox.SYS_N, "0.0", null, ""));
            AddOrUpdate("{@AverageDIA_N@}", PrivateFunction.Report.ValueToString(averageBox.DIA_N, "0.0", null, ""));
            AddOrUpdate("{@AverageHR_N@}", PrivateFunction.Report.ValueToString(averageBox.HR_N, "0.0", null, ""));
        }
        /// <summary>
        /// Fills the same keys as DicInit, minus the device keys. When result is false, the patient
        /// and physician fields become "--", while hospital, logo, measurement date and averages
        /// stay. With false the ternary never touches Physician, so the catch blocks run only when
        /// result is true and Physician is null.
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
            try { AddOrUpdate("{@Physician@}", result ? Physician.ID : "--"); }
            catch (NullReferenceException) { AddOrUpdate("{@Physician@}", " "); }
            try { AddOrUpdate("{@Email@}", result ? Physician.Email : "--"); }
            catch (NullReferenceException) { AddOrUpdate("{@Email@}", " "); }
            try { AddOrUpdate("{@Phone@}", result ? Physician.Phone : "--"); }
            catch (NullReferenceException) { AddOrUpdate("{@Phone@}", " "); }

            AddOrUpdate("{@AverageSYS@}", PrivateFunction.Report.ValueToString(averageBox.SYS, "0.0", null, ""));
            AddOrUpdate("{@AverageDIA@}", PrivateFunction.Report.ValueToString(averageBox.DIA, "0.0", null, ""));
            AddOrUpdate("{@AverageHR@}", PrivateFunction.Report.ValueToString(averageBox.HR, "0.0", null, ""));
            AddOrUpdate("{@AverageSYS_D@}", PrivateFunction.Report.ValueToString(averageBox.SYS_D, "0.0", null, ""));
            AddOrUpdate("{@AverageDIA_D@}", PrivateFunction.Report.ValueToString(averageBox.DIA_D, "0.0", null, ""));
            AddOrUpdate("{@AverageHR_D@}", PrivateFunction.Report.ValueToString(averageBox.HR_D, "0.0", null, ""));
            AddOrUpdate("{@AverageSYS_N@}", PrivateFunction.Report.ValueToString(averageBox.SYS_N, "0.0", null, ""));
            AddOrUpdate("{@AverageDIA_N@}", PrivateFunction.Report.ValueToString(averageBox.DIA_N, "0.0", null, ""));
            AddOrUpdate("{@AverageHR_N@}", PrivateFunction.Report.ValueToString(averageBox.HR_N, "0.0", null, ""));
        }
        /// <summary>
        /// Writes the device name and both device messages straight into the string for the two
        /// listed devices, with DeviceMessage1 set to a localized text where DicInit stores "".
        /// Because GeneratePDF calls it before ReplaceString, its values win in the header. Any
        /// other device returns the string unchanged.
        /// </summary>
        private string ReplaceDeviceInfo(string str,int device)
        {
            switch (device)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixHomeA_Diagnostic: // TalleTix Home A
                    str = str.Replace("{@DeviceName@}", "TalleTix Home A").Replace("{@DeviceMessage1@}", LocalizeHelper.GetLocalizedValue<string>("AmbulatoryBloodPressure")).Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;
                case (int)ConnectionHelper.DeviceEnum.TalleTixHome_Diagnostic: // TalleTix Home
                    str = str.Replace("{@DeviceName@}", "TalleTix Home").Replace("{@DeviceMessage1@}", LocalizeHelper.GetLocalizedValue<string>("AmbulatoryBloodPressure")).Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;
            }
            return str;
        }
        /// <summary>
        /// Shared by ReplaceString and GetTableBody; each clears it on entry, so neither may run
        /// while the other is still building.
        /// </summary>
        private readonly StringBuilder sb = new StringBuilder();
        private string ReplaceString(string str)
        {
            // Lazily fills the dictionary on first use, which carries the same preconditions as
            // DicInit: Datas non-empty and patient set.
            if (dictionary.Count == 0) DicInit();
            sb.Clear();
            int position = 0, start = 0, end = 0;
            while (start != -1)
            {
                start = str.IndexOf("{@", position);
                if (start >= 0)
                {
                    // Every "{@" must have a later "@}". Otherwise end is -1 and the Substring
                    // call throws.
                    end = str.IndexOf("@}", start);
                    sb.Append(str.Substring(position, start - position));
                    string key = str.Substring(start, end - start + 2);
                    // The lookup recomputes the same substring as key; a key with no entry is kept
                    // so the marker stays visible in the output.
                    if (dictionary. ContainsKey(key)) sb.Append(dictionary[str.Substring(start, end - start + 2)]);
                    else sb.Append(key);
                    position = end + 2;
                }
                else sb.Append(str.Substring(Math.Min(position, str.Length)));
            }
            return sb.ToString();
        }
        #endregion
        //Unique
        #region Values & Initialize
        private Physician Physician = new Physician();

        /// <summary>
        /// Overall, day (_D) and night (_N) means of SYS, DIA, HR, MAP and PP, plus the flag given
        /// to CalcAverage. A value of 0 means no positive reading was found. DicInit reads only the
        /// SYS, DIA and HR figures.
        /// </summary>
        public class AverageBox : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private bool withoutFirstX;

            /// <summary>
            /// Records the WithoutFirstDay argument of the last non-empty CalcAverage call.
            /// </summary>
            public bool WithoutFirstX
            {
                get => withoutFirstX;

                set
                {
                    if (withoutFirstX == value) return;
                    withoutFirstX = value;
                    OnPropertyChanged(nameof(WithoutFirstX));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double sys;

            public double SYS
            {
                get => sys;

                set
                {
                    if (sys == value) return;
                    sys = value;
                    OnPropertyChanged(nameof(SYS));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double dia;

            public double DIA
            {
                get => dia;

                set
                {
                    if (dia == value) return;
                    dia = value;
                    OnPropertyChanged(nameof(DIA));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double hr;

            public double HR
            {
                get => hr;

                set
                {
                    if (hr == value) return;
                    hr = value;
                    OnPropertyChanged(nameof(HR));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double map;

            public double MAP
            {
                get => map;

                set
                {
                    if (map == value) return;
                    map = value;
                    OnPropertyChanged(nameof(MAP));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double pp;

            public double PP
            {
                get => pp;

                set
                {
                    if (pp == value) return;
                    pp = value;
                    OnPropertyChanged(nameof(PP));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double sys_D;

            public double SYS_D
            {
                get => sys_D;

                set
                {
                    if (sys_D == value) return;
                    sys_D = value;
                    OnPropertyChanged(nameof(SYS_D));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double dia_D;

            public double DIA_D
            {
                get => dia_D;

                set
                {
                    if (dia_D == value) return;
                    dia_D = value;
                    OnPropertyChanged(nameof(DIA_D));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double hr_D;

            public double HR_D
            {
                get => hr_D;

                set
                {
                    if (hr_D == value) return;
                    hr_D = value;
                    OnPropertyChanged(nameof(HR_D));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double map_D;

            public double MAP_D
            {
                get => map_D;

                set
                {
                    if (map_D == value) return;
                    map_D = value;
                    OnPropertyChanged(nameof(MAP_D));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double pp_D;

            public double PP_D
            {
                get => pp_D;

                set
                {
                    if (pp_D == value) return;
                    pp_D = value;
                    OnPropertyChanged(nameof(PP_D));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double sys_N;

            public double SYS_N
            {
                get => sys_N;

                set
                {
                    if (sys_N == value) return;
                    sys_N = value;
                    OnPropertyChanged(nameof(SYS_N));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double dia_N;

            public double DIA_N
            {
                get => dia_N;

                set
                {
                    if (dia_N == value) return;
                    dia_N = value;
                    OnPropertyChanged(nameof(DIA_N));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double hr_N;

            public double HR_N
            {
                get => hr_N;

                set
                {
                    if (hr_N == value) return;
                    hr_N = value;
                    OnPropertyChanged(nameof(HR_N));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double map_N;

            public double MAP_N
            {
                get => map_N;

                set
                {
                    if (map_N == value) return;
                    map_N = value;
                    OnPropertyChanged(nameof(MAP_N));
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double pp_N;

            public double PP_N
            {
                get => pp_N;

                set
                {
                    if (pp_N == value) return;
                    pp_N = value;
                    OnPropertyChanged(nameof(PP_N));
                }
            }
        }

        /// <summary>
        /// CalcAverage either writes this instance's properties or, for an empty list, replaces it
        /// with a new zeroed instance; being a field, the replacement raises no change
        /// notification.
        /// </summary>
        public AverageBox averageBox = new AverageBox();

        /// <summary>
        /// Device ID, firmware, serial, options and model for the PDF footer, set by Reload and
        /// DefinePdfTitleDeviceMode and applied by ReplaceFooterInfo in GeneratePDF.
        /// </summary>
        private Models.Report.PdfFooterSupportInfo pdfFooterSupport = new Models.Report.PdfFooterSupportInfo();
        /// <summary>
        /// Binding to itself lets the XAML read Customization, Datas and the other properties
        /// directly; Init then wires up the export handlers.
        /// </summary>
        public Report_Type6_HomeSeries_7Days()
        {
            InitializeComponent();
            this.DataContext = this;
            Init();
        }

        /// <summary>
        /// Customization must exist before its tokens are used as messenger keys; CustomPathOnText
        /// then gives it a default output folder.
        /// </summary>
        private void Init()
        {
            Customization = new Property();
            Messenger.Default.EventRegister(this, Customization.GeneratePDFToken, _ => GeneratePDF(), true);
            Messenger.Default.EventRegister(this, Customization.GenerateXLSXToken, _ => GenerateXLSX(), true);
            CustomPathOnText();
        }

        /// <summary>
        /// 呼叫此方法，將以傳入的Datas重新繪製報表
        /// </summary>
        /// <param name="Datas"></param>
        public void Reload(List<Data> Datas, params object[] Additional)
        {
            // The parameter hides the Datas property, so this.Datas is used for the property.
            // Records at or before the SevenDay_Average threshold (Unix seconds) are dropped.
            Datas = Datas.Where(x => x.Date > ViewModels.Converter.UnixTimeFormatingConverter.SevenDay_Average).ToList();
            // Inside a single transaction, each kept record's stored row is loaded by ID and only
            // its Exclude flag is copied before writing it back, so no other in-memory field
            // reaches the database. First requires a stored row for every ID.
            App.DataBase.CN.RunInTransaction(() => Datas.ForEach(x =>
            {
                var d = App.DataBase.CN.Table<Data>().First(y => y.ID == x.ID);
                d.Exclude = x.Exclude;
                App.DataBase.CN.InsertOrReplace(d);
            }));
            // Exclusion happens after the flags are saved, so excluded records are persisted as
            // excluded but left out of the report.
            Datas = Datas.Where(x => !x.Exclude).ToList();
            this.Datas = Datas;

            // With nothing left, patient, Physician and the footer keep their earlier values; the
            // export handlers then stop at their "Novaliddata" check because no record has SYS
            // above 0.
            if (Datas.Count == 0) return;
            // Settings are reloaded so the hospital and logo copied into Customization below are
            // current.
            App.SettingsReload();
            patient = Datas[0].Patient;
            HideAFIB_IsEnable = Options.HasFlag(Option.AFIB);
            // FirstOrDefault yields null when no physician matches; later code guards with ?. or
            // the NullReferenceException catches in the dictionary fills.
            Physician = App.DataBase.CN.Table<Physician>().Where(x => x.ID == patient.Physician).FirstOrDefault();

            Customization.PatientID = patient.ID;
            Customization.Physician = Physician?.ID;
            Customization.CentreHospital = App.Settings.Report.Hospital;
            Customization.CustomizedLogo = App.Settings.Report.LogoPath;
            // Footer device details come from the last record in list order.
            pdfFooterSupport.PdfTitle_DeviceID = Datas.Last().DeviceID;
            pdfFooterSupport.PdfTitle_DeviceFW = Datas.Last().DeviceFwVersion;
            pdfFooterSupport.PdfTitle_DeviceSN = Datas.Last().DeviceSN;
            pdfFooterSupport.Options = Datas.Last().Option;
            DefinePdfTitleDeviceMode();
            CustomPathOnText();
        }
        /// <summary>
        /// Looks up the model text by device in PDFDeviceDictionary, then the model name by that
        /// text. For the Home A device with BleFunctionSupport above 0, the fixed key 6341 is used
        /// instead of the device value. Any other device leaves the footer model fields as they
        /// were.
        /// </summary>
        void DefinePdfTitleDeviceMode()
        {
            int dev = Datas[0].Device;
            int ff = Datas[0].BleFunctionSupport;
            switch (dev)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixHome_Diagnostic: //Wathbp Home
                    pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[dev];
                    pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                    break;
                case (int)ConnectionHelper.DeviceEnum.TalleTixHomeA_Diagnostic: 
                    //TalleTix Home A
                        if (ff > 0)
                    {
                        pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[6341];
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                    }
                    else
                    {
                        pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[dev];
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                    }                     
                    break;
            }
        }
        /// <summary>
        /// Synchronizes the output folder both ways: an empty Customization folder takes the saved
        /// path, or BasePath\Report when none is saved; a set folder is copied into settings, which
        /// SaveData later persists.
        /// </summary>
        private void CustomPathOnText()
        {
            string reportPath = Path.Combine(App.BasePath, "Report");
            string jsonPath= App.Settings.Report.CustomizeFolderPathjs;
            if (string.IsNullOrEmpty(Customization.Customizedfolder))
            {
                if (string.IsNullOrEmpty(jsonPath))
                {
                    Customization.Customizedfolder = reportPath;
                }
                else
                {
                    Customization.Customizedfolder = jsonPath;
                }
            }else
            {
                App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// Runs at the start of both exports, so hospital, logo and folder edits made on the page
        /// are saved even when the export stops early.
        /// </summary>
        private void SaveData()
        {
            App.Settings.Report.Hospital = Customization.CentreHospital;
            App.Settings.Report.LogoPath = Customization.CustomizedLogo;
            App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            App.SettingsSave();
        }

        /// <summary>
        /// An async void handler invoked by the messenger. It needs at least one record with SYS
        /// above 0. It writes a full PDF, then an anonymous copy whose header shows "--" for the
        /// patient and physician fields, and finally offers to open the folder.
        /// </summary>
        private async void GeneratePDF()
        {
            SaveData();
            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            
                // The short await yields so the wait cursor can appear; the rest still runs on the
                // UI thread and blocks it during conversion.
                Cursor = Cursors.Wait;
            await Task.Delay(20);
                //Configure pdf converter
                int Doc_NoCBP_Column = 1;
               
                // The language decides how many rows fit in the first page's column: 30 for "ru",
                // 35 otherwise.
                string cal = App.Settings.General.Lang; 
                if (cal.Equals("ru"))
                {
                    ItemCount_FirstPage_OneRow = 30;
                }
                else { ItemCount_FirstPage_OneRow = 35; }                                                             //每個Column第一頁可以塞的項目數

                DateTime FirstTime = DateTimeOffset.FromUnixTimeSeconds(Datas.First().Date).LocalDateTime;

                StringBuilder sb = new StringBuilder();
                Assembly asm = Assembly.GetEntryAssembly();
            string Html_bootstrap = "";
            // Resource names are the entry assembly name with spaces replaced by underscores, plus
            // the folder path. A missing resource makes GetManifestResourceStream return null, and
            // the StreamReader constructor then throws.
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.bootstrap.min.css"), Encoding.UTF8))
                Html_bootstrap = stream.ReadToEnd();
            string Html_style = "";
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.style.css"), Encoding.UTF8))
                Html_style = stream.ReadToEnd();
            string Html_header = "";
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
                Html_header = stream.ReadToEnd();
            string html_template;
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type6_Homeseries_7Days.HtmlTemplate.html"), Encoding.UTF8))
                html_template = stream.ReadToEnd();
            string TableTemplate_NoCBP = "";
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type6_Homeseries_7Days.HtmlPart_Row.hp"), Encoding.UTF8))
                TableTemplate_NoCBP = stream.ReadToEnd();
            string html_RowData_NotCBP;
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.Type6_Homeseries_7Days.HtmlPart_RowData_NotCBP.hp"), Encoding.UTF8))
                html_RowData_NotCBP = stream.ReadToEnd();

                // For the plain Home device, "{@AFIB_Class@}" becomes "d-none" in all three
                // templates before any other replacement. Because the row template no longer holds
                // that marker, GetTableBody's later Replace finds nothing, and the AFIB cells stay
                // hidden.
                if (Datas[0].Device == (int)ConnectionHelper.DeviceEnum.TalleTixHome_Diagnostic) 
                {
                    html_template = html_template.Replace("{@AFIB_Class@}", "d-none");
                    TableTemplate_NoCBP = TableTemplate_NoCBP.Replace("{@AFIB_Class@}", "d-none");
                html_RowData_NotCBP = html_RowData_NotCBP.Replace("{@AFIB_Class@}", "d-none");
            }
                Cursor = Cursors.Wait;
                // Called on every export so values left by an earlier anonymous pass ("--") are
                // restored before substitution.
                DicInit();
                html_template = App.FR.ReplaceAll(html_template);
                Html_header = App.FR.ReplaceAll(Html_header);
                html_RowData_NotCBP = App.FR.ReplaceAll(html_RowData_NotCBP);
                // Device keys are filled here first, so ReplaceString no longer finds them in the
                // header and ReplaceDeviceInfo's text wins over DicInit's.
                Html_header = ReplaceDeviceInfo(Html_header,Datas[0].Device);
                Html_header = ReplaceString(Html_header);
                html_template = ReplaceString(html_template);
                html_RowData_NotCBP = ReplaceString(html_RowData_NotCBP);

                //set backbround logo byte[]
                html_template = html_template.Replace("{@Miretix_Logo@}", Properties.Resources.Logo);

                // Inserts the footer device details gathered in Reload and
                // DefinePdfTitleDeviceMode.
                html_template=pdfFooterSupport.ReplaceFooterInfo(html_template);

                // The CSS goes in after ReplaceString, so the stylesheet text is never scanned for
                // "{@" markers.
                Html_header = Html_header.Replace("{$bootstrap$}", Html_bootstrap);
                html_template = html_template.Replace("{$bootstrap$}", Html_bootstrap);

                Html_header = Html_header.Replace("{$style$}", Html_style);
                html_template = html_template.Replace("{$style$}", Html_style);

                string html_CBP_Page1 = html_template;

                // The row-data part went through the dictionary above; inserting it now fills its
                // markers before the row slots are filled.
                html_template = html_template.Replace("{@RowData@}", html_RowData_NotCBP);

                sb.Clear();
                // Column is 1 here, so each page array has a single slot. The loop below fills
                // markers only from the first entry, the first page.
                var Data_PagesString = GetTableBody(TableTemplate_NoCBP, Doc_NoCBP_Column, ItemCount_FirstPage_OneRow);
                for (int i = 0; i < Data_PagesString[0].Length; i++)
                {
                    // A null slot marks the row block "hidden", and Replace with a null value
                    // removes the "{!HtmlPart_Row…!}" marker.
                    if ((string)Data_PagesString[0][i] == null) html_template = html_template.Replace("{@visibility_row" + i.ToString() + "@}", "hidden");
                    html_template = html_template.Replace("{!HtmlPart_Row" + i.ToString() + "!}", Data_PagesString[0][i]);
                }
                //Generate pdf file
                IConverter resultPdf = new StandardConverter(new PdfToolset(new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));
                

                // The header must be given as a file URL, so it goes to a uniquely named temp
                // file, which the finally block below deletes.
                var headerPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
                File.WriteAllText(headerPath, Html_header);
                var headerSettings = new HeaderSettings { HtmlUrl = headerPath };

                // A4 at 300 DPI with a 3.5 cm top margin for the HTML header and 0.9 cm at the
                // bottom for the localized footer text.
                var document = new HtmlToPdfDocument
                {
                    GlobalSettings = {
                        DPI = 300, ImageDPI = 600,
                        ProduceOutline = true,
                        ColorMode = GlobalSettings.DocumentColorMode.Color,
                        DocumentTitle = "TalleTix Analyzer Report",
                        PaperSize = (PechkinPaperSize)System.Drawing.Printing.PaperKind.A4,
                        Margins = new MarginSettings {
                            Top = 3.5, Bottom = 0.9, Left = 0, Right = 0,
                            Unit = Unit.Centimeters } },
                    Objects = {
                        new ObjectSettings {
                            LoadSettings = new LoadSettings{ ZoomFactor = 4.0/3.0 },
                            HtmlText = html_template,
                            HeaderSettings = headerSettings,
                            FooterSettings = new FooterSettings() {
                                CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer")
                            }
                        }
                    }
                };

            byte[] result;
            try
            {
                // If Convert throws, the finally block still removes the header temp file and the
                // exception leaves the method with the wait cursor still set.
                result = resultPdf.Convert(document);
            }
            finally
            {
                File.Delete(headerPath);
            }
            // The file name is built from the first record's device, the format and the patient;
            // the bytes overwrite any file of that name.
            string filepath = Tools.GenerateFileName((DeviceEnum)Datas.First().Device, FileFormat.pdf, patient);
            File.WriteAllBytes(filepath, result);

            Cursor = null;
            // When the returned path is the marker string compared next, an "occupied" message is
            // shown and both the anonymous PDF and the open-folder prompt are skipped.
            string filepathAnonymous = Tools.GenerateAnonymFile(FileFormat.pdf, patient);

            if (filepathAnonymous.Equals("OV5"))
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>(" PDFOccopied"));
                return;
            }

            // The header is read again from the resource because Html_header already has the
            // patient's details filled in.
            string Html_headerAnonymous = "";
            using (StreamReader stream = new StreamReader(asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".HtmlTemplate.HtmlTemplate_Header.html"), Encoding.UTF8))
                Html_headerAnonymous = stream.ReadToEnd();
            // Overwrites the identifying dictionary keys with "--" for this header; the body
            // reuses html_template as already filled.
            DicInitForTitle(false);
            Html_headerAnonymous = App.FR.ReplaceAll(Html_headerAnonymous);
            Html_headerAnonymous = ReplaceDeviceInfo(Html_headerAnonymous, Datas[0].Device);
            Html_headerAnonymous = ReplaceString(Html_headerAnonymous);
            Html_headerAnonymous = Html_headerAnonymous.Replace("{$bootstrap$}", Html_bootstrap);
            Html_headerAnonymous = Html_headerAnonymous.Replace("{$style$}", Html_style);

            IConverter resultPdfAnonymous = new StandardConverter(new PdfToolset(new WinAnyCPUEmbeddedDeployment(new TempFolderDeployment())));


            var headerPathAnonymous = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
            File.WriteAllText(headerPathAnonymous, Html_headerAnonymous);
            var headerSettingsAnonymous = new HeaderSettings { HtmlUrl = headerPathAnonymous };

            var documentAnonymous = new HtmlToPdfDocument
            {
                GlobalSettings = {
                        DPI = 300, ImageDPI = 600,
                        ProduceOutline = true,
                        ColorMode = GlobalSettings.DocumentColorMode.Color,
                        DocumentTitle = "TalleTix Analyzer Report",
                        PaperSize = (PechkinPaperSize)System.Drawing.Printing.PaperKind.A4,
                        Margins = new MarginSettings {
                            Top = 3.5, Bottom = 0.9, Left = 0, Right = 0,
                            Unit = Unit.Centimeters } },
                Objects = {
                        new ObjectSettings {
                            LoadSettings = new LoadSettings{ ZoomFactor = 4.0/3.0 },
                            HtmlText = html_template,
                            HeaderSettings = headerSettingsAnonymous,
                            FooterSettings = new FooterSettings() {
                                CenterText = LocalizeHelper.GetLocalizedValue<string>("PDF_footer")
                            }
                        }
                    }
            };

            byte[] resultAnonymous;
            try
            {
                resultAnonymous = resultPdfAnonymous.Convert(documentAnonymous);
            }
            finally
            {
                File.Delete(headerPathAnonymous);
            }
            // The anonymous PDF goes to the path from GenerateAnonymFile, separate from the full
            // report.
            File.WriteAllBytes(filepathAnonymous, resultAnonymous);

            Cursor = null;

            //Ask if user want to open generated file

            PrivateFunction.Report.AskOpenfolder(filepath);
            
        }

        /// <summary>
        /// Synchronous export: fills the embedded workbook template's "Report" sheet, writes one
        /// row per record from row 15, and saves to a generated path. It has the same SYS check as
        /// GeneratePDF and also refreshes the dictionary through DicInit.
        /// </summary>
        private void GenerateXLSX()
        {
            SaveData();
            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            Cursor = Cursors.Wait;
            Assembly asm = Assembly.GetEntryAssembly();
            // EPPlus copies this template into the new package; the output file is written through
            // resultStream.
            var templateStream = asm.GetManifestResourceStream(asm.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Type6_Homeseries_7Days.Template.xlsx");
            DicInit();
            // hideAfib is true for every device except 10145, and it means the AFIB column and
            // labels are removed.
            var hideAfib = true;
            switch (Datas[0].Device)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixHomeA_Diagnostic:
                    hideAfib = false;
                    break;
                default:
                    hideAfib = true;
                    break;
            }
                
                // FileMode.Create overwrites an existing file with the same generated name.
                var filepath = Tools.GenerateFileName((DeviceEnum)Datas.First().Device, FileFormat.xlsx, patient);
                using (var resultStream = new FileStream(filepath, FileMode.Create))
                using (ExcelPackage excelPackage = new ExcelPackage(resultStream, templateStream))
                {
                    ExcelWorksheet sheet = excelPackage.Workbook.Worksheets["Report"];
                    var dimension = sheet.Dimension;
                    // Loops over every cell in the used range of the template; merged ranges are
                    // skipped here and handled in the merged-cell loop below.
                    for (int row = dimension.Start.Row; row <= dimension.End.Row; row++)
                    {
                        for (int col = dimension.Start.Column; col <= dimension.End.Column; col++)
                        {
                            var c = sheet.Cells[row, col];
                            if (c.Merge) continue;
                            string s = PrivateFunction.Report.GetRangeText(c);
                            if (string.IsNullOrEmpty(s)) continue;
                            // Dictionary markers are replaced first, then App.FR.ReplaceAll runs
                            // on the result, the reverse of the order used for the PDF templates.
                            c.Value = App.FR.ReplaceAll(ReplaceString(s));
                            // The check uses the original text s, lowercased, so any cell whose
                            // template text mentions "afib" in any case is blanked.
                            if (hideAfib){
                            if (s.ToLower().Contains("afib"))
                                    c.Value = "";

                            }
                        }
                    }

                    // Each merged range is read as a whole; the logo marker becomes a picture and
                    // any other text gets the same replacement as single cells.
                    foreach (var c in sheet.MergedCells)
                    {

                    string s = PrivateFunction.Report.GetRangeText(sheet.Cells[c]);
                    if (string.IsNullOrEmpty(s)) continue;
                        switch (s)
                        {
                            // A missing or blank logo path clears the cell. Otherwise the picture
                            // is anchored at the range's top-left cell (SetPosition takes
                            // zero-based row and column, hence -1) and scaled so its longer side
                            // is 170 pixels: a 340×170 image gives s2 = 0.5 and a size of 170×85.
                            case "{@Logo@}":
                                if (string.IsNullOrWhiteSpace(App.Settings.Report.LogoPath) || !File.Exists(App.Settings.Report.LogoPath))
                                {
                                    sheet.Cells[c].Value = "";
                                    break;
                                }
                                try
                                {
                                    var logoImage = System.Drawing.Image.FromFile(App.Settings.Report.LogoPath);
                                    var ep = sheet.Drawings.AddPicture("Logo", logoImage);
                                    ep.SetPosition(sheet.Cells[c].Start.Row - 1, 0, sheet.Cells[c].Start.Column - 1, 0);
                                    var s2 = 170.0 / Math.Max(logoImage.Width, logoImage.Height);
                                    ep.SetSize((int)(logoImage.Width * s2), (int)(logoImage.Height * s2));
                                }
                                catch { sheet.Cells[c].Value = ""; }
                                // The marker text is cleared whether or not the picture was added,
                                // so "{@Logo@}" never appears in the sheet.
                                sheet.Cells[c].Value = "";
                                break;
                            default:
                                sheet.Cells[c].Value = App.FR.ReplaceAll(ReplaceString(s));
                                break;
                        }
                    }
                    // temp is the 1-based row of the table header; record k goes to row k + temp +
                    // 1, so three records fill rows 15, 16 and 17.
                    List<Data> L = Datas.ToList();
                    int temp = 14;
                    for (int i = temp; i <= (L.Count + temp - 1); i++)
                    {
                        // Columns A and B hold the same DateTime; the number formats set below
                        // make A show the date and B the time.
                        sheet.SetValue(i + 1, 1, DateTimeOffset.FromUnixTimeSeconds(L[i - temp].Date).ToLocalTime().DateTime);
                        sheet.SetValue(i + 1, 2, DateTimeOffset.FromUnixTimeSeconds(L[i - temp].Date).ToLocalTime().DateTime);
                        // A zero reading is written as an empty string so the cell is blank rather
                        // than 0.
                        sheet.SetValue(i + 1, 3, L[i - temp].SYS == 0 ? "" : (object)L[i - temp].SYS);
                        sheet.SetValue(i + 1, 4, L[i - temp].DIA == 0 ? "" : (object)L[i - temp].DIA);
                        sheet.SetValue(i + 1, 5, L[i - temp].HR == 0 ? "" : (object)L[i - temp].HR);
                        sheet.SetValue(i + 1, 6, L[i - temp].PP == 0 ? "" : (object)L[i - temp].PP);
                        if (!hideAfib)
                        {
                            // Written only when AFIB is shown; AFIB equal to 1 becomes a star,
                            // anything else is blank.
                            sheet.SetValue(i + 1, 7, L[i - temp].AFIB == 1 ? "★" : "");
                        }

                    }
                    // Only rows 2 to 400 of columns A and B get the date and time formats from
                    // settings.
                    sheet.Cells["A2:A400"].Style.Numberformat.Format = App.Settings.General.DateFormat;
                    sheet.Cells["B2:B400"].Style.Numberformat.Format = App.Settings.General.TimeFormat;

                    if (!hideAfib)
                    {
                        // Row 14, column 7 is the AFIB header cell; it is set or emptied to match
                        // hideAfib.
                        sheet.SetValue(14, 7, "AFIB");
                    }
                    else
                    {
                        sheet.SetValue(14, 7, null);
                    }
                    // Autofit runs after all values are written so column widths fit the final
                    // text; PageLayoutView false opens the sheet in normal view.
                    sheet.Cells[sheet.Dimension.Address].AutoFitColumns();
                    sheet.View.PageLayoutView = false;
                    excelPackage.Save();
                }
            

            Cursor = null;
            //Ask if user want to open generated file 
            PrivateFunction.Report.AskOpenfolder(filepath);
        }
        #endregion

        #region Generete table

        /// <summary>
        /// 依據table的規範，建立每一欄的HTML Table內容，並為每一Column給予一個List位置，若該Column無資料，則為null
        /// </summary>
        /// <param name="TableTemplate">Table的HTML內容</param>
        /// <param name="Column">Table的總Column</param>
        /// <param name="ItemCount_FirstPage_OneRow">Table的總Row</param>
        /// <returns></returns>
        
        private List<string[]> GetTableBody(string TableTemplate,int Column, int ItemCount_FirstPage_OneRow)
        {
            // Appends rows to the shared sb and moves them into column slots: first-page slots
            // hold ItemCount_FirstPage_OneRow rows each, later pages hold 60 per slot. A new local
            // day inserts a "Day N" heading row, which counts as a row. Example with Column 1 and
            // 35: 40 rows fill slot 0 at row 35, the remaining 5 go to a second array, and the
            // result is [first, other].
            sb.Clear();
            var pages = new List<string[]>();

            int NumPerPage_OtherPage_OneRow = 60;                                                           //每個Column的第一頁之外的頁可以塞的Row數

            int index_otherPages = 0;
            string[] sba_firstPage = new string[Column];
            string[] sba_otherPages = new string[Column];

            int index_firstPage = 0;
            int index_Day = 0;
            // index_Day starts at 0, which no day of month equals, so the first record always
            // produces the "Day 1" heading.
            int numberOfDay = 1;
            foreach (var row in Datas)
            {
                var time = DateTimeOffset.FromUnixTimeSeconds(row.Date).ToLocalTime();
                // The comparison uses the day of the month in local time, so the heading appears
                // whenever this value differs from the previous record's.
                if(index_Day != time.Day)
                {
                    // numberOfDay fills the localized "SevenDay_DayX" format and then increases,
                    // numbering the headings 1, 2, 3 in record order.
                    string day = $"<b>{string.Format(LocalizeHelper.GetLocalizedValue<string>("SevenDay_DayX"), numberOfDay++)}</b>";
                    // A heading row spans four columns with the date cell and hides each value
                    // cell with "d-none".
                    sb.Append(TableTemplate.Replace("{@DateTimeAddenRule@}", "colspan=\"4\"").Replace("{@Date@}", day).Replace("{@Time@}", ""
                        ).Replace("{@SYS_Class@}", "d-none").Replace("{@SYS@}", ""
                        ).Replace("{@DIA_Class@}", "d-none").Replace("{@DIA@}", ""
                        ).Replace("{@HR_Class@}", "d-none").Replace("{@HR@}", ""
                        ).Replace("{@MAP_Class@}", "d-none").Replace("{@MAP@}", ""
                        ).Replace("{@PP_Class@}", "d-none").Replace("{@PP@}", ""
                        ).Replace("{@AFIB_Class@}", "d-none").Replace("{@AFIB@}", ""
                        ));
                    // The first page is full once it holds ItemCount_FirstPage_OneRow × Column
                    // rows; until then rows count toward it, and afterwards toward later pages.
                    if (index_firstPage != ItemCount_FirstPage_OneRow * Column)
                    {
                        index_firstPage++;
                        if ((index_firstPage % ItemCount_FirstPage_OneRow) == 0)
                        {
                            // Every full block of rows closes a slot: 35 rows go to slot 0 and 70
                            // to slot 1 when ItemCount_FirstPage_OneRow is 35.
                            sba_firstPage[(int)(index_firstPage / ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
                            sb.Clear();
                        }
                    }
                    else
                    {
                        index_otherPages++;
                        if (index_otherPages % NumPerPage_OtherPage_OneRow == 0)
                        {
                            sba_otherPages[(index_otherPages / NumPerPage_OtherPage_OneRow) - 1] = sb.ToString();
                            sb.Clear();
                            //換新一頁時，重新計算 index_otherPages，並將原本的「非首頁Liat」，存到「p」的列表中
                            if (index_otherPages == NumPerPage_OtherPage_OneRow * Column)
                            {
                                // After 60 × Column rows the page is complete, so it is stored in
                                // pages and a new page array is started.
                                index_otherPages = 0;
                                pages.Add(sba_otherPages);
                                sba_otherPages = new string[Column];
                            }
                        }
                    }
                    index_Day = time.Day;
                }
                bool isDay = IsDay(time.Hour);
                // Each measurement row gets its localized date and time, formatted readings, and
                // visible SYS, DIA, HR, PP and AFIB cells.
                sb.Append(TableTemplate
                     .Replace("{@Date@}", time.GetFormatedDateString())
                    .Replace("{@Time@}", time.GetFormatedTimeString())
                    .Replace("{@SYS_Class@}", "")
                    .Replace("{@SYS@}", PrivateFunction.Report.ValueToString(row.SYS, "", null, ""))
                    .Replace("{@DIA_Class@}", "")
                    .Replace("{@DIA@}", PrivateFunction.Report.ValueToString(row.DIA, "", null, ""))
                    .Replace("{@HR_Class@}", "")
                    .Replace("{@HR@}", PrivateFunction.Report.ValueToString(row.HR, "", null, ""))
                    .Replace("{@PP_Class@}", "")
                    .Replace("{@PP@}", PrivateFunction.Report.ValueToString(row.PP, "", null, ""))
                    .Replace("{@AFIB_Class@}", "")
                    .Replace("{@AFIB@}", row.AFIB == 1 ? "★" : " ")
                    );
                // Same counting as for the heading row, so headings and readings share the slot
                // limits.
                if (index_firstPage != ItemCount_FirstPage_OneRow * Column)
                {
                    index_firstPage++;
                    if ((index_firstPage % ItemCount_FirstPage_OneRow) == 0)
                    {
                        sba_firstPage[(int)(index_firstPage / ItemCount_FirstPage_OneRow) - 1] = sb.ToString();
                        sb.Clear();
                    }
                }
                else
                {
                    index_otherPages++;
                    if (index_otherPages % NumPerPage_OtherPage_OneRow == 0)
                    {
                        sba_otherPages[(index_otherPages / NumPerPage_OtherPage_OneRow) - 1] = sb.ToString();
                        sb.Clear();
                        //換新一頁時，重新計算 index_otherPages，並將原本的「非首頁Liat」，存到「p」的列表中
                        if (index_otherPages == NumPerPage_OtherPage_OneRow * Column)
                        {
                            index_otherPages = 0;
                            pages.Add(sba_otherPages);
                            sba_otherPages = new string[Column];
                        }
                    }
                }
            }
            //如果首頁不滿
            if (index_firstPage != ItemCount_FirstPage_OneRow * Column)
            {
                // A partly filled first page flushes sb into the slot after the last full block;
                // with 33 rows and 35 per slot that is slot 0. A slot reached only here can hold
                // an empty string rather than null.
                sba_firstPage[(int)(index_firstPage / ItemCount_FirstPage_OneRow)] = sb.ToString();
                //當後面不夠一頁時
                sb.Clear();
            }
            //後面幾頁不滿
            if (index_otherPages % NumPerPage_OtherPage_OneRow != 0)
            {
                // A partly filled later page flushes into the slot after its last full block.
                sba_otherPages[index_otherPages / NumPerPage_OtherPage_OneRow] = sb.ToString();
                sb.Clear();
            }
            //sba_firstPage必須存在
            //如果只有第一頁滿了，如後面的空的就不加
            for (int i = 0; i < Column; i++)
            {
                // The last later-page array is added only if some slot has text, so a report that
                // fits on the first page returns a single entry.
                if (!string.IsNullOrEmpty(sba_otherPages[i]))
                {
                    pages.Add(sba_otherPages);
                    break;
                }
            }
            // The first page is always index 0, even when it holds no rows.
            pages.Insert(0, sba_firstPage);

            return pages;
        }
        /// <summary>
        /// Hours 4 to 12 count as day: 12:59 is day, while 13:00 and 3:59 are night.
        /// </summary>
        private bool IsDay(int Hour)
        {
            return (Hour >= 4) && (Hour <= 12);
        }
        #endregion

        #region Calculate Average

        /// <summary>
        /// 此方法會計算平均值
        /// </summary>
        /// <param name="Datas"></param>
        /// <param name="WithoutFirstDay"></param>
        public void CalcAverage(List<Data> Datas, bool WithoutFirstDay)
        {
            //Reset
            if (Datas.Count == 0)
            {
                // An empty list replaces averageBox with a zeroed instance and leaves
                // WithoutFirstX false.
                averageBox = new AverageBox();
                return;
            }
            //第一天不算
            var now = DateTimeOffset.FromUnixTimeSeconds(Datas.First().Date);
            var first = now.ToLocalTime();
            // The cutoff is midnight after the first record's local day, using the current UTC
            // offset: a first record at 21:30 gives 00:00 on the next day.
            first = new DateTimeOffset(first.Year, first.Month, first.Day, 0, 0, 0, DateTimeOffset.Now.Offset).AddDays(+1);
            averageBox.WithoutFirstX = WithoutFirstDay;
            // With WithoutFirstDay, only records at or after that midnight are averaged; otherwise
            // all records are.
            CalcAverage(WithoutFirstDay ? Datas.Where(x => x.Date >= first.ToUnixTimeSeconds()).ToList() : Datas);
        }

        /// <summary>
        /// Each mean skips non-positive readings; Average over double? returns null for an empty
        /// set, which GetValueOrDefault turns into 0. For SYS 120, 0 and 130, the 0 is dropped and
        /// the mean is 125.
        /// </summary>
        void CalcAverage(List<Data> Datas)
        {
            averageBox.SYS = Datas.Select(x => x.SYS).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.DIA = Datas.Select(x => x.DIA).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.HR = Datas.Select(x => x.HR).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.MAP = Datas.Select(x => x.MAP).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.PP = Datas.Select(x => x.PP).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            List<Data>
            DayData = new List<Data>(),
            NightData = new List<Data>();
            // Records are split by the local hour through IsDay, the same rule GetTableBody uses.
            Datas.ForEach(x =>
            {//decide day / night
                var time = DateTimeOffset.FromUnixTimeSeconds(x.Date).LocalDateTime;
                if (IsDay(time.Hour)) DayData.Add(x);
                else NightData.Add(x);
            });

            // Day means follow the same rule as the overall means, over records from hours 4 to
            // 12.
            averageBox.SYS_D = DayData.Select(x => x.SYS).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.DIA_D = DayData.Select(x => x.DIA).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.HR_D = DayData.Select(x => x.HR).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.MAP_D = DayData.Select(x => x.MAP).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.PP_D = DayData.Select(x => x.PP).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();

            // Night means cover every record outside IsDay, so each record falls in exactly one of
            // the two groups.
            averageBox.SYS_N = NightData.Select(x => x.SYS).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.DIA_N = NightData.Select(x => x.DIA).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.HR_N = NightData.Select(x => x.HR).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.MAP_N = NightData.Select(x => x.MAP).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
            averageBox.PP_N = NightData.Select(x => x.PP).Where(x => x > 0).Average(x => (double?)x).GetValueOrDefault();
        }
        #endregion

    }
}
