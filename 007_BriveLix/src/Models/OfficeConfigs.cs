/*
 * Mutable state for one office measurement session. It holds the patient being measured, success
 * and error counters, the retry state and a deferred action. It also carries settings objects for
 * the different device families, the history mode and the data from the last measurement.
 * MeasuringNumber derives the ordinal of the next measurement from the counters.
 * MeasureCounterReset must run before a new series so the counters start at zero.
 */
using System;
using System.Collections.Generic;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using WBP_Office;
using WBP_Office.Class;
using WBP_Office_I.Class;
using WBP_Office_Vascular.Class;
using WBP_Office_Vascular.Enum;

namespace BriveLix.Models
{
    public class OfficeConfigs
    {
        public DateTimeOffset Folder { get; set; }

        public Patient MeasuringPatient { get; set; } = new Patient();

        /// <summary>
        /// Counts the upcoming attempt, e.g. 2 successes and 1 error give 4.
        /// </summary>
        public int MeasuringNumber => 1 + Measure_SuccessCount + Measure_ErrorCount;

        public int Measure_SuccessCount { get; set; }
        public const int ErrorAfterAMeasureMax = 2;
        public int ErrorAfterAMeasure { get; set; }
        public int Measure_ErrorCount { get; set; }

        public bool MeasureRetried { get; set; }

        /// <summary>
        /// Null until MeasureCounterReset first runs, which replaces it with a no-op so invoking it
        /// is then harmless.
        /// </summary>
        public Action DelayedAction { get; set; }

        public void MeasureCounterReset()
        {
            Measure_SuccessCount = 0;
            ErrorAfterAMeasure   = 0;
            Measure_ErrorCount   = 0;
            MeasureRetried       = false;
            DelayedAction        = () => { };
        }

        public int MeasureCount { get; set; }

        public BodyPart Part { get; set; }

        public int Interval { get; set; }

        public int CountDown { get; set; }

        public bool StopByAPP { get; set; }

        public bool RepeatWhenError { get; set; }

        public Posture Posture { get; set; }

        public VersionAndSettings VersionAndSettings { get; set; }

        public WBP_Office.Class.Setting_BPM Office_II_Setting { get; set; }

        public WBP_Office_Vascular.Class.Setting_BPM Office_Vascular_Setting { get; set; }

        public Enum_HistoryMode HistoryMode { get; set; }

        public List<Models.DataBase.Data> LastMeasureData { get; set; }
    }
}
