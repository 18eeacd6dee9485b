using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Rules;
using Newtonsoft.Json;

namespace DorisRuleEngine.Utils
{
    /// <summary>
    /// Serializer settings for the engine's data files, with the engine's own converters
    /// registered: the step-condition converters of MainSteps/CustomConverter.cs and the rule enum
    /// converters of Rules/RuleJsonConverters.cs.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// Value sets, add codes and certificates.
        /// </summary>
        public static readonly JsonSerializerSettings SettingsGlobal = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                ConditionConverter.Singleton,
                OtherConditionConverter.Singleton,
                CauseUnaryOperationConverter.Singleton,
                RuleTypeEnumConverter.Singleton,
                DurationCheckEnumConverter.Singleton,
                AdditionalConditionTypeEnumConverter.Singleton,
            },
        };

        /// <summary>
        /// Rule sets: the step instructions (MainSteps.json) and the rules (Rules.json).
        /// CauseUnaryOperationConverter is not registered here: its table holds only the
        /// step-condition names, while rules carry the CodEdit checks (AllP1, InLineA, ...) in
        /// additionalConditionCheckLeft/Right, which are then read by member name.
        /// </summary>
        public static readonly JsonSerializerSettings SettingsRS = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                ConditionConverter.Singleton,
                OtherConditionConverter.Singleton,
                RuleTypeEnumConverter.Singleton,
                DurationCheckEnumConverter.Singleton,
                AdditionalConditionTypeEnumConverter.Singleton,
            },
        };
    }
}
