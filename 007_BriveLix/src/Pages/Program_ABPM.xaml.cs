/*
 * Lets the user set an ABPM (ambulatory blood pressure) schedule, save it to the app settings, and
 * then program the connected device on a background thread. The schedule covers the awake and
 * asleep start hours, day and night intervals, optional CBP intervals, maximum inflation pressure,
 * and the hide and silent flags. The constructor reads the stored settings into properties bound
 * through DataContext and into the interval combo boxes. Button_Program_Click asks for
 * confirmation, saves the settings, builds a settings object for the device type and starts the
 * worker. BackgroundWorker_DoWork writes the settings, clears the device data and writes the user
 * ID, retrying each step, and collects failure text in a StringBuilder.
 * BackgroundWorker_RunWorkerCompleted re-enables the page and shows either success or that text.
 */
using Connection;
using Connection.Class;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BriveLix.Windows;
using ZENRANIX.Class;
using ZENRANIX.SendMessage;
using ZENRANIX_I.Decode;
using ZENRANIX_I.Enum;
using MessageBox = BriveLix.Windows.MessageBox;

namespace BriveLix.Pages
{
    public partial class Program_ABPM : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Hosting window passed to the constructor; Button_Cancel_Click closes this one, while a
        /// successful run closes Window.GetWindow(this).
        /// </summary>
        private readonly Window window;
        private readonly string userID;
        /// <summary>
        /// Keeps the device I/O off the UI thread; its three handlers are attached once, at the end
        /// of the constructor.
        /// </summary>
        internal BackgroundWorker backgroundWorker = new BackgroundWorker
        {
            WorkerSupportsCancellation = true,
            WorkerReportsProgress = true
        };

        public bool CheckBox_DCBP { get; set; }
        public bool CheckBox_NCBP { get; set; }
        /// <summary>
        /// Comes from ConnectionHelper.CBP. When it is false, both CBP checkboxes are forced to
        /// false and their stored settings are left untouched on save.
        /// </summary>
        public bool HaveCBP { get; set; }

        public bool RadioButton_Auto { get; set; }
        public bool RadioButton_Manual { get; set; }
        public string Manual_Value { get; set; }
        public bool CheckBox_HideBP { get; set; }
        public bool CheckBox_SilentMode { get; set; }

        /// <summary>
        /// Holds the strings "0" to "23" once the constructor has run; the period setters copy it
        /// to build their filtered lists.
        /// </summary>
        private readonly List<string> AllHour = new List<string>(24);

        public List<string> DayPeriodList { get; set; }
        public List<string> NightPeriodList { get; set; }

        private string _DayPeriodValue;
        /// <summary>
        /// Setting this rebuilds NightPeriodList as every hour except the chosen one, so one hour
        /// cannot start both periods. For example, "7" leaves 23 night choices without "7".
        /// Assigning the current value again does nothing.
        /// </summary>
        public string DayPeriodValue
        {
            get { return _DayPeriodValue; }
            set
            {
                if (value != _DayPeriodValue)
                {
                    List<string> temp = new List<string>(AllHour);
                    temp.Remove(value);
                    NightPeriodList = temp;
                    _DayPeriodValue = value;
                }
            }
        }

        private string _NightPeriodValue;
        /// <summary>
        /// Mirror of DayPeriodValue: the chosen night hour is removed from a fresh copy of AllHour,
        /// and the result becomes DayPeriodList.
        /// </summary>
        public string NightPeriodValue
        {
            get { return _NightPeriodValue; }
            set
            {
                if (value != _NightPeriodValue)
                {
                    List<string> temp = new List<string>(AllHour);
                    temp.Remove(value);
                    DayPeriodList = temp;
                    _NightPeriodValue = value;
                }
            }
        }

