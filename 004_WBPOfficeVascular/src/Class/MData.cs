/*
 * Holds one measurement with both sides' Data plus heart rate, ABI, PWV and related values. The Hr
 * and PWV getters return 0 when the stored value is outside its accepted range. Code reads the raw
 * values to report why, and it combines each side's codes with ABI, PWV and heart-rate codes.
 */
using System.Collections.Generic;
using Connection;
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class MData
    {
        public int Index { get; set; }
        public int CurrentMeasureNumber { get; set; }

        private int _Hr { get; set; }

        public int Hr
        {
            get
            {
                // 0 passes through as no reading; e.g. a stored 250 reads as 0 here, while Code
                // adds HI.
                if (_Hr == 0 || (_Hr >= 30 && _Hr <= 239))
                {
                    return _Hr;
                }
                return 0;
            }
            internal set => _Hr = value;
        }

        public double ABI { get; set; }
        public int PTT { get; set; }
        private int _PWV { get; set; }
        public int PWV
        {
            get
            {
                // e.g. a stored 700 reads as 0, while 0 and 800 through 2400 pass unchanged.
                if (_PWV == 0 || (_PWV >= 800 && _PWV <= 2400))
                {
                    return _PWV;
                }
                return 0;
            }
            internal set => _PWV = value;
        }

        public int Height { get; set; }
        public InfoStatus InfoStatus { get; set; }
        public System.DateTimeOffset Time { get; set; }
        public ABI_Error ABI_Error { get; set; }

        public bool MData_Enable_M_PWV { get; set; }

        public Dictionary<string, List<string>> Code
        {
            get
            {
                var Code = new Dictionary<string, List<string>>();
                // Side codes are keyed by the side name from each Data's Status, so Status must be
                // set on any side that is present.
                R?.Code.ForEach(x => Code.Add(R.Status.Side.ToString(), x));

                L?.Code.ForEach(x => Code.Add(L.Status.Side.ToString(), x));

                switch (ABI_Error)
                {
                    case ABI_Error.E21:
                        Code.Add("All", "E21");
                        break;
                    case ABI_Error.E23:
                        Code.Add("All", "E23");
                        break;
                    case ABI_Error.E25:
                        Code.Add("All", "E25");
                        break;
                    case ABI_Error.NA:
                        Code.Add("All", "N/A");
                        break;
                    case ABI_Error.None:
                        //PWV N/A 只有Hi Lo才跳E25
                        if (MData_Enable_M_PWV)
                        {
                            // Uses the raw value, so a stored 0 also yields E25 when M_PWV is
                            // enabled.
                            if (_PWV < 800 || _PWV > 2400)
                            {
                                Code.Add("All", "E25");
                            }
                            else
                            {
                                Code.Add("All", "");
                            }
                        }
                        else
                        {
                            Code.Add("All", "");
                        }
                        break;
                }
                // A raw heart rate above 239 adds HI, 1 to 29 adds LO, and 0 adds neither.
                if (_Hr > 239)
                {
                    Code.Add("All", "HI");
                }
                else if (_Hr < 30 && _Hr != 0)
                {
                    Code.Add("All", "LO");
                }
                return Code;
            }
        }

        /// <summary>
        /// Both sides start as new Data whose Status is null, so Status must be assigned before
        /// their Status-dependent getters or Code are read.
        /// </summary>
        public Data R { get; set; } = new Data();
        public Data L { get; set; } = new Data();
    }
}
