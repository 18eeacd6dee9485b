/*
 * Holds one side's blood-pressure result from a device record and masks values behind the Status
 * flags. Pressure and MAP getters return 0 whenever Status.Error is set, and central values return
 * 0 when CBP_Error holds, so Status must be assigned before any getter is read. Setters are
 * internal and keep the raw values, which Code reads to map them to display error strings.
 */
using System.Collections.Generic;

namespace WBP_Office_Vascular.Class
{
    public class Data
    {
        public int Condition { get; set; }
        private int _Systole { get; set; }
        public int Systole { get => Status.Error ? 0 : _Systole; internal set => _Systole = value; }
        private int _DiaStole { get; set; }
        public int DiaStole { get => Status.Error ? 0 : _DiaStole; internal set => _DiaStole = value; }
        public Status Status { get; set; }
        private int _Formula_MAP { get; set; }
        public int Formula_MAP { get => Status.Error ? 0 : _Formula_MAP; internal set => _Formula_MAP = value; }

        /// <summary>
        /// Shares the _MAP backing value with MAP, so writing either one changes both.
        /// </summary>
        public int Oscillometric_MAP { get => Status.Error ? 0 : _MAP; internal set => _MAP = value; }

        private int _MAP { get; set; }
        public int MAP { get => Status.Error ? 0 : _MAP; internal set => _MAP = value; }

        private int _mean_CBP_data { get; set; }
        public int mean_CBP_data
        {
            get
            {
                // Both raw fields at 65535 mark missing CBP data: both getters then report 0 and
                // CBP_Error turns true.
                if (_mean_CBP_data == 65535 && _PVR_length == 65535)
                    return 0;
                return _mean_CBP_data;
            }
            internal set { _mean_CBP_data = value; }
        }
        private int _PVR_length { get; set; }

        public int PVR_length
        {
            get
            {
                if (_mean_CBP_data == 65535 && _PVR_length == 65535)
                    return 0;
                return _PVR_length;
            }
            internal set { _PVR_length = value; }
        }

        public bool CBP_Error { get => Status.CBP_Error || (_mean_CBP_data == 65535 && _PVR_length == 65535); }

        private int _CSBP { get; set; }
        public int CSBP { get => CBP_Error ? 0 : _CSBP; internal set => _CSBP = value; }
        /// <summary>
        /// Derived rather than stored; e.g. CSBP 120 and CPP 40 give 80, and it follows CSBP's
        /// masking.
        /// </summary>
        public int CDIA { get => CSBP - CPP; }
        public int CPP { get; set; }

        public List<string> Code
        {
            get
            {
                var data = new List<string>();

                // Reads the raw _Systole, not Systole, so error numbers survive even when
                // Status.Error makes Systole return 0; values outside the listed cases add
                // nothing.
                switch (_Systole)
                {
                    case 1:
                        data.Add("ER 1");
                        break;

                    case 2:
                        data.Add("ER 2");
                        break;

                    case 3:
                        data.Add("ER 3");
                        break;

                    case 5:
                        data.Add("ER 5");
                        break;

                    case 66:
                        data.Add("4");
                        break;

                    default:
                        break;
                }
                switch (_CSBP)
                {
                    case 11:
                        data.Add("ER 11");
                        break;

                    case 12:
                        data.Add("ER 12");
                        break;

                    case 13:
                        data.Add("ER 13");
                        break;

                    case 15:
                        data.Add("ER 15");
                        break;

                    default:
                        break;
                }
                // A raw systole of 70 only counts as an error code when the Status error flag is
                // also set.
                if (Status.Error && _Systole == 70)
                {
                    data.Add("ER F");
                }
                return data;
            }
        }
    }
}
