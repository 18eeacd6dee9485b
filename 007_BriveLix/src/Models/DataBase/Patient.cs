/*
 * SQLite table for a patient. It holds identity fields, day, night and general SYS/DIA values, and
 * extra string columns. Its measurements are a one-to-many list of Data with full cascade.
 * Equality compares only Index, ID, Name, DOB and Gender, so two objects with different thresholds
 * or readings still count as equal. A string indexer reads and writes any public property by name
 * through reflection. This lets callers address fields dynamically without a switch over property
 * names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;
using BriveLix.Models.Enums;

namespace BriveLix.Models.DataBase
{
    public class Patient
    {
        [PrimaryKey,AutoIncrement]
        [Indexed]
        public int Index { get; set; }

        public string Name { get; set; }

        public string ID { get; set; }

        public Gender Gender { get; set; }

        public int Age { get; set; }

        public long DOB { get; set; }

        public string Physician { get; set; }

        public int DaySYS { get; set; }

        public int DayDIA { get; set; }

        public int NightSYS { get; set; }

        public int NightDIA { get; set; }

        public int SYS { get; set; }

        public int DIA { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Data> Datas { get; set; }

        /// <summary>
        /// The property name differs from its storage: the value is kept in the column named
        /// "Spare1".
        /// </summary>
        [Column("Spare1")]
        public string Threshold_24Hour { get; set; }

        public string Spare2 { get; set; }

        public string Spare3 { get; set; }

        public string Spare4 { get; set; }

        public string Spare5 { get; set; }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a plain Patient.
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                var p = (Patient)obj;
                return this.Index == p.Index &&
                       this.ID == p.ID &&
                       this.Name == p.Name &&
                       this.DOB == p.DOB &&
                       this.Gender == p.Gender;
            }
        }

        /// <summary>
        /// Excluded from the table mapping so SQLite does not treat the indexer as a column.
        /// </summary>
        [Ignore]
        public object this[string propertyName]
        {
            // An unknown or misspelt name makes GetProperty return null, and the following call
            // then throws NullReferenceException.
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

    }
}
