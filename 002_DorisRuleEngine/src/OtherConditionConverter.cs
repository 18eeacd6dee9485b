/*
 * Newtonsoft converter that reads an OtherCondition by its "type" string. "Numerical" builds
 * NumericalCompare and "MultipleChoises" builds MultipleChoises; writing throws
 * NotSupportedException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OCT.Base;
using System;

namespace DorisRuleEngine
{
	public class OtherConditionConverter : JsonConverter
	{
		public static readonly OtherConditionConverter Singleton = new OtherConditionConverter();

		public override bool CanConvert(Type T) => typeof(OtherCondition).IsAssignableFrom(T);

		public override object ReadJson(JsonReader reader, Type T, object existingValue, JsonSerializer serializer)
		{
			JObject jo = JObject.Load(reader);
			string type = jo["type"].Value<string>();
			if (type == "Numerical")
				return jo.ToObject<NumericalCompare>();
			else if (type == "MultipleChoises")
				return jo.ToObject<MultipleChoises>();
			// Any other type string, including one that differs only in letter case, yields null
			// instead of an error.
			return null;
		}

		public override bool CanWrite => false;
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
			throw new NotSupportedException();
	}
}
