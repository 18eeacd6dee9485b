/*
 * Holds the state of one office measurement session: an archive name, a set number, current and
 * total counts, the patient, special settings and the last measured data.
 */
using BriveLix.Sqlite;

namespace BriveLix
{
    public class Office_Measure
    {
        public string BPM_7zName { get; set; }
        public long MeasurementSets { get; set; }
        public int Current_Measurement_Times { get; set; }
        public int Total_Measurement_Times { get; set; }
        /// <summary>
        /// Starts as an empty Patient, so the default constructor never leaves it null.
        /// </summary>
        public Sqlite.Patient MeasurementAsync_Patient { get; set; } = new Sqlite.Patient();
        public Pages.Measure_Office_I.Office_I_SpecialSettings Office_I_SpecialSettings { get; set; }


        public Office_Measure()
        {
        }

        /// <summary>
        /// Makes a shallow copy. The Patient, the settings and the LastMeasureData array are shared
        /// with the source, not cloned, so changes to them show in both objects.
        /// </summary>
        public Office_Measure(Office_Measure office_Measure)
        {
            BPM_7zName = office_Measure.BPM_7zName;
            MeasurementSets = office_Measure.MeasurementSets;
            Current_Measurement_Times = office_Measure.Current_Measurement_Times;
            Total_Measurement_Times = office_Measure.Total_Measurement_Times;
            MeasurementAsync_Patient = office_Measure.MeasurementAsync_Patient;
            Office_I_SpecialSettings = office_Measure.Office_I_SpecialSettings;
            LastMeasureData = office_Measure.LastMeasureData;
        }

        public Data[] LastMeasureData { get; set; }
    }
}
