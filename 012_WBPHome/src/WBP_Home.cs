/*
 * Drives the device through the Connection base: it sends commands, waits for replies and turns
 * reply bytes into typed results. Inject_SendMessage keeps a clone of each outgoing message and
 * clears the receive buffer. Resolve then gathers reply chunks in messageReceiced, picks a parser
 * by the buffered command, and on success wakes the sender, stores the result and calls
 * CallOnReceived. Connecting first runs a firmware check: it reads the version, and models other
 * than BT011 and WN001 also read BPMSetting2 for the year offset. Both values steer how later
 * records are decoded.
 */
using Connection;
using Connection.USB;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using USB = Connection.USB;
using WBP_Home.Enum;
using WBP_Home.Class;
using WBP_Home.Decode;
using static WBP_Home.SendMessage.ToCommand;
using UsbHid;

namespace WBP_Home
{
    public class WBP_Home : Connection.Connection, IDisposable
    {
        #region Constructor
        public WBP_Home(string key) : base(key) { }
        /// <summary>
        /// Also records the connected device's VID, which GetEffectiveByte uses to choose how the
        /// length byte is read.
        /// </summary>
        public WBP_Home(string key, Connection.Class.ConnectedDevice hidDevice) : base(key, hidDevice)
        {
            this.VID = hidDevice.UsbHidDevice.Vid;
        }
        public WBP_Home(string key, bool KeepConnection) : base(key, KeepConnection) { }

        #endregion

        #region Field & Property
        /// <summary>
        /// Device code stamped on every Command that Resolve builds.
        /// </summary>
        private const byte Device = 0x27;
        private WBP_Home_Ver _WBP_Home_ver;

        /// <summary>
        /// Two connection settings; the second holds 1241, the same number GetEffectiveByte
        /// compares VID against.
        /// </summary>
        private readonly Variable _Variable = new Variable(BaudRate.BaudRate9600, 1204u, 21760u, null);
        private readonly Variable _Variable_Second = new Variable(BaudRate.BaudRate9600, 1241u, 46420u, null);

        public const string BLEName = "TalleTix HomeA";

        public override Variable Variable => _Variable;
        public override Variable Variable_Second => _Variable_Second;

        public WBP_Home_Ver WBP_Home_ver => _WBP_Home_ver;
        public int Offset_Year => _Offset_Year;
        /// <summary>
        /// Year offset passed to the record parsers; it stays 255 until a BPMSetting2_Read reply is
        /// parsed.
        /// </summary>
        private int _Offset_Year = 255;

        /// <summary>
        /// True from connection until the firmware check ends. While it is set, parsed results
        /// drive the check instead of going to CallOnReceived.
        /// </summary>
        private bool IsCheckFW = false;
        /// <summary>
        /// Kept so Resolve can pass it to base.Device_OnConnected once the firmware check is done.
        /// </summary>
        UsbHidDevice Hid_device;

        /// <summary>
        /// Clone of the last message sent, with its timeout. Resolve reads its Command to pick a
        /// parser and its Index to step through two-frame writes.
        /// </summary>
        private (Connection.Class.Message, int) MessageBuffer;

        #endregion

        protected override void Inject_SendMessage(ref Connection.Class.Message message, ref bool Reset, ref int Timeout)
        {
            // Cloned so Resolve can change the frame step without touching the caller's message,
            // and Index is copied onto the clone explicitly. Clearing the buffer keeps leftover
            // bytes from an earlier reply out of the new one.
            this.MessageBuffer = (message.DeepClone(), Timeout);
            this.MessageBuffer.Item1.Index = message.Index;
            messageReceiced.Clear();
            base.Inject_SendMessage(ref message, ref Reset, ref Timeout);
        }

        protected override int GetTimeout(byte Command, ref Connection.Class.Command Result)
        {
            var cmd = (Enum.Command)Command;

            // The two-frame writes get 5000 ms; every other command gets 1000 ms.
            if (cmd == Enum.Command.ID_WriteAndClearData || cmd == Enum.Command.DateTime_Write)
                return 5000;

            return 1000;
        }

        protected override void Device_OnConnected(UsbHidDevice device)
        {
            // Holds back base.Device_OnConnected: the version read is sent once with a 100 ms
            // timeout, and Resolve finishes the check and calls the base method later.
            IsCheckFW = true;
            SendMessage(Template(Command.DeviceVer_Read), null, 1, false, 100); Hid_device = device;
            return;
        }


