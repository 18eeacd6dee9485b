/*
 * Loads a CSV of concepts with minimum and maximum ages, parses the two ages into Duration bounds,
 * and keys each row by the concept its URI resolves to. The resulting dictionary then answers
 * whether a given age falls inside the range for a condition's concept or its nearest listed
 * ancestor. FromCsv drives the load row by row through FromCSV. The two range checks read the
 * dictionary and use the same lookup order, differing only in whether the range result is negated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DorisRuleEngine.Engine;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Utils;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using CsvHelper.TypeConversion;
using Expressions.DurationNS;
using OCT;
using OCT.Base;
using Condition = DorisRuleEngine.DeathCertificate.Doris.Condition;

namespace DorisRuleEngine.Models
{
    [Serializable]
    public class AgeRelated
    {      
        [Index(0)]
        public string LinearizationURI { get; set; }
        [Index(1)]
        public string Code { get; set; }
        [Index(2)]
        public string Title { get; set; }
        [Index(3)]
        public string AgeMinimum { get; set; }
        [Index(4)]
        public string AgeMaximum { get; set; }
        [Index(5)]
        public string SexSpecific { get; set; }
        [Ignore]
        public Duration Min { get; set; }
        [Ignore]
        public Duration Max { get; set; }
        /// <summary>
        /// Both bounds are inclusive, because a zero result from either Compare passes the &gt;= 0
        /// test. For example, with Min 1 year and Max 5 years, an age of 5 years is in range.
        /// </summary>
        public bool InRange(Duration age)
        {
            var c1 = Duration.Compare(age, Min) >= 0;
            var c2 = Duration.Compare(Max, age) >= 0;
            if (c1 && c2)
                return true;
            return false;
        }
        /// <summary>
        /// Reads fields by header name rather than through the Index attributes, so the header must
        /// already have been read. A Duration that fails to parse reports its error through the out
        /// parameter, and the error is rethrown, so one bad age aborts the whole row.
        /// </summary>
        public static AgeRelated FromCSV(CsvReader csv)
        {
            var x = new AgeRelated();
            x.LinearizationURI = csv.GetField<string>("LinearizationURI");
            x.Code = csv.GetField<string>("Code");
            x.Title = csv.GetField<string>("Title");
            x.AgeMinimum = csv.GetField<string>("AgeMinimum");
            x.AgeMaximum = csv.GetField<string>("AgeMaximum");
            x.SexSpecific = csv.GetField<string>("SexSpecific");
            x.Min = null;
            x.Max = null;

            FormatException ex;
            x.Min = new Duration(csv.GetField<string>("AgeMinimum"), out ex);
            if (ex != null)
            {
                throw ex;
            }
            x.Max = new Duration(csv.GetField<string>("AgeMaximum"), out ex);
            if (ex != null)
            {
                throw ex;
            }           

            return x;
        }
        public static Dictionary<IConcept, AgeRelated> FromCsv(string path, EngineSupport engineSupport)
        {
            var x = new Dictionary<IConcept, AgeRelated>();
            var config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                Delimiter = ",",
                MissingFieldFound = null,
            };
            // The configuration above sets MissingFieldFound to null, so an absent column raises
            // no missing-field callback while rows are read.
            var reader = File.OpenText(path);
            var csv = new CsvReader(reader, config);
            csv.Read();
            csv.ReadHeader();
            while (csv.Read())
            {
                // Any exception from parsing or lookup drops just this row and the loop continues.
                // Rows whose URI lookup records missing values are also skipped. A later row for
                // the same concept replaces an earlier one.
                try
                {
                    var missingValues = new List<string>();
                    AgeRelated y = FromCSV(csv);
                    var concept = engineSupport.Classification.GetConcept(engineSupport, y.LinearizationURI, missingValues);
                    if (missingValues.Count > 0)
                        continue;
                    x[concept] = y;
                }
                catch (Exception)
                {

                }

            }
            reader.Close();
            csv.Dispose();

            return x;
        }
        /// <summary>
        /// Checks the condition's own concept first, then walks its ancestors and uses the first
        /// one that has an entry. An empty age or condition, or no entry anywhere, yields false.
        /// </summary>
        public static bool IsConditionIntervalInRange(Dictionary<IConcept, AgeRelated> ageRelated, Duration Age, Condition cond)
        {
            if (Age.IsEmpty() || cond.IsEmpty() || Age.IsEmpty())
                return false;
            if (ageRelated.ContainsKey(cond.Concept))
                return ageRelated[cond.Concept].InRange(Age);
            foreach (var ancestor in cond.Concept.TraverseAncestors())
                if (ageRelated.ContainsKey(ancestor))
                    return ageRelated[ancestor].InRange(Age);
            return false;
        }
        /// <summary>
        /// Negates the same lookup as IsConditionIntervalInRange, but an empty input or an unlisted
        /// concept still yields false. Both methods can therefore return false for the same
        /// condition.
        /// </summary>
        public static bool IsConditionIntervalNotInRange(Dictionary<IConcept, AgeRelated> ageRelated, Duration Age, Condition cond)
        {
            if (Age.IsEmpty() || cond.IsEmpty() || Age.IsEmpty())
                return false;
            if (ageRelated.ContainsKey(cond.Concept))
                return !ageRelated[cond.Concept].InRange(Age);
            foreach (var ancestor in cond.Concept.TraverseAncestors())
                if (ageRelated.ContainsKey(ancestor))
                    return !ageRelated[ancestor].InRange(Age);
            return false;
        }
    }
}
