/*
 * Main window code-behind that links device connections, live remote measurements, patient records
 * and report views through one view-model `v`, which every handler reads and writes as shared
 * state. The constructor loads settings, language and the SQLite database and subscribes to
 * connection events. HidDevice_OnConnected then queries the newly attached device with a command
 * sequence specific to its kind and fills `v` and the saved settings. Measure_Click starts a
 * remote session whose replies arrive through per-device OnReceived handlers; these store each
 * result, ask IsMeasuring whether to restart or finish, and refresh folders through
 * UpdateUIIfNeed. Patient and folder selection feed GetFoldersWithPatient and
 * SearchByPatientAndSets, whose records are shown in cached report pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Connection.Class;
using SQLiteNetExtensions.Extensions;
using BriveLix.Lang;
using BriveLix.Models.DataBase;
using BriveLix.Services.VersionChecker;
using BriveLix.ViewModels.Converter;
using BriveLix.Views;
using BriveLix.Windows;
using static BriveLix.ConnectionHelper;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = BriveLix.Windows.MessageBox;
using Datas = BriveLix.Models.DataBase.Data;

namespace BriveLix
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Kept as fields so a disconnect can close the programming dialog and the download window
        /// if either is still open.
        /// </summary>
        private ProgramDevice programDevice;
        private Window_Download window_Download;
        /// <summary>
        /// One cached report page per report type. ListView_MeasurementSets_SelectionChanged
        /// creates each page the first time its device kind is selected and afterwards only reloads
        /// it with new records.
        /// </summary>
        private DataViewAndReport.Type4 DataViewAndReport_Office_TwoHand;
        private DataViewAndReport.Type2 DataViewAndReport_Office_II;
        private DataViewAndReport.Type3 DataViewAndReport_O3_I;
        private DataViewAndReport.Type1 DataViewAndReport_O3_II;
        private DataViewAndReport.Type5HomeSeries DataViewAndReport_Type5HomeSeries;
        private DataViewAndReport.Type6HomeSeries7Days DataViewAndReport_Type6HomeSeries7Days;
        private DataViewAndReport.Type7_O3_Manual DataViewAndReport_Type7_O3_Manual;
        private DataViewAndReport.Type8_O3I_Casual DataViewAndReport_Type8_O3I_Casual;
        /// <summary>
        /// Shared lock for FolderItemSource. DataGrid_Patient_SelectionChanged registers it with
        /// WPF collection synchronization, and UpdateUIIfNeed takes it while adding folders, so
        /// folders can be added from a receive handler's thread.
        /// </summary>
        public static object _syncLock = new object();

        /// <summary>
        /// Returns true when the flag file exists at either install path. The constructor then
        /// marks the running version as skipped and runs no version check. An access error counts
        /// as not found for that path, and the loop moves on to the next path.
        /// </summary>
        private bool AutoCheckFunction()
        {
            string[] filePaths = new string[]
            {
                @"C:\Program Files (x86)\Microlife\TalleTix Analyzer\AutoCheckNote.txt",
                @"C:\Program Files\Vallerix\TalleTix Analyzer\AutoCheckNote.txt"
            };

            bool exists = false;

            // Stops at the first path that exists. A false set by a caught exception is
            // overwritten only if a later path is found.
            foreach (string filePath in filePaths)
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        exists = true;
                        break;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Handle unauthorized access (e.g., file is read-only or protected)
                    exists = false;
                }
                catch (Exception)
                {
                    // Handle other exceptions related to file access
                    exists = false;
                }
            }

            return exists;
        }

        /// <summary>
        /// `v` is the view-model bound as DataContext. Every handler in this window reads and
        /// writes it as the shared state.
        /// </summary>
        internal Variable v = new Variable();
        private readonly Page page = new Page();
        private WBP_Office_I.Class.Data Office_I_ReceivedError = null;

        /// <summary>
        /// Order matters here. The crash handler is hooked first so startup failures are logged.
        /// DataContext is set before InitializeComponent so the XAML bindings resolve against `v`.
        /// The database must be initialised before patient ages are recomputed and before
        /// ReloadPatientColumn reads the patient table.
        /// </summary>
        public MainWindow()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Autocheck update
            if (AutoCheckFunction().Equals(true))
            {
                // With the flag file present, the running version is saved as skipped. Otherwise
                // the version check runs on a thread-pool task so startup does not wait for it.
                App.Settings.SkipedVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                App.SettingsSave();
            }

            else
            {
                Task.Run(VersionChecker.ChecktVersionAsync);
            }

            // Establish DataContext
            DataContext = v;

            InitializeComponent();

            // Device Connection initialize
            ConnectionHelper.Init();
            // These four connection events drive the device status text. OnConnected also starts
            // the device query sequence.
            ConnectionHelper.OnConnecting += HidDevice_OnConnecting;
            ConnectionHelper.OnConnected += HidDevice_OnConnected;
            ConnectionHelper.OnDisConnected += HidDevice_OnDisConnected;
            ConnectionHelper.OnTimeout += HidDevice_OnTimeout;

            // hide bluetooth button if the system don't support winRT
            if (!Connection.GlobalFunction.WinRT_API_Support) Button_Bluetooth.Visibility = Visibility.Collapsed;


            // Init some UI that can't set in xaml
            var Size = PrivateFunction.GetScreenSize();
            // The window is sized to 90% of the screen in each direction; a 1920×1080 screen gives
            // 1728×972.
            v.Window_Width = Size.Width * 0.9;
            v.Window_Height = Size.Height * 0.9;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Logo.Source = PrivateFunction.BitmapToImageSource( Properties.Resources.Vallerix_logo_h40);
            Assembly me = System.Reflection.Assembly.GetExecutingAssembly();
            // The window title and the recorded analyzer version both come from the executing
            // assembly's name and version.
            Title = me.GetName().Name;
            App.Settings.AnalyzerVersionForTeam.AnalyzerVersion = me.GetName().Version.ToString();

            // Load settings             
            App.SettingsReload();

            // Load Language
            try
            {
                // The saved language name is parsed case-insensitively into App.Lang. An empty or
                // unknown name makes Enum.Parse throw, and English is loaded instead.
                App.LoadLanguage((App.Lang)Enum.Parse(typeof(App.Lang), App.Settings.General.Lang, true));
            }
            catch (Exception e)
            {
                App.LoadLanguage(App.Lang.en_US);
            }

            // The date format follows the culture chosen by the language loader. Time is fixed to
            // 24-hour hours:minutes whatever the culture.
            App.Settings.General.DateFormat = App.CultureInfo_Current.DateTimeFormat.ShortDatePattern;
            App.Settings.General.TimeFormat = "HH:mm";

            // Set again after SettingsReload, so the settings saved next carry the running
            // assembly's version whatever the reload brought in.
            App.Settings.AnalyzerVersionForTeam.AnalyzerVersion = me.GetName().Version.ToString();


            App.SettingsSave();


            // Initialize database
            App.DataBase.init(Path.Combine(App.BasePath, "DataBase.db"));

            // 更新病人年齡
            var response = App.DataBase.CN.Table<Patient>().ToList();
            // Ages are recomputed from the stored DOB (Unix seconds) at every start. This keeps
            // the Age column current without editing each patient.
            var now = DateTimeOffset.Now.UtcTicks;
            response.ForEach(x =>
            {
                var result = DateTimeOffset.FromUnixTimeSeconds(x.DOB);
                // A DateTime built from the elapsed ticks falls in year 1 plus the whole years
                // elapsed, so subtracting 1 gives completed years. Someone born 30 years and 5
                // months ago lands in year 31, giving Age 30. A DOB in the future gives 0 instead
                // of a negative tick count, which the DateTime constructor would reject.
                x.Age = (now >= result.UtcTicks) ? new DateTime(now - result.UtcTicks).Year - 1 : 0;
            });

            // All updated patients are written back inside one transaction, so either every age is
            // stored or none is.
            App.DataBase.CN.RunInTransaction(() => response.ForEach(x => App.DataBase.CN.InsertOrReplace(x)));

            App.DataBase.DatabaseUpgrade();
            // The patient list is loaded once the database is upgraded, and the window starts with
            // no patient selected.
            ReloadPatientColumn();
            v.PatientSelected = null;
            v.Button_MeasureText = GetStr.OfficeMeasuring.Measure;
        }

        /// <summary>
        /// Timeout and connecting both clear the device ID, so the previous device's ID is not
        /// shown beside the new status text.
        /// </summary>
        private void HidDevice_OnTimeout()
        {
            v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnect_Timeout");
            v.DeviceID = "";
        }

        //  當裝置在連接中時讓v.DeviceName 呈現Connecting
        private void HidDevice_OnConnecting()
        {
            v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnecting");
            v.DeviceID = "";
        }

        /// <summary>
        /// Acts only once ConnectionHelper reports no device. It resets the options, clears every
        /// device-derived field in `v`, re-enables About and Language, ends any live measurement
        /// display and disables the feature-activation buttons.
        /// </summary>
        private void HidDevice_OnDisConnected()
        {
            switch (ConnectionHelper.DeviceName)
            {
                case DeviceEnum.None:
                    ConnectionHelper.ResetOptions();
                    v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Disconnected");
                    v.DeviceID = "";
                    v.Voltage = "";

                    // Raised by name so bindings on Options read the reset device options again.
                    v.OnPropertyChanged("Options");

                    v.UserID = "";
                    v.Button_About_Enable = true;
                    v.Button_Language_Enable = true;

                    v.MeasureAsync_Visable = Visibility.Collapsed;
                    v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                    v.MeasureAsync_Running = false;

                    // Called after MeasureAsync_Running is set to false, so with no device every
                    // action button ends up disabled.
                    UpdateButtonEnableStatus();

                    v.FWVersion = "";
                    v.Type1_Button_IsEnable = false;
                    v.Type2_Button_IsEnable = false;
                    v.Type3_Button_IsEnable = false;
                    v.Type2_Button_Content = LocalizeHelper.GetLocalizedValue<string>("Activated");
                    v.Type1_Button_Content = LocalizeHelper.GetLocalizedValue<string>("Activated");

                    v.UpdateActivePart();
                    // 關閉仍開啟的設定及下載視窗
                    if (programDevice != null || window_Download != null)
                    {
                        // The close is queued onto the window's Dispatcher, because WPF windows
                        // may be closed only from the thread that owns them and this event may
                        // arrive from the connection layer. The download window's background
                        // worker is asked to cancel before its window closes.
                        Dispatcher?.BeginInvoke((Action)(() =>
                        {
                            programDevice?.Close();
                            window_Download?.backgroundWorker.CancelAsync();
                            window_Download?.Close();
                        }));
                    }

                    break;
            }
        }

        /// <summary>
        /// Queries the newly connected device and fills `v` and the settings with its identity,
        /// options, firmware and schedule. It is also run again after ProgramDevice closes and
        /// after a language change, to refresh that state. Each device kind has its own command
        /// sequence, and any exception inside a case leaves the connection-error text. Afterwards
        /// the active part, the device info in the config and the button states are updated.
        /// </summary>
        private async void HidDevice_OnConnected()
        {
            Console.WriteLine("HidDevice_OnConnected()");
            // A device that the switch reports as not enabled gets the not-supported text and none
            // of the reads below.
            if (!ConnectionHelper.DeviceSwitch.IsCurrentDeviceEnable)
            {
                v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Notsupported");
                return;
            }

            v.O3_2G_ABPM_Obj = null;
            v.O3_1G_ABPM_Obj = null;
            v.TalleTixO3_I_Version = null;

            Console.WriteLine("HidDevice_OnConnected() _ DevciceName " + ConnectionHelper.DeviceName);

            // The serial number starts as "NAF" and is saved at once. Any path that fails to read
            // a serial leaves this value in the config.
            App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber = "NAF";
            App.SettingsSave();

            switch (ConnectionHelper.DeviceName)
            {
                #region TalleTixO3_II
                // Sequence: device ID, user info, schedule settings, clock write, serial number. A
                // failed schedule read breaks out of the switch, which also skips the clock write
                // and the serial read.
                case DeviceEnum.TalleTixO3_II:
                    try
                    {
                        // cmd 1 deviceRead
                        var CommandResult = await ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.deviceIDRead());
                        if (CommandResult.IsSuccess)
                        {

                            ZENRANIX.Class.DeviceID_and_Info DeiceID_nad_Info = (ZENRANIX.Class.DeviceID_and_Info)CommandResult.Command.Data;
                            // cmd 3 usrRead
                            var CommandResult2 = await ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.userInfoRead());
                            if (CommandResult2.IsSuccess)
                            {
                                // The display name comes from DeviceDictionary, indexed by the
                                // enum's integer value.
                                v.DeviceName = ConnectionHelper.DeviceDictionary[(int)ConnectionHelper.DeviceName];

                                v.DeviceID = DeiceID_nad_Info.ID;
                                ZENRANIX.Class.UserInfo UserInfo = (ZENRANIX.Class.UserInfo)CommandResult2.Command.Data;

                                // The user ID arrives padded with NUL characters, and these are
                                // trimmed off.
                                v.UserID = UserInfo.UserID.TrimEnd('\0');
                                // A battery voltage of 5 or more shows a dash in black. Anything
                                // lower shows the renew-battery warning in red; 4.8, for example,
                                // triggers the warning.
                                v.Voltage = UserInfo.BatteryVoltage >= 5f ? " - " : LocalizeHelper.GetLocalizedValue<string>("Renewbattery");
                                v.VoltageColor = UserInfo.BatteryVoltage >= 5f ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Red;
                                ConnectionHelper.AFIB = UserInfo.Afib;
                                ConnectionHelper.CBP = UserInfo.CBP;
                                v.OnPropertyChanged("Options");

                                // FW版號xx.yyyy.mm.dd, xx為主版號, yyyy為年, mm為月, dd為日
                                v.FWVersion = string.Format("{0}.{1}.{2}.{3}", UserInfo.FMVersion, UserInfo.FMDate.ToString("yyyy"), UserInfo.FMDate.ToString("MM"), UserInfo.FMDate.ToString("dd"));

                                // An activation button is enabled only while its feature is still
                                // off. With Afib already on, Type1 is disabled and reads
                                // "Activated".
                                v.Type1_Button_IsEnable = !UserInfo.Afib;
                                v.Type2_Button_IsEnable = !UserInfo.CBP;
                                v.Type3_Button_IsEnable = false;
                                v.Type2_Button_Content = v.Type2_Button_IsEnable ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");
                                v.Type1_Button_Content = v.Type1_Button_IsEnable ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");

                                var ProtocolIDInBP = UserInfo.ProtocolID;
                                // 只能取到 "V1.1.0"
                                ProtocolIDInBP = ProtocolIDInBP.Trim('V');
                                var subs = ProtocolIDInBP.Split('.');

                                // The three dotted parts are weighted 1000, 100 and 1, so "V1.0.5"
                                // gives 1005 and "V1.1.0" gives 1100. With fewer than three parts,
                                // subs[2] throws, and the catch below reports a connection error.
                                int ver = int.Parse(subs[0]) * 1000 + int.Parse(subs[1]) * 100 + int.Parse(subs[2]);

                                v.SaveProtocolID = ver;

                                // From protocol 1005 on, the device's five-schedule object is read
                                // and kept in `v`. Older protocols return a single ABPM setting,
                                // whose fields are copied into the default ABPM program and saved.
                                if (ver >= 1005)
                                {
                                    // cmd 3 read 5 Schedule
                                    var callback = await ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.settingRead_FiveSchedule());
                                    if (callback.IsSuccess)
                                    {
                                        ZENRANIX.ABPM_5ScheduleObj ABPM_Obj = (ZENRANIX.ABPM_5ScheduleObj)callback.Command.Data;
                                        v.O3_2G_ABPM_Obj = ABPM_Obj;
                                    }
                                    else
                                    {
                                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connect_Error");
                                        v.DeviceID = LocalizeHelper.GetLocalizedValue<string>("Try_again");
                                        break;
                                    }

                                }
                                else
                                {
                                    var callback = await ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.settingRead_ABPM());
                                    if (callback.IsSuccess)
                                    {
                                        ZENRANIX.Class.Setting_ABPM callbackdata = (ZENRANIX.Class.Setting_ABPM)callback.Command.Data;
                                        App.Settings.Default.Program_ABPM.AwakeTime = Convert.ToInt32(callbackdata.ABPMStart_1);
                                        App.Settings.Default.Program_ABPM.AsleepTime = Convert.ToInt32(callbackdata.ABPMEnd_1);
                                        App.Settings.Default.Program_ABPM.Interval_Day = Convert.ToInt32(callbackdata.ABPMInt_1);
                                        App.Settings.Default.Program_ABPM.Interval_DayC = Convert.ToInt32(callbackdata.CBPInt_1);
                                        App.Settings.Default.Program_ABPM.Interval_Night = Convert.ToInt32(callbackdata.ABPMInt_2);
                                        App.Settings.Default.Program_ABPM.Interval_NightC = Convert.ToInt32(callbackdata.CBPInt_2);
                                        // The device stores "measurement off" flags, so they are
                                        // negated into the enabled flags that the settings keep.
                                        App.Settings.Default.Program_ABPM.CBPM_Day = !callbackdata.CBP_zone1_meas_off;
                                        App.Settings.Default.Program_ABPM.CBPM_Night = !callbackdata.CBP_zone2_meas_off;

                                        App.Settings.Default.Program_ABPM.SetHighestManual = Convert.ToInt32(callbackdata.HI_infPressure);
                                        App.Settings.Default.Program_ABPM.HideBP = callbackdata.SW_checkhide;
                                        App.Settings.Default.Program_ABPM.SilentMode = callbackdata.SW_SEL_silent;

                                        // save
                                        App.SettingsSave();
                                    }
                                    else
                                    {
                                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connect_Error");
                                        v.DeviceID = LocalizeHelper.GetLocalizedValue<string>("Try_again");
                                        break;
                                    }
                                }
                            }

                            // Sets the device clock to the PC's local time. The reply is not
                            // checked.
                            await ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.timeWrite(DateTime.Now));

                            // cmd 21 Read Device SN. 只需要讀取一次，所以放在Connect處理
                            var callbackDeviceSNO3II = await ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.deviceSNRead());
                            if (callbackDeviceSNO3II.IsSuccess)
                            {
                                var deviceSNResult = callbackDeviceSNO3II.Command.Data;
                                // An empty or whitespace serial is saved as "NAF". Otherwise the
                                // untrimmed value is stored.
                                App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber = string.IsNullOrEmpty(deviceSNResult.ToString().Trim()) ? "NAF" : deviceSNResult.ToString();
                                App.SettingsSave();
                            }
                            else
                            {
                                WriteNullDeviceSNInConfig();
                            }
                        }
                        else
                            v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnect_Timeout");
                    }
                    catch (Exception e)
                    {
                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connect_Error");
                        v.DeviceID = LocalizeHelper.GetLocalizedValue<string>("Try_again");
                    }

                    break;
                #endregion
                #region Office_II
                // Same shape as the O3 II case but without schedule reading: ID, user info, clock,
                // serial. A failed user-info read still goes on to the clock write and serial
                // read, and the name stays at the connecting text.
                case DeviceEnum.Office_II:
                    try
                    {
                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnecting");
                        // 取得 ProductNumer
                        var callback = await ConnectionHelper.Office.SendMessageAsync(WBP_Office.SendMessage.ToCommand.deviceIDRead());
                        if (callback.IsSuccess)
                        {
                            WBP_Office.Class.DeviceID_and_Info DeiceID_nad_Info = (WBP_Office.Class.DeviceID_and_Info)callback.Command.Data;
                            // 取得 Device ID, User ID and Option                 
                            var callback2 = await ConnectionHelper.Office.SendMessageAsync(WBP_Office.SendMessage.ToCommand.userInfoRead());
                            if (callback2.IsSuccess)
                            {

                                v.DeviceName = ConnectionHelper.DeviceDictionary[(int)ConnectionHelper.DeviceName];
                                v.DeviceID = DeiceID_nad_Info.ID;
                                WBP_Office.Class.UserInfo UserInfo = (WBP_Office.Class.UserInfo)callback2.Command.Data;
                                // This device reports no user ID and no voltage shown here, so
                                // both are cleared.
                                v.UserID = "";
                                v.Voltage = null;

                                ConnectionHelper.AFIB = UserInfo.Afib;
                                ConnectionHelper.CBP = UserInfo.CBP;
                                v.OnPropertyChanged("Options");
                                
                                // FW版號xx.yyyy.mm.dd, xx為主版號, yyyy為年, mm為月, dd為日
                                v.FWVersion = string.Format("{0}.{1}.{2}.{3}", UserInfo.FMVersion, UserInfo.FMDate.ToString("yyyy"), UserInfo.FMDate.ToString("MM"), UserInfo.FMDate.ToString("dd"));

                                v.Type1_Button_IsEnable = !UserInfo.Afib;
                                v.Type2_Button_IsEnable = !UserInfo.CBP;
                                v.Type3_Button_IsEnable = false;
                                v.Type2_Button_Content = v.Type2_Button_IsEnable ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");
                                v.Type1_Button_Content = v.Type1_Button_IsEnable ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");
                            }

                            await ConnectionHelper.Office.SendMessageAsync(WBP_Office.SendMessage.ToCommand.timeWrite(DateTime.Now));

                            // cmd 21 Read Device SN. 只需要讀取一次，所以放在Connect處理
                            var callbackDeviceSNOfficeII = await ConnectionHelper.Office.SendMessageAsync(WBP_Office.SendMessage.ToCommand.deviceSNRead());
                            if (callbackDeviceSNOfficeII.IsSuccess)
                            {
                                var deviceSNResult = callbackDeviceSNOfficeII.Command.Data;
                                App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber = string.IsNullOrEmpty(deviceSNResult.ToString().Trim()) ? "NAF" : deviceSNResult.ToString();
                                App.SettingsSave();
                            }
                            else
                            {
                                WriteNullDeviceSNInConfig();
                            }
                        }
                        else
                        {
                            v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnect_Timeout");
                        }
                    }
                    catch (Exception e)
                    {
                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connect_Error");
                        v.DeviceID = LocalizeHelper.GetLocalizedValue<string>("Try_again");
                    }

                    break;
                #endregion
                #region TalleTixOffice_Vasculr
                // Same steps as the Office_II case. The ABI and PWV options are also copied into
                // ConnectionHelper.
                case DeviceEnum.TalleTixOffice_Vasculr:
                    try
                    {
                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnecting");
                        // 取得 ProductNumer
                        var callback = await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.deviceIDRead());
                        if (callback.IsSuccess)
                        {
                            WBP_Office_Vascular.Class.DeviceID_and_Info DeiceID_nad_Info = (WBP_Office_Vascular.Class.DeviceID_and_Info)callback.Command.Data;
                            // 取得 Device ID, User ID and Option                 
                            var callback2 = await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.userInfoRead());
                            if (callback2.IsSuccess)
                            {
                                v.DeviceName = ConnectionHelper.DeviceDictionary[(int)ConnectionHelper.DeviceName];
                                v.DeviceID = DeiceID_nad_Info.ID;
                                WBP_Office_Vascular.Class.UserInfo UserInfo = (WBP_Office_Vascular.Class.UserInfo)callback2.Command.Data;
                                v.UserID = "";
                                v.Voltage = null;

                                ConnectionHelper.AFIB = UserInfo.Afib;
                                ConnectionHelper.CBP = UserInfo.CBP;
                                ConnectionHelper.ABI = UserInfo.ABI;
                                ConnectionHelper.PWV = UserInfo.PWV;
                                v.OnPropertyChanged("Options");
                                
                                // FW版號xx.yyyy.mm.dd, xx為主版號, yyyy為年, mm為月, dd為日
                                v.FWVersion = string.Format("{0}.{1}.{2}.{3}", UserInfo.FMVersion, UserInfo.FMDate.ToString("yyyy"), UserInfo.FMDate.ToString("MM"), UserInfo.FMDate.ToString("dd"));

                                // Type1 follows ABI. Type2 stays enabled while either CBP or PWV
                                // is still off; CBP on with PWV off leaves it enabled.
                                v.Type1_Button_IsEnable = !UserInfo.ABI;
                                v.Type2_Button_IsEnable = !UserInfo.CBP || !UserInfo.PWV;
                                v.Type3_Button_IsEnable = false;
                                v.Type2_Button_Content = v.Type2_Button_IsEnable ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");
                                v.Type1_Button_Content = v.Type1_Button_IsEnable ? LocalizeHelper.GetLocalizedValue<string>("Activate") : LocalizeHelper.GetLocalizedValue<string>("Activated");
                            }

                            await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.timeWrite(DateTime.Now));

                            // cmd 21 Read Device SN. 只需要讀取一次，所以放在Connect處理
                            var callbackDeviceSNVascular = await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.deviceSNRead());
                            if (callbackDeviceSNVascular.IsSuccess)
                            {
                                var deviceSNResult = callbackDeviceSNVascular.Command.Data;
                                App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber = string.IsNullOrEmpty(deviceSNResult.ToString().Trim()) ? "NAF" : deviceSNResult.ToString();
                                App.SettingsSave();
                            }
                            else
                            {
                                WriteNullDeviceSNInConfig();
                            }
                        }
                        else
                        {
                            v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnect_Timeout");
                        }
                    }
                    catch (Exception e)
                    {
                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connect_Error");
                        v.DeviceID = LocalizeHelper.GetLocalizedValue<string>("Try_again");
                    }

                    break;
                #endregion
                #region TalleTixHome
                // Each read ORs its failure into ConnectError. Later commands are still sent, but
                // their data is used only while no earlier read has failed, so the final flag
                // tells whether all four exchanges succeeded.
                case DeviceEnum.TalleTixHome:

                    try
                    {
                        bool ConnectError = false;
                        bool BPMSetting2_HomeAUI_Bit2 = false;

                        var Command = await ConnectionHelper.Home_Series.SendMessageAsync(WBP_Home.SendMessage.ToCommand.TalleTixHomeVersion_Read());
                        ConnectError |= !Command.IsSuccess;
                        if (!ConnectError)
                        {
                            v.DeviceID = Command.Command.Data.ToString();
                        }
                        Command = await ConnectionHelper.Home_Series.SendMessageAsync(WBP_Home.SendMessage.ToCommand.BPMSetting2_Read());
                        ConnectError |= !Command.IsSuccess;
                        WBP_Home.Class.BPMSetting2 BPMSetting2 = null;
                        if (!ConnectError)
                        {
                            BPMSetting2 = Command.Command.Data as WBP_Home.Class.BPMSetting2;
                            BPMSetting2_HomeAUI_Bit2 = BPMSetting2.Setting3.HomeAUI;
                            // HaveBTFunction is 1 when the device reports Bluetooth and 0
                            // otherwise. WriteDeviceInfoInConfig later saves it as HasBLE.
                            if (BPMSetting2.Setting3.Bluetooth)
                            {
                                v.HaveBTFunction = 1;
                            }
                            else
                            {
                                v.HaveBTFunction = 0;
                            }
                        }
                        Command = await ConnectionHelper.Home_Series.SendMessageAsync(WBP_Home.SendMessage.ToCommand.BPMSetting_Read());
                        ConnectError |= !Command.IsSuccess;
                        WBP_Home.Class.BPMSetting BPMSetting = null;
                        if (!ConnectError)
                        {
                            BPMSetting = Command.Command.Data as WBP_Home.Class.BPMSetting;
                        }
                        Command = await ConnectionHelper.Home_Series.SendMessageAsync(WBP_Home.SendMessage.ToCommand.DateTime_Write(DateTime.Now));
                        ConnectError |= !Command.IsSuccess;

                        // Waits one second before the ID and serial reads. Thread.Sleep blocks
                        // whichever thread is running this continuation for that second.
                        Thread.Sleep(1000);

                        if (ConnectError)
                            v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnect_Timeout");
                        else
                        {
                            // The HomeAUI bit picks the home-series name shown, through
                            // HomeSeriesDictionary keyed by that bit.
                            if(BPMSetting2_HomeAUI_Bit2)
                            {
                                v.DeviceName = ConnectionHelper.HomeSeriesDictionary[BPMSetting2_HomeAUI_Bit2];
                            }
                            else
                            {
                                v.DeviceName = ConnectionHelper.HomeSeriesDictionary[BPMSetting2_HomeAUI_Bit2];
                            }
                            
                            // The ID reply's success flag is not checked. The `as string` cast
                            // yields null when Data is not a string.
                            Command = await ConnectionHelper.Home_Series.SendMessageAsync(WBP_Home.SendMessage.ToCommand.ID_Read());
                            v.UserID = Command.Command.Data as string;
                            var voltageIntHome = (int)Math.Floor(BPMSetting2.Batteryf * 100);
                            v.Voltage = null;
                            // Home devices report AFIB only. All activation buttons stay disabled,
                            // and Type1's label reflects whether AFIB is on.
                            ConnectionHelper.AFIB = BPMSetting.Setting2.ALL_AFIBOn_Or_AFIBOff;
                            v.OnPropertyChanged("Options");
                            v.Type1_Button_IsEnable = false;
                            v.Type2_Button_IsEnable = false;
                            v.Type3_Button_IsEnable = false;
                            v.Type1_Button_Content = BPMSetting.Setting2.ALL_AFIBOn_Or_AFIBOff ? LocalizeHelper.GetLocalizedValue<string>("Activated") : LocalizeHelper.GetLocalizedValue<string>("Activate");
                            v.Type2_Button_Content = LocalizeHelper.GetLocalizedValue<string>("Activate");

                            // cmd 21 Read Device SN. 只需要讀取一次，所以放在Connect處理
                            var callbackDeviceSNHome = await ConnectionHelper.Home_Series.SendMessageAsync(WBP_Home.SendMessage.ToCommand.SN_Read());
                            if (callbackDeviceSNHome.IsSuccess)
                            {
                                var deviceSNResult = callbackDeviceSNHome.Command.Data;
                                // Only the home case also shows the trimmed serial in
                                // `v.SerialNumber`.
                                v.SerialNumber = deviceSNResult.ToString().Trim();
                                App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber = string.IsNullOrEmpty(deviceSNResult.ToString().Trim()) ? "NAF" : deviceSNResult.ToString();
                                App.SettingsSave();
                            }
                            else
                            {
                                WriteNullDeviceSNInConfig();
                            }
                        }
                    }

                    catch (Exception e)
                    {
                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connect_Error");
                        v.DeviceID = LocalizeHelper.GetLocalizedValue<string>("Try_again");
                    }

                    break;
                #endregion
                #region TalleTixO3_I
                case DeviceEnum.TalleTixO3_I:
                    try
                    {
                        bool ConnectError = false;

                        string O3I_Version = ConnectionHelper.ZENRANIX_I.GetTalleTixO3Version(3);
                        v.TalleTixO3_I_Version = O3I_Version;

                        string ID = ConnectionHelper.ZENRANIX_I.ReadID(3);
                        // Setting i to 5 ends the loop once a value arrives. At most there is one
                        // initial read plus five retries, about half a second of sleeping.
                        for (int i = 0; i < 5; i++)
                        {
                            if (ID == null)
                            {
                                Thread.Sleep(100);
                                ID = ConnectionHelper.ZENRANIX_I.ReadID(3);
                            }
                            else
                                i = 5;
                        }
                        ConnectError |= ID == null;

                        ZENRANIX_I.Decode.BPMSetting BPMSetting = ConnectionHelper.ZENRANIX_I.ReadBPMSetting(3);
                        for (int i = 0; i < 5; i++)
                        {
                            if (BPMSetting == null)
                            {
                                Thread.Sleep(100);
                                BPMSetting = ConnectionHelper.ZENRANIX_I.ReadBPMSetting(3);
                            }
                            else
                                i = 5;
                        }
                        ConnectError |= BPMSetting == null;

                        bool callbackTime = ConnectionHelper.ZENRANIX_I.WritePCTime(3);
                        for (int i = 0; i < 5; i++)
                        {
                            if (callbackTime == true)
                                i = 5;
                            else
                            {
                                Thread.Sleep(100);
                                callbackTime = ConnectionHelper.ZENRANIX_I.WritePCTime(3);
                            }
                        }
                        ConnectError |= callbackTime == false;

                        // These version codes return the single ABPM setting, whose fields are
                        // copied into the default ABPM program. The continuous-BP intervals are
                        // zeroed and both CBPM flags turned off for this path.
                        if (
                            O3I_Version.Equals("WH021") ||
                            O3I_Version.Equals("WH022") ||
                            O3I_Version.Equals("WH023") ||
                            O3I_Version.Equals("WH025") ||
                            O3I_Version.Equals("WH02A") ||
                            O3I_Version.Equals("WH02B") ||
                            O3I_Version.Equals("WH02C") ||
                            O3I_Version.Equals("WH02D")
                            )
                        {
                            ZENRANIX_I.Decode.ABPSetting ABPMSetting = ConnectionHelper.ZENRANIX_I.ReadABPSetting(3);

                            // 連續 Command 查不到時稍候再重試
                            for (int i = 0; i < 5; i++)
                            {
                                if (ABPMSetting == null)
                                {
                                    Thread.Sleep(100);
                                    ABPMSetting = ConnectionHelper.ZENRANIX_I.ReadABPSetting(3);
                                }
                                else
                                {
                                    i = 5;
                                    // The copy and save sit in the loop's success branch, so
                                    // settings are written once, when a non-null setting arrives.
                                    App.Settings.Default.Program_ABPM.AwakeTime = Convert.ToInt32(ABPMSetting.DayPeriod);
                                    App.Settings.Default.Program_ABPM.AsleepTime = Convert.ToInt32(ABPMSetting.NightPeriod);
                                    App.Settings.Default.Program_ABPM.Interval_Day = Convert.ToInt32(ABPMSetting.DayInterval);
                                    
                                    App.Settings.Default.Program_ABPM.Interval_DayC = 0;

                                    App.Settings.Default.Program_ABPM.Interval_Night = Convert.ToInt32(ABPMSetting.NightInterval);

                                    App.Settings.Default.Program_ABPM.Interval_NightC = 0;

                                    App.Settings.Default.Program_ABPM.CBPM_Day = false;
                                    App.Settings.Default.Program_ABPM.CBPM_Night = false;
                                    App.Settings.Default.Program_ABPM.SetHighestManual = Convert.ToInt32(ABPMSetting.Hi_infPressure);
                                    App.Settings.Default.Program_ABPM.HideBP = ABPMSetting.HideABPMData;
                                    App.Settings.Default.Program_ABPM.SilentMode = ABPMSetting.Silent;

                                    App.SettingsSave();
                                }
                            }
                            ConnectError |= ABPMSetting == null;

                            if (!ConnectError)
                            {
                                v.Voltage = ABPMSetting.Batteryf >= 5f ? " - " : LocalizeHelper.GetLocalizedValue<string>("Renewbattery");
                                v.VoltageColor = ABPMSetting.Batteryf >= 5f ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Red;
                            }
                        }
                        else if (
                            O3I_Version.Equals("WH033") ||
                            O3I_Version.Equals("WH034") ||
                            O3I_Version.Equals("WH035") ||
                            O3I_Version.Equals("WH03A") ||
                            O3I_Version.Equals("WH03B") ||
                            O3I_Version.Equals("WH03C")
                            )
                        {
                            // These version codes return a five-schedule object. It is stored in
                            // `v.O3_1G_ABPM_Obj` only when every read so far succeeded.
                            ZENRANIX_I.ABPM_5ScheduleObj ABPMSetting = ConnectionHelper.ZENRANIX_I.ReadFiveScheduleSetting(3);

                            // 連續 Command 查不到時稍候再重試
                            for (int i = 0; i < 5; i++)
                            {
                                if (ABPMSetting == null)
                                {
                                    Thread.Sleep(100);
                                    ABPMSetting = ConnectionHelper.ZENRANIX_I.ReadFiveScheduleSetting(3);
                                }
                                else
                                {
                                    i = 5;
                                }
                            }
                            ConnectError |= ABPMSetting == null;

                            if (!ConnectError)
                            {
                                v.Voltage = ABPMSetting.Batteryf >= 5 ? " - " : LocalizeHelper.GetLocalizedValue<string>("Renewbattery");
                                v.VoltageColor = ABPMSetting.Batteryf >= 5 ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Red;
                                v.O3_1G_ABPM_Obj = ABPMSetting;
                            }
                        }
                        else
                        {
                            // Any other version code has no settings read here and is treated as a
                            // failed connection.
                            ConnectError = true;
                        }

                        if (ConnectError)
                            v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnect_Timeout");
                        else
                        {
                            v.DeviceName = ConnectionHelper.DeviceDictionary[(int)ConnectionHelper.DeviceName];
                            // The device ID shown is the version value that the connection layer
                            // holds. The ID read above goes through FindingPatientID and becomes
                            // the user ID instead.
                            v.DeviceID = ConnectionHelper.ZENRANIX_I.ZENRANIX_I_Ver.ToString();
                            v.UserID = FindingPatientID(ID);
                            ConnectionHelper.AFIB = BPMSetting.Setting2.ALL_AFIBOn_Or_AFIBOff;
                            ConnectionHelper.CBP = false;   // O3 I 無 CBP 功能
                            ConnectionHelper.PWV = false;   // O3 I 無 PWV 功能
                            v.OnPropertyChanged("Options");

                            v.Type1_Button_IsEnable = false;
                            v.Type2_Button_IsEnable = false;
                            v.Type3_Button_IsEnable = false;
                            v.Type1_Button_Content = BPMSetting.Setting2.ALL_AFIBOn_Or_AFIBOff ? LocalizeHelper.GetLocalizedValue<string>("Activated") : LocalizeHelper.GetLocalizedValue<string>("Activate");
                            v.Type2_Button_Content = LocalizeHelper.GetLocalizedValue<string>("Activate");
                        }
                        // The serial is read once, with no retries. A null reply makes TrimEnd
                        // throw, which the inner catch turns into "NAF"; an empty result is also
                        // stored as "NAF".
                        string callbackDeviceSNO3I = ConnectionHelper.ZENRANIX_I.ReadSN(3);
                        try
                        {
                            callbackDeviceSNO3I = callbackDeviceSNO3I.TrimEnd('\0');
                        }
                        catch(Exception e)
                        {
                            callbackDeviceSNO3I = "NAF";
                        }
                        App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber = string.IsNullOrEmpty(callbackDeviceSNO3I.ToString().Trim()) ? "NAF" : callbackDeviceSNO3I;
                        App.SettingsSave();
                    }
                    catch (Exception e)
                    {
                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connect_Error");
                        v.DeviceID = LocalizeHelper.GetLocalizedValue<string>("Try_again");
                    }

                    break;
                #endregion
                #region TalleTixOffice_I_AFIB__TalleTixOffice_I_ABI 
                // Tries the V2 commands first: device ID, then user ID and version. If either
                // fails, the older version-and-settings read is used, where ABI support is
                // inferred from the enum value the device was reported as. The serial is never
                // read for this family.
                case DeviceEnum.TalleTixOffice_I_AFIB:
                case DeviceEnum.TalleTixOffice_I_ABI:
                    try
                    {
                        bool SupportV2Command = false;
                        v.UserID = "";
                        var callback = await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.Read_DeivceIDAndInfo());
                        if (callback.IsSuccess)
                        {
                            WBP_Office_I.Class.DeviceID_and_Info DeviceID_and_Info = callback.Command.Data as WBP_Office_I.Class.DeviceID_and_Info;
                            v.DeviceID = DeviceID_and_Info.ID;
                            var callback2 = await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.Read_UserIDAndVersion());
                            if (callback2.IsSuccess)
                            {
                                WBP_Office_I.Class.UserInfo UserInfo = callback2.Command.Data as WBP_Office_I.Class.UserInfo;
                                v.DeviceName = ConnectionHelper.DeviceDictionary[(int)ConnectionHelper.DeviceName];
                                // V2 無法取得電池電壓
                                v.Voltage = null;

                                ConnectionHelper.AFIB = UserInfo.Option.Afib;
                                ConnectionHelper.ABI = UserInfo.Option.ABI;
                                ConnectionHelper.ABI_Wave = UserInfo.Option.ABI_Wave;
                                v.OnPropertyChanged("Options");

                                SupportV2Command = true;
                            }
                        }


                        // Reached when the device does not answer both V2 reads. Voltage is set to
                        // an empty string here.
                        if (!SupportV2Command)
                        {
                            v.Voltage = "";
                            var callback3 = await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.Read_VersionAndSettings());
                            if (callback3.IsSuccess)
                            {
                                WBP_Office_I.Class.VersionAndSettings versionAndSettings = (WBP_Office_I.Class.VersionAndSettings)callback3.Command.Data;
                                v.DeviceName = ConnectionHelper.DeviceDictionary[(int)ConnectionHelper.DeviceName];
                                v.DeviceID = versionAndSettings.DeviceName;
                                ConnectionHelper.AFIB = versionAndSettings.BPMSetting.Enable_AFIB;
                                // ABI and ABI wave both follow the device variant: true for the
                                // ABI variant, false for the AFIB variant.
                                ConnectionHelper.ABI = ConnectionHelper.DeviceName == DeviceEnum.TalleTixOffice_I_ABI;
                                ConnectionHelper.ABI_Wave = ConnectionHelper.DeviceName == DeviceEnum.TalleTixOffice_I_ABI;
                                v.OnPropertyChanged("Options");
                            }
                            else
                                v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connnect_Timeout");
                        }
                    }
                    catch (Exception e)
                    {
                        v.DeviceName = LocalizeHelper.GetLocalizedValue<string>("Connect_Error");
                        v.DeviceID = LocalizeHelper.GetLocalizedValue<string>("Try_again");
                    }

                    // Runs after the try/catch, so "NAF" is saved as the serial even after a
                    // successful connection.
                    WriteNullDeviceSNInConfig();

                    break;
                #endregion
            }

            // These run after every case, failed ones included, so the config records whatever `v`
            // holds now, with "NAF" for empty fields.
            v.UpdateActivePart();
            WriteDeviceInfoInConfig();

            // Buttons are refreshed only when a device is attached and the status is not the
            // timeout text. A connection-error status still refreshes them.
            if ((ConnectionHelper.DeviceName != DeviceEnum.None) & (v.DeviceName != LocalizeHelper.GetLocalizedValue<string>("Connnect_Timeout")))
            {
                UpdateButtonEnableStatus();
            }
        }

        #region Button Event

        /// <summary>
        /// find patient id ,it was used to remark "@" in Device
        /// </summary>
        /// <param name="idIndevice">read id result</param>
        /// <returns></returns>
        private string FindingPatientID(string idIndevice)
        {
            // An ID containing "@" refers to a patient's Spare2 field rather than being a patient
            // ID. The two flags reset here tell Download_Click whether that reference was found.
            bool AMouseInDeviceUserID = idIndevice.Contains("@");
            v.IsDeviceMouseUserIDEqualToDbSpare2 = false;
            v.AMouseInDeviceUserID = false;
            // 1. 查看來自装置的 ID 是否含 "@"。如果是，查找DB 資料表 Spare2 匹配
            if (AMouseInDeviceUserID)
            {
                v.AMouseInDeviceUserID = true;
                // Every patient whose Spare2 equals the full device ID is matched, and their IDs
                // are concatenated with no separator. One match returns that ID; two would return
                // both joined.
                var searchIDString = App.DataBase.CN.Table<Patient>().Where(a => a.Spare2 == idIndevice).Select(b => b.ID);
                Console.WriteLine("FindingPatientID_searchUserID:" + String.Concat(searchIDString));

                string stringValueIDFromDataBase = $"{String.Concat(searchIDString)}";

                if (String.IsNullOrEmpty(String.Concat(searchIDString)))
                {
                    // 2. 無完全匹配
                    v.IsDeviceMouseUserIDEqualToDbSpare2 = false;
                    // With no match, this message text is returned and shown as the user ID.
                    // Download_Click later checks the user ID's length to choose a constructor.
                    return "Cannot catch Patient ID from the existing database.";
                }
                else
                {
                    // 3. 完全匹配成功
                    v.PatientSpare2PatientUUID = idIndevice;
                    // The device ID was stored as PatientSpare2PatientUUID just above. With this
                    // flag set, Download_Click passes it to the download window.
                    v.IsDeviceMouseUserIDEqualToDbSpare2 = true;
                    return stringValueIDFromDataBase;
                }
            }
            else
            {
                v.AMouseInDeviceUserID = false;
                // IDs without "@" are used unchanged as the user ID.
                return idIndevice;
            }
        }
        // 按下X的時候離開程式
        private void Exit(Object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process at once with code 0, without closing other windows
            // through the usual WPF shutdown.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Shows the Bluetooth dialog and acts on the action chosen there. Errors from connecting
        /// or disconnecting are swallowed, as is an InvalidOperationException from showing the
        /// dialog.
        /// </summary>
        private async void Button_Bluetooth_Click(Object sender, RoutedEventArgs e)
        {
            Window_Bluetooth window_Bluetooth = new Window_Bluetooth() ;

            try
            {
                if (window_Bluetooth.ShowDialog() == true)
                {
                    switch (window_Bluetooth.Action)
                    {
                        case Window_Bluetooth.BLE_Action.Cancel:
                            break;

                        case Window_Bluetooth.BLE_Action.Connect:
                            // Connect
                            try
                            {
                                // Waits for any BLE connection in progress (3000 passed as the
                                // limit), then drops the current connection before connecting to
                                // the chosen device by name and ID.
                                ConnectionHelper.WaitForBLEConnect(3000);
                                ConnectionHelper.DisConnect();

                                // 連接 BLE
                                await ConnectionHelper.ConnectWithBLEAsync(window_Bluetooth.SelectedDeviceName, window_Bluetooth.SelectedDeviceId);
                            }
                            catch (Exception a)
                            {
                            }

                            break;

                        case Window_Bluetooth.BLE_Action.Disconnect:
                            // 斷開 BLE
                            try
                            {
                                // Only these three device kinds are disconnected over BLE here;
                                // other kinds ignore the request. The disconnect call is started
                                // without being awaited.
                                switch (ConnectionHelper.DeviceName)
                                {
                                    case DeviceEnum.TalleTixO3_II:
                                        ConnectionHelper.DisconnectWithBLEAsync(ConnectionHelper.DeviceName);
                                        break;
                                    case DeviceEnum.Office_II:
                                        ConnectionHelper.DisconnectWithBLEAsync(ConnectionHelper.DeviceName);
                                        break;
                                    case DeviceEnum.TalleTixOffice_Vasculr:
                                        ConnectionHelper.DisconnectWithBLEAsync(ConnectionHelper.DeviceName);
                                        break;

                                }

                            }
                            catch
                            {

                            }
                            break;
                    }
                }
            }
            catch(InvalidOperationException)
            {

            }
        }

        private void ProgramDevice_Click(object sender, RoutedEventArgs e)
        {
            // Opens the programming dialog only when a patient is selected. ShowDialog blocks
            // until the dialog closes, and then the device is queried again so `v` shows what was
            // written to it.
            if (v.PatientSelected != null)
            {
                programDevice = new ProgramDevice(ConnectionHelper.DeviceName, v) { Owner = this };
                programDevice.ShowDialog();             
                HidDevice_OnConnected();
            }
        }

        /// <summary>
        /// Starts a remote measurement session on the connected office device. Each branch first
        /// sends a stop, so a session left running on the device is ended, and goes on only when
        /// `v` shows no session running. Results then arrive through that device's OnReceived
        /// handler, which is subscribed here.
        /// </summary>
        private async void Measure_Click(object sender, RoutedEventArgs e)
        {
            var NowTime = DateTimeOffset.Now;
            // Today's window runs from local midnight to the next midnight, both as Unix seconds.
            // Any moment in a day gives [that day's 00:00, next day's 00:00).
            var StartUnixTime = NowTime.Subtract(NowTime.TimeOfDay).ToUnixTimeSeconds();
            var EndUnixTime = NowTime.Subtract(NowTime.TimeOfDay).AddDays(1).ToUnixTimeSeconds();
            var search = App.DataBase.CN.Table<Datas>().Where(x => x.PatientID == v.PatientSelected.Index && x.Device == (int)ConnectionHelper.DeviceName && x.UpdateTime >= StartUnixTime && x.Date < EndUnixTime);
            // If this patient already has records from this device today, the session reuses the
            // latest record's UpdateTime as its folder time, so new results join the same folder.
            // Otherwise the folder time is now.
            if (search.Count() > 0)
                v.OfficeConfigs.Folder = DateTimeOffset.FromUnixTimeSeconds(search.Last().UpdateTime);
            else
                v.OfficeConfigs.Folder = NowTime;
           
            v.OfficeConfigs.MeasuringPatient = v.PatientSelected;
            v.OfficeConfigs.MeasureCounterReset();

            switch (ConnectionHelper.DeviceName)
            {
                case DeviceEnum.Office_II://type2
                    try
                    {
                        await ConnectionHelper.Office.SendMessageAsync(WBP_Office.SendMessage.ToCommand.StopRemoteMeasurement());
                        if (!v.MeasureAsync_Running)
                        {
                            // The confirmation box also returns the state of the repeat-on-error
                            // checkbox through the out parameter.
                            if (MessageBox.Show(this, LocalizeHelper.GetLocalizedValue<string>("Alert_Text_StartMeasurement"), LocalizeHelper.GetLocalizedValue<string>("Alert_Title_StartMeasurement"), MessageBoxButton.YesNo, Localize.RepetWhenError, out bool repetWhenError) == MessageBoxResult.Yes)
                            {
                                // Removing before adding keeps the handler subscribed once, even
                                // if an earlier session left it attached.
                                ConnectionHelper.Office.OnReceived -= Office_OnReceived;
                                ConnectionHelper.Office.OnReceived += Office_OnReceived;
                                v.OfficeConfigs.RepeatWhenError = repetWhenError;
                                // Interval and rest time come from the device's own BPM settings.
                                // The setting object is kept so that restarts can rewrite it with
                                // a changed rest time.
                                var callback = ConnectionHelper.Office.SendMessage(WBP_Office.SendMessage.ToCommand.settingRead_BPM());
                                if (callback.Result)
                                {
                                    WBP_Office.Class.Setting_BPM setting_BPM = callback.command.Data as WBP_Office.Class.Setting_BPM;
                                    v.OfficeConfigs.Interval = setting_BPM.IntervalTime;
                                    v.OfficeConfigs.CountDown = setting_BPM.RestTime;
                                    v.OfficeConfigs.Office_II_Setting = setting_BPM;
                                }
                                var callback2 = await ConnectionHelper.Office.SendMessageAsync(WBP_Office.SendMessage.ToCommand.StartRemoteMeasurement(WBP_Office.Enum.DataFormat.PVP));
                                // The start counts as accepted when the exchange succeeded or the
                                // reply echoes the start command. Otherwise the handler is removed
                                // again and an error is shown.
                                if (!(callback2.IsSuccess || callback2.Command.CMD == (byte)WBP_Office.Enum.Command.StartRemoteMeasurement))
                                {
                                    ConnectionHelper.Office.OnReceived -= Office_OnReceived;
                                    MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Error"));
                                }
                                else
                                {
                                    v.MeasureAsync_Running = true;
                                    v.MeasureAsync_CountDown = "";
                                    v.MeasureAsync_State1 = "";
                                    v.MeasureAsync_State2 = "";

                                    UpdateButtonEnableStatus();
                                    v.Button_About_Enable = false;
                                    v.Button_Language_Enable = false;
                                }
                            }
                        }
                    }
                    catch { }
                    break;
                case DeviceEnum.TalleTixOffice_I_AFIB:
                case DeviceEnum.TalleTixOffice_I_ABI:
                    await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.StopRemoteMeasurement());
                    if (!v.MeasureAsync_Running)
                    {
                        var officeIMeasureView = new OfficeIMeasureView();

                        // The dialog returns true only on confirmation. Cancelling leaves the
                        // device stopped and no handler attached.
                        if (officeIMeasureView.ShowDialog() == true)
                        {
                            v.OfficeConfigs.MeasureCount = officeIMeasureView.OfficeIMeasureViewModel.measureCount;
                            v.OfficeConfigs.Part = officeIMeasureView.OfficeIMeasureViewModel.Part;
                            // Countdown and interval are taken from the dialog's option lists at
                            // the chosen indexes. Posture is the enum value at the chosen index.
                            v.OfficeConfigs.CountDown = officeIMeasureView.OfficeIMeasureViewModel.countdownSource[officeIMeasureView.OfficeIMeasureViewModel.countdownIndex];
                            v.OfficeConfigs.Interval = officeIMeasureView.OfficeIMeasureViewModel.intervalSource[officeIMeasureView.OfficeIMeasureViewModel.intervalIndex];
                            v.OfficeConfigs.Posture = (Models.Enums.Posture)officeIMeasureView.OfficeIMeasureViewModel.postureIndex;
                            v.OfficeConfigs.RepeatWhenError = officeIMeasureView.OfficeIMeasureViewModel.repeatWhenErrorIsChecked;

                            // The current version-and-settings object is read so
                            // SelectPartAndStartMeasure can change only its wait time before
                            // writing it back. If the read fails, VersionAndSettings keeps
                            // whatever it held before.
                            var callback = ConnectionHelper.Office_I.SendMessage(WBP_Office_I.SendMessage.ToCommand.Read_VersionAndSettings());
                            if (callback.Result)
                            {
                                v.OfficeConfigs.VersionAndSettings = callback.command.Data as WBP_Office_I.Class.VersionAndSettings;
                            }

                            // Running is left false here because the StartRemoteMeasurement
                            // handler starts the breathing animation only when it finds Running
                            // false, and then sets it true itself.
                            v.MeasureAsync_Running = false;
                            v.MeasureAsync_CountDown = "";
                            v.MeasureAsync_State1 = "";
                            v.MeasureAsync_State2 = "";

                            UpdateButtonEnableStatus();
                            v.Button_About_Enable = false;
                            v.Button_Language_Enable = false;

                            ConnectionHelper.Office_I.OnReceived -= Office_I_OnReceived;
                            ConnectionHelper.Office_I.OnReceived += Office_I_OnReceived;
                            // FirstMeasure true makes the device wait the initial countdown rather
                            // than the interval before the first round.
                            SelectPartAndStartMeasure(v.OfficeConfigs, true);
                        }
                    }
                    break;
                case DeviceEnum.TalleTixOffice_Vasculr:
                    var stopCallback = await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.StopRemoteMeasurement());
                    // A NACK reply is fed to the receive handler as a stop, so the UI is
                    // reset as if the device reported it.
                    if (stopCallback.Command.CMD == (byte)WBP_Office_Vascular.Enum.Enum_Command.NACK)
                    {
                        Office_Vascular_OnReceived(new Command() { CMD = (byte)WBP_Office_Vascular.Enum.Enum_Command.StopRemoteMeasurement });
                    }
                    if (!v.MeasureAsync_Running)
                    {
                        var officeVascularMeasureView = new OfficeVascularMeasureView();

                        if (officeVascularMeasureView.ShowDialog() == true)
                        {
                            // The dialog's result tuple: Item1 is the BPM setting (count,
                            // interval, rest time), Item2 the history mode, Item3 the posture,
                            // Item4 repeat-on-error.
                            v.OfficeConfigs.MeasureCount = officeVascularMeasureView.OfficeVascularMeasureViewModel.Item1.AutoMeasureNumber;
                            v.OfficeConfigs.Posture = officeVascularMeasureView.OfficeVascularMeasureViewModel.Item3;
                            v.OfficeConfigs.RepeatWhenError = officeVascularMeasureView.OfficeVascularMeasureViewModel.Item4;
                            v.OfficeConfigs.Interval = officeVascularMeasureView.OfficeVascularMeasureViewModel.Item1.IntervalTime;
                            v.OfficeConfigs.CountDown = officeVascularMeasureView.OfficeVascularMeasureViewModel.Item1.RestTime;

                            // 重送量測時所需的設定
                            v.OfficeConfigs.Office_Vascular_Setting = officeVascularMeasureView.OfficeVascularMeasureViewModel.Item1;
                            v.OfficeConfigs.HistoryMode = officeVascularMeasureView.OfficeVascularMeasureViewModel.Item2;

                            // The chosen BPM setting is written to the device before the start.
                            // The result of that write is not checked.
                            await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.settingWrite_BPM(officeVascularMeasureView.OfficeVascularMeasureViewModel.Item1));

                            ConnectionHelper.Vascular.OnReceived -= Office_Vascular_OnReceived;
                            ConnectionHelper.Vascular.OnReceived += Office_Vascular_OnReceived;

                            var callback2 = await ConnectionHelper.Vascular.SendMessageAsync(WBP_Office_Vascular.SendMessage.ToCommand.StartRemoteMeasurement(officeVascularMeasureView.OfficeVascularMeasureViewModel.Item2, WBP_Office_Vascular.Enum.Enum_DataFormat.PVP));

                            if (!(callback2.IsSuccess || callback2.Command.CMD == (byte)WBP_Office_Vascular.Enum.Enum_Command.StartRemoteMeasurement))
                            {
                                ConnectionHelper.Vascular.OnReceived -= Office_Vascular_OnReceived;
                                MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Error"));
                                // On a rejected start the method returns, leaving the UI state as
                                // it was.
                                return;
                            }

                            v.MeasureAsync_Running = true;
                            v.MeasureAsync_CountDown = "";
                            v.MeasureAsync_State1 = "";
                            v.MeasureAsync_State2 = "";

                            UpdateButtonEnableStatus();
                            v.Button_About_Enable = false;
                            v.Button_Language_Enable = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles replies from an Office II device during a remote session. Start and stop replies
        /// update the UI, and status messages drive the countdown display. Results are saved and
        /// decide between restart and finish, and wave data completes the last saved result. After
        /// each command, About and Language come back once no session runs, and the button states
        /// are refreshed.
        /// </summary>
        private void Office_OnReceived(Command command)
        {
            if (command == null)
                return;

            switch ((WBP_Office.Enum.Command)command.CMD)
            {
                case WBP_Office.Enum.Command.StartRemoteMeasurement:
                    v.MeasureAsync_Running = true;
                    v.MeasureAsync_Visable = Visibility.Visible;
                    v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Stop");
                    v.MeasureNumberBreathing = true;
                    break;
                case WBP_Office.Enum.Command.StopRemoteMeasurement:
                    // A stop that the app sent itself during a restart is consumed here once and
                    // ignored, so the UI does not show the session as stopped.
                    if (v.OfficeConfigs.StopByAPP)
                    {
                        // ignore StopRemoteMeasurement caused by APP.
                        v.OfficeConfigs.StopByAPP = false;
                        return;
                    }
                    // A stop reported by the device ends the session display and unsubscribes this
                    // handler.
                    v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                    v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                    v.MeasureAsync_CountDown_Color = Brushes.Red;
                    v.MeasureAsync_Running = false;
                    ConnectionHelper.Office.OnReceived -= Office_OnReceived;
                    v.MeasureNumberBreathing = false;
                    break;
                case WBP_Office.Enum.Command.RemoteStatus:
                    var Remote_Measurement_Status = command.Data as WBP_Office.Class.Remote_Measurement_Status;
                    // The device reports the total count, and that total replaces the count set at
                    // start.
                    v.OfficeConfigs.MeasureCount = Remote_Measurement_Status.Measurement_Total;
                    switch (Remote_Measurement_Status.Status)
                    {
                        case WBP_Office.Enum.Status.Manual_press_IO_to_stop_measurement:
                            // Stop pressed on the device shows the session as stopped. The handler
                            // stays subscribed.
                            v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                            v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                            v.MeasureAsync_CountDown_Color = Brushes.Red;
                            v.MeasureAsync_Running = false;
                            break;
                        case WBP_Office.Enum.Status.Start_BP_measurement:
                            v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Measuring");
                            v.MeasureAsync_CountDown_Color = Brushes.Black;
                            v.MeasureAsync_State1 = v.OfficeConfigs.MeasuringNumber.ToString();
                            v.MeasureAsync_State2 = $"/{v.OfficeConfigs.MeasureCount}";
                            break;
                        case WBP_Office.Enum.Status.Wait_countdown_for_next_measurement:
                            v.MeasureAsync_CountDown = Remote_Measurement_Status.Countdown.ToString();
                            v.MeasureAsync_CountDown_Color = Brushes.Black;
                            // The device sends a single countdown value, and a background task
                            // animates it locally, one step per second over six values: 30 shows
                            // 30, 29 … 25. It stops early when the session ends or a new status
                            // sets the text to Measuring.
                            if (Remote_Measurement_Status.Countdown > 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    for (var i = Remote_Measurement_Status.Countdown; i >= Remote_Measurement_Status.Countdown - 5; i--)
                                    {
                                        v.MeasureAsync_CountDown = i.ToString();
                                        SpinWait.SpinUntil(() => false, 1000);
                                        if (!v.MeasureAsync_Running || v.MeasureAsync_CountDown == GetStr.OfficeMeasuring.Measuring)
                                            break;
                                    }
                                });
                            }
                            v.MeasureAsync_State1 = v.OfficeConfigs.MeasuringNumber.ToString();
                            v.MeasureAsync_State2 = $"/{v.OfficeConfigs.MeasureCount}";
                            break;
                    }
                    break;
                case WBP_Office.Enum.Command.MeasurementResults:
                    var MData_Measurement = command.Data as WBP_Office.Class.MData_Measurement;
                    var patient = App.DataBase.CN.Table<Patient>().Where(x => x.ID == v.OfficeConfigs.MeasuringPatient.ID).ToList();
                    // The result is converted to database records under the measuring patient and
                    // folder time, with unknown posture and the current measuring number, and
                    // saved with its children. It stays in LastMeasureData for a wave that may
                    // follow.
                    v.OfficeConfigs.LastMeasureData = BriveLix.Services.Download.Office_II.Build().CommandToDataList(command, v.OfficeConfigs.MeasuringPatient, v.OfficeConfigs.Folder, BriveLix.Models.Enums.Posture.Unknown, v.OfficeConfigs.MeasuringNumber);
                    App.DataBase.CN.InsertAllWithChildren(v.OfficeConfigs.LastMeasureData);

                    // An empty-battery result ends the session at once, stops the device and
                    // refreshes folders. It skips the success and failure counting.
                    if (MData_Measurement.Condition == WBP_Office.Enum.Condition.EmptyBattery)
                    {
                        v.MeasureAsync_Running = false;
                        v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                        ConnectionHelper.Office.OnReceived -= Office_OnReceived;
                        v.MeasureNumberBreathing = false;
                        v.Voltage = null;
                        v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                        v.MeasureAsync_CountDown_Color = Brushes.Red;

                        StopRemoteMeasurement_OfficeII();
                        UpdateUIIfNeed(ConnectionHelper.DeviceName, v.OfficeConfigs.Folder);
                        return;
                    }

                    // A systolic value of zero or less marks a failed measurement.
                    // ErrorAfterAMeasure counts failures since the last success, and a success
                    // resets it to 0.
                    if (MData_Measurement.Systole <= 0)
                    {
                        // Failure
                        // Measure_ErrorCount：測量失敗次數
                        v.OfficeConfigs.Measure_ErrorCount++;
                        v.OfficeConfigs.ErrorAfterAMeasure++;
                    }
                    else
                    {
                        // Success
                        // Measure_SuccessCount：測量成功次數
                        v.OfficeConfigs.Measure_SuccessCount++;
                        v.OfficeConfigs.ErrorAfterAMeasure = 0;
                    }

                    // If more measurements are due, the device is restarted; otherwise the session
                    // is finished. When the result announces a PVP wave, that step is stored as
                    // DelayedAction and runs only after dataRead has attached the wave, so the
                    // device is not stopped before the wave arrives.
                    v.MeasureAsync_Running = IsMeasuring(v.OfficeConfigs);
                    if (v.MeasureAsync_Running)
                    {
                        if (!MData_Measurement.WithPVPWave)
                        {
                            RestartRemoteMeasurement_OfficeII();
                        }
                        else
                        {
                            v.OfficeConfigs.DelayedAction = () =>
                            {
                                RestartRemoteMeasurement_OfficeII();
                            };
                        }
                    }
                    else
                    {
                        if (!MData_Measurement.WithPVPWave)
                        {
                            FinishRemoteMeasurement_OfficeII();
                        }
                        else
                        {
                            v.OfficeConfigs.DelayedAction = () =>
                            {
                                FinishRemoteMeasurement_OfficeII();
                            };
                        }
                    }

                    UpdateUIIfNeed(ConnectionHelper.DeviceName, v.OfficeConfigs.Folder);
                    break;
                case WBP_Office.Enum.Command.dataRead:
                    // If the session has already ended, the wave's arrival is when the UI shows
                    // Finished and the handler unsubscribes.
                    if (!v.MeasureAsync_Running)
                    {
                        v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                        ConnectionHelper.Office.OnReceived -= Office_OnReceived;
                        v.MeasureNumberBreathing = false;
                        v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Finished");
                        v.MeasureAsync_CountDown_Color = Brushes.Black;
                    }
                    var Data = command.Data as WBP_Office.Class.Data;

                    // The wave is written to the record at MeasuringNumber - 1 and the records are
                    // saved again. DelayedAction then runs the deferred restart or finish and is
                    // reset to a no-op, so a later wave cannot repeat it.
                    BriveLix.Services.Download.Office_II.Build(v.OfficeConfigs.LastMeasureData).WriteSinglePVPWave(v.OfficeConfigs.MeasuringNumber - 1, Data);
                    App.DataBase.CN.InsertOrReplaceAllWithChildren(v.OfficeConfigs.LastMeasureData);

                    v.OfficeConfigs.DelayedAction();

                    v.OfficeConfigs.DelayedAction = () => { };

                    UpdateUIIfNeed(ConnectionHelper.DeviceName, v.OfficeConfigs.Folder);
                    break;
            }
            if (!v.MeasureAsync_Running)
            {
                if (v.MeasureAsync_Running) return;
                v.Button_About_Enable = true;
                v.Button_Language_Enable = true;
            }
            UpdateButtonEnableStatus();
        }

        /// <summary>
        /// Vascular counterpart of Office_OnReceived with the same flow. The differences are a
        /// low-battery status, failure judged by heart rate, and waves announced by the ABI or CBP
        /// flags.
        /// </summary>
        private void Office_Vascular_OnReceived(Command command)
        {
            if (command == null)
                return;

            switch ((WBP_Office_Vascular.Enum.Enum_Command)command.CMD)
            {
                case WBP_Office_Vascular.Enum.Enum_Command.StartRemoteMeasurement:
                    v.MeasureAsync_Running = true;
                    v.MeasureAsync_Visable = Visibility.Visible;
                    v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Stop");
                    v.MeasureAsync_CountDown_Color = Brushes.Red;
                    v.MeasureNumberBreathing = true;
                    break;
                case WBP_Office_Vascular.Enum.Enum_Command.StopRemoteMeasurement:
                    if (v.OfficeConfigs.StopByAPP)
                    {
                        // ignore StopRemoteMeasurement caused by APP.
                        v.OfficeConfigs.StopByAPP = false;
                        return;
                    }
                    v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                    v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                    v.MeasureAsync_CountDown_Color = Brushes.Red;
                    v.MeasureAsync_Running = false;
                    ConnectionHelper.Vascular.OnReceived -= Office_Vascular_OnReceived;
                    v.MeasureNumberBreathing = false;
                    break;
                case WBP_Office_Vascular.Enum.Enum_Command.RemoteStatus:
                    // Unlike the Office II handler, this status does not update MeasureCount.
                    var Remote_Measurement_Status = command.Data as WBP_Office_Vascular.Class.Remote_Measurement_Status;
                    switch (Remote_Measurement_Status.Status)
                    {
                        case WBP_Office_Vascular.Enum.Enum_Status.Manual_press_IO_to_stop_measurement:
                            v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                            v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                            v.MeasureAsync_CountDown_Color = Brushes.Red;
                            v.MeasureAsync_Running = false;
                            break;
                        case WBP_Office_Vascular.Enum.Enum_Status.Start_BP_measurement:
                            v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Measuring");
                            v.MeasureAsync_CountDown_Color = Brushes.Black;
                            v.MeasureAsync_State1 = v.OfficeConfigs.MeasuringNumber.ToString();
                            v.MeasureAsync_State2 = $"/{v.OfficeConfigs.MeasureCount}";
                            break;
                        case WBP_Office_Vascular.Enum.Enum_Status.Wait_countdown_for_next_measurement:
                            v.MeasureAsync_CountDown = Remote_Measurement_Status.Countdown.ToString();
                            v.MeasureAsync_CountDown_Color = Brushes.Black;
                            if (Remote_Measurement_Status.Countdown > 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    for (var i = Remote_Measurement_Status.Countdown; i >= Remote_Measurement_Status.Countdown - 5; i--)
                                    {
                                        v.MeasureAsync_CountDown = i.ToString();
                                        SpinWait.SpinUntil(() => false, 1000);
                                        if (!v.MeasureAsync_Running || v.MeasureAsync_CountDown == GetStr.OfficeMeasuring.Measuring)
                                            break;
                                    }
                                });
                            }
                            v.MeasureAsync_State1 = v.OfficeConfigs.MeasuringNumber.ToString();
                            v.MeasureAsync_State2 = $"/{v.OfficeConfigs.MeasureCount}";
                            break;
                        // A low-battery status only stops the display. No stop is sent to the
                        // device, and the handler stays subscribed.
                        case WBP_Office_Vascular.Enum.Enum_Status.LowBattery:
                            v.MeasureAsync_Running = false;
                            v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                            v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                            v.MeasureAsync_CountDown_Color = Brushes.Red;
                            break;
                    }
                    break;
                case WBP_Office_Vascular.Enum.Enum_Command.MeasurementResults:
                    var MData_Measurement = command.Data as WBP_Office_Vascular.Class.MData_Measurement;

                    // Records are saved with insert-or-replace and with the posture chosen in the
                    // dialog, then kept for the wave write.
                    var dataList = BriveLix.Services.Download.Vascular.Build().CommandToDataList(command, v.OfficeConfigs.MeasuringPatient, v.OfficeConfigs.Folder, v.OfficeConfigs.Posture, v.OfficeConfigs.MeasuringNumber);
                    App.DataBase.CN.InsertOrReplaceAllWithChildren(dataList);
                    v.OfficeConfigs.LastMeasureData = dataList;

                    if (MData_Measurement.MData.InfoStatus.LowBattery)
                    {
                        v.MeasureAsync_Running = false;
                        v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                        ConnectionHelper.Vascular.OnReceived -= Office_Vascular_OnReceived;
                        v.MeasureNumberBreathing = false;
                        v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                        v.MeasureAsync_CountDown_Color = Brushes.Red;

                        StopRemoteMeasurement_Vascular();
                        UpdateUIIfNeed(ConnectionHelper.DeviceName, v.OfficeConfigs.Folder);
                        return;
                    }

                    // A heart rate of zero or less counts as a failed measurement.
                    if (MData_Measurement.MData.Hr <= 0)
                    {
                        // Failure
                        // Measure_ErrorCount：測量失敗次數
                        v.OfficeConfigs.Measure_ErrorCount++;
                        v.OfficeConfigs.ErrorAfterAMeasure++;
                    }
                    else
                    {
                        // Success
                        // Measure_SuccessCount：測量成功次數
                        v.OfficeConfigs.Measure_SuccessCount++;
                        v.OfficeConfigs.ErrorAfterAMeasure = 0;
                    }

                    v.MeasureAsync_Running = IsMeasuring(v.OfficeConfigs);
                    if (v.MeasureAsync_Running)
                    {
                        // A wave is expected when either the ABI or the CBP wave flag is set. In
                        // that case the restart or finish waits for dataRead.
                        if ((!MData_Measurement.HasABIWave) && (!MData_Measurement.HasCBPWave))
                        {
                            RestartRemoteMeasurement_Vascular();
                        }
                        else
                        {
                            v.OfficeConfigs.DelayedAction = () =>
                            {
                                RestartRemoteMeasurement_Vascular();
                            };
                        }
                    }
                    else
                    {
                        if ((!MData_Measurement.HasABIWave) && (!MData_Measurement.HasCBPWave))
                        {
                            FinishRemoteMeasurement_Vascular();
                        }
                        else
                        {
                            v.OfficeConfigs.DelayedAction = () =>
                            {
                                FinishRemoteMeasurement_Vascular();
                            };
                        }
                    }

                    UpdateUIIfNeed(ConnectionHelper.DeviceName, v.OfficeConfigs.Folder);
                    break;
                case WBP_Office_Vascular.Enum.Enum_Command.dataRead:
                    if (!v.MeasureAsync_Running)
                    {
                        v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                        ConnectionHelper.Vascular.OnReceived -= Office_Vascular_OnReceived;
                        v.MeasureNumberBreathing = false;
                        v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Finished");
                        v.MeasureAsync_CountDown_Color = Brushes.Black;
                    }
                    var Data = command.Data as WBP_Office_Vascular.Class.WaveData;

                    BriveLix.Services.Download.Vascular.Build(v.OfficeConfigs.LastMeasureData).WriteSinglePVPWave(v.OfficeConfigs.MeasuringNumber - 1, Data);
                    App.DataBase.CN.InsertOrReplaceAllWithChildren(v.OfficeConfigs.LastMeasureData);

                    v.OfficeConfigs.DelayedAction();

                    v.OfficeConfigs.DelayedAction = () => { };

                    // The refresh uses the first stored record's UpdateTime as the timestamp to
                    // match against the selected folder.
                    UpdateUIIfNeed(ConnectionHelper.DeviceName, DateTimeOffset.FromUnixTimeSeconds(v.OfficeConfigs.LastMeasureData.First().UpdateTime));
                    break;
            }
            if (!v.MeasureAsync_Running)
            {
                if (v.MeasureAsync_Running) return;
                v.Button_About_Enable = true;
                v.Button_Language_Enable = true;
            }
            UpdateButtonEnableStatus();
        }

        private void Office_I_OnReceived(Command command)
        {
            if (command == null)
                return;

            Console.WriteLine((WBP_Office_I.Enum.Command)command.CMD);

            switch ((WBP_Office_I.Enum.Command)command.CMD)
            {
                case WBP_Office_I.Enum.Command.StartRemoteMeasurement:
                    v.MeasureAsync_Visable = Visibility.Visible;
                    v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Stop");
                    v.MeasureAsync_CountDown_Color = Brushes.Red;
                    v.MeasureAsync_State1 = v.OfficeConfigs.MeasuringNumber.ToString();
                    v.MeasureAsync_State2 = $"/{v.OfficeConfigs.MeasureCount}";

                    // 量測開始時啟動呼吸閃爍效果
                    if (!v.MeasureAsync_Running)
                    {
                        // Opacity fades as sqrt(i) from 1 to 0, then returns as i² from 0 to 1, in
                        // 100 steps of about 10 ms each, so one pulse takes about two seconds.
                        // SpinUntil wakes early once Running turns false, and opacity is left at
                        // 1.
                        v.MeasureAsync_Running = true;
                        new Thread(() =>
                        {
                            while (v.MeasureAsync_Running)
                            {
                                for (var i = 1d; i >= 0; i -= 0.01)
                                {
                                    v.MeasureAsync_Opacity = Math.Sqrt(i);
                                    SpinWait.SpinUntil(() => !v.MeasureAsync_Running, 10);
                                }
                                for (var i = 0d; i <= 1; i += 0.01)
                                {
                                    v.MeasureAsync_Opacity = i * i;
                                    SpinWait.SpinUntil(() => !v.MeasureAsync_Running, 10);
                                }
                            }
                            v.MeasureAsync_Opacity = 1;
                        }).Start();
                    }

                    var CountDown = new int();

                    switch ((int)v.OfficeConfigs.Part)
                    {
                        case (int)Models.Enums.BodyPart.LeftArm:
                        case (int)Models.Enums.BodyPart.RightArm:
                        case (int)Models.Enums.BodyPart.BothArm:
                            // Arm parts wait the initial countdown before the first measurement
                            // and the interval afterwards. Any other part shows a fixed 15.
                            CountDown = v.OfficeConfigs.MeasuringNumber == 1 ? v.OfficeConfigs.CountDown : v.OfficeConfigs.Interval;
                            break;
                        default:
                            CountDown = 15;
                            break;
                    }
                    v.MeasureAsync_CountDown = CountDown.ToString();
                    v.MeasureAsync_CountDown_Color = Brushes.Black;
                    // Counts down to 0 once per second on its own thread. It stops early when the
                    // session ends or the text is set to Measuring.
                    new Thread(() =>
                    {
                        for (var i = CountDown; i >= 0; i--)
                        {
                            v.MeasureAsync_CountDown = i.ToString();
                            SpinWait.SpinUntil(() => false, 1000);
                            if (!v.MeasureAsync_Running || v.MeasureAsync_CountDown == GetStr.OfficeMeasuring.Measuring)
                                break;
                        }
                    }).Start();

                    break;
                case WBP_Office_I.Enum.Command.StopRemoteMeasurement:
                    if (v.OfficeConfigs.StopByAPP)
                    {
                        // ignore StopRemoteMeasurement caused by APP.
                        v.OfficeConfigs.StopByAPP = false;
                        return;
                    }
                    v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                    v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                    v.MeasureAsync_CountDown_Color = Brushes.Red;
                    v.MeasureAsync_Running = false;
                    break;
                case WBP_Office_I.Enum.Command.Pump:
                    // Pump start means the measurement is under way, so the countdown shows 0.
                    v.MeasureAsync_CountDown = "0";
                    break;
                case WBP_Office_I.Enum.Command.Read_SingleMemoryRecords: break;
                case WBP_Office_I.Enum.Command.Error:
                    // The error record is held for the Over handling. With low battery on either
                    // side, Running is cleared and an Over is handled at once, so the error record
                    // is saved without waiting for the device.
                    Office_I_ReceivedError = command.Data as WBP_Office_I.Class.Data;
                    if (Office_I_ReceivedError.R_Error == WBP_Office_I.Enum.Error.LowBattery || Office_I_ReceivedError.L_Error == WBP_Office_I.Enum.Error.LowBattery)
                    {
                        v.MeasureAsync_Running = false;
                        Office_I_OnReceived(new Command() { CMD = (byte)WBP_Office_I.Enum.Command.Over });
                    }
                    // The error counters are raised after that nested handling. The failure still
                    // counts toward IsMeasuring's two-error limit.
                    v.OfficeConfigs.Measure_ErrorCount++;
                    v.OfficeConfigs.ErrorAfterAMeasure++;
                    break;
                case WBP_Office_I.Enum.Command.CountDown:
                case WBP_Office_I.Enum.Command.Over:
                    v.OfficeConfigs.ErrorAfterAMeasure = 0;
                    // 資料逐筆取得，等待可能延遲到達的錯誤回報
                    SpinWait.SpinUntil(() => Office_I_ReceivedError != null, 1000);
                    // While the session is still running, the app stops the device itself,
                    // flagging StopByAPP so the echoed stop is ignored, and waits half a second
                    // before reading.
                    if (v.MeasureAsync_Running)
                    {
                        v.OfficeConfigs.StopByAPP = true;
                        ConnectionHelper.Office_I.SendMessage(WBP_Office_I.SendMessage.ToCommand.StopRemoteMeasurement());
                        SpinWait.SpinUntil(() => false, 500);
                    }
                    WBP_Office_I.Class.Data Data;
                    // No held error means a successful round. It is counted, and the single stored
                    // record is read after another half-second pause; if the read fails, nothing
                    // is saved.
                    if (Office_I_ReceivedError == null)
                    {
                        v.OfficeConfigs.Measure_SuccessCount++;
                        SpinWait.SpinUntil(() => false, 500);
                        var callback = ConnectionHelper.Office_I.SendMessage(WBP_Office_I.SendMessage.ToCommand.Read_SingleMemoryRecords());

                        if (!callback.Result)
                            return;

                        Data = callback.command.Data as WBP_Office_I.Class.Data;
                    }
                    else
                        Data = Office_I_ReceivedError;
                    Office_I_ReceivedError = null;

                    var patient = App.DataBase.CN.Table<Patient>().Where(x => x.ID == v.OfficeConfigs.MeasuringPatient.ID).ToList();

                    // With no folder time set (the default value), the record is filed under the
                    // current time.
                    var sqldatas = v.OfficeConfigs.Folder != default ? BriveLix.Windows.Window_Download.ToData_Office(v.OfficeConfigs.Folder.ToUnixTimeSeconds(), patient.First(), Data, v.OfficeConfigs) : BriveLix.Windows.Window_Download.ToData_Office(DateTimeOffset.Now.ToUnixTimeSeconds(), patient.First(), Data, v.OfficeConfigs);
                    if (sqldatas.Length > 0)
                    {
                        // When two records come back, the second shares the first's new Group
                        // GUID, which links the two.
                        sqldatas[0].Group = Guid.NewGuid().ToString();
                        App.DataBase.CN.InsertOrReplaceWithChildren(sqldatas[0]);
                        if (sqldatas.Length == 2)
                        {
                            sqldatas[1].Group = sqldatas[0].Group;
                            App.DataBase.CN.InsertOrReplaceWithChildren(sqldatas[1]);
                        }
                    }
                    // 記錄最後量測資料，用於後續寫入波形
                    v.OfficeConfigs.LastMeasureData = sqldatas.ToList();

                    // The last record drives both the folder refresh timestamp and the
                    // empty-battery check.
                    var lastData = sqldatas.Last();

                    UpdateUIIfNeed(ConnectionHelper.DeviceName, DateTimeOffset.FromUnixTimeSeconds(sqldatas.Last().UpdateTime));

                    // Empty battery on the last record ends the session display and sends a stop
                    // to the device.
                    if (lastData.Condition == (int)WBP_Office_I.Enum.Condition.EmptyBattery)
                    {
                        v.MeasureAsync_Running = false;
                        v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                        v.Voltage = null;
                        v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Stop");
                        v.MeasureAsync_CountDown_Color = Brushes.Red;

                        ConnectionHelper.Office_I.SendMessage(WBP_Office_I.SendMessage.ToCommand.StopRemoteMeasurement());
                        return;
                    }
                    v.MeasureAsync_Running = IsMeasuring(v.OfficeConfigs);
                    if (!v.MeasureAsync_Running)
                    {
                        v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
                        v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Finished");
                        v.MeasureAsync_CountDown_Color = Brushes.Black;
                    }
                    else
                    {
                        // A one-second pause separates saving this round from starting the next
                        // one.
                        SpinWait.SpinUntil(() => false, 1000);
                        SelectPartAndStartMeasure(v.OfficeConfigs);
                    }
                    break;
                case WBP_Office_I.Enum.Command.Read_ABI_Oscillation:
                    var data = command.Data as WBP_Office_I.Class.Data_ABI;
                    // Each record of the last round gets a CBP-type wave built from the
                    // oscillation data. Arm records take the hand samples and leg records the leg
                    // samples; any other part throws. Each record is then saved again.
                    v.OfficeConfigs.LastMeasureData.ToList().ForEach(sqldata =>
                    {
                        if (sqldata.PVPWave == null)
                            sqldata.PVPWave = new List<Models.DataBase.PVPWave>();
                        if (sqldata.Part.IsArm())
                            sqldata.PVPWave.Add(new PVPWave(sqldata.Part, Models.DataBase.WaveType.CBP, Models.Enums.WaveResolution.CBP_Mini_resolution, data.Hand.Select(x => (double)x)));
                        else if (sqldata.Part.IsLeg())
                            sqldata.PVPWave.Add(new PVPWave(sqldata.Part, Models.DataBase.WaveType.CBP, Models.Enums.WaveResolution.CBP_Mini_resolution, data.Leg.Select(x => (double)x)));
                        else
                            throw new ArgumentOutOfRangeException("Part");
                        App.DataBase.CN.InsertOrReplaceWithChildren(sqldata);
                    });
                    UpdateUIIfNeed(ConnectionHelper.DeviceName, DateTimeOffset.FromUnixTimeSeconds(v.OfficeConfigs.LastMeasureData.First().UpdateTime));
                    // When the session continues, the app stops the device, waits a second and
                    // starts the next round.
                    if (v.MeasureAsync_Running)
                    {
                        v.OfficeConfigs.StopByAPP = true;
                        ConnectionHelper.Office_I.SendMessage(WBP_Office_I.SendMessage.ToCommand.StopRemoteMeasurement());
                        SpinWait.SpinUntil(() => false, 1000);
                        SelectPartAndStartMeasure(v.OfficeConfigs);
                    }
                    break;
            }
            // For these raw command codes the button states are refreshed, and About and Language
            // are re-enabled once nothing is running.
            switch (command.CMD)
            {
                case 0x21:
                case 0x29:
                case 0x3F:
                case 0xD1:
                case 0xD3:
                case 0xD5:
                    UpdateButtonEnableStatus();
                    if (v.MeasureAsync_Running) return;
                    v.Button_About_Enable = true;
                    v.Button_Language_Enable = true;

                    break;
            }
        }
        // 判斷量測是否結束
        private bool IsMeasuring(Models.OfficeConfigs config)
        {
            // With repeat-on-error, the session continues until MeasureCount successes or two
            // failures in total. With a count of 3, 2 successes and 1 failure continues, and a
            // second failure ends it. Without repeat-on-error, it runs while MeasuringNumber has
            // not passed MeasureCount.
            if (config.RepeatWhenError)
                return config.Measure_SuccessCount < config.MeasureCount && config.Measure_ErrorCount < 2;
            else
                return config.MeasuringNumber <= config.MeasureCount;
        }

        private async void SelectPartAndStartMeasure(Models.OfficeConfigs officeConfigs, bool FirstMeasure = false)
        {
            // For Part values below 5, the wait time is written to the device first: the initial
            // countdown for the first round, the interval for later rounds.
            if ((int)officeConfigs.Part < 5)
            {
                officeConfigs.VersionAndSettings.WaitTime = FirstMeasure ? officeConfigs.CountDown : officeConfigs.Interval;
                await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.Write_VersionAndSettings(officeConfigs.VersionAndSettings));
            }

            // Left, right and both arms map directly to the device's parts; every other part is
            // sent as arm-and-leg. The start command always follows the part selection.
            switch ((int)officeConfigs.Part)
            {
                case (int)Models.Enums.BodyPart.LeftArm:
                    await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.SelectPart(WBP_Office_I.Enum.Part.LeftArm));
                    break;
                case (int)Models.Enums.BodyPart.RightArm:
                    await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.SelectPart(WBP_Office_I.Enum.Part.RightArm));
                    break;
                case (int)Models.Enums.BodyPart.BothArm:
                    await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.SelectPart(WBP_Office_I.Enum.Part.BothArm));
                    break;
                default:
                    await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.SelectPart(WBP_Office_I.Enum.Part.ArmAndLeg));
                    break;
            }
            await ConnectionHelper.Office_I.SendMessageAsync(WBP_Office_I.SendMessage.ToCommand.StartRemoteMeasurement());
        }
        #endregion

        #region Remote measurement helpers

        /// <summary>
        /// Restarts after a result. The rest time is set to the interval so the next round waits
        /// the interval. On a background task the device is then stopped (with StopByAPP, so its
        /// echo is ignored), the setting is written with up to three retries 200 ms apart, and
        /// measurement restarts only if a write succeeded. MeasureRetried tells the finish step to
        /// restore the settings.
        /// </summary>
        private void RestartRemoteMeasurement_OfficeII()
        {
            v.OfficeConfigs.MeasureRetried = true;
            v.OfficeConfigs.Office_II_Setting.RestTime = v.OfficeConfigs.Interval;
            Task.Factory.StartNew(() =>
            {
                v.OfficeConfigs.StopByAPP = true;
                var callback = ConnectionHelper.Office.SendMessage(WBP_Office.SendMessage.ToCommand.StopRemoteMeasurement());
                callback = ConnectionHelper.Office.SendMessage(WBP_Office.SendMessage.ToCommand.settingWrite_BPM(v.OfficeConfigs.Office_II_Setting));
                // 設定寫入失敗時最多再重試三次
                for (var retry = 0; retry < 3 && !callback.Result; retry++)
                {
                    SpinWait.SpinUntil(() => false, 200);
                    callback = ConnectionHelper.Office.SendMessage(WBP_Office.SendMessage.ToCommand.settingWrite_BPM(v.OfficeConfigs.Office_II_Setting));
                }
                if (callback.Result)
                {
                    ConnectionHelper.Office.SendMessage(WBP_Office.SendMessage.ToCommand.StartRemoteMeasurement(WBP_Office.Enum.DataFormat.PVP));
                }
            });
        }

        /// <summary>
        /// Ends a session. The UI shows Finished and the handler unsubscribes at once. On a
        /// background task the stop is sent, and after a restart the interval and rest time are
        /// restored to the user's values.
        /// </summary>
        private void FinishRemoteMeasurement_OfficeII()
        {
            v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
            ConnectionHelper.Office.OnReceived -= Office_OnReceived;
            v.MeasureNumberBreathing = false;
            v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Finished");
            Task.Factory.StartNew(() =>
            {
                ConnectionHelper.Office.SendMessage(WBP_Office.SendMessage.ToCommand.StopRemoteMeasurement());
                if (v.OfficeConfigs.MeasureRetried)
                {
                    // 還原使用者原本的間隔設定
                    v.OfficeConfigs.Office_II_Setting.IntervalTime = v.OfficeConfigs.Interval;
                    v.OfficeConfigs.Office_II_Setting.RestTime = v.OfficeConfigs.CountDown;
                    ConnectionHelper.Office.SendMessage(WBP_Office.SendMessage.ToCommand.settingWrite_BPM(v.OfficeConfigs.Office_II_Setting));
                }
            });
        }

        /// <summary>
        /// Stop sent from a background task on empty battery. The caller has already removed the
        /// handler.
        /// </summary>
        private static void StopRemoteMeasurement_OfficeII()
        {
            Task.Factory.StartNew(() =>
            {
                ConnectionHelper.Office.SendMessage(WBP_Office.SendMessage.ToCommand.StopRemoteMeasurement());
            });
        }

        /// <summary>
        /// Same as the Office II restart, except that a failed stop cancels the restart and the
        /// write is tried at most three times in total, 200 ms apart. The restart passes the
        /// history mode chosen at start.
        /// </summary>
        private void RestartRemoteMeasurement_Vascular()
        {
            v.OfficeConfigs.MeasureRetried = true;
            v.OfficeConfigs.Office_Vascular_Setting.RestTime = v.OfficeConfigs.Interval;
            Task.Factory.StartNew(() =>
            {
                v.OfficeConfigs.StopByAPP = true;
                var callback = ConnectionHelper.Vascular.SendMessage(WBP_Office_Vascular.SendMessage.ToCommand.StopRemoteMeasurement());
                if (!callback.Result)
                    return;

                // 設定寫入最多嘗試三次，成功後重新開始量測
                for (var attempt = 0; attempt < 3; attempt++)
                {
                    if (attempt > 0)
                        SpinWait.SpinUntil(() => false, 200);
                    callback = ConnectionHelper.Vascular.SendMessage(WBP_Office_Vascular.SendMessage.ToCommand.settingWrite_BPM(v.OfficeConfigs.Office_Vascular_Setting));
                    if (callback.Result)
                    {
                        ConnectionHelper.Vascular.SendMessage(WBP_Office_Vascular.SendMessage.ToCommand.StartRemoteMeasurement(v.OfficeConfigs.HistoryMode, WBP_Office_Vascular.Enum.Enum_DataFormat.PVP));
                        return;
                    }
                }
                // Reached only when all three writes failed. The session then stays stopped.
                Console.WriteLine("aaa settingWrite failed 3 times");
            });
        }

        /// <summary>
        /// Vascular version of the finish step, with the same restore of interval and rest time
        /// after a restart.
        /// </summary>
        private void FinishRemoteMeasurement_Vascular()
        {
            v.Button_MeasureText = LocalizeHelper.GetLocalizedValue<string>("Measure");
            ConnectionHelper.Vascular.OnReceived -= Office_Vascular_OnReceived;
            v.MeasureNumberBreathing = false;
            v.MeasureAsync_CountDown = LocalizeHelper.GetLocalizedValue<string>("Finished");
            Task.Factory.StartNew(() =>
            {
                ConnectionHelper.Vascular.SendMessage(WBP_Office_Vascular.SendMessage.ToCommand.StopRemoteMeasurement());
                if (v.OfficeConfigs.MeasureRetried)
                {
                    // 還原使用者原本的間隔設定
                    v.OfficeConfigs.Office_Vascular_Setting.IntervalTime = v.OfficeConfigs.Interval;
                    v.OfficeConfigs.Office_Vascular_Setting.RestTime = v.OfficeConfigs.CountDown;
                    ConnectionHelper.Vascular.SendMessage(WBP_Office_Vascular.SendMessage.ToCommand.settingWrite_BPM(v.OfficeConfigs.Office_Vascular_Setting));
                }
            });
        }

        private static void StopRemoteMeasurement_Vascular()
        {
            Task.Factory.StartNew(() =>
            {
                ConnectionHelper.Vascular.SendMessage(WBP_Office_Vascular.SendMessage.ToCommand.StopRemoteMeasurement());
            });
        }

        #endregion

        // 下載資料按鈕後觸發活動
        private void Download_Click(object sender, RoutedEventArgs e)
        {
            if (v.PatientSelected != null)
            {
                switch (ConnectionHelper.DeviceName)
                {
                    case DeviceEnum.TalleTixHome:
                    case DeviceEnum.TalleTixOffice_I_AFIB:
                    case DeviceEnum.TalleTixOffice_I_ABI:
                    case DeviceEnum.Office_II:
                    case DeviceEnum.TalleTixOffice_Vasculr:
                        window_Download = new Window_Download(this, v.PatientSelected) { Owner = this };
                        break;
                    case DeviceEnum.TalleTixO3_I:
                        if (v.AMouseInDeviceUserID.Equals(true))
                        {
                            if (v.IsDeviceMouseUserIDEqualToDbSpare2.Equals(false))
                            {
                                // With an unmatched "@" ID, the user ID holds FindingPatientID's
                                // message text. Only user IDs longer than 12 characters pass the
                                // Spare2 reference along.
                                if (v.UserID.Length > 12)
                                    window_Download = new Window_Download(this, v.PatientSelected, v.PatientSelected.ID, v.UserID, v.PatientSpare2PatientUUID) { Owner = this };
                                else
                                    window_Download = new Window_Download(this, v.PatientSelected, v.PatientSelected.ID, v.UserID) { Owner = this };
                            }
                            else
                            {
                                window_Download = new Window_Download(this, v.PatientSelected, v.PatientSelected.ID, v.UserID, v.PatientSpare2PatientUUID) { Owner = this };
                            }
                        }
                        else
                        {
                            window_Download = new Window_Download(this, v.PatientSelected, v.PatientSelected.ID, v.UserID) { Owner = this };
                        }
                        break;
                    default:
                        window_Download = new Window_Download(this, v.PatientSelected, v.PatientSelected.ID, v.UserID) { Owner = this };
                        break;
                }

                window_Download.ShowDialog();
                ReloadPatientColumn();

                // After the download, the patient list is reloaded and the patient the window
                // ended with is selected again by equality. The report area is reset to an empty
                // page.
                for (var i = 0; i < v.Patients.Count; i++)
                {
                    if (v.Patients[i].Equals(window_Download.patient))
                    {
                        v.Patient_SelectIndex = i;
                        break;
                    }
                }
                v.DataViewAndReport = new DataViewAndReport.Page_DataViewAndReport();
            }
            else
            {
                window_Download = new Window_Download(this, v.UserID) { Owner = this };
                window_Download.ShowDialog();
                ReloadPatientColumn();
            }
        }

        private void PatientAdd_Click(object sender, RoutedEventArgs e)
        {
            var pereditor = new PatientEdit() { Owner = this };
            pereditor.ShowDialog();
            // After the editor closes, the list is reloaded and selection handling runs again, so
            // buttons and folders match the new list.
            ReloadPatientColumn();
            DataGrid_Patient_SelectionChanged(null, null);
        }

        private void PatientEdit_Click(object sender, RoutedEventArgs e)
        {
            if (v.PatientSelected != null)
            {
                // The patient is fetched fresh from the database by Index for editing. The
                // selected row index is kept across the reload.
                var index = v.PatientSelected.Index;
                var patient = App.DataBase.CN.Table<Patient>().Where(x => x.Index == index).First();
                var perEditor = new PatientEdit(patient) { Owner = this };
                perEditor.ShowDialog();
                var old = v.Patient_SelectIndex;
                ReloadPatientColumn();
                v.Patient_SelectIndex = old;
            }
        }

        private void PatientDelete_Click(object sender, RoutedEventArgs e)
        {
            // "{NewItemPlaceholder}" is the text of the DataGrid's new-row placeholder, which is
            // not a real patient.
            if (v.PatientSelected != null && v.PatientSelected.ToString() != "{NewItemPlaceholder}")
            {
                // 量測中的病人不可刪除
                if (v.MeasureAsync_Running && v.OfficeConfigs.MeasuringPatient == v.PatientSelected)
                {
                    MessageBox.Show($"{GetStr.OfficeMeasuring.Measuring}");
                    return;
                }

                if (MessageBox.Show(this, Localize.Patient_Delete_warning1 + Environment.NewLine + LocalizeHelper.GetLocalizedValue<string>("Cannot_reversed"), LocalizeHelper.GetLocalizedValue<string>("Delete_Patient"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    var Dtemp = v.PatientSelected;
                    var Index = v.PatientSelected.Index;
                    // Children are loaded first so that the recursive delete also removes the
                    // patient's related records.
                    App.DataBase.CN.GetChildren(Dtemp, true);
                    App.DataBase.CN.Delete(Dtemp, true);
                    ReloadPatientColumn();
                }
            }
        }

        private void SetsDelete(object sender, RoutedEventArgs e)
        {
            if (v.PatientSelected != null && v.FolderSelectedItem != null)
            {
                if (MessageBox.Show(this, LocalizeHelper.GetLocalizedValue<string>("Sets_Delete_warning1") + Environment.NewLine + LocalizeHelper.GetLocalizedValue<string>("Cannot_reversed"), LocalizeHelper.GetLocalizedValue<string>("Delete_datas"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Deletes exactly the records that the selected folder displays, using the
                    // same search, then runs selection handling again to rebuild the folders.
                    var searcheds = SearchByPatientAndSets(v.PatientSelected.Index, (int)v.FolderSelectedItem.Device, v.FolderSelectedItem.Start);
                    App.DataBase.CN.DeleteAll(searcheds, true);
                    DataGrid_Patient_SelectionChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Saves the connected device's name, ID, firmware, protocol, Bluetooth flag and options
        /// into the settings. Missing values are stored as "NAF", or 0 for the numbers.
        /// </summary>
        private void WriteDeviceInfoInConfig()
        {
            string DeviceName, DeviceID, FWVersion;
            int FwProtocolVersion ;
            int TryBlueTooth;
            string LastConnectedDeviceFunctionsEnabled;

            try
            {
                // Home-series devices are named by whether "AFIB" appears in the options, through
                // HomeSeriesDictionary; other devices use the enum name. A device missing from
                // DeviceDictionary gives "NAF".
                string getHomeType = ConnectionHelper.DeviceDictionary[(int)ConnectionHelper.DeviceName];
                if (getHomeType.Contains("Home"))
                {
                    if (v.Options.Contains("AFIB"))
                    {
                        DeviceName = HomeSeriesDictionary[true];
                    }
                    else
                    {
                        DeviceName = HomeSeriesDictionary[false];
                    }
                }
                else
                {
                    DeviceName = ConnectionHelper.DeviceName.ToString();
                }
            }
            catch (KeyNotFoundException)
            {
                DeviceName = null;
            }
            catch (Exception e)
            {
                DeviceName = null;
            }

            DeviceName = string.IsNullOrEmpty(DeviceName) ? "NAF" : DeviceName;
            DeviceID = string.IsNullOrEmpty(v.DeviceID) ? "NAF" : v.DeviceID;
            FWVersion = string.IsNullOrEmpty(v.FWVersion) ? "NAF" : v.FWVersion;
            // Protocol 0 means none was read; only O3 II connections set SaveProtocolID.
            FwProtocolVersion = (v.SaveProtocolID>0) ? v.SaveProtocolID : 0 ;
            // 只有兩種狀態 (0:None/1:HaveBTFunction)
            TryBlueTooth = string.IsNullOrEmpty(v.HaveBTFunction.ToString()) ? 0 : v.HaveBTFunction == 0 ? 0 : v.HaveBTFunction;
            LastConnectedDeviceFunctionsEnabled = string.IsNullOrEmpty(v.Options.ToString()) ? "NAF" : v.Options.ToString();

            App.Settings.AnalyzerVersionForTeam.DeviceName = DeviceName;
            App.Settings.AnalyzerVersionForTeam.DeviceID = DeviceID;
            App.Settings.AnalyzerVersionForTeam.DeviceFWVersion = FWVersion;
            App.Settings.AnalyzerVersionForTeam.DeviceFwProtocolVersion = FwProtocolVersion;
            App.Settings.BLETest.HasBLE = TryBlueTooth;
            App.Settings.AnalyzerVersionForTeam.LastConnectedDeviceFunctionsEnabled = LastConnectedDeviceFunctionsEnabled;
            App.SettingsSave();
        }
        private void WriteNullDeviceSNInConfig()
        {
            // Used where no serial can be read. It overwrites any serial saved earlier for the
            // previous device.
            App.Settings.AnalyzerVersionForTeam.DeviceSerialNumber = "NAF";
            App.SettingsSave();
        }

        private void UpdateButtonEnableStatus()
        {
            // Sets the three action buttons per device kind. Measure stays enabled while a session
            // runs, even without a selected patient, so the same button can stop the session.
            // Download and programming are blocked during a session.
            switch (ConnectionHelper.DeviceName)
            {
                case DeviceEnum.TalleTixOffice_I_AFIB:
                case DeviceEnum.TalleTixOffice_I_ABI:
                    v.Button_MeasureEnable = v.Patient_SelectIndex != -1 || v.MeasureAsync_Running;
                    v.Button_ProgramdeviceEnable = false;
                    v.Button_DownloadEnable = false;
                    break;
                case DeviceEnum.TalleTixOffice_Vasculr:
                    v.Button_MeasureEnable = v.Patient_SelectIndex != -1 || v.MeasureAsync_Running;
                    v.Button_ProgramdeviceEnable = false;
                    v.Button_DownloadEnable = v.Patient_SelectIndex != -1 && !v.MeasureAsync_Running;
                    break;
                case DeviceEnum.Office_II:
                    v.Button_MeasureEnable = v.Patient_SelectIndex != -1 || v.MeasureAsync_Running;
                    v.Button_ProgramdeviceEnable = v.Patient_SelectIndex != -1 && !v.MeasureAsync_Running;
                    v.Button_DownloadEnable = v.Patient_SelectIndex != -1 && !v.MeasureAsync_Running;
                    break;
                case DeviceEnum.TalleTixHome:
                    v.Button_ProgramdeviceEnable = false;
                    v.Button_DownloadEnable = v.Patient_SelectIndex != -1 && !v.MeasureAsync_Running;
                    v.Button_MeasureEnable = false;
                    break;
                case DeviceEnum.None:
                    v.Button_ProgramdeviceEnable = false;
                    v.Button_DownloadEnable = false;
                    v.Button_MeasureEnable = false;
                    break;
                default:
                    // Device kinds not listed above can be programmed and downloaded whenever a
                    // patient is selected, but never measured from here.
                    v.Button_ProgramdeviceEnable = v.Patient_SelectIndex != -1;
                    v.Button_DownloadEnable = v.Patient_SelectIndex != -1;
                    v.Button_MeasureEnable = false;
                    break;
            }
        }

        /// <summary>
        /// 選擇病人後更新按鈕狀態及量測資料夾列表
        /// </summary>
        private void DataGrid_Patient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            v.Patient_SelectIndex = v.Patient_SelectIndex;

            if (v.PatientSelected != null && v.PatientSelected.ToString() != "{NewItemPlaceholder}")
            {
                UpdateButtonEnableStatus();
                // Folders are rebuilt for the selected patient. The new collection is registered
                // with _syncLock so UpdateUIIfNeed can add to it from a receive handler's thread.
                v.FolderItemSource = new ObservableCollection<Models.Folder>(GetFoldersWithPatient(v.PatientSelected));
                // 允許跨執行緒存取 collection
                BindingOperations.EnableCollectionSynchronization(v.FolderItemSource, _syncLock);
            }
            else
            {
                UpdateButtonEnableStatus();
            }

            // 此段把 Blank 的區域復位至預設畫面
            if (v.Patient_SelectIndex == -1)
                v.FolderItemSource = null;

            // Any open report is replaced by an empty page until a folder is chosen.
            v.DataViewAndReport = new DataViewAndReport.Page_DataViewAndReport();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            ReloadPatientColumn();
        }

        /// <summary>
        /// 從資料庫重新載入病人列表
        /// </summary>
        private void ReloadPatientColumn()
        {
            // The newest patients (highest Index) come first.
            var patients = App.DataBase.CN.Table<Patient>().OrderByDescending(test => test.Index).ToList();
            v.Patients = new ObservableCollection<Patient>(patients);
        }

        /// <summary>
        /// 以病人為基礎，依日期及裝置產生量測資料夾。
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private List<Models.Folder> GetFoldersWithPatient(Patient patient)
        {
            // Records are grouped by formatted calendar date and then by device. Each date and
            // device pair becomes one folder. Diagnostic and 7-day devices instead get one folder
            // per distinct UpdateTime, numbered within the day.
            var folders = new List<Models.Folder>();

            foreach (var GroupWithTime in App.DataBase.CN.GetWithChildren<Patient>(patient.Index).Datas.OrderBy(x => x.UpdateTime).GroupBy(x => Extension.GetFormatedDateString(DateTimeOffset.FromUnixTimeSeconds(x.UpdateTime))))
            {
                foreach (var GroupWithDevice in GroupWithTime.ToList().GroupBy(x => (DeviceEnum)(x.Device)))
                {
                    switch (GroupWithDevice.Key)
                    {
                        // Records with device None get no folder.
                        case DeviceEnum.None:
                            break;
                        case DeviceEnum.TalleTixHome_Diagnostic:
                        case DeviceEnum.TalleTixO3_I_7Days:
                        case DeviceEnum.TalleTixHomeA_Diagnostic:
                            // 同一天的多組量測以 " - n" 區分
                            foreach (var sevenDayMascurementGroup in GroupWithDevice.ToList().GroupBy(x => x.UpdateTime))
                            {
                                var updatetimeString = GroupWithTime.Key;
                                var regex = new Regex("^" + updatetimeString + " - (\\d+)$");

                                // Numbering: a day's first set gets "date - 1". For the next set,
                                // the last folder of that device and date is found, the regex
                                // reads its number 1, and "date - 2" is used.
                                if (folders.Any(x => x.Device == GroupWithDevice.Key && x.UpdateTime.StartsWith(updatetimeString)))
                                {
                                    updatetimeString += $" - {int.Parse(regex.Match(folders.Last(x => x.Device == GroupWithDevice.Key && x.UpdateTime.StartsWith(updatetimeString)).UpdateTime).Groups[1].Value) + 1}";
                                }
                                else
                                {
                                    updatetimeString += $" - 1";
                                }
                                folders.Add(new Models.Folder(GroupWithDevice.Key, updatetimeString, sevenDayMascurementGroup.First().UpdateTime, sevenDayMascurementGroup.Last().UpdateTime));
                            }

                            break;
                        default:
                            // Start and End are taken from the first and last records of the whole
                            // date group, across all its devices.
                            folders.Add(new Models.Folder(GroupWithDevice.Key, GroupWithTime.Key, GroupWithTime.First().UpdateTime, GroupWithTime.Last().UpdateTime));
                            break;
                    }
                }
            }
            return folders;
        }

        /// <summary>
        /// 依病人、裝置及資料夾時間查詢量測資料
        /// </summary>
        /// <param name="selectedpatient"></param>
        /// <param name="device"></param>
        /// <param name="updatetime"></param>
        /// <returns></returns>
        private List<Datas> SearchByPatientAndSets(int selectedpatient, int device, int updatetime)
        {
            List<Datas> searched;
            // Diagnostic and 7-day folders are identified by an exact UpdateTime, so only records
            // sharing it match. Other folders cover the local calendar day containing updatetime.
            switch ((DeviceEnum)device)
            {
                case DeviceEnum.TalleTixHome_Diagnostic:
                case DeviceEnum.TalleTixO3_I_7Days:
                case DeviceEnum.TalleTixHomeA_Diagnostic:
                    searched = App.DataBase.CN.Table<Datas>().Where(x => x.PatientID == selectedpatient).Where(x => x.Device == device).Where(x => x.UpdateTime == updatetime).OrderBy(x => x.Date).ToList();
                    break;
                default:
                    // A folder Start anywhere in a day gives [that day's local 00:00, next day's
                    // 00:00) in Unix seconds. Records are returned ordered by Date.
                    var temp = DateTimeOffset.FromUnixTimeSeconds(updatetime).ToLocalTime();
                    var StartUnixTime = temp.Subtract(temp.TimeOfDay).ToUnixTimeSeconds();
                    var EndUnixTime = temp.Subtract(temp.TimeOfDay).AddDays(1).ToUnixTimeSeconds();
                    searched = App.DataBase.CN.Table<Datas>().Where(x => x.PatientID == selectedpatient).Where(x => x.Device == device).Where(x => x.UpdateTime >= StartUnixTime && x.UpdateTime < EndUnixTime).OrderBy(x => x.Date).ToList();
                    break;
            }

            return searched;
        }

        // "Sets" 選的案件
        private void ListView_MeasurementSets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no folder or no patient selected, the current report's records are cleared
            // instead.
            if (v.FolderSelectedItem == null || v.PatientSelected == null)
            {
                ((DataViewAndReport.IDataViewAndReport)v.DataViewAndReport).Datas.Clear();
                return;
            }

            var searched = SearchByPatientAndSets(v.PatientSelected.Index, (int)v.FolderSelectedItem.Device, v.FolderSelectedItem.Start);

            // Each record's children are loaded and its note text is derived from its code before
            // the report page receives it.
            searched.ForEach(x =>
            {
                App.DataBase.CN.GetChildren(x);
                x.NOTE = PrivateFunction.GetNoteFromCode(x.CODE);
            });

            // Each device kind maps to a report type. Home and home-A share one page, as do the
            // two diagnostic kinds, the two O3 kinds, and the three office kinds, whose page also
            // receives the device. A device kind not listed throws.
            switch (v.FolderSelectedItem.Device)
            {
                case DeviceEnum.TalleTixHome:
                    if (DataViewAndReport_Type5HomeSeries == null)
                    {
                        DataViewAndReport_Type5HomeSeries = new DataViewAndReport.Type5HomeSeries();
                        DataViewAndReport_Type5HomeSeries.Reload(searched);
                    }
                    else
                        DataViewAndReport_Type5HomeSeries.Reload(searched);

                    v.DataViewAndReport = DataViewAndReport_Type5HomeSeries;
                    break;
                case DeviceEnum.TalleTixHomeA:
                    if (DataViewAndReport_Type5HomeSeries == null)
                    {
                        DataViewAndReport_Type5HomeSeries = new DataViewAndReport.Type5HomeSeries();
                        DataViewAndReport_Type5HomeSeries.Reload(searched);
                    }
                    else
                        DataViewAndReport_Type5HomeSeries.Reload(searched);

                    v.DataViewAndReport = DataViewAndReport_Type5HomeSeries;
                    break;
                case DeviceEnum.Office_II:
                    if (DataViewAndReport_Office_II == null)
                    {
                        DataViewAndReport_Office_II = new DataViewAndReport.Type2();
                        DataViewAndReport_Office_II.Reload(searched);
                    }
                    else
                        DataViewAndReport_Office_II.Reload(searched);
                    v.DataViewAndReport = DataViewAndReport_Office_II;
                    break;

                case DeviceEnum.TalleTixHome_Diagnostic:
                    if (DataViewAndReport_Type6HomeSeries7Days == null)
                    {
                        DataViewAndReport_Type6HomeSeries7Days = new DataViewAndReport.Type6HomeSeries7Days();
                        DataViewAndReport_Type6HomeSeries7Days.Reload(searched);
                    }
                    else
                        DataViewAndReport_Type6HomeSeries7Days.Reload(searched);
                    v.DataViewAndReport = DataViewAndReport_Type6HomeSeries7Days;
                    break;

                case DeviceEnum.TalleTixHomeA_Diagnostic:
                    if (DataViewAndReport_Type6HomeSeries7Days == null)
                    {
                        DataViewAndReport_Type6HomeSeries7Days = new DataViewAndReport.Type6HomeSeries7Days();
                        DataViewAndReport_Type6HomeSeries7Days.Reload(searched);
                    }
                    else
                        DataViewAndReport_Type6HomeSeries7Days.Reload(searched);
                    v.DataViewAndReport = DataViewAndReport_Type6HomeSeries7Days;
                    break;
                case DeviceEnum.TalleTixO3_I_7Days:
                    if (DataViewAndReport_O3_I == null)
                    {
                        DataViewAndReport_O3_I = new DataViewAndReport.Type3();
                        DataViewAndReport_O3_I.Reload(searched);
                    }
                    else
                        DataViewAndReport_O3_I.Reload(searched);
                    v.DataViewAndReport = DataViewAndReport_O3_I;
                    break;

                case DeviceEnum.TalleTixO3_I:
                case DeviceEnum.TalleTixO3_II:
                    if (DataViewAndReport_O3_II == null)
                    {
                        DataViewAndReport_O3_II = new DataViewAndReport.Type1();
                        DataViewAndReport_O3_II.Reload(searched);
                    }
                    else
                        DataViewAndReport_O3_II.Reload(searched);
                    v.DataViewAndReport = DataViewAndReport_O3_II;
                    break;

                case DeviceEnum.TalleTixO3_I_Manual:
                    if (DataViewAndReport_Type8_O3I_Casual == null)
                    {
                        DataViewAndReport_Type8_O3I_Casual = new DataViewAndReport.Type8_O3I_Casual();
                        DataViewAndReport_Type8_O3I_Casual.Reload(searched);
                    }
                    else
                        DataViewAndReport_Type8_O3I_Casual.Reload(searched);
                    v.DataViewAndReport = DataViewAndReport_Type8_O3I_Casual;
                    break;

                case DeviceEnum.TalleTixO3_II_Manua:
                    if (DataViewAndReport_Type7_O3_Manual == null)
                    {
                        DataViewAndReport_Type7_O3_Manual = new DataViewAndReport.Type7_O3_Manual();
                        DataViewAndReport_Type7_O3_Manual.Reload(searched);
                    }
                    else
                        DataViewAndReport_Type7_O3_Manual.Reload(searched);
                    v.DataViewAndReport = DataViewAndReport_Type7_O3_Manual;
                    break;

                case DeviceEnum.TalleTixOffice_I_AFIB:
                case DeviceEnum.TalleTixOffice_I_ABI:
                case DeviceEnum.TalleTixOffice_Vasculr:
                    if (DataViewAndReport_Office_TwoHand == null)
                    {
                        DataViewAndReport_Office_TwoHand = new DataViewAndReport.Type4();
                        DataViewAndReport_Office_TwoHand.Reload(searched, v.FolderSelectedItem.Device);
                    }
                    else
                        DataViewAndReport_Office_TwoHand.Reload(searched, v.FolderSelectedItem.Device);
                    v.DataViewAndReport = DataViewAndReport_Office_TwoHand;
                    break;
                default:
                    throw new Exception("此處須依照不同Device修改");
            }
        }

        private void ProjectListView_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true; // do not scroll the list when an item is selected
        }

        // About
        private void About_Click(object sender, RoutedEventArgs e)
        {
            About about = new About(this);
            // The active part is updated before the About dialog opens.
            v.UpdateActivePart();
            about.ShowDialog();
        }

        // Log the exception and display it to the user
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Appends one line per unhandled exception to Exception.txt under BasePath in UTF-8,
            // then shows the full exception text.
            using (var writer = new StreamWriter(Path.Combine(App.BasePath, "Exception.txt"), true, System.Text.Encoding.UTF8))
            {
                writer.WriteLine("[Unknown][" + DateTime.Now.ToString() + "][" + e.ExceptionObject.GetType().FullName + "]" +
                                 "Message=" + ((Exception)e.ExceptionObject).Message + ", " +
                                 "StackTrace=" + ((Exception)e.ExceptionObject).StackTrace);
            }

            MessageBox.Show(e.ExceptionObject.ToString());
        }

        public System.Drawing.SizeF MeasureString(string text, double fontSize, Typeface typeFace)
        {
            // Measures text at the window's current DPI. The returned width adds 35 to the
            // measured width.
            FormattedText formattedText = new FormattedText(text,
                                                            CultureInfo.CurrentCulture,
                                                            FlowDirection.LeftToRight,
                                                            typeFace,
                                                            fontSize,
                                                            Brushes.Black,
                                                            VisualTreeHelper.GetDpi(this).PixelsPerDip);

            return new System.Drawing.SizeF((float)formattedText.Width + 35, (float)formattedText.Height);
        }

        private void DataGrid_Patient_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Every shown column shares width through star sizing. Properties other than the six
            // listed are cancelled, so no column is generated for them.
            e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            switch (e.PropertyName)
            {
                case "GenderS":
                    e.Column.Header = LocalizeHelper.GetLocalizedValue<string>("Gender");
                    break;
                case "Name":
                    e.Column.Header = LocalizeHelper.GetLocalizedValue<string>("Name");
                    break;
                case "ID":
                    e.Column.Header = LocalizeHelper.GetLocalizedValue<string>("ID");
                    break;
                case "Age":
                    e.Column.Header = LocalizeHelper.GetLocalizedValue<string>("Age");
                    break;
                case "DOB":
                    e.Column.Header = LocalizeHelper.GetLocalizedValue<string>("DOB");
                    break;
                case "Physician":
                    e.Column.Header = LocalizeHelper.GetLocalizedValue<string>("Physician");
                    break;

                default:
                    e.Cancel = true;
                    return;
            }

            if (v.Patients.Count == 0)
                return;

            // The minimum width is the larger of two measurements in the grid's font: the value
            // with the longest string, and the header. A value measuring 200 becomes 235 with
            // MeasureString's padding; a header of 60 becomes 95; MinWidth is then 235.
            var maxlengthstring = v.Patients.Select(x => x[e.PropertyName]).OrderByDescending(x => x.ToString().Length).First().ToString();
            var maxwidth1 = MeasureString(maxlengthstring, ((DataGrid)sender).FontSize, new Typeface(((DataGrid)sender).FontFamily, ((DataGrid)sender).FontStyle, ((DataGrid)sender).FontWeight, ((DataGrid)sender).FontStretch)).Width;
            var maxwidth2 = MeasureString(e.Column.Header.ToString(), ((DataGrid)sender).FontSize, new Typeface(((DataGrid)sender).FontFamily, ((DataGrid)sender).FontStyle, ((DataGrid)sender).FontWeight, ((DataGrid)sender).FontStretch)).Width;
            e.Column.MinWidth = Math.Max(maxwidth1, maxwidth2);
        }
        


        private void ChangeLanguage(object sender, RoutedEventArgs e)
        {
            // Menu items are identified by Uid. An unknown Uid loads no language, but the rest
            // still runs. Afterwards the patient list is reloaded so the column headers
            // regenerate, and the device is queried again so its status texts use the new
            // language.
            switch (((MenuItem)e.Source).Uid)
            {
                case "English":
                    App.LoadLanguage(App.Lang.en_US);
                    break;
                case "French":
                    App.LoadLanguage(App.Lang.fr);
                    break;
                case "Russian":
                    App.LoadLanguage(App.Lang.ru);
                    break;
                case "zh-TW":
                    App.LoadLanguage(App.Lang.zh_TW);
                    break;
                case "Dutch":
                    App.LoadLanguage(App.Lang.nl);
                    break;
                case "Danish":
                    App.LoadLanguage(App.Lang.da);
                    break;
                case "Spanish":
                    App.LoadLanguage(App.Lang.es);
                    break;
                case "zh-CN":
                    App.LoadLanguage(App.Lang.zh_CN);
                    break;
                case "Italian":
                    App.LoadLanguage(App.Lang.it);
                    break;
                case "Polish":
                    App.LoadLanguage(App.Lang.pl);
                    break;
                case "ko-KR":
                    App.LoadLanguage(App.Lang.ko_KR);
                    break;
                case "Portuguese":
                    App.LoadLanguage(App.Lang.pt);
                    break;

            }
            ReloadPatientColumn();
            HidDevice_OnConnected();
            v.Button_MeasureText = GetStr.OfficeMeasuring.Measure;

        }

        internal void UpdateUIIfNeed(DeviceEnum device, DateTimeOffset dateTimeOffset)
        {
            // Runs only when the selected patient is the one being measured. Folders not yet in
            // the list, compared with Folder.Comparer, are added under _syncLock. The open report
            // is reloaded if the timestamp falls within the selected folder's Start and End and
            // the device matches.
            if (v.PatientSelected != null && v.PatientSelected == v.OfficeConfigs.MeasuringPatient)
            {
                foreach (Models.Folder each in GetFoldersWithPatient(v.PatientSelected).Except(v.FolderItemSource, new Models.Folder.Comparer()).ToList())
                {
                    lock (_syncLock)
                    {
                        v.FolderItemSource.Add(each);
                    }
                }

                if (v.FolderSelectedItem != null)
                {
                    if ((dateTimeOffset.ToUnixTimeSeconds() >= v.FolderSelectedItem.Start && dateTimeOffset.ToUnixTimeSeconds() <= v.FolderSelectedItem.End) && (v.FolderSelectedItem.Device == device))
                    {
                        ListView_MeasurementSets_SelectionChanged(null, null);
                    }
                }
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var SV = (ScrollViewer)sender;
            // The wheel delta is subtracted, so wheel-up (a positive delta) scrolls up. Marking
            // the event handled keeps inner controls from scrolling as well.
            SV.ScrollToVerticalOffset(SV.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private string Patient_Filter;
        private void TextBox_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter text is stored and UserFilter is set on the default view of the patient
            // collection. Setting Filter makes the view check every item again.
            Patient_Filter = ((System.Windows.Controls.TextBox)sender).Text;
            var view = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(v.Patients);
            view.Filter = UserFilter;
        }

        private bool UserFilter(object item)
        {
            // An empty filter shows every patient. Otherwise a patient matches when the text
            // appears, ignoring case, in the name, the ID or the DOB formatted by the window's
            // UnixTimeFormatingConverter.
            if (string.IsNullOrEmpty(Patient_Filter))
                return true;
            else
            {
                var temp = item as Patient;
                var converter = (UnixTimeFormatingConverter)this.FindResource("UnixTimeFormatingConverter");

                return (temp.Name.IndexOf(Patient_Filter, StringComparison.OrdinalIgnoreCase) >= 0) || (temp.ID.IndexOf(Patient_Filter, StringComparison.OrdinalIgnoreCase) >= 0) || (((string)converter.Convert(temp.DOB, null, null, null)).IndexOf(Patient_Filter, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        // Patient DOB by date colunm Sorting 
        private void DataGrid_Patient_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Only the DOB column is sorted here, by the raw DOB value rather than its displayed
            // text. The direction toggles from the column's current state, and ascending is used
            // when none is set yet.
            if (e.Column.Header.ToString() == "DOB")
            {
                e.Handled = true;
                e.Column.SortDirection = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                var view = (ListCollectionView)CollectionViewSource.GetDefaultView(((DataGrid)sender).ItemsSource);
                var sortByDob = new MySort_Patient_DOB(e.Column.SortDirection.Value);
                view.CustomSort = sortByDob;

            }
        }

        public class MySort_Patient_DOB : IComparer
        {
            private ListSortDirection SortDirection { get; set; }
            public MySort_Patient_DOB(ListSortDirection SortDirection)
            {
                this.SortDirection = SortDirection;
            }
            int IComparer.Compare(Object X, Object Y)
            {
                if (X is Patient && Y is Patient)
                {
                    var first = X as Patient;
                    var second = Y as Patient;
                    // Compares Unix DOB values and flips the sign for descending order. Any pair
                    // that is not two patients compares as equal.
                    return first.DOB.CompareTo(second.DOB) * (SortDirection ==ListSortDirection.Ascending ? 1 : -1);
                }
                else
                    return 0;
            }
        }
    }
}