        protected override byte[] GetEffectiveByte(byte[] Bytes)
        {
            int DataLength = 0;

            // Byte 1 gives the payload length, and data starts at byte 2. For VID 1241 the whole
            // byte counts; otherwise only its second hex digit does, so 0x35 gives "35" and a
            // length of 5.
            if (VID == 1241u)
                DataLength = Bytes[1] & 0xFF;
            else
                DataLength = int.Parse(Convert.ToString(Bytes[1], 16).Substring(1, 1));

            var EffectiveByte = new byte[DataLength];
            Array.Copy(Bytes, 2, EffectiveByte, 0, DataLength);
            return EffectiveByte;
        }

        public override (bool Result, Connection.Class.Command command) SendMessage(Connection.Class.Message message, Func<Connection.Class.Command, bool> predicate = null, int retry = 3, bool ResetCommand = true, int timeout = default)
        {
            Connection.Class.Command result_command = new Connection.Class.Command();
            // Tries up to retry times. Without a predicate, success needs a non-null reply whose
            // CMD equals the sent command; with one, whatever SendMessageAPI returned is passed to
            // it unchecked. A retry of zero or less sends nothing and returns false with an empty
            // Command.
            for (int i = 0; i < retry; i++)
            {
                result_command = SendMessageAPI(message, ResetCommand, timeout);
                if (predicate == null)
                {
                    if (result_command != null && result_command.CMD == message.Command)
                        return (true, result_command);
                }
                else
                {
                    if (predicate(result_command))
                        return (true, result_command);
                }
            }
            // On failure returns the last reply, or an empty Command when that reply was null.
            return (false, result_command ?? new Connection.Class.Command());
        }

