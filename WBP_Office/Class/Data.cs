/*
 * Holds one dataRead wave: the format byte, big-endian samples before the 15 FE 0A 0D marker in
 * CBPData, and those after it in CalCBP.
 */
using System.Collections.Generic;
using WBP_Office.Enum;

namespace WBP_Office.Class
{
    public class Data
    {
        /// <summary>
        /// 血壓波形種類
        /// </summary>
        public DataFormat Format { get; set; }

        /// <summary>
        /// 血壓波形資料
        /// </summary>
        public List<int> CBPData { get; set; } = new List<int>();

        /// <summary>
        /// 轉換過單位的血壓波形資料
        /// </summary>
        public List<int> CalCBP { get; set; } = new List<int>();
    }
}
