using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connection.Class;
using UsbHid;
using UsbHid.USB.Classes;
using BriveLix.Models.Enums;

namespace BriveLix
{
    /// <summary>
    /// The one monitor the program talks to. It watches USB for the ID pairs the drivers know,
    /// tells the monitor's family apart by asking it (the families share bridge IDs), and keeps
    /// that family's driver in its device object (O3, Office, Office_I, Vascular, Home_Series,
    /// ZENRANIX_I); Bluetooth links go through Connection.ConnectBLE. DeviceName says which
    /// monitor is connected (None when none), and the events tell the windows.
    /// </summary>
    public static class ConnectionHelper
    {
        /// <summary>Monitor kinds; the values are stored in the database (Data.Device). The ones
        /// a monitor connects as are its reply/device byte (0x27 Home, 0x29 O3-I, 0x41 O3,
        /// 0x42 Office II, 0x43 Office Vascular); the others mark the kind of a downloaded set.</summary>
        public enum DeviceEnum
        {
            None = 0,
            TalleTixHome = 39,
            TalleTixO3_I = 41,
            TalleTixOffice_I_AFIB = 44,
            TalleTixOffice_I_ABI = 45,
            TalleTixO3_II = 65,
            Office_II = 66,
            TalleTixOffice_Vasculr = 67,
            TalleTixHome_Diagnostic = 625,
            TalleTixHomeA = 634,
            TalleTixO3_I_Manual = 656,
            TalleTixO3_I_7Days = 657,
            Type3 = TalleTixO3_I_7Days,
            TalleTixO3_II_Manua = 1040,
            TalleTixHomeA_Diagnostic = 10145,
        }

        public enum Enum_ConnectionPath { USB, BLE }

        /// <summary>Device names; the Bluetooth scan looks for these names, so the families with a
        /// Bluetooth link use their drivers' advertised names.</summary>
        public static readonly Dictionary<int, string> DeviceDictionary = new Dictionary<int, string>
        {
            { (int)DeviceEnum.TalleTixHome, "TalleTix Home" },
            { (int)DeviceEnum.TalleTixHome_Diagnostic, "TalleTix Home" },
            { (int)DeviceEnum.TalleTixHomeA, WBP_Home.WBP_Home.BLEName },
            { (int)DeviceEnum.TalleTixHomeA_Diagnostic, WBP_Home.WBP_Home.BLEName },
            { (int)DeviceEnum.TalleTixO3_I, ZENRANIX.ZENRANIX.BLEName },
            { (int)DeviceEnum.TalleTixO3_I_Manual, ZENRANIX.ZENRANIX.BLEName },
            { (int)DeviceEnum.TalleTixO3_I_7Days, ZENRANIX.ZENRANIX.BLEName },
            { (int)DeviceEnum.TalleTixO3_II, ZENRANIX.ZENRANIX.BLEName },
            { (int)DeviceEnum.TalleTixO3_II_Manua, ZENRANIX.ZENRANIX.BLEName },
            { (int)DeviceEnum.TalleTixOffice_I_AFIB, WBP_Office_I.WBP_Office_I.BLEName + " AFIB" },
            { (int)DeviceEnum.TalleTixOffice_I_ABI, WBP_Office_I.WBP_Office_I.BLEName + " ABI" },
            { (int)DeviceEnum.Office_II, WBP_Office.WBP_Office.BLEName },
            { (int)DeviceEnum.TalleTixOffice_Vasculr, WBP_Office_Vascular.WBP_Office_Vascular.BLEName },
        };

        /// <summary>Generation shown after the device name (index 1: first, 2: second).</summary>
        public static readonly Dictionary<int, string> GenerationDictionary = new Dictionary<int, string>
        {
            { 0, "" }, { 1, " 1G " }, { 2, " 2G " },
        };

        /// <summary>Home model by its AFIB (HomeAUI) bit.</summary>
        public static readonly Dictionary<bool, string> HomeSeriesDictionary = new Dictionary<bool, string>
        {
            { false, "TalleTix Home" }, { true, WBP_Home.WBP_Home.BLEName },
        };

