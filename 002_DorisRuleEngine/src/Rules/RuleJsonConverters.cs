/*
 * Three Newtonsoft JSON converters translate rule enums to and from strings spelled exactly as
 * their member names: one for rule types, one for duration check operators and one for additional
 * condition types. Each accepts both the enum and its nullable form. Each turns JSON null into
 * null when reading and null into JSON null when writing. Each throws a plain Exception for any
 * string or value its switch does not list. Every converter also exposes a shared static instance
 * that can be reused wherever it is registered.
 */
namespace DorisRuleEngine.Rules;
using System;
using Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// The read and write switches list the same members under the same spellings, so a value written
/// by WriteJson reads back to itself. A member added to RuleTypeEnum needs a case in both switches,
/// or it fails in the direction that lacks one.
/// </summary>
internal class RuleTypeEnumConverter : JsonConverter
{
    /// <summary>
    /// Because the nullable type is accepted as well, a RuleTypeEnum? property can go through this
    /// converter, which is why ReadJson may return null.
    /// </summary>
    public override bool CanConvert(Type t) => t == typeof(RuleTypeEnum) || t == typeof(RuleTypeEnum?);

    /// <summary>
    /// Reads the token as a string and matches it with a case-sensitive switch. A lower-case
    /// "obviouscause", or a name with trailing spaces, is not recognized and reaches the throw
    /// below.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
    {
        // Checked before the string read, so a null token never reaches the switch or the
        // exception.
        if (reader.TokenType == JsonToken.Null) return null;
        var value = serializer.Deserialize<string>(reader);
        switch (value)
        {
            // Each case string is the member's own name. The suffixes on the later names are part
            // of the spelling and must match exactly.
            case "RejectedSequences":
                return RuleTypeEnum.RejectedSequences;
            case "ObviousCause":
                return RuleTypeEnum.ObviousCause;
            case "ObviousCauseMaybe":
                return RuleTypeEnum.ObviousCauseMaybe;
            case "LinkagesWithMentionOf":
                return RuleTypeEnum.LinkagesWithMentionOf;
            case "LinkagesWhenReportedAsTheCauseOf":
                return RuleTypeEnum.LinkagesWhenReportedAsTheCauseOf;
            case "IllDefinedConditions":
                return RuleTypeEnum.IllDefinedConditions;
            case "ConditionsUnlikelyToCauseDeath":
                return RuleTypeEnum.ConditionsUnlikelyToCauseDeath;
            case "ReactionToTreatmentCausedByTreatment":
                return RuleTypeEnum.ReactionToTreatmentCausedByTreatment;
            case "NotToBeUsedForTheUnderlyingCauseOfDeath":
                return RuleTypeEnum.NotToBeUsedForTheUnderlyingCauseOfDeath;
            case "NotToBeUsedForTheUnderlyingCauseOfDeathIfSpecificConditionsApply":
                return RuleTypeEnum.NotToBeUsedForTheUnderlyingCauseOfDeathIfSpecificConditionsApply;
            case "Specificity":
                return RuleTypeEnum.Specificity;
            case "LinkagesWithMentionOfM2":
                return RuleTypeEnum.LinkagesWithMentionOfM2;
            case "LinkagesWhenReportedAsTheCauseOfM2":
                return RuleTypeEnum.LinkagesWhenReportedAsTheCauseOfM2;
            case "LinkagesWhenReportedAsTheOriginatedAntecedentCauseOf":
                return RuleTypeEnum.LinkagesWhenReportedAsTheOriginatedAntecedentCauseOf;
            case "Sequelae":
                return RuleTypeEnum.Sequelae;
            case "InjuryOrPoisoningAreReportedWithoutAnExternalCause":
                return RuleTypeEnum.InjuryOrPoisoningAreReportedWithoutAnExternalCause;
            case "MaternalConditionsAffectingTheFetusOrNewborn":
                return RuleTypeEnum.MaternalConditionsAffectingTheFetusOrNewborn;
            case "NotToBeUsedForTheUnderlyingCauseOfDeathInjury":
                return RuleTypeEnum.NotToBeUsedForTheUnderlyingCauseOfDeathInjury;
            case "MultipleCauseCoding":
                return RuleTypeEnum.MultipleCauseCoding;
            case "BackendRule":
                return RuleTypeEnum.BackendRule;
            case "M4Instructions":
                return RuleTypeEnum.M4Instructions;
            case "M4TUCInstructions":
                return RuleTypeEnum.M4TUCInstructions;
            case "CodEdit":
                return RuleTypeEnum.CodEdit;
            case "InitialCheck":
                return RuleTypeEnum.InitialCheck;
        }
        // Reached for any unlisted or misspelled string, including an empty one. The message does
        // not include the text that failed.
        throw new Exception("Cannot unmarshal type RuleTypeEnum");
    }

