using System.Collections.Generic;

namespace ZENRANIX.Class
{
    /// <summary>
    /// Count is set on its own and is not kept in step with Datas.Count.
    /// </summary>
    public class AllData
    {
        /// <summary>
        /// 資料筆數
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 資料本體
        /// </summary>
        public List<MData> Datas = new List<MData>();
    }
}