        /// <summary>Model in a report's title by device code (6341: a Home A with Bluetooth).</summary>
        public static readonly Dictionary<int, string> PDFDeviceDictionary = new Dictionary<int, string>
        {
            { (int)DeviceEnum.TalleTixHome, "Home" }, { (int)DeviceEnum.TalleTixHome_Diagnostic, "Home" },
            { (int)DeviceEnum.TalleTixHomeA, "Home A" }, { (int)DeviceEnum.TalleTixHomeA_Diagnostic, "Home A" }, { 6341, "Home A BT" },
            { (int)DeviceEnum.TalleTixO3_I, "O3 1G" }, { (int)DeviceEnum.TalleTixO3_I_Manual, "O3 1G" }, { (int)DeviceEnum.TalleTixO3_I_7Days, "O3 1G" },
            { (int)DeviceEnum.TalleTixO3_II, "O3 2G" }, { (int)DeviceEnum.TalleTixO3_II_Manua, "O3 2G" },
            { (int)DeviceEnum.TalleTixOffice_I_AFIB, "Office I AFIB" }, { (int)DeviceEnum.TalleTixOffice_I_ABI, "Office I ABI" },
            { (int)DeviceEnum.Office_II, "Office 2G" }, { (int)DeviceEnum.TalleTixOffice_Vasculr, "Office Vascular" },
        };

        /// <summary>Model number in a report's title by model.</summary>
        public static readonly Dictionary<string, string> PDFDeviceModelNumDictionary = new Dictionary<string, string>
        {
            { "Home", "HOME" }, { "Home A", "HOME-A" }, { "Home A BT", "HOME-A-BT" },
            { "O3 1G", "O3-1G" }, { "O3 Afib 1G", "O3-1G-AFIB" }, { "O3 2G", "O3-2G" },
            { "Office I AFIB", "OFFICE-I-AFIB" }, { "Office I ABI", "OFFICE-I-ABI" },
            { "Office 2G", "OFFICE-2G" }, { "Office Vascular", "OFFICE-VASCULAR" },
        };

        /// <summary>Key handed to the drivers. It is no licence: the O3-I driver checks its key
        /// itself and refuses this one.</summary>
        private const string Key = "<device-key>";

        /// <summary>The USB ID pairs the drivers use (bridge VID, PID).</summary>
        private static readonly (uint Vid, uint Pid)[] UsbIds = { (0x04E9, 0xB594), (0x04D9, 0xB554), (0x04B4, 0x5500), (0x04D9, 0xB564) };

        public static ZENRANIX.ZENRANIX O3 { get; private set; }
        public static WBP_Office.WBP_Office Office { get; private set; }
        public static WBP_Office_I.WBP_Office_I Office_I { get; private set; }
        public static WBP_Office_Vascular.WBP_Office_Vascular Vascular { get; private set; }
        public static WBP_Home.WBP_Home Home_Series { get; private set; }
        public static global::ZENRANIX_I.ZENRANIX_I ZENRANIX_I { get; private set; }

        public static DeviceEnum DeviceName { get; private set; } = DeviceEnum.None;
        public static Enum_ConnectionPath ConnectionPath { get; private set; } = Enum_ConnectionPath.USB;

        /// <summary>Features of the connected monitor, set by the windows from what it reports.</summary>
        public static bool CBP { get; set; }
        public static bool AFIB { get; set; }
        public static bool PWV { get; set; }
        public static bool ABI { get; set; }
        public static bool ABI_Wave { get; set; }

        public static event Action OnConnecting;
        public static event Action OnConnected;
        public static event Action OnDisConnected;
        public static event Action OnTimeout;

        public static class DeviceSwitch
        {
            /// <summary>False while the connected monitor cannot be used (its driver refused to
            /// start): the program then sends it nothing.</summary>
            public static bool IsCurrentDeviceEnable { get; internal set; } = true;
        }

        private static readonly object sync = new object();
        private static readonly ManualResetEventSlim bleIdle = new ManualResetEventSlim(true);
        private static Thread watcher;
        private static object current;
        private static string failedPath;

        public static Option GetOptions()
        {
            return (AFIB ? Option.AFIB : Option.None) | (CBP ? Option.CBP : Option.None)
                | (PWV ? Option.PWV : Option.None) | (ABI ? Option.ABI : Option.None);
        }

        public static void ResetOptions()
        {
            CBP = AFIB = PWV = ABI = ABI_Wave = false;
        }

        /// <summary>Starts watching USB; a monitor plugged in is connected.</summary>
        public static void Init()
        {
            lock (sync)
            {
                if (watcher != null)
                    return;
                watcher = new Thread(WatchUsb) { IsBackground = true, Name = "ConnectionHelper USB watch" };
                watcher.Start();
            }
        }

