/*
 * Stores one sampled wave for a body part, with its wave type and resolution, as a SQLite row. The
 * samples live in the PointsBlobbed text column as comma-separated numbers. The Points property
 * converts between that text and doubles, and SQLite skips it. Both directions use en-US
 * formatting, so the stored text does not depend on the device culture. Through the DataPVPWave
 * join table, each wave links many-to-many with Data rows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using BriveLix.Models.Enums;
namespace BriveLix.Models.DataBase
{
    public class PVPWave
    {
        public PVPWave()
        {

        }

        /// <summary>
        /// Setting Points here fills PointsBlobbed at once, so a wave built this way can be
        /// inserted directly.
        /// </summary>
        public PVPWave(BodyPart part, WaveType type, WaveResolution resolution, IEnumerable<double> points)
        {
            Part = part;
            Type = type;
            Resolution = resolution;
            Points = points;
        }

        [PrimaryKey]
        [AutoIncrement]
        public long Index { get; set; }

        /// <summary>
        /// CascadeOperation.All makes SQLiteNetExtensions' recursive reads, writes and deletes
        /// follow this link into the joined Data rows.
        /// </summary>
        [ManyToMany(typeof(DataPVPWave), CascadeOperations = CascadeOperation.All)]
        public List<Data> Data { get; set; }

        public BodyPart Part { get; set; }

        public WaveType Type { get; set; }

        public WaveResolution Resolution { get; set; }

        [Ignore]
        public IEnumerable<double> Points
        {
            // Throws if PointsBlobbed is null; empty entries are skipped.
            get { return PointsBlobbed.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => stringToDouble(x)); }
            // Assigning null passes a null sequence to string.Join, which throws
            // ArgumentNullException.
            set { PointsBlobbed = string.Join(",", ConvertToString(value)); }
        }

        /// <summary>
        /// Parsing always uses en-US, so "-0.25" reads as -0.25 even where the system culture uses
        /// a comma as the decimal separator.
        /// </summary>
        public static double stringToDouble(string x)
        {
            CultureInfo cinfo = new CultureInfo("en-US");

            return double.Parse(x,cinfo);
        }

        private IEnumerable<string> ConvertToString(IEnumerable<double> doubles)
        {
            IEnumerable<string> strings = null;

            if (doubles != null)
                strings = doubles.Select(d => ConvertToString(d));

            return strings;
        }

        /// <summary>
        /// Formats with en-US so the decimal point never collides with the comma that separates the
        /// stored values, e.g. 1.5 is written as "1.5".
        /// </summary>
        private string ConvertToString(double d)
        {
            CultureInfo cinfo = new CultureInfo("en-US");
            return string.Format(cinfo,"{0}", d);
        }

        public string PointsBlobbed { get; set; }
    }
}
