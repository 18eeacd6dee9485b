/*
 * Holds a death certificate as a flat record of strings, one property per CSV column, and converts
 * it to and from the structured DeathCertificateStandard the engine works on. FromCSV reads one
 * row by header name and puts every column that is not a property (chosen by GetCSVHeaders) into
 * ExtraFields. FromDeathCertificateFlat parses the strings into typed sections and appends a
 * warning for each non-blank value it cannot parse; ToDeathCertificateFlat goes the other way and
 * joins the several conditions of a line with commas. After processing, the Update methods copy
 * computed results, selected report entries and processed lines back onto the flat record.
 * WriteHeaderCSV and then WriteRowCSV or WriteRowCSVNew emit the properties in the order
 * GetProperties returns, followed by the extra columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using DorisRuleEngine.Engine;
using DorisRuleEngine.Utils;
using Expressions.DurationNS;
using Newtonsoft.Json;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    /// <summary>
    /// Every value is kept as the raw string from the file; conversion to numbers, booleans and
    /// enums happens only in FromDeathCertificateFlat, and the reverse formatting only in
    /// ToDeathCertificateFlat and the Update methods.
    /// </summary>
    [Serializable]
    public class DeathCertificateFlat
    {
        /// <summary>
        /// Returns property name to string value for each public instance property that has no
        /// Ignore attribute, except ExtraFields, ordered by its Index value, followed by the
        /// ExtraFields entries. Null property values come out as empty strings.
        /// </summary>
        public Dictionary<string, string> GetAllFields()
        {
            var result = new Dictionary<string, string>();

            // Get all properties, ordered by their IndexAttribute
            var properties = typeof(DeathCertificateFlat)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<IgnoreAttribute>() == null) // skip ignored
                .Where(p => p.Name != nameof(ExtraFields))
                .Select(p =>
                {
                    // The Index value is read from the attribute's constructor data rather than
                    // from an attribute instance; the first constructor argument is taken as the
                    // position.
                    var attr = p.GetCustomAttributesData()
                                .FirstOrDefault(a => a.AttributeType == typeof(IndexAttribute));
                    // A property with no Index attribute sorts after all indexed ones. OrderBy is
                    // stable, so properties with the same Index, such as the two at 55, keep the
                    // order GetProperties gave them.
                    int order = int.MaxValue;
                    if (attr != null && attr.ConstructorArguments.Count > 0)
                    {
                        var arg = attr.ConstructorArguments[0];
                        // Only an int argument is used as the position; any other argument type
                        // leaves the property at the end.
                        if (arg.ArgumentType == typeof(int))
                        {
                            order = (int)arg.Value;
                        }
                    }
                    return new { Property = p, Index = order };
                })
                .OrderBy(p => p.Index)
                .Select(p => p.Property)
                .ToList();

            // Add core + extra fields
            foreach (var prop in properties)
            {
                // ToString is applied to whatever the property holds, and a null value becomes an
                // empty string, so no entry in the result is null from this loop.
                var value = prop.GetValue(this)?.ToString() ?? string.Empty;
                // The dictionary key is the property name itself, so the extra-field loop below
                // can detect clashes with it.
                result[prop.Name] = value;
            }

            // Extra fields are added after all properties, so a clash is always detected against a
            // property name that is already present.
            if (ExtraFields != null)
            {
                foreach (var kvp in ExtraFields)
                {
                    // When an extra key equals a name already in the result, one underscore is
                    // appended: an extra column "Sex" is stored as "Sex_" and the property value
                    // under "Sex" is kept.
                    var key = result.ContainsKey(kvp.Key) ? kvp.Key + "_" : kvp.Key;
                    // Values from ExtraFields are copied as they are, so they can be null, unlike
                    // the property values above.
                    result[key] = kvp.Value;
                }
            }

            // The result reflects the record at the moment of the call; later changes to the
            // properties are not seen.
            return result;
        }

        /// <summary>
        /// Selects the header names of the current CSV that do not match a property name of this
        /// class, plus "Validate", and drops empty headers. For headers CertificateKey, Sex, Region
        /// and an empty name, the result is just Region. The list is what FromCSV turns into
        /// ExtraFields and what the header and row writers append after the properties.
        /// csv.HeaderRecord must already be filled, so the header has to have been read before this
        /// call.
        /// </summary>
        public static List<string> GetCSVHeaders(CsvReader csv)
        {
            // The property-name comparison is case-sensitive: a column "sex" is treated as an
            // extra column, not as Sex.
            var headers = csv.HeaderRecord
                .Where(h => !typeof(DeathCertificateFlat).GetProperties().Select(x => x.Name).Contains(h) || h == "Validate")
                .Where(x => x != "")
                .ToList();
            // The order of the returned names follows the order of the columns in the file.
            return headers;
        }


        /// <summary>
        /// Index values set the order used by GetAllFields; FromCSV reads columns by header name
        /// instead, and the CSV writers follow GetProperties order.
        /// </summary>
        [Index(0)]
        public string? CertificateKey { get; set; }
        [Index(1)]
        public string? ICDVersion { get; set; }
        [Index(2)]
        public string? ICDMinorVersion { get; set; }

        

        /// <summary>
        /// Parsed by AdministrativeData.ParseSex in FromDeathCertificateFlat; a non-blank value
        /// that does not parse adds a warning there.
        /// </summary>
        [Index(3)]
        public string? Sex { get; set; }
        [Index(4)]
        public string? DateBirth { get; set; }
        [Index(5)]
        public string? DateDeath { get; set; }
        /// <summary>
        /// FromCSV passes the raw column through AdministrativeData.ParseAge before storing it
        /// here, so this may differ from the text in the file.
        /// </summary>
        [Index(6)]
        public string? EstimatedAge { get; set; }

        /// <summary>
        /// The Code, URI, Text and Interval columns for letters A to E are the five Part 1 lines,
        /// mapped to Part1 positions 0 to 4 by the converters. Each column may hold several
        /// comma-separated values, one per condition of that line.
        /// </summary>
        [Index(7)]
        public string? CauseOfDeathCodeA { get; set; }
        [Index(8)]
        public string? CauseOfDeathURIA { get; set; }    
        [Index(9)]
        public string? CauseOfDeathTextA { get; set; }
        [Index(10)]
        public string? IntervalA { get; set; }
        [Index(11)]
        public string? CauseOfDeathCodeB { get; set; }
        [Index(12)]
        public string? CauseOfDeathURIB { get; set; }    
        [Index(13)]
        public string? CauseOfDeathTextB { get; set; }
        [Index(14)]
        public string? IntervalB { get; set; }
        [Index(15)]
        public string? CauseOfDeathCodeC { get; set; }
        [Index(16)]
        public string? CauseOfDeathURIC { get; set; }    
        [Index(17)]
        public string? CauseOfDeathTextC { get; set; }
        [Index(18)]
        public string? IntervalC { get; set; }
        [Index(19)]
        public string? CauseOfDeathCodeD { get; set; }
        [Index(20)]
        public string? CauseOfDeathURID { get; set; }    
        [Index(21)]
        public string? CauseOfDeathTextD { get; set; }
        [Index(22)]
        public string? IntervalD { get; set; }
        [Index(23)]
        public string? CauseOfDeathCodeE { get; set; }
        [Index(24)]
        public string? CauseOfDeathURIE { get; set; }    
        [Index(25)]
        public string? CauseOfDeathTextE { get; set; }
        [Index(26)]
        public string? IntervalE { get; set; }

        /// <summary>
        /// Part 2 has no Interval column; ToDeathCertificateFlat merges each condition's interval
        /// into these three values through Duration.GetConditionWithDuration.
        /// </summary>
        [Index(27)]
        public string? CauseOfDeathCodePart2 { get; set; }
        [Index(28)]
        public string? CauseOfDeathURIPart2 { get; set; } 
        [Index(29)]
        public string? CauseOfDeathTextPart2 { get; set; }




        /// <summary>
        /// SurgeryWasPerformed is parsed as an integer in FromDeathCertificateFlat and gets a
        /// warning when non-blank and unparseable; date and reason are copied as text.
        /// </summary>
        [Index(30)]
        public string? SurgeryWasPerformed { get; set; }
        [Index(31)]
        public string? SurgeryDate { get; set; }
        [Index(32)]
        public string? SurgeryReason { get; set; }
        

        

        /// <summary>
        /// Both autopsy columns are parsed as integers, each with its own warning for a non-blank
        /// value that does not parse.
        /// </summary>
        [Index(33)]
        public string? AutopsyWasRequested { get; set; }
        [Index(34)]
        public string? AutopsyFindings { get; set; }


        /// <summary>
        /// MannerOfDeath and its place-of-occurrence column are parsed as integers with warnings;
        /// the date and description stay text.
        /// </summary>
        [Index(35)]
        public string? MannerOfDeath { get; set; }
        [Index(36)]
        public string? MannerOfDeathDateOfExternalCauseOrPoisoning { get; set; }
        [Index(37)]
        public string? MannerOfDeathDescriptionExternalCause { get; set; }
        [Index(38)]
        public string? MannerOfDeathPlaceOfOccuranceExternalCause { get; set; }

        /// <summary>
        /// Of the fetal or infant columns, only MultiplePregnancy and Stillborn produce a warning
        /// when unparseable; DeathWithin24h, BirthWeight, PregnancyWeeks and AgeMother are parsed
        /// without any report, and PerinatalDescription stays text.
        /// </summary>
        [Index(39)]
        public string? FetalOrInfantDeathMultiplePregnancy { get; set; }
        [Index(40)]
        public string? FetalOrInfantDeathStillborn { get; set; }
        [Index(41)]
        public string? FetalOrInfantDeathDeathWithin24h { get; set; }
        [Index(42)]
        public string? FetalOrInfantDeathBirthWeight { get; set; }
        [Index(43)]
        public string? FetalOrInfantDeathPregnancyWeeks { get; set; }
        [Index(44)]
        public string? FetalOrInfantDeathAgeMother { get; set; }
        [Index(45)]
        public string? FetalOrInfantDeathPerinatalDescription { get; set; }

        /// <summary>
        /// All three maternal-death columns are parsed as integers, each with a warning for a
        /// non-blank value that does not parse.
        /// </summary>
        [Index(46)]
        public string? MaternalDeathWasPregnant { get; set; }
        [Index(47)]
        public string? MaternalDeathTimeFromPregnancy { get; set; }
        [Index(48)]
        public string? MaternalDeathPregnancyContribute { get; set; }

        /// <summary>
        /// The stated underlying cause; FromDeathCertificateFlat puts it into UCStated, separate
        /// from the computed result further down.
        /// </summary>
        [Index(49)]
        public string? UnderlyingCauseOfDeath { get; set; }
        [Index(50)]
        public string? UnderlyingCauseOfDeathURI { get; set; }

        /// <summary>
        /// Written from the bool UCComputed.Reject through ToString, giving "True" or "False", and
        /// read back with Utils.ParseBool.
        /// </summary>
        [Index(51)]
        public string Reject { get; set; }
        /// <summary>
        /// Left out of JSON, out of CsvHelper automatic mapping and out of GetAllFields, but
        /// WriteHeaderCSV and the row writers skip only ExtraFields, so a Validate column is still
        /// written. GetCSVHeaders also keeps a "Validate" header as an extra column.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string Validate { get; set; }
        /// <summary>
        /// Report, Errors and Warnings mirror UCComputed; FromDeathCertificateFlat may append
        /// further warning lines for unparseable values.
        /// </summary>
        [Index(52)]
        public string? Report { get; set; }
        [Index(53)]
        public string? Errors { get; set; }
        [Index(54)]
        public string? Warnings { get; set; }

        /// <summary>
        /// Code and URI of UCComputed.UC, set by UpdateComputedDorisValues and
        /// ToDeathCertificateFlat.
        /// </summary>
        [Index(55)]
        public string? UnderlyingCauseOfDeathComputed { get; set; } 
        /// <summary>
        /// Shares Index 55 with the previous property; GetAllFields keeps the two in the order
        /// GetProperties lists them.
        /// </summary>
        [Index(55)]
        public string? UnderlyingCauseOfDeathComputedURI { get; set; }
        /// <summary>
        /// Code and URI of UCComputed.UCComplete.
        /// </summary>
        [Index(57)]
        public string? ClusterUnderlyingCauseOfDeathComputed { get; set; }
        [Index(58)]
        public string? ClusterUnderlyingCauseOfDeathComputedURI { get; set; }
        
        /// <summary>
        /// Copied from UCComputed.Timestamp by UpdateComputedDorisValues; ToDeathCertificateFlat
        /// does not set it.
        /// </summary>
        [Index(59)]
        public string Timestamp { get; set; }


        /// <summary>
        /// Filled by UpdateProcessedPart1andPart2 from the first Line in
        /// ExtraFields["ProcessedPart1"]. Each value joins that line's conditions with commas.
        /// FromDeathCertificateFlat reads it back either into Part1 or into ExtraFields, depending
        /// on its flags.
        /// </summary>
        [Index(60)]
        public string? ProcessedCauseOfDeathCodeA { get; set; }
        [Index(61)]
        public string? ProcessedCauseOfDeathURIA { get; set; }    
        [Index(62)]
        public string? ProcessedCauseOfDeathTextA { get; set; }
        [Index(63)]
        public string? ProcessedCauseOfDeathEntityTitleA { get; set; }

        /// <summary>
        /// AutoCodingMessage and MatchLevel exist only on ExtendedCondition, so they are filled
        /// only when the processed conditions are of that type.
        /// </summary>
        [Index(64)]
        public string? ProcessedCauseOfDeathAutoCodingMessageA { get; set; }
        [Index(65)]
        public string? ProcessedCauseOfDeathMatchLevelA { get; set; }

        /// <summary>
        /// Letter B is the second processed line; letters C, D and E follow with positions 2, 3 and
        /// 4.
        /// </summary>
        [Index(66)]
        public string? ProcessedCauseOfDeathCodeB { get; set; }
        [Index(67)]
        public string? ProcessedCauseOfDeathURIB { get; set; }    
        [Index(68)]
        public string? ProcessedCauseOfDeathTextB { get; set; }
        [Index(69)]
        public string? ProcessedCauseOfDeathEntityTitleB { get; set; }

        [Index(70)]
        public string? ProcessedCauseOfDeathAutoCodingMessageB { get; set; }
        [Index(71)]
        public string? ProcessedCauseOfDeathMatchLevelB { get; set; }

        [Index(72)]
        public string? ProcessedCauseOfDeathCodeC { get; set; }
        [Index(73)]
        public string? ProcessedCauseOfDeathURIC { get; set; }    
        [Index(74)]
        public string? ProcessedCauseOfDeathTextC { get; set; }
        [Index(75)]
        public string? ProcessedCauseOfDeathEntityTitleC { get; set; }

        [Index(76)]
        public string? ProcessedCauseOfDeathAutoCodingMessageC { get; set; }
        [Index(77)]
        public string? ProcessedCauseOfDeathMatchLevelC { get; set; }

        [Index(78)]
        public string? ProcessedCauseOfDeathCodeD { get; set; }
        [Index(79)]
        public string? ProcessedCauseOfDeathURID { get; set; }    
        [Index(80)]
        public string? ProcessedCauseOfDeathTextD { get; set; }
        [Index(81)]
        public string? ProcessedCauseOfDeathEntityTitleD { get; set; }

        [Index(82)]
        public string? ProcessedCauseOfDeathAutoCodingMessageD { get; set; }
        [Index(83)]
        public string? ProcessedCauseOfDeathMatchLevelD { get; set; }

        [Index(84)]
        public string? ProcessedCauseOfDeathCodeE { get; set; }
        [Index(85)]
        public string? ProcessedCauseOfDeathURIE { get; set; }    
        [Index(86)]
        public string? ProcessedCauseOfDeathTextE { get; set; }
        [Index(87)]
        public string? ProcessedCauseOfDeathEntityTitleE { get; set; }

        [Index(88)]
        public string? ProcessedCauseOfDeathAutoCodingMessageE { get; set; }
        [Index(89)]
        public string? ProcessedCauseOfDeathMatchLevelE { get; set; }

        /// <summary>
        /// Processed Part 2: code, URI and text carry merged durations, while the message, match
        /// level and title do not.
        /// </summary>
        [Index(90)]
        public string? ProcessedCauseOfDeathCodePart2 { get; set; }
        [Index(91)]
        public string? ProcessedCauseOfDeathURIPart2 { get; set; } 
        [Index(92)]
        public string? ProcessedCauseOfDeathTextPart2 { get; set; }
        [Index(93)]
        public string? ProcessedCauseOfDeathEntityTitlePart2 { get; set; }

        [Index(94)]
        public string? ProcessedCauseOfDeathAutoCodingMessagePart2 { get; set; }
        [Index(95)]
        public string? ProcessedCauseOfDeathMatchLevelPart2 { get; set; }

        /// <summary>
        /// Columns with no matching property, keyed by header name. FromCSV fills it from the
        /// GetCSVHeaders list, the Update methods add report entries, and the writers append it
        /// after the properties. Kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string>? ExtraFields { get; set; }

        /// <summary>
        /// Reads the current row into a new record, taking each property from the column of the
        /// same name, so the reader's missing-field handling decides what happens when a column is
        /// absent. Each name in headers becomes an ExtraFields entry with its raw value;
        /// ToDictionary throws if headers repeats a name. The reader must already be positioned on
        /// a data row.
        /// </summary>
        public static DeathCertificateFlat FromCSV(CsvReader csv, List<string> headers)
        {
            // The object initializer assigns every field before the fallbacks below run, so the
            // fallbacks see the values from the current column names.
            var death = new DeathCertificateFlat
            {
                CertificateKey = csv.GetField<string>("CertificateKey"),
                ICDVersion = csv.GetField<string>("ICDVersion"),
                ICDMinorVersion = csv.GetField<string>("ICDMinorVersion"),

                Reject = csv.GetField<string>("Reject"),
                Timestamp = csv.GetField<string>("Timestamp"),

                Report = csv.GetField<string>("Report"),
                Errors = csv.GetField<string>("Errors"),
                Warnings = csv.GetField<string>("Warnings"),

                UnderlyingCauseOfDeath = csv.GetField<string>("UnderlyingCauseOfDeath"),
                UnderlyingCauseOfDeathURI = csv.GetField<string>("UnderlyingCauseOfDeathURI"),
                UnderlyingCauseOfDeathComputed = csv.GetField<string>("UnderlyingCauseOfDeathComputed"),
                UnderlyingCauseOfDeathComputedURI = csv.GetField<string>("UnderlyingCauseOfDeathComputedURI"),
                ClusterUnderlyingCauseOfDeathComputed = csv.GetField<string>("ClusterUnderlyingCauseOfDeathComputed"),
                ClusterUnderlyingCauseOfDeathComputedURI = csv.GetField<string>("ClusterUnderlyingCauseOfDeathComputedURI"),

                
                Sex = csv.GetField<string>("Sex"),
                DateBirth = csv.GetField<string>("DateBirth"),
                DateDeath = csv.GetField<string>("DateDeath"),
                EstimatedAge = AdministrativeData.ParseAge(csv.GetField<string>("EstimatedAge")),


                CauseOfDeathTextA = csv.GetField<string>("CauseOfDeathTextA"),
                CauseOfDeathCodeA = csv.GetField<string>("CauseOfDeathCodeA"),
                CauseOfDeathURIA = csv.GetField<string>("CauseOfDeathURIA"),
                IntervalA = csv.GetField<string>("IntervalA"),

                CauseOfDeathTextB = csv.GetField<string>("CauseOfDeathTextB"),
                CauseOfDeathCodeB = csv.GetField<string>("CauseOfDeathCodeB"),
                CauseOfDeathURIB = csv.GetField<string>("CauseOfDeathURIB"),
                IntervalB = csv.GetField<string>("IntervalB"),

                CauseOfDeathTextC = csv.GetField<string>("CauseOfDeathTextC"),
                CauseOfDeathCodeC = csv.GetField<string>("CauseOfDeathCodeC"),
                CauseOfDeathURIC = csv.GetField<string>("CauseOfDeathURIC"),
                IntervalC = csv.GetField<string>("IntervalC"),

                CauseOfDeathTextD = csv.GetField<string>("CauseOfDeathTextD"),
                CauseOfDeathCodeD = csv.GetField<string>("CauseOfDeathCodeD"),
                CauseOfDeathURID = csv.GetField<string>("CauseOfDeathURID"),
                IntervalD = csv.GetField<string>("IntervalD"),

                CauseOfDeathTextE = csv.GetField<string>("CauseOfDeathTextE"),
                CauseOfDeathCodeE = csv.GetField<string>("CauseOfDeathCodeE"),
                CauseOfDeathURIE = csv.GetField<string>("CauseOfDeathURIE"),
                IntervalE = csv.GetField<string>("IntervalE"),

                CauseOfDeathTextPart2 = csv.GetField<string>("CauseOfDeathTextPart2"),
                CauseOfDeathCodePart2 = csv.GetField<string>("CauseOfDeathCodePart2"),
                CauseOfDeathURIPart2 = csv.GetField<string>("CauseOfDeathURIPart2"),

                ProcessedCauseOfDeathTextA = csv.GetField<string>("ProcessedCauseOfDeathTextA"),
                ProcessedCauseOfDeathCodeA = csv.GetField<string>("ProcessedCauseOfDeathCodeA"),
                ProcessedCauseOfDeathURIA = csv.GetField<string>("ProcessedCauseOfDeathURIA"),
                ProcessedCauseOfDeathAutoCodingMessageA = csv.GetField<string>("ProcessedCauseOfDeathAutoCodingMessageA"),
                ProcessedCauseOfDeathMatchLevelA = csv.GetField<string>("ProcessedCauseOfDeathMatchLevelA"),
                ProcessedCauseOfDeathEntityTitleA = csv.GetField<string>("ProcessedCauseOfDeathEntityTitleA"),

                ProcessedCauseOfDeathTextB = csv.GetField<string>("ProcessedCauseOfDeathTextB"),
                ProcessedCauseOfDeathCodeB = csv.GetField<string>("ProcessedCauseOfDeathCodeB"),
                ProcessedCauseOfDeathURIB = csv.GetField<string>("ProcessedCauseOfDeathURIB"),
                ProcessedCauseOfDeathAutoCodingMessageB = csv.GetField<string>("ProcessedCauseOfDeathAutoCodingMessageB"),
                ProcessedCauseOfDeathMatchLevelB = csv.GetField<string>("ProcessedCauseOfDeathMatchLevelB"),
                ProcessedCauseOfDeathEntityTitleB = csv.GetField<string>("ProcessedCauseOfDeathEntityTitleB"),

                ProcessedCauseOfDeathTextC = csv.GetField<string>("ProcessedCauseOfDeathTextC"),
                ProcessedCauseOfDeathCodeC = csv.GetField<string>("ProcessedCauseOfDeathCodeC"),
                ProcessedCauseOfDeathURIC = csv.GetField<string>("ProcessedCauseOfDeathURIC"),
                ProcessedCauseOfDeathAutoCodingMessageC = csv.GetField<string>("ProcessedCauseOfDeathAutoCodingMessageC"),
                ProcessedCauseOfDeathMatchLevelC = csv.GetField<string>("ProcessedCauseOfDeathMatchLevelC"),
                ProcessedCauseOfDeathEntityTitleC = csv.GetField<string>("ProcessedCauseOfDeathEntityTitleC"),

                ProcessedCauseOfDeathTextD = csv.GetField<string>("ProcessedCauseOfDeathTextD"),
                ProcessedCauseOfDeathCodeD = csv.GetField<string>("ProcessedCauseOfDeathCodeD"),
                ProcessedCauseOfDeathURID = csv.GetField<string>("ProcessedCauseOfDeathURID"),
                ProcessedCauseOfDeathAutoCodingMessageD = csv.GetField<string>("ProcessedCauseOfDeathAutoCodingMessageD"),
                ProcessedCauseOfDeathMatchLevelD = csv.GetField<string>("ProcessedCauseOfDeathMatchLevelD"),
                ProcessedCauseOfDeathEntityTitleD = csv.GetField<string>("ProcessedCauseOfDeathEntityTitleD"),

                ProcessedCauseOfDeathTextE = csv.GetField<string>("ProcessedCauseOfDeathTextE"),
                ProcessedCauseOfDeathCodeE = csv.GetField<string>("ProcessedCauseOfDeathCodeE"),
                ProcessedCauseOfDeathURIE = csv.GetField<string>("ProcessedCauseOfDeathURIE"),
                ProcessedCauseOfDeathAutoCodingMessageE = csv.GetField<string>("ProcessedCauseOfDeathAutoCodingMessageE"),
                ProcessedCauseOfDeathMatchLevelE = csv.GetField<string>("ProcessedCauseOfDeathMatchLevelE"),
                ProcessedCauseOfDeathEntityTitleE = csv.GetField<string>("ProcessedCauseOfDeathEntityTitleE"),

                ProcessedCauseOfDeathTextPart2 = csv.GetField<string>("ProcessedCauseOfDeathTextPart2"),
                ProcessedCauseOfDeathCodePart2 = csv.GetField<string>("ProcessedCauseOfDeathCodePart2"),
                ProcessedCauseOfDeathURIPart2 = csv.GetField<string>("ProcessedCauseOfDeathURIPart2"),
                ProcessedCauseOfDeathAutoCodingMessagePart2 = csv.GetField<string>("ProcessedCauseOfDeathAutoCodingMessagePart2"),
                ProcessedCauseOfDeathMatchLevelPart2 = csv.GetField<string>("ProcessedCauseOfDeathMatchLevelPart2"),
                ProcessedCauseOfDeathEntityTitlePart2 = csv.GetField<string>("ProcessedCauseOfDeathEntityTitlePart2"),

                SurgeryWasPerformed = csv.GetField<string>("SurgeryWasPerformed"),
                SurgeryDate = csv.GetField<string>("SurgeryDate"),
                SurgeryReason = csv.GetField<string>("SurgeryReason"),

                AutopsyWasRequested = csv.GetField<string>("AutopsyWasRequested"),
                AutopsyFindings = csv.GetField<string>("AutopsyFindings"),

                MannerOfDeath = csv.GetField<string>("MannerOfDeath"),
                MannerOfDeathDateOfExternalCauseOrPoisoning = csv.GetField<string>("MannerOfDeathDateOfExternalCauseOrPoisoning"),
                MannerOfDeathDescriptionExternalCause = csv.GetField<string>("MannerOfDeathDescriptionExternalCause"),
                MannerOfDeathPlaceOfOccuranceExternalCause = csv.GetField<string>("MannerOfDeathPlaceOfOccuranceExternalCause"),

                FetalOrInfantDeathMultiplePregnancy = csv.GetField<string>("FetalOrInfantDeathMultiplePregnancy"),
                FetalOrInfantDeathStillborn = csv.GetField<string>("FetalOrInfantDeathStillborn"),
                FetalOrInfantDeathDeathWithin24h = csv.GetField<string>("FetalOrInfantDeathDeathWithin24h"),
                FetalOrInfantDeathBirthWeight = csv.GetField<string>("FetalOrInfantDeathBirthWeight"),
                FetalOrInfantDeathPregnancyWeeks = csv.GetField<string>("FetalOrInfantDeathPregnancyWeeks"),
                FetalOrInfantDeathAgeMother = csv.GetField<string>("FetalOrInfantDeathAgeMother"),
                FetalOrInfantDeathPerinatalDescription = csv.GetField<string>("FetalOrInfantDeathPerinatalDescription"),

                MaternalDeathWasPregnant = csv.GetField<string>("MaternalDeathWasPregnant"),
                MaternalDeathTimeFromPregnancy = csv.GetField<string>("MaternalDeathTimeFromPregnancy"),
                MaternalDeathPregnancyContribute = csv.GetField<string>("MaternalDeathPregnancyContribute"),

                ExtraFields = headers.ToDictionary(h => h, h => csv.GetField(h))



            };

            // A null or empty code in the current column is replaced by the column named without
            // the Code part, e.g. CauseOfDeathA. When both are present, the current column wins.
            if (death.CauseOfDeathCodeA == null || death.CauseOfDeathCodeA == "")   // Pre version checker
                death.CauseOfDeathCodeA = csv.GetField<string>("CauseOfDeathA");

            if (death.CauseOfDeathCodeB == null || death.CauseOfDeathCodeB == "")   // Pre version checker
                death.CauseOfDeathCodeB = csv.GetField<string>("CauseOfDeathB");

            if (death.CauseOfDeathCodeC == null || death.CauseOfDeathCodeC == "")   // Pre version checker
                death.CauseOfDeathCodeC = csv.GetField<string>("CauseOfDeathC");

            if (death.CauseOfDeathCodeD == null || death.CauseOfDeathCodeD == "")   // Pre version checker
                death.CauseOfDeathCodeD = csv.GetField<string>("CauseOfDeathD");

            if (death.CauseOfDeathCodeE == null || death.CauseOfDeathCodeE == "")   // Pre version checker
                death.CauseOfDeathCodeE = csv.GetField<string>("CauseOfDeathE");

            // Part 2 follows the same rule with the CauseOfDeathPart2 column.
            if (death.CauseOfDeathCodePart2 == null || death.CauseOfDeathCodePart2 == "")   // Pre version checker
                death.CauseOfDeathCodePart2 = csv.GetField<string>("CauseOfDeathPart2");

            // ExtraFields is never null here, even when headers is empty, because ToDictionary
            // always returns a dictionary.
            return death;
        }
        
        /// <summary>
        /// Copies the engine results from dc.UCComputed onto this record. Does nothing when
        /// UCComputed is null, so the record keeps its earlier values.
        /// </summary>
        public void UpdateComputedDorisValues(DeathCertificateStandard dc)
        {
            if (dc.UCComputed != null)
            {
                this.Timestamp = dc.UCComputed.Timestamp;
                // Reject is a bool on the computed side; ToString writes "True" or "False".
                this.Reject = dc.UCComputed.Reject.ToString();
                this.Report = dc.UCComputed.Report;
                this.Errors = dc.UCComputed.Errors;
                this.Warnings = dc.UCComputed.Warnings;

                // When UC is null, the computed code and URI keep whatever this record held
                // before; they are not cleared.
                if (dc.UCComputed.UC != null)
                {
                    this.UnderlyingCauseOfDeathComputed = dc.UCComputed.UC.Code;
                    this.UnderlyingCauseOfDeathComputedURI = dc.UCComputed.UC.LinearizationURI;
                }
                // The same holds for UCComplete and the cluster columns.
                if (dc.UCComputed.UCComplete != null)
                {
                    this.ClusterUnderlyingCauseOfDeathComputed = dc.UCComputed.UCComplete.Code;
                    this.ClusterUnderlyingCauseOfDeathComputedURI = dc.UCComputed.UCComplete.LinearizationURI;
                }

                // Report and CE fields from the extra fields of the certificate
                if (dc.ExtraFields != null)
                {
                    // ExtraFields is created only when it is needed, and existing entries are
                    // kept.
                    if (this.ExtraFields == null)
                        this.ExtraFields = new Dictionary<string, string>();
                    // Only these report and CE keys are copied. A key missing from dc.ExtraFields
                    // leaves any old value in this record unchanged, and a null value is stored as
                    // null.
                    string[] CE_Keys = new string[] { "ReportTabular", "ReportRuleFlow", "ReportRuleProgression", "DRS-IssueIds", "CE-Checks", "CE-ImportantChecks", "CE-HighPriorityChecks", "CE-TabularReport", "CE-IssueIds" };
                    foreach (string item in CE_Keys)
                    {
                        // Values on the structured side are objects and are converted with
                        // ToString; the flat dictionary holds only strings.
                        if (dc.ExtraFields.TryGetValue(item, out object val))
                            this.ExtraFields[item] = val?.ToString();                 
                    }
                }
            }
        }



        /// <summary>
        /// Copies only the CE entries, without touching the computed cause columns. Unlike
        /// UpdateComputedDorisValues, it runs even when dc.UCComputed is null.
        /// </summary>
        public void UpdateComputedCodEditValues(DeathCertificateStandard dc)
        {
            // CE fields from the extra fields of the certificate
            if (dc.ExtraFields != null)
            {
                // Created only when needed, as in UpdateComputedDorisValues.
                if (this.ExtraFields == null)
                    this.ExtraFields = new Dictionary<string, string>();
                // A subset of the keys copied by UpdateComputedDorisValues; the report keys and
                // DRS-IssueIds are not copied here.
                string[] CE_Keys = new string[] { "CE-Checks", "CE-ImportantChecks", "CE-HighPriorityChecks", "CE-TabularReport", "CE-IssueIds" };
                foreach (string item in CE_Keys)
                {
                    // Missing keys leave existing values alone, and present keys overwrite them.
                    if (dc.ExtraFields.TryGetValue(item, out object val))
                        this.ExtraFields[item] = val?.ToString();
                }
            }
        }



        /// <summary>
        /// Flattens the processed lines stored on dc into the Processed columns. dc.ExtraFields
        /// must not be null, because it is used without a check. Each condition must be an
        /// ExtendedCondition, or the casts throw.
        /// </summary>
        public void UpdateProcessedPart1andPart2(DeathCertificateStandard dc)
        {
            // A missing or null ProcessedPart1 entry leaves all Processed Part 1 columns as they
            // were.
            if (dc.ExtraFields.ContainsKey("ProcessedPart1") && dc.ExtraFields["ProcessedPart1"] != null) // ProcessedPart1
            {
                // Any value that is not a List of Line gives null here and is skipped, like a
                // missing entry.
                var ProcessedPart1 = dc.ExtraFields["ProcessedPart1"] as List<Line>;
                if (ProcessedPart1 != null)
                {
                    ProcessedCauseOfDeathCodeA = ProcessedPart1 != null && ProcessedPart1.Count > 0 ? string.Join(",", ProcessedPart1[0].Conditions.Select(c => c.Code)) : "";
                    ProcessedCauseOfDeathURIA = ProcessedPart1 != null && ProcessedPart1.Count > 0 ? string.Join(",", ProcessedPart1[0].Conditions.Select(c => c.LinearizationURI)) : "";
                    ProcessedCauseOfDeathTextA = ProcessedPart1 != null && ProcessedPart1.Count > 0 ? string.Join(",", ProcessedPart1[0].Conditions.Select(c => c.Text)) : "";
                    ProcessedCauseOfDeathAutoCodingMessageA = ProcessedPart1 != null && ProcessedPart1.Count > 0 ? string.Join(",", ProcessedPart1[0].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).AutoCodingMessage)) : "";
                    ProcessedCauseOfDeathMatchLevelA = ProcessedPart1 != null && ProcessedPart1.Count > 0 ? string.Join(",", ProcessedPart1[0].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).MatchLevel.ToString())) : "";
                    ProcessedCauseOfDeathEntityTitleA = ProcessedPart1 != null && ProcessedPart1.Count > 0 ? string.Join(",", ProcessedPart1[0].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).EntityTitle)) : "";

                    // Position 1 is B. When the list has fewer lines than a letter needs, that
                    // letter's columns are set to empty strings and not left unchanged.
                    ProcessedCauseOfDeathCodeB = ProcessedPart1 != null && ProcessedPart1.Count > 1 ? string.Join(",", ProcessedPart1[1].Conditions.Select(c => c.Code)) : "";
                    ProcessedCauseOfDeathURIB = ProcessedPart1 != null && ProcessedPart1.Count > 1 ? string.Join(",", ProcessedPart1[1].Conditions.Select(c => c.LinearizationURI)) : "";
                    ProcessedCauseOfDeathTextB = ProcessedPart1 != null && ProcessedPart1.Count > 1 ? string.Join(",", ProcessedPart1[1].Conditions.Select(c => c.Text)) : "";
                    ProcessedCauseOfDeathAutoCodingMessageB = ProcessedPart1 != null && ProcessedPart1.Count > 1 ? string.Join(",", ProcessedPart1[1].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).AutoCodingMessage)) : "";
                    ProcessedCauseOfDeathMatchLevelB = ProcessedPart1 != null && ProcessedPart1.Count > 1 ? string.Join(",", ProcessedPart1[1].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).MatchLevel.ToString())) : "";
                    ProcessedCauseOfDeathEntityTitleB = ProcessedPart1 != null && ProcessedPart1.Count > 1 ? string.Join(",", ProcessedPart1[1].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).EntityTitle)) : "";

                    // Position 2 is C; a two-line list gives C, D and E all empty.
                    ProcessedCauseOfDeathCodeC = ProcessedPart1 != null && ProcessedPart1.Count > 2 ? string.Join(",", ProcessedPart1[2].Conditions.Select(c => c.Code)) : "";
                    ProcessedCauseOfDeathURIC = ProcessedPart1 != null && ProcessedPart1.Count > 2 ? string.Join(",", ProcessedPart1[2].Conditions.Select(c => c.LinearizationURI)) : "";
                    ProcessedCauseOfDeathTextC = ProcessedPart1 != null && ProcessedPart1.Count > 2 ? string.Join(",", ProcessedPart1[2].Conditions.Select(c => c.Text)) : "";
                    ProcessedCauseOfDeathAutoCodingMessageC = ProcessedPart1 != null && ProcessedPart1.Count > 2 ? string.Join(",", ProcessedPart1[2].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).AutoCodingMessage)) : "";
                    ProcessedCauseOfDeathMatchLevelC = ProcessedPart1 != null && ProcessedPart1.Count > 2 ? string.Join(",", ProcessedPart1[2].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).MatchLevel.ToString())) : "";
                    ProcessedCauseOfDeathEntityTitleC = ProcessedPart1 != null && ProcessedPart1.Count > 2 ? string.Join(",", ProcessedPart1[2].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).EntityTitle)) : "";

                    // Position 3 is D.
                    ProcessedCauseOfDeathCodeD = ProcessedPart1 != null && ProcessedPart1.Count > 3 ? string.Join(",", ProcessedPart1[3].Conditions.Select(c => c.Code)) : "";
                    ProcessedCauseOfDeathURID = ProcessedPart1 != null && ProcessedPart1.Count > 3 ? string.Join(",", ProcessedPart1[3].Conditions.Select(c => c.LinearizationURI)) : "";
                    ProcessedCauseOfDeathTextD = ProcessedPart1 != null && ProcessedPart1.Count > 3 ? string.Join(",", ProcessedPart1[3].Conditions.Select(c => c.Text)) : "";
                    ProcessedCauseOfDeathAutoCodingMessageD = ProcessedPart1 != null && ProcessedPart1.Count > 3 ? string.Join(",", ProcessedPart1[3].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).AutoCodingMessage)) : "";
                    ProcessedCauseOfDeathMatchLevelD = ProcessedPart1 != null && ProcessedPart1.Count > 3 ? string.Join(",", ProcessedPart1[3].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).MatchLevel.ToString())) : "";
                    ProcessedCauseOfDeathEntityTitleD = ProcessedPart1 != null && ProcessedPart1.Count > 3 ? string.Join(",", ProcessedPart1[3].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).EntityTitle)) : "";

                    // Position 4 is E; lines after the fifth are not written anywhere.
                    ProcessedCauseOfDeathCodeE = ProcessedPart1 != null && ProcessedPart1.Count > 4 ? string.Join(",", ProcessedPart1[4].Conditions.Select(c => c.Code)) : "";
                    ProcessedCauseOfDeathURIE = ProcessedPart1 != null && ProcessedPart1.Count > 4 ? string.Join(",", ProcessedPart1[4].Conditions.Select(c => c.LinearizationURI)) : "";
                    ProcessedCauseOfDeathTextE = ProcessedPart1 != null && ProcessedPart1.Count > 4 ? string.Join(",", ProcessedPart1[4].Conditions.Select(c => c.Text)) : "";
                    ProcessedCauseOfDeathAutoCodingMessageE = ProcessedPart1 != null && ProcessedPart1.Count > 4 ? string.Join(",", ProcessedPart1[4].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).AutoCodingMessage)) : "";
                    ProcessedCauseOfDeathMatchLevelE = ProcessedPart1 != null && ProcessedPart1.Count > 4 ? string.Join(",", ProcessedPart1[4].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).MatchLevel.ToString())) : "";
                    ProcessedCauseOfDeathEntityTitleE = ProcessedPart1 != null && ProcessedPart1.Count > 4 ? string.Join(",", ProcessedPart1[4].Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).EntityTitle)) : "";
                }
            }
            // ProcessedPart2 is a single Line, not a list; a missing or null entry, or one of
            // another type, leaves the Part 2 columns unchanged.
            if (dc.ExtraFields.ContainsKey("ProcessedPart2") && dc.ExtraFields["ProcessedPart2"] != null) // ProcessedPart2
            {
                var ProcessedPart2 = dc.ExtraFields["ProcessedPart2"] as Line;
                if (ProcessedPart2 != null)
                {
                    // Code, URI and text of each condition are combined with its interval by
                    // Duration.GetConditionWithDuration before joining, as in
                    // ToDeathCertificateFlat.
                    ProcessedCauseOfDeathCodePart2 = ProcessedPart2 != null ? string.Join(",", ProcessedPart2.Conditions.Select(p2 => Duration.GetConditionWithDuration(p2.Code, p2.Interval))) : "";
                    ProcessedCauseOfDeathURIPart2 = ProcessedPart2 != null ? string.Join(",", ProcessedPart2.Conditions.Select(p2 => Duration.GetConditionWithDuration(p2.LinearizationURI, p2.Interval))) : "";
                    ProcessedCauseOfDeathTextPart2 = ProcessedPart2 != null ? string.Join(",", ProcessedPart2.Conditions.Select(p2 => Duration.GetConditionWithDuration(p2.Text, p2.Interval))) : "";

                    // Message, match level and title are joined without durations.
                    ProcessedCauseOfDeathAutoCodingMessagePart2 = ProcessedPart2 != null ? string.Join(",", ProcessedPart2.Conditions.Select(p2 => ((DorisRuleEngine.TextToCode.ExtendedCondition)p2).AutoCodingMessage)) : "";
                    ProcessedCauseOfDeathMatchLevelPart2 = ProcessedPart2 != null ? string.Join(",", ProcessedPart2.Conditions.Select(c => ((DorisRuleEngine.TextToCode.ExtendedCondition)c).MatchLevel.ToString())) : "";
                    ProcessedCauseOfDeathEntityTitlePart2 = ProcessedPart2 != null ? string.Join(",", ProcessedPart2.Conditions.Select(p2 => ((DorisRuleEngine.TextToCode.ExtendedCondition)p2).EntityTitle)) : "";
                }
            }
        }

        /// <summary>
        /// Writes the header fields only; the caller ends the record. Property names come in
        /// GetProperties order, the same order the row writers use, so header and values line up.
        /// The extra headers follow in the order given, and a null list adds none.
        /// </summary>
        public static void WriteHeaderCSV(CsvWriter csv, IEnumerable<string> headers)
        {
            foreach (var prop in typeof(DeathCertificateFlat).GetProperties())
            {
                if (prop.Name != nameof(DeathCertificateFlat.ExtraFields))
                    csv.WriteField(prop.Name);
            }
            if (headers != null)
            {
                foreach (var header in headers)
                    csv.WriteField(header);
            }
        }

        /// <summary>
        /// Writes one row's fields without ending the record. Extra values are written in the
        /// dictionary's enumeration order and matched to header columns only by position, not by
        /// key, so entries added by the Update methods or a differently ordered header list shift
        /// the columns.
        /// </summary>
        public static void WriteRowCSV(CsvWriter csv, DeathCertificateFlat dc)
        {
            foreach (var prop in typeof(DeathCertificateFlat).GetProperties())
            {
                if (prop.Name != nameof(DeathCertificateFlat.ExtraFields))
                    csv.WriteField(prop.GetValue(dc));
            }
            // A null ExtraFields writes no extra cells, so the row is shorter than a header that
            // listed extras.
            if (dc.ExtraFields != null)
            {
                foreach (var value in dc.ExtraFields)
                    csv.WriteField(value.Value);
            }
        }

        

        /// <summary>
        /// Same as WriteRowCSV, but the extra values are looked up by header name, so each cell
        /// matches its column. With extraHeaders Region and CE-Checks and only CE-Checks present,
        /// an empty Region cell is written followed by the CE-Checks value. Keys not in
        /// extraHeaders are not written.
        /// </summary>
        public static void WriteRowCSVNew(CsvWriter csv, DeathCertificateFlat dc, IEnumerable<string> extraHeaders)
        {
            foreach (var prop in typeof(DeathCertificateFlat).GetProperties())
            {
                if (prop.Name != nameof(DeathCertificateFlat.ExtraFields))
                    csv.WriteField(prop.GetValue(dc));
            }

            // A null ExtraFields is treated as empty, so every extra cell is written as null.
            var extra = dc.ExtraFields ?? new Dictionary<string, string>();
            foreach (var header in extraHeaders)
            {
                // On a miss TryGetValue leaves value null, and that null is written as the cell.
                extra.TryGetValue(header, out var value);
                csv.WriteField(value);
            }
        }


        // Converter
        public static DeathCertificateStandard FromDeathCertificateFlat(DeathCertificateFlat dcf, EngineSupport engineSupport, bool readProcessedValuesIntoMain = false, bool includeProcessedFields = false, bool includeComputed = true)
        {
            // Builds the structured certificate. readProcessedValuesIntoMain chooses, line by
            // line, between the original and processed columns for Part1 and Part2.
            // includeProcessedFields also stores the processed lines under ExtraFields.
            // includeComputed copies the stored results into UCComputed.
            var standard = new DeathCertificateStandard();

            standard.CertificateKey = dcf.CertificateKey;
            standard.ICDVersion = dcf.ICDVersion;
            standard.ICDMinorVersion = dcf.ICDMinorVersion;

            // UCStated is created even when both stated values are null.
            standard.UCStated = new Condition();
            standard.UCStated.Code = dcf.UnderlyingCauseOfDeath;
            standard.UCStated.LinearizationURI = dcf.UnderlyingCauseOfDeathURI;


            // UCComputed is created even when includeComputed is false, because the parse warnings
            // below are appended to UCComputed.Warnings.
            standard.UCComputed = new UCComputed();
            if (includeComputed)
            {
                // Reject comes back through Utils.ParseBool from the "True" or "False" text
                // written by the other converters.
                standard.UCComputed.Reject = Utils.Utils.ParseBool(dcf.Reject);
                // Validate is set to false regardless of the Validate property of the flat record.
                standard.UCComputed.Validate = false;
                standard.UCComputed.Timestamp = dcf.Timestamp;
                standard.UCComputed.Report = dcf.Report;
                standard.UCComputed.Errors = dcf.Errors;
                standard.UCComputed.Warnings = dcf.Warnings;
                // UC and UCComplete are new Conditions even when the stored codes are empty.
                standard.UCComputed.UC = new Condition();
                standard.UCComputed.UCComplete = new Condition();
                standard.UCComputed.UC.Code = dcf.UnderlyingCauseOfDeathComputed;
                standard.UCComputed.UC.LinearizationURI = dcf.UnderlyingCauseOfDeathComputedURI;
                standard.UCComputed.UCComplete.Code = dcf.ClusterUnderlyingCauseOfDeathComputed;
                standard.UCComputed.UCComplete.LinearizationURI = dcf.ClusterUnderlyingCauseOfDeathComputedURI;
            }

            standard.AdministrativeData = new AdministrativeData();
            standard.AdministrativeData.Sex = AdministrativeData.ParseSex(dcf.Sex);
            // A blank or null sex is taken as not given and gets no warning; only a non-blank
            // value that ParseSex maps to no value adds the RE_W_IV_Sex warning text.
            if (dcf.Sex != null && dcf.Sex.Trim() != "") if (!standard.AdministrativeData.Sex.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_Sex"));
            standard.AdministrativeData.DateBirth = dcf.DateBirth;
            standard.AdministrativeData.DateDeath = dcf.DateDeath;
            standard.AdministrativeData.EstimatedAge = dcf.EstimatedAge;

            // Part1 ends up with five lines in both branches, so positions 0 to 4 always match
            // letters A to E.
            standard.Part1 = new List<Line>();
            // For each line, the original columns win if code or URI is non-empty, otherwise the
            // processed columns if their code or URI is non-empty. When both are empty, the
            // original, possibly blank, line is still added. The interval always comes from the
            // original column, e.g. an empty CodeA and URIA with ProcessedCauseOfDeathCodeA filled
            // gives the processed code with IntervalA.
            if (readProcessedValuesIntoMain)
            {
                // Update of the main DC with the processed Part 1 fields from the DCF

                if (!string.IsNullOrEmpty(dcf.CauseOfDeathCodeA) || !string.IsNullOrEmpty(dcf.CauseOfDeathURIA))
                {
                    var line = new Line(dcf.CauseOfDeathCodeA, dcf.CauseOfDeathURIA, dcf.CauseOfDeathTextA, dcf.IntervalA);
                    standard.Part1.Add(line);
                }
                else if (!string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathCodeA) || !string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathURIA))
                {
                    var line = new Line(dcf.ProcessedCauseOfDeathCodeA, dcf.ProcessedCauseOfDeathURIA, dcf.ProcessedCauseOfDeathTextA, dcf.IntervalA);
                    standard.Part1.Add(line);
                }
                else
                {
                    // Adding the empty original line keeps the line count at five, so the later
                    // letters keep their positions.
                    var line = new Line(dcf.CauseOfDeathCodeA, dcf.CauseOfDeathURIA, dcf.CauseOfDeathTextA, dcf.IntervalA);
                    standard.Part1.Add(line);
                }

                if (!string.IsNullOrEmpty(dcf.CauseOfDeathCodeB) || !string.IsNullOrEmpty(dcf.CauseOfDeathURIB))
                {
                    var line = new Line(dcf.CauseOfDeathCodeB, dcf.CauseOfDeathURIB, dcf.CauseOfDeathTextB, dcf.IntervalB);
                    standard.Part1.Add(line);                    
                }
                else if (!string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathCodeB) || !string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathURIB))
                {
                    var line = new Line(dcf.ProcessedCauseOfDeathCodeB, dcf.ProcessedCauseOfDeathURIB, dcf.ProcessedCauseOfDeathTextB, dcf.IntervalB);
                    standard.Part1.Add(line);
                }
                else
                {
                    var line = new Line(dcf.CauseOfDeathCodeB, dcf.CauseOfDeathURIB, dcf.CauseOfDeathTextB, dcf.IntervalB);
                    standard.Part1.Add(line);
                }

                if (!string.IsNullOrEmpty(dcf.CauseOfDeathCodeC) || !string.IsNullOrEmpty(dcf.CauseOfDeathURIC))
                {
                    var line = new Line(dcf.CauseOfDeathCodeC, dcf.CauseOfDeathURIC, dcf.CauseOfDeathTextC, dcf.IntervalC);
                    standard.Part1.Add(line);                    
                }
                else if (!string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathCodeC) || !string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathURIC))
                {
                    var line = new Line(dcf.ProcessedCauseOfDeathCodeC, dcf.ProcessedCauseOfDeathURIC, dcf.ProcessedCauseOfDeathTextC, dcf.IntervalC);
                    standard.Part1.Add(line);
                }
                else
                {
                    var line = new Line(dcf.CauseOfDeathCodeC, dcf.CauseOfDeathURIC, dcf.CauseOfDeathTextC, dcf.IntervalC);
                    standard.Part1.Add(line);
                }

                if (!string.IsNullOrEmpty(dcf.CauseOfDeathCodeD) || !string.IsNullOrEmpty(dcf.CauseOfDeathURID))
                {
                    var line = new Line(dcf.CauseOfDeathCodeD, dcf.CauseOfDeathURID, dcf.CauseOfDeathTextD, dcf.IntervalD);
                    standard.Part1.Add(line);                    
                }
                else if (!string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathCodeD) || !string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathURID))
                {
                    var line = new Line(dcf.ProcessedCauseOfDeathCodeD, dcf.ProcessedCauseOfDeathURID, dcf.ProcessedCauseOfDeathTextD, dcf.IntervalD);
                    standard.Part1.Add(line);
                }
                else
                {
                    var line = new Line(dcf.CauseOfDeathCodeD, dcf.CauseOfDeathURID, dcf.CauseOfDeathTextD, dcf.IntervalD);
                    standard.Part1.Add(line);
                }

                if (!string.IsNullOrEmpty(dcf.CauseOfDeathCodeE) || !string.IsNullOrEmpty(dcf.CauseOfDeathURIE))
                {
                    var line = new Line(dcf.CauseOfDeathCodeE, dcf.CauseOfDeathURIE, dcf.CauseOfDeathTextE, dcf.IntervalE);
                    standard.Part1.Add(line);                    
                }
                else if (!string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathCodeE) || !string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathURIE))
                {
                    var line = new Line(dcf.ProcessedCauseOfDeathCodeE, dcf.ProcessedCauseOfDeathURIE, dcf.ProcessedCauseOfDeathTextE, dcf.IntervalE);
                    standard.Part1.Add(line);
                }
                else
                {
                    var line = new Line(dcf.CauseOfDeathCodeE, dcf.CauseOfDeathURIE, dcf.CauseOfDeathTextE, dcf.IntervalE);
                    standard.Part1.Add(line);
                }

                
                


                // Part 2 uses the same three-way choice, without an interval, and Part2 is created
                // in every case.
                if (!string.IsNullOrEmpty(dcf.CauseOfDeathCodePart2) || !string.IsNullOrEmpty(dcf.CauseOfDeathURIPart2))
                {
                    standard.Part2 = new Line();
                    standard.Part2.AddConditions(dcf.CauseOfDeathCodePart2, dcf.CauseOfDeathURIPart2, dcf.CauseOfDeathTextPart2);                                       
                }
                else if (!string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathCodePart2) || !string.IsNullOrEmpty(dcf.ProcessedCauseOfDeathURIPart2))
                {
                    standard.Part2 = new Line();
                    standard.Part2.AddConditions(dcf.ProcessedCauseOfDeathCodePart2, dcf.ProcessedCauseOfDeathURIPart2, dcf.ProcessedCauseOfDeathTextPart2);
                }
                else
                {
                    standard.Part2 = new Line();
                    standard.Part2.AddConditions(dcf.CauseOfDeathCodePart2, dcf.CauseOfDeathURIPart2, dcf.CauseOfDeathTextPart2);
                }


            }
            else
            {
                // Without the flag, all five lines and Part 2 come from the original columns,
                // blank or not.
                var line = new Line(dcf.CauseOfDeathCodeA, dcf.CauseOfDeathURIA, dcf.CauseOfDeathTextA, dcf.IntervalA);
                standard.Part1.Add(line);
                line = new Line(dcf.CauseOfDeathCodeB, dcf.CauseOfDeathURIB, dcf.CauseOfDeathTextB, dcf.IntervalB);
                standard.Part1.Add(line);
                line = new Line(dcf.CauseOfDeathCodeC, dcf.CauseOfDeathURIC, dcf.CauseOfDeathTextC, dcf.IntervalC);
                standard.Part1.Add(line);
                line = new Line(dcf.CauseOfDeathCodeD, dcf.CauseOfDeathURID, dcf.CauseOfDeathTextD, dcf.IntervalD);
                standard.Part1.Add(line);
                line = new Line(dcf.CauseOfDeathCodeE, dcf.CauseOfDeathURIE, dcf.CauseOfDeathTextE, dcf.IntervalE);
                standard.Part1.Add(line);

                standard.Part2 = new Line();
                standard.Part2.AddConditions(dcf.CauseOfDeathCodePart2, dcf.CauseOfDeathURIPart2, dcf.CauseOfDeathTextPart2);
            }


            // Assumes standard.ExtraFields is already non-null after construction. Intervals come
            // from the original columns, because the processed set has none.
            if (includeProcessedFields)
            {
                // The empty list and Line are stored in ExtraFields first and filled afterwards;
                // they are the same objects, so the lines added below are visible through
                // ExtraFields.
                var ProcessedPart1 = new List<Line>();
                var ProcessedPart2 = new Line();
                // An existing ProcessedPart1 or ProcessedPart2 entry is replaced, not merged.
                if (standard.ExtraFields.ContainsKey("ProcessedPart1")) standard.ExtraFields["ProcessedPart1"] = ProcessedPart1; else standard.ExtraFields.Add("ProcessedPart1", ProcessedPart1);
                if (standard.ExtraFields.ContainsKey("ProcessedPart2")) standard.ExtraFields["ProcessedPart2"] = ProcessedPart2; else standard.ExtraFields.Add("ProcessedPart2", ProcessedPart2);


                var line = new Line(dcf.ProcessedCauseOfDeathCodeA, dcf.ProcessedCauseOfDeathURIA, dcf.ProcessedCauseOfDeathTextA, dcf.IntervalA);
                ProcessedPart1.Add(line);
                line = new Line(dcf.ProcessedCauseOfDeathCodeB, dcf.ProcessedCauseOfDeathURIB, dcf.ProcessedCauseOfDeathTextB, dcf.IntervalB);
                ProcessedPart1.Add(line);
                line = new Line(dcf.ProcessedCauseOfDeathCodeC, dcf.ProcessedCauseOfDeathURIC, dcf.ProcessedCauseOfDeathTextC, dcf.IntervalC);
                ProcessedPart1.Add(line);
                line = new Line(dcf.ProcessedCauseOfDeathCodeD, dcf.ProcessedCauseOfDeathURID, dcf.ProcessedCauseOfDeathTextD, dcf.IntervalD);
                ProcessedPart1.Add(line);
                line = new Line(dcf.ProcessedCauseOfDeathCodeE, dcf.ProcessedCauseOfDeathURIE, dcf.ProcessedCauseOfDeathTextE, dcf.IntervalE);
                ProcessedPart1.Add(line);

                // Processed Part 2 gets no interval, matching the original Part 2 handling.
                ProcessedPart2.AddConditions(dcf.ProcessedCauseOfDeathCodePart2, dcf.ProcessedCauseOfDeathURIPart2, dcf.ProcessedCauseOfDeathTextPart2);
            }

            // The warning pattern is the same for each parsed field: a null or whitespace-only
            // value is accepted silently, and a non-blank value that ParseInt turns into no value
            // adds that field's warning text.
            standard.MannerOfDeath = new MannerOfDeathStandard();
            standard.MannerOfDeath.MannerOfDeath = Utils.Utils.ParseInt(dcf.MannerOfDeath);
            if (dcf.MannerOfDeath != null && dcf.MannerOfDeath.Trim() != "") if (!standard.MannerOfDeath.MannerOfDeath.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_MannerOfDeath"));
            standard.MannerOfDeath.DateOfExternalCauseOrPoisoning = dcf.MannerOfDeathDateOfExternalCauseOrPoisoning;
            standard.MannerOfDeath.DescriptionExternalCause = dcf.MannerOfDeathDescriptionExternalCause;
            // Place of occurrence is parsed and warned separately from the manner itself.
            standard.MannerOfDeath.PlaceOfOccuranceExternalCause = Utils.Utils.ParseInt(dcf.MannerOfDeathPlaceOfOccuranceExternalCause);
            if (dcf.MannerOfDeathPlaceOfOccuranceExternalCause != null && dcf.MannerOfDeathPlaceOfOccuranceExternalCause.Trim() != "") if (!standard.MannerOfDeath.PlaceOfOccuranceExternalCause.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_MannerOfDeathPlaceOfOccuranceEC"));

            // Surgery date and reason are copied as text without checks.
            standard.Surgery = new Surgery();
            standard.Surgery.WasPerformed = Utils.Utils.ParseInt(dcf.SurgeryWasPerformed);
            if (dcf.SurgeryWasPerformed != null && dcf.SurgeryWasPerformed.Trim() != "") if (!standard.Surgery.WasPerformed.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_SurgeryWasPerformed"));
            standard.Surgery.Date = dcf.SurgeryDate;
            standard.Surgery.Reason = dcf.SurgeryReason;

            // Both autopsy values are parsed independently, so each can add its own warning.
            standard.Autopsy = new Autopsy();
            standard.Autopsy.WasRequested = Utils.Utils.ParseInt(dcf.AutopsyWasRequested);
            if (dcf.AutopsyWasRequested != null && dcf.AutopsyWasRequested.Trim() != "") if (!standard.Autopsy.WasRequested.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_AutopsyWasRequested"));
            standard.Autopsy.Findings = Utils.Utils.ParseInt(dcf.AutopsyFindings);
            if (dcf.AutopsyFindings != null && dcf.AutopsyFindings.Trim() != "") if (!standard.Autopsy.Findings.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_AutopsyFindings"));

            // Only MultiplePregnancy and Stillborn in this section report unparseable values.
            standard.FetalOrInfantDeath = new FetalOrInfantDeath();
            standard.FetalOrInfantDeath.MultiplePregnancy = Utils.Utils.ParseInt(dcf.FetalOrInfantDeathMultiplePregnancy);
            if (dcf.FetalOrInfantDeathMultiplePregnancy != null && dcf.FetalOrInfantDeathMultiplePregnancy.Trim() != "") if (!standard.FetalOrInfantDeath.MultiplePregnancy.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_FetalOrInfantDeathMultiplePregnancy"));
            standard.FetalOrInfantDeath.Stillborn = Utils.Utils.ParseInt(dcf.FetalOrInfantDeathStillborn);
            if (dcf.FetalOrInfantDeathStillborn != null && dcf.FetalOrInfantDeathStillborn.Trim() != "") if (!standard.FetalOrInfantDeath.Stillborn.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_FetalOrInfantDeathStillborn"));
            // DeathWithin24h, BirthWeight, PregnancyWeeks and AgeMother are parsed without a
            // warning, so a bad value is not reported.
            standard.FetalOrInfantDeath.DeathWithin24h = Utils.Utils.ParseInt(dcf.FetalOrInfantDeathDeathWithin24h);
            standard.FetalOrInfantDeath.BirthWeight = Utils.Utils.ParseInt(dcf.FetalOrInfantDeathBirthWeight);
            standard.FetalOrInfantDeath.PregnancyWeeks = Utils.Utils.ParseInt(dcf.FetalOrInfantDeathPregnancyWeeks);
            standard.FetalOrInfantDeath.AgeMother = Utils.Utils.ParseInt(dcf.FetalOrInfantDeathAgeMother);
            standard.FetalOrInfantDeath.PerinatalDescription = dcf.FetalOrInfantDeathPerinatalDescription;

            // Each maternal-death value has its own warning key.
            standard.MaternalDeath = new MaternalDeath();
            standard.MaternalDeath.WasPregnant = Utils.Utils.ParseInt(dcf.MaternalDeathWasPregnant);
            if (dcf.MaternalDeathWasPregnant != null && dcf.MaternalDeathWasPregnant.Trim() != "") if (!standard.MaternalDeath.WasPregnant.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_MaternalDeathWasPregnant"));
            standard.MaternalDeath.TimeFromPregnancy = Utils.Utils.ParseInt(dcf.MaternalDeathTimeFromPregnancy);
            if (dcf.MaternalDeathTimeFromPregnancy != null && dcf.MaternalDeathTimeFromPregnancy.Trim() != "") if (!standard.MaternalDeath.TimeFromPregnancy.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_MaternalDeathTimeFromPregnancy"));
            standard.MaternalDeath.PregnancyContribute = Utils.Utils.ParseInt(dcf.MaternalDeathPregnancyContribute);
            if (dcf.MaternalDeathPregnancyContribute != null && dcf.MaternalDeathPregnancyContribute.Trim() != "") if (!standard.MaternalDeath.PregnancyContribute.HasValue) standard.UCComputed.Warnings = standard.UCComputed.Warnings.AddNextLine(engineSupport.GetText("RE_W_IV_MaternalDeathPregnancyContribute"));

            // Warnings may now hold lines added by this conversion on top of the copied stored
            // warnings.
            return standard;
        }



        // From DeathCertificateStandard to DeathCertificateFlat
        public static DeathCertificateFlat ToDeathCertificateFlat(DeathCertificateStandard dc)
        {
            // Builds a flat record from the structured certificate. A missing section gives empty
            // strings for most fields and null for those read through ?. chains. Reject becomes
            // "False" when UCComputed is null. Part1 lines are joined per column, e.g. a first
            // line with codes X1 and X2 gives CauseOfDeathCodeA "X1,X2", and positions past
            // Part1.Count give empty strings. Part 2 merges durations into each value. Timestamp,
            // Validate, the Processed columns and ExtraFields are not set and stay null.
            var flat = new DeathCertificateFlat
            {
                CertificateKey = dc.CertificateKey,
                ICDVersion = dc.ICDVersion,
                ICDMinorVersion = dc.ICDMinorVersion,
                Reject = dc.UCComputed != null ? dc.UCComputed.Reject.ToString() : false.ToString(),
                Report = dc.UCComputed != null ? dc.UCComputed.Report : "",
                Errors = dc.UCComputed != null ? dc.UCComputed.Errors : "",
                Warnings = dc.UCComputed != null ? dc.UCComputed.Warnings : "",

                UnderlyingCauseOfDeath = dc.UCStated != null ? dc.UCStated.Code : "",
                UnderlyingCauseOfDeathURI = dc.UCStated != null ? dc.UCStated.LinearizationURI : "",
                UnderlyingCauseOfDeathComputed = dc.UCComputed != null && dc.UCComputed.UC != null ? dc.UCComputed.UC.Code : "",
                UnderlyingCauseOfDeathComputedURI = dc.UCComputed != null && dc.UCComputed.UC != null ? dc.UCComputed.UC.LinearizationURI : "",
                ClusterUnderlyingCauseOfDeathComputed = dc.UCComputed != null && dc.UCComputed.UCComplete != null ? dc.UCComputed.UCComplete.Code : "",
                ClusterUnderlyingCauseOfDeathComputedURI = dc.UCComputed != null && dc.UCComputed.UCComplete != null ? dc.UCComputed.UCComplete.LinearizationURI : "",

                Sex = dc.AdministrativeData?.Sex.ToString(),
                DateBirth = dc.AdministrativeData != null ? dc.AdministrativeData.DateBirth : "",
                DateDeath = dc.AdministrativeData != null ? dc.AdministrativeData.DateDeath : "",
                EstimatedAge = dc.AdministrativeData != null ? dc.AdministrativeData.EstimatedAge : "",

                CauseOfDeathCodeA = dc.Part1 != null && dc.Part1.Count > 0 ? string.Join(",", dc.Part1[0].Conditions.Select(c => c.Code)) : "",
                CauseOfDeathURIA = dc.Part1 != null && dc.Part1.Count > 0 ? string.Join(",", dc.Part1[0].Conditions.Select(c => c.LinearizationURI)) : "",
                CauseOfDeathTextA = dc.Part1 != null && dc.Part1.Count > 0 ? string.Join(",", dc.Part1[0].Conditions.Select(c => c.Text)) : "",
                IntervalA = dc.Part1 != null && dc.Part1.Count > 0 ? string.Join(",", dc.Part1[0].Conditions.Select(c => c.Interval)) : "",

                CauseOfDeathCodeB = dc.Part1 != null && dc.Part1.Count > 1 ? string.Join(",", dc.Part1[1].Conditions.Select(c => c.Code)) : "",
                CauseOfDeathURIB = dc.Part1 != null && dc.Part1.Count > 1 ? string.Join(",", dc.Part1[1].Conditions.Select(c => c.LinearizationURI)) : "",
                CauseOfDeathTextB = dc.Part1 != null && dc.Part1.Count > 1 ? string.Join(",", dc.Part1[1].Conditions.Select(c => c.Text)) : "",
                IntervalB = dc.Part1 != null && dc.Part1.Count > 1 ? string.Join(",", dc.Part1[1].Conditions.Select(c => c.Interval)) : "",

                CauseOfDeathCodeC = dc.Part1 != null && dc.Part1.Count > 2 ? string.Join(",", dc.Part1[2].Conditions.Select(c => c.Code)) : "",
                CauseOfDeathURIC = dc.Part1 != null && dc.Part1.Count > 2 ? string.Join(",", dc.Part1[2].Conditions.Select(c => c.LinearizationURI)) : "",
                CauseOfDeathTextC = dc.Part1 != null && dc.Part1.Count > 2 ? string.Join(",", dc.Part1[2].Conditions.Select(c => c.Text)) : "",
                IntervalC = dc.Part1 != null && dc.Part1.Count > 2 ? string.Join(",", dc.Part1[2].Conditions.Select(c => c.Interval)) : "",

                CauseOfDeathCodeD = dc.Part1 != null && dc.Part1.Count > 3 ? string.Join(",", dc.Part1[3].Conditions.Select(c => c.Code)) : "",
                CauseOfDeathURID = dc.Part1 != null && dc.Part1.Count > 3 ? string.Join(",", dc.Part1[3].Conditions.Select(c => c.LinearizationURI)) : "",
                CauseOfDeathTextD = dc.Part1 != null && dc.Part1.Count > 3 ? string.Join(",", dc.Part1[3].Conditions.Select(c => c.Text)) : "",
                IntervalD = dc.Part1 != null && dc.Part1.Count > 3 ? string.Join(",", dc.Part1[3].Conditions.Select(c => c.Interval)) : "",

                CauseOfDeathCodeE = dc.Part1 != null && dc.Part1.Count > 4 ? string.Join(",", dc.Part1[4].Conditions.Select(c => c.Code)) : "",
                CauseOfDeathURIE = dc.Part1 != null && dc.Part1.Count > 4 ? string.Join(",", dc.Part1[4].Conditions.Select(c => c.LinearizationURI)) : "",
                CauseOfDeathTextE = dc.Part1 != null && dc.Part1.Count > 4 ? string.Join(",", dc.Part1[4].Conditions.Select(c => c.Text)) : "",
                IntervalE = dc.Part1 != null && dc.Part1.Count > 4 ? string.Join(",", dc.Part1[4].Conditions.Select(c => c.Interval)) : "",

                CauseOfDeathCodePart2 = dc.Part2 != null ? string.Join(",", dc.Part2.Conditions.Select(p2 => Duration.GetConditionWithDuration(p2.Code, p2.Interval))) : "",
                CauseOfDeathURIPart2 = dc.Part2 != null ? string.Join(",", dc.Part2.Conditions.Select(p2 => Duration.GetConditionWithDuration(p2.LinearizationURI, p2.Interval))) : "",
                CauseOfDeathTextPart2 = dc.Part2 != null ? string.Join(",", dc.Part2.Conditions.Select(p2 => Duration.GetConditionWithDuration(p2.Text, p2.Interval))) : "",

                SurgeryWasPerformed = dc.Surgery?.WasPerformed?.ToString(),
                
                SurgeryDate = dc.Surgery?.Date?.ToString(),
                SurgeryReason = dc.Surgery?.Reason?.ToString(),
                
                AutopsyWasRequested = dc.Autopsy?.WasRequested?.ToString(),
                AutopsyFindings = dc.Autopsy?.Findings?.ToString(),
                
                MannerOfDeath = dc.MannerOfDeath?.MannerOfDeath.ToString(),
                MannerOfDeathDateOfExternalCauseOrPoisoning = dc.MannerOfDeath?.DateOfExternalCauseOrPoisoning?.ToString(),
                MannerOfDeathDescriptionExternalCause = dc.MannerOfDeath?.DescriptionExternalCause?.ToString(),
                MannerOfDeathPlaceOfOccuranceExternalCause = dc.MannerOfDeath?.PlaceOfOccuranceExternalCause?.ToString(),
                
                FetalOrInfantDeathMultiplePregnancy = dc.FetalOrInfantDeath?.MultiplePregnancy?.ToString(),
                FetalOrInfantDeathStillborn = dc.FetalOrInfantDeath?.Stillborn?.ToString(),
                FetalOrInfantDeathDeathWithin24h = dc.FetalOrInfantDeath?.DeathWithin24h?.ToString(),
                FetalOrInfantDeathBirthWeight = dc.FetalOrInfantDeath?.BirthWeight?.ToString(),
                FetalOrInfantDeathPregnancyWeeks = dc.FetalOrInfantDeath?.PregnancyWeeks?.ToString(),
                FetalOrInfantDeathAgeMother = dc.FetalOrInfantDeath?.AgeMother?.ToString(),
                FetalOrInfantDeathPerinatalDescription = dc.FetalOrInfantDeath?.PerinatalDescription?.ToString(),
                
                MaternalDeathWasPregnant = dc.MaternalDeath?.WasPregnant?.ToString(),
                MaternalDeathTimeFromPregnancy = dc.MaternalDeath?.TimeFromPregnancy?.ToString(),
                MaternalDeathPregnancyContribute = dc.MaternalDeath?.PregnancyContribute?.ToString(),
            };

            // Because the Processed columns stay null, UpdateProcessedPart1andPart2 has to be
            // called to fill them.
            return flat;
        }
    }
}
