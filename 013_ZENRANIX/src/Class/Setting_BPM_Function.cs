/*
 * Holds the monitor's eight function switches and converts them to and from the single byte the
 * device reads and writes. Func_Set1 packs and unpacks the flags, and Equals compares only that
 * byte, so equality means all eight bits match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZENRANIX.Enum;

namespace ZENRANIX.Class
{
    public class Setting_BPM_Function
    {
        /// <summary>
        /// BPM的功能1
        /// </summary>
        internal byte Func_Set1
        {
            get
            {
                // Bit order follows the array: AFib is bit 0, CBP_algo 1, 12-hour mode 2, CBP_CL
                // 3, AutoTest 4, Bluetooth 5, UnitKpa 6 and RS232 7. For example, AFib, 12-hour
                // mode and Bluetooth on give 0x25. Any AMPM value other than o12 packs as 0.
                byte[] ret = new byte[1];
                var temp = new BitArray(new bool[] { Fun_SEL_AFib, Fun_SEL_CBP_algo,Fun_SEL_AMPM==(AMPM.o12)?true:false,Fun_SEL_CBP_CL
                ,Fun_SEL_AutoTest,Fun_SEL_Bluetooth,Fun_SEL_UnitKpa,Fun_SEL_RS232
                });
                temp.CopyTo(ret, 0);
                return ret[0];
            }
            set
            {
                var temp = new BitArray(new byte[] { value });
                Fun_SEL_AFib = temp[0];
                Fun_SEL_CBP_algo = temp[1];
                // Bit 2 set means o12 and clear means o24, so unpacking never yields another AMPM
                // value.
                Fun_SEL_AMPM = temp[2] ? AMPM.o12 : AMPM.o24;
                Fun_SEL_CBP_CL = temp[3];
                Fun_SEL_AutoTest = temp[4];
                Fun_SEL_Bluetooth = temp[5];
                Fun_SEL_UnitKpa = temp[6];
                Fun_SEL_RS232 = temp[7];
            }
        }

        /// <summary>
        /// Af功能開啟
        /// </summary>
        public bool Fun_SEL_AFib { get; set; }

        /// <summary>
        /// CBP測量功能開啟
        /// </summary>
        public bool Fun_SEL_CBP_algo { get; set; }

        /// <summary>
        /// 12/24小時制
        /// </summary>
        public AMPM Fun_SEL_AMPM { get; set; }

        /// <summary>
        /// CBP自動校正功能開啟
        /// </summary>
        public bool Fun_SEL_CBP_CL { get; set; }

        /// <summary>
        /// AMPM使用者改變開關自動測試功能
        /// </summary>
        public bool Fun_SEL_AutoTest { get; set; }

        /// <summary>
        /// 藍牙功能開啟
        /// </summary>
        public bool Fun_SEL_Bluetooth { get; set; }

        /// <summary>
        /// 單位開關 0=mmHg 1=Kpa
        /// </summary>
        public bool Fun_SEL_UnitKpa { get; set; }

        /// <summary>
        /// RS232通訊功能開啟
        /// </summary>
        public bool Fun_SEL_RS232 { get; set; }

        public override bool Equals(object obj)
        {
            if ((obj as Setting_BPM_Function) == null)
            {
                return false;
            }
            var From = (Setting_BPM_Function)obj;
            // Two AMPM values that both pack to 0 compare equal here, since only the packed byte
            // is checked.
            return From.Func_Set1.Equals(Func_Set1);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
