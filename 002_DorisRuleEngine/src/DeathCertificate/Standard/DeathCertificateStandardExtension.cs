/*
 * Turns comma-separated condition fields into a line's Condition list, moving any duration marker
 * into the condition's Interval. It also writes lists of standard death certificates as an
 * indented JSON array, as CSV text or as XLSX bytes. The CSV and XLSX paths flatten each
 * certificate the same way: it is converted to a DeathCertificateFlat, then computed values and
 * processed Part 1 and Part 2 data are filled in from the same source certificate. The JSON path
 * serializes the certificates directly, without flattening.
 */
using CsvHelper;
using CsvHelper.Configuration;
using DorisRuleEngine.DeathCertificate.Standard;
using Expressions.DurationNS;
using MiniExcelLibs;
using Newtonsoft.Json;
using System.Globalization;
using System.Text;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    public static class DeathCertificateStandardExtension
    {
        /// <summary>
        /// Pairs the three comma-separated lists by position and replaces any existing Conditions.
        /// The count is the longest list, and shorter lists leave their slot null: Code "A,B" with
        /// Text "x" gives two conditions, and the second has a null Text. A null argument adds no
        /// items, an empty string still splits into one empty item, and items are not trimmed.
        /// </summary>
        public static void AddConditions(this Line part2, string? Code, string? LinearizationURI, string? Text)
        {
            List<string> codes = Code != null ? Code.Split(",").ToList() : new List<string>();
            List<string> linearizationUri = LinearizationURI != null ? LinearizationURI.Split(",").ToList() : new List<string>();
            List<string> texts = Text != null ? Text.Split(",").ToList() : new List<string>();

            part2.Conditions = new List<Condition>();

            for (int i = 0; i < Math.Max(codes.Count, Math.Max(linearizationUri.Count, texts.Count)); i++)
            {
                Condition condition = new Condition();

                if (i < codes.Count) condition.Code = codes[i];
                if (i < linearizationUri.Count) condition.LinearizationURI = linearizationUri[i];
                if (i < texts.Count) condition.Text = texts[i];

                // Duration is looked for in Code, then the URI, then Text. The first one that
                // carries it supplies the Interval, and all three values are then stripped of the
                // duration marker.
                if (Duration.HasConditionDuration(condition.Code))
                {
                    condition.Interval = Duration.GetDurationFromPart2Condition(condition.Code);
                    condition.Code = Duration.GetCleanConditionFromPart2ConditionDuration(condition.Code);
                    condition.LinearizationURI = Duration.GetCleanConditionFromPart2ConditionDuration(condition.LinearizationURI);
                    condition.Text = Duration.GetCleanConditionFromPart2ConditionDuration(condition.Text);

                } else if (Duration.HasConditionDuration(condition.LinearizationURI))
                {
                    condition.Interval = Duration.GetDurationFromPart2Condition(condition.LinearizationURI);
                    condition.Code = Duration.GetCleanConditionFromPart2ConditionDuration(condition.Code);
                    condition.LinearizationURI = Duration.GetCleanConditionFromPart2ConditionDuration(condition.LinearizationURI);
                    condition.Text = Duration.GetCleanConditionFromPart2ConditionDuration(condition.Text);

                } else if( Duration.HasConditionDuration(condition.Text))
                {
                    condition.Interval = Duration.GetDurationFromPart2Condition(condition.Text);
                    condition.Code = Duration.GetCleanConditionFromPart2ConditionDuration(condition.Code);
                    condition.LinearizationURI = Duration.GetCleanConditionFromPart2ConditionDuration(condition.LinearizationURI);
                    condition.Text = Duration.GetCleanConditionFromPart2ConditionDuration(condition.Text);
                }
                

                part2.Conditions.Add(condition);
            }
        }

        /// <summary>
        /// The array brackets are written by hand around each serialized certificate, so an empty
        /// list yields an empty JSON array.
        /// </summary>
        public static StringBuilder SerializeFileJson(this List<DeathCertificateStandard> certificates)
        {
            var jsonBuilder = new StringBuilder();
            var serializer = new JsonSerializer
            {
                Formatting = Formatting.Indented
            };

            using (var sw = new StringWriter(jsonBuilder))
            using (var writer = new JsonTextWriter(sw))
            {
                // Serialize the list of DeathCertificateStandard as a JSON array
                writer.WriteStartArray();
                foreach (var certificate in certificates)
                {
                    serializer.Serialize(writer, certificate);
                }
                writer.WriteEndArray();
                return jsonBuilder;
            }
        }

        public static StringBuilder SerializeFileCsv(this List<DeathCertificateStandard> certificates)
        {
            var csvBuilder = new StringBuilder();
            // Invariant culture keeps number and date text independent of the machine's locale.
            var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                Delimiter = ",",
                MissingFieldFound = null
            };

            // The flat record is built first, and then the computed values and the processed Part
            // 1 and Part 2 data are copied onto it from the same certificate.
            var flatCertificates = certificates.Select(c => {
                var flattenedCertificate = DeathCertificateFlat.ToDeathCertificateFlat(c);
                flattenedCertificate.UpdateComputedDorisValues(c);
                flattenedCertificate.UpdateProcessedPart1andPart2(c);
                return flattenedCertificate;
            }).ToList();

            // Takes the union of ExtraFields keys over all rows, in first-seen order. If one
            // certificate has key x and another has key y, the header gets x then y, and both keys
            // are passed for every row.
            var extraKeys = flatCertificates.Where(f => f.ExtraFields != null).SelectMany(f => f.ExtraFields.Keys).Distinct().ToList();
            using (var sw = new StringWriter(csvBuilder))
            using (var csv = new CsvWriter(sw, csvConfiguration, false))
            {
                // The header and the rows must use the same extraKeys list so their columns line
                // up, and NextRecord ends each line.
                DeathCertificateFlat.WriteHeaderCSV(csv, extraKeys);
                csv.NextRecord(); // Move to the next line after the header
                foreach (var certificate in flatCertificates)
                {
                    DeathCertificateFlat.WriteRowCSVNew(csv, certificate, extraKeys);
                    csv.NextRecord(); // Move to the next line after each record
                }

            }
            return csvBuilder;
        }

        /// <summary>
        /// Uses the same flattening as the CSV path. Each record's GetAllFields output becomes one
        /// worksheet row, and the workbook is returned as bytes from an in-memory stream.
        /// </summary>
        public static async Task<byte[]> SerializeFileXlsx(this List<DeathCertificateStandard> certificates)
        {
            var flatCertificates = certificates.Select(c => {
                var flattenedCertificate = DeathCertificateFlat.ToDeathCertificateFlat(c);
                flattenedCertificate.UpdateComputedDorisValues(c);
                flattenedCertificate.UpdateProcessedPart1andPart2(c);
                return flattenedCertificate;
            }).ToList();

            using (var stream = new MemoryStream())
            {
                // Converts the list of objects to the dictionary format required by MiniExcel
                await MiniExcel.SaveAsAsync(stream, flatCertificates.Select(c => c.GetAllFields()));
                return stream.ToArray();
            }
        }
    }

}
