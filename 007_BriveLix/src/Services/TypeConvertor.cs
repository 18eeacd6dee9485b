/*
 * Maps decoded device records and settings into the MData and Setting_ABPM types, and home-device
 * readings into the database Data model. Text readings are parsed to ints, with "---" and values
 * starting "Er" or "Low" turned into 0. Error codes are folded into Condition and, for real
 * errors, into Systole. The measurement time is parsed from a fixed pattern, set to
 * DateTimeOffset.MinValue for summary labels, and left unchanged when parsing fails.
 */
using System;
using System.Globalization;
using ZENRANIX.Class;
using ZENRANIX_I.Decode;

namespace BriveLix.Services
{
    internal class TypeConvertor
    {
        public static MData ToO3MData(ZENRANIX_I.Decode.Data data)
        {
            // Any reading that is not a placeholder goes through int.Parse, which throws on other
            // non-numeric text. MAP treats null or empty as a placeholder instead of "---".
            MData md = new MData
            {
                ABPM = data.Ampm == ZENRANIX_I.Decode.Data.AMPM.am ? ZENRANIX.Enum.ABPM.ABPM_Morning : ZENRANIX.Enum.ABPM.ABPM_Evening,

                Afib = data.Arr == ArrhythmiaEnum.AFIB,

                DiaStole = data.Diastole == "---" || data.Diastole.StartsWith("Er") || data.Diastole.StartsWith("Low") ? 0 : int.Parse(data.Diastole),

                Systole = data.Systole == "---" || data.Systole.StartsWith("Er") || data.Systole.StartsWith("Low") ? 0 : int.Parse(data.Systole),

                MAP = string.IsNullOrEmpty(data.MAP) || data.MAP.StartsWith("Er") || data.MAP.StartsWith("Low") ? 0 : int.Parse(data.MAP),

                Hr = data.Pulse == "---" || data.Pulse.StartsWith("Er") || data.Pulse.StartsWith("Low") ? 0 : int.Parse(data.Pulse),

                LowBattery = false,

                Anti_Artifact = data.ErrMsg == ZENRANIX_I.Decode.Data.ErrMsgEnum.ErrorSignal,

                Start_of_a_manual_measurement = data.DataType == ZENRANIX_I.Decode.Data.DataTypeEnum.usual
            };
            // Condition is 0 for no error, 2 for low battery and 3 for any other error. In that
            // last case Systole is overwritten with 5 for AbnormalResult, 70 for
            // FailedToInitializeSystem, or the error's numeric enum value.
            switch (data.ErrMsg)
            {
                case ZENRANIX_I.Decode.Data.ErrMsgEnum.LowBattery:
                    md.Condition = 2;
                    break;
                case ZENRANIX_I.Decode.Data.ErrMsgEnum.none:
                    md.Condition = 0;
                    break;
                default:
                    switch (data.ErrMsg)
                    {
                        case ZENRANIX_I.Decode.Data.ErrMsgEnum.AbnormalResult:
                            md.Systole = 5;
                            break;
                        case ZENRANIX_I.Decode.Data.ErrMsgEnum.FailedToInitializeSystem:
                            md.Systole = 70;
                            break;
                        default:
                            md.Systole = (int)data.ErrMsg;
                            break;
                    }

                    md.Condition = 3;
                    break;
            }
            try
            {
                // The labels listed below mark summary rows rather than a measurement, so they get
                // DateTimeOffset.MinValue. The catch below swallows parse failures and leaves Time
                // as MData initialized it.
                switch (data.MeasureDateTime)
                {
                    case "---":
                    case "Day":
                    case "Night":
                    case "Average":
                    case "Morning":
                    case "Evening":
                        md.Time = DateTimeOffset.MinValue;
                        break;
                    default:
                        // The pattern accepts one- or two-digit month and day with two-digit hour
                        // and minute. The parsed DateTime has unspecified kind, so converting it
                        // to DateTimeOffset uses the local offset.
                        md.Time = DateTime.ParseExact(data.MeasureDateTime, "yyyy-M-d HH:mm", CultureInfo.InvariantCulture);
                        break;
                }
            }
            catch
            {
            }

            return md;
        }

        public static Setting_ABPM ToO3Setting_ABPM(ABPSetting ABPSetting)
        {
            // Each setting is text parsed with int.Parse: DayPeriod becomes the start, NightPeriod
            // the end, and the two intervals map in order. The CBP intervals are fixed at 0.
            Setting_ABPM setting_ABPM = new Setting_ABPM
            {
                ABPMStart_1 = int.Parse(ABPSetting.DayPeriod),
                ABPMEnd_1 = int.Parse(ABPSetting.NightPeriod),
                ABPMInt_1 = int.Parse(ABPSetting.DayInterval),
                ABPMInt_2 = int.Parse(ABPSetting.NightInterval),
                CBPInt_1 = 0,
                CBPInt_2 = 0
            };
            return setting_ABPM;
        }
        public static Setting_ABPM ToO3Setting_ABPM()
        {
            // Default setting with start 8, end 22 and all intervals 0.
            Setting_ABPM setting_ABPM = new Setting_ABPM
            {
                ABPMStart_1 = 8,
                ABPMEnd_1 = 22,
                ABPMInt_1 = 0,
                ABPMInt_2 = 0,
                CBPInt_1 = 0,
                CBPInt_2 = 0
            };
            return setting_ABPM;
        }



        public static Models.DataBase.Data ToOHomeMData(WBP_Home.Class.Data data)
        {
            Models.DataBase.Data md = new Models.DataBase.Data
            {
                SYS = data.Systole,
                DIA = data.Diastole,
                HR = data.Pulse,
                PP = data.Systole - data.Diastole,
                MAP = data.MAP == 0 ? (int)Math.Round(data.Diastole + (data.Systole - data.Diastole) / 3.0, 0, MidpointRounding.AwayFromZero) : data.MAP,
                Device = (int)ConnectionHelper.DeviceEnum.TalleTixHome
            };
            return md;
        }


    }
}
