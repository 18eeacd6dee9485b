using Connection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using UsbHid;
using UsbHid.USB.Classes;
using UsbHid.USB.Classes.Messaging;
using ZENRANIX_I.Decode;
using ZENRANIX_I.Enum;
using Timer = System.Timers.Timer;

namespace ZENRANIX_I
{
    public class ZENRANIX_I
    {

        #region 外部方法

        public bool Connected => hidDevice != null && hidDevice.IsDeviceConnected;
        public uint VID { get; set; }
        public string DevicePath => hidDevice.DevicePath;
        public Enum.ZENRANIX_I_Ver ZENRANIX_I_Ver { get; private set; }

        /// <summary>
        /// 取得錶機型號，Ex. WH023
        /// </summary>
        /// <param name="retry"></param>
        /// <returns></returns>
        public string GetTalleTixO3Version(int retry = 3)
        {
            for (var i = 0; i < retry; i++)
            {
                try
                {
                    if (DeviceInfoParser.ParseDeviceName(this.WriteCmd(CmdEnum.RequestDeviceVer),
                            out string version))
                    {
                        switch (version)
                        {
                            case "WH021":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH021;
                                break;
                            case "WH022":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH022;
                                break;
                            case "WH023":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH023;
                                break;
                            case "WH025":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH025;
                                break;
                            case "WH033":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH033;
                                break;
                            case "WH034":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH034;
                                break;
                            case "WH035":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH035;
                                break;
                            case "WH02A":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH02A;
                                break;
                            case "WH02B":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH02B;
                                break;
                            case "WH02C":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH02C;
                                break;
                            case "WH03A":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH03A;
                                break;
                            case "WH03B":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH03B;
                                break;
                            case "WH03C":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH03C;
                                break;
                            case "WH02D":
                                ZENRANIX_I_Ver = Enum.ZENRANIX_I_Ver.WH02D;
                                break;
                            default:
                                ShowConnectDeviceMsg();
                                break;
                        }

                        return version;
                    }

                    ShowDecodeErrMsg();


                }
                catch
                {
                    // ignored
                }

                SpinWait.SpinUntil(() => false, 500);
            }

            return null;
        }

        public ABPM_5ScheduleObj ReadFiveScheduleSetting(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (DeviceInfoParser.ParseABPM5ScheduleSetting(this.WriteCmd(CmdEnum.ReadFiveScheduleSetting),
                                out ABPM_5ScheduleObj fiveSchedule))
                        {
                            return fiveSchedule;
                        }

                        ShowDecodeErrMsg();



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return null;
        }

        public string ReadSN(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (DeviceInfoParser.ParseDeviceSerialNumber(this.WriteCmd(CmdEnum.ReadSerialNumber),
                                out string serialNumber))
                        {
                            return serialNumber;
                        }

                        ShowDecodeErrMsg();



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return null;
        }

        public string ReadDeviceID(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (DeviceInfoParser.ParseDeviceUUID(this.WriteCmd(CmdEnum.ReadDeviceID),
                                out string deviceId))
                        {
                            return deviceId;
                        }

                        ShowDecodeErrMsg();



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return null;
        }

        public string ReadID(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (DeviceInfoParser.ParseDeviceID(this.WriteCmd(CmdEnum.ReadID), out string id))
                        {
                            return id;
                        }

                        ShowDecodeErrMsg();



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return null;
        }

        public string ReadeBTModuleName(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (DeviceInfoParser.ParseDeviceBTModuleName(this.WriteCmd(CmdEnum.ReadBTModuleName),
                                out string moduleName))
                        {
                            return moduleName;
                        }

                        ShowDecodeErrMsg();



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return null;
        }

        public bool WriteID(string ID)
        {
            return ClearData(DataPartition.None, ID);
        }

        public DateTime ReadTime(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (DeviceInfoParser.ParseDeviceDateTime(this.WriteCmd(CmdEnum.ReadDeviceDateTime),
                                out string time))
                        {
                            DateTime.TryParseExact(time, "yyyy-M-d HH:mm:ss",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None, out DateTime dt);
                            return dt;
                        }

                        ShowDecodeErrMsg();



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return new DateTime(0);
        }

        public bool WritePCTime(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (SendPCDateTime())
                        {
                            return true;
                        }

                        return false;



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return false;
        }