    /// <summary>
    /// Writes a null value as JSON null and each listed member as its name string, so the output is
    /// text rather than the enum's numeric value.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
    {
        if (untypedValue == null)
        {
            serializer.Serialize(writer, null);
            return;
        }
        // The non-null value is unboxed to RuleTypeEnum before the switch chooses its spelling.
        var value = (RuleTypeEnum)untypedValue;
        switch (value)
        {
            case RuleTypeEnum.RejectedSequences:
                serializer.Serialize(writer, "RejectedSequences");
                return;
            case RuleTypeEnum.ObviousCause:
                serializer.Serialize(writer, "ObviousCause");
                return;
            case RuleTypeEnum.ObviousCauseMaybe:
                serializer.Serialize(writer, "ObviousCauseMaybe");
                return;
            case RuleTypeEnum.LinkagesWithMentionOf:
                serializer.Serialize(writer, "LinkagesWithMentionOf");
                return;
            case RuleTypeEnum.LinkagesWhenReportedAsTheCauseOf:
                serializer.Serialize(writer, "LinkagesWhenReportedAsTheCauseOf");
                return;
            case RuleTypeEnum.IllDefinedConditions:
                serializer.Serialize(writer, "IllDefinedConditions");
                return;
            case RuleTypeEnum.ConditionsUnlikelyToCauseDeath:
                serializer.Serialize(writer, "ConditionsUnlikelyToCauseDeath");
                return;
            case RuleTypeEnum.ReactionToTreatmentCausedByTreatment:
                serializer.Serialize(writer, "ReactionToTreatmentCausedByTreatment");
                return;
            case RuleTypeEnum.NotToBeUsedForTheUnderlyingCauseOfDeath:
                serializer.Serialize(writer, "NotToBeUsedForTheUnderlyingCauseOfDeath");
                return;
            case RuleTypeEnum.NotToBeUsedForTheUnderlyingCauseOfDeathIfSpecificConditionsApply:
                serializer.Serialize(writer, "NotToBeUsedForTheUnderlyingCauseOfDeathIfSpecificConditionsApply");
                return;
            case RuleTypeEnum.Specificity:
                serializer.Serialize(writer, "Specificity");
                return;
            case RuleTypeEnum.LinkagesWithMentionOfM2:
                serializer.Serialize(writer, "LinkagesWithMentionOfM2");
                return;
            case RuleTypeEnum.LinkagesWhenReportedAsTheCauseOfM2:
                serializer.Serialize(writer, "LinkagesWhenReportedAsTheCauseOfM2");
                return;
            case RuleTypeEnum.LinkagesWhenReportedAsTheOriginatedAntecedentCauseOf:
                serializer.Serialize(writer, "LinkagesWhenReportedAsTheOriginatedAntecedentCauseOf");
                return;
            case RuleTypeEnum.Sequelae:
                serializer.Serialize(writer, "Sequelae");
                return;
            case RuleTypeEnum.InjuryOrPoisoningAreReportedWithoutAnExternalCause:
                serializer.Serialize(writer, "InjuryOrPoisoningAreReportedWithoutAnExternalCause");
                return;
            case RuleTypeEnum.MaternalConditionsAffectingTheFetusOrNewborn:
                serializer.Serialize(writer, "MaternalConditionsAffectingTheFetusOrNewborn");
                return;
            case RuleTypeEnum.NotToBeUsedForTheUnderlyingCauseOfDeathInjury:
                serializer.Serialize(writer, "NotToBeUsedForTheUnderlyingCauseOfDeathInjury");
                return;
            case RuleTypeEnum.MultipleCauseCoding:
                serializer.Serialize(writer, "MultipleCauseCoding");
                return;
            case RuleTypeEnum.BackendRule:
                serializer.Serialize(writer, "BackendRule");
                return;
            case RuleTypeEnum.M4Instructions:
                serializer.Serialize(writer, "M4Instructions");
                return;
            case RuleTypeEnum.M4TUCInstructions:
                serializer.Serialize(writer, "M4TUCInstructions");
                return;
            case RuleTypeEnum.CodEdit:
                serializer.Serialize(writer, "CodEdit");
                return;
            case RuleTypeEnum.InitialCheck:
                serializer.Serialize(writer, "InitialCheck");
                return;
        }
        // Reached for a value with no case, such as an integer cast to RuleTypeEnum that names no
        // member, so such a value cannot be serialized.
        throw new Exception("Cannot marshal type RuleTypeEnum");
    }
    /// <summary>
    /// The converter holds no fields, so reusing this one instance across serializers carries no
    /// state between calls.
    /// </summary>
    public static readonly RuleTypeEnumConverter Singleton = new RuleTypeEnumConverter();
}

