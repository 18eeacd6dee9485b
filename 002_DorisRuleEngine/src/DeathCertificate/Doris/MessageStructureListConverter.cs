/*
 * Converts a list of MessageStructure values to and from a single CsvHelper field. On write, each
 * item becomes its code, a comma, and its message in double quotes, and items are joined by the
 * separator passed to the constructor. Quotes, newlines and semicolons inside the message are
 * escaped. On read, the text is split on the separator outside quotes, each item is split at its
 * first comma, and the escapes are undone.
 */
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using CsvHelper;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    public class MessageStructureListConverter : DefaultTypeConverter
    {
        /// <summary>
        /// The constructor always replaces this initial value with its argument.
        /// </summary>
        private readonly char MessageSeparator = '|';
        public MessageStructureListConverter(char messageSeparator)
        {
            MessageSeparator = messageSeparator;
        }
        public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
        {
            // Values of any other type fall through to CsvHelper's default conversion. Example:
            // code 3 with message He said "hi"; ok is written as 3,"He said ""hi""\; ok".
            if (value is List<MessageStructure> list)
            {
                List<string> serializedList = new List<string>();
                foreach (var item in list)
                {
                    // Escape internal quotes by doubling them per RFC 4180.
                    string escapedMessage = (item.Message ?? string.Empty).Replace("\"", "\"\"");
                    // Replace newline characters with the literal string "\n".
                    escapedMessage = escapedMessage.Replace("\n", "\\n").Replace(";", "\\;");
                    // Wrap the message in quotes.
                    string serializedItem = $"{item.Code}{','}\"{escapedMessage}\"";
                    serializedList.Add(serializedItem);
                }
                return string.Join(MessageSeparator.ToString(), serializedList);
            }
            return base.ConvertToString(value, row, memberMapData);
        }

        public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
        {
            // A null or empty field yields an empty list, never null.
            if (string.IsNullOrEmpty(text))
            {
                return new List<MessageStructure>();
            }

            List<MessageStructure> messageList = new List<MessageStructure>();
            // Split csv string in 2 parts at the first comma: code_string and message
            foreach (string item in SplitPreservingQuotes(text, MessageSeparator))
            {
                // Split the serialized item
                string[] parts = item.Split(new[] { ',' }, 2);
                // Items without a comma are skipped. int.Parse throws a FormatException if the
                // text before the comma is not an integer.
                if (parts.Length == 2)
                {
                    int code = int.Parse(parts[0]);
                    // Remove surrounding quotes.
                    string message = parts[1].Trim('"');
                    // Convert escaped double-quotes back to a single quote.
                    message = message.Replace("\"\"", "\"");
                    // Convert the escaped newline string back into an actual newline.
                    message = message.Replace("\\n", "\n").Replace("\\;", ";");
                    messageList.Add(new MessageStructure { Code = code, Message = message });
                }
            }
            return messageList;
        }

        /// <summary>
        /// Walks the input one character at a time and flips inQuotes on every quote, so a doubled
        /// quote flips it twice and leaves the state as it was. Quote characters stay in the
        /// pieces, as do separators found inside quotes. A trailing empty piece is dropped, but
        /// empty pieces between two separators are returned.
        /// </summary>
        private List<string> SplitPreservingQuotes(string input, char separator)
        {
            var result = new List<string>();
            var current = new StringWriter();
            bool inQuotes = false;

            foreach (char c in input)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (c == separator && !inQuotes)
                {
                    result.Add(current.ToString());
                    // Clearing the underlying builder lets the same writer collect the next piece.
                    current.GetStringBuilder().Clear();
                    continue;
                }
                current.Write(c);
            }

            if (current.ToString().Length > 0)
            {
                result.Add(current.ToString());
            }

            return result;
        }
    }
}
