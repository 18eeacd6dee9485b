/*
 * Holds one death certificate as a single flat CSV row and converts between that row and the
 * nested DeathCertificate model. FromCSV reads a row by header name and keeps every unmapped
 * header column in ExtraFields. WriteHeaderCSV and WriteRowCSV write the properties back out by
 * reflection, followed by the extra columns. FromDeathCertificateFlat and ToDeathCertificateFlat
 * map each direction: the five Part 1 lines A to E, the Part 2 line, the stated and computed
 * underlying causes, and administrative and maternal data. UpdateComputedValues copies only the
 * computed results onto an existing row.
 */
using OCT.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using csv = CsvHelper;
using System.Reflection;
using CsvHelper.Configuration.Attributes;

namespace DorisRuleEngine
{
    /// <summary>
    /// The Index attributes give CsvHelper the positional column order 0 to 42. ExtraFields has no
    /// index and is written separately by the CSV writer methods below.
    /// </summary>
    [Serializable]
    public class DeathCertificateFlat
    {
        /// <summary>
        /// CertificateKey passes unchanged through FromCSV, the writers and both conversions.
        /// </summary>
        [Index(0)]
        public string CertificateKey { get; set; }
        [Index(1)]
        public string ICDVersion { get; set; }
        [Index(2)]
        public string ICDMinorVersion { get; set; }
        /// <summary>
        /// Sex is nullable so that an absent sex can be carried. FromCSV fills it through
        /// AdministrativeData.ParseSex rather than a direct field read.
        /// </summary>
        [Index(3)]
        public int? Sex { get; set; }
        [Index(4)]
        public string DateBirth { get; set; }
        [Index(5)]
        public string DateDeath { get; set; }
        [Index(6)]
        public string Age { get; set; }
        /// <summary>
        /// Each Part 1 line A to E uses four columns: code, linearization URI, free text and
        /// interval. Part 2 further down has no interval column.
        /// </summary>
        [Index(7)]
        public string CauseOfDeathA { get; set; }
        [Index(8)]
        public string CauseOfDeathURIA { get; set; }
        [Index(9)]
        public string TextualCauseOfDeathA { get; set; }
        [Index(10)]
        public string IntervalA { get; set; }
        [Index(11)]
        public string CauseOfDeathB { get; set; }
        [Index(12)]
        public string CauseOfDeathURIB { get; set; }
        [Index(13)]
        public string TextualCauseOfDeathB { get; set; }
        [Index(14)]
        public string IntervalB { get; set; }
        [Index(15)]
        public string CauseOfDeathC { get; set; }
        [Index(16)]
        public string CauseOfDeathURIC { get; set; }
        [Index(17)]
        public string TextualCauseOfDeathC { get; set; }
        [Index(18)]
        public string IntervalC { get; set; }
        [Index(19)]
        public string CauseOfDeathD { get; set; }
        [Index(20)]
        public string CauseOfDeathURID { get; set; }
        [Index(21)]
        public string TextualCauseOfDeathD { get; set; }
        [Index(22)]
        public string IntervalD { get; set; }
        [Index(23)]
        public string CauseOfDeathE { get; set; }
        [Index(24)]
        public string CauseOfDeathURIE { get; set; }
        [Index(25)]
        public string TextualCauseOfDeathE { get; set; }
        [Index(26)]
        public string IntervalE { get; set; }
        [Index(27)]
        public string CauseOfDeathPart2 { get; set; }
        [Index(28)]
        public string CauseOfDeathURIPart2 { get; set; }
        [Index(29)]
        public string TextualCauseOfDeathPart2 { get; set; }
        /// <summary>
        /// These are nullable integers, and ToDeathCertificateFlat writes 9 into both when the
        /// certificate has no MaternalDeath.
        /// </summary>
        [Index(30)]
        public int? MaternalDeathWasPregnant { get; set; }
        [Index(31)]
        public int? MaternalDeathPregnancyContribute { get; set; }
        [Index(32)]
        public string UnderlyingCauseOfDeath { get; set; }
        [Index(33)]
        public string UnderlyingCauseOfDeathURI { get; set; }
        /// <summary>
        /// Reject, Report, Errors, Warnings, Timestamp and the computed cause columns are filled
        /// from the certificate's UCComputed, and UpdateComputedValues refreshes them.
        /// </summary>
        [Index(34)]
        public bool Reject { get; set; }
        [Index(35)]
        public string Report { get; set; }
        [Index(36)]
        public string Errors { get; set; }
        [Index(37)]
        public string Warnings { get; set; }
        [Index(38)]
        public string UnderlyingCauseOfDeathComputed { get; set; }
        [Index(39)]
        public string UnderlyingCauseOfDeathComputedURI { get; set; }
        [Index(40)]
        public string UnderlyingCauseOfDeathComputedComplete { get; set; }
        [Index(41)]
        public string UnderlyingCauseOfDeathComputedCompleteURI { get; set; }
        [Index(42)]
        public string Timestamp { get; set; }
        /// <summary>
        /// Holds input header columns that match no property name, keyed by header text. It is null
        /// when the row was built by ToDeathCertificateFlat.
        /// </summary>
        public Dictionary<String, string> ExtraFields { get; set; }


