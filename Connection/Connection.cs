using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connection.Class;
using UsbHid;
using UsbHid.Simulation;
using UsbHid.USB.Classes;
using UsbHid.USB.Classes.Messaging;

namespace Connection
{
    /// <summary>
    /// Transport shared by the device drivers. It opens the monitor (USB HID through its
    /// USB-to-serial bridge, or a Bluetooth LE link), writes request frames and waits for the
    /// reply. A driver says how long each command may take (GetTimeout), how the payload is taken
    /// out of a transport chunk (GetEffectiveByte) and how chunks are put together into a decoded
    /// reply (Resolve, which stores it in <see cref="command"/> and sets the event it is given).
    /// </summary>
    public abstract class Connection : IDisposable
    {
        /// <summary>Wait for a reply when the driver sets none, in milliseconds (chosen).</summary>
        private const int DefaultTimeout = 3000;

        protected readonly string Key;

        /// <summary>Bytes of the frame being put together.</summary>
        protected List<byte> messageReceiced = new List<byte>();

        /// <summary>Length the frame being put together announced; 0 when none is in progress.</summary>
        protected int messageLength;

        /// <summary>The last decoded reply.</summary>
        protected Command command;

        /// <summary>Keep-alive a driver sets in InitBLE; it runs on Bluetooth links kept open.</summary>
        protected ConnectionKeep ConnectionKeep;

        /// <summary>Vendor ID of the open USB device.</summary>
        protected uint VID;

        private readonly AutoResetEvent resolveEvent = new AutoResetEvent(false);
        private readonly object sendLock = new object();
        private readonly object receiveLock = new object();
        private readonly CancellationTokenSource closing = new CancellationTokenSource();
        private readonly bool keepConnection;
        private UsbHidDevice device;
        private SimulatedBleLink bleLink;

        /// <summary>Depth of Resolve calls on this thread: a send made from inside Resolve cannot
        /// wait for its own reply, which only this thread can resolve.</summary>
        [ThreadStatic]
        private static int resolving;

        /// <summary>Watches for the driver's monitor on USB (both ID pairs) and opens it when it
        /// is plugged in, again after each unplug.</summary>
        protected Connection(string key)
        {
            Key = key;
            var watch = new Thread(WatchUsb) { IsBackground = true, Name = GetType().Name + " USB watch" };
            watch.Start();
        }

        /// <summary>Uses a USB device the caller found and opened.</summary>
        protected Connection(string key, ConnectedDevice hidDevice)
        {
            Key = key;
            Open(hidDevice.UsbHidDevice);
        }

        /// <summary>For a Bluetooth LE link (ConnectBLE); with <paramref name="KeepConnection"/>
        /// the driver's keep-alive runs while the link is up.</summary>
        protected Connection(string key, bool KeepConnection)
        {
            Key = key;
            keepConnection = KeepConnection;
        }

        public event Action<Command> OnReceived;
        public event Action<byte[]> OnReceivedRaw;
        public event Action OnConnected;
        public event Action OnDisConnected;

        /// <summary>True once the driver's connect steps have succeeded, until the link drops.</summary>
        public bool Connected { get; private set; }

        public abstract Variable Variable { get; }

        /// <summary>A second USB ID pair the monitor may enumerate with; null when there is none.</summary>
        public virtual Variable Variable_Second => null;

        /// <summary>Milliseconds to wait for the reply to <paramref name="Command"/>. A driver may
        /// preset <paramref name="Result"/>: it is what the send gives back when no reply comes.</summary>
        protected virtual int GetTimeout(byte Command, ref Command Result)
        {
            return DefaultTimeout;
        }

        /// <summary>Called with each message just before it is written.</summary>
        protected virtual void Inject_SendMessage(ref Message message, ref bool Reset, ref int Timeout)
        {
        }

        /// <summary>The payload of one transport chunk.</summary>
        protected abstract byte[] GetEffectiveByte(byte[] Bytes);

        /// <summary>Adds one payload to the frame in progress; on a whole reply it stores the
        /// decoded Command in <see cref="command"/> and sets <paramref name="ResolveEvent"/>.</summary>
        protected abstract void Resolve(byte[] EffectiveByte, AutoResetEvent ResolveEvent);

        /// <summary>Runs when the device is open; a driver with connect steps runs them and then
        /// calls CallOnConnected (or the base, which does).</summary>
        protected virtual void Device_OnConnected(UsbHidDevice device)
        {
            CallOnConnected();
        }

        /// <summary>Runs when a Bluetooth link comes up, before Device_OnConnected.</summary>
        protected virtual void InitBLE()
        {
            if (keepConnection)
                ConnectionKeep?.Start();
        }

        /// <summary>Links to the Bluetooth LE monitor with <paramref name="deviceId"/> (a
        /// WatcherDevice.Id); false when it cannot be reached.</summary>
        public bool ConnectBLE(string deviceId)
        {
            var ble = Variable.BLE;
            var link = ble == null ? null : SimulatedBleRadio.Connect(deviceId, ble.MTU);
            if (link == null)
                return false;
            link.Notified += bytes => ReceivedMessage(new byte[] { 0x00, (byte)bytes.Length }.Concat(bytes).ToArray());
            link.Disconnected += LinkDropped;
            bleLink = link;
            ResetReceive();
            InitBLE();
            Task.Run(() => Device_OnConnected(null));
            return true;
        }

        /// <summary>Feeds one transport chunk (byte 1 = count, then the bytes) to the driver.</summary>
        protected void ReceivedMessage(byte[] data)
        {
            lock (receiveLock)
            {
                resolving++;
                try
                {
                    var effective = GetEffectiveByte(data);
                    if (effective.Length > 0)
                        Resolve(effective, resolveEvent);
                }
                catch (Exception)
                {
                    // A chunk the driver cannot take drops the frame in progress; the next
                    // header starts a new one.
                    ResetReceive();
                }
                finally
                {
                    resolving--;
                }
            }
        }