/// <summary>
/// Converts DurationCheckEnum by name in the same way, for the sixteen operators listed in both
/// switches.
/// </summary>
internal class DurationCheckEnumConverter : JsonConverter
{
    /// <summary>
    /// Accepting the nullable form lets an optional operator property, such as one declared as
    /// DurationCheckEnum?, be read as null.
    /// </summary>
    public override bool CanConvert(Type t) => t == typeof(DurationCheckEnum) || t == typeof(DurationCheckEnum?);

    /// <summary>
    /// Matching is exact and case-sensitive, so a camel-case "lessThan" does not map to LessThan
    /// and throws below.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null) return null;
        var value = serializer.Deserialize<string>(reader);
        switch (value)
        {
            // NotSet is a real value here, distinct from a JSON null, which returns null above.
            // RuleDuration.IsEmpty treats the two the same.
            case "NotSet":
                return DurationCheckEnum.NotSet;
            case "LessThan":
                return DurationCheckEnum.LessThan;
            case "LessThanOrEqualTo":
                return DurationCheckEnum.LessThanOrEqualTo;
            // Each OrMissing form is matched as its own whole string and maps to its own member,
            // so every variant needs a separate case in both switches.
            case "LessThanOrMissing":
                return DurationCheckEnum.LessThanOrMissing;
            case "LessThanOrEqualToOrMissing":
                return DurationCheckEnum.LessThanOrEqualToOrMissing;
            case "GreaterThan":
                return DurationCheckEnum.GreaterThan;
            case "GreaterThanOrEqualTo":
                return DurationCheckEnum.GreaterThanOrEqualTo;
            case "GreaterThanOrMissing":
                return DurationCheckEnum.GreaterThanOrMissing;
            case "GreaterThanOrEqualToOrMissing":
                return DurationCheckEnum.GreaterThanOrEqualToOrMissing;
            case "EqualTo":
                return DurationCheckEnum.EqualTo;
            case "EqualToOrMissing":
                return DurationCheckEnum.EqualToOrMissing;
            // InBetween and its variants are matched by name only. Nothing here checks that a
            // right-hand boundary accompanies them.
            case "InBetween":
                return DurationCheckEnum.InBetween;
            case "InBetweenOrMissing":
                return DurationCheckEnum.InBetweenOrMissing;
            case "NotInBetween":
                return DurationCheckEnum.NotInBetween;
            case "NotInBetweenOrMissing":
                return DurationCheckEnum.NotInBetweenOrMissing;
            case "IsMissing":
                return DurationCheckEnum.IsMissing;
        }
        // Any other text, including an empty string, ends here with an exception that does not
        // name the text.
        throw new Exception("Cannot unmarshal type DurationCheckEnum");
    }

    /// <summary>
    /// Mirrors ReadJson: null becomes JSON null, and each listed member becomes its name string.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
    {
        if (untypedValue == null)
        {
            serializer.Serialize(writer, null);
            return;
        }
        // The non-null value is unboxed to DurationCheckEnum before its spelling is chosen.
        var value = (DurationCheckEnum)untypedValue;
        switch (value)
        {
            case DurationCheckEnum.NotSet:
                serializer.Serialize(writer, "NotSet");
                return;
            case DurationCheckEnum.LessThan:
                serializer.Serialize(writer, "LessThan");
                return;
            case DurationCheckEnum.LessThanOrEqualTo:
                serializer.Serialize(writer, "LessThanOrEqualTo");
                return;
            case DurationCheckEnum.LessThanOrMissing:
                serializer.Serialize(writer, "LessThanOrMissing");
                return;
            case DurationCheckEnum.LessThanOrEqualToOrMissing:
                serializer.Serialize(writer, "LessThanOrEqualToOrMissing");
                return;
            case DurationCheckEnum.GreaterThan:
                serializer.Serialize(writer, "GreaterThan");
                return;
            case DurationCheckEnum.GreaterThanOrEqualTo:
                serializer.Serialize(writer, "GreaterThanOrEqualTo");
                return;
            case DurationCheckEnum.GreaterThanOrMissing:
                serializer.Serialize(writer, "GreaterThanOrMissing");
                return;
            case DurationCheckEnum.GreaterThanOrEqualToOrMissing:
                serializer.Serialize(writer, "GreaterThanOrEqualToOrMissing");
                return;
            case DurationCheckEnum.EqualTo:
                serializer.Serialize(writer, "EqualTo");
                return;
            case DurationCheckEnum.EqualToOrMissing:
                serializer.Serialize(writer, "EqualToOrMissing");
                return;
            case DurationCheckEnum.InBetween:
                serializer.Serialize(writer, "InBetween");
                return;
            case DurationCheckEnum.InBetweenOrMissing:
                serializer.Serialize(writer, "InBetweenOrMissing");
                return;
            case DurationCheckEnum.NotInBetween:
                serializer.Serialize(writer, "NotInBetween");
                return;
            case DurationCheckEnum.NotInBetweenOrMissing:
                serializer.Serialize(writer, "NotInBetweenOrMissing");
                return;
            case DurationCheckEnum.IsMissing:
                serializer.Serialize(writer, "IsMissing");
                return;
        }
        // An unlisted value throws instead of being written, so output stays limited to strings
        // that ReadJson accepts.
        throw new Exception("Cannot marshal type DurationCheckEnum");
    }
    /// <summary>
    /// Shared instance with no state, reusable across serializers.
    /// </summary>
    public static readonly DurationCheckEnumConverter Singleton = new DurationCheckEnumConverter();
}