        /// <summary>
        /// Expects the reader to sit on a data row with its header already read, since both
        /// HeaderRecord and name-based GetField depend on it.
        /// </summary>
        public static DeathCertificateFlat FromCSV(csv::CsvReader csv)
        {
            // A header is extra when it names no public property of this class and is not empty.
            // For a header ending in Region and a trailing blank column, only Region is kept. The
            // property list is rebuilt by reflection for every row.
            List<string> executed_extra_fields = csv.HeaderRecord.
                Where(h => !typeof(DeathCertificateFlat).GetProperties().Select(x => x.Name).Contains(h)).
                Where((x) => x != "").ToList();
            // Every mapped column is read by header name rather than by Index position, so the
            // column order in the input file does not matter. Sex and Age pass through the
            // AdministrativeData parsers, and the two maternal columns parse as nullable integers.
            return new DeathCertificateFlat
            {
                CertificateKey = csv.GetField<string>("CertificateKey"),
                ICDVersion = csv.GetField<string>("ICDVersion"),
                ICDMinorVersion = csv.GetField<string>("ICDMinorVersion"),
                Reject = csv.GetField<bool>("Reject"),
                Timestamp = csv.GetField<string>("Timestamp"),
                Report = csv.GetField<string>("Report"),
                Errors = csv.GetField<string>("Errors"),
                Warnings = csv.GetField<string>("Warnings"),
                UnderlyingCauseOfDeath = csv.GetField<string>("UnderlyingCauseOfDeath"),
                UnderlyingCauseOfDeathURI = csv.GetField<string>("UnderlyingCauseOfDeathURI"),
                UnderlyingCauseOfDeathComputed = csv.GetField<string>("UnderlyingCauseOfDeathComputed"),
                UnderlyingCauseOfDeathComputedURI = csv.GetField<string>("UnderlyingCauseOfDeathComputedURI"),
                UnderlyingCauseOfDeathComputedComplete = csv.GetField<string>("UnderlyingCauseOfDeathComputedComplete"),
                UnderlyingCauseOfDeathComputedCompleteURI = csv.GetField<string>("UnderlyingCauseOfDeathComputedCompleteURI"),
                Sex = AdministrativeData.ParseSex(csv.GetField<string>("Sex")),
                DateBirth = csv.GetField<string>("DateBirth"),
                DateDeath = csv.GetField<string>("DateDeath"),
                Age = AdministrativeData.ParseAge(csv.GetField<string>("Age")),
                TextualCauseOfDeathA = csv.GetField<string>("TextualCauseOfDeathA"),
                CauseOfDeathA = csv.GetField<string>("CauseOfDeathA"),
                CauseOfDeathURIA = csv.GetField<string>("CauseOfDeathURIA"),
                IntervalA = csv.GetField<string>("IntervalA"),
                TextualCauseOfDeathB = csv.GetField<string>("TextualCauseOfDeathB"),
                CauseOfDeathB = csv.GetField<string>("CauseOfDeathB"),
                CauseOfDeathURIB = csv.GetField<string>("CauseOfDeathURIB"),
                IntervalB = csv.GetField<string>("IntervalB"),
                TextualCauseOfDeathC = csv.GetField<string>("TextualCauseOfDeathC"),
                CauseOfDeathC = csv.GetField<string>("CauseOfDeathC"),
                CauseOfDeathURIC = csv.GetField<string>("CauseOfDeathURIC"),
                IntervalC = csv.GetField<string>("IntervalC"),
                TextualCauseOfDeathD = csv.GetField<string>("TextualCauseOfDeathD"),
                CauseOfDeathD = csv.GetField<string>("CauseOfDeathD"),
                CauseOfDeathURID = csv.GetField<string>("CauseOfDeathURID"),
                IntervalD = csv.GetField<string>("IntervalD"),
                TextualCauseOfDeathE = csv.GetField<string>("TextualCauseOfDeathE"),
                CauseOfDeathE = csv.GetField<string>("CauseOfDeathE"),
                CauseOfDeathURIE = csv.GetField<string>("CauseOfDeathURIE"),
                IntervalE = csv.GetField<string>("IntervalE"),
                TextualCauseOfDeathPart2 = csv.GetField<string>("TextualCauseOfDeathPart2"),
                CauseOfDeathPart2 = csv.GetField<string>("CauseOfDeathPart2"),
                CauseOfDeathURIPart2 = csv.GetField<string>("CauseOfDeathURIPart2"),
                MaternalDeathWasPregnant = csv.GetField<int?>("MaternalDeathWasPregnant"),
                MaternalDeathPregnancyContribute = csv.GetField<int?>("MaternalDeathPregnancyContribute"),
                ExtraFields = executed_extra_fields.ToDictionary(h => h, h => csv.GetField(h))

            };
        }
        /// <summary>
        /// Overwrites only when dc.UCComputed exists. Inside that branch, Reject, Report, Errors,
        /// Warnings and Timestamp are always replaced, while a null UC or UCComplete leaves the
        /// previous computed code and URI untouched.
        /// </summary>
        public void UpdateComputedValues(DeathCertificate dc)
        {
            if (dc.UCComputed != null)
            {
                Timestamp = dc.UCComputed.Timestamp;
                Reject = dc.UCComputed.Reject;
                Report = dc.UCComputed.Report;
                Errors = dc.UCComputed.Errors;
                Warnings = dc.UCComputed.Warnings;
                if (dc.UCComputed.UC != null)
                {
                    UnderlyingCauseOfDeathComputed = dc.UCComputed.UC.Code;
                    UnderlyingCauseOfDeathComputedURI = dc.UCComputed.UC.LinearizationURI;
                }
                if (dc.UCComputed.UCComplete != null)
                {
                    UnderlyingCauseOfDeathComputedComplete = dc.UCComputed.UCComplete.Code;
                    UnderlyingCauseOfDeathComputedCompleteURI = dc.UCComputed.UCComplete.LinearizationURI;
                }
            }
        }

