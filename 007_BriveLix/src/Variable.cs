/*
 * Holds the main window's bindable state as a single INotifyPropertyChanged object: window size,
 * the hosted data page, the connected device's details, button enablement, measurement progress
 * text and its breathing animation, Type button labels, and the patient and folder selections.
 * Most properties share one pattern: a backing field hidden from the debugger, and a setter that
 * returns early on an equal value and otherwise stores it and raises PropertyChanged with the
 * caller's name. Several read-only properties are recomputed on every read from
 * ConnectionHelper.DeviceName, DeviceSwitch or localized strings, so bindings see a change only
 * when that property's name is raised. The breathing animation runs on a Task that keeps writing
 * MeasureAsync_Opacity until MeasureNumberBreathing is set false. Static members hold fixed USB
 * settings and thresholds shared by every instance.
 */
using Dragablz;
using Flier.Toolbox.Text;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLitePCL;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using BriveLix.Models;
using WPFLocalizeExtension.Engine;
using Lang = BriveLix.Lang;
using static BriveLix.LocalizeHelper;
using static BriveLix.ConnectionHelper;
using System.Threading.Tasks;
using System.Threading;

namespace BriveLix
{
    /// <summary>
    /// Instance members are per object, but the device-dependent values read
    /// ConnectionHelper.DeviceName and DeviceSwitch, which are static state outside this class, so
    /// two instances show the same device-derived results.
    /// </summary>
    public class Variable : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        #region Fields
        // 声明一个事件:当有类的property值发生变化后，应该通知那些绑定在这个property上的对象。通知方法就是通过触发事件。
        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region Properties
        //使用CallerMemberNameAttribute，触发事件时由调用方的属性名称自动传入。

        //raiser方法：
        //为了便于一直保持property的通知功能，我们把触发事件的功能写到一个方法里。
        internal virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            //添加一个检查以确保某人已经订阅了我们的property改变事件
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Window Size
        /// <summary>
        /// Each backing field in this class carries this attribute so the debugger shows only the
        /// public property and not the duplicate field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Window_Width;