        /// <summary>
        /// Order matters here: settings are reloaded before they are read, and AllHour is filled
        /// before the period setters copy it.
        /// </summary>
        public Program_ABPM(Window window, string userID)
        {
            InitializeComponent();

            this.window = window;
            this.DataContext = this;


            App.SettingsReload();

            // Whether the connected device supports CBP decides if the stored CBP checkbox values
            // are shown at all.
            HaveCBP = ConnectionHelper.CBP;
            if (!HaveCBP)
            {
                CheckBox_DCBP = false;
                CheckBox_NCBP =  false;
            }
            else
            {
                CheckBox_DCBP = App.Settings.Default.Program_ABPM.CBPM_Day;
                CheckBox_NCBP = App.Settings.Default.Program_ABPM.CBPM_Night;
            }

            int[] arrSeq;

            // All 24 Hour
            for (int i = 0; i < 24; i++)
                AllHour.Add(i.ToString());

            // Both lists start as the AllHour instance itself. The two setters below then replace
            // each one with a filtered copy, because the backing fields start as null and any
            // stored hour differs from that.
            DayPeriodList = AllHour;
            NightPeriodList = AllHour;

            DayPeriodValue = App.Settings.Default.Program_ABPM.AwakeTime.ToString();
            NightPeriodValue = App.Settings.Default.Program_ABPM.AsleepTime.ToString();

            // The interval choices depend on the device: TalleTixO3_II also offers 5 and 10
            // minutes.
            arrSeq = ConnectionHelper.DeviceName == ConnectionHelper.DeviceEnum.TalleTixO3_II
                ? new int[]
                {
                    5, 10, 15, 20, 30, 60
                }
                : new int[]
                {
                    15, 20, 30, 60
                };

            Combobox_IntervalDay.ItemsSource = arrSeq;
            Combobox_IntervalNight.ItemsSource = arrSeq;

            // A stored interval is kept only if the current device offers it; otherwise the first
            // entry is used. For example, a stored 5 on a TalleTixO3_I device gives {15,20,30,60}
            // and selects 15.
            Combobox_IntervalDay.SelectedItem = arrSeq.Contains(App.Settings.Default.Program_ABPM.Interval_Day) ? App.Settings.Default.Program_ABPM.Interval_Day : arrSeq[0];
            Combobox_IntervalNight.SelectedItem = arrSeq.Contains(App.Settings.Default.Program_ABPM.Interval_Night) ? App.Settings.Default.Program_ABPM.Interval_Night : arrSeq[0];

            // CBP intervals are taken as stored, without a check against the items of those boxes.
            // Their lists are derived from the main interval by ComboboxSelectionChanged.
            Combobox_IntervalDayC.SelectedItem = App.Settings.Default.Program_ABPM.Interval_DayC;
            Combobox_IntervalNightC.SelectedItem = App.Settings.Default.Program_ABPM.Interval_NightC;

            // A stored magnitude of zero means automatic pressure. Any nonzero value, negative
            // included, restores manual mode with its absolute value, so -240 reloads as manual
            // 240.
            if (Math.Abs(App.Settings.Default.Program_ABPM.SetHighestManual) == 0)
            {
                RadioButton_Auto = true;
                RadioButton_Manual = false;
                Manual_Value = "0";
            }
            else
            {
                RadioButton_Auto = false;
                RadioButton_Manual = true;
                Manual_Value = Math.Abs(App.Settings.Default.Program_ABPM.SetHighestManual).ToString();
            }

            CheckBox_HideBP = App.Settings.Default.Program_ABPM.HideBP;
            CheckBox_SilentMode = App.Settings.Default.Program_ABPM.SilentMode;

            // Kept for BackgroundWorker_DoWork, which writes it to the device after the settings.
            this.userID = userID;

            // The progress bar stays hidden until the Program button is pressed.
            pbStatus2S.Visibility = Visibility.Hidden;

            // Program
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
        }