        /// <summary>
        /// Writes the header cells only, and the caller ends the record. The headers argument may
        /// be null when there are no extra columns.
        /// </summary>
        public static void WriteHeaderCSV(csv::CsvWriter csv, IEnumerable<string> headers)
        {




            // Uses the same property enumeration and ExtraFields filter as WriteRowCSV, which
            // keeps header names aligned with row values.
            foreach (PropertyInfo prop in typeof(DeathCertificateFlat).GetProperties())
            {
                if (prop.Name != "ExtraFields")
                    csv.WriteField(prop.Name);
            }

            // Extra headers are written after all fixed columns, matching where WriteRowCSV puts
            // the extra values.
            if (headers != null)
            {
                foreach (string h in headers)
                    csv.WriteField(h);
            }
        }

        /// <summary>
        /// Writes each property's current value via reflection, so a null string or null nullable
        /// integer becomes an empty cell, and Reject is written as a boolean.
        /// </summary>
        public static void WriteRowCSV(csv::CsvWriter csv, DeathCertificateFlat dc)
        {


            foreach (PropertyInfo prop in typeof(DeathCertificateFlat).GetProperties())
            {
                if (prop.Name != "ExtraFields")
                    csv.WriteField(prop.GetValue(dc));

            }

            // Values are written in the dictionary's own enumeration order, with no lookup by
            // header. The headers given to WriteHeaderCSV must therefore list the same keys in
            // that order. A row with null ExtraFields writes fewer cells than such a header.
            if (dc.ExtraFields != null)
            {
                foreach (var keyPair in dc.ExtraFields)
                    csv.WriteField(keyPair.Value);
            }
        }



