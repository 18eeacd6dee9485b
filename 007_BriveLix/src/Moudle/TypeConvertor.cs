/*
 * Converts decoded device records into ZENRANIX.Class.MData and ZENRANIX.Class.Setting_ABPM
 * objects. Both ToO3MData overloads apply the same rules to two source record types: string
 * readings become integers, the error code sets Condition and can replace Systole, and the time
 * text becomes a timestamp or a placeholder. The settings converters either parse a decoded
 * setting record or return fixed defaults.
 */
using System;

namespace BriveLix.Moudle
{
    class TypeConvertor
    {
        #region O3
        public static ZENRANIX.Class.MData ToO3MData(ZENRANIX_I.Decode.Data data)
        {
            // A reading of "---" or one starting with "Err" becomes 0; for MAP, an empty value or
            // one starting with "Err" becomes 0. Any other non-numeric text makes int.Parse throw
            // here, outside the try below.
            ZENRANIX.Class.MData result = new ZENRANIX.Class.MData()
            {
                ABPM = data.Ampm == ZENRANIX_I.Decode.Data.AMPM.am ? ZENRANIX.Enum.ABPM.Morning : ZENRANIX.Enum.ABPM.Evening,
                Afib = data.Arr == ZENRANIX_I.Decode.ArrhythmiaEnum.AFIB,
                DiaStole = data.Diastole == "---" || data.Diastole.StartsWith("Err") ? 0 : int.Parse(data.Diastole),
                Systole = data.Systole == "---" || data.Systole.StartsWith("Err") ? 0 : int.Parse(data.Systole),
                MAP = string.IsNullOrEmpty(data.MAP) || data.MAP.StartsWith("Err") ? 0 : int.Parse(data.MAP),
                Hr = data.Pulse == "---" || data.Pulse.StartsWith("Err") ? 0 : int.Parse(data.Pulse),
                LowBattery = false,
                Anti_Artifact = data.ErrMsg == ZENRANIX_I.Decode.Data.ErrMsgEnum.ErrorSignal,
                Start_of_a_manual_measurement = data.DataType == ZENRANIX_I.Decode.Data.DataTypeEnum.usual
            };
            // NoErr and LowBattery only set Condition. Every other error sets ERR_OTHER and
            // overwrites the parsed Systole with a code: AbnormalResult gives the TOO_DIASTOLIC
            // value, and the rest give the numeric ErrMsg value itself.
            switch (data.ErrMsg)
            {
                case ZENRANIX_I.Decode.Data.ErrMsgEnum.NoErr:
                    result.Condition = (int)ZENRANIX.Class.MData.ConditionEnum.ERR_NONE;
                    break;
                case ZENRANIX_I.Decode.Data.ErrMsgEnum.LowBattery:
                    // Low battery is reported only through Condition; the LowBattery flag set
                    // above stays false.
                    result.Condition = (int)ZENRANIX.Class.MData.ConditionEnum.ERR_L_BATT;
                    break;
                default:
                    if (data.ErrMsg == ZENRANIX_I.Decode.Data.ErrMsgEnum.AbnormalResult)
                    {
                        result.Systole = (int)ZENRANIX.Class.MData.ConditionEnum2.TOO_DIASTOLIC;
                    }
                    else
                    {
                        result.Systole = (int)data.ErrMsg;
                    }
                    result.Condition = (int)ZENRANIX.Class.MData.ConditionEnum.ERR_OTHER;
                    break;
            }
            // If the time fails to parse, the exception is swallowed, Time stays as the
            // initializer left it, and the record is still returned.
            try
            {
                // Labels such as Day, Night or Average carry no timestamp and get
                // DateTimeOffset.MinValue. Any other text must match yyyy-M-d HH:mm, which allows
                // a one-digit month and day and uses a 24-hour clock.
                switch (data.MeasureDateTime)
                {
                    case "---":
                    case "Day":
                    case "Night":
                    case "Average":
                    case "Morning":
                    case "Evening":
                        result.Time = DateTimeOffset.MinValue;
                        break;
                    default:
                        result.Time = DateTime.ParseExact(data.MeasureDateTime, "yyyy-M-d HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }
            }
            catch { }
            return result;

        }

        /// <summary>
        /// Maps DayPeriod to ABPMStart_1, NightPeriod to ABPMEnd_1, and the two intervals to
        /// ABPMInt_1 and ABPMInt_2, and sets both CBP intervals to zero. Any non-numeric field
        /// throws from int.Parse.
        /// </summary>
        public static ZENRANIX.Class.Setting_ABPM ToO3Setting_ABPM(ZENRANIX_I.Decode.ABPSetting ABPSetting)
        {
            return new ZENRANIX.Class.Setting_ABPM()
            {
                ABPMStart_1 = int.Parse(ABPSetting.DayPeriod),
                ABPMEnd_1 = int.Parse(ABPSetting.NightPeriod),
                ABPMInt_1 = int.Parse(ABPSetting.DayInterval),
                ABPMInt_2 = int.Parse(ABPSetting.NightInterval),
                CBPInt_1 = 0,
                CBPInt_2 = 0,
            };
        }

        /// <summary>
        /// Builds the same object without a source record: start 8, end 22, and every interval 0.
        /// </summary>
        public static ZENRANIX.Class.Setting_ABPM ToO3Setting_ABPM()
        {
            return new ZENRANIX.Class.Setting_ABPM()
            {
                ABPMStart_1 = 8,
                ABPMEnd_1 = 22,
                ABPMInt_1 = 0,
                ABPMInt_2 = 0,
                CBPInt_1 = 0,
                CBPInt_2 = 0,
            };
        }
        #endregion


        #region Home
        /// <summary>
        /// Same field rules as the ZENRANIX_I overload above, applied to WBP_Home records; a change
        /// to one mapping needs the same change in the other to keep both sources consistent.
        /// </summary>
        public static ZENRANIX.Class.MData ToO3MData(WBP_Home.Decode.Data data)
        {
            ZENRANIX.Class.MData result = new ZENRANIX.Class.MData()
            {
                ABPM = data.Ampm == WBP_Home.Decode.Data.AMPM.am ? ZENRANIX.Enum.ABPM.Morning : ZENRANIX.Enum.ABPM.Evening,
                Afib = data.Arr == WBP_Home.Decode.ArrhythmiaEnum.AFIB,
                DiaStole = data.Diastole == "---" || data.Diastole.StartsWith("Err") ? 0 : int.Parse(data.Diastole),
                Systole = data.Systole == "---" || data.Systole.StartsWith("Err") ? 0 : int.Parse(data.Systole),
                MAP = string.IsNullOrEmpty(data.MAP) || data.MAP.StartsWith("Err") ? 0 : int.Parse(data.MAP),
                Hr = data.Pulse == "---" || data.Pulse.StartsWith("Err") ? 0 : int.Parse(data.Pulse),
                LowBattery = false,
                Anti_Artifact = data.ErrMsg == WBP_Home.Decode.Data.ErrMsgEnum.ErrorSignal,
                Start_of_a_manual_measurement = data.DataType == WBP_Home.Decode.Data.DataTypeEnum.usual
            };
            switch (data.ErrMsg)
            {
                case WBP_Home.Decode.Data.ErrMsgEnum.NoErr:
                    result.Condition = (int)ZENRANIX.Class.MData.ConditionEnum.ERR_NONE;
                    break;
                case WBP_Home.Decode.Data.ErrMsgEnum.LowBattery:
                    result.Condition = (int)ZENRANIX.Class.MData.ConditionEnum.ERR_L_BATT;
                    break;
                default:
                    if (data.ErrMsg == WBP_Home.Decode.Data.ErrMsgEnum.AbnormalResult)
                    {
                        result.Systole = (int)ZENRANIX.Class.MData.ConditionEnum2.TOO_DIASTOLIC;
                    }
                    else
                    {
                        result.Systole = (int)data.ErrMsg;
                    }
                    result.Condition = (int)ZENRANIX.Class.MData.ConditionEnum.ERR_OTHER;
                    break;
            }
            try
            {
                switch (data.MeasureDateTime)
                {
                    case "---":
                    case "Day":
                    case "Night":
                    case "Average":
                    case "Morning":
                    case "Evening":
                        result.Time = DateTimeOffset.MinValue;
                        break;
                    default:
                        result.Time = DateTime.ParseExact(data.MeasureDateTime, "yyyy-M-d HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }
            }
            catch { }
            return result;

        }
        #endregion
    }
}