        private async void Button_Program_Click(object sender, RoutedEventArgs e)
        {
            pbStatus2S.Visibility = Visibility.Visible;
            // Programming clears the device data, so only an OK answer goes on; Cancel hides the
            // bar again and leaves everything unchanged.
            if (!(MessageBox.Show(Regex.Unescape(LocalizeHelper.GetLocalizedValue<string>("Alert_ProgramWillClearData")), LocalizeHelper.GetLocalizedValue<string>("Program_device"), MessageBoxButton.OKCancel).Equals(MessageBoxResult.OK)))
            {
                pbStatus2S.Visibility = Visibility.Hidden;
                return;
            }
            pbStatus2S.IsIndeterminate = true;
            // Both buttons stay disabled until RunWorkerCompleted, which keeps a second
            // RunWorkerAsync from starting while the worker is busy.
            Button_Program.IsEnabled = false;
            Button_Cancel.IsEnabled = false;
            Cursor = Cursors.Wait;
            // AM START
            App.Settings.Default.Program_ABPM.AwakeTime = Convert.ToInt32(DayPeriodValue);
            // PM START
            App.Settings.Default.Program_ABPM.AsleepTime = Convert.ToInt32(NightPeriodValue);

            // Unboxing SelectedItem needs a selection in all four boxes; a null item would throw
            // NullReferenceException here.
            App.Settings.Default.Program_ABPM.Interval_Day = (int)Combobox_IntervalDay.SelectedItem;
            App.Settings.Default.Program_ABPM.Interval_DayC = (int)Combobox_IntervalDayC.SelectedItem;
            App.Settings.Default.Program_ABPM.Interval_Night = (int)Combobox_IntervalNight.SelectedItem;
            App.Settings.Default.Program_ABPM.Interval_NightC = (int)Combobox_IntervalNightC.SelectedItem;

            // When CBP is unsupported, the stored CBP choices are kept rather than overwritten
            // with the forced false values.
            if (HaveCBP)
            {
                App.Settings.Default.Program_ABPM.CBPM_Day = CheckBox_DCBP;
                App.Settings.Default.Program_ABPM.CBPM_Night = CheckBox_NCBP;
            }

            // Auto gives -1 × Manual_Value, where Manual_Value is "0" after
            // AutoRadioButton_Checked, so the stored value is 0. Manual 240 is stored as 240. Text
            // that is not a number throws FormatException.
            App.Settings.Default.Program_ABPM.SetHighestManual = ((RadioButton_Auto == true) ? -1 : 1) * Convert.ToInt32(Manual_Value);

            App.Settings.Default.Program_ABPM.HideBP = CheckBox_HideBP;
            App.Settings.Default.Program_ABPM.SilentMode = CheckBox_SilentMode;

            // Settings are persisted before the device is contacted, so they are kept even if
            // programming then fails.
            App.SettingsSave();

            // The device type picks the payload type, and BackgroundWorker_DoWork casts e.Argument
            // back using the same switch.
            switch (ConnectionHelper.DeviceName)
            {
                case ConnectionHelper.DeviceEnum.TalleTixO3_II:
                    // The meas_off flags are the inverse of the checkboxes: a checked CBP box
                    // gives false, so measurement stays on. HI_infPressure is 0 in auto mode.
                    Setting_ABPM ABPM_Setting_II = new Setting_ABPM
                    {
                        ABPMStart_1 = Convert.ToInt32(DayPeriodValue),
                        ABPMEnd_1 = Convert.ToInt32(NightPeriodValue),
                        ABPMInt_1 = (int)Combobox_IntervalDay.SelectedItem,
                        ABPMInt_2 = (int)Combobox_IntervalNight.SelectedItem,
                        CBP_zone1_meas_off = (CheckBox_DCBP == true)?false:true,
                        CBP_zone2_meas_off = (CheckBox_NCBP == true) ? false : true,
                        CBPInt_1 = (int)Combobox_IntervalDayC.SelectedItem,
                        CBPInt_2 = (int)Combobox_IntervalNightC.SelectedItem,
                        HI_infPressure = (RadioButton_Auto == true) ? 0 : Convert.ToInt32(Manual_Value),
                        SW_checkhide = CheckBox_HideBP,
                        SW_SEL_silent = CheckBox_SilentMode,
                    };
                    // The payload reaches BackgroundWorker_DoWork as e.Argument.
                    backgroundWorker.RunWorkerAsync(ABPM_Setting_II);
                    break;
                case ConnectionHelper.DeviceEnum.TalleTixO3_I:
                    // The TalleTixO3_I payload carries the schedule as strings rather than ints.
                    ABPSetting ABPM_Setting_I = new ABPSetting
                    {
                        DayPeriod = DayPeriodValue,
                        NightPeriod = NightPeriodValue,
                        DayInterval = Combobox_IntervalDay.SelectedItem.ToString(),
                        NightInterval = Combobox_IntervalNight.SelectedItem.ToString(),
                        Hi_infPressure = (RadioButton_Auto == true)? "0" : Manual_Value ,
                        HideABPMData = CheckBox_HideBP,
                        Silent = CheckBox_SilentMode
                    };
                    backgroundWorker.RunWorkerAsync(ABPM_Setting_I);
                    break;
            }
        }

        /// <summary>
        /// Runs on a worker thread in three steps, each tried up to three times: write the
        /// settings, clear the data, write the user ID. A settings failure skips the other two
        /// steps, but a failed clear still lets the ID write go ahead. An empty result means
        /// success.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool settingResult = false;
            bool clearDataResult = false;
            bool userIDResult = false;
            int index_setABPM = 0;
            int index_clearDATA = 0;
            int index_userID = 0;