        /// <summary>
        /// Rebuilds the nested certificate. UCComputed, its UC and UCComplete, AdministrativeData,
        /// MaternalDeath, five Part 1 fields and Part2 are always created, even when the flat
        /// columns are empty. ExtraFields is not carried over.
        /// </summary>
        public static DeathCertificate FromDeathCertificateFlat(DeathCertificateFlat dcf)
        {
            DeathCertificate dc = new DeathCertificate();

            dc.CertificateKey= dcf.CertificateKey;
            dc.ICDVersion= dcf.ICDVersion;
            dc.ICDMinorVersion = dcf.ICDMinorVersion;

            // Reject, Report, Errors, Warnings and Timestamp come back from the flat row, so a
            // loaded certificate keeps its earlier computed results.
            dc.UCComputed = new UCComputed();
            dc.UCComputed.Reject= dcf.Reject;
            dc.UCComputed.Validate = false;
            dc.UCComputed.Timestamp= dcf.Timestamp;
            dc.UCComputed.Report= dcf.Report;
            dc.UCComputed.Errors= dcf.Errors;
            dc.UCComputed.Warnings= dcf.Warnings;
            // UCStated is written into without being created here, unlike UCComputed above.
            dc.UCStated.Code = dcf.UnderlyingCauseOfDeath;
            dc.UCStated.LinearizationURI= dcf.UnderlyingCauseOfDeathURI;
            

            // Fresh Field objects are created even for empty columns, so after loading, UC and
            // UCComplete are never null.
            dc.UCComputed.UC = new Field();
            dc.UCComputed.UCComplete = new Field();
            dc.UCComputed.UC.Code = dcf.UnderlyingCauseOfDeathComputed;
            dc.UCComputed.UC.LinearizationURI = dcf.UnderlyingCauseOfDeathComputedURI;
            dc.UCComputed.UCComplete.Code = dcf.UnderlyingCauseOfDeathComputedComplete;
            dc.UCComputed.UCComplete.LinearizationURI = dcf.UnderlyingCauseOfDeathComputedCompleteURI;

            dc.AdministrativeData = new AdministrativeData();
            dc.AdministrativeData.SexOriginal = dcf.Sex;
            dc.AdministrativeData.DateBirth = dcf.DateBirth;
            dc.AdministrativeData.DateDeath = dcf.DateDeath;
            dc.AdministrativeData.EstimatedAge = dcf.Age;

            // Lines are appended in the order A, B, C, D, E, so Part1 index 0 is line A and index
            // 4 is line E; ToDeathCertificateFlat relies on this ordering.
            dc.Part1 = new List<Field>();

            var field = new Field();
            field.Text = dcf.TextualCauseOfDeathA;
            field.Code= dcf.CauseOfDeathA;
            field.LinearizationURI= dcf.CauseOfDeathURIA;
            field.Interval= dcf.IntervalA;
            dc.Part1.Add(field);

            field = new Field();
            field.Text = dcf.TextualCauseOfDeathB;
            field.Code = dcf.CauseOfDeathB;
            field.LinearizationURI = dcf.CauseOfDeathURIB;
            field.Interval = dcf.IntervalB;
            dc.Part1.Add(field);

            field = new Field();
            field.Text = dcf.TextualCauseOfDeathC;
            field.Code = dcf.CauseOfDeathC;
            field.LinearizationURI = dcf.CauseOfDeathURIC;
            field.Interval = dcf.IntervalC;
            dc.Part1.Add(field);

            field = new Field();
            field.Text = dcf.TextualCauseOfDeathD;
            field.Code = dcf.CauseOfDeathD;
            field.LinearizationURI = dcf.CauseOfDeathURID;
            field.Interval = dcf.IntervalD;
            dc.Part1.Add(field);

            field = new Field();
            field.Text = dcf.TextualCauseOfDeathE;
            field.Code = dcf.CauseOfDeathE;
            field.LinearizationURI = dcf.CauseOfDeathURIE;
            field.Interval = dcf.IntervalE;
            dc.Part1.Add(field);


            // Part 2 is a single Field and has no interval column to read.
            field = new Field();
            field.Text = dcf.TextualCauseOfDeathPart2;
            field.Code = dcf.CauseOfDeathPart2;
            field.LinearizationURI = dcf.CauseOfDeathURIPart2;

            dc.Part2 = field;



            // Holds the flat nullable values exactly as they are.
            dc.MaternalDeath = new MaternalDeath();
            dc.MaternalDeath.WasPregnant = dcf.MaternalDeathWasPregnant;
            dc.MaternalDeath.PregnancyContribute = dcf.MaternalDeathPregnancyContribute;

            return dc;
        }

