/*
 * Defines the arrhythmia mark used by the decoded readings, and a display-form reading whose enums
 * carry error state, reading type and AM/PM.
 */
namespace WBP_Home.Decode
{
    /// <summary>
    /// DataParser's Arr sets AFIB when bit 0 of the flags byte is set and noArr otherwise, so PAD
    /// does not come from that parser.
    /// </summary>
    public enum ArrhythmiaEnum
    {
        noArr,
        AFIB,
        PAD
    }

    /// <summary>
    /// A reading in display form: values are text so they can also hold "---" or an error.
    /// </summary>
    public class Data
    {
        public enum ErrMsgEnum
        {
            NoErr,
            ErrorSignal,
            AbnormalResult,
            LowBattery
        }

        public enum DataTypeEnum
        {
            /// <summary>
            /// none is the zero value, so a new Data has DataType none until it is set.
            /// </summary>
            none,
            usual,
            diagnostic
        }

        public enum AMPM
        {
            none,
            am,
            pm
        }

        public string MeasureDateTime { get; set; }
        public string Systole { get; set; }
        public string Diastole { get; set; }
        public string Pulse { get; set; }
        public string MAP { get; set; }
        public ArrhythmiaEnum Arr { get; set; }
        public AMPM Ampm { get; set; }
        public DataTypeEnum DataType { get; set; }
        public ErrMsgEnum ErrMsg { get; set; }
    }
}