            StringBuilder failMsg = new StringBuilder();
            try
            {
                switch (ConnectionHelper.DeviceName)
                {
                    case ConnectionHelper.DeviceEnum.TalleTixO3_II:
                        do
                        {
                            Setting_ABPM Value = (Setting_ABPM)e.Argument;
                            // Reading .Result blocks this worker thread until the send completes,
                            // which keeps each attempt sequential.
                            var CmdWriteSettingABPM = ConnectionHelper.O3.SendMessageAsync(ToCommand.settingWrite_ABPM(Value));
                            if (CmdWriteSettingABPM.Result.Item1)
                            {
                                var CmdReadSettingABPM = ConnectionHelper.O3.SendMessageAsync(ToCommand.settingRead_ABPM());
                                // A write counts only if reading the settings back gives an object
                                // equal to the one sent, which verifies the write.
                                Setting_ABPM Get = (Setting_ABPM)CmdReadSettingABPM.Result.Item2.Data;
                                if (Value.Equals(Get))
                                {
                                    settingResult = true;
                                }
                            }
                            index_setABPM++;
                        } while (settingResult.Equals(false) && (index_setABPM < 3));
                        if (settingResult.Equals(false))
                        {
                            failMsg.AppendLine($"Write ABPM setting error {Marshal.GetLastWin32Error()}");
                        }
                        else
                        {
                            do
                            {
                                var taskClearData = ConnectionHelper.O3.SendMessageAsync(ToCommand.DataClear());
                                // A NACK reply counts as a failed clear; any other reply counts as
                                // success.
                                if (taskClearData.Result.Item2.CMD.Equals((byte)ZENRANIX.Enum.Command.NACK))
                                {
                                    clearDataResult = false;
                                }
                                else
                                {
                                    clearDataResult = true;
                                }
                                index_clearDATA++;
                            } while (clearDataResult.Equals(false) && (index_clearDATA < 3));
                            if (clearDataResult.Equals(false))
                            {
                                failMsg.AppendLine($"Clear data error {Marshal.GetLastWin32Error()}");
                            }

                            // The user ID write uses the same NACK rule and runs whether or not
                            // the clear succeeded.
                            do
                            {
                                var taskuserIDResult = ConnectionHelper.O3.SendMessageAsync(ToCommand.userIDWrite(userID));
                                if (taskuserIDResult.Result.Item2.CMD.Equals((byte)ZENRANIX.Enum.Command.NACK))
                                {
                                    userIDResult = false;
                                }
                                else
                                {
                                    userIDResult = true;
                                }
                                index_userID++;
                            } while (userIDResult.Equals(false) && (index_userID < 3));
                            if (userIDResult.Equals(false))
                            {
                                failMsg.AppendLine($"Write user ID error {Marshal.GetLastWin32Error()}");
                            }
                        }
                        break;
                    case ConnectionHelper.DeviceEnum.TalleTixO3_I:
                        ((BackgroundWorker)sender).ReportProgress(10);
                        // On this path, progress is reported at 10, 50, 80 and 100 around the
                        // steps.
                        ABPSetting ABPM_Setting_I = (ABPSetting)e.Argument;
                        do
                        {
                            // Each call returns a bool, and the loop adds up to three attempts of
                            // its own.
                            var taskResult = ConnectionHelper.ZENRANIX_I.WriteABPSetting(ABPM_Setting_I, 3);
                            if (taskResult == true)
                            {
                                settingResult = true;
                            }
                            index_setABPM++;
                        } while ((settingResult.Equals(false)) && (index_setABPM < 3));

                        if (settingResult.Equals(false))
                        {
                            failMsg.AppendLine($"Write ABPM setting error {Marshal.GetLastWin32Error()}");
                        }
                        else
                        {
                            ((BackgroundWorker)sender).ReportProgress(50);

                            do
                            {
                                // Clears every data partition, as DataPartition.All states, rather
                                // than a single one.
                                var taskClear = ConnectionHelper.ZENRANIX_I.ClearData(DataPartition.All);
                                if (taskClear == true)
                                {
                                    clearDataResult = true;
                                }
                                index_clearDATA++;
                            } while ((clearDataResult.Equals(false)) && (index_clearDATA < 3));

                            if (clearDataResult.Equals(false))
                            {
                                failMsg.AppendLine($"Clear data error {Marshal.GetLastWin32Error()}");
                            }
                            ((BackgroundWorker)sender).ReportProgress(80);

                            do
                            {
                                var taskWriteUserID = ConnectionHelper.ZENRANIX_I.WriteID(userID);
                                if (taskWriteUserID == true)
                                {
                                    userIDResult = true;
                                }
                                index_userID++;
                            } while ((userIDResult.Equals(false)) && (index_userID < 3));

                            if (userIDResult.Equals(false))
                            {
                                failMsg.AppendLine($"Write user ID error {Marshal.GetLastWin32Error()}");
                                
                            }
                            ((BackgroundWorker)sender).ReportProgress(100);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the sends, the casts or Task.Result end up here.
                // GetBaseException unwraps to the innermost error, so the underlying message is
                // shown instead of an AggregateException wrapper.
                failMsg.AppendLine(ex.GetBaseException().Message);
            }
            // e.Result is always a StringBuilder, even after an exception, which
            // RunWorkerCompleted depends on when it casts.
            e.Result = failMsg;
        }
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Runs on the UI thread and undoes the busy state set in Button_Program_Click before
        /// reporting.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Cursor = null;
            Button_Program.IsEnabled = true;
            Button_Cancel.IsEnabled = true;
            pbStatus2S.IsIndeterminate = false;
            StringBuilder failMsg = (StringBuilder)e.Result;
            // An empty builder means no step added an error. The page then shows the localized
            // success text and closes its hosting window.
            if (string.IsNullOrEmpty(failMsg.ToString()))
            {
                MessageBox.Show(Window.GetWindow(this),LocalizeHelper.GetLocalizedValue<string>("ProgrametoBPdevicesuccessfully"));
                Window.GetWindow(this).Close();
            }
            else
                MessageBox.Show(Window.GetWindow(this), failMsg.ToString());
              
        }
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window given to the constructor and leaves the settings unsaved.
            window.Close();
        }
        
        /// <summary>
        /// Setting Manual_Value to "0" makes the save encode automatic mode as 0.
        /// </summary>
        private void AutoRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PressureCombox.IsEnabled = false;
            Manual_Value = Convert.ToString(0);
            RadioButton_Auto = true;
        }

        /// <summary>
        /// Switching to manual keeps any previous manual value; only "0" is replaced with the
        /// default 240.
        /// </summary>
        private void ManualRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PressureCombox.IsEnabled = true;
            RadioButton_Auto = false;
            if (Manual_Value.Equals("0"))
            {
                Manual_Value =Convert.ToString(240);
            }
        }

        /// <summary>
        /// Builds the CBP interval choices from the selected day or night interval and puts them in
        /// the matching CBP box. For example, selecting 20 offers {20,40,60}.
        /// </summary>
        private void ComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // The unboxing needs a selected item; a null selection would throw.
            var index = (int)comboBox.SelectedItem;
            
            // Fallback list: a copy of this box's own int[] items, used only when the selected
            // value has no case below.
            List<int> arrSeq = new List<int>((int[])comboBox.ItemsSource);
            int[] index_5 = new int[]
            {
                5,10,20,30,60
            };
            int[] index_10 = new int[]
            {
                10,20,30,60
            };
           int[] index_15 = new int[]
           {
               15,30,60
           };
            int[] index_20 = new int[]
            {
                20,40,60
            };
            int[] index_30 = new int[]
            {
                30,60
            };
            int[] index_60 = new int[]
            {
                60
            };

            // Every interval the constructor offers (5, 10, 15, 20, 30, 60) has a case, so one of
            // these lists replaces the fallback.
            switch (index)
            {
                case 5:
                    arrSeq = new List<int>(index_5);
                    break;
                case 10:
                    arrSeq = new List<int>(index_10);
                    break;
                case 15:
                    arrSeq = new List<int>(index_15);
                    break;
                case 20:
                    arrSeq = new List<int>(index_20);
                    break;
                case 30:
                    arrSeq = new List<int>(index_30);
                    break;
                case 60:
                    arrSeq = new List<int>(index_60);
                    break;
            }
            // The sender's Name chooses the CBP box to refill; a box with any other name is
            // ignored.
            switch (comboBox.Name)
            {
                case "Combobox_IntervalDay":
                    Combobox_IntervalDayC.ItemsSource = arrSeq;
                    // Making sure the CBP box has a selection keeps the int casts in
                    // Button_Program_Click from meeting a null item.
                    if (Combobox_IntervalDayC.SelectedIndex == -1)
                        Combobox_IntervalDayC.SelectedIndex = 0;
                    break;
                case "Combobox_IntervalNight":
                    Combobox_IntervalNightC.ItemsSource = arrSeq;
                    if (Combobox_IntervalNightC.SelectedIndex == -1)
                        Combobox_IntervalNightC.SelectedIndex = 0;
                    break;
            }
        }
        private void PressureCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // In manual mode, a cleared pressure selection falls back to index 3 of the items the
            // XAML supplies.
            if ((RadioButton_Manual.Equals(true))&&(PressureCombox.SelectedIndex.Equals(-1)))
            {
                PressureCombox.SelectedIndex = 3;
            }
            else if((RadioButton_Auto.Equals(true)) && (PressureCombox.SelectedIndex.Equals(-1)))
            {
                PressureCombox.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged for the bound properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