/// <summary>
/// Converts AdditionalConditionTypeEnum by name for the fifteen members listed, with the same null
/// handling and the same failure on unknown input as the other two converters.
/// </summary>
internal class AdditionalConditionTypeEnumConverter : JsonConverter
{
    /// <summary>
    /// Accepting the nullable form lets an optional condition type be read back as null.
    /// </summary>
    public override bool CanConvert(Type t) => t == typeof(AdditionalConditionTypeEnum) || t == typeof(AdditionalConditionTypeEnum?);

    /// <summary>
    /// Matching is case-sensitive and exact again, so "duetoassequence" throws even though
    /// DueToAsSequence exists.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
    {
        // A JSON null returns here without reaching the switch, so it stays distinct from the
        // NotSet string.
        if (reader.TokenType == JsonToken.Null) return null;
        var value = serializer.Deserialize<string>(reader);
        switch (value)
        {
            case "NotSet":
                return AdditionalConditionTypeEnum.NotSet;
            case "DueTo":
                return AdditionalConditionTypeEnum.DueTo;
            case "CausedBy":
                return AdditionalConditionTypeEnum.CausedBy;
            case "WithMentionOf":
                return AdditionalConditionTypeEnum.WithMentionOf;
            // The negated names are separate strings for separate members. Nothing is derived by
            // stripping the Not prefix, so each needs its own case.
            case "NotDueTo":
                return AdditionalConditionTypeEnum.NotDueTo;
            case "NotCausedBy":
                return AdditionalConditionTypeEnum.NotCausedBy;
            case "WithoutMentionOf":
                return AdditionalConditionTypeEnum.WithoutMentionOf;
            case "OnTheSameLine":
                return AdditionalConditionTypeEnum.OnTheSameLine;
            case "NotOnTheSameLine":
                return AdditionalConditionTypeEnum.NotOnTheSameLine;
            case "OnTheSameLineNearEachOther":
                return AdditionalConditionTypeEnum.OnTheSameLineNearEachOther;
            case "NotOnTheSameLineNearEachOther":
                return AdditionalConditionTypeEnum.NotOnTheSameLineNearEachOther;
            // The AsSequence names map to members separate from DueTo and CausedBy. Dropping the
            // suffix in JSON selects the other member.
            case "DueToAsSequence":
                return AdditionalConditionTypeEnum.DueToAsSequence;
            case "CausedByAsSequence":
                return AdditionalConditionTypeEnum.CausedByAsSequence;
            case "NotDueToAsSequence":
                return AdditionalConditionTypeEnum.NotDueToAsSequence;
            case "NotCausedByAsSequence":
                return AdditionalConditionTypeEnum.NotCausedByAsSequence;
        }
        // Any other text, including an empty string, ends here, and the message does not name the
        // text.
        throw new Exception("Cannot unmarshal type AdditionalConditionTypeEnum");
    }

