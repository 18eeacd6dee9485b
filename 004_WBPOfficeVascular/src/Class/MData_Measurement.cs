/*
 * Pairs one measurement with its setting and history mode to tell whether a CBP or ABI waveform is
 * available.
 */
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class MData_Measurement
    {
        public int History_Measurement_Times { get; set; }
        public int Current_Measurement_Times { get; set; }
        public MData MData { get; set; }
        public HistoryBPMSetting BPMSetting { get; set; }
        public Enum_HistoryMode Mode { get; set; }

        public bool HasCBPWave
        {
            get
            {
                if (BPMSetting.Enable_CBP)
                {
                    if (Mode == Enum_HistoryMode.LeftArm || Mode == Enum_HistoryMode.RightArm)
                    {
                        // A missing side counts as errored, so the result is true if either arm
                        // side has CBP data without an error.
                        if (MData.R?.CBP_Error ?? true)
                        {
                            return !(MData.L?.CBP_Error ?? true);
                        }
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Compares the enums' underlying values, so any mode whose value is at least RightLeg's
        /// qualifies.
        /// </summary>
        public bool HasABIWave { get => BPMSetting.Enable_ABI && Mode >= Enum_HistoryMode.RightLeg && MData.ABI_Error == ABI_Error.None; }
    }
}