        protected override void Resolve(byte[] EffectiveByte, AutoResetEvent ResolveEvent)
        {
            // CMD comes from the buffered outgoing message, not from the reply bytes, so every
            // chunk is read as the answer to the last command sent.
            var command = new Connection.Class.Command() { Device = Device, CMD = MessageBuffer.Item1.Command };

            // The raw chunk is forwarded before any parsing.
            CallOnReceivedRaw(EffectiveByte);

            bool isFirst = false;

            // isFirst marks a chunk that begins a new reply; only the measurement-list read uses
            // it.
            if (this.messageReceiced.Count == 0)
                isFirst = true;

            // Chunks accumulate until a parser succeeds. The buffer is cleared after a full
            // result, an empty-data check, or a new send.
            messageReceiced.AddRange(EffectiveByte);
            // A parser that fails leaves Data null and the buffer intact, so the next chunk
            // retries with more bytes.
            switch ((Command)command.CMD)
            {
                #region 0x80

                case Command.ID_WriteAndClearData:
                case Command.DateTime_Write:
                    {
                        // On the reply to frame 0, the buffered message is resent at Index 1 so
                        // the payload frame goes out, and Data stays null so the wait goes on.
                        // Inject_SendMessage copies that Index into the new buffer, so the next
                        // reply takes the else branch and completes with ACK whatever its bytes.
                        if (MessageBuffer.Item1.Index == 0)
                        {
                            MessageBuffer.Item1.Index = 1;
                            SendMessage(MessageBuffer.Item1, null, 1, false, 5000);
                            command.Data = null;
                        }
                        else if (MessageBuffer.Item1.Index == 1)
                        {
                            command.Data = Command.ACK;
                        }
                    }
                    break;

                case Command.Disconnect:
                case Command.Measurement_setting_Change:
                    {
                        // Only the first byte of this chunk counts; any value other than ACK or
                        // Nack leaves Data null.
                        if (EffectiveByte[0] == (byte)Command.ACK)
                            command.Data = Command.ACK;
                        else if (EffectiveByte[0] == (byte)Command.Nack)
                            command.Data = Command.Nack;
                    }
                    break;

                #endregion

                #region 0x30

                case Command.Device_ID_Read:
                    if (DeviceInfoParser.ParseDeviceID(messageReceiced, out var deviceId))
                        command.Data = deviceId;
                    break;
                case Command.SN_Read:
                    if (DeviceInfoParser.ParseDeviceSN(messageReceiced, out var serialNumber))
                        command.Data = serialNumber;
                    break;
                case Command.BPMSetting_Read:
                    if (DeviceInfoParser.ParseBPMSetting(messageReceiced, out var setting))
                        command.Data = setting;
                    break;
                case Command.Measurement_setting_Read:
                    if (DeviceInfoParser.ParseMeasurementSetting(messageReceiced, out var mes_setting))
                        command.Data = mes_setting;
                    break;
                case Command.BPMSetting2_Read:
                    if (DeviceInfoParser.ParseBPMSetting2(messageReceiced, out var setting2))
                    {
                        command.Data = setting2;
                        // The year offset is kept for decoding later records.
                        _Offset_Year = setting2.OffsetYear;
                    }
                    break;

                #endregion

                #region 0x70

                case Command.Measure_times_Read:
                    if (DataParser.ParseMeasuretimes(messageReceiced, out var times))
                        command.Data = times;
                    break;

                case Command.SingleMemoryDataByIndex_Read:
                    // A reply made of just a Nack byte is reported as Nack, which ends the wait
                    // instead of letting it time out.
                    if (messageReceiced.Count == 1 && messageReceiced[0] == (byte)Command.Nack)
                    {
                        command.Data = Command.Nack;
                        break;
                    }
                    if (DataParser.ParseSingleMemoryData(messageReceiced, out var SingleData, _Offset_Year))
                        command.Data = SingleData;
                    break;

                #endregion

                #region 0x00

                case Command.DeviceVer_Read:
                    if (DeviceInfoParser.ParseDeviceName(messageReceiced, out var version))
                    {
                        // Known model strings set both the result and _WBP_Home_ver. Any other
                        // string is returned as is and leaves _WBP_Home_ver unchanged.
                        switch (version)
                        {
                            case "BT011":
                                command.Data = WBP_Home_Ver.BT011;
                                this._WBP_Home_ver = WBP_Home_Ver.BT011;
                                break;

                            case "WN001":
                                command.Data = WBP_Home_Ver.WN001;
                                this._WBP_Home_ver = WBP_Home_Ver.WN001;
                                break;

                            case "BT012":
                                command.Data = WBP_Home_Ver.BT012;
                                this._WBP_Home_ver = WBP_Home_Ver.BT012;
                                break;

                            case "WN002":
                                command.Data = WBP_Home_Ver.WN002;
                                this._WBP_Home_ver = WBP_Home_Ver.WN002;
                                break;

                            case "BT014":
                                command.Data = WBP_Home_Ver.BT014;
                                this._WBP_Home_ver = WBP_Home_Ver.BT014;
                                break;

                            case "WN004":
                                command.Data = WBP_Home_Ver.WN004;
                                this._WBP_Home_ver = WBP_Home_Ver.WN004;
                                break;

                            default:
                                command.Data = version;
                                break;
                        }
                    }
                    break;

                case Command.DeviceDateTime_Read:
                    if (DeviceInfoParser.ParseDeviceDateTime(messageReceiced, out var dateTime))
                        command.Data = dateTime;
                    break;

                #endregion

                #region 0xA0

                case Command.CasualData_Read:
                    // BT011 and WN001 records are decoded with offset 0; other models use the
                    // offset read during the firmware check.
                    if (_WBP_Home_ver == WBP_Home_Ver.BT011 || _WBP_Home_ver == WBP_Home_Ver.WN001)
                    {
                        if (DataParser.ParseUsuData(messageReceiced, out var datas, 0))
                            command.Data = datas;
                    }
                    else
                    {
                        if (DataParser.ParseUsuData(messageReceiced, out var datas, _Offset_Year))
                            command.Data = datas;
                    }
                    break;

                case Command.CasualData_include_each_Read:
                    {
                        // The sender's wait is released on the first chunk; the rest of this long
                        // reply is reported through progress events and the final result.
                        if (isFirst)
                            ResolveEvent.Set();

                        if (messageReceiced.Count > 5)
                        {
                            // Byte 3 holds the measurement count, and the full reply is count × 17
                            // + 30 bytes, so a count of 2 gives 64. At five bytes or fewer nothing
                            // is checked yet.
                            var msg_len = messageReceiced[3];
                            var total_msg_data_len = (msg_len * 17) + 28 + 1 + 1;
                            if (messageReceiced.Count == total_msg_data_len)
                            {
                                if (DataParser.ParseUsuDataWithEachMeasurements(messageReceiced, out var UData, _Offset_Year))
                                    command.Data = UData;
                            }
                            else
                            {
                                // Partial replies raise a progress event with CMD 0x9A.
                                // this.command points at the same object, so it carries 0x9A too,
                                // and the completion block below skips it.
                                var progressData = new Class.Progress_Data() { };
                                progressData.Receive = messageReceiced.Count;
                                progressData.Total = total_msg_data_len;

                                command.Data = progressData;
                                this.command = command;
                                command.CMD = 0x9A;
                                CallOnReceived(command);
                            }
                        }
                    }
                    break;

                #endregion

                #region 0xB0

                case Command.DiagnosticData_Read:
                    if (_WBP_Home_ver == WBP_Home_Ver.BT011 || _WBP_Home_ver == WBP_Home_Ver.WN001)
                    {
                        if (DataParser.ParseDiagData(messageReceiced, out var datas, 0))
                            command.Data = datas;
                    }
                    else
                    {
                        // Diagnostic records follow the same per-model offset rule as casual data.
                        if (DataParser.ParseDiagData(messageReceiced, out var datas, _Offset_Year))
                            command.Data = datas;
                    }
                    break;

                #endregion

                #region 0x40

                case Command.MemoryIndex_Read:
                    if (DataParser.ParseMemoryIndex(messageReceiced, out var memoryIdex))
                        command.Data = memoryIdex;
                    break;

                case Command.ID_Read:
                    if (DeviceInfoParser.ParseID(messageReceiced, out var ID))
                        command.Data = ID;
                    break;

                    #endregion
            }

            // A finished result wakes the sender, is stored as this.command, and empties the
            // buffer and messageLength so the next reply starts clean.
            if (command.Data != null && command.CMD != 0x9A)
            {
                ResolveEvent.Set();
                this.command = command;

                messageReceiced.Clear();
                this.messageLength = 0;

                if (IsCheckFW)
                {
                    if (command.CMD == (byte)Command.DeviceVer_Read)
                    {
                        // BT011 and WN001 end the check at once. Other models first read
                        // BPMSetting2, so _Offset_Year is known before base.Device_OnConnected
                        // runs.
                        if (_WBP_Home_ver == WBP_Home_Ver.BT011 || _WBP_Home_ver == WBP_Home_Ver.WN001)
                        {
                            IsCheckFW = false;
                            // Replacing the buffered message stops later chunks from being matched
                            // to DeviceVer_Read.
                            MessageBuffer.Item1 = new Connection.Class.Message(0);
                            base.Device_OnConnected(Hid_device);
                        }
                        else
                        {
                            SendMessage(Template(Command.BPMSetting2_Read), null, 1, false, 100);
                        }

                    }
                    else if (command.CMD == (byte)Command.BPMSetting2_Read)
                    {
                        IsCheckFW = false;
                        MessageBuffer.Item1 = new Connection.Class.Message(0);
                        base.Device_OnConnected(Hid_device);
                    }
                }
                else
                {
                    // Results reach listeners only once the firmware check is over.
                    CallOnReceived(command);
                }
            }
            else if (messageReceiced.Count == 1 && messageReceiced[0] == (byte)Command.ACK)
            {
                // The reply so far is a single ACK byte. For the three bulk reads, CheckEmptyData
                // decides after a pause whether any data follows.
                this.command = command;

                if (command.CMD == (byte)Command.CasualData_Read || command.CMD == (byte)Command.DiagnosticData_Read
                    || command.CMD == (byte)Command.CasualData_include_each_Read)
                {
                    CheckEmptyData(command, ResolveEvent);
                }
            }
            else
            {
                // Any other partial reply clears the stored result while bytes keep collecting.
                this.command = null;
            }
        }

