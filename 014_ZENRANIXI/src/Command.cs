/*
 * Builds the byte arrays sent as device commands: a fresh 9-byte frame that carries one command
 * byte, plus three static buffers filled in place from schedule, clear/ID and setting objects. The
 * Set methods overwrite their shared array, and each getter returns that same instance, so a later
 * Set call changes bytes that an earlier caller still holds. Two of the buffers end with a
 * checksum, which is the low byte of the sum of the bytes before it.
 */
using System;
using ZENRANIX_I.Decode;

namespace ZENRANIX_I
{
    public class MeasureAndErrorTimes
    {
        public int MeasureTimes { get; set; }

        public int EE1 { get; set; }

        public int EE2 { get; set; }

        public int EE3 { get; set; }

        public int EE5 { get; set; }

        public int EE6 { get; set; }
    }

    public class ABPM_5ScheduleObj
    {
        /// <summary>
        /// Every period starts as 0/0/0 with no reminder, so SetABPSetBuffer can read all five
        /// periods without a NullReferenceException even if the caller assigns none.
        /// </summary>
        public ABPM_5ScheduleObj()
        {
            ABPM_period_1 = new ABPMObj(0, 0, 0, false);
            ABPM_period_2 = new ABPMObj(0, 0, 0, false);
            ABPM_period_3 = new ABPMObj(0, 0, 0, false);
            ABPM_period_4 = new ABPMObj(0, 0, 0, false);
            ABPM_period_5 = new ABPMObj(0, 0, 0, false);
        }

        public ABPMObj ABPM_period_1 { get; set; }

        public ABPMObj ABPM_period_2 { get; set; }

        public ABPMObj ABPM_period_3 { get; set; }

        public ABPMObj ABPM_period_4 { get; set; }

        public ABPMObj ABPM_period_5 { get; set; }

        public int Safe_guard_pressure { get; set; }

        public bool show_ABPM_data { get; set; }

        public double Batteryf { get; set; }
    }

    public class ABPMObj
    {
        private bool _disable;

        public ABPMObj(int _start, int _end, int _interval, bool _reminder)
        {
            start = _start;
            end = _end;
            interval = _interval;
            reminder = _reminder;
            disable = false;
        }

        public int start { get; set; }

        public int end { get; set; }

        public int interval { get; set; }

        public bool reminder { get; set; }

        public bool disable
        {
            get => _disable;
            // Setting true forces start, end and interval to 255. Setting false leaves them
            // unchanged, so the earlier values are not restored.
            set
            {
                _disable = value;
                if (value == true)
                {
                    start = 255;
                    end = 255;
                    interval = 255;
                }
            }
        }
    }

    internal abstract class Command
    {
        /// <summary>
        /// Shared 21-byte schedule frame, rewritten entirely by SetABPSetBuffer.
        /// </summary>
        private static byte[] aBPSetBuffer = new byte[21];

        private static byte[] clearDataAndSetID = new byte[34];

        private static readonly byte[] abpSettingByteAry = new byte[13];

        /// <summary>
        /// Each call returns a new array, with the command byte at index 5.
        /// </summary>
        public static byte[] DoCommand(byte command)
        {
            byte[] buff0 =
            {
                0x00, 0x04, 0x12, 0x16, 0x18, command, 0x00, 0x00, 0x00
            };
            return buff0;
        }

        public static byte[] ABPSetBuffer
        {
            get => aBPSetBuffer;
            private set => aBPSetBuffer = value;
        }

        public static void SetABPSetBuffer(ABPM_5ScheduleObj obj)
        {
            // The intervals are not stored next to each other: periods 1 and 2 go in bytes 2 and
            // 3, and periods 3 to 5 go in bytes 15 to 17. Values above 255 keep only their low 8
            // bits.
            aBPSetBuffer[0] = (byte) (obj.ABPM_period_1.start & 0xFF);
            aBPSetBuffer[1] = (byte) (obj.ABPM_period_1.end & 0xFF);
            aBPSetBuffer[2] = (byte) (obj.ABPM_period_1.interval & 0xFF);
            aBPSetBuffer[3] = (byte) (obj.ABPM_period_2.interval & 0xFF);
            aBPSetBuffer[4] = 0x32;
            // Only the low 8 bits of the pressure fit here. Bit 2 of byte 6 carries the overflow,
            // so 300 is sent as 44 in byte 5 with 4 added to byte 6.
            aBPSetBuffer[5] = (byte) (obj.Safe_guard_pressure & 0xFF);
            aBPSetBuffer[6] = 0;
            // Bit 0 of byte 6 is set when the data is not to be shown.
            if (!obj.show_ABPM_data)
                aBPSetBuffer[6]++;
            if (obj.Safe_guard_pressure >= 256)
                aBPSetBuffer[6] += 4;
            aBPSetBuffer[7] = (byte) (obj.ABPM_period_2.start & 0xFF);
            aBPSetBuffer[8] = (byte) (obj.ABPM_period_2.end & 0xFF);
            aBPSetBuffer[9] = (byte) (obj.ABPM_period_3.start & 0xFF);
            aBPSetBuffer[10] = (byte) (obj.ABPM_period_3.end & 0xFF);
            aBPSetBuffer[11] = (byte) (obj.ABPM_period_4.start & 0xFF);
            aBPSetBuffer[12] = (byte) (obj.ABPM_period_4.end & 0xFF);
            aBPSetBuffer[13] = (byte) (obj.ABPM_period_5.start & 0xFF);
            aBPSetBuffer[14] = (byte) (obj.ABPM_period_5.end & 0xFF);
            aBPSetBuffer[15] = (byte) (obj.ABPM_period_3.interval & 0xFF);
            aBPSetBuffer[16] = (byte) (obj.ABPM_period_4.interval & 0xFF);
            aBPSetBuffer[17] = (byte) (obj.ABPM_period_5.interval & 0xFF);
            // Byte 18 is a reminder bitmask, with bit 0 for period 1 through bit 4 for period 5.
            // For example, reminders on periods 1 and 3 give 1 + 4 = 5.
            aBPSetBuffer[18] = 0;
            if (obj.ABPM_period_1.reminder)
                aBPSetBuffer[18]++;
            if (obj.ABPM_period_2.reminder)
                aBPSetBuffer[18] += 2;
            if (obj.ABPM_period_3.reminder)
                aBPSetBuffer[18] += 4;
            if (obj.ABPM_period_4.reminder)
                aBPSetBuffer[18] += 8;
            if (obj.ABPM_period_5.reminder)
                aBPSetBuffer[18] += 0x10;

            aBPSetBuffer[19] = 0;
            var sum = 0;
            // The checksum covers bytes 0 to 19. For example, a sum of 700 gives 700 & 0xFF = 188
            // in byte 20.
            for (var index = 0; index < 20; index++)
                sum += aBPSetBuffer[index] & 0xFF;
            aBPSetBuffer[20] = (byte) (sum & 0xFF);
        }

