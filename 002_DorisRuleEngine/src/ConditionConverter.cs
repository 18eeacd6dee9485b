/*
 * Newtonsoft converter that reads any RuleCondition. It builds UnaryRuleCondition when the
 * "operation" property is a JSON array and BinaryRuleCondition otherwise; it cannot write.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace DorisRuleEngine
{
	public class ConditionConverter : JsonConverter
    {
        public static readonly ConditionConverter Singleton = new ConditionConverter();

        public override bool CanConvert(Type T) => typeof(RuleCondition).IsAssignableFrom(T);

		public override object ReadJson(JsonReader reader, Type T, object existingValue, JsonSerializer serializer)
		{
			JObject jo = JObject.Load(reader);
			// A missing "operation" key gives null, which is not a JArray, so such objects become
			// BinaryRuleCondition.
			if (jo["operation"] is JArray)
				return jo.ToObject<UnaryRuleCondition>();
			return jo.ToObject<BinaryRuleCondition>();
		}

		public override bool CanWrite => false;
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
