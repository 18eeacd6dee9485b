/*
 * Defines one SQLite-net table row for a measurement record. ManyToOne links it to a Patient
 * through PatientID, and ManyToMany links it to a list of PVPWave items through DataPVPWave. Many
 * properties are mapped to differently named Spare columns by Column attributes. Properties marked
 * Ignore exist only in memory.
 */
using BriveLix.Models.Attributes;
using BriveLix.Models.Enums;
using Newtonsoft.Json;
using PropertyChanged;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace BriveLix.Models.DataBase
{
    public class Data : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Keys
        #region

        [Indexed, PrimaryKey, AutoIncrement]
        public long ID { set; get; }

        #endregion


        // Mix
        #region

        [ManyToOne]
        public Patient Patient { set; get; }

        /// <summary>
        /// Stored in the column "Patient". ForeignKey lets SQLiteNetExtensions match this value to
        /// a Patient row when filling the Patient property.
        /// </summary>
        [Column("Patient"), ForeignKey(typeof(Patient))]
        public int PatientID { set; get; }

        /// <summary>
        /// Ignore keeps this out of the table.
        /// </summary>
        [Ignore]
        public string Available { set; get; } = "";

        #endregion


        // Received data
        #region

        [Column("SYS")]
        public int SYS { set; get; }

        [Column("DIA")]
        public int DIA { set; get; }

        [Column("MAP")]
        public int MAP { set; get; }

        [Column("PP")]
        public int PP { set; get; }

        /// <summary>
        /// The property name and the stored column name differ. Changing the Column string would
        /// stop existing databases from mapping their Spare5 values here.
        /// </summary>
        [Column("Spare5")]
        public double ABI { set; get; }

        [Column("cSYS")]
        public int CSYS { set; get; }

        [Column("cDIA")]
        public int CDIA { set; get; }

        [Column("cPP")]
        public int CPP { set; get; }

        /// <summary>
        /// Enums are written as their integer value unless SQLite-net is told to store them as
        /// text.
        /// </summary>
        [Column("Spare3")]
        public BodyPart Part { set; get; }

        [Column("Spare4")]
        public double Height { set; get; }

        public int HR
        {
            set; get;
        }

        public int AFIB { set; get; }

        [Column("Spare1")]
        public bool Exclude { set; get; }

        /// <summary>
        /// CODE and NOTE start as empty strings rather than null on newly created rows.
        /// </summary>
        public string CODE { set; get; } = "";

        public string NOTE { set; get; } = "";

        public int Condition { set; get; }

        public int UpdateTime { set; get; }

        public int Device { set; get; }

        public long Date { set; get; }

        /// <summary>
        /// Time of a medication (pill) memo, which the device stores as a Condition 5 reading;
        /// 0 for every other reading. Not stored.
        /// </summary>
        [Ignore]
        public long Medication => Condition == 5 ? Date : 0;

        /// <summary>
        /// For example, Condition 5 with Date 1200 gives Medication 1200, and Condition 3 gives 0.
        /// </summary>
        public string BPM { set; get; }

        #endregion

        // Awake/Asleep
        #region

        public int AwakeTime { set; get; }
        public int AsleepTime { set; get; }

        public int Interval1 { set; get; }
        public int Interval2 { set; get; }

        public int Interval1C { set; get; }
        public int Interval2C { set; get; }

        public Option Option { set; get; }

        [Column("Spare2")]
        public string PeriodAwakeAsleepTime { set; get; }
        #endregion

        // others
        #region

        [Column("Spare6")]
        public string Group { set; get; }

        [Column("Spare7")]
        public int IndexOfCycle { set; get; }


        /// <summary>
        /// DataPVPWave is the link table between this row and its waves. CascadeOperation.All
        /// carries the with-children insert, read and delete calls over to these PVPWave items.
        /// </summary>
        [ManyToMany(typeof(DataPVPWave), CascadeOperations = CascadeOperation.All)]
        public List<PVPWave> PVPWave { set; get; }

        [Column("Spare8")]
        public int PTT { set; get; }

        [Column("Spare9")]
        public int PWV { set; get; }

        [Column("Spare10")]
        public Posture Posture { set; get; }

        [Column("Spare11")]
        public string O3_5Sch_Setting { set; get; }

        [Column("Spare12")]
        public int MAPbySWformula { set; get; }

        [Column("Spare13")]
        public string DeviceID { set; get; }

        [Column("Spare14")]
        public string DeviceFwVersion { set; get; }

        [Column("Spare15")]
        public int BleFunctionSupport { set; get; }

        [Column("Spare16")]
        public string DeviceSN { set; get; }

        /// <summary>
        /// Spare17 through Spare20 keep the same name for property and column.
        /// </summary>
        [Column("Spare17")]
        public string Spare17 { set; get; }

        [Column("Spare18")]
        public string Spare18 { set; get; }

        [Column("Spare19")]
        public string Spare19 { set; get; }

        [Column("Spare20")]
        public string Spare20 { set; get; }

        #endregion

    }
}
