/*
 * Exposes text from Localize through read-only static properties grouped into nested types by
 * topic: global messages, office measuring status, basic measurement labels, automatic comments
 * and download errors. Every property is expression-bodied, so each read goes straight to the
 * matching Localize member at that moment, and GetStr keeps no copy of its own. Callers reach a
 * string through a qualified path such as GetStr.OfficeMeasuring.Stop. No instance of GetStr or of
 * its nested types is needed, since every member is static.
 */
namespace BriveLix.Lang
{
    class GetStr
    {
        /// <summary>
        /// Holds one message. The property name starts with an upper-case letter, but the Localize
        /// member it reads starts with a lower-case one, so a rename on either side must be matched
        /// on the other.
        /// </summary>
        internal struct Global
        {
            internal static string UpgradeDataBaseMessage => Localize.upgradeDataBaseMessage;
        }

        /// <summary>
        /// Status texts for an office measurement. Each property name equals the name of the
        /// Localize member it returns.
        /// </summary>
        internal struct OfficeMeasuring
        {
            internal static string Measure => Localize.Measure;
            internal static string Measuring => Localize.Measuring;
            internal static string Stop => Localize.Stop;
            internal static string Finished => Localize.Finished;
            internal static string StopEmptybattery => Localize.StopEmptybattery;
        }

        /// <summary>
        /// Short labels whose names match their Localize members as they stand. The c-prefixed
        /// entries read their own separate Localize members, not the unprefixed ones, so SYS and
        /// cSYS can return different texts.
        /// </summary>
        internal struct Basic
        {
            internal static string SYS => Localize.SYS;
            internal static string DIA => Localize.DIA;
            internal static string PP => Localize.PP;
            internal static string MAP => Localize.MAP;
            internal static string HR => Localize.HR;


            internal static string cSYS => Localize.cSYS;
            internal static string cDIA => Localize.cDIA;
            internal static string cPP => Localize.cPP;
            internal static string ABI => Localize.ABI;
            internal static string PWV => Localize.PWV;
            internal static string Central_BP => Localize.Central_BP;

            internal static string CBP => Localize.CBP;
            internal static string CalCBP => Localize.CalCBP;

            internal static string AFIB => Localize.AFIB;
            internal static string Arm => Localize.Arm;
            internal static string Leg => Localize.Leg;

        }


        /// <summary>
        /// Unlike the other groups this is a class, though callers use it the same way through its
        /// static members. Each property drops the AutoComment_ prefix of its source; for example,
        /// Dipper returns Localize.AutoComment_Dipper. A new entry therefore needs a Localize
        /// member named with that prefix.
        /// </summary>
        internal class AutoComent
        {
            internal static string TwentyFourH_Normotension => Localize.AutoComment_TwentyFourH_Normotension;
            internal static string TwentyFourH_Hypertension => Localize.AutoComment_TwentyFourH_Hypertension;
            internal static string Daytime_Normotension => Localize.AutoComment_Daytime_Normotension;
            internal static string Nighttime_Normotension => Localize.AutoComment_Nighttime_Normotension;
            internal static string Daytime_Hypertension => Localize.AutoComment_Daytime_Hypertension;
            internal static string Nocturnal_Hypertension => Localize.AutoComment_Nocturnal_Hypertension;

            internal static string Isolated_TwentyfourH_Systolic_Hypertension => Localize.AutoComment_Isolated_TwentyfourH_Systolic_Hypertension;
            internal static string Isolated_Daytime_Systolic_Hypertension => Localize.AutoComment_Isolated_Daytime_Systolic_Hypertension;
            internal static string Isolated_Nighttime_Systolic_Hypertension => Localize.AutoComment_Isolated_Nighttime_Systolic_Hypertension;

            internal static string Isolated_TwentyFourH_Diastolic_Hypertension => Localize.AutoComment_Isolated_TwentyFourH_Diastolic_Hypertension;
            internal static string Isolated_DayTime_Diastolic_Hypertension => Localize.AutoComment_Isolated_DayTime_Diastolic_Hypertension;
            internal static string Isolated_NightTime_Diastolic_Hypertension => Localize.AutoComment_Isolated_NightTime_Diastolic_Hypertension;

            internal static string White_Coat_Hypertension => Localize.AutoComment_White_Coat_Hypertension;
            internal static string Masked_hypertension => Localize.AutoComment_Masked_hypertension;

            internal static string Reverse_Dipper => Localize.AutoComment_Reverse_Dipper;
            internal static string Non_Dipper => Localize.AutoComment_Non_Dipper;
            internal static string Dipper => Localize.AutoComment_Dipper;
            internal static string Extreme_Dipper => Localize.AutoComment_Extreme_Dipper;

            internal static string presence_of_arrhythmia => Localize.AutoComment_presence_of_arrhythmia;
            internal static string possibly_atrial_fibrillation_ECG_may_be_considered => Localize.AutoComment_possibly_atrial_fibrillation_ECG_may_be_considered;
            internal static string presence_of_atrial_fibrillation_unlikely => Localize.AutoComment_presence_of_atrial_fibrillation_unlikely;

            internal static string elevated_pulse_pressure => Localize.AutoComment_elevated_pulse_pressure;

            internal static string Isolated_low_systolic_blood_pressure => Localize.AutoComment_Isolated_low_systolic_blood_pressure;
            internal static string Isolated_low_diastolic_blood_pressure => Localize.AutoComment_Isolated_low_diastolic_blood_pressure;
            internal static string Low_blood_pressure => Localize.AutoComment_Low_blood_pressure;
        }

        /// <summary>
        /// The explicit getter block works the same as the =&gt; form used elsewhere: the value is
        /// read from Localize on every access.
        /// </summary>
        internal struct Download
        {
            internal static string DownloadError { get => Localize.DownloadError; }
        }

    }
}
