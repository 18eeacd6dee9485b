using System.Linq;

namespace Connection.Class
{
    /// <summary>
    /// One request: the command it asks for (the reply's CMD that answers it) and its frames. Only
    /// the frame at Index is written per send; a driver whose writes come in steps advances Index.
    /// </summary>
    public class Message
    {
        public Message(byte command, params byte[][] parts)
        {
            Command = command;
            Parts = parts ?? new byte[0][];
        }

        public byte Command { get; }

        public byte[][] Parts { get; }

        public int Index { get; set; }

        public Message DeepClone()
        {
            return new Message(Command, Parts.Select(x => (byte[])x?.Clone()).ToArray()) { Index = Index };
        }

        /// <summary>
        /// Condition byte of an O3 record. The values follow the condition list of ZENRANIX MData
        /// (1 CBP, 2 battery, 3 recovery calibration, 4 AM stopped for low battery, 5 AM start,
        /// 6 measurement error, 7 key start; 10 and 20 begin the error and waveform groups, each
        /// followed by its CBP, calibration, blood and AM-battery variants); the order within a
        /// group is chosen, after the order MData.Code tests them in.
        /// </summary>
        public enum ReCodeCondition
        {
            CBP = 1,
            BPM_BattayLow = 2,
            RecoverCalibration = 3,
            AM_Low_Battery = 4,
            Error_5 = 5,
            Error_6 = 6,
            Error_7 = 7,
            mease_Error = 10,
            mease_Error_CBP = 11,
            mease_Error_RecoverCalibration = 12,
            mease_Error_blood = 13,
            mease_Error_AMLow_Battery = 14,
            wave_Error = 20,
            wave_Error_CBP = 21,
            wave_Error_RecoverCalibration = 22,
            wave_Error_Blood = 23,
            wave_Error_AMLow_Battery = 24,
        }
    }
}