        public List<Data> ReadCasualData(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {
                        var respond = this.WriteCmd(CmdEnum.ReadCasualData);
                        if (respond.Length > 2)
                        {
                            if (DataParser.ParseUsuData(respond, out List<Data> casualObjList))
                            {
                                return casualObjList;
                            }

                            ShowDecodeErrMsg();
                        }


                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return new List<Data>();
        }

        public List<Data> ReadDiagnosticData(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {
                        var respond = this.WriteCmd(CmdEnum.ReadDiagnosticData);
                        if (respond.Length > 2)
                        {
                            if (DataParser.ParseDiagData(respond, out List<Data> diagList))
                            {
                                return diagList;
                            }

                            ShowDecodeErrMsg();
                        }


                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return new List<Data>();
        }

        public List<Data> ReadABP(int retry = 3)
        {
            if (ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.Unknow)
            {
                if (GetTalleTixO3Version() == null)
                {
                    return null;
                }

                if (ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.Unknow)
                {
                    return null;
                }
            }

            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {
                        byte[] respond;
                        if (ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.WH021 ||
                ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.WH022 ||
ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.WH033 ||
ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.WH034 ||
                   ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.WH02A ||
                   ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.WH02B ||
ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.WH03A ||
                    ZENRANIX_I_Ver == Enum.ZENRANIX_I_Ver.WH03B
                            )
                        {
                            respond = this.WriteCmd(CmdEnum.ReadABPData);
                        }
                        else
                        {
                            respond = this.WriteCmd(CmdEnum.ReadABPDataE315);
                        }

                        if (respond.Length > 2)
                        {
                            var stateList = new List<Data>();
                            bool isSuccess = false;
                            switch (ZENRANIX_I_Ver)
                            {
                                case Enum.ZENRANIX_I_Ver.WH021:
                                case Enum.ZENRANIX_I_Ver.WH02A:
                                    isSuccess = DataParser.ParseABPData(respond, out stateList);

                                    break;
                                case Enum.ZENRANIX_I_Ver.WH022:
                                case Enum.ZENRANIX_I_Ver.WH02B:
                                    isSuccess = DataParser.ParseABPData(respond, out stateList);

                                    break;
                                case Enum.ZENRANIX_I_Ver.WH023:
                                    isSuccess = DataParser.ParseABPDataE315(respond, out stateList);
                                    break;
                                case Enum.ZENRANIX_I_Ver.WH025:
                                case Enum.ZENRANIX_I_Ver.WH02C:
                                case Enum.ZENRANIX_I_Ver.WH02D:
                                    isSuccess = DataParser.ParseABPDataE315(respond, out stateList);
                                    break;

                                case Enum.ZENRANIX_I_Ver.WH033:
                                case Enum.ZENRANIX_I_Ver.WH03A:

                                    isSuccess = DataParser.ParseABPDataE315(respond, out stateList);
                                    break;

                                case Enum.ZENRANIX_I_Ver.WH034:
                                case Enum.ZENRANIX_I_Ver.WH03B:
                                    isSuccess = DataParser.ParseABPData(respond, out stateList);
                                    break;

                                case Enum.ZENRANIX_I_Ver.WH035:
                                case Enum.ZENRANIX_I_Ver.WH03C:
                                    isSuccess = DataParser.ParseABPDataE315(respond, out stateList);
                                    break;
                            }

                            if (isSuccess)
                            {
                                return stateList;
                            }
                        }


                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return new List<Data>();
        }

        public List<string> ReadMemoData(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {
                        var respond = this.WriteCmd(CmdEnum.ReadMemoData);
                        if (respond.Length > 2)
                        {
                            if (DataParser.ParseMemoData(respond, out List<string> memoList))
                            {
                                return memoList;
                            }

                            ShowDecodeErrMsg();
                        }


                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return new List<string>();
        }

        public ABPSetting ReadABPSetting(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (DeviceInfoParser.ParseABPSetting(this.WriteCmd(CmdEnum.ReadABPSetting),
                                out ABPSetting abpsetting))
                        {
                            return abpsetting;
                        }



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return null;
        }

        public BPMSetting ReadBPMSetting(int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (DeviceInfoParser.ParseBPMSetting(this.WriteCmd(CmdEnum.ReadBPMSetting),
                                out BPMSetting bpmsetting))
                        {
                            if (dataParser_Offset_year == null)
                            {
                                dataParser_Offset_year = new DataParser();
                            }
                            dataParser_Offset_year.offsetYear = bpmsetting.OffsetYear;
                            return bpmsetting;
                        }



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return null;
        }

        public bool ClearData(DataPartition dataPartition, string ID = null, int retry = 3)
        {
            if (CanCommunication)
            {
                if (ID == null)
                {
                    for (var i = 0; i < retry; i++)
                    {
                        try
                        {
                            if (ID == null)
                            {
                                ID = ReadID();
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    if (ID == null)
                    {
                        return false;
                    }
                }

                for (var i = 0; i < retry; i++)
                {
                    try
                    {
                        var settingArray = new BitArray(new int[] { (int)dataPartition });

                        if (SendIDAndClearData(ID, settingArray[0], settingArray[1], settingArray[2], settingArray[3]))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return false;
        }

        public bool WriteABPSetting(ABPSetting abpsetting, int retry = 3)
        {
            if (CanCommunication)
            {
                for (var i = 0; i < retry; i++)
                {
                    try
                    {


                        if (SendABPSetting(abpsetting))
                        {
                            return true;
                        }



                    }
                    catch
                    {
                        // ignored
                    }

                    SpinWait.SpinUntil(() => false, 500);
                }
            }
            else
            {
                ShowConnectDeviceMsg();
            }

            return false;
        }

        private void ShowConnectDeviceMsg()
        {
        }

        private void ShowDecodeErrMsg()
        {
        }

        #endregion

        public event ConnectedDelegate OnConnected;
        public event DisconnectedDelegate OnDisconnected;

        public delegate void ConnectedDelegate();

        public delegate void DisconnectedDelegate();



        #region Automatic Property

#pragma warning disable IDE1006
        //--- 系統框架

        /// <summary>
        /// 取得或設定一個 Boolean 值，表示裝置是否已通上電源。
        /// </summary>
        public bool CanCommunication { get; private set; }

        /// <summary>
        /// 自動重設
        /// </summary>
        public AutoResetEvent AutoResetEvent { get; set; } = new AutoResetEvent(false);

        /// <summary>
        /// 上次接收資料的時間。
        /// </summary>
        public long LastTime_Of_ReceivedData { get; set; }

        /// <summary>
        /// 接收到的 byte 陣列
        /// </summary>
        public List<byte> MessageReceiced { get; set; } = new List<byte>();

        /// <summary>
        /// 指令
        /// </summary>
        public static CmdEnum CommandType { get; set; } = CmdEnum.None;

        public enum CmdEnum
        {
            None = 0,
            ReadID = 1,
            RequestDeviceVer = 2,
            ReadCasualData = 3,
            ReadDiagnosticData = 4,
            ReadABPDataE315 = 5,
            ReadABPData = 6,
            ReadMemoData = 7,
            ReadDeviceDateTime = 8,
            ReadBPMSetting = 9,
            ReadABPSetting = 10,
            ReadFiveScheduleSetting = 11,
            ReadSerialNumber = 12,
            ReadBTModuleName = 13,
            ReadDeviceID = 14,
            ReadMeasureTimes = 15,
        }

        /// <summary>
        /// 儲存回傳的 Data 陣列
        /// </summary>
        private byte[] dataAry = new byte[MaxDataSize];

        /// <summary>
        /// 資料的長度
        /// </summary>
        private static int MaxDataSize { get; set; } = 6500;

        //-- 用於設置的變數

        /// <summary>
        /// 用於設置現在時間時方便計數
        /// </summary>
        private int setDatetimeCount;

        /// <summary>
        /// 用於設置ID之前先刪除資料時方便計數
        /// </summary>
        private int setIDOrClearDataCount;

        /// <summary>
        /// 用於設置ABP時計數器
        /// </summary>
        private int setABPDataCount;

        /// <summary>
        /// 用於設置Way5ABP時計數器
        /// </summary>
        private int set5ScheduleDataCount;

        /// <summary>
        /// 代表設置序號的次數
        /// </summary>
        private int setSNDataCount;

        //--- 其他

        private struct FlagStruct
        {
            public bool SendIDAndClearData;
            public bool SendPCDateTime;
            public bool SendABPSetting;
            public bool ReadBPMSetting;
            public bool ReadABPSetting;

            public bool ReadUsualData;
            public bool ReadDiagnosticData;
            public bool ReadABPData;
            public bool ReadMemoData;

            public bool CheckData;

            public bool ReadFiveScheduleSetting;
            public bool SendFiveScheduleSetting;
            public bool ReadSerialNumber;
            public bool SendSerialNumber;

            public bool isTimeOut;
        }

        /// <summary>
        /// 旗號結構
        /// </summary>
        private FlagStruct Flags;

        /// <summary>
        /// 當設置現在時間完成時
        /// </summary>
        private bool setDatetimeFinish;

        /// <summary>
        /// 當設置ID完成時
        /// </summary>
        private bool setIDFinish;

        /// <summary>
        /// 當設置ABP資料完成時
        /// </summary>
        private bool setABPDataFinish;

        /// <summary>
        /// 設置序號的旗號 
        /// </summary>
        private bool setSNFinish;

        /// <summary>
        /// 設置現在時間的旗號
        /// </summary>
        private bool setDatetimeFlag;

        /// <summary>
        /// 設置ID的旗號
        /// </summary>
        private bool setIDFlag;

        /// <summary>
        /// 設置ABP資料的旗號
        /// </summary>
        private bool setABPDataFlag;

        /// <summary>
        /// 設置五筆ABP的旗號
        /// </summary>
        private bool setFiveScheduleFlag;

        /// <summary>
        /// 當設置Way5ABP資料完成時
        /// </summary>
        private bool set5ScheduleDataFinish;

        /// <summary>
        /// 設置序號的旗號
        /// </summary>
        private bool setSNFlag;

        /// <summary>
        /// 計時器
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// USBID的設置
        /// </summary>
        private UsbHidDevice hidDevice;

        private DataParser dataParser_Offset_year;

        /// <summary>
        /// 資料的計數
        /// </summary>
        private int dataCount;

        /// <summary>
        /// 資料的長度
        /// </summary>
        private int dataNo;

        /// <summary>
        /// 資料的大小
        /// </summary>
        private int dataSize;

        [DllImport("KeyValidator.dll", EntryPoint = "Validate")]
        public static extern bool Validate_x86(string key);

        [DllImport("KeyValidator.dll", EntryPoint = "Validate")]
        public static extern bool Validate_x64(string key);

        #endregion

        #region 建構子

        /// <summary>
        /// 建構子
        /// </summary>
        public ZENRANIX_I(string key)
        {
            if (!CheckKey(key))
            {
                throw new NotValidKeyException("The key is not valid.");
            }

            Task.Run(() =>
            {
                WaitConnect();
            });
        }

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="hidDevice"></param>
        public ZENRANIX_I(UsbHidDevice hidDevice, string key)
        {
            if (!CheckKey(key))
            {
                throw new NotValidKeyException("The key is not valid.");
            }

            this.hidDevice = hidDevice;
            VID = hidDevice.Vid;
            this.hidDevice.OnConnected += HidDevice_OnConnected;
            this.hidDevice.OnDisConnected += HidDevice_OnDisConnected;
            this.hidDevice.DataReceived += new UsbHidDevice.DataReceivedDelegate(ReceiveData);
            this.hidDevice.SetFeature(Variable.BaudRate);
            HidDevice_OnConnected(hidDevice);
        }

        ~ZENRANIX_I()
        {
            DisConnect();
        }

        public void DisConnect()
        {
            if (hidDevice != null)
            {
                hidDevice.Dispose();
            }
        }

        private void WaitConnect()
        {
            while (true)
            {
                if (hidDevice == null || (!hidDevice.IsDeviceConnected))
                {
                    var hidDevices = DeviceDiscovery.FindHidDevices(new VidPidMatcher(Variable.VID, Variable.PID));
                    if (hidDevices.Count > 0)
                    {
                        VID = Variable.VID;
                        hidDevice = new UsbHidDevice(hidDevices[0].Key, true);
                        hidDevice.OnConnected += HidDevice_OnConnected;
                        hidDevice.OnDisConnected += HidDevice_OnDisConnected;
                        hidDevice.DataReceived += new UsbHidDevice.DataReceivedDelegate(ReceiveData);
                        hidDevice.SetFeature(Variable.BaudRate);
                        HidDevice_OnConnected(hidDevice);
                    }
                    else
                    {
                        hidDevices = DeviceDiscovery.FindHidDevices(new VidPidMatcher(Variable.VID_Second, Variable.PID_Second));

                        if (hidDevices.Count > 0)
                        {
                            VID = Variable.VID_Second;

                            hidDevice = new UsbHidDevice(hidDevices[0].Key, true);
                            hidDevice.OnConnected += HidDevice_OnConnected;
                            hidDevice.OnDisConnected += HidDevice_OnDisConnected;
                            hidDevice.DataReceived += new UsbHidDevice.DataReceivedDelegate(ReceiveData);
                            hidDevice.SetFeature(Variable.BaudRate);
                            HidDevice_OnConnected(hidDevice);
                        }
                    }
                }

                SpinWait.SpinUntil(() => false, 200);
            }
        }

        private void HidDevice_OnConnected(UsbHidDevice usbHidDevice)
        {
            timer = new System.Timers.Timer();
            CanCommunication = true;
            timer.Elapsed += Timer_Elapsed;
            timer.Interval = 5000;
            OnConnected?.Invoke();
        }

        private void HidDevice_OnDisConnected(UsbHidDevice usbHidDevice)
        {
            if (hidDevice != null)
            {
                hidDevice.OnConnected -= HidDevice_OnConnected;
                hidDevice.OnDisConnected -= HidDevice_OnDisConnected;
                hidDevice.DataReceived -= ReceiveData;
                hidDevice.Dispose();
                hidDevice = null;
            }

            CanCommunication = false;
            timer.Stop();
            timer.Dispose();
            OnDisconnected?.Invoke();
        }
        public static bool Validate(string key)
        {
            return (IntPtr.Size == 8) ? Validate_x64(key) : Validate_x86(key);
        }

        public static bool CheckKey(string key)
        {
            try
            { 
                return Validate(key);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 計時器逾時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Flags.isTimeOut = true;
            timer.Enabled = false;
        }

        /// <summary>
        /// 移除裝置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            OnDisconnected?.Invoke();
            RemoveDevice();
            Initiation();
        }

        /// <summary>
        /// 裝置進來
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            OnConnected?.Invoke();
        }

        /// <summary>
        /// 移除裝置
        /// </summary>
        private void RemoveDevice()
        {
            CanCommunication = false;
        }

        /// <summary>
        /// 取得三段的byte
        /// </summary>
        /// <param name="RawDataByteAry"></param>
        private void GetByteNeedReceive(byte[] RawDataByteAry)
        {
            // 持續接收的byte數量
            string keepReceiveCountString = String.Empty;

            if (VID == 0x04D9)
            {
                for (int i = 0; i < RawDataByteAry[1]; i++)
                {
                    dataAry[dataCount] = RawDataByteAry[2 + i];
                    dataCount++;
                }

                return;
            }

            for (int i = 1; i < 10; i++)
            {
                // Change type to string
                keepReceiveCountString = "F" + i;

                if (String.Format("{0:X2}", RawDataByteAry[1], 16) == keepReceiveCountString)
                {
                    for (int k = 2; k < (i + 2); k++)
                    {
                        dataAry[dataCount] = RawDataByteAry[k];
                        dataCount++;
                    }
                }
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Initiation()
        {
            CommandType = CmdEnum.None;
            dataAry = new byte[MaxDataSize];
            dataCount = 0;
        }

        /// <summary>
        /// 接收到資料時
        /// </summary>
        /// <param name="rawDataByteAry">传递过来的数据</param>
        private void ReceiveData(byte[] rawDataByteAry)
        {
#if DEBUG == false
            timer.Enabled = false;
            if (Flags.SendABPSetting || Flags.SendIDAndClearData || Flags.SendPCDateTime || Flags.ReadMemoData ||
                Flags.SendFiveScheduleSetting || Flags.SendSerialNumber || Flags.ReadABPData)
            {
                timer.Interval = 8000;
            }
            else
            {
                timer.Interval = 5000;
            }

            timer.Enabled = true;
#endif

            // 確認接收到的狀態
            if (rawDataByteAry[2] == 0x06)
            {

                if (CanCommunication == false)
                {
                    CanCommunication = true;
                }

                GetByteNeedReceive(rawDataByteAry);

                if (Flags.ReadUsualData || Flags.ReadDiagnosticData || Flags.ReadABPData || Flags.ReadMemoData)
                {
                    Flags.CheckData = true;
                }

                // 是否正在設置現在時間
                if (Flags.SendPCDateTime)
                {
                    Flags.SendPCDateTime = false;
                    setDatetimeFlag = true;

                    Thread senderThread = new Thread(SendSetTimeCommand) { IsBackground = true };
                    senderThread.Start();
                }

                if (setDatetimeFlag)
                {
                    setDatetimeCount++;

                    if (setDatetimeCount > 1)
                    {
                        setDatetimeFlag = false;
                        setDatetimeCount = 0;
                        setDatetimeFinish = true;
                    }
                }

                // 是否正在設置ID
                if (Flags.SendIDAndClearData)
                {
                    Flags.SendIDAndClearData = false;
                    setIDFlag = true;

                    Thread senderThread = new Thread(SendSetIDCommand) { IsBackground = true };
                    senderThread.Start();
                }

                if (setIDFlag)
                {
                    setIDOrClearDataCount++;

                    if (setIDOrClearDataCount > 1)
                    {
                        setIDFlag = false;
                        setIDOrClearDataCount = 0;
                        setIDFinish = true;
                    }
                }


                // 是否正在設置ABP
                if (Flags.SendABPSetting)
                {
                    Flags.SendABPSetting = false;
                    setABPDataFlag = true;

                    Thread senderThread = new Thread(SendSetABPCommand) { IsBackground = true };
                    senderThread.Start();
                }

                if (setABPDataFlag)
                {
                    setABPDataCount++;

                    if (setABPDataCount > 1)
                    {
                        setABPDataFlag = false;
                        setABPDataCount = 0;
                        setABPDataFinish = true;
                    }
                }

                if (Flags.SendFiveScheduleSetting)
                {
                    Flags.SendFiveScheduleSetting = false;
                    setFiveScheduleFlag = true;
                    Thread senderThread = new Thread(SendSet5ScheduleCommand) { IsBackground = true };
                    senderThread.Start();
                }

                if (setFiveScheduleFlag)
                {
                    set5ScheduleDataCount++;

                    if (set5ScheduleDataCount > 1)
                    {
                        setFiveScheduleFlag = false;
                        set5ScheduleDataCount = 0;
                        set5ScheduleDataFinish = true;
                    }
                }

            }
            else if (dataAry[0] == 0x06)
            {
                Flags.CheckData = false;
                GetByteNeedReceive(rawDataByteAry);

                // ID
                if (dataCount == 33 && this.CheckCommand() == CmdEnum.ReadID)
                {
                    CommandType = CmdEnum.ReadID;
                }

                // PCProgram_version
                if (dataCount == 13)
                {
                    if (Flags.ReadBPMSetting)
                    {
                        CommandType = CmdEnum.ReadBPMSetting;
                        Flags.ReadBPMSetting = false;
                    }
                    else if (Flags.ReadABPSetting)
                    {
                        CommandType = CmdEnum.ReadABPSetting;
                        Flags.ReadABPSetting = false;
                    }
                    else if (Flags.ReadMemoData)
                    {
                        CommandType = CmdEnum.ReadMemoData;
                        Flags.ReadMemoData = false;
                    }
                    else if (Flags.ReadABPData)
                    {
                        CommandType = CmdEnum.ReadABPData;
                        Flags.ReadABPData = false;
                    }
                    else
                    {
                        CommandType = CmdEnum.RequestDeviceVer;
                    }
                }

                // DateTime

                if (dataCount == 17 && this.CheckCommand() == CmdEnum.ReadDeviceDateTime)
                {
                    CommandType = CmdEnum.ReadDeviceDateTime;
                }

                // Read Usual
                if (Flags.ReadUsualData && dataCount > 7)
                {
                    if (dataAry[7] == 0x00)
                    {
                        dataNo = dataAry[1] - 2;
                        dataSize = 16 + (dataNo + 1) * 7;
                    }
                    else
                    {
                        dataSize = 1766;
                    }

                    if (dataCount == dataSize)
                    {
                        CommandType = CmdEnum.ReadCasualData;
                        dataSize = 0;
                        Flags.ReadUsualData = false;
                    }
                }

                // Read Diagnosis
                if (Flags.ReadDiagnosticData && dataCount == 422)
                {
                    CommandType = CmdEnum.ReadDiagnosticData;
                    Flags.ReadDiagnosticData = false;
                }

                // Read Way5 ABPM
                if (Flags.ReadFiveScheduleSetting && dataCount == 21)
                {
                    CommandType = CmdEnum.ReadFiveScheduleSetting;
                    Flags.ReadFiveScheduleSetting = false;
                }

                if (Flags.ReadSerialNumber && dataCount == 21)
                {
                    CommandType = CmdEnum.ReadSerialNumber;
                    Flags.ReadSerialNumber = false;
                }
            }
            Flags.isTimeOut = false;

        }

        /// <summary>
        /// 查詢接收資料目前所在狀態
        /// </summary>
        private CmdEnum CheckCommand()
        {
            CmdEnum resultCommand = CmdEnum.None;

            byte[] idSuffix = { 0x2C, 0x30, 0x35, 0x2E, 0x30, 0x30, 0x0D, 0x0A };
            byte[] SetDataTime = { 0x32, 0x30 };

            try
            {
                switch (dataCount)
                {
                    // PCProgram_version
                    case 13:
                        resultCommand = CmdEnum.RequestDeviceVer;
                        break;

                    // ID
                    case 33:
                        int suffixIndex = 23;

                        for (int j = 0; j < idSuffix.Length; j++)
                        {
                            if (dataAry[suffixIndex] != idSuffix[j])
                            {
                                break;
                            }
                            resultCommand = CmdEnum.ReadID;
                            suffixIndex++;
                        }

                        break;
                    // SetDateTime
                    case 17:
                        int countSetDataTime = 7;

                        for (int j = 0; j < SetDataTime.Length; j++)
                        {
                            if (dataAry[countSetDataTime] != SetDataTime[j])
                            {
                                break;
                            }
                            resultCommand = CmdEnum.ReadDeviceDateTime;
                            countSetDataTime++;
                        }

                        break;
                }
            }
            catch (Exception)
            {
            }

            return resultCommand;
        }

        #region 設置


        /// <summary>
        /// 設置現在時間
        /// </summary>
        private void SendSetTimeCommand()
        {
            byte[] datetimeCmdByteArray = new byte[14];

            // 加入命令
            datetimeCmdByteArray[6] = 0x32;
            datetimeCmdByteArray[7] = 0x30;

            // 拿去發送的指令
            byte[] datetimeCmd = new byte[9];
            datetimeCmd[0] = 0x00;
            datetimeCmd[1] = 0x07;

            // 加入時間
            char[] year = DateTime.Now.Year.ToString().ToCharArray();

            byte year1 = Convert.ToByte(year[2]);
            byte year2 = Convert.ToByte(year[3]);

            datetimeCmdByteArray[4] = year1;
            datetimeCmdByteArray[5] = year2;
            char[] month = string.Format("{0:00}", DateTime.Now.Month).ToCharArray();
            byte month1 = Convert.ToByte(month[0]);
            byte month2 = Convert.ToByte(month[1]);

            datetimeCmdByteArray[0] = month1;
            datetimeCmdByteArray[1] = month2;
            char[] day = string.Format("{0:00}", DateTime.Now.Day).ToCharArray();
            byte day1 = Convert.ToByte(day[0]);
            byte day2 = Convert.ToByte(day[1]);

            datetimeCmdByteArray[2] = day1;
            datetimeCmdByteArray[3] = day2;
            char[] hour = string.Format("{0:00}", DateTime.Now.Hour).ToCharArray();
            byte hour1 = Convert.ToByte(hour[0]);
            byte hour2 = Convert.ToByte(hour[1]);

            datetimeCmdByteArray[8] = hour1;
            datetimeCmdByteArray[9] = hour2;
            char[] min = string.Format("{0:00}", DateTime.Now.Minute).ToCharArray();
            byte min1 = Convert.ToByte(min[0]);
            byte min2 = Convert.ToByte(min[1]);

            datetimeCmdByteArray[10] = min1;
            datetimeCmdByteArray[11] = min2;
            char[] sec = string.Format("{0:00}", DateTime.Now.Second).ToCharArray();
            byte sec1 = Convert.ToByte(sec[0]);
            byte sec2 = Convert.ToByte(sec[1]);

            datetimeCmdByteArray[12] = sec1;
            datetimeCmdByteArray[13] = sec2;

            // 計算檢查碼
            byte sum = 0x00;

            for (int i = 0; i < 14; i++)
            {
                sum += datetimeCmdByteArray[i];
            }

            Encoding encoding = Encoding.ASCII;
            char[] sumStr_Char = String.Format("{0:X2}", sum).ToCharArray();
            char[] sumStr_Char_Need = { sumStr_Char[sumStr_Char.Length - 2], sumStr_Char[sumStr_Char.Length - 1] };
            byte[] sumStr_Byte = encoding.GetBytes(sumStr_Char_Need);

            // 發送
            for (int j = 0; j < 2; j++)
            {
                for (int i = 2; i < 9; i++)
                {
                    datetimeCmd[i] = datetimeCmdByteArray[j * 7 + i - 2];
                }

                SendMessage(datetimeCmd);
            }

            datetimeCmd = new byte[] { 0x00, 0x02, sumStr_Byte[1], sumStr_Byte[0], 0x00, 0x00, 0x00, 0x00, 0x00 };
            SendMessage(datetimeCmd);
            this.Initiation();
        }

        /// <summary>
        /// 設置ID
        /// </summary>
        private void SendSetIDCommand()
        {
            byte[] id;

            // 拿去發送的指令
            byte[] cmd = new byte[9];
            cmd[0] = 0x00;
            cmd[1] = 0x07;

            // 加入ID
            id = Command.ClearDataAndSetID;

            // 前四包
            for (int j = 0; j < 4; j++)
            {
                for (int i = 2; i < 9; i++)
                {
                    cmd[i] = id[j * 7 + i - 2];
                }

                SendMessage(cmd);
            }

            // 最後一包
            cmd[1] = 0x03;
            cmd[8] = 0x00;

            for (int i = 2, j = 28; i < 8; i++, j++)
            {
                cmd[i] = id[j];
            }

            SendMessage(cmd);
            SpinWait.SpinUntil(() => false, 10);
            cmd[2] = 0x00;
            cmd[3] = 0x00;
            cmd[4] = 0x00;

            SendMessage(cmd);
            this.Initiation();
        }

        /// <summary>
        /// 設置ABP
        /// </summary>
        private void SendSetABPCommand()
        {
            byte[] cmd = new byte[9];

            cmd[0] = 0x00;
            cmd[1] = 0x07;

            // 加入ABP設定值
            for (int i = 2; i < 9; i++)
            {
                cmd[i] = Command.ABPSettingByteAry[i - 2];
            }

            SendMessage(cmd);

            // 最後一包
            cmd[1] = 0x06;
            cmd[8] = 0x00;

            for (int i = 2; i < 8; i++)
            {
                cmd[i] = Command.ABPSettingByteAry[i + 5];
            }

            SendMessage(cmd);
        }

        /// <summary>
        /// 取得設定ID的Byte值
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        private static byte[] SetIDByte(string ID)
        {
            byte[] padded = new byte[22];

            // 取得字串對應的byte值
            byte[] idBytes = FormatTransfer.StringToByte(ID);

            for (int i = 0; i < padded.Length; i++)
            {
                padded[i] = 0x30;
            }

            for (int i = 0; i < idBytes.Length; i++)
            {
                if (idBytes[i] == 0x00)
                {
                    break;
                }

                padded[i] = idBytes[i];
            }

            return padded;
        }

        /// <summary>
        /// 送出訊息
        /// </summary>
        /// <param name="message"></param>
        private bool SendMessage(byte[] message)
        {
            if(this.VID == 0x04B4)
            {
               return this.hidDevice.SendMessage(message);
            }

            bool rtBoolean = false;

            for (int i = 0; i < message.Length; i += (hidDevice.InputReportByteLength - 2))
            {
                byte[] clone = new byte[hidDevice.InputReportByteLength - 2];
                int behindIndex = System.Math.Min(clone.Length, message.Length - i);
                System.Array.Copy(message, i + 2, clone, 0, behindIndex - 2);
                var smessage = new CommandMessage(message[1], clone, hidDevice.InputReportByteLength);
                rtBoolean = hidDevice.SendMessage(smessage);
            }

            return rtBoolean;
        }

        #endregion

        #endregion

        #region 讀取命令

        /// <summary>
        /// 寫入命令
        /// </summary>
        /// <param name="commandType"></param>
        /// <returns></returns>
        private byte[] WriteCmd(CmdEnum commandType)
        {
            dataCount = 0;
            dataAry[0] = 0x00;
            dataAry[1] = 0x00;
            Flags.CheckData = false;
            int sleepTime = 200;

            try
            {
                int previousCount = -1;

                switch (commandType)
                {
                    case CmdEnum.ReadID:
                        SendMessage(Command.DoCommand(0x24));

                        break;

                    case CmdEnum.RequestDeviceVer:
                        SendMessage(Command.DoCommand(0x3E));

                        break;

                    case CmdEnum.ReadDeviceDateTime:
                        SendMessage(Command.DoCommand(0x26));
                        break;

                    case CmdEnum.ReadCasualData:
                        SendMessage(Command.DoCommand(0x28));
                        break;

                    case CmdEnum.ReadDiagnosticData:
                        SendMessage(Command.DoCommand(0x29));
                        break;
                    case CmdEnum.ReadABPDataE315:
                        sleepTime = 300;
                        SendMessage(Command.DoCommand(0x40));
                        break;
                    case CmdEnum.ReadABPData:
                        sleepTime = 300;
                        SendMessage(Command.DoCommand(0x30));
                        break;

                    case CmdEnum.ReadBPMSetting:
                        SendMessage(Command.DoCommand(0xF0));
                        break;

                    case CmdEnum.ReadABPSetting:
                        SendMessage(Command.DoCommand(0xF2));
                        break;

                    case CmdEnum.ReadMemoData:
                        SendMessage(Command.DoCommand(0x31));
                        break;

                    case CmdEnum.ReadFiveScheduleSetting:
                        SendMessage(Command.DoCommand(0xF4));
                        break;

                    case CmdEnum.ReadSerialNumber:
                        SendMessage(Command.DoCommand(0xF8));
                        break;
                    case CmdEnum.ReadBTModuleName:
                        SendMessage(Command.DoCommand(0xF6));
                        break;
                    case CmdEnum.ReadDeviceID:
                        SendMessage(Command.DoCommand(0xFA));
                        break;
                    case CmdEnum.ReadMeasureTimes:
                        SendMessage(Command.DoCommand(0xFC));
                        break;
                }

                do
                {
                    previousCount = dataCount;
                    SpinWait.SpinUntil(() => false, sleepTime);
                } while (previousCount != dataCount);
            }
            catch (NullReferenceException)
            {
            }

            byte[] byArray = new byte[dataCount];

            Array.Copy(dataAry, 0, byArray, 0, dataCount);
            this.Initiation();

            return byArray;
        }

        /// <summary>
        /// 設置現在時間
        /// </summary>
        public bool SendPCDateTime()
        {
            Flags.SendPCDateTime = true;
            SendMessage(Command.DoCommand(0x27));

            SpinWait.SpinUntil(() => false, 200);
            SpinWait.SpinUntil(() => setDatetimeFinish || Flags.isTimeOut, 1000);
            if (Flags.isTimeOut || !setDatetimeFinish)
            {
                Flags.isTimeOut = false;
                setDatetimeCount = 0;
                setDatetimeFlag = false;
                return false;
            }
            setDatetimeFinish = false;
            return true;
        }

        public bool SendABPSetting(ABPSetting abpsetting)
        {
            Flags.SendABPSetting = true;
            Command.SetABPSettingByteAry(abpsetting);
            SendMessage(Command.DoCommand(0xF3));

            SpinWait.SpinUntil(() => false, 200);
            SpinWait.SpinUntil(() => setABPDataFinish || Flags.isTimeOut, 1000);
            if (Flags.isTimeOut || !setABPDataFinish)
            {
                Flags.isTimeOut = false;
                setABPDataCount = 0;
                setABPDataFlag = false;
                return false;
            }
            setABPDataFinish = false;
            return true;
        }


        private static void SetMaxDataSize(int dataNumber)
        {
            MaxDataSize = dataNumber * 32 + 34;
        }



        /// <summary>
        /// 發送清除資料命令
        /// </summary>
        /// <param name="ID"></param>
        public bool SendIDAndClearData(string ID, bool clearCasual, bool clearDiag, bool clearABP, bool clearMemo)
        {
            Flags.SendIDAndClearData = true;
            Command.SetClearDataAndSetID(SetIDByte(ID), clearCasual, clearDiag, clearABP, clearMemo);
            SendMessage(Command.DoCommand(0x23));

            SpinWait.SpinUntil(() => false, 200);

            SpinWait.SpinUntil(() => setIDFinish || Flags.isTimeOut, 5000);
            if (Flags.isTimeOut || !setIDFinish)
            {
                Flags.isTimeOut = false;
                setIDOrClearDataCount = 0;
                setIDFlag = false;
                return false;
            }
            setIDFinish = false;
            return true;
        }

        /// <summary>
        /// 發送5時程ABPM設定
        /// </summary>
        public bool Send5ScheduleSetting(ABPM_5ScheduleObj fiveSchedule)
        {
            Command.SetABPSetBuffer(fiveSchedule);
            Flags.SendFiveScheduleSetting = true;
            SendMessage(Command.DoCommand(0xF5));

            SpinWait.SpinUntil(() => false, 200);
            SpinWait.SpinUntil(() => this.set5ScheduleDataFinish || Flags.isTimeOut, 8000);
            if (Flags.isTimeOut || !this.set5ScheduleDataFinish)
            {
                Flags.isTimeOut = false;
                set5ScheduleDataCount = 0;
                setFiveScheduleFlag = false;
                return false;
            }
            set5ScheduleDataFinish = false;
            return true;
        }

        /// <summary>
        /// 設置5時程ABPM
        /// </summary>
        private void SendSet5ScheduleCommand()
        {
            byte[] ABPSetBuffer = Command.ABPSetBuffer;
            byte[] cmd = new byte[9];

            cmd[0] = 0x00;
            cmd[1] = 0x07;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 2; j < 9; j++)
                {
                    cmd[j] = ABPSetBuffer[i * 7 + j - 2];
                }

                SendMessage(cmd);
            }

            this.Initiation();
        }
    }
    #endregion
}