        /// <summary>
        /// Dirty Solution 
        /// </summary>
        /// <param name="command"></param>
        protected async void CheckEmptyData(Connection.Class.Command command, AutoResetEvent ResolveEvent)
        {
            // Runs without being awaited by Resolve. After 200 ms, if the buffer still holds one
            // byte, it reports an empty result, clears the buffer and wakes the sender; if more
            // bytes arrived, it does nothing and Resolve keeps parsing.
            await Delay(200);
            if (messageReceiced.Count == 1)
            {
                if (command.CMD == (byte)Command.CasualData_include_each_Read)
                {
                    // The measurement-list read gets an object with an empty MData list; the other
                    // two get an empty Data list.
                    command.Data = new UsualDataWithEachMeasurements() { MData = new List<AvgData>() };
                }
                else
                {
                    command.Data = new List<Class.Data>();
                }
                this.command = command;
                CallOnReceived(command);

                messageReceiced.Clear();
                this.messageLength = 0;
                ResolveEvent.Set();
            }
        }

        private static Connection.Class.Message Template(Command command)
        {
            // Same one-frame layout of header and command byte as ToCommand's Template, for the
            // messages this class sends itself.
            return new Connection.Class.Message((byte)command, new byte[][] { new byte[] { 0x12, 0x16, 0x18, (byte)command } });
        }

        /// <summary>
        /// Awaitable pause used by CheckEmptyData.
        /// </summary>
        private static async Task Delay(int milliseconds) { await Task.Delay(milliseconds); }
    }
}
