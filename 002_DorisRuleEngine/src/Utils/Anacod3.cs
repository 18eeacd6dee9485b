/*
 * Counts cause-of-death records by code, sex and age group in one shared static nested dictionary,
 * and writes those counts as a CSV table. Init must run before AddRecord, because AddRecord
 * indexes the map without creating it. Calling Init again discards all counts. AddRecord trims the
 * code, maps sex to 1, 2 or 9 and the age to a bucket key through FormatedAge, and then increments
 * one cell. ToCsv writes a header, two blank population rows, and then one mortality row per code
 * and sex, with codes and sexes in ascending order and absent age buckets written as 0.
 */
using OCT;

using DorisRuleEngine.Engine;
using OCT.LinearizationsNS;
using System.Globalization;
using DorisRuleEngine.DeathCertificate.Doris;
using CsvHelper;
using CsvHelper.Configuration;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json;
using OCT.PostCoordination;
using CsvHelper.Configuration.Attributes;
using Expressions.DurationNS;
using System.Xml.Serialization;

namespace DorisRuleEngine.Utils
{
    public class Anacod3 {
        /// <summary>
        /// Shared state keyed by code, then sex bucket, then age bucket key, holding counts. It
        /// stays null until Init assigns it.
        /// </summary>
        public static Dictionary<string, Dictionary<int, Dictionary<int, int>>> aggregated;

        public static void Init() {
            // Mapping: code -> sex -> age group -> count
            Anacod3.aggregated = new Dictionary<string, Dictionary<int, Dictionary<int, int>>>();
        }
        
        /// <summary>
        /// Add aggregated records
        /// </summary>
        /// <param name="code">The cause of death code.</param>
        /// <param name="sex">1 or 2; any other value counts as unknown (9).</param>
        /// <param name="age">Age at death; empty counts as unknown.</param>
        public static void AddRecord(string code, int? sex, Duration age) {
            // Trimming makes " I21" and "I21" the same key, so the same code is never split across
            // two rows.
            code = code.Trim();
            if (!Anacod3.aggregated.ContainsKey(code)) {
                Anacod3.aggregated[code] = new Dictionary<int, Dictionary<int, int>>();
            }

            // For example, a null sex and a sex of 3 both land in bucket 9.
            int sexBucket = sex is 1 or 2 ? sex.Value : 9;
            if (!Anacod3.aggregated[code].ContainsKey(sexBucket)) {
                Anacod3.aggregated[code][sexBucket] = new Dictionary<int, int>();
            }

            int ageGrp = FormatedAge(age);
            // Each missing level is created before it is indexed, so the increment below always
            // finds a cell that starts at 0.
            if (!Anacod3.aggregated[code][sexBucket].ContainsKey(ageGrp)) {
                Anacod3.aggregated[code][sexBucket][ageGrp] = 0;
            }
            Anacod3.aggregated[code][sexBucket][ageGrp]++;
        }
        