        private static void WatchUsb()
        {
            while (true)
            {
                // Waits first, so the windows that call Init can attach their handlers.
                Thread.Sleep(500);
                if (DeviceName == DeviceEnum.None && bleIdle.IsSet)
                {
                    var found = UsbIds.SelectMany(id => DeviceDiscovery.FindHidDevices(new VidPidMatcher(id.Vid, id.Pid)).Select(x => (id.Vid, id.Pid, Path: x.Key))).ToList();
                    if (!found.Any(x => x.Path == failedPath))
                        failedPath = null;
                    var device = found.FirstOrDefault(x => x.Path != failedPath);
                    if (device.Path != null)
                        ConnectUsb(device.Vid, device.Pid, device.Path);
                }
            }
        }

        /// <summary>Asks the monitor at <paramref name="path"/> which family it is, trying the
        /// families that use its ID pair; the first driver that gets an answer keeps it.</summary>
        private static void ConnectUsb(uint vid, uint pid, string path)
        {
            OnConnecting?.Invoke();
            var tries = new List<Func<bool>>();
            if (vid == 0x04E9)
                tries.Add(() => Try(new ZENRANIX.ZENRANIX(Key, Open(path)), d => O3 = d, DeviceEnum.TalleTixO3_II, d => WaitConnected(d, 10000)));
            if (vid == 0x04B4 || pid == 0xB554)
            {
                tries.Add(() => Try(new WBP_Home.WBP_Home(Key, Open(path)), d => Home_Series = d, DeviceEnum.TalleTixHome,
                    d => WaitConnected(d, 1500) && d.WBP_Home_ver != WBP_Home.Enum.WBP_Home_Ver.none));
                tries.Add(() => TryOfficeI(path));
            }
            if (pid == 0xB554)
            {
                tries.Add(() => Try(new WBP_Office.WBP_Office(Key, Open(path)), d => Office = d, DeviceEnum.Office_II,
                    d => d.SendMessage(WBP_Office.SendMessage.ToCommand.userInfoRead(), null, 1, true, 1000).Result));
                tries.Add(() => Try(new WBP_Office_Vascular.WBP_Office_Vascular(Key, Open(path)), d => Vascular = d, DeviceEnum.TalleTixOffice_Vasculr,
                    d => d.SendMessage(WBP_Office_Vascular.SendMessage.ToCommand.userInfoRead(), null, 1, true, 1000).Result));
            }
            if (vid == 0x04B4 || pid == 0xB564)
                tries.Add(() => TryO3I(path));

            foreach (var attempt in tries)
            {
                try
                {
                    if (attempt())
                        return;
                }
                catch (Exception)
                {
                    // A driver that fails on this monitor is not its family; the next one is tried.
                }
            }
            failedPath = path;
            OnTimeout?.Invoke();
        }

        private static ConnectedDevice Open(string path) => new ConnectedDevice(new UsbHidDevice(path, true));

        private static bool WaitConnected(global::Connection.Connection driver, int milliseconds)
        {
            return SpinWait.SpinUntil(() => driver.Connected, milliseconds);
        }

        /// <summary>Keeps <paramref name="driver"/> as the connected monitor when
        /// <paramref name="answers"/> says it is its family; otherwise closes it.</summary>
        private static bool Try<T>(T driver, Action<T> keep, DeviceEnum device, Func<T, bool> answers) where T : global::Connection.Connection
        {
            if (!answers(driver))
            {
                driver.Dispose();
                return false;
            }
            keep(driver);
            driver.OnDisConnected += () => Dropped(driver);
            Connected(driver, device, Enum_ConnectionPath.USB);
            return true;
        }

        /// <summary>The Office I tells its model (ABI or AFS) in its version and settings.</summary>
        private static bool TryOfficeI(string path)
        {
            var driver = new WBP_Office_I.WBP_Office_I(Key, Open(path));
            var reply = driver.SendMessage(WBP_Office_I.SendMessage.ToCommand.Read_VersionAndSettings(), null, 1, true, 1000);
            if (!reply.Result || !(reply.command.Data is WBP_Office_I.Class.VersionAndSettings settings))
            {
                driver.Dispose();
                return false;
            }
            return Try(driver, d => Office_I = d,
                settings.Version == WBP_Office_I.Enum.Version.ABI ? DeviceEnum.TalleTixOffice_I_ABI : DeviceEnum.TalleTixOffice_I_AFIB, d => true);
        }

