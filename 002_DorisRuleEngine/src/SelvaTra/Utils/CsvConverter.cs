using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Sets;
using CsvHelper.Configuration;
using System.Globalization;
using CsvHelper;
using MiniExcelLibs;
using Expressions;
using DorisRuleEngine.Rules;
using SelvaTra.Rules;

namespace SelvaTra.Utils
{
    public static class CsvConverter
    {
        /// <summary>
        /// Returns an empty list when the file does not exist, so a missing value-set file is not
        /// an error. Only .csv and .xlsx extensions are accepted, compared case-insensitively.
        /// </summary>
        public static List<Set> GetValueSetsFromFile(string fn, string sep = ";")
        {
            if (!File.Exists(fn))
            {
                return new List<Set>();
            }
            if (Path.GetExtension(fn).ToLower() == ".csv")
            {
                return GetValueSetsFromCsvFile(fn, sep);
            }
            else if (Path.GetExtension(fn).ToLower() == ".xlsx")
            {
                // --- Clean up all prior extracted CSVs before extracting this one ---
                foreach (var stale in Directory.GetFiles(Path.GetTempPath(), "tmpcsv_*"))
                {
                    // A file that is still open elsewhere cannot be deleted; the empty catch lets
                    // extraction go on regardless.
                    try { File.Delete(stale); } catch { }
                }

                // A new GUID gives each extraction a distinct temp file name, so two conversions
                // never write to the same path.
                string fn2 = Path.Combine(Path.GetTempPath(), "tmpcsv_" + Guid.NewGuid().ToString() + ".csv");
                MiniExcel.ConvertXlsxToCsv(fn, fn2);
                // The converted CSV is comma-delimited, so the caller's separator is replaced with
                // "," for this call.
                return GetValueSetsFromCsvFile(fn2, sep = ",");
            }
            else
            {
                throw new Exception("Unsupported file format for Value Sets. Only CSV files are supported.");
            }
        }
        /// <summary>
        /// Reads value sets from a delimited file with a header row. MissingFieldFound is null so
        /// that short rows yield null fields instead of throwing.
        /// </summary>
        public static List<Set> GetValueSetsFromCsvFile(string fn, string sep = ";")
        {
            List<Set> vsets = new List<Set>();
            CsvConfiguration cc = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                Delimiter = sep,
                MissingFieldFound = null
            };
            using (var sr = new StreamReader(fn))
            using (var csv = new CsvReader(sr, cc, false))
            {
                {
                    // Read then ReadHeader consumes the first row as the header; every later row
                    // becomes one Set.
                    csv.Read();
                    csv.ReadHeader();
                    while (csv.Read())
                    {
                        vsets.Add(VSFromCSV(csv));
                    }
                }
            }
            return vsets;
        }
        /// <summary>
        /// Rows without a positive RuleId get sequential ids starting at ruleId. With the default,
        /// the first such rule gets 1000000, the next 1000001, and so on.
        /// </summary>
        public static List<Rule> GetRulesFromFile(string fn, int ruleId= 1000000, string sep = ";")
        {
            if (!File.Exists(fn))
            {
                return new List<Rule>();
            }
            if (Path.GetExtension(fn).ToLower() == ".csv")
            {
                return GetRulesFromCsvFile(fn, ruleId, sep);
            }
            else if (Path.GetExtension(fn).ToLower() == ".xlsx")
            {
                // --- Clean up all prior extracted CSVs before extracting this one ---
                foreach (var stale in Directory.GetFiles(Path.GetTempPath(), "tmpcsv_*"))
                {
                    try { File.Delete(stale); } catch { }
                }

                string fn2 = Path.Combine(Path.GetTempPath(), "tmpcsv_" + Guid.NewGuid().ToString() + ".csv");
                MiniExcel.ConvertXlsxToCsv(fn, fn2);
                // The converted CSV is comma-delimited, so the caller's separator is replaced with
                // "," here as well.
                return GetRulesFromCsvFile(fn2, ruleId, sep = ",");
            }
            else
            {
                throw new Exception("Unsupported file format for Rules. Only CSV files are supported.");
            }
        }
        public static List<Rule> GetRulesFromCsvFile(string fn, int ruleId = 1000000, string sep = ";")
        {
            List<Rule> rules = new List<Rule>();
            CsvConfiguration cc = new CsvConfiguration(CultureInfo.InvariantCulture) 
            {
                HasHeaderRecord = true,
                Delimiter = sep,
                MissingFieldFound = null
            };
            using (var sr = new StreamReader(fn))
            using (var csv = new CsvReader(sr, cc, false))
            {
                {
                    csv.Read();
                    csv.ReadHeader();
                    while (csv.Read())
                    {
                        // ruleId is incremented for every row, including rows that carry their own
                        // RuleId. So the third row in the file is offered 1000002 even if the
                        // first two had explicit ids.
                        rules.Add(RuleFromCSV(csv, ruleId++));
                    }
                }
            }
            return rules;
        }
        /// <summary>
        /// Builds one Set from the current row. Optional columns are checked against the header.
        /// Absent or empty Include/Exclude lists become null rather than empty lists.
        /// </summary>
        private static Set VSFromCSV(CsvReader csv)
        {
            Set vs = new Set();
            // A value of zero or less leaves ValueSetId at the default of Set.
            if (csv.GetField<int>("ValueSetId") > 0)
            {
                vs.ValueSetId = csv.GetField<int>("ValueSetId");
            }
            if (csv.Context.Reader.HeaderRecord.Contains("Name"))
                vs.Name = csv.GetField<string>("Name");
            else
                vs.Name = "";
            if (csv.Context.Reader.HeaderRecord.Contains("Tags"))
                vs.Tags = (from s in csv.GetField<string>("Tags").Split(",") select s.Trim()).ToList();
            else
                vs.Tags = new List<string>();
            if (csv.Context.Reader.HeaderRecord.Contains("Description"))
                vs.Description = csv.GetField<string>("Description");
            else
                vs.Description = "";
            if (csv.Context.Reader.HeaderRecord.Contains("Include"))
                vs.Include = (csv.GetField<string>("Include") != null && csv.GetField<string>("Include") != "") ? 
                    (from s in csv.GetField<string>("Include").Split(",") select s.Trim()).ToList() : null;
            else
                vs.Include = null;
            if (csv.Context.Reader.HeaderRecord.Contains("IncludeSets"))
                vs.IncludeSets = (csv.GetField<string>("IncludeSets") != null && csv.GetField<string>("IncludeSets") != "") ?
                    (from s in csv.GetField<string>("IncludeSets").Split(",") select int.Parse(s.Trim())).ToList() : null;
            else
                vs.IncludeSets = null;
            if (csv.Context.Reader.HeaderRecord.Contains("Exclude"))
                vs.Exclude = (csv.GetField<string>("Exclude") != null && csv.GetField<string>("Exclude") != "") ? 
                    (from s in csv.GetField<string>("Exclude").Split(",") select s.Trim()).ToList() : null;
            else
                vs.Exclude = null;
            if (csv.Context.Reader.HeaderRecord.Contains("ExcludeSets"))
                vs.ExcludeSets = (csv.GetField<string>("ExcludeSets") != null && csv.GetField<string>("ExcludeSets") != "") ?
                    (from s in csv.GetField<string>("ExcludeSets").Split(",") select int.Parse(s.Trim())).ToList() : null;
            else
                vs.ExcludeSets = null;
            return vs;
        }
        /// <summary>
        /// Builds one Rule from the current row and validates the duration and additional-condition
        /// columns. Inconsistent combinations throw with the rule id in the message.
        /// </summary>
        private static Rule RuleFromCSV(CsvReader csv, int ruleId)
        {
            Rule vs = new Rule();
            // RuleId, Left, Right and the duration and condition columns are read without checking
            // the header first.
            if (csv.GetField<int>("RuleId")>0)
            {
                vs.RuleId = csv.GetField<int>("RuleId");
            }
            else
            {
                // The fallback id is used when the row's RuleId is zero or negative.
                vs.RuleId = ruleId;
            }
            if (csv.Context.Reader.HeaderRecord.Contains("Name"))
                vs.Name = csv.GetField<string>("Name");
            else
                vs.Name = "";
            if (csv.Context.Reader.HeaderRecord.Contains("RefGuideReference"))
                vs.RefGuideReference = csv.GetField<string>("RefGuideReference");
            else
                vs.RefGuideReference = "";
            if (csv.Context.Reader.HeaderRecord.Contains("Description"))
                vs.Description = csv.GetField<string>("Description");
            else
                vs.Description = "";
            if (csv.Context.Reader.HeaderRecord.Contains("Tags"))
                vs.Tags = (from s in csv.GetField<string>("Tags").Split(",") select s.Trim()).ToList();
            else
                vs.Tags = new List<string>();
            if (csv.Context.Reader.HeaderRecord.Contains("RuleType"))
                vs.RuleType = (from s in csv.GetField<string>("RuleType").Split(",") select (RuleTypeEnum) Enum.Parse(typeof(RuleTypeEnum), s.Trim())).ToList();
            else
                vs.RuleType = new List<RuleTypeEnum>();
            if (csv.Context.Reader.HeaderRecord.Contains("CodeTo"))
                vs.CodeTo = csv.GetField<string>("CodeTo");
            else
                vs.CodeTo = "";
            if (csv.Context.Reader.HeaderRecord.Contains("OutputFormatting"))
                vs.OutputFormatting = csv.GetField<string>("OutputFormatting");
            else
                vs.OutputFormatting = "";
            if (csv.Context.Reader.HeaderRecord.Contains("RuleExpression"))
                vs.RuleExpression = csv.GetField<string>("RuleExpression");
            else
                vs.RuleExpression = "";
            if (csv.Context.Reader.HeaderRecord.Contains("AdditionalInstructionMessage"))
                vs.AdditionalInstructionMessage = csv.GetField<string>("AdditionalInstructionMessage");
            else
                vs.AdditionalInstructionMessage = null;
            if (csv.Context.Reader.HeaderRecord.Contains("AdditionalInstructionType"))
                vs.AdditionalInstructionType = ParseNullableEnum<RuleInstructionMessageType>(csv.GetField<string>("AdditionalInstructionType"));
            else
                vs.AdditionalInstructionType = null;

            //Left
            if (csv.GetField<int?>("Left")!=null)
            {
                vs.Left = csv.GetField<int>("Left");
            }
            // When the column exists but is blank, the check is null. When the column is absent,
            // it defaults to NonMissing.
            if (csv.Context.Reader.HeaderRecord.Contains("AdditionalConditionCheckLeft"))
                vs.AdditionalConditionCheckLeft = ParseNullableEnum<CauseUnaryOperation>(csv.GetField<string>("AdditionalConditionCheckLeft"));
            else
                vs.AdditionalConditionCheckLeft = CauseUnaryOperation.NonMissing;

            //Right
            if (csv.GetField<int?>("Right") != null)
            {
                vs.Right = csv.GetField<int>("Right");
            }
            if (csv.Context.Reader.HeaderRecord.Contains("AdditionalConditionCheckRight"))
                vs.AdditionalConditionCheckRight = ParseNullableEnum<CauseUnaryOperation>(csv.GetField<string>("AdditionalConditionCheckRight"));
            else
                vs.AdditionalConditionCheckRight = CauseUnaryOperation.NonMissing;

            // A RightSet with no include or exclude entries of any kind is treated as absent.
            if(vs.RightSet != null)
            {
                if((vs.RightSet.Include== null || vs.RightSet.Include.Count==0) && 
                    (vs.RightSet.IncludeSets == null || vs.RightSet.IncludeSets.Count == 0) &&
                    (vs.RightSet.Exclude == null || vs.RightSet.Exclude.Count == 0) &&
                    (vs.RightSet.ExcludeSets == null || vs.RightSet.ExcludeSets.Count == 0))
                {
                    vs.RightSet = null;
                }
            }

            // These operators take two bounds, TheDuration and TheDurationRightBoundary. All
            // others take at most TheDuration.
            List<DurationCheckEnum> DurationsWithBoundry = new List<DurationCheckEnum>() 
            { 
                DurationCheckEnum.InBetween, DurationCheckEnum.NotInBetween,
                DurationCheckEnum.InBetweenOrEqual,DurationCheckEnum.NotInBetweenOrEqual
            };

            //Left
            //Left
            //Left

            if (csv.GetField<string>("LeftDurationType") != null && !(String.IsNullOrWhiteSpace(csv.GetField<string>("LeftDurationType"))))
            {
                vs.LeftDuration = new RuleDuration();
                vs.LeftDuration.DurationCheckOperator = ParseNullableEnum<DurationCheckEnum>(csv.GetField<string>("LeftDurationType").Trim());
                vs.LeftDuration.TheDuration = csv.GetField<string>("LeftDurationDuration");
                vs.LeftDuration.TheDurationRightBoundary = csv.GetField<string>("LeftDurationDurationRightBoundary");

                // NotSet and IsMissing compare nothing, so both duration cells must be empty.
                if (vs.LeftDuration.DurationCheckOperator == DurationCheckEnum.NotSet ||
                    vs.LeftDuration.DurationCheckOperator == DurationCheckEnum.IsMissing)
                {
                    if ((!string.IsNullOrEmpty(vs.LeftDuration?.TheDuration)) ||
                    (!string.IsNullOrEmpty(vs.LeftDuration?.TheDurationRightBoundary)))
                        throw new Exception($"Rule {vs.RuleId} - Left Duration: TheDuration and TheDurationRightBoundary must be empty for NotSet and IsMissing operators.");
                }
                // Single-bound operators need TheDuration and must not have a right boundary.
                if (vs.LeftDuration.DurationCheckOperator != null
                    && !DurationsWithBoundry.Contains(vs.LeftDuration.DurationCheckOperator.Value)
                    && vs.LeftDuration.DurationCheckOperator != DurationCheckEnum.NotSet
                    && vs.LeftDuration.DurationCheckOperator != DurationCheckEnum.IsMissing)
                    if (vs.LeftDuration.TheDuration == null ||
                        vs.LeftDuration.TheDuration == ""
                        || vs.LeftDuration.TheDurationRightBoundary != null && vs.LeftDuration.TheDurationRightBoundary != "")
                        throw new Exception($"Rule {vs.RuleId} - Left Duration: Only TheDuration must be provided for operators other than InBetween and NotInBetween.");


                // Two-bound operators need both values to be non-empty.
                if (vs.LeftDuration.DurationCheckOperator != null && DurationsWithBoundry.Contains(vs.LeftDuration.DurationCheckOperator.Value))
                    if (vs.LeftDuration.TheDuration == null ||
                        vs.LeftDuration.TheDuration == ""
                        || vs.LeftDuration.TheDurationRightBoundary == null ||
                        vs.LeftDuration.TheDurationRightBoundary == "")
                        throw new Exception($"Rule {vs.RuleId} - Left Duration: Both TheDuration and TheDurationRightBoundary must be provided for InBetween and NotInBetween operators.");
                if (csv.GetField<string>("LeftDurationInRelation") != null)
                {
                    // Only "true" or "1" count as true, ignoring case and surrounding space. Any
                    // other text sets false.
                    vs.LeftDuration.InRelation = csv.GetField<string>("LeftDurationInRelation").Trim().ToLower() == "true"
                    || csv.GetField<string>("LeftDurationInRelation").Trim().ToLower() == "1" ? true : false;
                }
                if (csv.GetField<string>("LeftDurationBasedOnTheOnset") != null)
                {
                    vs.LeftDuration.BasedOnTheOnset = csv.GetField<string>("LeftDurationBasedOnTheOnset").Trim().ToLower() == "true"
                    || csv.GetField<string>("LeftDurationBasedOnTheOnset").Trim().ToLower() == "1" ? true : false;
                }
            }

            //Right
            //Right
            //Right
            if (csv.GetField<string>("RightDurationType") != null && !(String.IsNullOrWhiteSpace(csv.GetField<string>("RightDurationType"))))
            {
                vs.RightDuration = new RuleDuration();
                vs.RightDuration.DurationCheckOperator = ParseNullableEnum<DurationCheckEnum>(csv.GetField<string>("RightDurationType").Trim());
                vs.RightDuration.TheDuration = csv.GetField<string>("RightDurationDuration");
                vs.RightDuration.TheDurationRightBoundary = csv.GetField<string>("RightDurationDurationRightBoundary");
                // The right duration follows the same rules as the left one.
                if (vs.RightDuration.DurationCheckOperator == DurationCheckEnum.NotSet ||
                    vs.RightDuration.DurationCheckOperator == DurationCheckEnum.IsMissing)
                {
                    if ((!string.IsNullOrEmpty(vs.RightDuration?.TheDuration)) ||
                    (!string.IsNullOrEmpty(vs.RightDuration?.TheDurationRightBoundary)))
                        throw new Exception($"Rule {vs.RuleId} - Right Duration: TheDuration and TheDurationRightBoundary must be empty for NotSet and IsMissing operators.");
                }
                if (vs.RightDuration.DurationCheckOperator != null
                    && !DurationsWithBoundry.Contains(vs.RightDuration.DurationCheckOperator.Value)
                    && vs.RightDuration.DurationCheckOperator != DurationCheckEnum.NotSet
                    && vs.RightDuration.DurationCheckOperator != DurationCheckEnum.IsMissing)
                    if (vs.RightDuration.TheDuration == null ||
                        vs.RightDuration.TheDuration == ""
                        || vs.RightDuration.TheDurationRightBoundary != null && vs.RightDuration.TheDurationRightBoundary != "")
                        throw new Exception($"Rule {vs.RuleId} - Right Duration: Only TheDuration must be provided for operators other than InBetween and NotInBetween.");


                if (vs.RightDuration.DurationCheckOperator != null && DurationsWithBoundry.Contains(vs.RightDuration.DurationCheckOperator.Value))
                    if (vs.RightDuration.TheDuration == null ||
                        vs.RightDuration.TheDuration == ""
                        || vs.RightDuration.TheDurationRightBoundary == null ||
                        vs.RightDuration.TheDurationRightBoundary == "")
                        throw new Exception($"Rule {vs.RuleId} - Right Duration: Both TheDuration and TheDurationRightBoundary must be provided for InBetween and NotInBetween operators.");
                if (csv.GetField<string>("RightDurationInRelation") != null)
                {
                    vs.RightDuration.InRelation = csv.GetField<string>("RightDurationInRelation").Trim().ToLower() == "true"
                    || csv.GetField<string>("RightDurationInRelation").Trim().ToLower() == "1" ? true : false;
                }
                if (csv.GetField<string>("RightDurationBasedOnTheOnset") != null)
                {
                    vs.RightDuration.BasedOnTheOnset = csv.GetField<string>("RightDurationBasedOnTheOnset").Trim().ToLower() == "true"
                    || csv.GetField<string>("RightDurationBasedOnTheOnset").Trim().ToLower() == "1" ? true : false;
                }
            }
            // Type and Value must be given together. Each of the two checks covers one side of the
            // pair.
            if (!StringFieldIsNull(csv, "AdditionalConditionLeftType")
                    && StringFieldIsNull(csv, "AdditionalConditionLeftValue"))
            {
                throw new Exception($"Rule {vs.RuleId} - Additional Condition Left: The Value must be provided.");
            }
            if (!StringFieldIsNull(csv, "AdditionalConditionLeftValue")
                    && StringFieldIsNull(csv, "AdditionalConditionLeftType"))
            {
                throw new Exception($"Rule {vs.RuleId} - Additional Condition Left: Type must be provided if Value is provided.");
            }

            if (csv.GetField<string>("AdditionalConditionLeftType") != null && !(String.IsNullOrWhiteSpace(csv.GetField<string>("AdditionalConditionLeftType"))))
            {
                vs.AdditionalConditionLeft = new AdditionalCondition();
                // The type name is case-sensitive here, unlike in ParseNullableEnum.
                vs.AdditionalConditionLeft.Type = (AdditionalConditionTypeEnum) Enum.Parse(typeof(AdditionalConditionTypeEnum), csv.GetField<string>("AdditionalConditionLeftType").Trim()); 
                if(!StringFieldIsNull(csv, "AdditionalConditionLeftValue"))
                {
                    // Value is parsed as an int. A non-numeric value throws from CsvHelper's
                    // conversion.
                    vs.AdditionalConditionLeft.ValueSet = csv.GetField<int>("AdditionalConditionLeftValue");
                }
            }
            //Right
            //Right
            //Right
            if (!StringFieldIsNull(csv, "AdditionalConditionRightType") 
                && StringFieldIsNull(csv, "AdditionalConditionRightValue"))
            {
                throw new Exception($"Rule {vs.RuleId} - Additional Condition Right: The Value must be provided.");
            }
            if (!StringFieldIsNull(csv, "AdditionalConditionRightValue")
                    && StringFieldIsNull(csv, "AdditionalConditionRightType"))
            {
                throw new Exception($"Rule {vs.RuleId} - Additional Condition Right: Type must be provided if Value is provided.");
            }
            if (csv.GetField<string>("AdditionalConditionRightType") != null && !(String.IsNullOrWhiteSpace(csv.GetField<string>("AdditionalConditionRightType"))))
            {
                vs.AdditionalConditionRight = new AdditionalCondition();
                vs.AdditionalConditionRight.Type = (AdditionalConditionTypeEnum)Enum.Parse(typeof(AdditionalConditionTypeEnum), csv.GetField<string>("AdditionalConditionRightType").Trim()); 
                if (!StringFieldIsNull(csv, "AdditionalConditionRightValue"))
                {
                    vs.AdditionalConditionRight.ValueSet = csv.GetField<int>("AdditionalConditionRightValue");
                }
            }
            return vs;
        }
        /// <summary>
        /// Returns null for blank input. Parsing ignores case and surrounding spaces; any other
        /// unknown text throws.
        /// </summary>
        private static TEnum? ParseNullableEnum<TEnum>(string value) where TEnum : struct
        {
            if (String.IsNullOrWhiteSpace(value))
                return null;

            if (Enum.TryParse<TEnum>(value.Trim(), true, out var result))
                return result;

            throw new Exception($"Invalid {typeof(TEnum).Name} value: '{value}'");
        }

        /// <summary>
        /// Treats null, empty and whitespace-only cells the same.
        /// </summary>
        public static bool StringFieldIsNull(CsvReader csv, string column)
        {
            return csv.GetField<string>(column) == null || String.IsNullOrWhiteSpace(csv.GetField<string>(column));
        }



    }
}
