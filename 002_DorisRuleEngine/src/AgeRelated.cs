/*
 * Loads age ranges for classification concepts from a CSV file and tests whether an age falls
 * inside them. FromCsv opens the file and reads the header, then for each row calls FromCSV to
 * parse the text bounds into Duration values. It keys each record by the concept looked up from
 * the row's URI. The two static checks use that map with a condition's concept. A row that failed
 * to parse or resolve is absent from the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CsvHelper.Configuration;
using CsvHelper;
using System.Reflection;
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using System.Numerics;
using System.Diagnostics.Contracts;
using Newtonsoft.Json.Linq;
using ICDCoding;
using OCT.Base;

namespace DorisRuleEngine
{
    [Serializable]
    public class AgeRelated
    {
        [Index(0)]
        public string LinearizationURI { get; set; }
        [Index(1)]
        public string Code  { get; set; }
        [Index(2)]
        public string Title { get; set; }
        [Index(3)]
        public string AgeMinimum { get; set; }
        [Index(4)]
        public string AgeMaximum { get; set; }
        [Ignore]
        public Duration Min { get; set; }
        [Ignore]
        public Duration Max { get; set; }

        public bool InRange(Duration age)
        {
            // Both comparisons must be non-negative, so an age equal to either bound (compare
            // result 0) counts as in range.
            int cmin = Duration.Compare(age, this.Min);
            int cmax = Duration.Compare(this.Max, age);
            if(cmin >= 0 && cmax >= 0) 
                return true;
            else
               return false;
       }

        public static AgeRelated FromCSV(CsvReader csv)
        {
            AgeRelated categoryRecord = new AgeRelated();
            categoryRecord.LinearizationURI = csv.GetField<string>("LinearizationURI");
            categoryRecord.Code = csv.GetField<string>("Code");
            categoryRecord.Title = csv.GetField<string>("Title");
            categoryRecord.AgeMinimum = csv.GetField<string>("AgeMinimum");
            categoryRecord.AgeMaximum = csv.GetField<string>("AgeMaximum");
            categoryRecord.Min = null;
            categoryRecord.Max = null;

            FormatException exc;
            // Duration reports a parse failure through the out parameter, so each result is
            // checked and rethrown here; FromCsv catches it and skips the row.
            categoryRecord.Min = new Duration(csv.GetField<string>("AgeMinimum"), out exc);
            if (exc != null) throw exc;
            categoryRecord.Max = new Duration(csv.GetField<string>("AgeMaximum"), out exc);
            if(exc != null) throw exc;

            return categoryRecord;
        }

        public static Dictionary<IConcept, AgeRelated> FromCsv(string path, ClassificationHandler classification)
        {
            var codes = new List<string>();
            Dictionary<IConcept, AgeRelated> ret = new Dictionary<IConcept, AgeRelated>();
            // With MissingFieldFound set to null, CsvHelper does not throw when a named column is
            // absent, and the field reads as its default value.
            CsvConfiguration config = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                Delimiter = ",",
                MissingFieldFound = null
            };

            var reader = new CsvReader(System.IO.File.OpenText(path), config);
            // CsvHelper needs Read and then ReadHeader before fields can be fetched by header
            // name.
            reader.Read();
            reader.ReadHeader();
            while (reader.Read())
            {
                try
                {
                    var candidacy = AgeRelated.FromCSV(reader);
                    IConcept c = classification.GetConcept(candidacy.LinearizationURI, codes);
                    // A later row for the same concept replaces the earlier one. A null concept
                    // makes the dictionary throw, and the catch below turns that into a skipped
                    // row.
                    ret[c] = candidacy;

                }
                catch (Exception)
                {
                }
            }

            return ret;

        }
        public static bool IsConditionIntervalInRange(Dictionary<IConcept, AgeRelated> ageRelated, Duration Age, Condition cond)
        {
            if (Age.IsEmpty() || !ageRelated.ContainsKey(cond.Concept))
                return false;
            if (ageRelated[cond.Concept].InRange(Age))
                return true;
            else
                return false;
        }
        /// <summary>
        /// This is not the plain negation of IsConditionIntervalInRange: with an empty age or an
        /// unknown concept, both methods return false.
        /// </summary>
        public static bool IsConditionIntervalNotInRange(Dictionary<IConcept, AgeRelated> ageRelated, Duration Age, Condition cond)
        {
            if (Age.IsEmpty() || !ageRelated.ContainsKey(cond.Concept))
                return false;

            if (ageRelated[cond.Concept].InRange(Age))
                return false;
            else
                return true;
        }
    }


}
