/*
 * SQLite table of physicians keyed by a caller-supplied string ID rather than an auto-increment
 * number, plus contact fields and five spare columns.
 */
using SQLite;

namespace BriveLix.Models.DataBase
{
    public class Physician
    {
        [PrimaryKey]
        public string ID           { get; set; }
        public string Name         { get; set; }
        public string Email        { get; set; }
        public string Phone        { get; set; }
        public string spare1       { get; set; }
        public string spare2       { get; set; }
        public string spare3       { get; set; }
        public string spare4       { get; set; }
        public string spare5       { get; set; }
    }
}