        /// <summary>The O3-I driver checks its key before it talks to the monitor. When it
        /// refuses, the monitor is still shown as connected, but as not usable.</summary>
        private static bool TryO3I(string path)
        {
            var hid = new UsbHidDevice(path, true);
            try
            {
                var driver = new global::ZENRANIX_I.ZENRANIX_I(hid, Key);
                ZENRANIX_I = driver;
                driver.OnDisconnected += () => Dropped(driver);
                Connected(driver, DeviceEnum.TalleTixO3_I, Enum_ConnectionPath.USB);
            }
            catch (Exception) // NotValidKeyException (internal to the driver): the key was refused
            {
                hid.OnDisConnected += _ => Dropped(hid);
                Connected(hid, DeviceEnum.TalleTixO3_I, Enum_ConnectionPath.USB, false);
            }
            return true;
        }

        private static void Connected(object device, DeviceEnum name, Enum_ConnectionPath path, bool enable = true)
        {
            lock (sync)
            {
                current = device;
                DeviceSwitch.IsCurrentDeviceEnable = enable;
                ConnectionPath = path;
                DeviceName = name;
            }
            OnConnected?.Invoke();
        }

        /// <summary>The connected monitor went away (unplugged, link lost or closed).</summary>
        private static void Dropped(object device)
        {
            lock (sync)
            {
                if (current == null || !ReferenceEquals(current, device))
                    return;
                current = null;
                DeviceSwitch.IsCurrentDeviceEnable = true;
                DeviceName = DeviceEnum.None;
            }
            OnDisConnected?.Invoke();
        }

        /// <summary>Closes the connected monitor, USB or Bluetooth.</summary>
        public static void DisConnect()
        {
            object device;
            lock (sync)
                device = current;
            if (device is global::ZENRANIX_I.ZENRANIX_I o3i)
                o3i.DisConnect();
            else
                (device as IDisposable)?.Dispose();
            Dropped(device);
        }

        /// <summary>Waits up to <paramref name="milliseconds"/> for a Bluetooth connect under way.</summary>
        public static bool WaitForBLEConnect(int milliseconds) => bleIdle.Wait(milliseconds);

        /// <summary>Links to the Bluetooth monitor <paramref name="deviceId"/> by the driver of
        /// the family its advertised <paramref name="deviceName"/> names.</summary>
        public static async Task<bool> ConnectWithBLEAsync(string deviceName, string deviceId)
        {
            bleIdle.Reset();
            try
            {
                return await Task.Run(() =>
                {
                    OnConnecting?.Invoke();
                    bool ok;
                    switch (deviceName)
                    {
                        case ZENRANIX.ZENRANIX.BLEName:
                            ok = Link(new ZENRANIX.ZENRANIX(Key, true), d => O3 = d, DeviceEnum.TalleTixO3_II, deviceId);
                            break;
                        case WBP_Office.WBP_Office.BLEName:
                            ok = Link(new WBP_Office.WBP_Office(Key, true), d => Office = d, DeviceEnum.Office_II, deviceId);
                            break;
                        case WBP_Office_Vascular.WBP_Office_Vascular.BLEName:
                            ok = Link(new WBP_Office_Vascular.WBP_Office_Vascular(Key, true), d => Vascular = d, DeviceEnum.TalleTixOffice_Vasculr, deviceId);
                            break;
                        case WBP_Home.WBP_Home.BLEName:
                            ok = Link(new WBP_Home.WBP_Home(Key, true), d => Home_Series = d, DeviceEnum.TalleTixHome, deviceId);
                            break;
                        default:
                            ok = false;
                            break;
                    }
                    if (!ok)
                        OnTimeout?.Invoke();
                    return ok;
                });
            }
            finally
            {
                bleIdle.Set();
            }
        }

        private static bool Link<T>(T driver, Action<T> keep, DeviceEnum device, string deviceId) where T : global::Connection.Connection
        {
            if (driver.ConnectBLE(deviceId) && WaitConnected(driver, 10000))
            {
                keep(driver);
                driver.OnDisConnected += () => Dropped(driver);
                Connected(driver, device, Enum_ConnectionPath.BLE);
                return true;
            }
            driver.Dispose();
            return false;
        }

        /// <summary>Closes the Bluetooth link of <paramref name="device"/> when it is the one
        /// connected.</summary>
        public static Task DisconnectWithBLEAsync(DeviceEnum device)
        {
            return Task.Run(() =>
            {
                if (DeviceName == device && ConnectionPath == Enum_ConnectionPath.BLE)
                    DisConnect();
            });
        }
    }
}
