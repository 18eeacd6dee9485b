/*
 * Defines the JSON shape of a code response: JSON-LD context and id, the code and its stem and
 * simplified forms, and an optional string array for each named axis.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger
{
    public class CodeInfo
    {
        [JsonPropertyName("@context")] 
        public string context;
        [JsonPropertyName("@id")] 
        public string id;
        /// <summary>
        /// code and simplifiedCode are non-nullable; stemCode, stemId and simplifiedStemCode may be
        /// null when there is no stem.
        /// </summary>
        public string code { get; set; }
        public string? stemCode { get; set; }
        
        public string? stemId { get; set; }
        public string simplifiedCode { get; set; }
        public string? simplifiedStemCode { get; set; }
        
        /// <summary>
        /// Every axis array is nullable, so an absent axis can stay null instead of becoming an
        /// empty array. None has a renaming attribute, so each JSON name is the property name as
        /// spelled unless a naming policy changes it.
        /// </summary>
        public string[]? activityWhenInjured { get; set; }
        public string[]? alcoholUseInInjury { get; set; }
        public string[]? aspectsOfArmedConflict { get; set; }
        public string[]? aspectsOfAssaultAndMaltreatment { get; set; }
        public string[]? aspectsOfIntentionalSelfHarm { get; set; }
        public string[]? associatedWith { get; set; }
        public string[]? causality { get; set; }
        public string[]? chemicalAgent { get; set; }
        public string[]? contextOfAssaultAndMaltreatment { get; set; }
        public string[]? counterpart { get; set; }
        public string[]? course { get; set; }
        public string[]? diagnosisConfirmedBy { get; set; }
        public string[]? distribution { get; set; }
        public string[]? durationOfComa { get; set; }
        public string[]? extentOfBurnByBodySurface { get; set; }
        public string[]? extentOfFullThicknessBurnByBodySurface { get; set; }
        public string[]? fractureOpenOrClosed { get; set; }
        public string[]? fractureSubtype { get; set; }
        public string[]? genderOfPerpetrator { get; set; }
        public string[]? genomicAndChomosomalAnomaly { get; set; }
        public string[]? hasAction { get; set; }
        public string[]? hasCausingCondition { get; set; }
        public string[]? hasGCSEyeScore { get; set; }
        public string[]? hasGCSMotorScore { get; set; }
        public string[]? hasGCSVerbalScore { get; set; }
        public string[]? hasManifestation { get; set; }
        public string[]? hasMeans { get; set; }
        public string[]? hasPupilReactionScore { get; set; }
        public string[]? hasSeverity { get; set; }
        public string[]? hasAlternativeSeverity1 { get; set; }
        public string[]? hasAlternativeSeverity2 { get; set; }
        public string[]? hasTarget { get; set; }
        public string[]? histopathology { get; set; }
        public string[]? infectiousAgent { get; set; }
        public string[]? jointInvolvementInFracture { get; set; }
        public string[]? laterality { get; set; }
        public string[]? mechanismOfInjury { get; set; }
        public string[]? mechanismOfTransportInjuryWithoutCounterpart { get; set; }
        public string[]? medication { get; set; }
        public string[]? modeOfTransportOfTheInjuredPerson { get; set; }
        public string[]? objectOrSubstanceProducingInjury { get; set; }
        public string[]? occupationalDescriptor { get; set; }
        public string[]? outcomeOfFullThicknessBurn { get; set; }
        public string[]? perpetratorVictimRelationship { get; set; }
        public string[]? placeOfOccurrence { get; set; }
        public string[]? psychoactiveDrugUseInInjury { get; set; }
        public string[]? regional { get; set; }
        public string[]? relational { get; set; }
        public string[]? roleOfInjuredPersonInArmedConflict { get; set; }
        public string[]? roleOfTheInjuredPerson { get; set; }
        public string[]? serotype { get; set; }
        public string[]? specificAnatomy { get; set; }
        public string[]? sportsActivityDescriptor { get; set; }
        public string[]? temporalPatternAndOnset { get; set; }
        public string[]? timeInLife { get; set; }
        public string[]? transportEventDescriptor { get; set; }
        public string[]? typeOfArmedConflict { get; set; }
        public string[]? typeOfInjury { get; set; }
        public string[]? typeOfLegalIntervention { get; set; }
        /// <summary>
        /// The axes from here to the end take the same nullable string-array form as the ones
        /// above.
        /// </summary>
        public string[]? barrierOrFacilitator { get; set; }
        public string[]? capacity { get; set; }
        public string[]? performance { get; set; }
        public string[]? extentOrMagnitudeOfImpairment { get; set; }
        public string[]? natureOfChangeInBodyStructure { get; set; }
    }
}
