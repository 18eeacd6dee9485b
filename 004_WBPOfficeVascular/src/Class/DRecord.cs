/*
 * Groups MData measurements with the history mode and the feature setting that came with them, and
 * picks out the measurement indices that have usable waveforms. CBP indices come only from the arm
 * side that matches the mode, while ABI indices come from leg or side modes. Both methods return
 * an empty list when their feature bit is off or the mode doesn't apply.
 */
using System.Collections.Generic;
using System.Linq;
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class DRecord
    {
        public List<MData> MDatas { get; set; } = new List<MData>();
        public Enum_HistoryMode HistoryMode { get; set; }
        public HistoryBPMSetting HistoryBPMSetting { get; set; }

        /// <summary>
        /// Requires HistoryBPMSetting to be set, and reads each measurement's R or L Data, so the
        /// side being read must be present.
        /// </summary>
        public List<int> GetCBPWaveIndex()
        {
            if (HistoryBPMSetting.Enable_CBP)
            {
                switch (HistoryMode)
                {
                    case Enum_HistoryMode.RightArm:
                        return MDatas.Where(x => x.R.CBP_Error == false).Select(x => x.Index).ToList();
                    case Enum_HistoryMode.LeftArm:
                        return MDatas.Where(x => x.L.CBP_Error == false).Select(x => x.Index).ToList();
                    default:
                        return new List<int>();
                }
            }
            else
            {
                return new List<int>();
            }
        }
        public List<int> GetABIWaveIndex()
        {
            if (HistoryBPMSetting.Enable_ABI)
            {
                switch (HistoryMode)
                {
                    case Enum_HistoryMode.RightLeg:
                    case Enum_HistoryMode.LeftLeg:
                    case Enum_HistoryMode.RightSide:
                    case Enum_HistoryMode.LeftSide:
                        // The side doesn't matter here because ABI_Error sits on the measurement
                        // itself, not on R or L.
                        return MDatas.Where(x => x.ABI_Error == Enum.ABI_Error.None).Select(x => x.Index).ToList();
                    default:
                        break;
                }
            }

            return new List<int>();
        }
    }
}