        /// <summary>
        /// Flattens a certificate, substituting defaults for any missing piece: empty strings for
        /// text, false for Reject, null for Sex and 9 for both maternal values. ExtraFields stays
        /// null.
        /// </summary>
        public static DeathCertificateFlat ToDeathCertificateFlat(DeathCertificate dc)
        {
            DeathCertificateFlat dcf = new DeathCertificateFlat();

            dcf.CertificateKey = dc.CertificateKey;
            dcf.ICDVersion = dc.ICDVersion;
            dcf.ICDMinorVersion = dc.ICDMinorVersion;
            dcf.Reject = dc.UCComputed!=null? dc.UCComputed.Reject : false;
            dcf.Timestamp = dc.UCComputed != null ? dc.UCComputed.Timestamp : "";
            dcf.Report = dc.UCComputed != null ? dc.UCComputed.Report : "";
            dcf.Errors = dc.UCComputed != null ? dc.UCComputed.Errors : "";
            dcf.Warnings = dc.UCComputed != null ? dc.UCComputed.Warnings : "";
            // The stated cause comes from UCStated and the computed ones from UCComputed.UC and
            // UCComplete. Each is guarded separately, so a partly built certificate still
            // flattens.
            dcf.UnderlyingCauseOfDeath = dc.UCStated != null ? dc.UCStated.Code : "";
            dcf.UnderlyingCauseOfDeathURI = dc.UCStated != null ? dc.UCStated.LinearizationURI : "";
            dcf.UnderlyingCauseOfDeathComputed = dc.UCComputed != null && dc.UCComputed.UC != null ? dc.UCComputed.UC.Code : "";
            dcf.UnderlyingCauseOfDeathComputedURI = dc.UCComputed != null && dc.UCComputed.UC != null ? dc.UCComputed.UC.LinearizationURI : "";
            dcf.UnderlyingCauseOfDeathComputedComplete = dc.UCComputed != null && dc.UCComputed.UCComplete != null ? dc.UCComputed.UCComplete.Code : "";
            dcf.UnderlyingCauseOfDeathComputedCompleteURI = dc.UCComputed != null && dc.UCComputed.UCComplete != null ? dc.UCComputed.UCComplete.LinearizationURI : "";
            
            dcf.Sex = dc.AdministrativeData != null ? dc.AdministrativeData.SexOriginal : null;
            dcf.DateBirth = dc.AdministrativeData != null ? dc.AdministrativeData.DateBirth : "";
            dcf.DateDeath = dc.AdministrativeData != null ? dc.AdministrativeData.DateDeath : "";
            dcf.Age = dc.AdministrativeData != null ? dc.AdministrativeData.EstimatedAge : "";

            // Part1 entries map by position. With two entries, A and B are filled and C to E
            // become empty strings; any entry past index 4 is dropped.
            dcf.CauseOfDeathA = dc.Part1 != null && dc.Part1.Count > 0 ? dc.Part1[0].Code : "";
            dcf.CauseOfDeathURIA = dc.Part1 != null && dc.Part1.Count > 0 ? dc.Part1[0].LinearizationURI : "";
            dcf.TextualCauseOfDeathA = dc.Part1 != null && dc.Part1.Count > 0 ? dc.Part1[0].Text : "";
            dcf.IntervalA = dc.Part1 != null && dc.Part1.Count > 0 ? dc.Part1[0].Interval : "";

            dcf.CauseOfDeathB = dc.Part1 != null && dc.Part1.Count > 1 ? dc.Part1[1].Code : "";
            dcf.CauseOfDeathURIB = dc.Part1 != null && dc.Part1.Count > 1 ? dc.Part1[1].LinearizationURI : "";
            dcf.TextualCauseOfDeathB = dc.Part1 != null && dc.Part1.Count > 1 ? dc.Part1[1].Text : "";
            dcf.IntervalB = dc.Part1 != null && dc.Part1.Count > 1 ? dc.Part1[1].Interval : "";

            dcf.CauseOfDeathC = dc.Part1 != null && dc.Part1.Count > 2 ? dc.Part1[2].Code : "";
            dcf.CauseOfDeathURIC = dc.Part1 != null && dc.Part1.Count > 2 ? dc.Part1[2].LinearizationURI : "";
            dcf.TextualCauseOfDeathC = dc.Part1 != null && dc.Part1.Count > 2 ? dc.Part1[2].Text : "";
            dcf.IntervalC = dc.Part1 != null && dc.Part1.Count > 2 ? dc.Part1[2].Interval : "";

            dcf.CauseOfDeathD = dc.Part1 != null && dc.Part1.Count > 3 ? dc.Part1[3].Code : "";
            dcf.CauseOfDeathURID = dc.Part1 != null && dc.Part1.Count > 3 ? dc.Part1[3].LinearizationURI : "";
            dcf.TextualCauseOfDeathD = dc.Part1 != null && dc.Part1.Count > 3 ? dc.Part1[3].Text : "";
            dcf.IntervalD = dc.Part1 != null && dc.Part1.Count > 3 ? dc.Part1[3].Interval : "";

            dcf.CauseOfDeathE = dc.Part1 != null && dc.Part1.Count > 4 ? dc.Part1[4].Code : "";
            dcf.CauseOfDeathURIE = dc.Part1 != null && dc.Part1.Count > 4 ? dc.Part1[4].LinearizationURI : "";
            dcf.TextualCauseOfDeathE = dc.Part1 != null && dc.Part1.Count > 4 ? dc.Part1[4].Text : "";
            dcf.IntervalE = dc.Part1 != null && dc.Part1.Count > 4 ? dc.Part1[4].Interval : "";

            dcf.CauseOfDeathPart2 = dc.Part2 != null ? dc.Part2.Code : "";
            dcf.CauseOfDeathURIPart2 = dc.Part2 != null ? dc.Part2.LinearizationURI : "";
            dcf.TextualCauseOfDeathPart2 = dc.Part2 != null ? dc.Part2.Text : "";

            dcf.MaternalDeathWasPregnant = dc.MaternalDeath != null ? dc.MaternalDeath.WasPregnant : 9;
            dcf.MaternalDeathPregnancyContribute = dc.MaternalDeath != null? dc.MaternalDeath.PregnancyContribute : 9;
            
            return dcf;
        }
    }
}
