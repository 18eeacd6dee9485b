/*
 * Newtonsoft.Json converters that pick concrete types and string forms when rule definitions are
 * read. ConditionConverter and OtherConditionConverter load each JSON object into a JObject, look
 * at one property to choose a concrete subclass, and then build that subclass with ToObject. Both
 * refuse to write, so output falls back to default serialization. CauseUnaryOperationConverter
 * maps CauseUnaryOperation values to and from their exact names in both directions and also
 * accepts the nullable form. None of the converters has instance fields, and each exposes a static
 * Singleton instance for reuse.
 */
using System;
using Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorisRuleEngine.MainSteps
{
    /// <summary>
    /// Reads any value whose type is StepRuleCondition or derives from it by choosing between the
    /// unary and the binary form.
    /// </summary>
    public class ConditionConverter : JsonConverter
    {
        public override bool CanConvert(Type T)
        {
            return typeof(StepRuleCondition).IsAssignableFrom(T);
        }

        public override object ReadJson(JsonReader reader, Type T, object existingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);

            // An operation property that holds a JSON array marks the unary form, as in
            // {"operation": [...]}. A string, a number or a missing operation all fall through to
            // BinaryRuleCondition.
            if (item["operation"] is JArray)
            {
                // ToObject without a serializer argument uses a default serializer, so the
                // settings of the serializer passed in are not applied to the nested object.
                return item.ToObject<UnaryRuleCondition>();
            }
            else
            {
                return item.ToObject<BinaryRuleCondition>();
            }
        }

        /// <summary>
        /// With CanWrite false, the serializer writes these objects in its own default way and
        /// never calls WriteJson, so the throwing body is not reached.
        /// </summary>
        public override bool CanWrite { get { return false; } }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException();

        /// <summary>
        /// The converter keeps no state, so this one instance can be shared by every caller.
        /// </summary>
        public static readonly ConditionConverter Singleton = new ConditionConverter();
    }

    /// <summary>
    /// Chooses the OtherCondition subclass from the string in the object's type property.
    /// </summary>
    public class OtherConditionConverter : JsonConverter
    {
        public override bool CanConvert(Type T)
        {
            return typeof(OtherCondition).IsAssignableFrom(T);
        }

        public override object ReadJson(JsonReader reader, Type T, object existingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);
            string type = item["type"].Value<string>();
            // Matching is exact and case-sensitive: "Numerical" gives NumericalCompare and
            // "MultipleChoises" gives MultipleChoises, spelled exactly as here.
            if(type == "Numerical")
            {
                return item.ToObject<NumericalCompare>();
            }
            else if (type == "MultipleChoises")
            {
                return item.ToObject<MultipleChoises>();
            }
            // Any other type string yields null rather than an error, so the target property ends
            // up null.
            return null;
        }

        /// <summary>
        /// As above, writing is left to default serialization.
        /// </summary>
        public override bool CanWrite { get { return false; } }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotImplementedException();

        public static readonly OtherConditionConverter Singleton = new OtherConditionConverter();
    }
    
    /// <summary>
    /// Translates CauseUnaryOperation values to and from strings equal to their names, so writing a
    /// value and reading it back gives the same value.
    /// </summary>
    internal class CauseUnaryOperationConverter : JsonConverter
    {
        /// <summary>
        /// Also claims the nullable form, which is why both methods handle JSON null.
        /// </summary>
        public override bool CanConvert(Type t) => t == typeof(CauseUnaryOperation) || t == typeof(CauseUnaryOperation?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            // A JSON null becomes null, which only a nullable target can hold.
            if (reader.TokenType == JsonToken.Null) return null;
            var value = serializer.Deserialize<string>(reader);
            // Each accepted string must match a name exactly, including case. A new
            // CauseUnaryOperation value needs a line here and a matching block in WriteJson, or
            // reading or writing it throws.
            if (value == "IsFirstField") return CauseUnaryOperation.IsFirstField;
            if (value == "IsLastField") return CauseUnaryOperation.IsLastField;
            if (value == "IsFirstConditionInTheField") return CauseUnaryOperation.IsFirstConditionInTheField;
            if (value == "IsLastConditionInTheField") return CauseUnaryOperation.IsLastConditionInTheField;
            if (value == "OneOfP1") return CauseUnaryOperation.OneOfP1;
            if (value == "OneOfP2") return CauseUnaryOperation.OneOfP2;
            if (value == "OneOfP1P2") return CauseUnaryOperation.OneOfP1P2;
            if (value == "AllOfP1") return CauseUnaryOperation.AllOfP1;
            if (value == "AllOfP2") return CauseUnaryOperation.AllOfP2;
            if (value == "AllOfP1P2") return CauseUnaryOperation.AllOfP1P2;
            if (value == "IsUCOD") return CauseUnaryOperation.IsUCOD;
            if (value == "IsNotUCOD") return CauseUnaryOperation.IsNotUCOD;
            if (value == "IsPotentialUCOD") return CauseUnaryOperation.IsPotentialUCOD;
            if (value == "IsNotPotentialUCOD") return CauseUnaryOperation.IsNotPotentialUCOD;
            if (value == "SameUCInOneOfTheSteps") return CauseUnaryOperation.SameUCInOneOfTheSteps;
            if (value == "NotSameUCInOneOfTheSteps") return CauseUnaryOperation.NotSameUCInOneOfTheSteps;
            if (value == "FirstColumn") return CauseUnaryOperation.FirstColumn;
            if (value == "NotFirstColumn") return CauseUnaryOperation.NotFirstColumn;
            if (value == "IsResidual") return CauseUnaryOperation.IsResidual;
            if (value == "IsOtherSpecified") return CauseUnaryOperation.IsOtherSpecified;
            if (value == "IsUnspecified") return CauseUnaryOperation.IsUnspecified;
            if (value == "HasDurationSet") return CauseUnaryOperation.HasDurationSet;
            if (value == "WithinDuration") return CauseUnaryOperation.WithinDuration;
            if (value == "AfterDuration") return CauseUnaryOperation.AfterDuration;
            if (value == "AgeInRange") return CauseUnaryOperation.AgeInRange;
            if (value == "AgeOutOfRange") return CauseUnaryOperation.AgeOutOfRange;
            if (value == "HasSubCode") return CauseUnaryOperation.HasSubCode;
            // Any string not listed above ends here, a lowercase "isucod" for example.
            throw new Exception("Cannot unmarshal type CauseUnaryOperation");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            // Null is written as JSON null before the cast below, because unboxing a null object
            // to a value type would throw.
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            // Each block writes the value's own name and returns at once, so exactly one string is
            // written.
            var value = (CauseUnaryOperation)untypedValue;
            if (value == CauseUnaryOperation.IsFirstField)
            {
                serializer.Serialize(writer, "IsFirstField");
                return;
            }
            if (value == CauseUnaryOperation.IsLastField)
            {
                serializer.Serialize(writer, "IsLastField");
                return;
            }
            if (value == CauseUnaryOperation.IsFirstConditionInTheField)
            {
                serializer.Serialize(writer, "IsFirstConditionInTheField");
                return;
            }
            if (value == CauseUnaryOperation.IsLastConditionInTheField)
            {
                serializer.Serialize(writer, "IsLastConditionInTheField");
                return;
            }
            if (value == CauseUnaryOperation.OneOfP1)
            {
                serializer.Serialize(writer, "OneOfP1");
                return;
            }
            if (value == CauseUnaryOperation.OneOfP2)
            {
                serializer.Serialize(writer, "OneOfP2");
                return;
            }
            if (value == CauseUnaryOperation.OneOfP1P2)
            {
                serializer.Serialize(writer, "OneOfP1P2");
                return;
            }
            if (value == CauseUnaryOperation.AllOfP1)
            {
                serializer.Serialize(writer, "AllOfP1");
                return;
            }
            if (value == CauseUnaryOperation.AllOfP2)
            {
                serializer.Serialize(writer, "AllOfP2");
                return;
            }
            if (value == CauseUnaryOperation.AllOfP1P2)
            {
                serializer.Serialize(writer, "AllOfP1P2");
                return;
            }
            if (value == CauseUnaryOperation.IsUCOD)
            {
                serializer.Serialize(writer, "IsUCOD");
                return;
            }
            if (value == CauseUnaryOperation.IsNotUCOD)
            {
                serializer.Serialize(writer, "IsNotUCOD");
                return;
            }
            if (value == CauseUnaryOperation.IsPotentialUCOD)
            {
                serializer.Serialize(writer, "IsPotentialUCOD");
                return;
            }
            if (value == CauseUnaryOperation.IsNotPotentialUCOD)
            {
                serializer.Serialize(writer, "IsNotPotentialUCOD");
                return;
            }
            if (value == CauseUnaryOperation.SameUCInOneOfTheSteps)
            {
                serializer.Serialize(writer, "SameUCInOneOfTheSteps");
                return;
            }
            if (value == CauseUnaryOperation.NotSameUCInOneOfTheSteps)
            {
                serializer.Serialize(writer, "NotSameUCInOneOfTheSteps");
                return;
            }
            if (value == CauseUnaryOperation.FirstColumn)
            {
                serializer.Serialize(writer, "FirstColumn");
                return;
            }
            if (value == CauseUnaryOperation.NotFirstColumn)
            {
                serializer.Serialize(writer, "NotFirstColumn");
                return;
            }
            if (value == CauseUnaryOperation.IsResidual)
            {
                serializer.Serialize(writer, "IsResidual");
                return;
            }
            if (value == CauseUnaryOperation.IsOtherSpecified)
            {
                serializer.Serialize(writer, "IsOtherSpecified");
                return;
            }
            if (value == CauseUnaryOperation.IsUnspecified)
            {
                serializer.Serialize(writer, "IsUnspecified");
                return;
            }
            if (value == CauseUnaryOperation.HasDurationSet)
            {
                serializer.Serialize(writer, "HasDurationSet");
                return;
            }
            if (value == CauseUnaryOperation.WithinDuration)
            {
                serializer.Serialize(writer, "WithinDuration");
                return;
            }
            if (value == CauseUnaryOperation.AfterDuration)
            {
                serializer.Serialize(writer, "AfterDuration");
                return;
            }
            if (value == CauseUnaryOperation.AgeInRange)
            {
                serializer.Serialize(writer, "AgeInRange");
                return;
            }
            if (value == CauseUnaryOperation.AgeOutOfRange)
            {
                serializer.Serialize(writer, "AgeOutOfRange");
                return;
            }
            if (value == CauseUnaryOperation.HasSubCode)
            {
                serializer.Serialize(writer, "HasSubCode");
                return;
            }
            // Reached only by a value that none of the blocks above lists.
            throw new Exception("Cannot marshal type TypeElement");
        }
        /// <summary>
        /// A shared instance with no state, like the Singleton fields of the two converters above.
        /// </summary>
        public static readonly CauseUnaryOperationConverter Singleton = new CauseUnaryOperationConverter();
    }
}
