using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SQLiteNetExtensions.Extensions;
using BriveLix.Models;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Services;
using static BriveLix.ConnectionHelper;

namespace BriveLix.Windows
{
    /// <summary>
    /// Downloads the stored measurements of the connected device into the database, as one
    /// measurement set (one UpdateTime) per device kind, for the given patient.
    /// </summary>
    public partial class Window_Download : Window
    {
        /// <summary>
        /// The patient the data is stored for. MainWindow selects it again after the download.
        /// </summary>
        public Patient patient;

        /// <summary>
        /// Runs the download. MainWindow cancels it when the device disconnects.
        /// </summary>
        public BackgroundWorker backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        private readonly string userID;
        private readonly string patientUUID;

        /// <summary>
        /// The O3's five-schedule program that MainWindow read on connection (firmware 1.0.5 or
        /// later); null for older firmware and other devices.
        /// </summary>
        private readonly ZENRANIX.ABPM_5ScheduleObj fiveSchedule;

        /// <summary>
        /// Stores the data for the selected patient.
        /// </summary>
        public Window_Download(Window mainWindow, Patient patient) : this(mainWindow, patient, patient.ID, null)
        {
        }

        /// <summary>
        /// Stores the data for the selected patient. A patientUUID (the "@" user ID read from an
        /// O3 I) is kept in the patient's Spare2, so the next connection finds the patient.
        /// </summary>
        public Window_Download(Window mainWindow, Patient patient, string patientID, string userID, string patientUUID = null)
        {
            InitializeComponent();
            this.patient = patient;
            this.userID = string.IsNullOrEmpty(userID) ? patientID : userID;
            this.patientUUID = patientUUID;
            fiveSchedule = (mainWindow as MainWindow)?.v.O3_2G_ABPM_Obj;
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.ProgressChanged += (s, e) =>
            {
                ProgressBar_Download.Value = e.ProgressPercentage;
                TextBlock_Message.Text = e.UserState as string;
            };
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// With no patient selected, the data goes to the patient whose ID is the device's user
        /// ID; a new patient is added when there is none.
        /// </summary>
        public Window_Download(Window mainWindow, string userID) : this(mainWindow, null, null, userID)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock_Message.Text = LocalizeHelper.GetLocalizedValue<string>("Itmaytakesafewminutestodownloadalltherawdata");
            backgroundWorker.RunWorkerAsync(DeviceName);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (backgroundWorker.IsBusy) backgroundWorker.CancelAsync();
            else Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (backgroundWorker.IsBusy) backgroundWorker.CancelAsync();
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var device = (DeviceEnum)e.Argument;
            var updateTime = DateTimeOffset.Now;
            backgroundWorker.ReportProgress(10, LocalizeHelper.GetLocalizedValue<string>("Download"));
            var datas = new List<Data>();
            switch (device)
            {
                case DeviceEnum.Office_II:
                    var office = Services.Download.Office_II.Build().DownloadBPM(null, updateTime, Posture.Unknown);
                    backgroundWorker.ReportProgress(50, LocalizeHelper.GetLocalizedValue<string>("transferwaveformdata"));
                    datas.AddRange(office.DownloadPVPWave(WBP_Office.Enum.DataFormat.PVP).Datas);
                    break;
                case DeviceEnum.TalleTixOffice_Vasculr:
                    var vascular = Services.Download.Vascular.Build().DownloadBPM(null, updateTime, Posture.Unknown);
                    backgroundWorker.ReportProgress(50, LocalizeHelper.GetLocalizedValue<string>("transferwaveformdata"));
                    datas.AddRange(vascular.DownloadPVPWave(WBP_Office_Vascular.Enum.Enum_DataFormat.PVP).Datas);
                    break;
                case DeviceEnum.TalleTixHome:
                case DeviceEnum.TalleTixHomeA:
                    datas.AddRange(Services.Download.HomeSeries.Build().DownloadBPM(null, updateTime, Posture.Unknown).Datas);
                    // The 7-day diagnostic readings form their own set.
                    var diagnostic = Home_Series.SendMessage(WBP_Home.SendMessage.ToCommand.DiagnosticData_Read(), retry: 3);
                    if (diagnostic.Item1 && diagnostic.Item2.Data is List<WBP_Home.Class.Data> { Count: > 0 })
                    {
                        var diagnosticDevice = device == DeviceEnum.TalleTixHome ? DeviceEnum.TalleTixHome_Diagnostic : DeviceEnum.TalleTixHomeA_Diagnostic;
                        var diagnosticDatas = Services.Download.HomeSeries.Build().CommandToDataList(diagnostic.Item2, null, updateTime, Posture.Unknown);
                        diagnosticDatas.ForEach(x => x.Device = (int)diagnosticDevice);
                        datas.AddRange(diagnosticDatas);
                    }
                    break;
                case DeviceEnum.TalleTixOffice_I_AFIB:
                case DeviceEnum.TalleTixOffice_I_ABI:
                    // The Office I keeps one record: the last measurement.
                    var record = Office_I.SendMessage(WBP_Office_I.SendMessage.ToCommand.Read_SingleMemoryRecords());
                    if (record.Item1 && record.Item2.Data is WBP_Office_I.Class.Data officeData)
                        datas.AddRange(ToData_Office(updateTime.ToUnixTimeSeconds(), null, officeData, new OfficeConfigs()));
                    datas.ForEach(x => x.Device = (int)device);
                    break;
                case DeviceEnum.TalleTixO3_II:
                    var all = O3.SendMessage(ZENRANIX.SendMessage.ToCommand.dataReadAll());
                    if (!all.Item1) throw new InvalidOperationException();
                    // Manual readings of the O3 form their own set.
                    datas.AddRange(((List<ZENRANIX.Class.MData>)all.Item2.Data).Select(x =>
                        O3ToData(x, x.ABPM == ZENRANIX.Enum.ABPM.NonABPM ? DeviceEnum.TalleTixO3_II_Manua : DeviceEnum.TalleTixO3_II, updateTime, fiveSchedule)));
                    break;
                case DeviceEnum.TalleTixO3_I:
                    // The O3 I keeps ABPM, casual and 7-day diagnostic readings apart; summary
                    // rows (Day, Night, Average, ...) carry no time and are left out.
                    datas.AddRange(O3IToData(ConnectionHelper.ZENRANIX_I.ReadABP(), DeviceEnum.TalleTixO3_I, updateTime));
                    backgroundWorker.ReportProgress(40, LocalizeHelper.GetLocalizedValue<string>("Download"));
                    datas.AddRange(O3IToData(ConnectionHelper.ZENRANIX_I.ReadCasualData(), DeviceEnum.TalleTixO3_I_Manual, updateTime));
                    backgroundWorker.ReportProgress(70, LocalizeHelper.GetLocalizedValue<string>("Download"));
                    datas.AddRange(O3IToData(ConnectionHelper.ZENRANIX_I.ReadDiagnosticData(), DeviceEnum.TalleTixO3_I_7Days, updateTime));
                    break;
                default:
                    throw new NotSupportedException(device.ToString());
            }
            if (backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            e.Result = datas;
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                TextBlock_Message.Text = LocalizeHelper.GetLocalizedValue<string>("Cancelled");
            else if (e.Error != null)
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("DownloadError"));
            else if (((List<Data>)e.Result).Count == 0)
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Nodatainthisdevice"));
            else
            {
                Store((List<Data>)e.Result);
                ProgressBar_Download.Value = 100;
                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Finished"));
            }
            Close();
        }

