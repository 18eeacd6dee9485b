using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System.Globalization;
using System.IO;

namespace SelvaTra.Utils
{
    public static class CsvHelperUtility
    {
        /// <summary>
        /// Serializes an object into a delimiter-separated string using CsvHelper and a ClassMap.
        /// </summary>
        /// <typeparam name="T">The type of the object to serialize.</typeparam>
        /// <param name="obj">The object instance to serialize.</param>
        /// <param name="classMap">The CsvHelper ClassMap instance defining the mapping.</param>
        /// <param name="separator">The character to use as a delimiter (default is comma).</param>
        /// <returns>A string containing the serialized record.</returns>
        public static string SerializeToCsv<T>(T obj, ClassMap classMap, char separator = ',')
        {
            // A null object yields an empty string rather than an empty record.
            if (obj == null)
                return string.Empty;

            using (var writer = new StringWriter())
            {
                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HasHeaderRecord = false,
                    Delimiter = separator.ToString()
                };

                // No header is written, so the output is the single data row only. It ends with
                // CsvWriter's line terminator.
                using (var csv = new CsvWriter(writer, config))
                {
                    // Register the custom class map
                    csv.Context.RegisterClassMap(classMap);

                    // Write the single record
                    csv.WriteRecord(obj);
                    // Flush pushes buffered text into the StringWriter. Without it, ToString could
                    // return an incomplete record.
                    csv.Flush();

                    return writer.ToString();
                }
            }
        }

        /// <summary>
        /// Deserializes a delimiter-separated string into an object using CsvHelper and a ClassMap.
        /// </summary>
        /// <typeparam name="T">The target type to deserialize into.</typeparam>
        /// <param name="csvData">The delimiter-separated string data.</param>
        /// <param name="classMap">The CsvHelper ClassMap instance defining the mapping.</param>
        /// <param name="separator">The character used as the delimiter (default is comma).</param>
        /// <returns>The deserialized object instance.</returns>
        public static T DeserializeFromCsv<T>(string csvData, ClassMap classMap, char separator = ',') where T : new()
        {
            // Null or empty input yields a default-constructed T, not null.
            if (string.IsNullOrEmpty(csvData))
                return new T();

            using (var reader = new StringReader(csvData))
            {
                // TrimOptions.Trim strips spaces around fields, so a padded line reads the same as
                // SerializeToCsv output.
                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = separator.ToString(),
                    HasHeaderRecord = false,
                    TrimOptions = TrimOptions.Trim
                };

                using (var csv = new CsvReader(reader, config))
                {
                    // Register the custom class map
                    csv.Context.RegisterClassMap(classMap);

                    // Only the first line is read. Input containing only whitespace or no record
                    // also yields a new T.
                    if (csv.Read())
                    {
                        return csv.GetRecord<T>();
                    }

                    return new T();
                }
            }
        }
    }
}
