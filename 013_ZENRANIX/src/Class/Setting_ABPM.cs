/*
 * Holds one measurement time-slot setting and packs its four switch flags into a single byte for
 * the write command. SoftSWSET1 converts between the bool properties and that byte in both
 * directions. Equals compares through it, so two settings match when their times, intervals and
 * packed switch values match.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZENRANIX.Class
{
    /// <summary>
    /// 代表一個時段的設定
    /// </summary>
    public class Setting_ABPM
    {
        /// <summary>
        /// 量測時段A的起始時間 TypeOfData0=1表示24小時制
        /// </summary>
        public int ABPMStart_1 { get; set; }

        /// <summary>
        /// 量測時段A的結束時間 TypeOfData0=1表示24小時制
        /// </summary>
        public int ABPMEnd_1 { get; set; }

        /// <summary>
        ///量測時段A的BP血壓量測間隔 以分鐘為單位
        /// </summary>
        public int ABPMInt_1 { get; set; }

        /// <summary>
        /// 量測時段A的CBP血壓量測間隔 以分鐘為單位
        /// </summary>
        public int ABPMInt_2 { get; set; }

        /// <summary>
        /// 血壓值的alert level
        /// </summary>
        public int HI_infPressure { get; set; }

        /// <summary>
        /// 開機設定1byte
        /// </summary>
        internal byte SoftSWSET1
        {
            get
            {
                // BitArray puts the first bool in bit 0, so SW_checkhide is bit 0, SW_SEL_silent
                // bit 1, CBP_zone1_meas_off bit 2 and CBP_zone2_meas_off bit 3, with bits 4 to 7
                // left at 0. For example, silent and zone 2 off give 0x0A.
                byte[] ret = new byte[1];
                var temp = new BitArray(new bool[]{ SW_checkhide, SW_SEL_silent, CBP_zone1_meas_off,CBP_zone2_meas_off });
                temp.CopyTo(ret, 0);
                return ret[0];
            }
            set
            {
                // Reads bits 0 to 3 back into the flags in the same order and drops bits 4 to 7,
                // so setting 0xF1 reads back as 0x01.
                var temp = new BitArray(new byte[] { value });
                SW_checkhide = temp[0];
                SW_SEL_silent = temp[1];
                CBP_zone1_meas_off = temp[2];
                CBP_zone2_meas_off = temp[3];
            }
        }

        /// <summary>
        /// 測量範圍2關閉
        /// </summary>
        public bool CBP_zone2_meas_off { get; set; }

        /// <summary>
        /// 測量範圍1關閉
        /// </summary>
        public bool CBP_zone1_meas_off { get; set; }

        /// <summary>
        /// 設置 BPM 在執行測量時是否發出聲音
        /// </summary>
        public bool SW_SEL_silent { get; set; }

        /// <summary>
        /// 命令 BPM 隱藏或顯示"Silent"(開機或關機時)
        /// </summary>
        public bool SW_checkhide { get; set; }

        /// <summary>
        /// 標準狀態下CBP量測之間量測間隔
        /// </summary>
        public int CBPInt_1 { get; set; }

        /// <summary>
        ///低速或高速走動時(SpO2by Finger 顯示 "SpO2"圖示)CBP量測之間量測間隔
        /// </summary>
        public int CBPInt_2 { get; set; }

        public override bool Equals(object obj)
        {
            // Both null and objects of another type give false.
            if((obj as Setting_ABPM) == null)
            {
                return false;
            }
            var From = (Setting_ABPM)obj;
            if (From.ABPMEnd_1.Equals(this.ABPMEnd_1) == false)
            {
                return false;
            }
            if (From.ABPMInt_1.Equals(this.ABPMInt_1) == false)
            {
                return false;
            }
            if (From.ABPMInt_2.Equals(this.ABPMInt_2) == false)
            {
                return false;
            }
            if (From.ABPMStart_1.Equals(this.ABPMStart_1) == false)
            {
                return false;
            }
            if (From.CBPInt_1.Equals(this.CBPInt_1) == false)
            {
                return false;
            }
            if (From.CBPInt_2.Equals(this.CBPInt_2) == false)
            {
                return false;
            }
            // Compares the four switch flags through their packed byte. HI_infPressure is not
            // among the compared fields, so two settings that differ only there are equal.
            if (From.SoftSWSET1.Equals(this.SoftSWSET1) == false)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
