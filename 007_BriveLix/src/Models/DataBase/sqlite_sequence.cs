/*
 * Maps SQLite's internal sqlite_sequence table, which tracks the last AUTOINCREMENT value per
 * table.
 */
namespace BriveLix.Models.DataBase
{
    public class sqlite_sequence
    {

        public string name { get; set; }

        public string seq { get; set; }
    }
}
