/*
 * Fills a dictionary that maps "{@...@}" tokens to display text for the report page, and
 * substitutes those tokens into template text. DicInitForTitle writes header tokens from the
 * patient, the physician, the report settings and the first record in Datas. DicInit writes
 * measurement tokens from a Calculationresult, the Datas records and the threshold fields.
 * ReplaceDeviceInfo writes or substitutes the device tokens, and ReplaceString scans a template
 * and swaps each known token for its dictionary value. All of them share the dictionary field, and
 * every write goes through AddOrUpdate, so a later write replaces an earlier one. The tokens must
 * be filled in before ReplaceString runs over a template.
 */
using LiveCharts;
using LiveCharts.Definitions.Charts;
using LiveCharts.Wpf;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
    

namespace BriveLix.Pages
{
    public partial class Report_Type1 : Page, IReportPage, INotifyPropertyChanged
    {
        #region メソッド

        /// <summary>
        /// 辞書に新しい key を追加するか、既存の key の値を newValue で上書きします
        /// </summary>
        /// <param name="key"></param>
        /// <param name="newValue"></param>
        private void AddOrUpdate(string key, string newValue)
        {
            // Both branches leave key mapped to newValue, so calling again with the same key keeps
            // only the last value. The init methods rely on this when they run again to refresh
            // their tokens.
            if (dictionary.TryGetValue(key, out var value))
            {
                dictionary[key] = newValue;
            }
            else
            {
                dictionary.Add(key, newValue);
            }
        }
        /// <summary>
        /// Only the exact string "255" becomes "-". Any other text, such as " 255" or "0255", is
        /// returned unchanged. DicInit applies this to each field of the schedule setting.
        /// </summary>
        private string exceptFF(string var)
        {
            if (var == "255") var = "-";
            return var;
        }
        /// <summary>
        /// 辞書の初期化（表示フォーマットUI項目の置換対象リストを作成）
        /// </summary>
        private void DicInitForTitle(bool result)
        {
            // When result is false, each patient token gets "--" and patient is never read, so
            // patient may be null in that case.
            AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
            AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");

            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            // The class token is empty when a file exists at LogoPath and "d-none" when it does
            // not. The Logo token holds the path either way.
            AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");

            AddOrUpdate("{@Name@}", result ? patient.Name : "--");
            AddOrUpdate("{@Sex@}", result ? patient.Gender.ToLocString() : "--");
            AddOrUpdate("{@Age@}", result ? patient.Age.ToString() : "--");
            AddOrUpdate("{@Day of Birth@}", result ? DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString() : "--");
            // This token is written whatever result is, so Datas needs at least one element here.
            // Both Date and DOB are read as Unix seconds through
            // DateTimeOffset.FromUnixTimeSeconds.
            AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date).GetFormatedDateString());
            // When result is true and Physician is null, reading a property throws
            // NullReferenceException, and the catch writes a single space instead. When result is
            // false, "--" is written without touching Physician. The same pattern repeats for
            // Email and Phone below.
            try
            {
                AddOrUpdate("{@Physician@}", result ? Physician.ID : "--");
            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Physician@}", " ");
            }
            try
            {
                AddOrUpdate("{@Email@}", result ? Physician.Email : "--");
            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Email@}", " ");
            }
            try
            {
                AddOrUpdate("{@Phone@}", result ? Physician.Phone : "--");

            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Phone@}", " ");
            }
        }

        /// <summary>
        /// 辞書の初期化（表示フォーマットUI項目の置換対象リストを作成）
        /// </summary>
        private void DicInit(Calculationresult calculationresult = null)
        {        
            // Called with no argument, as ReplaceString does, the method returns without adding
            // any entries.
            if (calculationresult != null)
            {
                string[] tempset = null;
                    bool stop = false;
                // Finds the first record whose O3_5Sch_Setting is not null or empty. The stop flag
                // records that one was found, and tempset holds its fields.
                foreach (var d in Datas)
                {
                    if (string.IsNullOrEmpty(d.O3_5Sch_Setting))
                    {
                        continue;
                    }
                    else
                    {
                        stop = true;
                        // Splitting on ';' must give at least 15 fields, which are five periods of
                        // start, end and interval in that order. With fewer fields, the indexing
                        // below throws IndexOutOfRangeException.
                        tempset = d.O3_5Sch_Setting.Split(';');
                        break;
                    }
                }
                // For example, fields "A;B;C;255;E;F;..." give Period_01_Time "A ~ B",
                // Period_01_Interval "C" and Period_02_Time "- ~ E", because exceptFF turns "255"
                // into "-". Only one of the two token sets, the Period_* set or the Day and Night
                // set, is written per call. Tokens from an earlier call stay in the dictionary.
                if (stop == true) {
                    AddOrUpdate("{@Period_01_Time@}", string.Format("{0} ~ {1}", exceptFF(tempset[0]), exceptFF(tempset[1])));
                    AddOrUpdate("{@Period_01_Interval@}", exceptFF(tempset[2]));
                    AddOrUpdate("{@Period_02_Time@}", string.Format("{0} ~ {1}", exceptFF(tempset[3]), exceptFF(tempset[4])));
                    AddOrUpdate("{@Period_02_Interval@}", exceptFF(tempset[5]));
                    AddOrUpdate("{@Period_03_Time@}", string.Format("{0} ~ {1}", exceptFF(tempset[6]), exceptFF(tempset[7])));
                    AddOrUpdate("{@Period_03_Interval@}", exceptFF(tempset[8]));
                    AddOrUpdate("{@Period_04_Time@}", string.Format("{0} ~ {1}", exceptFF(tempset[9]), exceptFF(tempset[10])));
                    AddOrUpdate("{@Period_04_Interval@}", exceptFF(tempset[11]));
                    AddOrUpdate("{@Period_05_Time@}", string.Format("{0} ~ {1}", exceptFF(tempset[12]), exceptFF(tempset[13])));
                    AddOrUpdate("{@Period_05_Interval@}", exceptFF(tempset[14]));
                }
                else
                {
                    // When no record has a schedule setting, the last record is used. Datas.Last()
                    // throws InvalidOperationException on an empty sequence. PeriodAwakeAsleepTime
                    // needs at least two comma-separated parts: "A,B" gives day "A ~ B" and night
                    // "B ~ A".
                    var MeasValue = Datas.Last().PeriodAwakeAsleepTime.Split(',');
                    AddOrUpdate("{@Day and Night Period_DayTime@}", String.Format($"{MeasValue[0]} ~ {MeasValue[1]}"));
                    AddOrUpdate("{@Day and Night Period_DayInterval@}", $"{Datas.Last().Interval1}");
                    AddOrUpdate("{@Day and Night Period_NightTime@}", String.Format($"{MeasValue[1]} ~ {MeasValue[0]}"));
                    AddOrUpdate("{@Day and Night Period_NightInterval@}", $"{Datas.Last().Interval2}");
                }
                // Built from the AwakeTime and AsleepTime fields. The asleep range is the awake
                // range reversed.
                AddOrUpdate("{@Actual Awake / Asleep_AwakeTime@}", String.Format($"{AwakeTime} ~ {AsleepTime}"));
                AddOrUpdate("{@Actual Awake / Asleep_AsleepTime@}", String.Format($"{AsleepTime} ~ {AwakeTime}"));
                
                // Each threshold is shown as "SYS/DIA" from the per-period SYS_* and DIA_* fields.
                AddOrUpdate("{@BP Threshold_Day@}", $"{SYS_D}/{DIA_D}");
                AddOrUpdate("{@BP Threshold_Night@}", $"{SYS_N}/{DIA_N}");
                AddOrUpdate("{@BP Threshold_24Hr@}", $"{SYS_24h}/{DIA_24h}");

                // The Load reading tokens repeat the same threshold pairs. The percentage tokens
                // go through ValueToString with the "P01" format, an array of int.MinValue and
                // float.MinValue, and "-".
                AddOrUpdate("{@BP Load_DayReadings@}", $"{SYS_D}/{DIA_D}");
                AddOrUpdate("{@BP Load_DayReadingsP@}", PrivateFunction.Report.ValueToString(calculationresult.Load_DayReadingsP, "P01", new double[] { -2147483648, float.MinValue }, "-"));
                AddOrUpdate("{@BP Load_NightReadings@}", $"{SYS_N}/{DIA_N}");
                AddOrUpdate("{@BP Load_NightReadingsP@}", PrivateFunction.Report.ValueToString(calculationresult.Load_NightReadingsP, "P01", new double[] { -2147483648, float.MinValue }, "-"));

                // Successful is formatted with "0", which rounds it to a whole number, and
                // SuccessfulP is shown with one decimal.
                AddOrUpdate("{@Readings_Total Readings@}", $"{calculationresult.Readings_Total_Readings}");
                AddOrUpdate("{@Readings_Successful@}", $"{calculationresult.Readings_Successful.ToString("0")}");
                AddOrUpdate("{@Readings_SuccessfulP@}", $"{calculationresult.Readings_SuccessfulP:0.0}");
                // The percentage is rounded to one decimal, away from zero, before the comparison.
                // For example, 69.96 becomes 70.0, so the class is empty, while 69.94 becomes
                // 69.9, so the class is "text-danger".
                AddOrUpdate("{@Readings_SuccessfulP_Class@}", Math.Round(calculationresult.Readings_SuccessfulP, 1, MidpointRounding.AwayFromZero) < 70 ? "text-danger" : "");
                AddOrUpdate("{@Readings_Afib@}", $"{calculationresult.Readings_Afib}");
                AddOrUpdate("{@Readings_AfibP@}", PrivateFunction.Report.ValueToString(calculationresult.Readings_AfibP, "0.0", null, "0"));

                AddOrUpdate("{@Readings_Awake_Total Readings@}", $"{calculationresult.Readings_Awake_Total_Readings}");
                // The awake successful count is read from Readings_Total_DayReadings and its
                // percentage from BPReadings_Awake_Readings_SuccessfulP. It uses the same below-70
                // rule as the total.
                AddOrUpdate("{@Readings_Awake_Successful@}", $"{calculationresult.Readings_Total_DayReadings.ToString("0")}");
                AddOrUpdate("{@Readings_Awake_SuccessfulP@}", $"{calculationresult.BPReadings_Awake_Readings_SuccessfulP:0.0}");
                AddOrUpdate("{@Readings_Awake_SuccessfulP_Class@}", Math.Round(calculationresult.BPReadings_Awake_Readings_SuccessfulP, 1, MidpointRounding.AwayFromZero) < 70 ? "text-danger" : "");
                AddOrUpdate("{@Readings_Awake_Afib@}", $"{calculationresult.Readings_Awake_Afib}");
                AddOrUpdate("{@Readings_Awake_AfibP@}", PrivateFunction.Report.ValueToString(calculationresult.Readings_Awake_AfibP, "0.0", null, "0"));

                AddOrUpdate("{@Readings_Asleep_Total Readings@}", $"{calculationresult.Readings_Asleep_Total_Readings}");
                // The asleep figures come from Readings_Total_NightReadings and
                // BPReadings_Asleep_Readings_SuccessfulP, with the same rule.
                AddOrUpdate("{@Readings_Asleep_Successful@}", $"{calculationresult.Readings_Total_NightReadings.ToString("0")}");
                AddOrUpdate("{@Readings_Asleep_SuccessfulP@}", $"{calculationresult.BPReadings_Asleep_Readings_SuccessfulP:0.0}");
                AddOrUpdate("{@Readings_Asleep_SuccessfulP_Class@}", Math.Round(calculationresult.BPReadings_Asleep_Readings_SuccessfulP, 1, MidpointRounding.AwayFromZero) < 70 ? "text-danger" : "");
                AddOrUpdate("{@Readings_Asleep_Afib@}", $"{calculationresult.Readings_Asleep_Afib}");
                AddOrUpdate("{@Readings_Asleep_AfibP@}", PrivateFunction.Report.ValueToString(calculationresult.Readings_Asleep_AfibP, "0.0", null, "0"));

                // The WCW values are written with their default ToString and have no "-"
                // substitution.
                AddOrUpdate("{@WCW_Readings_SYS@}", $"{calculationresult.WCW_Readings_SYS}");
                AddOrUpdate("{@WCW_Readings_DIA@}", $"{calculationresult.WCW_Readings_DIA}");
                AddOrUpdate("{@WCW_Readings_HR@}", $"{calculationresult.WCW_Readings_HR}");

                AddOrUpdate("{@WCW_1st hr Max_SYS@}", $"{calculationresult.WCW_1st_hr_Max_SYS}");
                AddOrUpdate("{@WCW_1st hr Max_DIA@}", $"{calculationresult.WCW_1st_hr_Max_DIA}");
                AddOrUpdate("{@WCW_1st hr Max_HR@}", $"{calculationresult.WCW_1st_hr_Max_HR}");

                // Formatted with "P0". The array passed to ValueToString here also includes
                // double.MinValue.
                AddOrUpdate("{@Night-time Dip_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.Night_time_Dip_SYS, "P0", new double[] { -2147483648, float.MinValue, double.MinValue }, "-"));
                // A value above int.MinValue that rounds, to two decimals and away from zero, to
                // 0.1 or less gets "text-danger". For example, 0.104 becomes 0.10 and is flagged,
                // while 0.106 becomes 0.11 and is not.
                AddOrUpdate("{@Night-time Dip_SYS_Class@}", calculationresult.Night_time_Dip_SYS > -2147483648 && Math.Round(calculationresult.Night_time_Dip_SYS,2, MidpointRounding.AwayFromZero) <= 0.1 ? "text-danger" : "");

                AddOrUpdate("{@Night-time Dip_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.Night_time_Dip_DIA, "P0", new double[] { -2147483648, float.MinValue, double.MinValue }, "-"));
                AddOrUpdate("{@Night-time Dip_DIA_Class@}", calculationresult.Night_time_Dip_DIA > -2147483648 && Math.Round(calculationresult.Night_time_Dip_DIA, 2, MidpointRounding.AwayFromZero) <= 0.1 ? "text-danger" : "");

                // The 24-hour averages go through ValueToString with the "0" format, no value
                // array, and "-".
                AddOrUpdate("{@ABP_24h_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_SYS, "0", null, "-"));
                // The value is rounded to an integer, away from zero, and compared with SYS_24h.
                // For example, with SYS_24h of 135, a value of 134.5 rounds to 135 and is flagged.
                AddOrUpdate("{@ABP_24h_SYS_Class@}", Math.Round(calculationresult.ABP_24h_SYS, MidpointRounding.AwayFromZero) >= SYS_24h ? "text-danger" : "");

                AddOrUpdate("{@ABP_24h_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_DIA, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_DIA_Class@}", Math.Round(calculationresult.ABP_24h_DIA, MidpointRounding.AwayFromZero) >= DIA_24h ? "text-danger" : "");

                AddOrUpdate("{@ABP_24h_HR@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_HR, "0", null, "-"));

                AddOrUpdate("{@ABP_24h_MAP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_MAP, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_OPP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_OPP, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_PP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_PP, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_cSYS, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_cDIA@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_cDIA, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_cPP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_cPP, "0", null, "-"));
                // A negative count is shown as "-". Otherwise the count uses its default ToString
                // and the percentage the "0" format.
                AddOrUpdate("{@ABP_24h_AFIB@}", $"{(calculationresult.ABP_24h_AFIB < 0 ? "-" : calculationresult.ABP_24h_AFIB.ToString())}");
                AddOrUpdate("{@ABP_24h_AFIBP@}", $"{(calculationresult.ABP_24h_AFIBP < 0 ? "-" : calculationresult.ABP_24h_AFIBP.ToString("0"))}");

                // The SD tokens use the "0" format and the CV tokens below use "0.0", each with
                // "-" passed to ValueToString.
                AddOrUpdate("{@ABP_24h_SYS_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_SYS_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_DIA_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_DIA_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_HR_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_HR_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_cSYS_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_cSYS_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_24h_cDIA_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_cDIA_SD, "0", null, "-"));

                AddOrUpdate("{@ABP_24h_SYS_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_SYS_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_24h_DIA_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_DIA_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_24h_HR_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_HR_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_24h_cSYS_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_cSYS_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_24h_cDIA_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_24h_cDIA_CV, "0.0", null, "-"));

                // The awake class tokens compare against patient.DaySYS and patient.DayDIA, not
                // SYS_D and DIA_D. Unlike the header method, nothing here checks patient, so it
                // must be set.
                AddOrUpdate("{@ABP_Awake_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_SYS, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_SYS_Class@}", Math.Round(calculationresult.ABP_Awake_SYS, MidpointRounding.AwayFromZero) >= patient.DaySYS ? "text-danger" : "");

                AddOrUpdate("{@ABP_Awake_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_DIA, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_DIA_Class@}", Math.Round(calculationresult.ABP_Awake_DIA, MidpointRounding.AwayFromZero) >= patient.DayDIA ? "text-danger" : "");

                // The HR, MAP, OPP, PP and corrected values have no class token. Only SYS and DIA
                // are flagged.
                AddOrUpdate("{@ABP_Awake_HR@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_HR, "0", null, "-"));

                AddOrUpdate("{@ABP_Awake_MAP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_MAP, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_OPP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_OPP, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_PP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_PP, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_cSYS, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_cDIA@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_cDIA, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_cPP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_cPP, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_AFIB@}", $"{(calculationresult.ABP_Awake_AFIB < 0 ? "-" : calculationresult.ABP_Awake_AFIB.ToString())}");
                AddOrUpdate("{@ABP_Awake_AFIBP@}", $"{(calculationresult.ABP_Awake_AFIBP < 0 ? "-" : calculationresult.ABP_Awake_AFIBP.ToString("0"))}");

                AddOrUpdate("{@ABP_Awake_SYS_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_SYS_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_DIA_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_DIA_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_HR_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_HR_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_cSYS_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_cSYS_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_Awake_cDIA_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_cDIA_SD, "0", null, "-"));

                AddOrUpdate("{@ABP_Awake_SYS_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_SYS_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_Awake_DIA_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_DIA_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_Awake_HR_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_HR_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_Awake_cSYS_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_cSYS_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_Awake_cDIA_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Awake_cDIA_CV, "0.0", null, "-"));


                AddOrUpdate("{@ABP_Asleep_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_SYS, "0", null, "-"));
                // The asleep values are compared with patient.NightSYS and patient.NightDIA after
                // rounding to an integer, away from zero.
                AddOrUpdate("{@ABP_Asleep_SYS_Class@}", Math.Round(calculationresult.ABP_Asleep_SYS, 0, MidpointRounding.AwayFromZero) >= patient.NightSYS ? "text-danger" : "");

                AddOrUpdate("{@ABP_Asleep_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_DIA, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_DIA_Class@}", Math.Round(calculationresult.ABP_Asleep_DIA, 0, MidpointRounding.AwayFromZero) >= patient.NightDIA ? "text-danger" : "");

                AddOrUpdate("{@ABP_Asleep_HR@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_HR, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_MAP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_MAP, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_OPP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_OPP, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_PP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_PP, "0", null, "-"));

                AddOrUpdate("{@ABP_Asleep_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_cSYS, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_cDIA@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_cDIA, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_cPP@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_cPP, "0", null, "-"));
                // The same negative-to-"-" rule as the 24-hour and awake AFIB tokens.
                AddOrUpdate("{@ABP_Asleep_AFIB@}", $"{(calculationresult.ABP_Asleep_AFIB < 0 ? "-" : calculationresult.ABP_Asleep_AFIB.ToString())}");
                AddOrUpdate("{@ABP_Asleep_AFIBP@}", $"{(calculationresult.ABP_Asleep_AFIBP < 0 ? "-" : calculationresult.ABP_Asleep_AFIBP.ToString("0"))}");




                // The asleep SD and CV tokens follow the same "0" and "0.0" formats as the other
                // periods.
                AddOrUpdate("{@ABP_Asleep_SYS_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_SYS_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_DIA_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_DIA_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_HR_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_HR_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_cSYS_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_cSYS_SD, "0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_cDIA_SD@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_cDIA_SD, "0", null, "-"));

                AddOrUpdate("{@ABP_Asleep_SYS_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_SYS_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_DIA_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_DIA_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_HR_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_HR_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_cSYS_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_cSYS_CV, "0.0", null, "-"));
                AddOrUpdate("{@ABP_Asleep_cDIA_CV@}", PrivateFunction.Report.ValueToString(calculationresult.ABP_Asleep_cDIA_CV, "0.0", null, "-"));

                // Keys are matched literally by ReplaceString, so template tokens must be spelled
                // exactly as these "Maxium" keys are.
                AddOrUpdate("{@BP_Maxium_24h_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_24h_SYS, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_24h_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_24h_DIA, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_24h_HR@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_24h_HR, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_24h_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_24h_cSYS, "0", null, "-"));
                // This key has a space before "@}", so only a template token written with that
                // same space is replaced.
                AddOrUpdate("{@BP_Maxium_24h_cDIA @}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_24h_cDIA, "0", null, "-"));

                AddOrUpdate("{@BP_Maxium_Awake_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Awake_SYS, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_Awake_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Awake_DIA, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_Awake_HR@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Awake_HR, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_Awake_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Awake_cSYS, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_Awake_cDIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Awake_cDIA, "0", null, "-"));

                AddOrUpdate("{@BP_Maxium_Asleep_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Asleep_SYS, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_Asleep_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Asleep_DIA, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_Asleep_HR@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Asleep_HR, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_Asleep_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Asleep_cSYS, "0", null, "-"));
                AddOrUpdate("{@BP_Maxium_Asleep_cDIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Maxium_Asleep_cDIA, "0", null, "-"));

                // The minimum tokens follow the same pattern as the maximums: the "0" format and
                // "-".
                AddOrUpdate("{@BP_Minimum_24h_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_24h_SYS, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_24h_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_24h_DIA, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_24h_HR@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_24h_HR, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_24h_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_24h_cSYS, "0", null, "-"));
                // As with the maximum cDIA key, this key contains a space before "@}".
                AddOrUpdate("{@BP_Minimum_24h_cDIA @}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_24h_cDIA, "0", null, "-"));

                AddOrUpdate("{@BP_Minimum_Awake_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Awake_SYS, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_Awake_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Awake_DIA, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_Awake_HR@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Awake_HR, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_Awake_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Awake_cSYS, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_Awake_cDIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Awake_cDIA, "0", null, "-"));


                // The asleep minimums close the set. Nothing is written for these tokens when
                // calculationresult is null.
                AddOrUpdate("{@BP_Minimum_Asleep_SYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Asleep_SYS, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_Asleep_DIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Asleep_DIA, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_Asleep_HR@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Asleep_HR, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_Asleep_cSYS@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Asleep_cSYS, "0", null, "-"));
                AddOrUpdate("{@BP_Minimum_Asleep_cDIA@}", PrivateFunction.Report.ValueToString(calculationresult.BP_Minimum_Asleep_cDIA, "0", null, "-"));

            }
        }

        /// <summary>
        /// デバイス毎に、表示フォーマットUI項目を置換
        /// </summary>
        /// <param name="str"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        private string ReplaceDeviceInfo(string str, int device)
        {
            // For TalleTixO3a the values only go into the dictionary, and str is returned
            // unchanged, so they appear only once ReplaceString later runs over the text. For
            // TalleTixO3Vas, str itself is rewritten here. Any other device returns str untouched.
            switch (device)
            {
                case (int)AppEnum.Device.TalleTixO3a:
                    // These entries stay in the dictionary for every later ReplaceString call
                    // until they are overwritten.
                    AddOrUpdate("{@DeviceName@}", "TalleTix O3");
                    AddOrUpdate("{@DeviceMessage1@}", LocalizeHelper.GetLocalizedValue<string>("AmbulatoryBloodPressure"));
                    AddOrUpdate("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;
                case (int)AppEnum.Device.TalleTixO3Vas:
                    // Each Replace covers the whole of str, so every occurrence of a token is
                    // substituted, not just the first.
                    str = str.Replace("{@DeviceName@}", "TalleTix O3")
                                  .Replace("{@DeviceMessage1@}", LocalizeHelper.GetLocalizedValue<string>("AmbulatoryBloodPressure"))
                                  .Replace("{@DeviceMessage2@}", LocalizeHelper.GetLocalizedValue<string>("MeasurementReport"));
                    break;
                default:
                    break;
            }
            return str;
        }

        /// <summary>
        /// 辞書に 指定した文字列が含まれる場合、置換対象となる単語があれば置き換えて返却します。
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string ReplaceString(string str)
        {
            // DicInit() with no argument adds nothing. If nothing else has filled the dictionary,
            // it stays empty, and every token is copied through unchanged.
            if (dictionary.Count == 0)
                DicInit();
            // sb is a shared field that is cleared at the start of each call. Overlapping calls
            // would mix their output.
            sb.Clear();
            var start_index = 0;
            var key_index = 0;
            var end_index = 0;
            // Each pass copies the text before the next "{@" and then the token or its value. When
            // no "{@" remains, the else branch appends the rest, and key_index being -1 ends the
            // loop.
            while (key_index != -1) //文字列の最後まで検索
            {
                key_index = str.IndexOf("{@", start_index);
                if (key_index >= 0)
                {
                    // When a "{@" has no later "@}", end_index is -1, and the Substring calls
                    // below throw ArgumentOutOfRangeException.
                    end_index = str.IndexOf("@}", key_index);
                    sb.Append(str.Substring(start_index, key_index - start_index));//置換前確定文字列を追加
                    // For "A{@Name@}B", key_index is 1 and end_index is 7, so the length is
                    // 7-1+2=8, which gives "{@Name@}". The output is "A", then the value, then "B"
                    // on the final pass.
                    var target = str.Substring(key_index, end_index - key_index + 2); //置換対象文字列を切り出し
                    if (dictionary.ContainsKey(target))
                        sb.Append(dictionary[str.Substring(key_index, end_index - key_index + 2)]);
                    else sb.Append(target);//置換対象文字列が辞書から見つからなかったら置き換えずに結合
                    // Scanning resumes in str, not sb, so a value that itself contains "{@...@}"
                    // is not expanded again.
                    start_index = end_index + 2; //置換終了
                }
                else
                {
                    // Math.Min keeps the start within the string. Substring at exactly Length
                    // returns an empty string.
                    sb.Append(str.Substring(Math.Min(start_index, str.Length))); //最後まで置換できなかった文字列を連結
                }
            }
            // Returns a new string, so clearing sb on the next call does not affect this result.
            return sb.ToString();
        }

        #endregion
    }
}
