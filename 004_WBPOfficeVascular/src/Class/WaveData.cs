/*
 * Holds a waveform's type and format, two lists of samples and a list of computed CBP values.
 */
using System.Collections.Generic;
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class WaveData
    {
        public Enum_WaveType WaveType { get; set; }

        public List<double>[] Data { get; set; } = new List<double>[2] { new List<double>(), new List<double>() };

        public List<int> CalCBP { get; set; } = new List<int>();
        public Enum_DataFormat Format { get; set; }
    }
}
