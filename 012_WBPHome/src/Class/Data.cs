using System;
using System.Collections.Generic;
using WBP_Home.Decode;

namespace WBP_Home.Class
{
    /// <summary>
    /// One reading. MAP is 0 when the record carries none (the 7-byte layout); MeasureDateTime is
    /// null for the undated latest reading.
    /// </summary>
    public class Data
    {
        public int Systole { get; set; }
        public int Diastole { get; set; }
        public int Pulse { get; set; }
        public int MAP { get; set; }
        public DateTime? MeasureDateTime { get; set; }
        public ArrhythmiaEnum Arr { get; set; }
    }

    /// <summary>
    /// A casual reading made of up to three measurements; the base values are their average.
    /// </summary>
    public class AvgData : Data
    {
        public List<Data> Measurements { get; set; } = new List<Data>();
    }

    /// <summary>
    /// Reply to the casual read with each measurement (0x32).
    /// </summary>
    public class UsualDataWithEachMeasurements
    {
        public List<AvgData> MData { get; set; }
    }

    /// <summary>
    /// Bytes received so far of a long read, raised with CMD 0x9A.
    /// </summary>
    public class Progress_Data
    {
        public int Receive { get; set; }
        public int Total { get; set; }
    }
}
