/*
 * A WPF page for choosing an office measurement program and writing it to the connected device.
 * The constructor loads saved choices from App.Settings into the controls, then runs the
 * measurement-count handler once so the dependent controls match. On a confirmed Program click the
 * choices are saved, the device's current BPM setting is read, a new setting is built from the UI
 * plus some read-back fields, written, and the device data is cleared; full success closes the
 * window. The ChildMode field follows the radio buttons and decides whether the child-mode
 * pressure is sent or zero.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BriveLix.Windows;
using System.Text.RegularExpressions;
using WBP_Office.SendMessage;
using Connection;
using System.Runtime.InteropServices;
using WBP_Office.Class;
using System.Threading;
using MessageBox = BriveLix.Windows.MessageBox;

namespace BriveLix.Pages
{
    /// <summary>
    /// Program_Office.xaml 的互動邏輯
    /// </summary>
    public partial class Program_Office : Page
    {
        /// <summary>
        /// Window passed in by the caller; Cancel closes it.
        /// </summary>
        private readonly Window window;
        /// <summary>
        /// Set only by RadioButton_ChildMode_Checked; read when the settings string and
        /// HI_infPressure are built.
        /// </summary>
        private Boolean ChildMode = false;
        public Program_Office(Window window)
        {
            this.window = window;
            InitializeComponent();

            //UI
            App.SettingsReload();
            Combobox_IntervalTime_BetweenMeasurements.SelectedIndex = App.Settings.Default.Program_Office.IntervalTime_BetweenMeasurements;
            Combobox_NumberOfMeasurements.SelectedIndex = App.Settings.Default.Program_Office.NumberOfMeasurements;
            // Called directly with null arguments so the filter and average-checkbox rules apply
            // to the loaded count before the rest of the page is filled.
            Combobox_NumberOfMeasurements_SelectionChanged(null, null);
            Combobox_CountDownTime_BeforeMeasurements.SelectedIndex = App.Settings.Default.Program_Office.CountDownTime_BeforeMeasurements;
            // The stored ChildMode string packs two values: a leading '-' means child mode off,
            // and the number is the combobox index. For example, "-2" gives the False radio and
            // index 2, and "3" gives the True radio and index 3.
            RadioButton_ChildModeTrue.IsChecked = App.Settings.Default.Program_Office.ChildMode[0] == '-' ? false : true;
            RadioButton_ChildModeFalse.IsChecked = !RadioButton_ChildModeTrue.IsChecked;
            Combobox_ChildMode.SelectedIndex = Math.Abs(int.Parse(App.Settings.Default.Program_Office.ChildMode));
            CheckBox_HideBPReading.IsChecked = App.Settings.Default.Program_Office.HideBPReading;
            CheckBox_AverageWithoutFirstData.IsChecked = App.Settings.Default.Program_Office.Averagewithoutfirstdata;
            // Without CBP support the checkbox is disabled and forced off, so SW_CBP is written as
            // false.
            if (ConnectionHelper.CBP)
            {
                CheckBox_CBPEnable.IsChecked = App.Settings.Default.Program_Office.CBPEnable;
            }
            else
            {
                CheckBox_CBPEnable.IsEnabled = false;
                CheckBox_CBPEnable.IsChecked = false;
            }
        }
        /// <summary>
        /// Tells the two radio buttons apart by control name; the child pressure combobox is usable
        /// only while True is selected.
        /// </summary>
        private void RadioButton_ChildMode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            switch (rb.Name)
            {
                case "RadioButton_ChildModeTrue":
                    this.ChildMode = true;
                    this.Combobox_ChildMode.IsEnabled = true;
                    break;
                case "RadioButton_ChildModeFalse":
                    this.ChildMode = false;
                    this.Combobox_ChildMode.IsEnabled = false;
                    break;
            }
        }

        private async void Button_Program_Click(object sender, RoutedEventArgs e)
        {
            //防呆
            if (MessageBox.Show(Regex.Unescape(LocalizeHelper.GetLocalizedValue<string>("Alert_ProgramWillClearData")), LocalizeHelper.GetLocalizedValue<string>("Program_device"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                //save default BPM setting
                this.Cursor = System.Windows.Input.Cursors.Wait;
                App.Settings.Default.Program_Office.NumberOfMeasurements = Combobox_NumberOfMeasurements.SelectedIndex;
                App.Settings.Default.Program_Office.CountDownTime_BeforeMeasurements = Combobox_CountDownTime_BeforeMeasurements.SelectedIndex;
                App.Settings.Default.Program_Office.IntervalTime_BetweenMeasurements = Combobox_IntervalTime_BetweenMeasurements.SelectedIndex;
                // Same encoding the constructor decodes: "" or "-" prefix followed by the selected
                // index.
                App.Settings.Default.Program_Office.ChildMode = (this.ChildMode ? "" : "-") + Combobox_ChildMode.SelectedIndex.ToString();
                App.Settings.Default.Program_Office.HideBPReading = CheckBox_HideBPReading.IsChecked.Value;
                if (ConnectionHelper.CBP) App.Settings.Default.Program_Office.CBPEnable = CheckBox_CBPEnable.IsChecked.Value;
                App.Settings.Default.Program_Office.Averagewithoutfirstdata = CheckBox_AverageWithoutFirstData.IsChecked.Value;
                App.SettingsSave();

                //program
                try
                {
                    // The current setting is read first so fields not shown on this page
                    // (AUS_HI_infPressure, SW_AUS_Hide, SW_AMPM, SW_Kpa) are written back
                    // unchanged. If the read fails, nothing is written and no message appears.
                    var (result, cmd) = await ConnectionHelper.Office.SendMessageAsync(ToCommand.settingRead_BPM());
                    if (result)
                    {
                        // In the initializer below, AutoMeasureNumber is index + 1, so index 0
                        // means one measurement, and SW_AFib is on for any count above one. The
                        // interval, rest and child pressure values are parsed from the selected
                        // item's text.
                        Setting_BPM BPM_Setting_Now = (Setting_BPM)cmd.Data;
                        //set BPM setting
                        Setting_BPM BPM_Setting = new Setting_BPM()
                        {
                            AutoMeasureNumber = Combobox_NumberOfMeasurements.SelectedIndex + 1,
                            AUS_HI_infPressure = BPM_Setting_Now.AUS_HI_infPressure,
                            SW_AUS_Hide = BPM_Setting_Now.SW_AUS_Hide,
                            IntervalTime = Convert.ToInt32((Combobox_IntervalTime_BetweenMeasurements.SelectedValue as ComboBoxItem).Content),
                            RestTime = Convert.ToInt32((Combobox_CountDownTime_BeforeMeasurements.SelectedValue as ComboBoxItem).Content),
                            SW_AFib = Combobox_NumberOfMeasurements.SelectedIndex > 0 ? true : false,
                            SW_AMPM = BPM_Setting_Now.SW_AMPM,
                            HI_infPressure = this.ChildMode ? Convert.ToInt32((Combobox_ChildMode.SelectedValue as ComboBoxItem).Content) : 0,
                            SW_SEL_silent = true,
                            SW_AUTO_hide = CheckBox_HideBPReading.IsChecked.Value,
                            SW_CBP = CheckBox_CBPEnable.IsChecked.Value,
                            SW_Kpa = BPM_Setting_Now.SW_Kpa,
                            SW_AVG_no_include_first = CheckBox_AverageWithoutFirstData.IsChecked.Value
                        };
                        var (callback1, _) = await ConnectionHelper.Office.SendMessageAsync(ToCommand.settingWrite_BPM(BPM_Setting));
                        // Blocks the UI thread for 100 ms between the write and the clear
                        // commands.
                        Thread.Sleep(100);
                        var (callback2, _) = await ConnectionHelper.Office.SendMessageAsync(ToCommand.dataClear());
                        // If the connection dropped during the exchange, the handler leaves
                        // without any message.
                        if (!ConnectionHelper.Office.Connected) return;
                        // Failures are gathered here, so an empty builder means both the write and
                        // the clear succeeded.
                        StringBuilder sb = new StringBuilder();
                        if (!callback1) sb.AppendLine($"Write BPM setting error {Marshal.GetLastWin32Error()}");
                        if (!callback2) sb.AppendLine($"Clear data error {Marshal.GetLastWin32Error()}");
                        if (string.IsNullOrEmpty(sb.ToString()))
                        {
                            MessageBox.Show(Window.GetWindow(this), LocalizeHelper.GetLocalizedValue<string>("Programmed"));
                            Window window = Window.GetWindow(this);
                            window.Close(); 
                        }
                        else
                            MessageBox.Show(Window.GetWindow(this), sb.ToString());
                    }
                }
                catch (Exception ex) { MessageBox.Show(Window.GetWindow(this), ex.Message); }
                // Also reached after an exception, because the catch above shows the message and
                // continues.
                this.Cursor = null;
            }
        }
        /// <summary>
        /// Closes the window given to the constructor, without saving anything.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.window.Close();
        }

        private void Combobox_NumberOfMeasurements_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against calls made before these controls exist, such as selection events
            // raised while the XAML is still loading.
            if (Combobox_IntervalTime_BetweenMeasurements == null || CheckBox_CBPEnable == null) return;
            switch (Combobox_NumberOfMeasurements.SelectedIndex)
            {
                // Index 5 combined with CBP hides the "300" interval option.
                case 5:
                    if (CheckBox_CBPEnable.IsChecked == true)
                    {
                        Combobox_IntervalTime_BetweenMeasurements.Items.Filter = x => (x as ComboBoxItem).Content.ToString() != "300";
                        // If the hidden "300" item was the one selected, the selection becomes -1,
                        // so the last visible interval is chosen instead.
                        if (Combobox_IntervalTime_BetweenMeasurements.SelectedIndex == -1)
                        {
                            Combobox_IntervalTime_BetweenMeasurements.SelectedIndex = Combobox_IntervalTime_BetweenMeasurements.Items.Count - 1;
                        }
                    }
                    break;
                default:
                    // For any other count the filter lets every interval through again.
                    Combobox_IntervalTime_BetweenMeasurements.Items.Filter = x => true;
                    break;
            }
            switch (Combobox_NumberOfMeasurements.SelectedIndex)
            {
                // With one or two measurements (indices 0 and 1), averaging without the first
                // reading is not offered, so it is cleared and disabled. Higher counts re-enable
                // it and keep its current state.
                case 0:
                    CheckBox_AverageWithoutFirstData.IsChecked = false;
                    CheckBox_AverageWithoutFirstData.IsEnabled = false;
                    break;
                case 1:
                    CheckBox_AverageWithoutFirstData.IsChecked = false;
                    CheckBox_AverageWithoutFirstData.IsEnabled = false;
                    break;
                default:
                    CheckBox_AverageWithoutFirstData.IsEnabled = true;
                    break;
            }
        }
        /// <summary>
        /// Applies the same interval filter as the count handler when the CBP box changes. The same
        /// rule is needed from both sides because either control can reach the index-5-with-CBP
        /// combination.
        /// </summary>
        private void CheckBox_CBPEnable_Checked(object sender, RoutedEventArgs e)
        {
            // Returns early while the count combobox is not yet created.
            if (Combobox_NumberOfMeasurements == null)
                return;
            if (Combobox_NumberOfMeasurements.SelectedIndex == 5 && CheckBox_CBPEnable.IsChecked.Value)
            {
                Combobox_IntervalTime_BetweenMeasurements.Items.Filter = x => (x as ComboBoxItem).Content.ToString() != "300";
                if (Combobox_IntervalTime_BetweenMeasurements.SelectedIndex == -1)
                {
                    Combobox_IntervalTime_BetweenMeasurements.SelectedIndex = Combobox_IntervalTime_BetweenMeasurements.Items.Count - 1;
                }
            }
            else
            {
                // Any other combination, including CBP unchecked, shows all intervals.
                Combobox_IntervalTime_BetweenMeasurements.Items.Filter = x => true;
            }
        }
    }
}
