/*
 * SQLite table with an auto-incremented Index, a Version number and ten free string columns named
 * spare1 through spare10.
 */
using SQLite;

namespace BriveLix.Models.DataBase
{
    public class Info
    {
        [PrimaryKey,AutoIncrement, Unique]
        public int    Index { get; set; }

        /// <summary>
        /// A newly constructed Info starts at 1; a row read back from the database takes the stored
        /// value instead.
        /// </summary>
        public int    Version { get; set; } = 1;

        public string spare1  { get; set; }
        public string spare2  { get; set; }
        public string spare3  { get; set; }
        public string spare4  { get; set; }
        public string spare5  { get; set; }
        public string spare6  { get; set; }
        public string spare7  { get; set; }
        public string spare8  { get; set; }
        public string spare9  { get; set; }
        public string spare10 { get; set; }
    }
}
