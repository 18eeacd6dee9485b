using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CsvHelper.Configuration;
using CsvHelper;
using System.Collections.Generic;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Utils;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    public class MessageStructure
    {
        public const char Sep = ',';

        public int Code { get; set; }
        public string? Message { get; set; }
        public string? Id { get; set; }

        /// <summary>
        /// Constructor for the MessageStructure class.
        /// </summary>
        public MessageStructure(int code = 0, string message = "", string id = "")
        {
            Code = code;
            Message = message;
            Id = id;
        }

        /// <summary>
        /// Constructor with empty values.
        /// </summary>
        public MessageStructure()
        {
        }

        /// <summary>
        /// Constructor with only code.
        /// </summary>
        public MessageStructure(int code)
        {
            // new MessageStructure(5) resolves here, not to the optional-argument constructor, so
            // Message and Id stay null.
            Code = code;
        }

        /// <summary>
        /// Constructor with only a message.
        /// </summary>
        public MessageStructure(string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// Serialize the MessageStructure object to a string.
        /// </summary>
        /// <returns>The serialized string.</returns>
        public string Serialize(List<char> separators)
        {
            // Field order Code, Message, Id matches parts[0..2] in Deserialize; only Message is
            // escaped. Code 5 with Id "a" gives "5,<message>,a".
            return $"{Code}{Sep}{Utils.Utils.SerializeString(Message!, separators)}{Sep}{Id}";
        }

        /// <summary>
        /// Serialize a list of MessageStructure objects to a string.
        /// </summary>
        /// <param name="msList">The list of MessageStructure objects to serialize.</param>
        /// <param name="separator">The separator character to use between each object.</param>
        /// <returns>The serialized string.</returns>
        public static string SerializeList(List<MessageStructure> msList, char separator, List<char> separators)
        {
            // Each message is escaped for the caller's separators plus Sep, so its text can split
            // neither the list nor the fields of one item. DeserializeList splits only on '|', so
            // a round trip needs separator '|'.
            return string.Join(separator, msList.Select(ms => ms.Serialize([.. separators, Sep])));
        }

        /// <summary>
        /// Deserialize a string to a MessageStructure object.
        /// </summary>
        /// <param name="input">The string to deserialize.</param>
        /// <returns>The deserialized MessageStructure object.</returns>
        public static MessageStructure Deserialize(string input)
        {
            // The parameterless constructor leaves Message and Id null.
            if (string.IsNullOrEmpty(input))
            {
                return new MessageStructure();
            }

            // A non-numeric code becomes 0; a missing Message or Id becomes "".
            List<string> parts = Utils.Utils.SplitCsvLine(input, Sep);
            return new MessageStructure
            {
                Code = int.TryParse(parts[0], out int code) ? code : 0,
                Message = parts.Count > 1 ? Utils.Utils.DeserializeString(parts[1]) : "",
                Id = parts.Count > 2 ? parts[2] : ""
            };
        }

        /// <summary>
        /// Deserialize a string to a list of MessageStructure objects.
        /// </summary>
        /// <param name="input">The string to deserialize.</param>
        /// <returns>The deserialized list of MessageStructure objects.</returns>
        public static List<MessageStructure> DeserializeList(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new List<MessageStructure>();
            }

            return Utils.Utils.SplitCsvLine(input, '|').Select(Deserialize).ToList();
        }


        /// <summary>
        /// Deserialize a string to a MessageStructure object.
        /// </summary>
        /// <param name="input">The string to deserialize.</param>
        /// <returns>The deserialized MessageStructure object.</returns>
        public static MessageStructure DeserializeOld(string input)
        {
            // Empty input gives null here, not the empty object Deserialize returns.
            if (string.IsNullOrEmpty(input))
            {
                return null!;
            }

            using var reader = new StringReader(input);
            // Without a header the first line is data; invariant culture keeps number parsing
            // independent of locale.
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false
            }, false);

            csv.Context.RegisterClassMap<MessageStructureMap>();

            // Only the first record is read; later lines are ignored.
            return csv.Read()
                ? csv.GetRecord<MessageStructure>()!
                : throw new InvalidOperationException("No data to read.");
        }

    }
}
