/*
 * Holds one decoded reading as display strings plus small enums, so a row can carry numbers or
 * placeholder text. DataParser fills it with values such as "---", "Average" or "Er 1" in place of
 * numbers.
 */
namespace ZENRANIX_I.Decode
{
    public class Data
    {
        /// <summary>
        /// Every enum here starts with none = 0, so a field that is never set reads as none.
        /// </summary>
        public enum ErrMsgEnum
        {
            none,
            SignalsIsTooWeak,
            ErrorSignal,
            NoPressureInTheCuff,
            AbnormalResult,
            LowBattery,
            FailedToInitializeSystem
        }
        public enum DataTypeEnum
        {
            none,
            all,
            usual,
            diagnostic,
            ABP,
            memo,
        }
        public enum DayNightEnum
        {
            none,
            day,
            night
        }
        public enum AMPM {
            none,
            am,
            pm
        }

        public string ID { get; set; }
        public string MeasureDateTime { get; set; }
        public string Systole { get; set; }
        public string Diastole { get; set; }
        public string Pulse { get; set; }
        public string Comments { get; set; }
        public ArrhythmiaEnum Arr { get; set; }
        /// <summary>
        /// Mam starts as "", while the other string fields start as null.
        /// </summary>
        public string Mam { get; set; } = "";
        public AMPM Ampm { get; set; }
        public DayNightEnum DayNight { get; set; }
        public DataTypeEnum DataType { get; set; }
        /// <summary>
        /// Stays none for readings that are not errors.
        /// </summary>
        public ErrMsgEnum ErrMsg { get; set; }
        /// <summary>
        /// Only the 8-byte record format fills this field.
        /// </summary>
        public string MAP { get; set; }
        public string Err { get; set; }
    }
}
