/*
 * Holds the state and numbers behind the ABPM report page. The constructor hooks the page's PDF,
 * XLSX and HL7 buttons to their generators. Reload must run before any export: it writes the
 * Exclude flags back to the database and sets the patient, the thresholds, the sleep hours, the
 * hide toggles, the physician and the PDF footer device data. Calculation splits readings into
 * awake and asleep through IsDay, which reads Datas[0], and condenses them into a
 * Calculationresult. AutoComment turns that result into localized sentences. SaveData writes the
 * page's toggles and paths back into the settings, which GenerateXLSX does before exporting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Models.Report;
using static BriveLix.Views.Customization;

namespace BriveLix.Pages
{
    /// <summary>
    /// Core of the ABPM report page (O3 and O3 I): the readings, the thresholds, the statistics
    /// and chart values, and the settings the PDF, XLSX and HL7 exports of the other partial
    /// files read.
    /// </summary>
    public partial class Report_Type1 : Page, IReportPage, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts empty and is replaced by Reload; the exports then replace it again with a
        /// filtered list, so later calls see only what the last export kept.
        /// </summary>
        public List<Data> Datas { get; set; } = new List<Data>();
        public Option Options { get; set; }
        public Property Customization { get; set; }

        /// <summary>
        /// Each toggle is loaded from the report settings in Reload and written back in SaveData.
        /// </summary>
        public bool HideAFIB { get; set; }
        public bool HideOPP { get; set; }
        public bool HideMAP { get; set; }
        public bool HideError { get; set; }
        public bool EnlargedPDF { get; set; }

        /// <summary>
        /// Awake and asleep hours of the programmed ABPM schedule (from the readings).
        /// </summary>
        public int AwakeTime { get => _AwakeTime; set => _AwakeTime = value; }
        /// <summary>
        /// IsDay reads Datas[0] directly rather than these two properties, so changing them does
        /// not move the day/night split.
        /// </summary>
        public int AsleepTime { get => _AsleepTime; set => _AsleepTime = value; }

        // Thresholds: day and night from the patient, 24 hours from its "SYS,DIA" text.
        private int SYS_D, DIA_D, SYS_N, DIA_N, SYS_24h, DIA_24h;

        /// <summary>
        /// Stays 1 unless Reload is given an int as its first extra argument.
        /// </summary>
        private int Column = 1;
        /// <summary>
        /// Reload replaces this with FirstOrDefault, so it is null when the patient's physician ID
        /// has no row; the HL7 export substitutes an empty Physician in that case.
        /// </summary>
        private Physician Physician = new Physician();
        /// <summary>
        /// Filled in Reload from the last reading (ID, firmware, serial, options) and from the
        /// first reading's device model.
        /// </summary>
        private readonly PdfFooterSupportInfo pdfFooterSupport = new PdfFooterSupportInfo();
        /// <summary>
        /// Keys are compared ordinally and ignore case, so two keys that differ only in case name
        /// the same entry.
        /// </summary>
        private readonly Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Shared scratch builder; GetTableBody clears it before use, so its contents never outlive
        /// a single build.
        /// </summary>
        private readonly StringBuilder sb = new StringBuilder();

        /// <summary>
        /// The five series are readonly and are cleared and refilled by each GetChartVales call, so
        /// any holder of these instances sees the new points.
        /// </summary>
        private readonly ChartValues<DateTimePoint> ChartValues_SYS = new ChartValues<DateTimePoint>();
        private readonly ChartValues<DateTimePoint> ChartValues_DIA = new ChartValues<DateTimePoint>();
        private readonly ChartValues<DateTimePoint> ChartValues_HR = new ChartValues<DateTimePoint>();
        private readonly ChartValues<DateTimePoint> ChartValues_cSYS = new ChartValues<DateTimePoint>();
        private readonly ChartValues<DateTimePoint> ChartValues_cDIA = new ChartValues<DateTimePoint>();

        /// <summary>
        /// Device codes of the header text in ReplaceDeviceInfo: the O3 (II) and the O3 I.
        /// </summary>
        private static class AppEnum
        {
            /// <summary>
            /// Each member equals a ConnectionHelper.DeviceEnum number, so casting a stored device
            /// code between the two enums keeps the same device.
            /// </summary>
            public enum Device
            {
                TalleTixO3a = (int)ConnectionHelper.DeviceEnum.TalleTixO3_II,
                TalleTixO3Vas = (int)ConnectionHelper.DeviceEnum.TalleTixO3_I,
            }
        }

        /// <summary>
        /// Customization must exist before the EventRegister calls, because their tokens are read
        /// from it.
        /// </summary>
        public Report_Type1()
        {
            InitializeComponent();
            DataContext = this;
            Customization = new Property();
            // Each token belongs to this page's own Customization instance, so a message triggers
            // only this page's generator.
            Extension.EventRegister(Messenger.Default, this, Customization.GeneratePDFToken, _ => GeneratePDF(), true);
            Extension.EventRegister(Messenger.Default, this, Customization.GenerateXLSXToken, _ => GenerateXLSX(), true);
            Extension.EventRegister(Messenger.Default, this, Customization.GenerateHL7Token, _ => GenerateHL7FHIR(), true);
            // The HL7 export is offered for ABPM reports (Report_Type4 offers it for Office Vascular).
            Customization.EnableButton = true;
            // Sets the output folder before any Reload, falling back to the saved setting or
            // BasePath\Report.
            CustomPathOnText();
        }

        /// <summary>
        /// Takes every reading of the set (the exports leave the excluded ones out themselves);
        /// Additional[0], when given, is the column count.
        /// </summary>
        public void Reload(List<Data> Datas, params object[] Additional)
        {
            // A non-int first argument is ignored and Column keeps its previous value.
            if (Additional.Length > 0 && Additional[0] is int column) Column = column;
            // The Exclude flags are written back, as in the other report pages.
            App.DataBase.CN.RunInTransaction(() => Datas.Where(x => x.ID > 0).ToList().ForEach(x =>
            {
                // Only readings with ID > 0 reach this point; First throws if such an ID has no
                // stored row, which aborts the transaction.
                var stored = App.DataBase.CN.Table<Data>().First(y => y.ID == x.ID);
                stored.Exclude = x.Exclude;
                // The stored row is written back whole, so only its Exclude value changes.
                App.DataBase.CN.InsertOrReplace(stored);
            }));
            // The list is assigned after the write-back. On an empty list the method returns here,
            // leaving the patient, thresholds and settings from the previous Reload in place.
            this.Datas = Datas;
            if (Datas.Count == 0) return;

            // The first reading's patient supplies the thresholds for the whole set.
            patient = Datas[0].Patient;
            // A stored 0 means the threshold is unset; the defaults are 135/85 awake and 120/70
            // asleep.
            SYS_D = patient.DaySYS == 0 ? 135 : patient.DaySYS;
            DIA_D = patient.DayDIA == 0 ? 85 : patient.DayDIA;
            SYS_N = patient.NightSYS == 0 ? 120 : patient.NightSYS;
            DIA_N = patient.NightDIA == 0 ? 70 : patient.NightDIA;
            // Text such as "140,90" gives SYS_24h 140 and DIA_24h 90; int.Parse throws on text
            // that is not a number.
            var threshold = (string.IsNullOrEmpty(patient.Threshold_24Hour) ? "130,80" : patient.Threshold_24Hour).Split(',');
            SYS_24h = int.Parse(threshold[0]);
            DIA_24h = int.Parse(threshold[1]);
            AwakeTime = Datas[0].AwakeTime;
            AsleepTime = Datas[0].AsleepTime;
            // Both flags become true when any reading carries an O3_5Sch_Setting; GenerateXLSX
            // then uses the five-period template.
            IsO35Sch = Period5Exist = Datas.Any(x => !string.IsNullOrEmpty(x.O3_5Sch_Setting));

            // Settings are reloaded first so the hide flags below reflect the last saved values.
            App.SettingsReload();
            // Options is read by the AFIB checks here, in SaveData and in AutoComment.
            Options = (Option)Datas.Or(x => x.Option);
            // Without AFIB readings the AFIB column is always hidden.
            HideAFIB = !Options.HasFlag(Option.AFIB) || App.Settings.Report.HideAFIB;
            HideOPP = App.Settings.Report.HideOPP;
            HideMAP = App.Settings.Report.HideMAP;
            HideError = App.Settings.Report.HideErrorMessage;
            EnlargedPDF = App.Settings.Report.EnlargedPDF;

            // Null when no physician row matches the patient's physician ID.
            Physician = App.DataBase.CN.Table<Physician>().Where(x => x.ID == patient.Physician).FirstOrDefault();
            Customization.PatientID = patient.ID;
            Customization.Physician = patient.Physician;
            Customization.CentreHospital = App.Settings.Report.Hospital;
            Customization.CustomizedLogo = App.Settings.Report.LogoPath;
            pdfFooterSupport.PdfTitle_DeviceID = Datas.Last().DeviceID;
            pdfFooterSupport.PdfTitle_DeviceFW = Datas.Last().DeviceFwVersion;
            pdfFooterSupport.PdfTitle_DeviceSN = Datas.Last().DeviceSN;
            pdfFooterSupport.Options = Datas.Last().Option;
            // An unknown device leaves the model fields as they were. A known model must also be a
            // key of PDFDeviceModelNumDictionary, or the indexer on the next lines throws.
            if (ConnectionHelper.PDFDeviceDictionary.TryGetValue(Datas[0].Device, out var model))
            {
                pdfFooterSupport.PdfTitle_DeviceModel = model;
                pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[model];
            }
            // Runs again after SettingsReload, so a folder set on the page still wins over the
            // freshly loaded setting.
            CustomPathOnText();
        }

        /// <summary>
        /// The page's folder wins and is saved; else the saved setting; else BasePath\Report.
        /// </summary>
        private void CustomPathOnText()
        {
            // This only assigns the setting in memory; SaveData's SettingsSave is what persists
            // it.
            if (!string.IsNullOrEmpty(Customization.Customizedfolder))
                App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            else if (!string.IsNullOrEmpty(App.Settings.Report.CustomizeFolderPathjs))
                Customization.Customizedfolder = App.Settings.Report.CustomizeFolderPathjs;
            else
                Customization.Customizedfolder = Path.Combine(App.BasePath, "Report");
        }

        /// <summary>
        /// GenerateXLSX calls this first, so the toggles chosen on the page are persisted before
        /// the export reads them.
        /// </summary>
        private void SaveData()
        {
            // The AFIB choice is kept only where it could be made.
            if (Options.HasFlag(Option.AFIB)) App.Settings.Report.HideAFIB = HideAFIB;
            App.Settings.Report.HideOPP = HideOPP;
            App.Settings.Report.HideMAP = HideMAP;
            App.Settings.Report.HideErrorMessage = HideError;
            App.Settings.Report.EnlargedPDF = EnlargedPDF;
            App.Settings.Report.Hospital = Customization.CentreHospital;
            App.Settings.Report.LogoPath = Customization.CustomizedLogo;
            App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            App.SettingsSave();
        }

        #region Calculation
        /// <summary>
        /// Statistics of the readings passed (already filtered by condition): 24 hours, awake and
        /// asleep (IsDay). A reading counts as successful when SYS &gt; 0; means, spreads and
        /// extremes use the successful ones with the value &gt; 0. Rates are percentages, loads
        /// and dips fractions; a dip that cannot be computed is int.MinValue, a count with no
        /// readings -1.
        /// </summary>
        private Calculationresult Calculation(List<Data> datas)
        {
            // The caller filters readings by condition; this method only splits them by time and
            // success.
            var r = new Calculationresult();
            // Each reading's Unix-second Date is converted to local time, and its hour is
            // classified by IsDay.
            var awake = datas.Where(x => IsDay(DateTimeOffset.FromUnixTimeSeconds(x.Date).ToLocalTime().Hour)).ToList();
            // asleep holds the readings not in awake, so every reading lands in exactly one of the
            // two periods.
            var asleep = datas.Except(awake).ToList();
            var ok = datas.Where(x => x.SYS > 0).ToList();
            var okAwake = awake.Where(x => x.SYS > 0).ToList();
            var okAsleep = asleep.Where(x => x.SYS > 0).ToList();

            // Each chained assignment gives two result names the same value.
            r.Readings_Total_Readings = r.Datas_AllMeasuerment = datas.Count;
            r.Readings_Awake_Total_Readings = r.BPReadings_Awake_Datas_AllMeasuerment = awake.Count;
            r.Readings_Asleep_Total_Readings = r.BPReadings_Asleep_Datas_AllMeasuerment = asleep.Count;
            r.Readings_Successful = r.AllSusccessfulAmount = ok.Count;
            r.Readings_Total_DayReadings = r.BPReadings_Awake_AllSusccessfulAmount = okAwake.Count;
            r.Readings_Total_NightReadings = r.BPReadings_Asleep_AllSusccessfulAmount = okAsleep.Count;
            // For example, 20 successful readings out of 25 give 80.
            r.Readings_SuccessfulP = r.SuccessfulRate = Percent(ok.Count, datas.Count);
            r.BPReadings_Awake_Readings_SuccessfulP = r.BPReadings_Awake_SuccessfulRate = Percent(okAwake.Count, awake.Count);
            r.BPReadings_Asleep_Readings_SuccessfulP = r.BPReadings_Asleep_SuccessfulRate = Percent(okAsleep.Count, asleep.Count);
            r.Readings_Afib = ok.Count(x => x.AFIB == 1);
            r.Readings_Awake_Afib = okAwake.Count(x => x.AFIB == 1);
            r.Readings_Asleep_Afib = okAsleep.Count(x => x.AFIB == 1);
            r.Readings_AfibP = Percent(r.Readings_Afib, ok.Count);
            r.Readings_Awake_AfibP = Percent(r.Readings_Awake_Afib, okAwake.Count);
            r.Readings_Asleep_AfibP = Percent(r.Readings_Asleep_Afib, okAsleep.Count);
            // The value -1 marks a period with no successful readings, so "no data" is
            // distinguishable from a count of zero.
            r.ABP_24h_AFIB = ok.Count > 0 ? r.Readings_Afib : -1;
            r.ABP_Awake_AFIB = okAwake.Count > 0 ? r.Readings_Awake_Afib : -1;
            r.ABP_Asleep_AFIB = okAsleep.Count > 0 ? r.Readings_Asleep_Afib : -1;
            r.ABP_24h_AFIBP = ok.Count > 0 ? r.Readings_AfibP : -1;
            r.ABP_Awake_AFIBP = okAwake.Count > 0 ? r.Readings_Awake_AfibP : -1;
            r.ABP_Asleep_AFIBP = okAsleep.Count > 0 ? r.Readings_Asleep_AfibP : -1;

            // Load: share of successful readings at or above the period's threshold.
            r.Load_DayReadingsP = okAwake.Count == 0 ? float.MinValue : (float)okAwake.Count(x => x.SYS >= SYS_D || x.DIA >= DIA_D) / okAwake.Count;
            r.Load_NightReadingsP = okAsleep.Count == 0 ? float.MinValue : (float)okAsleep.Count(x => x.SYS >= SYS_N || x.DIA >= DIA_N) / okAsleep.Count;

            // Mean also drops values of 0 per field, so a reading with SYS > 0 but HR 0 counts
            // toward the SYS mean but not the HR mean.
            r.ABP_24h_SYS = Mean(ok, x => x.SYS); r.ABP_24h_DIA = Mean(ok, x => x.DIA); r.ABP_24h_HR = Mean(ok, x => x.HR);
            // The MAP mean uses MAPbySWformula and the OPP mean uses the MAP field; the XLSX and
            // PDF tables use the same pairing.
            r.ABP_24h_MAP = Mean(ok, x => x.MAPbySWformula); r.ABP_24h_OPP = Mean(ok, x => x.MAP); r.ABP_24h_PP = Mean(ok, x => x.PP);
            r.ABP_24h_cSYS = Mean(ok, x => x.CSYS); r.ABP_24h_cDIA = Mean(ok, x => x.CDIA); r.ABP_24h_cPP = Mean(ok, x => x.CPP);
            r.ABP_Awake_SYS = r.AverageDaySYS = Mean(okAwake, x => x.SYS); r.ABP_Awake_DIA = r.AverageDayDIA = Mean(okAwake, x => x.DIA);
            r.ABP_Awake_HR = Mean(okAwake, x => x.HR); r.ABP_Awake_MAP = Mean(okAwake, x => x.MAPbySWformula);
            r.ABP_Awake_OPP = Mean(okAwake, x => x.MAP); r.ABP_Awake_PP = Mean(okAwake, x => x.PP);
            r.ABP_Awake_cSYS = Mean(okAwake, x => x.CSYS); r.ABP_Awake_cDIA = Mean(okAwake, x => x.CDIA); r.ABP_Awake_cPP = Mean(okAwake, x => x.CPP);
            r.ABP_Asleep_SYS = r.AverageNightSYS = Mean(okAsleep, x => x.SYS); r.ABP_Asleep_DIA = r.AverageNightDIA = Mean(okAsleep, x => x.DIA);
            r.ABP_Asleep_HR = Mean(okAsleep, x => x.HR); r.ABP_Asleep_MAP = Mean(okAsleep, x => x.MAPbySWformula);
            r.ABP_Asleep_OPP = Mean(okAsleep, x => x.MAP); r.ABP_Asleep_PP = Mean(okAsleep, x => x.PP);
            r.ABP_Asleep_cSYS = Mean(okAsleep, x => x.CSYS); r.ABP_Asleep_cDIA = Mean(okAsleep, x => x.CDIA); r.ABP_Asleep_cPP = Mean(okAsleep, x => x.CPP);

            // Sample deviation with n - 1: SYS values 120, 130 and 140 have mean 130 and squared
            // deviations summing to 200; 200 / 2 = 100, so SD is 10.
            r.ABP_24h_SYS_SD = SD(ok, x => x.SYS); r.ABP_24h_DIA_SD = SD(ok, x => x.DIA); r.ABP_24h_HR_SD = SD(ok, x => x.HR);
            r.ABP_24h_cSYS_SD = SD(ok, x => x.CSYS); r.ABP_24h_cDIA_SD = SD(ok, x => x.CDIA);
            r.ABP_Awake_SYS_SD = SD(okAwake, x => x.SYS); r.ABP_Awake_DIA_SD = SD(okAwake, x => x.DIA); r.ABP_Awake_HR_SD = SD(okAwake, x => x.HR);
            r.ABP_Awake_cSYS_SD = SD(okAwake, x => x.CSYS); r.ABP_Awake_cDIA_SD = SD(okAwake, x => x.CDIA);
            r.ABP_Asleep_SYS_SD = SD(okAsleep, x => x.SYS); r.ABP_Asleep_DIA_SD = SD(okAsleep, x => x.DIA); r.ABP_Asleep_HR_SD = SD(okAsleep, x => x.HR);
            r.ABP_Asleep_cSYS_SD = SD(okAsleep, x => x.CSYS); r.ABP_Asleep_cDIA_SD = SD(okAsleep, x => x.CDIA);

            // With the SD of 10 and mean of 130 above, CV = 100 × 10 / 130 ≈ 7.7.
            r.ABP_24h_SYS_CV = CV(ok, x => x.SYS); r.ABP_24h_DIA_CV = CV(ok, x => x.DIA); r.ABP_24h_HR_CV = CV(ok, x => x.HR);
            r.ABP_24h_cSYS_CV = CV(ok, x => x.CSYS); r.ABP_24h_cDIA_CV = CV(ok, x => x.CDIA);
            r.ABP_Awake_SYS_CV = CV(okAwake, x => x.SYS); r.ABP_Awake_DIA_CV = CV(okAwake, x => x.DIA); r.ABP_Awake_HR_CV = CV(okAwake, x => x.HR);
            r.ABP_Awake_cSYS_CV = CV(okAwake, x => x.CSYS); r.ABP_Awake_cDIA_CV = CV(okAwake, x => x.CDIA);
            r.ABP_Asleep_SYS_CV = CV(okAsleep, x => x.SYS); r.ABP_Asleep_DIA_CV = CV(okAsleep, x => x.DIA); r.ABP_Asleep_HR_CV = CV(okAsleep, x => x.HR);
            r.ABP_Asleep_cSYS_CV = CV(okAsleep, x => x.CSYS); r.ABP_Asleep_cDIA_CV = CV(okAsleep, x => x.CDIA);

            // Max and Min return 0 when no value above 0 exists.
            r.BP_Maxium_24h_SYS = Max(ok, x => x.SYS); r.BP_Maxium_24h_DIA = Max(ok, x => x.DIA); r.BP_Maxium_24h_HR = Max(ok, x => x.HR);
            r.BP_Maxium_24h_cSYS = Max(ok, x => x.CSYS); r.BP_Maxium_24h_cDIA = Max(ok, x => x.CDIA);
            r.BP_Maxium_Awake_SYS = Max(okAwake, x => x.SYS); r.BP_Maxium_Awake_DIA = Max(okAwake, x => x.DIA); r.BP_Maxium_Awake_HR = Max(okAwake, x => x.HR);
            r.BP_Maxium_Awake_cSYS = Max(okAwake, x => x.CSYS); r.BP_Maxium_Awake_cDIA = Max(okAwake, x => x.CDIA);
            r.BP_Maxium_Asleep_SYS = Max(okAsleep, x => x.SYS); r.BP_Maxium_Asleep_DIA = Max(okAsleep, x => x.DIA); r.BP_Maxium_Asleep_HR = Max(okAsleep, x => x.HR);
            r.BP_Maxium_Asleep_cSYS = Max(okAsleep, x => x.CSYS); r.BP_Maxium_Asleep_cDIA = Max(okAsleep, x => x.CDIA);
            r.BP_Minimum_24h_SYS = Min(ok, x => x.SYS); r.BP_Minimum_24h_DIA = Min(ok, x => x.DIA); r.BP_Minimum_24h_HR = Min(ok, x => x.HR);
            r.BP_Minimum_24h_cSYS = Min(ok, x => x.CSYS); r.BP_Minimum_24h_cDIA = Min(ok, x => x.CDIA);
            r.BP_Minimum_Awake_SYS = Min(okAwake, x => x.SYS); r.BP_Minimum_Awake_DIA = Min(okAwake, x => x.DIA); r.BP_Minimum_Awake_HR = Min(okAwake, x => x.HR);
            r.BP_Minimum_Awake_cSYS = Min(okAwake, x => x.CSYS); r.BP_Minimum_Awake_cDIA = Min(okAwake, x => x.CDIA);
            r.BP_Minimum_Asleep_SYS = Min(okAsleep, x => x.SYS); r.BP_Minimum_Asleep_DIA = Min(okAsleep, x => x.DIA); r.BP_Minimum_Asleep_HR = Min(okAsleep, x => x.HR);
            r.BP_Minimum_Asleep_cSYS = Min(okAsleep, x => x.CSYS); r.BP_Minimum_Asleep_cDIA = Min(okAsleep, x => x.CDIA);

            // Night-time dip: how much lower the asleep mean is than the awake mean (0.12 = 12 %).
            r.Night_time_Dip_SYS = r.ABP_Awake_SYS > 0 && r.ABP_Asleep_SYS > 0 ? (r.ABP_Awake_SYS - r.ABP_Asleep_SYS) / r.ABP_Awake_SYS : int.MinValue;
            // For example, an awake mean of 80 and an asleep mean of 68 give 12 / 80 = 0.15.
            r.Night_time_Dip_DIA = r.ABP_Awake_DIA > 0 && r.ABP_Asleep_DIA > 0 ? (r.ABP_Awake_DIA - r.ABP_Asleep_DIA) / r.ABP_Awake_DIA : int.MinValue;

            // White-coat window: the first successful reading and the highest of its first hour.
            var first = ok.OrderBy(x => x.Date).FirstOrDefault();
            // Date is in Unix seconds, so 3600 is one hour; a reading exactly one hour after the
            // first is left out.
            var firstHour = first == null ? new List<Data>() : ok.Where(x => x.Date < first.Date + 3600).ToList();
            // All three values stay 0 when there is no successful reading.
            r.WCW_Readings_SYS = first?.SYS ?? 0; r.WCW_Readings_DIA = first?.DIA ?? 0; r.WCW_Readings_HR = first?.HR ?? 0;
            r.WCW_1st_hr_Max_SYS = Max(firstHour, x => x.SYS); r.WCW_1st_hr_Max_DIA = Max(firstHour, x => x.DIA); r.WCW_1st_hr_Max_HR = Max(firstHour, x => x.HR);
            return r;

            // An empty whole gives 0 rather than dividing by zero.
            static float Percent(int part, int whole) => whole == 0 ? 0 : 100f * part / whole;
            // DefaultIfEmpty makes Average return 0 when no value is above 0, instead of throwing.
            static double Mean(List<Data> list, Func<Data, int> value) => list.Select(value).Where(x => x > 0).DefaultIfEmpty().Average();
            static double SD(List<Data> list, Func<Data, int> value)
            {
                var values = list.Select(value).Where(x => x > 0).ToList();
                // One value or none gives an SD of 0.
                if (values.Count < 2) return 0;
                var mean = values.Average();
                return Math.Sqrt(values.Sum(x => (x - mean) * (x - mean)) / (values.Count - 1));
            }
            static double CV(List<Data> list, Func<Data, int> value)
            {
                var mean = Mean(list, value);
                // A mean of 0 (no data) gives a CV of 0.
                return mean > 0 ? 100 * SD(list, value) / mean : 0;
            }
            static int Max(List<Data> list, Func<Data, int> value) => list.Select(value).Where(x => x > 0).DefaultIfEmpty().Max();
            static int Min(List<Data> list, Func<Data, int> value) => list.Select(value).Where(x => x > 0).DefaultIfEmpty().Min();
        }

        /// <summary>
        /// The suggested comment: 24-hour, daytime and night-time classification against the
        /// patient's thresholds, the dipping pattern, pulse pressure and, with AFIB readings, the
        /// atrial fibrillation finding. The user edits it before it goes into the PDF.
        /// </summary>
        private string AutoComment(Calculationresult r, int age)
        {
            // Each line is a localization key, and all are translated together at the end.
            var lines = new List<string>();
            // A mean of 0 means the period had no successful readings, so its sentence is skipped;
            // a period counts as hypertensive when either its SYS or its DIA mean reaches the
            // threshold.
            if (r.ABP_24h_SYS > 0)
                lines.Add(r.ABP_24h_SYS >= SYS_24h || r.ABP_24h_DIA >= DIA_24h ? "AutoComment_TwentyFourH_Hypertension" : "AutoComment_TwentyFourH_Normotension");
            if (r.ABP_Awake_SYS > 0)
                lines.Add(r.ABP_Awake_SYS >= SYS_D || r.ABP_Awake_DIA >= DIA_D ? "AutoComment_Daytime_Hypertension" : "AutoComment_Daytime_Normotension");
            if (r.ABP_Asleep_SYS > 0)
                lines.Add(r.ABP_Asleep_SYS >= SYS_N || r.ABP_Asleep_DIA >= DIA_N ? "AutoComment_Nocturnal_Hypertension" : "AutoComment_Nighttime_Normotension");
            // The dip bands are: below 0 reverse, below 0.1 non-dipper, up to 0.2 dipper, above
            // that extreme. A dip of 0.154 is therefore a dipper.
            if (r.Night_time_Dip_SYS > int.MinValue)
                lines.Add(r.Night_time_Dip_SYS < 0 ? "AutoComment_Reverse_Dipper"
                    : r.Night_time_Dip_SYS < 0.1 ? "AutoComment_Non_Dipper"
                    : r.Night_time_Dip_SYS <= 0.2 ? "AutoComment_Dipper" : "AutoComment_Extreme_Dipper");
            // Pulse pressure above 60 mmHg counts as elevated from the age of 50 on.
            if (age >= 50 && r.ABP_24h_PP > 60)
                lines.Add("AutoComment_elevated_pulse_pressure");
            // For example, 3 AFIB readings out of 10 successful ones give 30 %, which is at least
            // 25 and gives the possible-fibrillation sentence; one to 24 % gives the arrhythmia
            // sentence.
            if (Options.HasFlag(Option.AFIB))
                lines.Add(r.Readings_AfibP >= 25 ? "AutoComment_possibly_atrial_fibrillation_ECG_may_be_considered"
                    : r.Readings_Afib > 0 ? "AutoComment_presence_of_arrhythmia" : "AutoComment_presence_of_atrial_fibrillation_unlikely");
            // The translated lines are joined with CRLF.
            return string.Join("\r\n", lines.Select(x => LocalizeHelper.GetLocalizedValue<string>(x)));
        }
        #endregion

        /// <summary>
        /// Medication (pill) memos of the chart: one marker at height value_Pill per memo, drawn
        /// on the medication chart below the heart rate.
        /// </summary>
        private class PTB_MedicationHandler
        {
            public long lastsec;
            public int firstID;
            public Data last;
            /// <summary>
            /// The y value at which every pill marker is drawn.
            /// </summary>
            public double value_Pill;
            public SeriesCollection series3 = new SeriesCollection();

            /// <summary>
            /// Each call adds its own one-point series, dated by data.Medication read as Unix
            /// seconds in local time, so one memo gives exactly one marker.
            /// </summary>
            public void UpdataPillData(Data data)
            {
                series3.Add(new LineSeries
                {
                    Title = null,
                    Values = new ChartValues<DateTimePoint> { new DateTimePoint(DateTimeOffset.FromUnixTimeSeconds(data.Medication).LocalDateTime, value_Pill) },
                    Stroke = System.Windows.Media.Brushes.DodgerBlue,
                    Fill = System.Windows.Media.Brushes.Transparent,
                    PointGeometrySize = 8,
                });
            }
        }
    }
}