        /// <summary>
        /// Stores the readings under the patient; each device kind shares one group ID.
        /// </summary>
        private void Store(List<Data> datas)
        {
            if (patient == null)
            {
                patient = App.DataBase.CN.Table<Patient>().Where(x => x.ID == userID).FirstOrDefault();
                if (patient == null)
                {
                    patient = new Patient { ID = userID, Name = userID };
                    App.DataBase.CN.Insert(patient);
                }
            }
            if (!string.IsNullOrEmpty(patientUUID))
            {
                patient.Spare2 = patientUUID;
                App.DataBase.CN.Update(patient);
            }
            App.DataBase.CN.RunInTransaction(() =>
            {
                foreach (var set in datas.GroupBy(x => x.Device))
                {
                    var group = Guid.NewGuid().ToString();
                    foreach (var data in set)
                    {
                        data.Patient = patient;
                        data.PatientID = patient.Index;
                        data.Group = group;
                        App.DataBase.CN.InsertOrReplaceWithChildren(data);
                    }
                }
            });
        }

        private static IEnumerable<Data> O3IToData(List<ZENRANIX_I.Decode.Data> records, DeviceEnum device, DateTimeOffset updateTime)
        {
            return (records ?? new List<ZENRANIX_I.Decode.Data>()).Select(TypeConvertor.ToO3MData)
                .Where(x => x.Time != DateTimeOffset.MinValue)
                .Select(x => O3ToData(x, device, updateTime));
        }

