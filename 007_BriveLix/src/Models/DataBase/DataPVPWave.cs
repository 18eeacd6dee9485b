/*
 * Join table that links Data rows to PVPWave rows for the many-to-many relation declared on
 * PVPWave.Data.
 */
using SQLiteNetExtensions.Attributes;

namespace BriveLix.Models.DataBase
{
    public class DataPVPWave
    {
        [ForeignKey(typeof(Data))]
        public long DataId { get; set; }

        [ForeignKey(typeof(PVPWave))]
        public long PVPWaveId { get; set; }
    }
}