        protected void CallOnReceived(Command command) => OnReceived?.Invoke(command);

        protected void CallOnReceivedRaw(byte[] bytes) => OnReceivedRaw?.Invoke(bytes);

        protected void CallOnConnected()
        {
            Connected = true;
            OnConnected?.Invoke();
        }

        /// <summary>Writes the message's current frame and waits for the reply within the
        /// command's timeout (<paramref name="timeout"/> when given). Returns the decoded reply,
        /// the driver's preset when none came, or null.</summary>
        protected Command SendMessageAPI(Message message, bool ResetCommand, int timeout)
        {
            Command preset = null;
            int wait = GetTimeout(message.Command, ref preset);
            if (timeout != default)
                wait = timeout;
            Inject_SendMessage(ref message, ref ResetCommand, ref wait);

            if (resolving > 0)
            {
                Write(message);
                return command;
            }

            lock (sendLock)
            {
                if (ResetCommand)
                    command = preset;
                resolveEvent.Reset();
                if (!Write(message))
                    return null;
                resolveEvent.WaitOne(wait);
                // Read once the Resolve call that set the event has finished (WBP_Home sets the event
                // before it stores the reply).
                lock (receiveLock)
                    return command;
            }
        }

        /// <summary>Sends up to <paramref name="retry"/> times until a reply passes
        /// <paramref name="predicate"/> (by default: its CMD is the message's command).</summary>
        public virtual (bool Result, Command command) SendMessage(Message message, Func<Command, bool> predicate = null, int retry = 3, bool ResetCommand = true, int timeout = default)
        {
            Command result = null;
            for (int i = 0; i < retry; i++)
            {
                result = SendMessageAPI(message, ResetCommand, timeout);
                if (result != null && (predicate == null ? result.CMD == message.Command : predicate(result)))
                    return (true, result);
            }
            return (false, result ?? new Command());
        }

        public Task<(bool IsSuccess, Command Command)> SendMessageAsync(Message message, Func<Command, bool> predicate = null, int retry = 3, bool ResetCommand = true, int timeout = default)
        {
            return Task.Run(() =>
            {
                var result = SendMessage(message, predicate, retry, ResetCommand, timeout);
                return (result.Result, result.command);
            });
        }

        /// <summary>Writes the frame at message.Index: on USB in output reports of at most the
        /// report length less two bytes (00, count, bytes), on Bluetooth in writes of the MTU.</summary>
        private bool Write(Message message)
        {
            if (message.Index < 0 || message.Index >= message.Parts.Length || message.Parts[message.Index] == null)
                return false;
            var frame = message.Parts[message.Index];

            var link = bleLink;
            if (link != null)
            {
                for (int i = 0; i < frame.Length; i += link.Mtu)
                    if (!link.Write(frame.Skip(i).Take(link.Mtu).ToArray()))
                        return false;
                return true;
            }

            var hid = device;
            if (hid == null || !hid.IsDeviceConnected)
                return false;
            int room = hid.InputReportByteLength - 2;
            for (int i = 0; i < frame.Length; i += room)
            {
                var chunk = frame.Skip(i).Take(room).ToArray();
                if (!hid.SendMessage(new CommandMessage((byte)chunk.Length, chunk, hid.InputReportByteLength)))
                    return false;
            }
            return true;
        }

        private void WatchUsb()
        {
            while (!closing.IsCancellationRequested)
            {
                if (device == null)
                {
                    foreach (var variable in new[] { Variable, Variable_Second }.Where(x => x != null))
                    {
                        var found = DeviceDiscovery.FindHidDevices(new VidPidMatcher(variable.VID, variable.PID));
                        if (found.Count > 0)
                        {
                            Open(new UsbHidDevice(found[0].Key, true));
                            break;
                        }
                    }
                }
                closing.Token.WaitHandle.WaitOne(200);
            }
        }

        /// <summary>Sets the bridge's UART speed for the ID pair the device has, listens to it and
        /// runs the driver's connect steps off the caller's thread.</summary>
        private void Open(UsbHidDevice hid)
        {
            var variable = Variable_Second != null && hid.Vid == Variable_Second.VID && hid.Pid == Variable_Second.PID ? Variable_Second : Variable;
            VID = hid.Vid;
            ResetReceive();
            hid.DataReceived += ReceivedMessage;
            hid.OnDisConnected += Unplugged;
            hid.SetFeature(variable.BaudRate);
            device = hid;
            Task.Run(() => Device_OnConnected(hid));
        }

        private void Unplugged(UsbHidDevice hid)
        {
            hid.DataReceived -= ReceivedMessage;
            hid.OnDisConnected -= Unplugged;
            hid.Dispose();
            if (device == hid)
                device = null;
            Dropped();
        }

        private void LinkDropped()
        {
            bleLink = null;
            ConnectionKeep?.Stop();
            Dropped();
        }

        private void Dropped()
        {
            ResetReceive();
            if (Connected)
            {
                Connected = false;
                OnDisConnected?.Invoke();
            }
        }

        private void ResetReceive()
        {
            messageReceiced.Clear();
            messageLength = 0;
        }

        public void Dispose()
        {
            closing.Cancel();
            ConnectionKeep?.Dispose();
            var link = bleLink;
            bleLink = null;
            link?.Dispose();
            var hid = device;
            device = null;
            if (hid != null)
            {
                hid.DataReceived -= ReceivedMessage;
                hid.OnDisConnected -= Unplugged;
                hid.Dispose();
            }
            if (Connected)
            {
                Connected = false;
                OnDisConnected?.Invoke();
            }
        }
    }
}
