/*
 * Holds a count alongside a list of Data records.
 */
using System.Collections.Generic;

namespace WBP_Office_Vascular.Class
{
    public class AllData
    {
        public int Count { get; set; }
        public List<Data> Datas = new List<Data>();
    }
}
