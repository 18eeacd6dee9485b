/*
 * Patient row mapped by sqlite-net. Index is the auto-increment primary key, GenderS and the
 * indexer are not stored, and Threshold_24Hour is saved in the Spare1 column.
 */
using System;
using SQLite;

namespace BriveLix.Sqlite
{
    public class Patient
    {
        [Indexed]
        [PrimaryKey, AutoIncrement]
        public int? Index { get; set; }
        public string Name { get; set; }
        public string ID { get; set; }
        public int Gender { get; set; }
        [Ignore]
        public string GenderS { get; set; }
        public int Age { get; set; }
        public string DOB { get; set; }
        public string Physician { get; set; }
        public int DaySYS { get; set; }
        public int DayDIA { get; set; }
        public int NightSYS { get; set; }
        public int NightDIA { get; set; }
        public int SYS { get; set; }
        public int DIA { get; set; }
        [Column("Spare1")]
        public string Threshold_24Hour { get; set; }
        public string Spare2 { get; set; }
        public string Spare3 { get; set; }
        public string Spare4 { get; set; }
        public string Spare5 { get; set; }
        [Ignore]
        public object this[string propertyName]
        {
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }
    }
}
