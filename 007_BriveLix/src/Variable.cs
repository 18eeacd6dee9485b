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
    /// Shared bindable screen state. Each setter raises PropertyChanged with the caller's property
    /// name supplied by CallerMemberName.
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
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double ma;

        public double Window_Width
        {
            get => ma;
            set
            {
                // Skipping equal values avoids redundant PropertyChanged events. The setters below
                // follow the same rule.
                if (ma == value)
                    return;
                ma = value;
                OnPropertyChanged();
            }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double mb;
        public double Window_Height
        {
            get => mb;
            set
            {
                if (mb == value) return;
                mb = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Page
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Page mc = new BriveLix.DataViewAndReport.Page_DataViewAndReport();
        public Page DataViewAndReport
        {
            get => mc;
            set
            {
                if (Equals(mc, value)) return;
                mc = value;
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
        public string DeviceName { get => md; set { if (string.Equals(md, value, StringComparison.Ordinal)) return; md = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string md;

        public string DeviceID { get => me; set { if (string.Equals(me, value, StringComparison.Ordinal)) return; me = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string me;

        public string FWVersion { get => mf; set { if (string.Equals(mf, value, StringComparison.Ordinal)) return; mf = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mf;

        public string SerialNumber { get => mg; set { if (string.Equals(mg, value, StringComparison.Ordinal)) return; mg = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mg;

        public int SaveProtocolID { get => mh; set { if (mh == value) return; mh = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mh;

        public int HaveBTFunction { get => mi; set { if (mi == value) return; mi = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int mi;

        public string TalleTixO3_I_Version { get => mj; set { if (string.Equals(mj, value, StringComparison.Ordinal)) return; mj = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mj;

        public ZENRANIX.ABPM_5ScheduleObj O3_2G_ABPM_Obj { get => mk; set { if (mk == value) return; mk = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ZENRANIX.ABPM_5ScheduleObj mk;

        public ZENRANIX_I.ABPM_5ScheduleObj O3_1G_ABPM_Obj { get => ml; set { if (Equals(ml, value)) return; ml = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ZENRANIX_I.ABPM_5ScheduleObj ml;

        public string PatientSpare2PatientUUID { get => mm; set { if (string.Equals(mm, value, StringComparison.Ordinal)) return; mm = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mm;
        public bool IsDeviceMouseUserIDEqualToDbSpare2 { get => mn; set { if (mn == value) return; mn = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mn;

        public bool AMouseInDeviceUserID { get => mo; set { if (mo == value) return; mo = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mo;

        public bool DeviceMouseEqulasDbMouse { get => mp; set { if (mp == value) return; mp = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mp;

        /// <summary>
        /// Also notifies UserID_Visibility, which is derived from UserID.
        /// </summary>
        public string UserID { get => mq; set { if (string.Equals(mq, value, StringComparison.Ordinal)) return; mq = value; OnPropertyChanged(nameof(UserID_Visibility)); OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mq;
        /// <summary>
        /// A null or empty UserID hides the field.
        /// </summary>
        public Visibility UserID_Visibility => string.IsNullOrEmpty(UserID) ? Visibility.Collapsed : Visibility.Visible;

        public string Voltage { get => mr; set { if (string.Equals(mr, value, StringComparison.Ordinal)) return; mr = value; OnPropertyChanged(nameof(Voltage_Visibility)); OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mr;
        public Visibility Voltage_Visibility => string.IsNullOrEmpty(Voltage) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Comma-separated list of enabled options. For example, AFIB and ABI give "AFIB, ABI" with
        /// AFIB localized, and nothing enabled gives the localized "None". ABI, ABI Wave and PWV
        /// stay untranslated.
        /// </summary>
        public string Options
        {
            get
            {
                string a = "";
                a += AFIB ? GetLocalizedValue<string>("AFIB") : "";
                a += AFIB && CBP ? ", " : "";
                a += CBP ? GetLocalizedValue<string>("Central_BP") : "";
                a += ABI ? string.IsNullOrWhiteSpace(a) ? "ABI" : ", ABI" : "";
                a += ABI_Wave ? string.IsNullOrWhiteSpace(a) ? "ABI Wave" : ", ABI Wave" : "";
                a += PWV ? string.IsNullOrWhiteSpace(a) ? "PWV" : ", PWV" : "";
                a += string.IsNullOrWhiteSpace(a) ? GetLocalizedValue<string>("None") : "";
                // Reading Options also refreshes TypeBlock_Visibility. That property depends on
                // ConnectionHelper.DeviceName and has no change notification of its own.
                OnPropertyChanged(nameof(TypeBlock_Visibility));
                // With no device connected the text is empty, whatever the flags are.
                return ConnectionHelper.DeviceName == ConnectionHelper.DeviceEnum.None ? "" : a;
            }
        }
        /// <summary>
        /// The value read is also false whenever DeviceSwitch.IsCurrentDeviceEnable is false. The
        /// setter stores only the local flag, and a change of the device switch raises no
        /// notification here. The two buttons below follow the same rule.
        /// </summary>
        public bool Button_DownloadEnable { get => DeviceSwitch.IsCurrentDeviceEnable && button_DownloadEnable; set { if (button_DownloadEnable == value) return; button_DownloadEnable = value; OnPropertyChanged(); } }
        private bool button_DownloadEnable;

        public bool Button_MeasureEnable { get => DeviceSwitch.IsCurrentDeviceEnable && button_MeasureEnable; set { if (button_MeasureEnable == value) return; button_MeasureEnable = value; OnPropertyChanged(); } }
        private bool button_MeasureEnable;

        public bool Button_ProgramdeviceEnable { get => DeviceSwitch.IsCurrentDeviceEnable && button_ProgramdeviceEnable; set { if (button_ProgramdeviceEnable == value) return; button_ProgramdeviceEnable = value; OnPropertyChanged(); } }
        private bool button_ProgramdeviceEnable;
        public bool Button_Language_Enable { get => ms; set { if (ms == value) return; ms = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool ms = true;
        public bool Button_About_Enable { get => mt; set { if (mt == value) return; mt = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mt = true;
        public Brush VoltageColor { get => mu; set { if (Equals(mu, value)) return; mu = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Brush mu = Brushes.Black;
        public string Button_MeasureText { get => mv; set { if (string.Equals(mv, value, StringComparison.Ordinal)) return; mv = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mv = "Measure";
        public Visibility MeasureAsync_Visable { get => mw; set { if (mw == value) return; mw = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Visibility mw = Visibility.Collapsed;
        public bool MeasureAsync_Running { get => mx; set { if (mx == value) return; mx = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mx = false;
        public Task measureNumberBreathingTask = null;
        bool measureNumberBreathing = false;
        /// <summary>
        /// Turning this on starts one background loop that pulses MeasureAsync_Opacity until it is
        /// turned off. A loop is created only while measureNumberBreathingTask is null.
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
                        // The flag is set before the task starts; otherwise the while condition
                        // would be false on its first check and the loop would end at once.
                        measureNumberBreathing = true;
                        OnPropertyChanged();
                        measureNumberBreathingTask = new Task(() =>
                        {
                            while (measureNumberBreathing == true)
                            {
                                // Fades out in about 100 steps of up to 10 ms each, so one
                                // half-cycle takes roughly a second. Sqrt keeps it bright longer:
                                // at i = 0.25 the opacity is 0.5. The i >= 0 bound keeps Sqrt off
                                // negative values, which would give NaN.
                                for (var i = 1d; i >= 0; i -= 0.01)
                                {
                                    MeasureAsync_Opacity = Math.Sqrt(i);
                                    // Waits 10 ms but returns at once when the flag clears. After
                                    // a stop, the remaining steps run without delay and the loop
                                    // exits within the current half-cycle.
                                    SpinWait.SpinUntil(() => !measureNumberBreathing, 10);
                                }
                                // Fades in with i squared, so it stays dim at first: at i = 0.5
                                // the opacity is 0.25.
                                for (var i = 0d; i <= 1; i += 0.01)
                                {
                                    MeasureAsync_Opacity = i * i;
                                    SpinWait.SpinUntil(() => !measureNumberBreathing, 10);
                                }
                            }
                            // Restores full opacity once pulsing stops, so the indicator is not
                            // left half faded.
                            MeasureAsync_Opacity = 1;
                        });

                        measureNumberBreathingTask.Start();
                    }
                }
                else
                {
                    // Only clears the flag. The running loop sees it at its next wait and ends by
                    // itself.
                    measureNumberBreathing = false;
                    OnPropertyChanged();
                }

            }

        }
        public double MeasureAsync_Opacity { get => my; set { if (my == value) return; my = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double my = 1;
        public string MeasureAsync_State1 { get => mz; set { if (string.Equals(mz, value, StringComparison.Ordinal)) return; mz = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string mz = "";
        public string MeasureAsync_State2 { get => na; set { if (string.Equals(na, value, StringComparison.Ordinal)) return; na = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string na = "";
        public string MeasureAsync_CountDown { get => nb; set { if (string.Equals(nb, value, StringComparison.Ordinal)) return; nb = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string nb = "";
        public Brush MeasureAsync_CountDown_Color { get => nc; set { if (Equals(nc, value)) return; nc = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Brush nc = Brushes.Black;
        /// <summary>
        /// -1 means no patient is selected, matching the WPF selector convention.
        /// </summary>
        public int Patient_SelectIndex { get => nd; set { if (nd == value) return; nd = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int nd = -1;

        public static byte[] BaudRate_V2 { get => Connection.USB.BaudRate.BaudRate115200; }
        public static byte[] BaudRate_V1 { get => Connection.USB.BaudRate.BaudRate9600; }

        public static uint VID_V2 { get => 0x4D9u; }
        public static uint PID_V2 { get => 0xB554u; }
        public static uint VID_V1 { get => 0x4B4u; }
        public static uint PID_V1 { get => 0x5500u; }

        internal const byte Header = 77;
        #endregion
        #region Type
        /// <summary>
        /// Hidden for these device kinds. Any other value, including None, shows the type block.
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
        public string Type1_Label { get => ne; set { if (string.Equals(ne, value, StringComparison.Ordinal)) return; ne = value; OnPropertyChanged(); } }
        public string Type2_Label { get => nf; set { if (string.Equals(nf, value, StringComparison.Ordinal)) return; nf = value; OnPropertyChanged(); } }
        public string Type3_Label { get => ng; set { if (string.Equals(ng, value, StringComparison.Ordinal)) return; ng = value; OnPropertyChanged(); } }
        public Visibility Type3_Visibility { get => nh; set { if (nh == value) return; nh = value; OnPropertyChanged(); } }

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
        /// Field initializers run at construction, so the labels follow the device known at that
        /// time until UpdateActivePart is called.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string ne = GetDefaultButton().Item1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string nf = GetDefaultButton().Item2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string ng = GetDefaultButton().Item3;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Visibility nh = GetDefaultButton().Item4;


        /// <summary>
        /// Call after the connected device changes so the labels match it. Each setter notifies
        /// only if its value differs.
        /// </summary>
        public void UpdateActivePart()
        {
            (Type1_Label, Type2_Label, Type3_Label, Type3_Visibility) = GetDefaultButton();
        }
        public string Type1_Button_Content { get => ni; set { if (string.Equals(ni, value, StringComparison.Ordinal)) return; ni = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string ni = GetLocalizedValue<string>("Activate");

        public string Type2_Button_Content { get => nj; set { if (string.Equals(nj, value, StringComparison.Ordinal)) return; nj = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string nj = GetLocalizedValue<string>("Activate");

        public string Type3_Button_Content { get => nk; set { if (string.Equals(nk, value, StringComparison.Ordinal)) return; nk = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string nk = GetLocalizedValue<string>("Activate");

        public bool Type1_Button_IsEnable { get => nm; set { if (nm == value) return; nm = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool nm;
        public bool Type2_Button_IsEnable { get => nn; set { if (nn == value) return; nn = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool nn;
        public bool Type3_Button_IsEnable { get => no; set { if (no == value) return; no = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool no;
        #endregion
        #region Data Selection
        public OfficeConfigs OfficeConfigs { get => np; set { if (Equals(np, value)) return; np = value; OnPropertyChanged(); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OfficeConfigs np = new OfficeConfigs();
        public Models.DataBase.Patient PatientSelected { get => nq; set { if (Equals(nq, value)) return; nq = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Models.DataBase.Patient nq;
        public ObservableCollection<Models.DataBase.Patient> Patients { get => nr; set { if (Equals(Patients, value)) return; nr = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<Models.DataBase.Patient> nr;
        public Folder FolderSelectedItem { get => ns; set { if (Equals(ns, value)) return; ns = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Folder ns;
        public ObservableCollection<Folder> FolderItemSource { get => nt; set { if (Equals(FolderItemSource, value)) return; nt = value; OnPropertyChanged(); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<Folder> nt;
        #endregion
        #endregion

        #region Note
        /// <summary>
        /// Public static fields shared by all instances. Changing them raises no PropertyChanged,
        /// so bound views do not refresh on their own.
        /// </summary>
        public static int NormalDSYS = 135; public static int NormalDDIA = 85;
        public static int NormalNSYS = 120; public static int NormalNDIA = 80;
        #endregion
        #endregion
    }
}
