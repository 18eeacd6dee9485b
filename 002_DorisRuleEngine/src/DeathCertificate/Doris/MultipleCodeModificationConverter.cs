/*
 * A CsvHelper converter that stores a list of MultipleCodeModification in one field. It joins each
 * item's markdown-form serialization with the constructor's separator and splits on that separator
 * when reading.
 */
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using CsvHelper;
using System.Linq;

namespace DorisRuleEngine.DeathCertificate.Doris
{
	public class MultipleCodeModificationConverter : DefaultTypeConverter
	{
		private readonly char _separator;
		public MultipleCodeModificationConverter(char separator)
		{
			_separator = separator;
		}

		public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
		{
			if (value is List<MultipleCodeModification> list)
			{
				return string.Join(_separator, list.Select(item => item.Serialize(true)));
			}
			// Fallback to default behavior for other types
			return value?.ToString() ?? base.ConvertToString(value, row, memberMapData);
		}

		public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
		{
			if (string.IsNullOrEmpty(text))
			{
				return new List<MultipleCodeModification>();
			}

			// A null or empty field has already returned an empty list here; every other piece,
			// even an empty one between separators, goes to Deserialize.
			return text.Split(_separator).Select(part => MultipleCodeModification.Deserialize(part)).ToList();
		}
	}
}
