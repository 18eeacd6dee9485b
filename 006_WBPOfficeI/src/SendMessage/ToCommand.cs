/*
 * Builds the request messages sent to the device. Most are four-byte frames: 0x12, 0x16, 0x18 and
 * then a command code. The device-ID, serial-number and user-ID requests use a longer frame that
 * begins 0x4D, 0xFF, 0x00 plus a length byte, followed by the command and its data. The two write
 * variants end with a checksum from GetChecksum_V2 over every byte before it. Each Message is also
 * tagged with a command byte, which usually matches the frame's last code but differs in the cases
 * noted below.
 */
using Connection.Class;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using WBP_Office_I.Class;
using WBP_Office_I.Enum;
using Command = WBP_Office_I.Enum.Command;

using static WBP_Office_I.SendMessage.PrivateFunction;

namespace WBP_Office_I.SendMessage
{
    public static class ToCommand
    {
        /// <summary>
        /// The frame is 12 16 18 3F, and both the tag and the final byte are Read_ABI_Oscillation.
        /// </summary>
        public static Message Read_ABI_Oscillation() => new Message(
                         (byte)Enum.Command.Read_ABI_Oscillation,
                         new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.Read_ABI_Oscillation }
                         );

        public static Message Read_PresetSetting() => new Message(
                         (byte)Enum.Command.Read_PresetSetting,
                         new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.Read_PresetSetting }
                         );

        /// <summary>
        /// Builds exactly the same message as Read_DeviceIDAndInfo below.
        /// </summary>
        public static Message Read_DeivceIDAndInfo()
            => new Message(
                (byte)Enum.Command.Read_DeviceIDAndInfo,
                new byte[] { 0b_0100_1101, 0b_1111_1111, 0b_0000_0000, 0b_0000_0011, (byte)Enum.Command.Read_DeviceIDAndInfo, 0b_0000_0001, 0b_0101_1010 });

        public static Message Read_DeviceIDAndInfo()
            => new Message(
                (byte)Enum.Command.Read_DeviceIDAndInfo,
                new byte[] { 0b_0100_1101, 0b_1111_1111, 0b_0000_0000, 0b_0000_0011, (byte)Enum.Command.Read_DeviceIDAndInfo, 0b_0000_0001, 0b_0101_1010 });

        /// <summary>
        /// A fixed eight-byte request whose length byte is 4, with the command byte 0x0f at index
        /// 4.
        /// </summary>
        public static Message Read_DeviceSN()
            => new Message(
                (byte)Enum.Command.Read_Device_SN,
                new byte[]
                {
                    0b_0100_1101,
                    0b_1111_1111,
                    0b_0000_0000,
                    0b_0000_0100,
                    (byte)Enum.Command.Read_Device_SN,
                    0b_0000_0000,
                    0b_0000_0001,
                    0b_0101_1111
                });

        public static Message Read_SingleMemoryRecords() => new Message(
                         (byte)Enum.Command.Read_SingleMemoryRecords,
                         new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.Read_SingleMemoryRecords }
                         );

        /// <summary>
        /// The message is tagged 0x29, but the frame ends in 0x49.
        /// </summary>
        public static Message Read_SingleMemoryRecordsWithFormulaMAP() => new Message(
                         (byte)Enum.Command.Read_SingleMemoryRecordstWithFormulaMAP,
                         new byte[] { 0x12, 0x16, 0x18, 0b1001001 }
                         ); 

        public static Message Read_UserIDAndVersion()
            => new Message(
                (byte)Command.Read_UserIDAndVersion,
                new byte[]
                    {
                        0b_0100_1101,
                        0b_1111_1111,
                        0b_0000_0000,
                        0b_0000_0011,
                        (byte) Command.Read_UserIDAndVersion,
                        0b_0000_0001,
                        0b_0101_0100
                    });

        public static Message Read_VersionAndSettings() => new Message(
                         (byte)Enum.Command.Read_VersionAndSettings,
                         new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.Read_VersionAndSettings }
                         );

       /// <summary>
       /// Any Part value outside the four named ones yields a None message with an empty frame.
       /// </summary>
       public static Message SelectPart(Part part) => part switch
           {
               Part.LeftArm
                   => new Message(
                       (byte)Enum.Command.Select_Left,
                       new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.Select_Left }
                       ),

               Part.RightArm
                   => new Message(
                       (byte)Enum.Command.Select_Right,
                       new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.Select_Right }
                       ),

               Part.BothArm
                   => new Message(
                       (byte)Enum.Command.Select_Both,
                       new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.Select_Both }
                       ),

               Part.ArmAndLeg
                   => new Message(
                       (byte)Enum.Command.Select_ArmAndLeg,
                       new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.Select_ArmAndLeg }
                       ),

               _ => new Message((byte)Enum.Command.None, Array.Empty<byte>())
           };

        /// <summary>
        /// Both branches tag the message HideDataOnScreen; only the final frame byte differs, 0x33
        /// to hide and 0x34 to show.
        /// </summary>
        public static Message SetDataHide(bool Hide)
        {
            if (Hide)
                return new Message(
                    (byte)Enum.Command.HideDataOnScreen,
                    new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.HideDataOnScreen }
                    );

            return new Message(
                    (byte)Enum.Command.HideDataOnScreen,
                    new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.ShowDataOnScreen }
                    );
        }
        public static Message StartRemoteMeasurement() => new Message(
                         (byte)Enum.Command.StartRemoteMeasurement,
                         new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.StartRemoteMeasurement }
                         );
         
        /// <summary>
        /// The message is tagged StartRemoteMeasurement (0x25), while the frame ends in 0x45.
        /// </summary>
        public static Message StartRemoteMeasurementWithFormulaMAP() => new Message(
                         (byte)Enum.Command.StartRemoteMeasurement,
                         new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.StartRemoteMeasurementWithFormulaMAP }
                         );
           
        public static Message StopRemoteMeasurement() => new Message(
                         (byte)Enum.Command.StopRemoteMeasurement,
                         new byte[] { 0x12, 0x16, 0x18, (byte)Enum.Command.StopRemoteMeasurement }
                         );

        public static Message Write_DeviceSN(string SN)
        {
            // 31 is only the list's starting capacity; the list grows as each part is added.
            List<byte> list = new List<byte>(31);

            list.AddRange(new byte[]
                {
                    0b_0100_1101,
                    0b_1111_1111,
                    0b_0000_0000,
                    0b_0001_1011,
                    0b_0000_1111,
                    0b_0000_0001,
                    0b_0101_0111, //【W】hex: 0x57
                    0b_0101_0011, //【S】hex: 0x53
                    0b_0100_1110, //【N】hex: 0x4e
                });

            // Serial numbers longer than 20 characters are cut to 20. A null SN throws
            // NullReferenceException when SN.Length is read.
            SN = SN.Substring(0, Math.Min(20, SN.Length));

            // Encoding.ASCII writes one byte per character and turns non-ASCII characters into
            // '?', so the byte count equals SN.Length.
            list.AddRange(Encoding.ASCII.GetBytes(SN));

            // Zero bytes pad the serial field to exactly 20; for example, "AB12" is followed by 16
            // zeros.
            list.AddRange(new byte[20 - SN.Length]);

            // The checksum is computed over the header and the padded field together, so it has to
            // be appended last.
            list.AddRange(GetChecksum_V2(list));

            return new Message((byte)Command.Write_Device_SN, list.ToArray());
        }

        public static Message Write_UserID(string ID)
        {
            List<byte> list = new List<byte>(37);

            list.AddRange(new byte[]
                {
                    0b_0100_1101,
                    0b_1111_1111,
                    0b_0000_0000,
                    0b_0010_0001,   //len=33=30+3
                    (byte) Command.Write_UserID,
                });

            // IDs longer than 30 characters are truncated. A 10-character ID is followed by 20
            // zero bytes, keeping the field at 30.
            ID = ID.Substring(0, Math.Min(30, ID.Length));

            list.AddRange(Encoding.ASCII.GetBytes(ID));

            list.AddRange(new byte[30 - ID.Length]);

            // The checksum covers the five header bytes and the 30-byte field.
            list.AddRange(GetChecksum_V2(list));

            return new Message((byte)Command.Write_UserID, list.ToArray());
        }

        public static Message Write_VersionAndSettings(VersionAndSettings versionAndSettings)
        {
            // Only objects flagged GetFromDevice may be written; any other object throws
            // ArgumentException before a frame is built.
            if (!versionAndSettings.GetFromDevice)
                throw new ArgumentException(paramName: "versionAndSettings", message: "Show be read from device");

            // The frame header and the nine-byte ToArray payload are passed to Message as separate
            // arrays.
            return new Message((byte)Command.Write_VersionAndSettings,
                new byte[] { 0x12, 0x16, 0x18, (byte)Command.Write_VersionAndSettings },
                versionAndSettings.ToArray());
        }
    }
}