        public double Window_Width
        {
            get => _Window_Width;
            set
            {
                // Exact double comparison is intended here: it only suppresses a notification when
                // the very same value is assigned again, e.g. a resize event repeating the same
                // width.
                if (_Window_Width == value)
                    return;
                _Window_Width = value;
                OnPropertyChanged();
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _Window_Height;
        public double Window_Height
        {
            get => _Window_Height;
            set
            {
                if (_Window_Height == value) return;
                _Window_Height = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Page
        /// <summary>
        /// The page is constructed once, when this object is created, and is swapped only through
        /// the DataViewAndReport setter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Page _DataViewAndReport = new BriveLix.DataViewAndReport.Page_DataViewAndReport();
        public Page DataViewAndReport
        {
            get => _DataViewAndReport;
            set
            {
                // Equals on a Page falls back to reference equality unless overridden, so
                // assigning the same page instance raises nothing, while a new instance always
                // notifies.
                if (Equals(_DataViewAndReport, value)) return;
                _DataViewAndReport = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Version
        /// <summary>
        /// Built fresh on each read, e.g. "TalleTix Analyzer " + the localized "Version" + ": " +
        /// the four-part assembly version. A language change shows on the next read but raises no
        /// notification.
        /// </summary>
        public string APP_Version => $@"{"TalleTix Analyzer " + GetLocalizedValue<string>("Version")}: {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";
        #endregion

        #region Bindings


        #region Device Info
        /// <summary>
        /// String properties in this class compare ordinally, so a change in case alone, e.g. "abc"
        /// to "ABC", still counts as a change and notifies.
        /// </summary>
        public string DeviceName { get => _DeviceName; set { if (string.Equals(_DeviceName, value, StringComparison.Ordinal)) return; _DeviceName = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _DeviceName;

        public string DeviceID { get => _DeviceID; set { if (string.Equals(_DeviceID, value, StringComparison.Ordinal)) return; _DeviceID = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _DeviceID;

        public string FWVersion { get => _FWVersion; set { if (string.Equals(_FWVersion, value, StringComparison.Ordinal)) return; _FWVersion = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _FWVersion;

        public string SerialNumber { get => _SerialNumber; set { if (string.Equals(_SerialNumber, value, StringComparison.Ordinal)) return; _SerialNumber = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _SerialNumber;

        /// <summary>
        /// Integer flags like this one notify only on a real value change; assigning 0 to a fresh
        /// object raises nothing, because the field already defaults to 0.
        /// </summary>
        public int SaveProtocolID { get => _SaveProtocolID; set { if (_SaveProtocolID == value) return; _SaveProtocolID = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _SaveProtocolID;

        public int HaveBTFunction { get => _HaveBTFunction; set { if (_HaveBTFunction == value) return; _HaveBTFunction = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _HaveBTFunction;

        public string TalleTixO3_I_Version { get => _TalleTixO3_I_Version; set { if (string.Equals(_TalleTixO3_I_Version, value, StringComparison.Ordinal)) return; _TalleTixO3_I_Version = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _TalleTixO3_I_Version;

        /// <summary>
        /// This setter compares with ==, while the O3_1G_ABPM_Obj setter below uses Equals; for
        /// reference types without overloads both are reference checks, so replacing the object
        /// with an equal copy still notifies.
        /// </summary>
        public ZENRANIX.ABPM_5ScheduleObj O3_2G_ABPM_Obj { get => _O3_2G_ABPM_Obj; set { if (_O3_2G_ABPM_Obj == value) return; _O3_2G_ABPM_Obj = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ZENRANIX.ABPM_5ScheduleObj _O3_2G_ABPM_Obj;

        public ZENRANIX_I.ABPM_5ScheduleObj O3_1G_ABPM_Obj { get => _O3_1G_ABPM_Obj; set { if (Equals(_O3_1G_ABPM_Obj, value)) return; _O3_1G_ABPM_Obj = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ZENRANIX_I.ABPM_5ScheduleObj _O3_1G_ABPM_Obj;

        public string PatientSpare2PatientUUID { get => _PatientSpare2PatientUUID; set { if (string.Equals(_PatientSpare2PatientUUID, value, StringComparison.Ordinal)) return; _PatientSpare2PatientUUID = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _PatientSpare2PatientUUID;
        public bool IsDeviceMouseUserIDEqualToDbSpare2 { get => _IsDeviceMouseUserIDEqualToDbSpare2; set { if (_IsDeviceMouseUserIDEqualToDbSpare2 == value) return; _IsDeviceMouseUserIDEqualToDbSpare2 = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsDeviceMouseUserIDEqualToDbSpare2;

        public bool AMouseInDeviceUserID { get => _AMouseInDeviceUserID; set { if (_AMouseInDeviceUserID == value) return; _AMouseInDeviceUserID = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _AMouseInDeviceUserID;

        public bool DeviceMouseEqulasDbMouse { get => _DeviceMouseEqulasDbMouse; set { if (_DeviceMouseEqulasDbMouse == value) return; _DeviceMouseEqulasDbMouse = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _DeviceMouseEqulasDbMouse;

        /// <summary>
        /// UserID_Visibility is raised before UserID itself, so a binding on the visibility
        /// re-reads it right after the field is stored.
        /// </summary>
        public string UserID { get => _UserID; set { if (string.Equals(_UserID, value, StringComparison.Ordinal)) return; _UserID = value; OnPropertyChanged(nameof(UserID_Visibility)); OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _UserID;
        /// <summary>
        /// Collapsed for null or "" and Visible for anything else, including whitespace such as "
        /// ".
        /// </summary>
        public Visibility UserID_Visibility => string.IsNullOrEmpty(UserID) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Like UserID, this setter also raises Voltage_Visibility, the only way that computed
        /// property announces a change.
        /// </summary>
        public string Voltage { get => _Voltage; set { if (string.Equals(_Voltage, value, StringComparison.Ordinal)) return; _Voltage = value; OnPropertyChanged(nameof(Voltage_Visibility)); OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Voltage;
        public Visibility Voltage_Visibility => string.IsNullOrEmpty(Voltage) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Built on every read from the AFIB, CBP, ABI, ABI_Wave and PWV flags. Example: AFIB and
        /// CBP true, ABI true, others false gives localized AFIB + ", " + localized Central_BP + ",
        /// ABI". With only ABI and PWV true it gives "ABI, PWV". With no flag set it gives the
        /// localized "None".
        /// </summary>
        public string Options
        {
            get
            {
                string a = "";
                a += AFIB ? GetLocalizedValue<string>("AFIB") : "";
                // The separator here needs both flags, because AFIB comes first and CBP is
                // appended second; the later items instead check whether text already exists.
                a += AFIB && CBP ? ", " : "";
                a += CBP ? GetLocalizedValue<string>("Central_BP") : "";
                a += ABI ? string.IsNullOrWhiteSpace(a) ? "ABI" : ", ABI" : "";
                a += ABI_Wave ? string.IsNullOrWhiteSpace(a) ? "ABI Wave" : ", ABI Wave" : "";
                a += PWV ? string.IsNullOrWhiteSpace(a) ? "PWV" : ", PWV" : "";
                a += string.IsNullOrWhiteSpace(a) ? GetLocalizedValue<string>("None") : "";
                // Every read also raises TypeBlock_Visibility, so a binding that refreshes Options
                // refreshes the Type block's visibility too.
                OnPropertyChanged(nameof(TypeBlock_Visibility));
                // With no device selected the text is always empty, even though the string above
                // was still built.
                return ConnectionHelper.DeviceName == ConnectionHelper.DeviceEnum.None ? "" : a;
            }
        }
        /// <summary>
        /// The value read is the stored flag ANDed with DeviceSwitch.IsCurrentDeviceEnable, so
        /// setting true can still read back false. The setter's early return compares only the
        /// stored flag.
        /// </summary>
        public bool Button_DownloadEnable { get => DeviceSwitch.IsCurrentDeviceEnable && button_DownloadEnable; set { if (button_DownloadEnable == value) return; button_DownloadEnable = value; OnPropertyChanged(); } }
        private bool button_DownloadEnable;

        /// <summary>
        /// Same rule as Button_DownloadEnable: the stored flag is combined with
        /// DeviceSwitch.IsCurrentDeviceEnable on each read.
        /// </summary>
        public bool Button_MeasureEnable { get => DeviceSwitch.IsCurrentDeviceEnable && button_MeasureEnable; set { if (button_MeasureEnable == value) return; button_MeasureEnable = value; OnPropertyChanged(); } }
        private bool button_MeasureEnable;

        /// <summary>
        /// Same rule again: reading gives false whenever DeviceSwitch.IsCurrentDeviceEnable is
        /// false, whatever was stored.
        /// </summary>
        public bool Button_ProgramdeviceEnable { get => DeviceSwitch.IsCurrentDeviceEnable && button_ProgramdeviceEnable; set { if (button_ProgramdeviceEnable == value) return; button_ProgramdeviceEnable = value; OnPropertyChanged(); } }
        private bool button_ProgramdeviceEnable;
        /// <summary>
        /// Starts true, unlike the device buttons, which start false until a setter enables them.
        /// </summary>
        public bool Button_Language_Enable { get => _Button_Language_Enable; set { if (_Button_Language_Enable == value) return; _Button_Language_Enable = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _Button_Language_Enable = true;
        public bool Button_About_Enable { get => _Button_About_Enable; set { if (_Button_About_Enable == value) return; _Button_About_Enable = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _Button_About_Enable = true;
        /// <summary>
        /// Defaults to a black brush; Equals on brushes is used to skip repeated assignments of the
        /// same brush.
        /// </summary>
        public Brush VoltageColor { get => _VoltageColor; set { if (Equals(_VoltageColor, value)) return; _VoltageColor = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Brush _VoltageColor = Brushes.Black;
        /// <summary>
        /// Starts as the fixed English text "Measure", not a localized value.
        /// </summary>
        public string Button_MeasureText { get => _Button_MeasureText; set { if (string.Equals(_Button_MeasureText, value, StringComparison.Ordinal)) return; _Button_MeasureText = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Button_MeasureText = "Measure";
        /// <summary>
        /// Hidden at start; set to Visible by callers while a measurement runs.
        /// </summary>
        public Visibility MeasureAsync_Visable { get => _MeasureAsync_Visable; set { if (_MeasureAsync_Visable == value) return; _MeasureAsync_Visable = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Visibility _MeasureAsync_Visable = Visibility.Collapsed;
        public bool MeasureAsync_Running { get => _MeasureAsync_Running; set { if (_MeasureAsync_Running == value) return; _MeasureAsync_Running = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _MeasureAsync_Running = false;
        /// <summary>
        /// Holds the animation task once started; the MeasureNumberBreathing setter tests it for
        /// null before starting one.
        /// </summary>
        public Task measureNumberBreathingTask = null;
        /// <summary>
        /// Read by the animation loop on another thread and written by the setter; the loop polls
        /// it between opacity steps.
        /// </summary>
        bool measureNumberBreathing = false;
        /// <summary>
        /// Setting true starts the breathing animation only when no task is stored; if a task is
        /// already stored, the assignment changes neither the flag nor the notification. Setting
        /// false clears the flag and notifies, and the loop then winds down.
        /// </summary>
        public bool MeasureNumberBreathing
        {
            get => measureNumberBreathing;
            set
            {
                if (measureNumberBreathing == value) return;
                if (value)
                {
                    if (measureNumberBreathingTask == null)
                    {
                        measureNumberBreathing = true;
                        OnPropertyChanged();
                        // The task is created cold and started explicitly after the flag is set,
                        // so the while condition is already true when it first runs.
                        measureNumberBreathingTask = new Task(() =>
                        {
                            while (measureNumberBreathing == true)
                            {
                                // Fades out: i steps from 1 down by 0.01, about 100 steps, and the
                                // opacity follows sqrt(i), e.g. i = 0.25 gives 0.5, so the drop is
                                // slow at first and fast near zero.
                                for (var i = 1d; i >= 0; i -= 0.01)
                                {
                                    MeasureAsync_Opacity = Math.Sqrt(i);
                                    // Waits up to 10 ms per step, but returns at once when the
                                    // flag is cleared; one half cycle therefore takes roughly a
                                    // second, and after a stop the remaining steps run without
                                    // delay.
                                    SpinWait.SpinUntil(() => !measureNumberBreathing, 10);
                                }
                                // Fades back in with i squared, e.g. i = 0.5 gives 0.25, mirroring
                                // the fade-out curve.
                                for (var i = 0d; i <= 1; i += 0.01)
                                {
                                    MeasureAsync_Opacity = i * i;
                                    SpinWait.SpinUntil(() => !measureNumberBreathing, 10);
                                }
                            }
                            // After the flag clears, opacity is put back to fully opaque so the
                            // text does not stay faded.
                            MeasureAsync_Opacity = 1;
                        });

                        measureNumberBreathingTask.Start();
                    }
                }
                else
                {
                    measureNumberBreathing = false;
                    OnPropertyChanged();
                }

            }

        }
        /// <summary>
        /// Written from the animation task's thread as well as from callers, so its PropertyChanged
        /// can be raised off the UI thread.
        /// </summary>
        public double MeasureAsync_Opacity { get => _MeasureAsync_Opacity; set { if (_MeasureAsync_Opacity == value) return; _MeasureAsync_Opacity = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _MeasureAsync_Opacity = 1;
        /// <summary>
        /// Empty at start; with the second state line and the countdown below it carries
        /// measurement progress text.
        /// </summary>
        public string MeasureAsync_State1 { get => _MeasureAsync_State1; set { if (string.Equals(_MeasureAsync_State1, value, StringComparison.Ordinal)) return; _MeasureAsync_State1 = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _MeasureAsync_State1 = "";
        public string MeasureAsync_State2 { get => _MeasureAsync_State2; set { if (string.Equals(_MeasureAsync_State2, value, StringComparison.Ordinal)) return; _MeasureAsync_State2 = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _MeasureAsync_State2 = "";
        public string MeasureAsync_CountDown { get => _MeasureAsync_CountDown; set { if (string.Equals(_MeasureAsync_CountDown, value, StringComparison.Ordinal)) return; _MeasureAsync_CountDown = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _MeasureAsync_CountDown = "";
        /// <summary>
        /// Black at start; set by callers to recolor the countdown text.
        /// </summary>
        public Brush MeasureAsync_CountDown_Color { get => _MeasureAsync_CountDown_Color; set { if (Equals(_MeasureAsync_CountDown_Color, value)) return; _MeasureAsync_CountDown_Color = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Brush _MeasureAsync_CountDown_Color = Brushes.Black;
        /// <summary>
        /// -1 is the usual "no selection" index for WPF selectors, and it is the starting value
        /// here.
        /// </summary>
        public int Patient_SelectIndex { get => _Patient_SelectIndex; set { if (_Patient_SelectIndex == value) return; _Patient_SelectIndex = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _Patient_SelectIndex = -1;

        /// <summary>
        /// Static and read-only, shared by all instances; the V2 settings pair this baud rate with
        /// VID_V2 and PID_V2.
        /// </summary>
        public static byte[] BaudRate_V2 { get => Connection.USB.BaudRate.BaudRate115200; }
        /// <summary>
        /// The V1 counterpart, paired with VID_V1 and PID_V1 below.
        /// </summary>
        public static byte[] BaudRate_V1 { get => Connection.USB.BaudRate.BaudRate9600; }

        /// <summary>
        /// Fixed USB identifiers, returned as constants on each read and never changed at run time.
        /// </summary>
        public static uint VID_V2 { get => 0x4D9u; }
        public static uint PID_V2 { get => 0xB554u; }
        public static uint VID_V1 { get => 0x4B4u; }
        public static uint PID_V1 { get => 0x5500u; }

        /// <summary>
        /// A compile-time constant byte; internal, so only code in this assembly uses it.
        /// </summary>
        internal const byte Header = 77;
        #endregion
        #region Type
        /// <summary>
        /// Recomputed on each read from ConnectionHelper.DeviceName: the five listed device kinds
        /// hide the Type block, and every other value, including None, shows it. Options raises
        /// this name on each of its reads.
        /// </summary>
        public Visibility TypeBlock_Visibility => ConnectionHelper.DeviceName switch
        {
            ConnectionHelper.DeviceEnum.TalleTixHome or
            ConnectionHelper.DeviceEnum.TalleTixO3_I or
            ConnectionHelper.DeviceEnum.TalleTixOffice_I_AFIB or
            ConnectionHelper.DeviceEnum.TalleTixOffice_I_ABI or
            ConnectionHelper.DeviceEnum.TalleTixHome_Diagnostic
            => Visibility.Collapsed,
            _ => Visibility.Visible,
        };
        /// <summary>
        /// The three labels and Type3_Visibility start from GetDefaultButton at construction and
        /// are reset together by UpdateActivePart.
        /// </summary>
        public string Type1_Label { get => _Type1_Label; set { if (string.Equals(_Type1_Label, value, StringComparison.Ordinal)) return; _Type1_Label = value; OnPropertyChanged(); } }
        public string Type2_Label { get => _Type2_Label; set { if (string.Equals(_Type2_Label, value, StringComparison.Ordinal)) return; _Type2_Label = value; OnPropertyChanged(); } }
        public string Type3_Label { get => _Type3_Label; set { if (string.Equals(_Type3_Label, value, StringComparison.Ordinal)) return; _Type3_Label = value; OnPropertyChanged(); } }
        public Visibility Type3_Visibility { get => _Type3_Visibility; set { if (_Type3_Visibility == value) return; _Type3_Visibility = value; OnPropertyChanged(); } }

        /// <summary>
        /// Label set for the Type buttons. TalleTixOffice_Vasculr devices get ABI and PWV &amp;
        /// Central BP, and all others get AFIB and AFIB &amp; Central BP. The third label is always
        /// empty and hidden.
        /// </summary>
        private static (string, string, string, Visibility) GetDefaultButton() => ConnectionHelper.DeviceName switch
        {
            ConnectionHelper.DeviceEnum.TalleTixOffice_Vasculr => (Lang.GetStr.Basic.ABI, Lang.GetStr.Basic.PWV + " & " + Lang.GetStr.Basic.Central_BP, "", Visibility.Collapsed),
            _ => (Lang.GetStr.Basic.AFIB, Lang.GetStr.Basic.AFIB + " & " + Lang.GetStr.Basic.Central_BP, "", Visibility.Collapsed),
        };

        /// <summary>
        /// Each of the four initializers calls GetDefaultButton separately, so each reads
        /// ConnectionHelper.DeviceName and the Lang strings as they are when this object is
        /// created.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Type1_Label = GetDefaultButton().Item1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Type2_Label = GetDefaultButton().Item2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Type3_Label = GetDefaultButton().Item3;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Visibility _Type3_Visibility = GetDefaultButton().Item4;


        /// <summary>
        /// Re-reads the device and language and assigns through the four setters, left to right, so
        /// only the labels that actually changed raise PropertyChanged. Call it after the device or
        /// language changes, since the labels do not follow on their own.
        /// </summary>
        public void UpdateActivePart()
        {
            (Type1_Label, Type2_Label, Type3_Label, Type3_Visibility) = GetDefaultButton();
        }
        /// <summary>
        /// The three button contents take the localized "Activate" once at construction; a later
        /// language switch does not update them unless a setter is called.
        /// </summary>
        public string Type1_Button_Content { get => _Type1_Button_Content; set { if (string.Equals(_Type1_Button_Content, value, StringComparison.Ordinal)) return; _Type1_Button_Content = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Type1_Button_Content = GetLocalizedValue<string>("Activate");

        public string Type2_Button_Content { get => _Type2_Button_Content; set { if (string.Equals(_Type2_Button_Content, value, StringComparison.Ordinal)) return; _Type2_Button_Content = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Type2_Button_Content = GetLocalizedValue<string>("Activate");

        public string Type3_Button_Content { get => _Type3_Button_Content; set { if (string.Equals(_Type3_Button_Content, value, StringComparison.Ordinal)) return; _Type3_Button_Content = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Type3_Button_Content = GetLocalizedValue<string>("Activate");

        /// <summary>
        /// The three enable flags start false and are turned on only through their setters.
        /// </summary>
        public bool Type1_Button_IsEnable { get => _Type1_Button_IsEnable; set { if (_Type1_Button_IsEnable == value) return; _Type1_Button_IsEnable = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _Type1_Button_IsEnable;
        public bool Type2_Button_IsEnable { get => _Type2_Button_IsEnable; set { if (_Type2_Button_IsEnable == value) return; _Type2_Button_IsEnable = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _Type2_Button_IsEnable;
        public bool Type3_Button_IsEnable { get => _Type3_Button_IsEnable; set { if (_Type3_Button_IsEnable == value) return; _Type3_Button_IsEnable = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _Type3_Button_IsEnable;
        #endregion
        #region Data Selection
        /// <summary>
        /// Starts as a new OfficeConfigs, so bindings never see null here unless null is assigned.
        /// </summary>
        public OfficeConfigs OfficeConfigs { get => _OfficeConfigs; set { if (Equals(_OfficeConfigs, value)) return; _OfficeConfigs = value; OnPropertyChanged(); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OfficeConfigs _OfficeConfigs = new OfficeConfigs();
        public Models.DataBase.Patient PatientSelected { get => _PatientSelected; set { if (Equals(_PatientSelected, value)) return; _PatientSelected = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Models.DataBase.Patient _PatientSelected;
        /// <summary>
        /// Replacing the collection notifies; adding to or removing from the existing collection is
        /// reported by ObservableCollection itself, not by this setter.
        /// </summary>
        public ObservableCollection<Models.DataBase.Patient> Patients { get => _Patients; set { if (Equals(Patients, value)) return; _Patients = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<Models.DataBase.Patient> _Patients;
        public Folder FolderSelectedItem { get => _FolderSelectedItem; set { if (Equals(_FolderSelectedItem, value)) return; _FolderSelectedItem = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Folder _FolderSelectedItem;
        /// <summary>
        /// Null until first assigned, so bindings see no items until a caller supplies a
        /// collection.
        /// </summary>
        public ObservableCollection<Folder> FolderItemSource { get => _FolderItemSource; set { if (Equals(FolderItemSource, value)) return; _FolderItemSource = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<Folder> _FolderItemSource;
        #endregion
        #endregion

        #region Note
        /// <summary>
        /// Public static mutable fields: shared by every instance, writable from anywhere, and not
        /// announced through PropertyChanged when changed.
        /// </summary>
        public static int NormalDSYS = 135; public static int NormalDDIA = 85;
        /// <summary>
        /// Same as the pair above: plain static ints with no notification, so bound views do not
        /// refresh when these change.
        /// </summary>
        public static int NormalNSYS = 120; public static int NormalNDIA = 80;
        #endregion
        #endregion
    }
}