        public static void ToCsv(string path, string sep=",") {
            CsvConfiguration config = new CsvConfiguration(CultureInfo.InvariantCulture) {
                Delimiter = sep,
                MissingFieldFound = null
            };

            using (StreamWriter stream = new StreamWriter(path)) {
                using (CsvWriter csv = new CsvWriter(stream, config)) {
                    // The header has 9 fixed names, then 19 five-year columns (age_05 to age_95),
                    // then age_unknown, for 29 columns in all.
                    List<String> ageGrps = new List<String>() {
                        "country_area",
                        "iso3_code",
                        "year4",
                        "data_type",
                        "icd_code",
                        "sex_code",
                        "total_num",
                        "age_00",
                        "age_01"
                    };
                    // PadLeft only changes 5, which becomes "age_05". Every later value already
                    // has two digits.
                    for (int i = 5; i <= 95; i += 5) {
                        ageGrps.Add("age_" + i.ToString().PadLeft(2, '0'));
                    }
                    ageGrps.Add("age_unknown");
                    csv.WriteField(ageGrps);
                    csv.NextRecord();
                    stream.Flush();
                    // mode: data_type, icd_code, sex_code, total_num, 00, 01, age_05, age_06, ..., age_95, age_unknown 
                    csv.WriteField(EmptyList(3).Concat(new List<String> { "population", "", "1" }).Concat(EmptyList(23)).ToList()); // Male
                    csv.NextRecord();
                    csv.WriteField(EmptyList(3).Concat(new List<String> { "population", "", "2" }).Concat(EmptyList(23)).ToList()); // Female
                    csv.NextRecord();
                    stream.Flush();
                    // Codes are sorted ordinally by key, so the row order does not depend on the
                    // order in which records were added.
                    foreach (var kv_code in aggregated.OrderBy(kv => kv.Key).ToList()) {
                        foreach (List<String> record in FormatRecordForSerialization(kv_code)) {
                            // Each formatted record has 25 fields (code, sex, total, 2 young
                            // buckets, 19 five-year buckets, unknown). The 4-field prefix brings
                            // each row to 29 columns.
                            csv.WriteField(new List<string> { "", "", "", "mortality" }.Concat(record).ToList());
                            csv.NextRecord();
                            stream.Flush();
                        }  // record
                    }  // codes
                }  // csv writer
            }  // file stream
        }

        private static List<List<String>> FormatRecordForSerialization(KeyValuePair<string, Dictionary<int, Dictionary<int, int>>> kv_code) {
            List<List<String>> records = new List<List<string>>();
            // Sex buckets are sorted, so each code's rows appear as 1, 2, then 9.
            foreach (var kv_sex in kv_code.Value.OrderBy(kv => kv.Key).ToList()) {
                var record = new List<String>();
                record.Add(kv_code.Key);  // icd_code
                record.Add(kv_sex.Key.ToString());  // sex_code
                // The total adds up every bucket, including unknown age (-1). It therefore equals
                // the number of records added for this code and sex.
                record.Add(kv_sex.Value.Select(age => age.Value).ToList().Sum().ToString());  // total
                // sort age groups
                if (kv_sex.Value.ContainsKey(0)) {
                    record.Add(kv_sex.Value[0].ToString());
                } else {
                    record.Add("0");
                }
                if (kv_sex.Value.ContainsKey(1)) {
                    record.Add(kv_sex.Value[1].ToString());
                } else {
                    record.Add("0");
                }
                for (int i = 5; i <= 95; i += 5) {
                    if (kv_sex.Value.ContainsKey(i)) {
                        record.Add(kv_sex.Value[i].ToString());
                    } else {
                        record.Add("0");
                    }
                }
                if (kv_sex.Value.ContainsKey(-1)) {
                    record.Add(kv_sex.Value[-1].ToString());
                } else {
                    record.Add("0");
                }
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Maps an age to a bucket key. Empty gives -1. 0 years gives 0, and 1 to 4 years gives
        /// 1. Otherwise the age rounds down to a multiple of 5 and is capped at 95. For example, 37
        /// gives 35, and both 96 and 120 give 95.
        /// </summary>
        private static int FormatedAge(Duration? age) {
            // null -> unknown age
            if (age is null || age.IsEmpty()) {
                return -1;
            }
            // neonatal
            if (age.Years < 1) {
                return 0;
            }
            //infant
            if (age.Years < 5) {
                return 1;
            }
            if ((age.Years / 5) * 5 >= 95) {
                return 95;
            }
            // Rest of age:
            return (age.Years / 5) * 5;
        }

        /// <summary>
        /// Builds len empty strings that are used as blank CSV cells. A len of 0 gives an empty
        /// list.
        /// </summary>
        private static List<string> EmptyList(int len) {
            List<string> empty = new List<string>();
            for (int i = 0; i < len; i++) {
                empty.Add("");
            }
            return empty;
        }
    }
}