    /// <summary>
    /// Mirrors ReadJson: null becomes JSON null, and each listed member becomes its name.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
    {
        if (untypedValue == null)
        {
            serializer.Serialize(writer, null);
            return;
        }
        // The non-null value is unboxed to AdditionalConditionTypeEnum before the switch.
        var value = (AdditionalConditionTypeEnum)untypedValue;
        switch (value)
        {
            case AdditionalConditionTypeEnum.NotSet:
                serializer.Serialize(writer, "NotSet");
                return;
            case AdditionalConditionTypeEnum.DueTo:
                serializer.Serialize(writer, "DueTo");
                return;
            case AdditionalConditionTypeEnum.CausedBy:
                serializer.Serialize(writer, "CausedBy");
                return;
            case AdditionalConditionTypeEnum.WithMentionOf:
                serializer.Serialize(writer, "WithMentionOf");
                return;
            case AdditionalConditionTypeEnum.NotDueTo:
                serializer.Serialize(writer, "NotDueTo");
                return;
            case AdditionalConditionTypeEnum.NotCausedBy:
                serializer.Serialize(writer, "NotCausedBy");
                return;
            case AdditionalConditionTypeEnum.WithoutMentionOf:
                serializer.Serialize(writer, "WithoutMentionOf");
                return;
            case AdditionalConditionTypeEnum.OnTheSameLine:
                serializer.Serialize(writer, "OnTheSameLine");
                return;
            case AdditionalConditionTypeEnum.NotOnTheSameLine:
                serializer.Serialize(writer, "NotOnTheSameLine");
                return;
            case AdditionalConditionTypeEnum.OnTheSameLineNearEachOther:
                serializer.Serialize(writer, "OnTheSameLineNearEachOther");
                return;
            case AdditionalConditionTypeEnum.NotOnTheSameLineNearEachOther:
                serializer.Serialize(writer, "NotOnTheSameLineNearEachOther");
                return;
            case AdditionalConditionTypeEnum.DueToAsSequence:
                serializer.Serialize(writer, "DueToAsSequence");
                return;
            case AdditionalConditionTypeEnum.CausedByAsSequence:
                serializer.Serialize(writer, "CausedByAsSequence");
                return;
            case AdditionalConditionTypeEnum.NotDueToAsSequence:
                serializer.Serialize(writer, "NotDueToAsSequence");
                return;
            case AdditionalConditionTypeEnum.NotCausedByAsSequence:
                serializer.Serialize(writer, "NotCausedByAsSequence");
                return;
        }
        // An unlisted value throws instead of being written, so output stays limited to strings
        // ReadJson accepts.
        throw new Exception("Cannot marshal type AdditionalConditionTypeEnum");
    }
    /// <summary>
    /// Shared instance with no state, reusable wherever the converter is registered.
    /// </summary>
    public static readonly AdditionalConditionTypeEnumConverter Singleton = new AdditionalConditionTypeEnumConverter();
}
