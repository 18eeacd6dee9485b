/*
 * Loads a five-period ABPM schedule from one of two device generations into bindable properties,
 * lets the user edit it, and writes it back to the device. The user edits each period through
 * linked start, end and interval combo boxes. The constructor picks a branch from
 * ConnectionHelper.DeviceName, fills the hour and interval lists, and copies each period's values,
 * turning the device's negated flags into UI flags of the opposite sense. Every change to a start,
 * end, interval or period flag funnels into ComboboxSelectChanged, which rebuilds each period's
 * allowed hours from the period before it and enables or disables the following row; StopEvent
 * keeps the setters it calls from starting another pass. The Program button validates the
 * schedule, asks for confirmation, builds a device object and hands it to a BackgroundWorker,
 * which writes the schedule, clears stored data and writes the user ID. Meanwhile a 300 ms timer
 * creeps the progress value forward between the worker's reported steps.
 */
using Connection.Class;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BriveLix.Pages;
using BriveLix.Windows;
using WBP_Home;
using WBP_Office;
using WBP_Office_I;
using WBP_Office_Vascular;
using ZENRANIX;
using ZENRANIX_I;

namespace BriveLix.Pages
{
    /// <summary>
    /// Program_FiveSchedule_ABPM.xaml 的互動邏輯
    /// </summary>
    public partial class Program_FiveSchedule_ABPM : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Host window passed in by the caller; Button_Cancel_Click closes it, while the completion
        /// handler closes Window.GetWindow(this) instead.
        /// </summary>
        private readonly Window window;
        /// <summary>
        /// User ID written to the device as the last step of the background job; it is assigned
        /// near the end of the constructor, before any click can start the worker.
        /// </summary>
        private readonly string userID;
        /// <summary>
        /// Builds the hour lists, seeds every period's combos, then loads whichever device object
        /// matches ConnectionHelper.DeviceName; the other object argument is not read. Setters
        /// called here already run ComboboxSelectChanged, because StopEvent is still false during
        /// construction.
        /// </summary>
        public Program_FiveSchedule_ABPM(Window window, string userID, ZENRANIX_I.ABPM_5ScheduleObj O3_1G_ABPM_Obj, ZENRANIX.ABPM_5ScheduleObj O3_2G_ABPM_Obj)
        {
            // Must run first: the property setters used below trigger ComboboxSelectChanged, which
            // enables and disables named XAML controls that only exist after this call.
            InitializeComponent();
            this.window = window;
            // Binds the XAML to this page's own properties; the PropertyChanged events raised by
            // the setters keep the combos and checkboxes in sync.
            this.DataContext = this;

            // AllHour ends up as "--" followed by "0".."23" (25 entries); AllHour_ForP1 gets only
            // the 24 hours, so period 1's start can never be chosen as "--".
            AllHour.Add("--");
            for (int i = 0; i < 24; i++)
            {
                AllHour.Add(i.ToString());
                AllHour_ForP1.Add(i.ToString());
            }

            // Any later setter call that changes a value reruns ComboboxSelectChanged, which
            // rebuilds the end lists and the start lists of periods 2-5 from the chosen hours;
            // period 1's start list is never rebuilt there, so it keeps the dash-free
            // AllHour_ForP1.
            for (int i = 1; i <= 5; i++)
            {
                if (i == 1)
                {
                    SetStartList(1, AllHour_ForP1);
                    SetStart(1, "0");
                    SetEndList(i, AllHour);
                    SetEnd(i, "--");
                }
                else
                {
                    SetStartList(i, AllHour);
                    SetEndList(i, AllHour);
                    SetStart(i, "--");
                    SetEnd(i, "--");
                }
            }

            // Only the two device kinds below are handled; for any other DeviceName no schedule is
            // loaded and IntervalList stays empty.
            switch (ConnectionHelper.DeviceName)
            {
                case ConnectionHelper.DeviceEnum.TalleTixO3_II:
                    // Interval choices shown in every interval combo; this generation also offers
                    // 5 and 10 on top of the 15, 20, 30 and 60 of the older one.
                    IntervalList.Add(5); IntervalList.Add(10); IntervalList.Add(15); IntervalList.Add(20); IntervalList.Add(30); IntervalList.Add(60);

                    // Once an invalid or disabled period sets this, every later period is cleared,
                    // so only a leading run of enabled periods survives. Example: periods 1, 2 and
                    // 4 enabled, 3 disabled → periods 3, 4 and 5 are reset to "--" and
                    // CheckABPNPeriodNumber ends at 2.
                    bool HaveFalseCondition = false;

                    // Global CBP entitlement from ConnectionHelper; the five per-period
                    // availability flags start equal to it and are narrowed period by period
                    // below.
                    PayForCBPOption = ConnectionHelper.CBP;
                    if (PayForCBPOption)
                    {
                        PayForCBPOption = true;
                        PayForCBPOption01 = true;
                        PayForCBPOption02 = true;
                        PayForCBPOption03 = true;
                        PayForCBPOption04 = true;
                        PayForCBPOption05 = true;
                    }
                    else
                    {
                        PayForCBPOption = false;
                        PayForCBPOption01 = false;
                        PayForCBPOption02 = false;
                        PayForCBPOption03 = false;
                        PayForCBPOption04 = false;
                        PayForCBPOption05 = false;
                    }

                    ABPMPeriod1 = !O3_2G_ABPM_Obj.ABPM_period_1.disable; //這個值是反過來的，所以在顯示的時候要反過來，在寫入的時候要反過來
                    // Period 1 can't be left empty: a disabled flag or an hour above 24 replaces
                    // it with a default 7-23 window at interval 30, forces ABPMPeriod1 back on,
                    // and makes every later period be cleared.
                    if (O3_2G_ABPM_Obj.ABPM_period_1.disable.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_1.start > 24 || O3_2G_ABPM_Obj.ABPM_period_1.end > 24)
                    {
                        HaveFalseCondition = true;
                        ABPMPeriod1 = true;
                        ABPMStart_1 = "7";
                        ABPMEnd_1 = "23";
                        ABPMInt_1 = 30;
                        ABPMSilent01 = false;
                        ABPM_CBP01 = false;
                        CheckABPNPeriodNumber = 1;

                    }
                    else
                    {
                        // Hours are copied as text to match the combo lists; silent and
                        // CBP_meas_off are stored negated, so the UI flags hold the opposite sense
                        // of the device fields and the save path negates them back.
                        ABPMStart_1 = O3_2G_ABPM_Obj.ABPM_period_1.start.ToString();
                        ABPMEnd_1 = O3_2G_ABPM_Obj.ABPM_period_1.end.ToString();
                        ABPMInt_1 = O3_2G_ABPM_Obj.ABPM_period_1.interval;
                        ABPMSilent01 = !O3_2G_ABPM_Obj.ABPM_period_1.silent;
                        ABPM_CBP01 = !O3_2G_ABPM_Obj.ABPM_period_1.CBP_meas_off;
                        CheckABPNPeriodNumber = 1;
                    }

                    ABPMPeriod2 = !O3_2G_ABPM_Obj.ABPM_period_2.disable;
                    // A period is cleared when any earlier period failed, when it is disabled, or
                    // when either hour exceeds 24; a cleared period also loses its CBP
                    // availability and is not counted in CheckABPNPeriodNumber.
                    if (HaveFalseCondition.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_2.disable.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_2.start > 24 || O3_2G_ABPM_Obj.ABPM_period_2.end > 24)
                    {
                        HaveFalseCondition = true;
                        ABPMPeriod2 = false;
                        ABPMStart_2 = "--";
                        ABPMEnd_2 = "--";
                        ABPMInt_2 = 0;
                        ABPMSilent02 = false;
                        ABPM_CBP02 = false;
                        PayForCBPOption02 = false;
                    }
                    else if (O3_2G_ABPM_Obj.ABPM_period_2.disable == false)
                    {
                        ABPMStart_2 = O3_2G_ABPM_Obj.ABPM_period_2.start.ToString();
                        ABPMEnd_2 = O3_2G_ABPM_Obj.ABPM_period_2.end.ToString();
                        ABPMInt_2 = O3_2G_ABPM_Obj.ABPM_period_2.interval;
                        ABPMSilent02 = !O3_2G_ABPM_Obj.ABPM_period_2.silent;
                        ABPM_CBP02 = !O3_2G_ABPM_Obj.ABPM_period_2.CBP_meas_off;

                        if (PayForCBPOption.Equals(true) && ABPMPeriod2.Equals(true))
                        {
                            PayForCBPOption02 = true;
                        }
                        else
                        {
                            PayForCBPOption02 = false;
                        }

                        CheckABPNPeriodNumber = 2;
                    }

                    ABPMPeriod3 = !O3_2G_ABPM_Obj.ABPM_period_3.disable;
                    // Same rule as period 2: any earlier failure cascades into clearing this
                    // period.
                    if (HaveFalseCondition.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_3.disable.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_3.start > 24 || O3_2G_ABPM_Obj.ABPM_period_3.end > 24)
                    {
                        HaveFalseCondition = true;
                        ABPMPeriod3 = false;
                        ABPMStart_3 = "--";
                        ABPMEnd_3 = "--";
                        ABPMInt_3 = 0;
                        ABPMSilent03 = false;
                        ABPM_CBP03 = false;
                        PayForCBPOption03 = false;
                    }
                    else if (O3_2G_ABPM_Obj.ABPM_period_3.disable == false)
                    {
                        ABPMStart_3 = O3_2G_ABPM_Obj.ABPM_period_3.start.ToString();
                        ABPMEnd_3 = O3_2G_ABPM_Obj.ABPM_period_3.end.ToString();
                        ABPMInt_3 = O3_2G_ABPM_Obj.ABPM_period_3.interval;
                        ABPMSilent03 = !O3_2G_ABPM_Obj.ABPM_period_3.silent;
                        ABPM_CBP03 = !O3_2G_ABPM_Obj.ABPM_period_3.CBP_meas_off;

                        if (PayForCBPOption.Equals(true) && ABPMPeriod3.Equals(true))
                        {
                            PayForCBPOption03 = true;
                        }
                        else
                        {
                            PayForCBPOption03 = false;
                        }

                        // After the five blocks, CheckABPNPeriodNumber holds the number of leading
                        // enabled periods, which IsEnable_Button_Program later validates.
                        CheckABPNPeriodNumber = 3;
                    }

                    ABPMPeriod4 = !O3_2G_ABPM_Obj.ABPM_period_4.disable;
                    if (HaveFalseCondition.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_4.disable.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_4.start > 24 || O3_2G_ABPM_Obj.ABPM_period_4.end > 24)
                    {
                        HaveFalseCondition = true;
                        ABPMPeriod4 = false;
                        ABPMStart_4 = "--";
                        ABPMEnd_4 = "--";
                        ABPMInt_4 = 0;
                        ABPMSilent04 = false;
                        ABPM_CBP04 = false;
                        PayForCBPOption04 = false;
                    }
                    else if (O3_2G_ABPM_Obj.ABPM_period_4.disable == false)
                    {
                        ABPMStart_4 = O3_2G_ABPM_Obj.ABPM_period_4.start.ToString();
                        ABPMEnd_4 = O3_2G_ABPM_Obj.ABPM_period_4.end.ToString();
                        ABPMInt_4 = O3_2G_ABPM_Obj.ABPM_period_4.interval;
                        ABPMSilent04 = !O3_2G_ABPM_Obj.ABPM_period_4.silent;
                        ABPM_CBP04 = !O3_2G_ABPM_Obj.ABPM_period_4.CBP_meas_off;

                        if (PayForCBPOption.Equals(true) && ABPMPeriod4.Equals(true))
                        {
                            PayForCBPOption04 = true;
                        }
                        else
                        {
                            PayForCBPOption04 = false;
                        }

                        CheckABPNPeriodNumber = 4;
                    }

                    ABPMPeriod5 = !O3_2G_ABPM_Obj.ABPM_period_5.disable;
                    if (HaveFalseCondition.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_5.disable.Equals(true) || O3_2G_ABPM_Obj.ABPM_period_5.start > 24 || O3_2G_ABPM_Obj.ABPM_period_5.end > 24)
                    {
                        HaveFalseCondition = true;
                        ABPMPeriod5 = false;
                        ABPMStart_5 = "--";
                        ABPMEnd_5 = "--";
                        ABPMInt_5 = 0;
                        ABPMSilent05 = false;
                        ABPM_CBP05 = false;
                        PayForCBPOption05 = false;
                    }
                    else if (O3_2G_ABPM_Obj.ABPM_period_5.disable == false)
                    {
                        ABPMStart_5 = O3_2G_ABPM_Obj.ABPM_period_5.start.ToString();
                        ABPMEnd_5 = O3_2G_ABPM_Obj.ABPM_period_5.end.ToString();
                        ABPMInt_5 = O3_2G_ABPM_Obj.ABPM_period_5.interval;
                        ABPMSilent05 = !O3_2G_ABPM_Obj.ABPM_period_5.silent;
                        ABPM_CBP05 = !O3_2G_ABPM_Obj.ABPM_period_5.CBP_meas_off;

                        if (PayForCBPOption.Equals(true) && ABPMPeriod5.Equals(true))
                        {
                            PayForCBPOption05 = true;
                        }
                        else
                        {
                            PayForCBPOption05 = false;
                        }

                        CheckABPNPeriodNumber = 5;
                    }

                    // A HI_infPressure of 0 selects the Auto radio button with Manual_Value "0";
                    // any other value selects Manual and is shown as text.
                    if (O3_2G_ABPM_Obj.HI_infPressure == 0)
                    {
                        RadioButton_Auto = true;
                        RadioButton_Manual = false;
                        Manual_Value = "0";
                    }
                    else
                    {
                        RadioButton_Auto = false;
                        RadioButton_Manual = true;
                        Manual_Value = O3_2G_ABPM_Obj.HI_infPressure.ToString();
                    }

                    // Copied as-is here, whereas the older generation stores the opposite flag
                    // (show_ABPM_data) and negates it.
                    CheckBox_HideBP = O3_2G_ABPM_Obj.SW_checkhide;

                    break;

                // Older generation: interval choices start at 15, the periods are loaded
                // independently with no cascade, there is no CBP, and CheckABPNPeriodNumber is
                // left untouched.
                case ConnectionHelper.DeviceEnum.TalleTixO3_I:
                    IntervalList.Add(15); IntervalList.Add(20); IntervalList.Add(30); IntervalList.Add(60);
                    ABPMPeriod1 = !O3_1G_ABPM_Obj.ABPM_period_1.disable;
                    // A disabled period 1 gets a default 7-22 window at interval 30 but, unlike
                    // the newer branch, ABPMPeriod1 stays false and ABPMSilent01 keeps its
                    // previous value.
                    if (ABPMPeriod1)
                    {
                        ABPMStart_1 = O3_1G_ABPM_Obj.ABPM_period_1.start.ToString();
                        ABPMEnd_1 = O3_1G_ABPM_Obj.ABPM_period_1.end.ToString();
                        ABPMInt_1 = O3_1G_ABPM_Obj.ABPM_period_1.interval;
                        // reminder is stored negated in ABPMSilent01, the same sense the save path
                        // reverses into reminder.
                        ABPMSilent01 = !O3_1G_ABPM_Obj.ABPM_period_1.reminder;
                    }
                    else
                    {
                        ABPMStart_1 = "7";
                        ABPMEnd_1 = "22";
                        ABPMInt_1 = 30;
                    }

                    ABPMPeriod2 = !O3_1G_ABPM_Obj.ABPM_period_2.disable;
                    if (O3_1G_ABPM_Obj.ABPM_period_2.disable == false)
                    {
                        ABPMStart_2 = O3_1G_ABPM_Obj.ABPM_period_2.start.ToString();
                        ABPMEnd_2 = O3_1G_ABPM_Obj.ABPM_period_2.end.ToString();
                        ABPMInt_2 = O3_1G_ABPM_Obj.ABPM_period_2.interval;
                    }
                    else
                    {
                        ABPMStart_2 = "--";
                        ABPMEnd_2 = "--";
                        ABPMInt_2 = 0;
                    }
                    // The reminder flag is copied for every period, including disabled ones,
                    // unlike the hours and interval.
                    ABPMSilent02 = !O3_1G_ABPM_Obj.ABPM_period_2.reminder;

                    ABPMPeriod3 = !O3_1G_ABPM_Obj.ABPM_period_3.disable;
                    if (O3_1G_ABPM_Obj.ABPM_period_3.disable == false)
                    {
                        ABPMStart_3 = O3_1G_ABPM_Obj.ABPM_period_3.start.ToString();
                        ABPMEnd_3 = O3_1G_ABPM_Obj.ABPM_period_3.end.ToString();
                        ABPMInt_3 = O3_1G_ABPM_Obj.ABPM_period_3.interval;
                    }
                    else
                    {
                        ABPMStart_3 = "--";
                        ABPMEnd_3 = "--";
                        ABPMInt_3 = 0;
                    }
                    ABPMSilent03 = !O3_1G_ABPM_Obj.ABPM_period_3.reminder;

                    ABPMPeriod4 = !O3_1G_ABPM_Obj.ABPM_period_4.disable;
                    if (O3_1G_ABPM_Obj.ABPM_period_4.disable == false)
                    {
                        ABPMStart_4 = O3_1G_ABPM_Obj.ABPM_period_4.start.ToString();
                        ABPMEnd_4 = O3_1G_ABPM_Obj.ABPM_period_4.end.ToString();
                        ABPMInt_4 = O3_1G_ABPM_Obj.ABPM_period_4.interval;
                    }
                    else
                    {
                        ABPMStart_4 = "--";
                        ABPMEnd_4 = "--";
                        ABPMInt_4 = 0;
                    }
                    ABPMSilent04 = !O3_1G_ABPM_Obj.ABPM_period_4.reminder;

                    ABPMPeriod5 = !O3_1G_ABPM_Obj.ABPM_period_5.disable;
                    if (O3_1G_ABPM_Obj.ABPM_period_5.disable == false)
                    {
                        ABPMStart_5 = O3_1G_ABPM_Obj.ABPM_period_5.start.ToString();
                        ABPMEnd_5 = O3_1G_ABPM_Obj.ABPM_period_5.end.ToString();
                        ABPMInt_5 = O3_1G_ABPM_Obj.ABPM_period_5.interval;
                    }
                    else
                    {
                        ABPMStart_5 = "--";
                        ABPMEnd_5 = "--";
                        ABPMInt_5 = 0;
                    }
                    ABPMSilent05 = !O3_1G_ABPM_Obj.ABPM_period_5.reminder;

                    // Safe_guard_pressure follows the same rule as HI_infPressure on the newer
                    // generation: 0 selects Auto, and any other value selects Manual.
                    if (O3_1G_ABPM_Obj.Safe_guard_pressure == 0)
                    {
                        RadioButton_Auto = true;
                        RadioButton_Manual = false;
                        Manual_Value = "0";
                    }
                    else
                    {
                        RadioButton_Auto = false;
                        RadioButton_Manual = true;
                        Manual_Value = O3_1G_ABPM_Obj.Safe_guard_pressure.ToString();
                    }
                    // show_ABPM_data has the opposite sense of the hide checkbox; the save path
                    // negates it back.
                    CheckBox_HideBP = !O3_1G_ABPM_Obj.show_ABPM_data;

                    // This generation has no CBP, so both flags are forced off; the per-period
                    // PayForCBPOption flags are not touched here.
                    HaveCBP = false;

                    PayForCBPOption = false;

                    break;
            }

            this.userID = userID;

            // The progress bar stays hidden until a validated Program click confirms the write.
            pbStatus.Visibility = Visibility.Collapsed;

            // Handlers are attached once. BackgroundWorker raises ProgressChanged and
            // RunWorkerCompleted on the thread that called RunWorkerAsync, here the UI thread, so
            // those handlers may touch controls.
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;

            // This timer runs for the page's whole lifetime; _timer_Tick changes the progress
            // value only while a job is between steps, so nothing moves at 0 or at 100.
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(300) };
            timer.Tick += _timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// Closes the host window without writing anything to the device.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            window.Close();
        }

        /// <summary>
        /// Converts a combo hour to the device value. "--" becomes 255, the same value StringToDash
        /// maps back to "--". Any other text must be an integer, or Convert.ToInt32 throws.
        /// </summary>
        private int StringToInt(string obj)
        {
            return obj == "--" ? 255 : Convert.ToInt32(obj);
        }
        /// <summary>
        /// Reverse mapping for display: 255 and anything above 23 become "--", e.g. "24" → "--" and
        /// "7" → "7". Non-numeric input throws in Convert.ToInt32.
        /// </summary>
        private string StringToDash(string input)
        {
            int A = Convert.ToInt32(input);
            if (A == 255 || A > 23)
            {
                return "--";
            }
            else
            {
                return input;
            }
        }
        /// <summary>
        /// Decides whether the current schedule can be written. A schedule that wraps round to
        /// period 1's start (Get24Hours) passes at once. Otherwise each of periods
        /// 1..CheckABPNPeriodNumber needs a start, an end and a nonzero interval, and the first
        /// incomplete period ends the check.
        /// </summary>
        private bool IsEnable_Button_Program()
        {
            // Exclusive upper bound of the loop: with three active periods i is 4, so periods 1-3
            // are tested. With CheckABPNPeriodNumber 0 the loop runs zero times and the result is
            // true.
            int i = CheckABPNPeriodNumber + 1;
            bool WriteSettingReturn = true;

            if (Get24Hours)
            {
                WriteSettingReturn = true;
            }
            else
            {
                // Example: count 3, period 2 end "--" → period 1 passes, period 2 sets false, the
                // next iteration hits the break, and false is returned.
                for (int ABPMTimeTestInt = 1; ABPMTimeTestInt < i; ABPMTimeTestInt++)
                {
                    //順便判斷週期時間是不是都有?
                    if (WriteSettingReturn.Equals(true))
                    {
                        switch (ABPMTimeTestInt)
                        {
                            case 1:
                                if (ABPMStart_1.Equals("--") || ABPMEnd_1.Equals("--") || ABPMInt_1 == 0)
                                {
                                    WriteSettingReturn = false;
                                }
                                else
                                {
                                    WriteSettingReturn = true;
                                }
                                break;

                            case 2:
                                if (ABPMStart_2.Equals("--") || ABPMEnd_2.Equals("--") || ABPMInt_2 == 0)
                                {
                                    WriteSettingReturn = false;
                                }
                                else
                                {
                                    WriteSettingReturn = true;
                                }
                                break;

                            case 3:
                                if (ABPMStart_3.Equals("--") || ABPMEnd_3.Equals("--") || ABPMInt_3 == 0)
                                {
                                    WriteSettingReturn = false;
                                }
                                else
                                {
                                    WriteSettingReturn = true;
                                }
                                break;

                            case 4:
                                if (ABPMStart_4.Equals("--") || ABPMEnd_4.Equals("--") || ABPMInt_4 == 0)
                                {
                                    WriteSettingReturn = false;
                                }
                                else
                                {
                                    WriteSettingReturn = true;
                                }
                                break;

                            case 5:
                                if (ABPMStart_5.Equals("--") || ABPMEnd_5.Equals("--") || ABPMInt_5 == 0)
                                {
                                    WriteSettingReturn = false;
                                }
                                else
                                {
                                    WriteSettingReturn = true;
                                }
                                break;

                            default:
                                break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return WriteSettingReturn;
        }

        #region 進度條
        /// <summary>
        /// A single worker is reused for every Program click. RunWorkerAsync throws while the
        /// worker is still busy, so the click handler disables the buttons until RunWorkerCompleted
        /// re-enables them.
        /// </summary>
        internal BackgroundWorker backgroundWorker = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };


        /// <summary>
        /// Hour choices "--","0".."23" that seed the combos for periods 2-5 and every end combo.
        /// </summary>
        private readonly List<string> AllHour = new List<string>();
        /// <summary>
        /// Hour choices without "--", used only for period 1's start so that period always has an
        /// hour.
        /// </summary>
        private readonly List<string> AllHour_ForP1 = new List<string>();

        /// <summary>
        /// Notifying wrapper over progressBar_Value; assigning an unchanged value raises nothing.
        /// </summary>
        private int ProgressBar_Value
        {
            get => progressBar_Value;
            set
            {
                if (progressBar_Value == value)
                    return;
                progressBar_Value = value;
                OnPropertyChanged(nameof(ProgressBar_Value));
            }
        }
        /// <summary>
        /// Progress value shared by the click handler, the worker's progress and completion
        /// handlers, and _timer_Tick; 0 means idle and 100 means finished, and the timer leaves
        /// both alone.
        /// </summary>
        private int progressBar_Value = 0;

        /// <summary>
        /// Interval choices for every interval combo, filled once by the constructor according to
        /// the device; the setter notifies only when a different list instance is assigned.
        /// </summary>
        public List<int> IntervalList
        {
            get => _IntervalList;
            set
            {
                if (Equals(IntervalList, value))
                    return;
                _IntervalList = value;
                OnPropertyChanged(nameof(IntervalList));
            }
        }
        private List<int> _IntervalList = new List<int>();


        #endregion

        /// <summary>
        /// Validates the schedule, confirms that programming will clear the device's data, then
        /// builds the device-specific schedule object from the UI properties and starts the
        /// background write. Being async void, any exception thrown here goes to the dispatcher
        /// rather than to a caller.
        /// </summary>
        private async void Button_Program_Click(object sender, RoutedEventArgs e)
        {
            if (IsEnable_Button_Program().Equals(true))
            {
                pbStatus.Visibility = Visibility.Visible;
                // Writes the field directly; _timer_Tick does not advance it while it is 0.
                progressBar_Value = 0;

                // The lambda's parameter shadows the field of the same name, so inside the lambda
                // pbStatus.Value receives the reported value.
                Progress<int> progress = new Progress<int>((progressBar_Value) =>
                {
                    pbStatus.Value = progressBar_Value;
                });

                await Task.Run(() =>
                {
                    return progressBar_Value;
                });

                // The localized text passes through Regex.Unescape, so escape sequences such as \n
                // stored in the resource become real characters in the dialog.
                if (BriveLix.Windows.MessageBox.Show(Regex.Unescape(LocalizeHelper.GetLocalizedValue<string>("Alert_ProgramWillClearData")), LocalizeHelper.GetLocalizedValue<string>("Program_device"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The bar turns indeterminate while the device is written, and
                    // RunWorkerCompleted switches it back. Both buttons stay disabled until then,
                    // so a second job can't be started while the worker is busy.
                    pbStatus.IsIndeterminate = true;
                    Button_Program.IsEnabled = false;
                    Button_Cancel.IsEnabled = false;
                    Button_Program.IsEnabled = false;
                    this.Cursor = Cursors.Wait;
                    switch (ConnectionHelper.DeviceName)
                    {
                        case ConnectionHelper.DeviceEnum.TalleTixO3_II:
                            ZENRANIX.ABPM_5ScheduleObj ABPM_5SchObj = new ZENRANIX.ABPM_5ScheduleObj();
                            // Auto sends 0; Manual sends the parsed Manual_Value, which must be
                            // numeric or Convert.ToInt32 throws before the worker starts.
                            ABPM_5SchObj.HI_infPressure = RadioButton_Auto ? 0 : Convert.ToInt32(Manual_Value);
                            ABPM_5SchObj.SW_checkhide = CheckBox_HideBP;

                            // Hours go through StringToInt, so an unset "--" is written as 255. UI
                            // flags are negated into the device's off, silent and disable fields,
                            // mirroring the inversion in the constructor. Period 1 is always
                            // written as enabled, and BP_meas_off is always false.
                            ABPM_5SchObj.ABPM_period_1.start = StringToInt(ABPMStart_1);
                            ABPM_5SchObj.ABPM_period_1.end = StringToInt(ABPMEnd_1);
                            ABPM_5SchObj.ABPM_period_1.interval = ABPMInt_1;
                            ABPM_5SchObj.ABPM_period_1.BP_meas_off = false;
                            ABPM_5SchObj.ABPM_period_1.CBP_meas_off = !ABPM_CBP01; //反過來的
                            ABPM_5SchObj.ABPM_period_1.silent = !ABPMSilent01;
                            ABPM_5SchObj.ABPM_period_1.disable = false;

                            ABPM_5SchObj.ABPM_period_2.start = StringToInt(ABPMStart_2);
                            ABPM_5SchObj.ABPM_period_2.end = StringToInt(ABPMEnd_2);
                            ABPM_5SchObj.ABPM_period_2.interval = ABPMInt_2;
                            ABPM_5SchObj.ABPM_period_2.BP_meas_off = false;
                            ABPM_5SchObj.ABPM_period_2.CBP_meas_off = !ABPM_CBP02; //反過來的
                            ABPM_5SchObj.ABPM_period_2.silent = !ABPMSilent02;
                            ABPM_5SchObj.ABPM_period_2.disable = !ABPMPeriod2;

                            ABPM_5SchObj.ABPM_period_3.start = StringToInt(ABPMStart_3);
                            ABPM_5SchObj.ABPM_period_3.end = StringToInt(ABPMEnd_3);
                            ABPM_5SchObj.ABPM_period_3.interval = ABPMInt_3;
                            ABPM_5SchObj.ABPM_period_3.BP_meas_off = false;
                            ABPM_5SchObj.ABPM_period_3.CBP_meas_off = !ABPM_CBP03; //反過來的
                            ABPM_5SchObj.ABPM_period_3.silent = !ABPMSilent03;
                            ABPM_5SchObj.ABPM_period_3.disable = !ABPMPeriod3;

                            ABPM_5SchObj.ABPM_period_4.start = StringToInt(ABPMStart_4);
                            ABPM_5SchObj.ABPM_period_4.end = StringToInt(ABPMEnd_4);
                            ABPM_5SchObj.ABPM_period_4.interval = ABPMInt_4;
                            ABPM_5SchObj.ABPM_period_4.BP_meas_off = false;
                            ABPM_5SchObj.ABPM_period_4.CBP_meas_off = !ABPM_CBP04; //反過來的
                            ABPM_5SchObj.ABPM_period_4.silent = !ABPMSilent04;
                            ABPM_5SchObj.ABPM_period_4.disable = !ABPMPeriod4;

                            ABPM_5SchObj.ABPM_period_5.start = StringToInt(ABPMStart_5);
                            ABPM_5SchObj.ABPM_period_5.end = StringToInt(ABPMEnd_5);
                            ABPM_5SchObj.ABPM_period_5.interval = ABPMInt_5;
                            ABPM_5SchObj.ABPM_period_5.BP_meas_off = false;
                            ABPM_5SchObj.ABPM_period_5.CBP_meas_off = !ABPM_CBP05; //反過來的
                            ABPM_5SchObj.ABPM_period_5.silent = !ABPMSilent05;
                            ABPM_5SchObj.ABPM_period_5.disable = !ABPMPeriod5;

                            // Starting at 20 lets the timer creep toward 39 until the worker
                            // reports 40.
                            this.progressBar_Value = 20;
                            // The object travels as e.Argument, and DoWork casts it according to
                            // ConnectionHelper.DeviceName, so the device kind has to be the same
                            // when the job runs.
                            backgroundWorker.RunWorkerAsync(ABPM_5SchObj);

                            break;

                        case ConnectionHelper.DeviceEnum.TalleTixO3_I:
                            ZENRANIX_I.ABPM_5ScheduleObj ABPM_5Sch_O3_I_Obj = new ZENRANIX_I.ABPM_5ScheduleObj();
                            // Same mapping for the older generation: Safe_guard_pressure replaces
                            // HI_infPressure, show_ABPM_data is the negated hide flag, and
                            // reminder is the negated silent flag; this object has no CBP fields.
                            ABPM_5Sch_O3_I_Obj.Safe_guard_pressure = RadioButton_Auto ? 0 : Convert.ToInt32(Manual_Value);
                            ABPM_5Sch_O3_I_Obj.show_ABPM_data = !CheckBox_HideBP;

                            ABPM_5Sch_O3_I_Obj.ABPM_period_1.start = StringToInt(ABPMStart_1);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_1.end = StringToInt(ABPMEnd_1);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_1.interval = ABPMInt_1;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_1.reminder = !ABPMSilent01;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_1.disable = false;

                            ABPM_5Sch_O3_I_Obj.ABPM_period_2.start = StringToInt(ABPMStart_2);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_2.end = StringToInt(ABPMEnd_2);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_2.interval = ABPMInt_2;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_2.reminder = !ABPMSilent02;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_2.disable = !ABPMPeriod2;

                            ABPM_5Sch_O3_I_Obj.ABPM_period_3.start = StringToInt(ABPMStart_3);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_3.end = StringToInt(ABPMEnd_3);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_3.interval = ABPMInt_3;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_3.reminder = !ABPMSilent03;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_3.disable = !ABPMPeriod3;

                            ABPM_5Sch_O3_I_Obj.ABPM_period_4.start = StringToInt(ABPMStart_4);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_4.end = StringToInt(ABPMEnd_4);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_4.interval = ABPMInt_4;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_4.reminder = !ABPMSilent04;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_4.disable = !ABPMPeriod4;

                            ABPM_5Sch_O3_I_Obj.ABPM_period_5.start = StringToInt(ABPMStart_5);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_5.end = StringToInt(ABPMEnd_5);
                            ABPM_5Sch_O3_I_Obj.ABPM_period_5.interval = ABPMInt_5;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_5.reminder = !ABPMSilent05;
                            ABPM_5Sch_O3_I_Obj.ABPM_period_5.disable = !ABPMPeriod5;

                            // No starting progress value is set on this path; the worker's first
                            // ReportProgress(20) is what starts the timer creeping.
                            backgroundWorker.RunWorkerAsync(ABPM_5Sch_O3_I_Obj);

                            break;
                    }
                }
                else
                {
                    // The user declined the data-clearing prompt, so nothing is written and the
                    // bar is hidden again.
                    pbStatus.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Validation failed: the button is disabled while the message is shown and
                // re-enabled whichever answer is chosen.
                Button_Program.IsEnabled = false;
                if (BriveLix.Windows.MessageBox.Show(Regex.Unescape(LocalizeHelper.GetLocalizedValue<string>("Try_again")), LocalizeHelper.GetLocalizedValue<string>("Program_device"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Button_Program.IsEnabled = true;
                }
                else
                    Button_Program.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Setting the field to each milestone (20, 40, 60, 80) lets
        /// _timer_Tick resume creeping from there.
        /// </summary>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar_Value = e.ProgressPercentage; //進度條
        }

        /// <summary>
        /// Restores the cursor and the buttons, then reports the outcome carried in e.Result.
        /// DoWork catches every exception into its StringBuilder, so an empty builder means all
        /// steps succeeded.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Cursor = null;
            Button_Program.IsEnabled = true;
            Button_Cancel.IsEnabled = true;

            // Reading e.Result after an unhandled worker exception would rethrow; the catch in
            // DoWork ensures Result is always set to the builder.
            StringBuilder error = (StringBuilder)e.Result;

            progressBar_Value = 100;
            pbStatus.IsIndeterminate = false;

            // Success shows a message and closes whatever window hosts the page; on failure the
            // accumulated error lines are shown and the page stays open for another attempt.
            if (string.IsNullOrEmpty(error.ToString()))
            {
                BriveLix.Windows.MessageBox.Show(Window.GetWindow(this), LocalizeHelper.GetLocalizedValue<string>("ProgrametoBPdevicesuccessfully"));
                Window window = Window.GetWindow(this);
                window.Close();
            }
            else
                BriveLix.Windows.MessageBox.Show(Window.GetWindow(this), error.ToString());
        }

        /// <summary>
        /// Runs on a pool thread and performs three device steps in order: write the schedule,
        /// clear stored data, write the user ID. Each failure appends a line to the StringBuilder
        /// returned in e.Result. The async sends are awaited by blocking on .Result, which keeps
        /// the steps strictly sequential.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool writeABPMSchduleSettingReturn = false;
            bool clearDataReturn = false;
            bool writeUserIDReturn = false;
            // Attempt counters for the newer generation's do/while loops, each capped at three
            // tries.
            int SchduleSettingRetry = 0;
            int ClearDataRetry = 0;
            int UserIDRetry = 0;

            StringBuilder sb = new StringBuilder();


            try
            {
                ((BackgroundWorker)sender).ReportProgress(20); //進度條

                switch (ConnectionHelper.DeviceName)
                {
                    case ConnectionHelper.DeviceEnum.TalleTixO3_II:

                        // Up to three attempts. An attempt succeeds only if the write is
                        // acknowledged (Item1) and the schedule read back from the device Equals
                        // the one sent; an unacknowledged write skips the read-back.
                        do
                        {
                            ZENRANIX.ABPM_5ScheduleObj SetOBJ = (ZENRANIX.ABPM_5ScheduleObj)e.Argument;
                            var sendTask = ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.settingWrite_FiveSchedule(SetOBJ));

                            ((BackgroundWorker)sender).ReportProgress(40); //進度條

                            // Item1 is the write's acknowledgement; the read reply's Item2.Data is
                            // cast back to the schedule type for comparison.
                            if (sendTask.Result.Item1)
                            {
                                var sendTask2 = ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.settingRead_FiveSchedule());
                                ZENRANIX.ABPM_5ScheduleObj ReadOBJ = (ZENRANIX.ABPM_5ScheduleObj)sendTask2.Result.Item2.Data;
                                if (SetOBJ.Equals(ReadOBJ))
                                {
                                    writeABPMSchduleSettingReturn = true;
                                }
                            }
                            SchduleSettingRetry++;
                        } while (writeABPMSchduleSettingReturn.Equals(false) && SchduleSettingRetry < 3);

                        if (writeABPMSchduleSettingReturn.Equals(false)) //寫入檢查失敗
                        {
                            // The three steps are chained: a failed schedule write stops here, so
                            // data is not cleared and the ID is not written. Each message is
                            // followed by the value of Marshal.GetLastWin32Error.
                            sb.AppendLine($"Write ABPM setting error {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                        }
                        else
                        {
                            do
                            {
                                // Clear is retried up to three times; any reply whose CMD is not
                                // NACK counts as success, and the flag is reassigned on every
                                // attempt.
                                var ClearSession = ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.DataClear());
                                ((BackgroundWorker)sender).ReportProgress(60); //進度條

                                if (ClearSession.Result.Item2.CMD.Equals((byte)ZENRANIX.Enum.Command.NACK))
                                {
                                    clearDataReturn = false;
                                }
                                else
                                {
                                    clearDataReturn = true;
                                }

                                ClearDataRetry++;
                            } while (clearDataReturn.Equals(false) && ClearDataRetry < 3);

                            if (clearDataReturn.Equals(false))
                            {
                                sb.AppendLine($"Clear data error {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                            }
                            else
                            {
                                do
                                {
                                    // The user ID write follows the same rule: up to three tries,
                                    // with success on any reply other than NACK.
                                    var WriteIDsession = ConnectionHelper.O3.SendMessageAsync(ZENRANIX.SendMessage.ToCommand.userIDWrite(this.userID));
                                    ((BackgroundWorker)sender).ReportProgress(80); //進度條

                                    if (WriteIDsession.Result.Item2.CMD.Equals((byte)ZENRANIX.Enum.Command.NACK))
                                    {
                                        writeUserIDReturn = false;
                                    }
                                    else
                                    {
                                        writeUserIDReturn = true;
                                    }

                                    UserIDRetry++;
                                } while (writeUserIDReturn.Equals(false) && UserIDRetry < 3);

                                if (writeUserIDReturn.Equals(false))
                                {
                                    sb.AppendLine($"Write user ID error {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                                }
                            }
                        }
                        break;

                    // The older generation uses synchronous ConnectionHelper.ZENRANIX_I calls.
                    // Each step gets one call plus up to five retries (six tries in all). Unlike
                    // the branch above, all three steps run even if an earlier one failed, and the
                    // errors are collected at the end.
                    case ConnectionHelper.DeviceEnum.TalleTixO3_I:
                        ((BackgroundWorker)sender).ReportProgress(20); //進度條

                        var ABPM_5S_O3_I_Obj = (ZENRANIX_I.ABPM_5ScheduleObj)e.Argument;

                        // Send5ScheduleSetting returns success as a bool; the loop retries only
                        // while it is false and stops at the first success.
                        writeABPMSchduleSettingReturn = ConnectionHelper.ZENRANIX_I.Send5ScheduleSetting(ABPM_5S_O3_I_Obj);
                        for (int i = 0; i < 5; i++)
                        {
                            if (writeABPMSchduleSettingReturn.Equals(false))
                            {
                                writeABPMSchduleSettingReturn = ConnectionHelper.ZENRANIX_I.Send5ScheduleSetting(ABPM_5S_O3_I_Obj);
                            }
                            else
                            {
                                break;
                            }
                        }

                        ((BackgroundWorker)sender).ReportProgress(40); //進度條

                        clearDataReturn = ConnectionHelper.ZENRANIX_I.ClearData(ZENRANIX_I.Enum.DataPartition.All);
                        for (int i = 0; i < 5; i++)
                        {
                            if (clearDataReturn.Equals(false))
                            {
                                clearDataReturn = ConnectionHelper.ZENRANIX_I.ClearData(ZENRANIX_I.Enum.DataPartition.All);
                            }
                            else
                            {
                                break;
                            }
                        }

                        ((BackgroundWorker)sender).ReportProgress(60); //進度條

                        writeUserIDReturn = ConnectionHelper.ZENRANIX_I.WriteID(this.userID);
                        for (int i = 0; i < 5; i++)
                        {
                            if (writeUserIDReturn.Equals(false))
                            {
                                writeUserIDReturn = ConnectionHelper.ZENRANIX_I.WriteID(this.userID);
                            }
                            else
                            {
                                break;
                            }
                        }

                        ((BackgroundWorker)sender).ReportProgress(80); //進度條

                        // One line per failed step, so up to three lines can be reported together.
                        if (writeABPMSchduleSettingReturn.Equals(false)) //寫入檢查失敗
                        {
                            sb.AppendLine($"Write ABPM setting error {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                        }
                        if (clearDataReturn.Equals(false))
                        {
                            sb.AppendLine($"Clear data error {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                        }
                        if (writeUserIDReturn.Equals(false))
                        {
                            sb.AppendLine($"Write user ID error {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including an invalid cast of e.Argument or one thrown by a
                // blocking .Result, becomes an error line instead of faulting the worker, so
                // RunWorkerCompleted can read e.Result.
                sb.AppendLine(ex.Message);
            }
            e.Result = sb;
        }

        /// <summary>
        /// Fakes steady progress between worker milestones: every 300 ms the value grows by one,
        /// stopping one short of the next multiple of 20, and it never moves at 0 (idle) or 100
        /// (done). Example: after ReportProgress(40) it runs 41, 42 … 59 and waits there until the
        /// worker reports 60.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            if (progressBar_Value % 20 != 19 && progressBar_Value != 0 && progressBar_Value < 100)
            {
                progressBar_Value++;
            }
        }



        /// <summary>
        /// Re-entrancy guard. ComboboxSelectChanged sets it while it rewrites combos and flags, so
        /// the setters it calls don't start another pass; setters and checkbox handlers call
        /// ComboboxSelectChanged only while this is false.
        /// </summary>
        private bool StopEvent = false;
        /// <summary>
        /// Set by ComboboxSelectChanged when period 4's end equals period 1's start;
        /// Enable_CheckBox05_Unchecked then leaves the period-5 checkbox disabled.
        /// </summary>
        private bool Have24Already = false;

        #region Combobox 設定變換
        /// <summary>
        /// Choice lists bound to the start combos. SetStartList always assigns a fresh copy, so the
        /// reference check in each setter sees a new instance and raises PropertyChanged; editing a
        /// list in place would not notify.
        /// </summary>
        public List<string> ABPMStart_List_1
        {
            get => _ABPMStart_List_1;
            set
            {
                if (Equals(ABPMStart_List_1, value))
                    return;
                _ABPMStart_List_1 = value;
                OnPropertyChanged(nameof(ABPMStart_List_1));
            }
        }
        private List<string> _ABPMStart_List_1 = new List<string>();

        public List<string> ABPMStart_List_2
        {
            get => _ABPMStart_List_2;
            set
            {
                if (Equals(ABPMStart_List_2, value))
                    return;
                _ABPMStart_List_2 = value;
                OnPropertyChanged(nameof(ABPMStart_List_2));
            }
        }
        private List<string> _ABPMStart_List_2 = new List<string>();

        public List<string> ABPMStart_List_3
        {
            get => _ABPMStart_List_3;
            set
            {
                if (Equals(ABPMStart_List_3, value))
                    return;
                _ABPMStart_List_3 = value;
                OnPropertyChanged(nameof(ABPMStart_List_3));
            }
        }
        private List<string> _ABPMStart_List_3 = new List<string>();

        public List<string> ABPMStart_List_4
        {
            get => _ABPMStart_List_4;
            set
            {
                if (Equals(ABPMStart_List_4, value))
                    return;
                _ABPMStart_List_4 = value;
                OnPropertyChanged(nameof(ABPMStart_List_4));
            }
        }
        private List<string> _ABPMStart_List_4 = new List<string>();

        public List<string> ABPMStart_List_5
        {
            get => _ABPMStart_List_5;
            set
            {
                if (Equals(ABPMStart_List_5, value))
                    return;
                _ABPMStart_List_5 = value;
                OnPropertyChanged(nameof(ABPMStart_List_5));
            }
        }
        private List<string> _ABPMStart_List_5 = new List<string>();

        /// <summary>
        /// End-combo lists follow the same replace-to-notify rule; intervalStartEndOption rebuilds
        /// them from the matching start value.
        /// </summary>
        public List<string> ABPMEnd_List_1
        {
            get => _ABPMEnd_List_1;
            set
            {
                if (Equals(ABPMEnd_List_1, value))
                    return;
                _ABPMEnd_List_1 = value;
                OnPropertyChanged(nameof(ABPMEnd_List_1));
            }
        }
        private List<string> _ABPMEnd_List_1 = new List<string>();

        public List<string> ABPMEnd_List_2
        {
            get => _ABPMEnd_List_2;
            set
            {
                if (Equals(ABPMEnd_List_2, value))
                    return;
                _ABPMEnd_List_2 = value;
                OnPropertyChanged(nameof(ABPMEnd_List_2));
            }
        }
        private List<string> _ABPMEnd_List_2 = new List<string>();

        public List<string> ABPMEnd_List_3
        {
            get => _ABPMEnd_List_3;
            set
            {
                if (Equals(ABPMEnd_List_3, value))
                    return;
                _ABPMEnd_List_3 = value;
                OnPropertyChanged(nameof(ABPMEnd_List_3));
            }
        }
        private List<string> _ABPMEnd_List_3 = new List<string>();

        public List<string> ABPMEnd_List_4
        {
            get => _ABPMEnd_List_4;
            set
            {
                if (Equals(ABPMEnd_List_4, value))
                    return;
                _ABPMEnd_List_4 = value;
                OnPropertyChanged(nameof(ABPMEnd_List_4));
            }
        }
        private List<string> _ABPMEnd_List_4 = new List<string>();

        public List<string> ABPMEnd_List_5
        {
            get => _ABPMEnd_List_5;
            set
            {
                if (Equals(ABPMEnd_List_5, value))
                    return;
                _ABPMEnd_List_5 = value;
                OnPropertyChanged(nameof(ABPMEnd_List_5));
            }
        }
        private List<string> _ABPMEnd_List_5 = new List<string>();
        #endregion

        #region Combobox
        /// <summary>
        /// Selected start hour of period 1 as text, or "--" for unset. The field is stored before
        /// ComboboxSelectChanged runs, so that pass reads the new value, and PropertyChanged is
        /// raised only after the pass. An equal value returns early, which also stops a pass from
        /// looping when it writes the same value back.
        /// </summary>
        public string ABPMStart_1
        {
            get => _ABPMStart_1;
            set
            {
                if (string.Equals(_ABPMStart_1, value, StringComparison.Ordinal))
                    return;
                _ABPMStart_1 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMStart_1));
            }
        }
        public string ABPMStart_2
        {
            get => _ABPMStart_2;
            set
            {
                if (string.Equals(_ABPMStart_2, value, StringComparison.Ordinal))
                    return;
                _ABPMStart_2 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMStart_2));
            }
        }
        public string ABPMStart_3
        {
            get => _ABPMStart_3;
            set
            {
                if (string.Equals(_ABPMStart_3, value, StringComparison.Ordinal))
                    return;
                _ABPMStart_3 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMStart_3));
            }
        }
        public string ABPMStart_4
        {
            get => _ABPMStart_4;
            set
            {
                if (string.Equals(_ABPMStart_4, value, StringComparison.Ordinal))
                    return;
                _ABPMStart_4 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMStart_4));
            }
        }
        public string ABPMStart_5
        {
            get => _ABPMStart_5;
            set
            {
                if (string.Equals(_ABPMStart_5, value, StringComparison.Ordinal))
                    return;
                _ABPMStart_5 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMStart_5));
            }
        }
        /// <summary>
        /// End hours use the same store, recompute, notify order as the start setters.
        /// </summary>
        public string ABPMEnd_1
        {
            get => _ABPMEnd_1;
            set
            {
                if (string.Equals(_ABPMEnd_1, value, StringComparison.Ordinal))
                    return;
                _ABPMEnd_1 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMEnd_1));
            }
        }
        public string ABPMEnd_2
        {
            get => _ABPMEnd_2;
            set
            {
                if (string.Equals(_ABPMEnd_2, value, StringComparison.Ordinal))
                    return;
                _ABPMEnd_2 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMEnd_2));
            }
        }
        public string ABPMEnd_3
        {
            get => _ABPMEnd_3;
            set
            {
                if (string.Equals(_ABPMEnd_3, value, StringComparison.Ordinal))
                    return;
                _ABPMEnd_3 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMEnd_3));
            }
        }
        public string ABPMEnd_4
        {
            get => _ABPMEnd_4;
            set
            {
                if (string.Equals(_ABPMEnd_4, value, StringComparison.Ordinal))
                    return;
                _ABPMEnd_4 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMEnd_4));
            }
        }
        public string ABPMEnd_5
        {
            get => _ABPMEnd_5;
            set
            {
                if (string.Equals(_ABPMEnd_5, value, StringComparison.Ordinal))
                    return;
                _ABPMEnd_5 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMEnd_5));
            }
        }
        /// <summary>
        /// Backing fields start null; GetStartValue and GetEndValue treat null like "--" and return
        /// -1.
        /// </summary>
        private string _ABPMStart_1;
        private string _ABPMStart_2;
        private string _ABPMStart_3;
        private string _ABPMStart_4;
        private string _ABPMStart_5;
        private string _ABPMEnd_1;
        private string _ABPMEnd_2;
        private string _ABPMEnd_3;
        private string _ABPMEnd_4;
        private string _ABPMEnd_5;
        #endregion

        #region 間格
        /// <summary>
        /// Interval chosen for period 1 from IntervalList; 0 means unset, which locks the following
        /// row in ComboboxSelectChanged and fails IsEnable_Button_Program.
        /// </summary>
        public int ABPMInt_1
        {
            get => _ABPMInt_1;
            set
            {
                if (_ABPMInt_1 == value)
                    return;
                _ABPMInt_1 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMInt_1));
            }
        }
        public int ABPMInt_2
        {
            get => _ABPMInt_2;
            set
            {
                if (_ABPMInt_2 == value)
                    return;
                _ABPMInt_2 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMInt_2));
            }
        }
        public int ABPMInt_3
        {
            get => _ABPMInt_3;
            set
            {
                if (_ABPMInt_3 == value)
                    return;
                _ABPMInt_3 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMInt_3));
            }
        }
        public int ABPMInt_4
        {
            get => _ABPMInt_4;
            set
            {
                if (_ABPMInt_4 == value)
                    return;
                _ABPMInt_4 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMInt_4));
            }
        }
        /// <summary>
        /// Unlike ABPMInt_1..4, this setter only notifies and does not rerun ComboboxSelectChanged;
        /// no row depends on period 5's interval.
        /// </summary>
        public int ABPMInt_5
        {
            get => _ABPMInt_5;
            set
            {
                if (_ABPMInt_5 == value)
                    return;
                _ABPMInt_5 = value;
                OnPropertyChanged(nameof(ABPMInt_5));
            }
        }
        private int _ABPMInt_1;
        private int _ABPMInt_2;
        private int _ABPMInt_3;
        private int _ABPMInt_4;
        private int _ABPMInt_5;
        #endregion

        #region 週期設定
        /// <summary>
        /// How many leading periods IsEnable_Button_Program checks. The constructor sets it on the
        /// newer generation, and Enable_Test_Checked sets it when a period checkbox is toggled.
        /// </summary>
        public int CheckABPNPeriodNumber
        {
            get => _CheckABPNPeriodNumber;
            set
            {
                if (_CheckABPNPeriodNumber == value)
                    return;
                _CheckABPNPeriodNumber = value;
                OnPropertyChanged("CheckABPNPeriodNumber");
            }
        }
        private int _CheckABPNPeriodNumber = 0;     //檢查設定幾組Schedule

        /// <summary>
        /// True while the schedule wraps round to period 1's start, as computed in
        /// intervalStartEndOption; it makes IsEnable_Button_Program accept the schedule without
        /// checking each period.
        /// </summary>
        public bool Get24Hours
        {
            get => _Get24Hours;
            set
            {
                if (_Get24Hours == value)
                    return;
                _Get24Hours = value;
                OnPropertyChanged(nameof(Get24Hours));
            }
        }
        private bool _Get24Hours = false;
        #endregion


        /// <summary>
        /// Handles a numbered period checkbox whose Content is the period number, e.g. "3".
        /// Checking period N sets the active count to N and enables its row. Unchecking sets the
        /// count to N-1, resets the hours of periods N through 5 to "--", and disables row N;
        /// unchecking "3" therefore leaves 2 active and clears periods 3, 4 and 5.
        /// </summary>
        private void Enable_Test_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox
                Temo = sender as CheckBox;
            int hey = StringToInt(Temo.Content.ToString());
            if (Temo.IsChecked == true)
            {
                CheckABPNPeriodNumber = hey;
                CheckBoxExchanged_RowIEmentEnable(hey);
            }
            else if (Temo.IsChecked == false)
            {
                int s = int.Parse(Temo.Content.ToString()) - 1;
                CheckABPNPeriodNumber = s;
                // Each SetStart and SetEnd here runs a full ComboboxSelectChanged pass, because
                // StopEvent is false outside that method.
                for (int ii = hey; ii < 6; ii++)
                {
                    SetStart(ii, "--");
                    SetEnd(ii, "--");
                }
                CheckBoxExchanged_RowIEmentDisable(hey);
            }
        }

        /// <summary>
        /// Checking period 2 gives it CBP availability only with the global entitlement, unlocks
        /// the period 3 checkbox, then recalculates all rows.
        /// </summary>
        private void Enable_CheckBox02_Checked(object sender, RoutedEventArgs e)
        {
            //有付費
            if (PayForCBPOption.Equals(true))
            {
                PayForCBPOption02 = true;
            }
            else
            {
                PayForCBPOption02 = false;
            }

            Enable_CheckBox03.IsEnabled = true;
            if (StopEvent.Equals(false))
                ComboboxSelectChanged();
        }

        /// <summary>
        /// Same as period 2, one row further: period 3's CBP follows the entitlement and the period
        /// 4 checkbox is unlocked.
        /// </summary>
        private void Enable_CheckBox03_Checked(object sender, RoutedEventArgs e)
        {
            //有付費
            if (PayForCBPOption.Equals(true))
            {
                PayForCBPOption03 = true;
            }
            else
            {
                PayForCBPOption03 = false;
            }

            Enable_CheckBox04.IsEnabled = true;
            if (StopEvent.Equals(false))
                ComboboxSelectChanged();
        }

        /// <summary>
        /// Same again for period 4, unlocking the period 5 checkbox.
        /// </summary>
        private void Enable_CheckBox04_Checked(object sender, RoutedEventArgs e)
        {
            //有付費
            if (PayForCBPOption.Equals(true))
            {
                PayForCBPOption04 = true;
            }
            else
            {
                PayForCBPOption04 = false;
            }

            Enable_CheckBox05.IsEnabled = true;
            if (StopEvent.Equals(false))
                ComboboxSelectChanged();
        }

        /// <summary>
        /// Period 5 has no following checkbox, so it re-enables its own before recalculating.
        /// </summary>
        private void Enable_CheckBox05_Checked(object sender, RoutedEventArgs e)
        {
            //有付費
            if (PayForCBPOption.Equals(true))
            {
                PayForCBPOption05 = true;
            }
            else
            {
                PayForCBPOption05 = false;
            }

            Enable_CheckBox05.IsEnabled = true;
            if (StopEvent.Equals(false))
                ComboboxSelectChanged();
        }


        /// <summary>
        /// Unchecking period 5 runs RowIEmentDisable(4), which disables period 5's own combos and
        /// checkbox, then re-enables the checkbox unless period 4 already ends at period 1's start.
        /// </summary>
        private void Enable_CheckBox05_Unchecked(object sender, RoutedEventArgs e)
        {
            RowIEmentDisable(4);

            if (Have24Already.Equals(false))
            {
                Enable_CheckBox05.IsEnabled = true;
            }

            //有付費
            if (PayForCBPOption.Equals(true))
            {
                // Without the entitlement the availability flag is already false, so it is cleared
                // only when CBP is paid for.
                PayForCBPOption05 = false;
            }
        }

        /// <summary>
        /// Like the period 5 handler, this calls RowIEmentDisable(4), which acts on the period-5
        /// controls.
        /// </summary>
        private void Enable_CheckBox04_Unchecked(object sender, RoutedEventArgs e)
        {
            RowIEmentDisable(4);

            //有付費
            if (PayForCBPOption.Equals(true))
            {
                PayForCBPOption04 = false;
            }
        }

        /// <summary>
        /// Disables period 4's row via RowIEmentDisable(3) and also locks period 3's own interval
        /// combo.
        /// </summary>
        private void Enable_CheckBox03_Unchecked(object sender, RoutedEventArgs e)
        {
            RowIEmentDisable(3);
            Combobox_Period03_Interval_Time.IsEnabled = false;

            //有付費
            if (PayForCBPOption.Equals(true))
            {
                PayForCBPOption03 = false;
            }
        }

        /// <summary>
        /// Disables period 3's row via RowIEmentDisable(2).
        /// </summary>
        private void Enable_CheckBox02_Unchecked(object sender, RoutedEventArgs e)
        {
            RowIEmentDisable(2);

            //有付費
            if (PayForCBPOption.Equals(true))
            {
                PayForCBPOption02 = false;
            }
        }

        #region 原本的Radio button事件
        /// <summary>
        /// Auto pressure locks the pressure combo and resets Manual_Value to "0", the value the
        /// save path also sends for Auto.
        /// </summary>
        private void AutoRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PressureCombox.IsEnabled = false;
            Manual_Value = Convert.ToString(0);
            RadioButton_Auto = true;
        }

        /// <summary>
        /// Manual pressure unlocks the combo and, when coming from Auto's "0", preselects 240 so a
        /// nonzero value is sent.
        /// </summary>
        private void ManualRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PressureCombox.IsEnabled = true;
            RadioButton_Auto = false;
            if (Manual_Value.Equals("0"))
            {
                Manual_Value = Convert.ToString(240);
            }
        }

        /// <summary>
        /// While Manual is chosen, an empty selection in the pressure combo falls back to index 3;
        /// in Auto mode an empty selection stays empty.
        /// </summary>
        private void PressureCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox CB = (ComboBox)sender;

            if (RadioButton_Manual.Equals(true))
            {
                if (PressureCombox.SelectedIndex.Equals(-1))
                {
                    PressureCombox.SelectedIndex = 3;
                }
            }
            else if (RadioButton_Auto.Equals(true))
            {
                if (PressureCombox.SelectedIndex.Equals(-1))
                {
                    PressureCombox.SelectedIndex = -1;
                }
            }
        }
        #endregion

        #region O3-2G util
        /// <summary>
        /// Period 1's enabled flag. Changing it doesn't rerun ComboboxSelectChanged, and the save
        /// path writes period 1 as enabled regardless.
        /// </summary>
        public bool ABPMPeriod1
        {
            get => _ABPMPeriod1;
            set
            {
                if (_ABPMPeriod1 == value)
                    return;
                _ABPMPeriod1 = value;
                OnPropertyChanged(nameof(ABPMPeriod1));
            }
        }
        /// <summary>
        /// The enabled flags for periods 2-4 rerun ComboboxSelectChanged, because an unchecked
        /// period locks the row after it; ABPMPeriod5 only notifies.
        /// </summary>
        public bool ABPMPeriod2
        {
            get => _ABPMPeriod2;
            set
            {
                if (_ABPMPeriod2 == value)
                    return;
                _ABPMPeriod2 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMPeriod2));
            }
        }
        public bool ABPMPeriod3
        {
            get => _ABPMPeriod3;
            set
            {
                if (_ABPMPeriod3 == value)
                    return;
                _ABPMPeriod3 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMPeriod3));
            }
        }
        public bool ABPMPeriod4
        {
            get => _ABPMPeriod4;
            set
            {
                if (_ABPMPeriod4 == value)
                    return;
                _ABPMPeriod4 = value;
                if (StopEvent.Equals(false))
                    ComboboxSelectChanged();
                OnPropertyChanged(nameof(ABPMPeriod4));
            }
        }
        public bool ABPMPeriod5
        {
            get => _ABPMPeriod5;
            set
            {
                if (_ABPMPeriod5 == value)
                    return;
                _ABPMPeriod5 = value;
                OnPropertyChanged(nameof(ABPMPeriod5));
            }
        }

        /// <summary>
        /// Silent flags hold the opposite of the device's silent field (newer generation) or
        /// reminder field (older) and are negated again on save.
        /// </summary>
        public bool ABPMSilent01
        {
            get => _ABPMSilent01;
            set
            {
                if (_ABPMSilent01 == value)
                    return;
                _ABPMSilent01 = value;
                OnPropertyChanged(nameof(ABPMSilent01));
            }
        }
        public bool ABPMSilent02
        {
            get => _ABPMSilent02;
            set
            {
                if (_ABPMSilent02 == value)
                    return;
                _ABPMSilent02 = value;
                OnPropertyChanged(nameof(ABPMSilent02));
            }
        }
        public bool ABPMSilent03
        {
            get => _ABPMSilent03;
            set
            {
                if (_ABPMSilent03 == value)
                    return;
                _ABPMSilent03 = value;
                OnPropertyChanged(nameof(ABPMSilent03));
            }
        }
        public bool ABPMSilent04
        {
            get => _ABPMSilent04;
            set
            {
                if (_ABPMSilent04 == value)
                    return;
                _ABPMSilent04 = value;
                OnPropertyChanged(nameof(ABPMSilent04));
            }
        }
        public bool ABPMSilent05
        {
            get => _ABPMSilent05;
            set
            {
                if (_ABPMSilent05 == value)
                    return;
                _ABPMSilent05 = value;
                OnPropertyChanged(nameof(ABPMSilent05));
            }
        }

        /// <summary>
        /// CBP selections hold the opposite of CBP_meas_off and are negated again on save;
        /// RowIEmentDisable clears them when a row is disabled while CBP is paid for.
        /// </summary>
        public bool ABPM_CBP01
        {
            get => _ABPM_CBP01;
            set
            {
                if (_ABPM_CBP01 == value)
                    return;
                _ABPM_CBP01 = value;
                OnPropertyChanged(nameof(ABPM_CBP01));
            }
        }
        public bool ABPM_CBP02
        {
            get => _ABPM_CBP02;
            set
            {
                if (_ABPM_CBP02 == value)
                    return;
                _ABPM_CBP02 = value;
                OnPropertyChanged(nameof(ABPM_CBP02));
            }
        }

        public bool ABPM_CBP03
        {
            get => _ABPM_CBP03;
            set
            {
                if (_ABPM_CBP03 == value)
                    return;
                _ABPM_CBP03 = value;
                OnPropertyChanged(nameof(ABPM_CBP03));
            }
        }
        public bool ABPM_CBP04
        {
            get => _ABPM_CBP04;
            set
            {
                if (_ABPM_CBP04 == value)
                    return;
                _ABPM_CBP04 = value;
                OnPropertyChanged(nameof(ABPM_CBP04));
            }
        }
        public bool ABPM_CBP05
        {
            get => _ABPM_CBP05;
            set
            {
                if (_ABPM_CBP05 == value)
                    return;
                _ABPM_CBP05 = value;
                OnPropertyChanged(nameof(ABPM_CBP05));
            }
        }
        /// <summary>
        /// Auto and Manual are separate flags. The constructor sets both, while the radio handlers
        /// set only RadioButton_Auto, which is the flag the save path tests.
        /// </summary>
        public bool RadioButton_Auto
        {
            get => _RadioButton_Auto;
            set
            {
                if (_RadioButton_Auto == value)
                    return;
                _RadioButton_Auto = value;
                OnPropertyChanged(nameof(RadioButton_Auto));
            }
        }
        public bool RadioButton_Manual
        {
            get => _RadioButton_Manual;
            set
            {
                if (_RadioButton_Manual == value)
                    return;
                _RadioButton_Manual = value;
                OnPropertyChanged(nameof(RadioButton_Manual));
            }
        }
        /// <summary>
        /// Pressure as text; "0" goes with Auto, and with Manual chosen the value is parsed with
        /// Convert.ToInt32 on save.
        /// </summary>
        public string Manual_Value
        {
            get => _Manual_Value;
            set
            {
                if (string.Equals(_Manual_Value, value, StringComparison.Ordinal))
                    return;
                _Manual_Value = value;
                OnPropertyChanged(nameof(Manual_Value));
            }
        }

        /// <summary>
        /// The UI sense is "hide"; the value is copied as-is to SW_checkhide and negated into
        /// show_ABPM_data.
        /// </summary>
        public bool CheckBox_HideBP
        {
            get => _CheckBox_HideBP;
            set
            {
                if (_CheckBox_HideBP == value)
                    return;
                _CheckBox_HideBP = value;
                OnPropertyChanged(nameof(CheckBox_HideBP));
            }
        }

        /// <summary>
        /// Set false for the older generation; the newer generation's path doesn't assign it.
        /// </summary>
        public bool HaveCBP
        {
            get => _HaveCBP;
            set
            {
                if (_HaveCBP == value)
                    return;
                _HaveCBP = value;
                OnPropertyChanged(nameof(HaveCBP));
            }
        }

        /// <summary>
        /// Global CBP entitlement: ConnectionHelper.CBP on the newer generation, false on the
        /// older. Every per-period availability flag is gated by it.
        /// </summary>
        public bool PayForCBPOption
        {
            get => _PayForCBPOption;
            set
            {
                if (_PayForCBPOption == value)
                    return;
                _PayForCBPOption = value;
                OnPropertyChanged(nameof(PayForCBPOption));
            }
        }

        /// <summary>
        /// Per-period CBP availability, stored in fields named _ABPM_Enable_CBPxx. Each is set true
        /// only when PayForCBPOption is true, and is cleared whenever its row is disabled.
        /// </summary>
        public bool PayForCBPOption01
        {
            get => _ABPM_Enable_CBP01;
            set
            {
                if (_ABPM_Enable_CBP01 == value)
                    return;
                _ABPM_Enable_CBP01 = value;
                OnPropertyChanged(nameof(PayForCBPOption01));
            }
        }
        public bool PayForCBPOption02
        {
            get => _ABPM_Enable_CBP02;
            set
            {
                if (_ABPM_Enable_CBP02 == value)
                    return;
                _ABPM_Enable_CBP02 = value;
                OnPropertyChanged(nameof(PayForCBPOption02));
            }
        }

        public bool PayForCBPOption03
        {
            get => _ABPM_Enable_CBP03;
            set
            {
                if (_ABPM_Enable_CBP03 == value)
                    return;
                _ABPM_Enable_CBP03 = value;
                OnPropertyChanged(nameof(PayForCBPOption03));
            }
        }
        public bool PayForCBPOption04
        {
            get => _ABPM_Enable_CBP04;
            set
            {
                if (_ABPM_Enable_CBP04 == value)
                    return;
                _ABPM_Enable_CBP04 = value;
                OnPropertyChanged(nameof(PayForCBPOption04));
            }
        }
        public bool PayForCBPOption05
        {
            get => _ABPM_Enable_CBP05;
            set
            {
                if (_ABPM_Enable_CBP05 == value)
                    return;
                _ABPM_Enable_CBP05 = value;
                OnPropertyChanged(nameof(PayForCBPOption05));
            }
        }

        private bool _ABPMPeriod1;
        private bool _ABPMPeriod2;
        private bool _ABPMPeriod3;
        private bool _ABPMPeriod4;
        private bool _ABPMPeriod5;
        private bool _ABPMSilent01;
        private bool _ABPMSilent02;
        private bool _ABPMSilent03;
        private bool _ABPMSilent04;
        private bool _ABPMSilent05;
        private bool _ABPM_CBP01;
        private bool _ABPM_CBP02;
        private bool _ABPM_CBP03;
        private bool _ABPM_CBP04;
        private bool _ABPM_CBP05;
        private bool _ABPM_Enable_CBP01;
        private bool _ABPM_Enable_CBP02;
        private bool _ABPM_Enable_CBP03;
        private bool _ABPM_Enable_CBP04;
        private bool _ABPM_Enable_CBP05;

        /// <summary>
        /// Hidden from the debugger's variable windows; the public property shows the same value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _RadioButton_Auto;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _RadioButton_Manual;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Manual_Value;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _CheckBox_HideBP = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _HaveCBP = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _PayForCBPOption = false;
        #endregion



        /// <summary>
        /// Raised by every property setter; the XAML bindings listen to it through DataContext =
        /// this.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// All callers pass nameof(...) or a literal, so the CallerMemberName default is not relied
        /// on.
        /// </summary>
        internal virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region 按下評估時，反韓
        /// <summary>
        /// Recomputes one period's start and end choices from the previous period and period 1's
        /// start. Over24oClock carries in whether the previous period ended exactly at period 1's
        /// start and carries out the same fact for this period, which ComboboxSelectChanged uses to
        /// lock the next row. Get24Hours is set true whenever the wrap-around path is taken.
        /// </summary>
        private void intervalStartEndOption(int index, ref bool Over24oClock)
        {
            #region 基礎參數識別
            // All values come from GetStartValue and GetEndValue, so -1 marks an unset hour; for
            // index 1 the previous period is index 0, which always yields -1.
            int StartValue = GetStartValue(index);
            int lastEnd;
            int lastStart = GetStartValue(index - 1);
            int lastEndValue = GetEndValue(index - 1);
            int Start1ncrease = GetStartValue(1);
            // A previous end later than this start means the schedule crossed midnight, e.g.
            // period 2 ends at 23 and period 3 starts at 2; the wrap flags are then set. Both
            // hours must be set (not -1).
            if (StartValue != -1 && lastEndValue != -1 && lastEndValue > StartValue)
            {
                Over24oClock = true;
                Get24Hours = true;
            }
            #endregion

            // Period 1's start list is never rebuilt here; a later period may only start where the
            // previous one ended.
            if (index > 1)
            {
                List<string> StartvalueList = new List<string>(24) { "--" };
                // With no previous end the period can't start, so its only choice is "--".
                if (GetEnd(index - 1) == null || GetEnd(index - 1) == "--")
                {
                    SetStartList(index, StartvalueList);
                    SetStart(index, "--");
                }
                else
                {
                    if (Over24oClock)
                    {
                        // Wrapped case: choices run from the previous end to 23, then from 0 up to
                        // one hour before period 1's start. Otherwise only the hours from the
                        // previous end up to period 1's start are offered.
                        if (StartValue != -1 && lastEndValue != -1 && lastStart != -1 && lastEndValue > StartValue && lastStart < lastEndValue)
                        {
                            for (int k = lastEndValue; k <= 23; k++) StartvalueList.Add(k.ToString());
                            for (int k = 0; k < GetStartValue(1); k++)
                            {
                                StartvalueList.Add(k.ToString());
                            }
                        }
                        else
                        {
                            for (int k = GetEndValue(index - 1); k < GetStartValue(1); k++) StartvalueList.Add(k.ToString());
                        }
                        // Each branch writes Get24Hours, so the latest assignment within a pass is
                        // the value IsEnable_Button_Program later sees.
                        Get24Hours = true;
                    }
                    else
                    {
                        // Not wrapped yet: if the previous end lies after period 1's start, the
                        // choices continue past midnight. Example: period 1 starts at 7 and ends
                        // at 12 → period 2 may start at "--", 12..23, 0..6. If the previous end is
                        // at or before period 1's start, e.g. 3, only 3..6 remain.
                        if (GetEndValue(index - 1) > GetStartValue(1))
                        {
                            for (int k = GetEndValue(index - 1); k <= 23; k++)
                            {
                                StartvalueList.Add(k.ToString());
                            }
                            for (int k = 0; k < GetStartValue(1); k++)
                            {
                                StartvalueList.Add(k.ToString());
                            }
                        }
                        else
                        {
                            for (int k = GetEndValue(index - 1); k < GetStartValue(1); k++)
                            {
                                StartvalueList.Add(k.ToString());
                            }
                        }
                        Get24Hours = false;
                    }

                    SetStartList(index, StartvalueList);
                    // An existing selection is kept even if it is no longer in the new list; only
                    // a null start becomes "--".
                    if (GetStart(index) == null) SetStart(index, "--");
                }
            }

            // An unset start leaves the end with "--" as its only choice.
            if (GetStart(index).Equals("--") || GetStart(index) == null)
            {
                SetEndList(index, new List<string> { "--" });
                SetEnd(index, "--");
            }
            else
            {
                //先進行清除
                GetEndList(index).Clear();
                // The old end list has just been cleared in place and is now replaced by a fresh
                // list that always begins with "--", so the binding receives a new instance.
                List<string> EndvalueList = new List<string>(24) { "--" };
                if (Over24oClock)
                {
                    if (index == 1)
                    {
                        if (GetStartValue(index) >= GetStartValue(1))
                        {
                            for (int k = GetStartValue(index) + 1; k <= 23; k++)
                            {
                                EndvalueList.Add(k.ToString());
                            }
                            for (int k = GetEndValue(index); k < GetStartValue(1); k++)
                            {
                                EndvalueList.Add(k.ToString());
                            }
                        }
                    }
                    else
                    {
                        // For later periods of a wrapped schedule, the end can reach but not pass
                        // period 1's start. Example: period 1 starts at 7 and this period starts
                        // at 4 → "--", 5, 6, 7.
                        for (int k = GetStartValue(index) + 1; k <= GetStartValue(1); k++) EndvalueList.Add(k.ToString());
                    }

                    Get24Hours = true;
                }
                else
                {
                    // Period 1 may end at any hour except its own start, wrapping past midnight:
                    // start 7 gives "--", 8..23, 0..6. The k == 24 test stops before 24 is added.
                    if (index == 1)
                    {
                        for (int k = GetStartValue(1) + 1; k <= 24; k++)
                        {
                            if (k == 24)
                            {
                                break;
                            }
                            else
                            {
                                EndvalueList.Add(k.ToString());
                                Console.WriteLine("SetEndList <= 23--" + k.ToString());
                            }
                        }
                        for (int k = 0; k < GetStartValue(1); k++)
                        {
                            EndvalueList.Add(k.ToString());
                            Console.WriteLine("SetEndList <= (1)--" + k.ToString());
                        }
                    }
                    else
                    {
                        // A later period starting after period 1's start may end past midnight, up
                        // to and including period 1's start. Example: period 1 at 7, period 2
                        // starting at 12 → "--", 13..23, 0..7; starting at 23 adds no hours before
                        // midnight, giving "--", 0..7.
                        if (GetStartValue(index) > GetStartValue(1))
                        {
                            for (int k = GetStartValue(index) + 1; k < 24; k++)
                            {
                                if (GetStartValue(index) == 23)
                                {
                                    break;
                                }
                                else
                                {
                                    EndvalueList.Add(k.ToString());
                                }
                            }
                            for (int k = 0; k <= GetStartValue(1); k++)
                            {
                                EndvalueList.Add(k.ToString());
                            }
                        }
                        else
                        {
                            // Starting at or before period 1's start, the end runs up to period
                            // 1's start: a start of 3 with period 1 at 7 gives "--", 4..7.
                            for (int k = GetStartValue(index) + 1; k <= GetStartValue(1); k++)
                            {
                                EndvalueList.Add(k.ToString());
                            }
                        }
                    }

                    Get24Hours = false;
                }

                SetEndList(index, EndvalueList);
                // As with the start, an existing end is kept; a null end becomes "--".
                if (GetEnd(index) == null || GetEnd(index) == "--") SetEnd(index, "--");
            }

            #region 判斷有無超過24小時
            // The outgoing flag is recomputed from scratch. It is true only when this period's end
            // equals period 1's start, e.g. period 3 ending at 7 when period 1 starts at 7,
            // meaning the schedule has come full circle.
            StartValue = GetStartValue(index);
            lastEnd = GetEndValue(index);
            Start1ncrease = GetStartValue(1);
            if (StartValue != -1 && lastEnd != -1 && lastEnd == Start1ncrease) //結束的數字和第一組的開始值一樣
            {
                Over24oClock = true;
            }
            else
            {
                Over24oClock = false;
            }
            #endregion
        }

        /// <summary>
        /// Recalculates all five rows after any schedule change. It raises StopEvent so the setters
        /// it triggers don't re-enter, then walks periods 1 to 5 in order, passing the full-circle
        /// flag from each period to the next. After each of periods 1-4 it enables or disables the
        /// row that follows.
        /// </summary>
        private void ComboboxSelectChanged()
        {
            StopEvent = true;
            bool ToO24pClock = false;
            intervalStartEndOption(1, ref ToO24pClock);
            // Row 2 is locked when period 1 has no end, no interval, or already comes full circle;
            // period 1's start can't be "--".
            if (ABPMEnd_1 == "--" || ABPMInt_1 == 0 || ToO24pClock.Equals(true))
            {
                RowIEmentDisable(1);
            }
            else
            {
                RowIEmentEnable(1);
            }

            intervalStartEndOption(2, ref ToO24pClock);
            // Periods 2-4 also lock the next row when their start is unset or their checkbox is
            // unchecked.
            if (ABPMStart_2 == "--" || ABPMEnd_2 == "--" || ABPMPeriod2 == false || ABPMInt_2 == 0 || ToO24pClock.Equals(true))
            {
                RowIEmentDisable(2);
            }
            else
            {
                RowIEmentEnable(2);
            }

            intervalStartEndOption(3, ref ToO24pClock);
            if (ABPMStart_3 == "--" || ABPMEnd_3 == "--" || ABPMPeriod3 == false || ABPMInt_3 == 0 || ToO24pClock.Equals(true))
            {
                RowIEmentDisable(3);
            }
            else
            {
                RowIEmentEnable(3);
            }

            intervalStartEndOption(4, ref ToO24pClock);
            if (ABPMStart_4 == "--" || ABPMEnd_4 == "--" || ABPMPeriod4 == false || ABPMInt_4 == 0 || ToO24pClock.Equals(true))
            {
                RowIEmentDisable(4);

                if (ToO24pClock.Equals(true)) //如果滿24小時，就要特別處理
                {
                    // Remembered for Enable_CheckBox05_Unchecked, which then keeps the period-5
                    // checkbox locked.
                    Have24Already = true;
                }
                else
                {
                    Have24Already = false;
                }
            }
            else
            {
                Have24Already = false;
                RowIEmentEnable(4);
            }

            // Period 5 gets its lists rebuilt but has no following row to toggle.
            intervalStartEndOption(5, ref ToO24pClock);
            // Lets setter changes start passes again.
            StopEvent = false;
        }

        #region 上方程式碼用到的部分
        /// <summary>
        /// Numeric start hour of a period: -1 when the hour is unset ("--" or null) or the index is
        /// outside 1-5, otherwise int.Parse of the text.
        /// </summary>
        private int GetStartValue(int index)
        {
            if (GetStart(index) == null || GetStart(index) == "--")
                return -1;

            return int.Parse(GetStart(index));
        }
        /// <summary>
        /// Maps a period number 1-5 to its start property; any other index, including 0 used for
        /// "the period before period 1", returns null.
        /// </summary>
        private string GetStart(int index)
        {
            switch (index)
            {
                case 1:
                    return ABPMStart_1;

                case 2:
                    return ABPMStart_2;

                case 3:
                    return ABPMStart_3;

                case 4:
                    return ABPMStart_4;

                case 5:
                    return ABPMStart_5;

                default:
                    return null;
            }
        }
        /// <summary>
        /// Writes through the property setter, so the value notifies and, outside a
        /// ComboboxSelectChanged pass, starts a new pass; other indexes are ignored.
        /// </summary>
        private void SetStart(int index, string value)
        {
            switch (index)
            {
                case 1:
                    ABPMStart_1 = value;
                    break;
                case 2:
                    ABPMStart_2 = value;
                    break;
                case 3:
                    ABPMStart_3 = value;
                    break;
                case 4:
                    ABPMStart_4 = value;
                    break;
                case 5:
                    ABPMStart_5 = value;
                    break;
            }
        }

        /// <summary>
        /// End counterpart of GetStart, returning null for indexes outside 1-5.
        /// </summary>
        private string GetEnd(int index)
        {
            switch (index)
            {
                case 1:
                    return ABPMEnd_1;

                case 2:
                    return ABPMEnd_2;

                case 3:
                    return ABPMEnd_3;

                case 4:
                    return ABPMEnd_4;

                case 5:
                    return ABPMEnd_5;

                default:
                    return null;
            }
        }
        private void SetEnd(int index, string value)
        {
            switch (index)
            {
                case 1:
                    ABPMEnd_1 = value;
                    break;
                case 2:
                    ABPMEnd_2 = value;
                    break;
                case 3:
                    ABPMEnd_3 = value;
                    break;
                case 4:
                    ABPMEnd_4 = value;
                    break;
                case 5:
                    ABPMEnd_5 = value;
                    break;
            }
        }

        /// <summary>
        /// Copies the list before assigning, so the caller's list is never shared with the binding
        /// and the setter always sees a new instance.
        /// </summary>
        private void SetStartList(int index, List<string> value)
        {
            switch (index)
            {
                case 1:
                    ABPMStart_List_1 = new List<string>(value);
                    break;
                case 2:
                    ABPMStart_List_2 = new List<string>(value);
                    break;
                case 3:
                    ABPMStart_List_3 = new List<string>(value);
                    break;
                case 4:
                    ABPMStart_List_4 = new List<string>(value);
                    break;
                case 5:
                    ABPMStart_List_5 = new List<string>(value);
                    break;
            }
        }

        /// <summary>
        /// Numeric end hour, or -1 when unset or when the index is outside 1-5.
        /// </summary>
        private int GetEndValue(int index)
        {
            if (GetEnd(index) == null || GetEnd(index) == "--")
                return -1;

            return int.Parse(GetEnd(index));
        }
        /// <summary>
        /// Returns the live bound list, not a copy; intervalStartEndOption clears it in place
        /// before replacing it.
        /// </summary>
        private List<string> GetEndList(int index)
        {
            switch (index)
            {
                case 1:
                    return ABPMEnd_List_1;

                case 2:
                    return ABPMEnd_List_2;

                case 3:
                    return ABPMEnd_List_3;

                case 4:
                    return ABPMEnd_List_4;

                case 5:
                    return ABPMEnd_List_5;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Same copy-then-assign rule as SetStartList.
        /// </summary>
        private void SetEndList(int index, List<string> value)
        {
            switch (index)
            {
                case 1:
                    ABPMEnd_List_1 = new List<string>(value);
                    break;
                case 2:
                    ABPMEnd_List_2 = new List<string>(value);
                    break;
                case 3:
                    ABPMEnd_List_3 = new List<string>(value);
                    break;
                case 4:
                    ABPMEnd_List_4 = new List<string>(value);
                    break;
                case 5:
                    ABPMEnd_List_5 = new List<string>(value);
                    break;
            }
        }


        /// <summary>
        /// Locks the row after the given period: index 1 locks period 2's controls, and so on up to
        /// 4 for period 5. It also unchecks that period and its silent flag, removes its CBP
        /// availability and, when CBP is paid for, its CBP selection. The period's hours are left
        /// as they are.
        /// </summary>
        private void RowIEmentDisable(int disableindex)
        {
            switch (disableindex)
            {
                case 1:
                    Combobox_Period_02_Start.IsEnabled = false;
                    Combobox_Period_02_End.IsEnabled = false;
                    Combobox_Period02_Interval_Time.IsEnabled = false;
                    Enable_CheckBox02.IsEnabled = false;
                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption02 = false;
                        ABPM_CBP02 = false;
                    }
                    else
                    {
                        PayForCBPOption02 = false;
                    }
                    ABPMPeriod2 = false;
                    ABPMSilent02 = false;
                    break;

                case 2:
                    Combobox_Period_03_Start.IsEnabled = false;
                    Combobox_Period_03_End.IsEnabled = false;
                    Combobox_Period03_Interval_Time.IsEnabled = false;
                    Enable_CheckBox03.IsEnabled = false;
                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption03 = false;
                        ABPM_CBP03 = false;
                    }
                    else
                    {
                        PayForCBPOption03 = false;
                    }
                    ABPMPeriod3 = false;
                    ABPMSilent03 = false;
                    break;

                case 3:
                    Combobox_Period_04_Start.IsEnabled = false;
                    Combobox_Period_04_End.IsEnabled = false;
                    Combobox_Period04_Interval_Time.IsEnabled = false;
                    Enable_CheckBox04.IsEnabled = false;
                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption04 = false;
                        ABPM_CBP04 = false;
                    }
                    else
                    {
                        PayForCBPOption04 = false;
                    }
                    ABPMPeriod4 = false;
                    ABPMSilent04 = false;
                    break;

                case 4:
                    Combobox_Period_05_Start.IsEnabled = false;
                    Combobox_Period_05_End.IsEnabled = false;
                    Combobox_Period05_Interval_Time.IsEnabled = false;
                    Enable_CheckBox05.IsEnabled = false;
                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption05 = false;
                        ABPM_CBP05 = false;
                    }
                    else
                    {
                        PayForCBPOption05 = false;
                    }
                    ABPMPeriod5 = false;
                    ABPMSilent05 = false;
                    break;
            }
        }
        /// <summary>
        /// Unlocks the controls of the row after the given period; it doesn't restore the period,
        /// silent or CBP flags that RowIEmentDisable cleared.
        /// </summary>
        private void RowIEmentEnable(int enableindex)
        {
            switch (enableindex)
            {
                case 1:
                    Combobox_Period_02_Start.IsEnabled = true;
                    Combobox_Period_02_End.IsEnabled = true;
                    Combobox_Period02_Interval_Time.IsEnabled = true;
                    Enable_CheckBox02.IsEnabled = true;
                    break;

                case 2:
                    Combobox_Period_03_Start.IsEnabled = true;
                    Combobox_Period_03_End.IsEnabled = true;
                    Combobox_Period03_Interval_Time.IsEnabled = true;
                    Enable_CheckBox03.IsEnabled = true;
                    break;

                case 3:
                    Combobox_Period_04_Start.IsEnabled = true;
                    Combobox_Period_04_End.IsEnabled = true;
                    Combobox_Period04_Interval_Time.IsEnabled = true;
                    Enable_CheckBox04.IsEnabled = true;
                    break;

                case 4:
                    Combobox_Period_05_Start.IsEnabled = true;
                    Combobox_Period_05_End.IsEnabled = true;
                    Combobox_Period05_Interval_Time.IsEnabled = true;
                    Enable_CheckBox05.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Checkbox-driven variant that acts on the numbered period itself (2-5) rather than on the
        /// next one. For periods 2 and 3 the period's own checkbox stays enabled; for 4 and 5 it is
        /// disabled as well.
        /// </summary>
        private void CheckBoxExchanged_RowIEmentDisable(int disableindex)
        {
            switch (disableindex)
            {
                case 2:
                    Combobox_Period_02_Start.IsEnabled = false;
                    Combobox_Period_02_End.IsEnabled = false;
                    Combobox_Period02_Interval_Time.IsEnabled = false;
                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption02 = false;
                        ABPM_CBP02 = false;
                    }
                    else
                    {
                        PayForCBPOption02 = false;
                    }
                    ABPMPeriod2 = false;
                    ABPMSilent02 = false;
                    break;

                case 3:
                    Combobox_Period_03_Start.IsEnabled = false;
                    Combobox_Period_03_End.IsEnabled = false;
                    Combobox_Period03_Interval_Time.IsEnabled = false;
                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption03 = false;
                        ABPM_CBP03 = false;
                    }
                    else
                    {
                        PayForCBPOption03 = false;
                    }
                    ABPMPeriod3 = false;
                    ABPMSilent03 = false;
                    break;

                case 4:
                    Combobox_Period_04_Start.IsEnabled = false;
                    Combobox_Period_04_End.IsEnabled = false;
                    Combobox_Period04_Interval_Time.IsEnabled = false;
                    Enable_CheckBox04.IsEnabled = false;
                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption04 = false;
                        ABPM_CBP04 = false;
                    }
                    else
                    {
                        PayForCBPOption04 = false;
                    }
                    ABPMPeriod4 = false;
                    ABPMSilent04 = false;
                    break;

                case 5:
                    Combobox_Period_05_Start.IsEnabled = false;
                    Combobox_Period_05_End.IsEnabled = false;
                    Combobox_Period05_Interval_Time.IsEnabled = false;
                    Enable_CheckBox05.IsEnabled = false;
                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption05 = false;
                        ABPM_CBP05 = false;
                    }
                    else
                    {
                        PayForCBPOption05 = false;
                    }
                    ABPMPeriod5 = false;
                    ABPMSilent05 = false;
                    break;
            }
        }
        /// <summary>
        /// Unlocks the numbered period's own controls and checkbox; when CBP is paid for, it also
        /// marks the period's CBP option available.
        /// </summary>
        private void CheckBoxExchanged_RowIEmentEnable(int enableindex)
        {
            switch (enableindex)
            {
                case 2:
                    Combobox_Period_02_Start.IsEnabled = true;
                    Combobox_Period_02_End.IsEnabled = true;
                    Combobox_Period02_Interval_Time.IsEnabled = true;
                    Enable_CheckBox02.IsEnabled = true;

                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption02 = true;
                    }
                    else
                    {
                        PayForCBPOption03 = false;
                    }

                    break;

                case 3:
                    Combobox_Period_03_Start.IsEnabled = true;
                    Combobox_Period_03_End.IsEnabled = true;
                    Combobox_Period03_Interval_Time.IsEnabled = true;
                    Enable_CheckBox03.IsEnabled = true;

                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption03 = true;
                    }
                    else
                    {
                        PayForCBPOption03 = false;
                    }
                    break;

                case 4:
                    Combobox_Period_04_Start.IsEnabled = true;
                    Combobox_Period_04_End.IsEnabled = true;
                    Combobox_Period04_Interval_Time.IsEnabled = true;
                    Enable_CheckBox04.IsEnabled = true;

                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption04 = true;
                    }
                    else
                    {
                        PayForCBPOption04 = false;
                    }
                    break;

                case 5:
                    Combobox_Period_05_Start.IsEnabled = true;
                    Combobox_Period_05_End.IsEnabled = true;
                    Combobox_Period05_Interval_Time.IsEnabled = true;
                    Enable_CheckBox05.IsEnabled = true;

                    if (PayForCBPOption.Equals(true))
                    {
                        PayForCBPOption05 = true;
                    }
                    else
                    {
                        PayForCBPOption05 = false;
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Keeps every interval combo on a listed value. When the selection matches no entry
        /// (SelectedIndex -1) it falls back to index 1, the second IntervalList entry: 10 on the
        /// newer generation and 20 on the older. For periods 1 and 2 the selected value is
        /// reassigned first. SelectedItem is cast to int, so the combos must hold IntervalList's
        /// integers.
        /// </summary>
        private void Combobox_Time_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox CB = (ComboBox)sender;
            int Time = (int)CB.SelectedItem;
            switch (CB.Name)
            {
                case "Combobox_Period01_Interval_Time":
                    Combobox_Period01_Interval_Time.SelectedItem = Time;
                    if (Combobox_Period01_Interval_Time.SelectedIndex.Equals(-1))
                    {
                        Combobox_Period01_Interval_Time.SelectedIndex = 1;
                    }
                    break;

                case "Combobox_Period02_Interval_Time":
                    Combobox_Period02_Interval_Time.SelectedItem = Time;
                    if (Combobox_Period02_Interval_Time.SelectedIndex.Equals(-1))
                    {
                        Combobox_Period02_Interval_Time.SelectedIndex = 1;
                    }
                    break;

                case "Combobox_Period03_Interval_Time":
                    if (Combobox_Period03_Interval_Time.SelectedIndex.Equals(-1))
                    {
                        Combobox_Period03_Interval_Time.SelectedIndex = 1;
                    }
                    break;

                case "Combobox_Period04_Interval_Time":
                    if (Combobox_Period04_Interval_Time.SelectedIndex.Equals(-1))
                    {
                        Combobox_Period04_Interval_Time.SelectedIndex = 1;
                    }
                    break;

                case "Combobox_Period05_Interval_Time":
                    if (Combobox_Period05_Interval_Time.SelectedIndex.Equals(-1))
                    {
                        Combobox_Period05_Interval_Time.SelectedIndex = 1;
                    }
                    break;
            }
        }
        #endregion
    }
}