        public static byte[] ClearDataAndSetID
        {
            get => clearDataAndSetID;
            private set => clearDataAndSetID = value;
        }

        public static void SetClearDataAndSetID(byte[] ID, bool clearCasual, bool clearDiag, bool clearABP,
            bool clearMemo)
        {
            // Each pair of bytes 0 to 7 stays 0xFF unless its clear flag puts that pair's marker
            // there.
            for (var i = 0; i < 8; i++)
                clearDataAndSetID[i] = 0xff;

            if (clearCasual)
            {
                clearDataAndSetID[0] = 0x30;
                clearDataAndSetID[1] = 0x30;
            }

            if (clearDiag)
            {
                clearDataAndSetID[2] = 0x31;
                clearDataAndSetID[3] = 0x31;
            }

            if (clearABP)
            {
                clearDataAndSetID[4] = 0x32;
                clearDataAndSetID[5] = 0x32;
            }

            if (clearMemo)
            {
                clearDataAndSetID[6] = 0x33;
                clearDataAndSetID[7] = 0x33;
            }

            // Copies exactly 22 ID bytes into positions 8 to 29. An ID shorter than 22 bytes makes
            // Array.Copy throw ArgumentException, after bytes 0 to 7 have already been written.
            Array.Copy(ID, 0, clearDataAndSetID, 8, 22);
            // Bytes 30 to 33 are zeroed. This buffer gets no checksum.
            for (var i = 30; i < clearDataAndSetID.Length; i++)
                clearDataAndSetID[i] = 0;
        }

        public static byte[] ABPSettingByteAry => abpSettingByteAry;

        public static void SetABPSettingByteAry(ABPSetting abpsetting)
        {
            // Convert.ToByte throws OverflowException for values outside 0 to 255, so bad input
            // stops the method partway, leaving earlier bytes already updated.
            abpSettingByteAry[0] = Convert.ToByte(abpsetting.DayPeriod);
            abpSettingByteAry[1] = Convert.ToByte(abpsetting.NightPeriod);
            abpSettingByteAry[2] = Convert.ToByte(abpsetting.DayInterval);
            abpSettingByteAry[3] = Convert.ToByte(abpsetting.NightInterval);
            abpSettingByteAry[4] = 0x32;

            var MoreThan255 = "0";
            // Pressures above 255 are reduced mod 256, and the overflow goes into a flag bit. For
            // example, 300 stores 44.
            if (Convert.ToInt16(abpsetting.Hi_infPressure) > 255)
            {
                MoreThan255 = "1";
                var k = Convert.ToInt16(abpsetting.Hi_infPressure) % 256;
                abpSettingByteAry[5] = Convert.ToByte(k);
            }
            else
            {
                abpSettingByteAry[5] = Convert.ToByte(abpsetting.Hi_infPressure);
            }

            // Builds an 8-character binary string whose last three characters are overflow, silent
            // and hidden, from bit 2 down to bit 0. For example, overflow plus silent gives
            // "00000110", which is 6.
            var yesOrNoStr = "00000";
            yesOrNoStr += MoreThan255;

            if (abpsetting.Silent)
                yesOrNoStr += "1";
            else
                yesOrNoStr += "0";

            if (abpsetting.HideABPMData)
                yesOrNoStr += "1";
            else
                yesOrNoStr += "0";

            abpSettingByteAry[6] = Convert.ToByte(yesOrNoStr, 2);

            // Bytes 7 to 11 are cleared. Byte 12 is left for the checksum.
            for (var i = 7; i < abpSettingByteAry.Length - 1; i++) abpSettingByteAry[i] = 0;

            var byteSum = 0;
            // The checksum is the sum of bytes 0 to 11 mod 256, stored in the last byte.
            for (var i = 0; i < abpSettingByteAry.Length - 1; i++) byteSum += abpSettingByteAry[i];

            abpSettingByteAry[12] = Convert.ToByte(byteSum % 256);
        }
    }
}
