/*
 * Builds outgoing Message objects for each device command. Every frame opens with 0x12, 0x16, 0x18
 * and then the command byte, and the Message also carries the command byte, which
 * WBP_Home.SendMessage compares replies against. Plain reads are a single header frame.
 * ID_WriteAndClearData and DateTime_Write put their payload in a second frame, which
 * WBP_Home.Resolve sends once the device answers the first, by raising the buffered copy's Index
 * to 1. Measurement_setting_Change and SingleMemoryDataByIndex_Read instead append their payload
 * to the header in one frame.
 */
using Connection.Class;
using WBP_Home.Class;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Command = WBP_Home.Enum.Command;

namespace WBP_Home.SendMessage
{
    public static class ToCommand
    {
        #region Property

        #region 0x20

        public static Message BuildConnection()
        {
            return Template(Command.BuildConnection);
        }

        public static Message Disconnect()
        {
            return Template(Command.Disconnect);
        }

        public static Message StopMeasure()
        {
            return Template(Command.StopMeasure);
        }

        #endregion

        #region 0x30

        public static Message Device_ID_Read()
        {
            return Template(Command.Device_ID_Read);
        }

        public static Message SN_Read()
        {
            return Template(Command.SN_Read);
        }

        public static Message BPMSetting_Read()
        {
            return Template(Command.BPMSetting_Read);
        }

        public static Message Measurement_setting_Read()
        {
            return Template(Command.Measurement_setting_Read);
        }

        public static Message BPMSetting2_Read()
        {
            return Template(Command.BPMSetting2_Read);
        }

        #endregion

        #region 0x40

        public static Message MemoryIndex_Read()
        {
            return Template(Command.MemoryIndex_Read);
        }

        public static Message ID_Read()
        {
            return Template(Command.ID_Read);
        }

        #endregion

        #region 0x80

        /// <summary>
        /// The payload is 34 bytes: eight clear-flag bytes, the ID as 22 hex characters, then four
        /// zero bytes.
        /// </summary>
        public static Message ID_WriteAndClearData(string ID, bool clearCasual, bool clearDiag, bool clearNocturnal)
        {
            byte[] GetPart2Message()
            {
                // Starts as eight 0xFF bytes; each requested clear replaces its pair with ASCII
                // '00', '11' or '22'.
                var message = new List<byte>(new byte[8]);
                for (int i = 0; i < 8; i++)
                {
                    message[i] = 0xFF;
                }
                if (clearCasual)
                {
                    message[0] = (byte)0x30;
                    message[1] = (byte)0x30;
                }
                if (clearDiag)
                {
                    message[2] = (byte)0x31;
                    message[3] = (byte)0x31;
                }
                if (clearNocturnal)
                {
                    message[4] = (byte)0x32;
                    message[5] = (byte)0x32;
                }

                // IDs longer than six characters are cut to six, and a null ID throws here.
                // Reassigning ID changes the captured parameter itself.
                if (ID.Length > 6)
                    ID = ID.Substring(0, 6);

                // The ASCII bytes are zero-padded to 11, and each becomes two uppercase hex
                // characters. For example, "AB" gives '4','1','4','2' followed by eighteen '0'
                // characters.
                System.Text.Encoding.ASCII.GetBytes(ID).Resize(11).Select(x => string.Format("{0:X2}", x)).Select(x => new byte[] { (byte)x[0], (byte)x[1] }).ToList().ForEach(x => { message.AddRange(x); });

                message.AddRange(new byte[4]);
                return message.ToArray();
            }
            return Template(Command.ID_WriteAndClearData, GetPart2Message()); //0x23
        }

        public static Message DateTime_Write(DateTimeOffset dateTime)
        {
            byte[] GetPart2Message()
            {
                var message = new byte[16];
                // The offset is converted to this machine's local time before formatting, so the
                // device receives local wall-clock values.
                var res = dateTime.ToLocalTime().ToString("yyyyMMddHHmmss");

                // Payload order is month, day, two-digit year, the characters '2' and '0', then
                // hour, minute and second. All are ASCII digits taken from the yyyyMMddHHmmss
                // string.
                message[0] = (byte)res[4];
                message[1] = (byte)res[5];
                message[2] = (byte)res[6];
                message[3] = (byte)res[7];

                message[4] = (byte)res[2];
                message[5] = (byte)res[3];
                message[6] = 0x32;
                message[7] = 0x30;
                message[8] = (byte)res[8];
                message[9] = (byte)res[9];
                message[10] = (byte)res[10];
                message[11] = (byte)res[11];
                message[12] = (byte)res[12];
                message[13] = (byte)res[13];

                // The checksum runs over all 16 bytes, but bytes 14 and 15 are still zero and add
                // nothing. It is stored low hex digit first.
                var cs = PrivateFunction.GetChecksum(message);
                message[14] = cs[0];
                message[15] = cs[1];
                return message;
            }
            return Template(Command.DateTime_Write, GetPart2Message()); // 0x27
        }

        public static Message Measurement_setting_Change(MeasurementSetting measurementSetting)
        {
            byte[] GetPart2Message()
            {
                return measurementSetting.ToArray();
            }

            // Capacity 9 is only a starting size; the list grows to fit whatever ToArray returns.
            // Header and settings share one frame, unlike Template's two-frame form.
            var message = new List<byte>(9);
            message.AddRange(new byte[] { 0x12, 0x16, 0x18, (byte)Command.Measurement_setting_Change });
            message.AddRange(GetPart2Message());
            return new Message((byte)Command.Measurement_setting_Change, new byte[][] { message.ToArray() });
        }

        #endregion

        #region 0xA0

        public static Message CasualData_Read()
        {
            return Template(Command.CasualData_Read);
        }

        public static Message CasualData_include_each_Read()
        {
            return Template(Command.CasualData_include_each_Read);//0x32
        }

        #endregion

        #region 0xB0

        public static Message DiagnosticData_Read()
        {
            return Template(Command.DiagnosticData_Read);
        }

        #endregion

        #region 0x70

        public static Message Measure_times_Read()
        {
            return Template(Command.Measure_times_Read);
        }

        public static Message TalleTixHomeVersion_Read()
        {
            return Template(Command.TalleTixHomeVersion_Read); // 0x3E
        }

        public static Message SingleMemoryDataByIndex_Read(int index)
        {
            // The index is sent big-endian after a 0x01 byte; for example, 300 gives 0x01, 0x2C.
            // Above 65535 the byte casts keep only the low eight bits of each part.
            byte indexHigh = (byte)(index / 256);
            byte indexLow = (byte)(index % 256);
            return new Message((byte)Command.SingleMemoryDataByIndex_Read, new byte[][] { new byte[] { 0x12, 0x16, 0x18, (byte)Command.SingleMemoryDataByIndex_Read, 0x01, indexHigh, indexLow } });
        }


        #endregion

        #region 0x00

        public static Message DateTime_Read()
        {
            return Template(Command.DeviceDateTime_Read);
        }

        #endregion

        #region Template

        /// <summary>
        /// One-frame message: the header followed by the command byte.
        /// </summary>
        private static Message Template(Command command)
        {
            return new Message((byte)command, new byte[][] { new byte[] { 0x12, 0x16, 0x18, (byte)command } });
        }

        /// <summary>
        /// Two-frame message: the header frame first, then Addition as the frame sent on the
        /// following step.
        /// </summary>
        private static Message Template(Command command, params byte[] Addition)
        {
            return new Message((byte)command, new byte[][] { new byte[] { 0x12, 0x16, 0x18, (byte)command }, Addition });
        }
        #endregion

        #endregion
    }
}