        /// <summary>
        /// One O3 reading as a row. The awake/asleep hours and intervals are the programmed ABPM
        /// settings MainWindow read from the device on connection. A five-schedule program goes to
        /// O3_5Sch_Setting as start;end;interval of periods 1 to 5 (255 for an unused period), the
        /// layout Report_Type1 reads.
        /// </summary>
        private static Data O3ToData(ZENRANIX.Class.MData x, DeviceEnum device, DateTimeOffset updateTime, ZENRANIX.ABPM_5ScheduleObj fiveSchedule = null)
        {
            var setting = App.Settings.Default.Program_ABPM;
            return new Data
            {
                SYS = x.Systole,
                DIA = x.DiaStole,
                HR = x.Hr,
                MAP = x.MAP,
                PP = x.Systole > 0 ? x.Systole - x.DiaStole : 0,
                MAPbySWformula = x.Systole > 0 ? (int)Math.Round(x.DiaStole + (x.Systole - x.DiaStole) / 3d, 0, MidpointRounding.AwayFromZero) : 0,
                CSYS = x.CSBP,
                CDIA = x.CDIA,
                CPP = x.CPP,
                AFIB = x.Afib ? 1 : 0,
                Condition = x.Condition,
                CODE = string.Join(",", x.Code),
                Date = x.Time.ToUnixTimeSeconds(),
                IndexOfCycle = x.Index,
                Device = (int)device,
                UpdateTime = (int)updateTime.ToUnixTimeSeconds(),
                Option = GetOptions(),
                AwakeTime = setting.AwakeTime,
                AsleepTime = setting.AsleepTime,
                Interval1 = setting.Interval_Day,
                Interval2 = setting.Interval_Night,
                Interval1C = setting.Interval_DayC,
                Interval2C = setting.Interval_NightC,
                PeriodAwakeAsleepTime = $"{setting.AwakeTime},{setting.AsleepTime}",
                O3_5Sch_Setting = fiveSchedule == null ? null : string.Join(";", new[] { fiveSchedule.ABPM_period_1, fiveSchedule.ABPM_period_2, fiveSchedule.ABPM_period_3, fiveSchedule.ABPM_period_4, fiveSchedule.ABPM_period_5 }.Select(p => $"{p.start};{p.end};{p.interval}")),
                DeviceFwVersion = App.Settings.AnalyzerVersionForTeam.DeviceFWVersion,
                DeviceSN = App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber,
                DeviceID = App.Settings.AnalyzerVersionForTeam.DeviceID,
            };
        }

        /// <summary>
        /// One Office I record as one row per measured side (two for both arms; in ABI mode the
        /// second side is the ankle). The rows carry the limbs of the part chosen for the
        /// measurement: its arm (the left one of both arms) on the first side, its other limb on
        /// the second, a single arm on either. Without a chosen part (download) they are the left
        /// arm and the left leg (ABI) or right arm. A side error becomes the row's Condition
        /// (0x42 = empty battery) with no values.
        /// </summary>
        public static Data[] ToData_Office(long folder, Patient patient, WBP_Office_I.Class.Data data, OfficeConfigs officeConfigs)
        {
            // Both rows of a reading share its time, as the ABI pairing (Date, IndexOfCycle) needs.
            var now = DateTimeOffset.Now.ToUnixTimeSeconds();
            var part = officeConfigs.Part;
            var first = part == BodyPart.None || part.HasFlag(BodyPart.LeftArm) ? BodyPart.LeftArm : BodyPart.RightArm;
            var second = part == BodyPart.None ? (data.Mode == WBP_Office_I.Enum.Mode.ABI ? BodyPart.LeftLeg : BodyPart.RightArm) : part == first ? first : part & ~first;
            var rows = new List<Data>();
            if (data.Side != WBP_Office_I.Enum.Side.Right)
                rows.Add(Row(first, data.L_SYS, data.L_DIA, data.L_PP, data.L_MAP, data.L_Error));
            if (data.Side != WBP_Office_I.Enum.Side.Left)
                rows.Add(Row(second, data.R_SYS, data.R_DIA, data.R_PP, data.R_MAP, data.R_Error));
            return rows.ToArray();

            Data Row(BodyPart part, int sys, int dia, int pp, int map, WBP_Office_I.Enum.Error error)
            {
                var failed = error != WBP_Office_I.Enum.Error.None && error != WBP_Office_I.Enum.Error.NULL;
                return new Data
                {
                    Part = part,
                    SYS = failed ? 0 : sys,
                    DIA = failed ? 0 : dia,
                    PP = failed ? 0 : pp,
                    MAP = failed ? 0 : map,
                    MAPbySWformula = failed ? 0 : (int)Math.Round(dia + (sys - dia) / 3d, 0, MidpointRounding.AwayFromZero),
                    HR = failed ? 0 : data.HR,
                    AFIB = data.AFIB ? 1 : 0,
                    ABI = data.ABI,
                    Condition = failed ? (int)error : 0,
                    // The set is the folder time; the reading itself is taken now.
                    Date = now,
                    UpdateTime = (int)folder,
                    Device = (int)DeviceName,
                    Option = GetOptions(),
                    Patient = patient,
                    PatientID = patient?.Index ?? 0,
                    Posture = officeConfigs.Posture,
                    IndexOfCycle = officeConfigs.MeasuringNumber,
                    DeviceFwVersion = App.Settings.AnalyzerVersionForTeam.DeviceFWVersion,
                    DeviceSN = App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber,
                    DeviceID = App.Settings.AnalyzerVersionForTeam.DeviceID,
                };
            }
        }
    }
}
