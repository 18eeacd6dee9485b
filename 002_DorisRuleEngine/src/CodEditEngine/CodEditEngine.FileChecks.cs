using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Utils;
using Newtonsoft.Json;

namespace DorisRuleEngine.CodEditEngine
{
    /// <summary>
    /// Checks run on an input file before its certificates are checked, so that a wrong file stops
    /// the run with a message naming the file instead of failing part-way through the output.
    /// </summary>
    public partial class CodEditEngine
    {
        /// <summary>
        /// The file must exist and be well-formed JSON holding a certificate object or an array of
        /// certificate objects.
        /// </summary>
        private void CheckJsonFile(string path)
        {
            CheckFileExists(path);
            using var reader = new JsonTextReader(File.OpenText(path));
            try
            {
                if (!reader.Read() || (reader.TokenType != JsonToken.StartArray && reader.TokenType != JsonToken.StartObject))
                    throw new InvalidDataException($"File format error in {path}: expected a certificate object or an array of certificates.");
                // Reading every token checks the syntax without holding the file in memory.
                while (reader.Read())
                {
                }
            }
            catch (JsonReaderException e)
            {
                throw new InvalidDataException($"File format error in {path}: {e.Message}", e);
            }
        }

        /// <summary>
        /// The file must exist and start with a header row naming the certificate key and at least
        /// one cause-of-death column.
        /// </summary>
        private void CheckCsvFile(string path)
        {
            CheckFileExists(path);
            string sep;
            using (var reader = File.OpenText(path))
            {
                sep = Utils.Utils.DetectDelimiter(reader);
            }
            using (var reader = File.OpenText(path))
            {
                CheckHeaders(path, (reader.ReadLine() ?? "").SplitCsvLine(sep[0]));
            }
        }

        /// <summary>
        /// The file must exist and its first sheet start with the same header row as a CSV file.
        /// </summary>
        private void CheckXlsxFile(string path)
        {
            CheckFileExists(path);
            List<string> headers;
            try
            {
                headers = MiniExcelLibs.MiniExcel.GetColumns(path, useHeaderRow: true).Select(h => h?.ToString() ?? "").ToList();
            }
            catch (Exception e)
            {
                throw new InvalidDataException($"File format error in {path}: {e.Message}", e);
            }
            CheckHeaders(path, headers);
        }

        private static void CheckFileExists(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException($"Certificate file not found: {path}", path);
        }

        private static void CheckHeaders(string path, List<string> headers)
        {
            headers = headers.Select(h => h.Trim().Trim('"')).ToList();
            if (!headers.Contains(nameof(DeathCertificateFlat.CertificateKey)))
                throw new InvalidDataException($"File format error in {path}: the header has no {nameof(DeathCertificateFlat.CertificateKey)} column.");
            if (!headers.Any(h => h.StartsWith("CauseOfDeath")))
                throw new InvalidDataException($"File format error in {path}: the header has no cause-of-death column (CauseOfDeathCodeA, CauseOfDeathURIA, CauseOfDeathTextA, ...).");
        }
    }
}
