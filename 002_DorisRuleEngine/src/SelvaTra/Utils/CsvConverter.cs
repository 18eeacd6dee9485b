/*
 * Loads value sets and rules from CSV or XLSX files into Set and Rule objects using CsvHelper; a
 * workbook is first converted by MiniExcel into a temporary comma-separated file. The two public
 * File methods choose a reader by extension and return an empty list when the file does not exist.
 * The CsvFile methods read a header row and then pass each data row to VSFromCSV or RuleFromCSV.
 * Columns are looked up by header name, so column order does not matter, and most optional columns
 * fall back to an empty string, an empty list or null when the header lacks them. Rule rows are
 * also checked for consistent duration and additional-condition settings, and the first bad row
 * stops the whole load with an exception naming the rule id.
 */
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
    /// <summary>
    /// Stateless static helper; the only thing shared between calls is the temp directory, where
    /// xlsx loads write and delete files named tmpcsv_*.
    /// </summary>
    public static class CsvConverter
    {
        public static List<Set> GetValueSetsFromFile(string fn, string sep = ";")
        {
            // A missing file gives an empty list, so callers cannot tell an absent file from one
            // that has only a header row.
            if (!File.Exists(fn))
            {
                return new List<Set>();
            }
            // The extension is lower-cased before comparing, so "Sets.CSV" and "Sets.csv" take the
            // same path.
            if (Path.GetExtension(fn).ToLower() == ".csv")
            {
                return GetValueSetsFromCsvFile(fn, sep);
            }
            else if (Path.GetExtension(fn).ToLower() == ".xlsx")
            {
                // --- Clean up all prior extracted CSVs before extracting this one ---
                foreach (var stale in Directory.GetFiles(Path.GetTempPath(), "tmpcsv_*"))
                {
                    // Deletes every file matching tmpcsv_* in the temp directory, including ones
                    // left by rule loads; a failure, such as a file still held open elsewhere, is
                    // swallowed so cleanup never stops the load.
                    try { File.Delete(stale); } catch { }
                }

                // A fresh GUID in the name keeps this file apart from any other tmpcsv_ file; it
                // is not deleted after reading, so it stays until the cleanup at the start of a
                // later xlsx load.
                string fn2 = Path.Combine(Path.GetTempPath(), "tmpcsv_" + Guid.NewGuid().ToString() + ".csv");
                MiniExcel.ConvertXlsxToCsv(fn, fn2);
                // The assignment overwrites sep with "," and passes that value on, so the caller's
                // separator is not used for the converted file.
                return GetValueSetsFromCsvFile(fn2, sep = ",");
            }
            else
            {
                // Any extension other than .csv or .xlsx ends here, for example ".txt" or a file
                // name with no extension.
                throw new Exception("Unsupported file format for Value Sets. Only CSV files are supported.");
            }
        }
        /// <summary>
        /// Can be called directly when the file is known to be CSV; unlike GetValueSetsFromFile it
        /// does not check that the file exists, so a missing fn fails when the StreamReader opens
        /// it.
        /// </summary>
        public static List<Set> GetValueSetsFromCsvFile(string fn, string sep = ";")
        {
            List<Set> vsets = new List<Set>();
            // InvariantCulture keeps number parsing the same on every machine locale; setting
            // MissingFieldFound to null stops CsvHelper raising its missing-field error for short
            // rows.
            CsvConfiguration cc = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                Delimiter = sep,
                MissingFieldFound = null
            };
            // leaveOpen is false, so disposing the CsvReader also closes the StreamReader.
            using (var sr = new StreamReader(fn))
            using (var csv = new CsvReader(sr, cc, false))
            {
                {
                    // The first Read loads the header line and ReadHeader registers it; every
                    // later GetField by column name depends on these two calls, and without them
                    // name lookups have nothing to match.
                    csv.Read();
                    csv.ReadHeader();
                    // Each further Read moves to the next data row, and the loop ends at end of
                    // file, so a header-only file gives an empty list.
                    while (csv.Read())
                    {
                        // Rows are mapped in file order, so the returned list keeps the order of
                        // the file.
                        vsets.Add(VSFromCSV(csv));
                    }
                }
            }
            return vsets;
        }
        /// <summary>
        /// Uses the same dispatch as GetValueSetsFromFile; ruleId is the first id handed to rows
        /// that carry no positive RuleId of their own.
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
                    // Same temp cleanup as the value-set loader, and it also removes files left
                    // there by value-set loads.
                    try { File.Delete(stale); } catch { }
                }

                string fn2 = Path.Combine(Path.GetTempPath(), "tmpcsv_" + Guid.NewGuid().ToString() + ".csv");
                MiniExcel.ConvertXlsxToCsv(fn, fn2);
                // As in the value-set path, sep is overwritten with "," before the call.
                return GetRulesFromCsvFile(fn2, ruleId, sep = ",");
            }
            else
            {
                throw new Exception("Unsupported file format for Rules. Only CSV files are supported.");
            }
        }
        /// <summary>
        /// ruleId goes up once per data row whether or not that row uses it: with the default
        /// 1000000, if rows 1 and 3 lack a positive RuleId they get 1000000 and 1000002.
        /// </summary>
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
                    // The header is handled the same way as in the value-set reader; it must be
                    // read before RuleFromCSV looks up columns by name.
                    csv.Read();
                    csv.ReadHeader();
                    while (csv.Read())
                    {
                        // ruleId++ passes the current value and then increments it, so each row
                        // sees the next number in sequence.
                        rules.Add(RuleFromCSV(csv, ruleId++));
                    }
                }
            }
            return rules;
        }
        /// <summary>
        /// Maps the current CSV row to a Set; ValueSetId is the only column read without first
        /// checking that the header contains it.
        /// </summary>
        private static Set VSFromCSV(CsvReader csv)
        {
            Set vs = new Set();
            // A zero or negative id is ignored, and the Set keeps whatever ValueSetId its
            // constructor gives it.
            if (csv.GetField<int>("ValueSetId") > 0)
            {
                vs.ValueSetId = csv.GetField<int>("ValueSetId");
            }
            // Optional columns are detected by exact header-name match against HeaderRecord, so a
            // header written with different case, such as "name", is treated as absent.
            if (csv.Context.Reader.HeaderRecord.Contains("Name"))
                vs.Name = csv.GetField<string>("Name");
            else
                vs.Name = "";
            // Tags are split on commas and trimmed, so "a, b ,c" becomes ["a","b","c"]; an empty
            // cell gives a one-element list holding "".
            if (csv.Context.Reader.HeaderRecord.Contains("Tags"))
                vs.Tags = (from s in csv.GetField<string>("Tags").Split(",") select s.Trim()).ToList();
            else
                vs.Tags = new List<string>();
            if (csv.Context.Reader.HeaderRecord.Contains("Description"))
                vs.Description = csv.GetField<string>("Description");
            else
                vs.Description = "";
            // Unlike Tags, a present but empty Include cell becomes null rather than a list, so
            // null means both "no column" and "no values".
            if (csv.Context.Reader.HeaderRecord.Contains("Include"))
                vs.Include = (csv.GetField<string>("Include") != null && csv.GetField<string>("Include") != "") ? 
                    (from s in csv.GetField<string>("Include").Split(",") select s.Trim()).ToList() : null;
            else
                vs.Include = null;
            // Each comma-separated entry is parsed with int.Parse, so "3, 7" becomes [3, 7], and a
            // non-numeric entry such as "x" throws a FormatException that stops the load.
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
        /// Builds one Rule from the current row: optional text columns get defaults, then the left
        /// and right duration groups and additional-condition groups are validated, and any
        /// inconsistency throws with the rule id in the message.
        /// </summary>
        private static Rule RuleFromCSV(CsvReader csv, int ruleId)
        {
            Rule rule = new Rule();
            // A positive RuleId in the file wins; zero or a negative value takes the counter value
            // passed in by the caller.
            if (csv.GetField<int>("RuleId")>0)
            {
                rule.RuleId = csv.GetField<int>("RuleId");
            }
            else
            {
                rule.RuleId = ruleId;
            }
            if (csv.Context.Reader.HeaderRecord.Contains("Name"))
                rule.Name = csv.GetField<string>("Name");
            else
                rule.Name = "";
            if (csv.Context.Reader.HeaderRecord.Contains("RefGuideReference"))
                rule.RefGuideReference = csv.GetField<string>("RefGuideReference");
            else
                rule.RefGuideReference = "";
            if (csv.Context.Reader.HeaderRecord.Contains("Description"))
                rule.Description = csv.GetField<string>("Description");
            else
                rule.Description = "";
            if (csv.Context.Reader.HeaderRecord.Contains("Tags"))
                rule.Tags = (from s in csv.GetField<string>("Tags").Split(",") select s.Trim()).ToList();
            else
                rule.Tags = new List<string>();
            // Each comma-separated RuleType name goes through Enum.Parse, which is case-sensitive
            // and throws on an unknown name, unlike the ParseNullableEnum used for other enum
            // columns.
            if (csv.Context.Reader.HeaderRecord.Contains("RuleType"))
                rule.RuleType = (from s in csv.GetField<string>("RuleType").Split(",") select (RuleTypeEnum) Enum.Parse(typeof(RuleTypeEnum), s.Trim())).ToList();
            else
                rule.RuleType = new List<RuleTypeEnum>();
            if (csv.Context.Reader.HeaderRecord.Contains("CodeTo"))
                rule.CodeTo = csv.GetField<string>("CodeTo");
            else
                rule.CodeTo = "";
            if (csv.Context.Reader.HeaderRecord.Contains("OutputFormatting"))
                rule.OutputFormatting = csv.GetField<string>("OutputFormatting");
            else
                rule.OutputFormatting = "";
            if (csv.Context.Reader.HeaderRecord.Contains("RuleExpression"))
                rule.RuleExpression = csv.GetField<string>("RuleExpression");
            else
                rule.RuleExpression = "";
            // The default for an absent column here is null, not the empty string used for the
            // other text columns.
            if (csv.Context.Reader.HeaderRecord.Contains("AdditionalInstructionMessage"))
                rule.AdditionalInstructionMessage = csv.GetField<string>("AdditionalInstructionMessage");
            else
                rule.AdditionalInstructionMessage = null;
            // ParseNullableEnum gives null for a blank cell and throws for a name it does not
            // recognize.
            if (csv.Context.Reader.HeaderRecord.Contains("AdditionalInstructionType"))
                rule.AdditionalInstructionType = ParseNullableEnum<RuleInstructionMessageType>(csv.GetField<string>("AdditionalInstructionType"));
            else
                rule.AdditionalInstructionType = null;

            //Left
            if (csv.GetField<int?>("Left")!=null)
            {
                // Runs only when the Left cell reads as a non-null int?; a blank cell leaves Left
                // at its default.
                rule.Left = csv.GetField<int>("Left");
            }
            // When the column is missing the check defaults to NonMissing, but a present blank
            // cell gives null, so these two cases end differently.
            if (csv.Context.Reader.HeaderRecord.Contains("AdditionalConditionCheckLeft"))
                rule.AdditionalConditionCheckLeft = ParseNullableEnum<CauseUnaryOperation>(csv.GetField<string>("AdditionalConditionCheckLeft"));
            else
                rule.AdditionalConditionCheckLeft = CauseUnaryOperation.NonMissing;

            //Right
            if (csv.GetField<int?>("Right") != null)
            {
                rule.Right = csv.GetField<int>("Right");
            }
            if (csv.Context.Reader.HeaderRecord.Contains("AdditionalConditionCheckRight"))
                rule.AdditionalConditionCheckRight = ParseNullableEnum<CauseUnaryOperation>(csv.GetField<string>("AdditionalConditionCheckRight"));
            else
                rule.AdditionalConditionCheckRight = CauseUnaryOperation.NonMissing;

            // A RightSet whose Include, IncludeSets, Exclude and ExcludeSets are all null or empty
            // is cleared to null, so later code sees no set rather than an empty one.
            if(rule.RightSet != null)
            {
                if((rule.RightSet.Include== null || rule.RightSet.Include.Count==0) && 
                    (rule.RightSet.IncludeSets == null || rule.RightSet.IncludeSets.Count == 0) &&
                    (rule.RightSet.Exclude == null || rule.RightSet.Exclude.Count == 0) &&
                    (rule.RightSet.ExcludeSets == null || rule.RightSet.ExcludeSets.Count == 0))
                {
                    rule.RightSet = null;
                }
            }

            // These four operators take a range and so need both TheDuration and
            // TheDurationRightBoundary; every other operator is checked against a single value.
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
                // This block runs only when LeftDurationType holds non-whitespace text; otherwise
                // LeftDuration keeps its default and no duration checks apply.
                rule.LeftDuration = new RuleDuration();
                // The type is trimmed and matched case-insensitively, so " inbetween " becomes
                // InBetween; an unknown name throws, so the operator is never null after this
                // line.
                rule.LeftDuration.DurationCheckOperator = ParseNullableEnum<DurationCheckEnum>(csv.GetField<string>("LeftDurationType").Trim());
                rule.LeftDuration.TheDuration = csv.GetField<string>("LeftDurationDuration");
                rule.LeftDuration.TheDurationRightBoundary = csv.GetField<string>("LeftDurationDurationRightBoundary");

                // NotSet and IsMissing take no values, so any non-empty text in either duration
                // cell throws; because IsNullOrEmpty is used, a cell holding only spaces also
                // counts as filled.
                if (rule.LeftDuration.DurationCheckOperator == DurationCheckEnum.NotSet ||
                    rule.LeftDuration.DurationCheckOperator == DurationCheckEnum.IsMissing)
                {
                    if ((!string.IsNullOrEmpty(rule.LeftDuration?.TheDuration)) ||
                    (!string.IsNullOrEmpty(rule.LeftDuration?.TheDurationRightBoundary)))
                        throw new Exception($"Rule {rule.RuleId} - Left Duration: TheDuration and TheDurationRightBoundary must be empty for NotSet and IsMissing operators.");
                }
                // Single-value operators need TheDuration and must leave the right boundary empty:
                // a value of "30" with boundary "" passes, while an empty value or any boundary
                // text throws.
                if (rule.LeftDuration.DurationCheckOperator != null
                    && !DurationsWithBoundry.Contains(rule.LeftDuration.DurationCheckOperator.Value)
                    && rule.LeftDuration.DurationCheckOperator != DurationCheckEnum.NotSet
                    && rule.LeftDuration.DurationCheckOperator != DurationCheckEnum.IsMissing)
                    if (rule.LeftDuration.TheDuration == null ||
                        rule.LeftDuration.TheDuration == ""
                        || rule.LeftDuration.TheDurationRightBoundary != null && rule.LeftDuration.TheDurationRightBoundary != "")
                        throw new Exception($"Rule {rule.RuleId} - Left Duration: Only TheDuration must be provided for operators other than InBetween and NotInBetween.");


                // Range operators need both cells: InBetween with duration "10" and boundary ""
                // throws, while "10" and "20" pass.
                if (rule.LeftDuration.DurationCheckOperator != null && DurationsWithBoundry.Contains(rule.LeftDuration.DurationCheckOperator.Value))
                    if (rule.LeftDuration.TheDuration == null ||
                        rule.LeftDuration.TheDuration == ""
                        || rule.LeftDuration.TheDurationRightBoundary == null ||
                        rule.LeftDuration.TheDurationRightBoundary == "")
                        throw new Exception($"Rule {rule.RuleId} - Left Duration: Both TheDuration and TheDurationRightBoundary must be provided for InBetween and NotInBetween operators.");
                if (csv.GetField<string>("LeftDurationInRelation") != null)
                {
                    // Only "true" or "1", after trimming and lower-casing, give true; any other
                    // text such as "yes" gives false, and a null field leaves the property unset.
                    rule.LeftDuration.InRelation = csv.GetField<string>("LeftDurationInRelation").Trim().ToLower() == "true"
                    || csv.GetField<string>("LeftDurationInRelation").Trim().ToLower() == "1" ? true : false;
                }
                if (csv.GetField<string>("LeftDurationBasedOnTheOnset") != null)
                {
                    rule.LeftDuration.BasedOnTheOnset = csv.GetField<string>("LeftDurationBasedOnTheOnset").Trim().ToLower() == "true"
                    || csv.GetField<string>("LeftDurationBasedOnTheOnset").Trim().ToLower() == "1" ? true : false;
                }
            }

            //Right
            //Right
            //Right
            if (csv.GetField<string>("RightDurationType") != null && !(String.IsNullOrWhiteSpace(csv.GetField<string>("RightDurationType"))))
            {
                // Mirrors the left-duration block using the Right columns, with the same three
                // operator checks in the same order.
                rule.RightDuration = new RuleDuration();
                rule.RightDuration.DurationCheckOperator = ParseNullableEnum<DurationCheckEnum>(csv.GetField<string>("RightDurationType").Trim());
                rule.RightDuration.TheDuration = csv.GetField<string>("RightDurationDuration");
                rule.RightDuration.TheDurationRightBoundary = csv.GetField<string>("RightDurationDurationRightBoundary");
                if (rule.RightDuration.DurationCheckOperator == DurationCheckEnum.NotSet ||
                    rule.RightDuration.DurationCheckOperator == DurationCheckEnum.IsMissing)
                {
                    if ((!string.IsNullOrEmpty(rule.RightDuration?.TheDuration)) ||
                    (!string.IsNullOrEmpty(rule.RightDuration?.TheDurationRightBoundary)))
                        throw new Exception($"Rule {rule.RuleId} - Right Duration: TheDuration and TheDurationRightBoundary must be empty for NotSet and IsMissing operators.");
                }
                if (rule.RightDuration.DurationCheckOperator != null
                    && !DurationsWithBoundry.Contains(rule.RightDuration.DurationCheckOperator.Value)
                    && rule.RightDuration.DurationCheckOperator != DurationCheckEnum.NotSet
                    && rule.RightDuration.DurationCheckOperator != DurationCheckEnum.IsMissing)
                    if (rule.RightDuration.TheDuration == null ||
                        rule.RightDuration.TheDuration == ""
                        || rule.RightDuration.TheDurationRightBoundary != null && rule.RightDuration.TheDurationRightBoundary != "")
                        throw new Exception($"Rule {rule.RuleId} - Right Duration: Only TheDuration must be provided for operators other than InBetween and NotInBetween.");


                if (rule.RightDuration.DurationCheckOperator != null && DurationsWithBoundry.Contains(rule.RightDuration.DurationCheckOperator.Value))
                    if (rule.RightDuration.TheDuration == null ||
                        rule.RightDuration.TheDuration == ""
                        || rule.RightDuration.TheDurationRightBoundary == null ||
                        rule.RightDuration.TheDurationRightBoundary == "")
                        throw new Exception($"Rule {rule.RuleId} - Right Duration: Both TheDuration and TheDurationRightBoundary must be provided for InBetween and NotInBetween operators.");
                if (csv.GetField<string>("RightDurationInRelation") != null)
                {
                    rule.RightDuration.InRelation = csv.GetField<string>("RightDurationInRelation").Trim().ToLower() == "true"
                    || csv.GetField<string>("RightDurationInRelation").Trim().ToLower() == "1" ? true : false;
                }
                if (csv.GetField<string>("RightDurationBasedOnTheOnset") != null)
                {
                    rule.RightDuration.BasedOnTheOnset = csv.GetField<string>("RightDurationBasedOnTheOnset").Trim().ToLower() == "true"
                    || csv.GetField<string>("RightDurationBasedOnTheOnset").Trim().ToLower() == "1" ? true : false;
                }
            }
            // The type and value of an additional condition must come together; StringFieldIsNull
            // treats whitespace as empty, so a type with a blank value, or a value with a blank
            // type, throws.
            if (!StringFieldIsNull(csv, "AdditionalConditionLeftType")
                    && StringFieldIsNull(csv, "AdditionalConditionLeftValue"))
            {
                throw new Exception($"Rule {rule.RuleId} - Additional Condition Left: The Value must be provided.");
            }
            if (!StringFieldIsNull(csv, "AdditionalConditionLeftValue")
                    && StringFieldIsNull(csv, "AdditionalConditionLeftType"))
            {
                throw new Exception($"Rule {rule.RuleId} - Additional Condition Left: Type must be provided if Value is provided.");
            }

            // Reached with a type only when its value is also filled; the type is parsed with
            // case-sensitive Enum.Parse, which throws on an unknown name.
            if (csv.GetField<string>("AdditionalConditionLeftType") != null && !(String.IsNullOrWhiteSpace(csv.GetField<string>("AdditionalConditionLeftType"))))
            {
                rule.AdditionalConditionLeft = new AdditionalCondition();
                rule.AdditionalConditionLeft.Type = (AdditionalConditionTypeEnum) Enum.Parse(typeof(AdditionalConditionTypeEnum), csv.GetField<string>("AdditionalConditionLeftType").Trim()); 
                if(!StringFieldIsNull(csv, "AdditionalConditionLeftValue"))
                {
                    // The value cell is converted to int, and text that is not a whole number
                    // makes GetField throw.
                    rule.AdditionalConditionLeft.ValueSet = csv.GetField<int>("AdditionalConditionLeftValue");
                }
            }
            //Right
            //Right
            //Right
            if (!StringFieldIsNull(csv, "AdditionalConditionRightType") 
                && StringFieldIsNull(csv, "AdditionalConditionRightValue"))
            {
                throw new Exception($"Rule {rule.RuleId} - Additional Condition Right: The Value must be provided.");
            }
            if (!StringFieldIsNull(csv, "AdditionalConditionRightValue")
                    && StringFieldIsNull(csv, "AdditionalConditionRightType"))
            {
                throw new Exception($"Rule {rule.RuleId} - Additional Condition Right: Type must be provided if Value is provided.");
            }
            if (csv.GetField<string>("AdditionalConditionRightType") != null && !(String.IsNullOrWhiteSpace(csv.GetField<string>("AdditionalConditionRightType"))))
            {
                // Uses the same pairing checks and parsing as the left condition, applied to the
                // Right columns.
                rule.AdditionalConditionRight = new AdditionalCondition();
                rule.AdditionalConditionRight.Type = (AdditionalConditionTypeEnum)Enum.Parse(typeof(AdditionalConditionTypeEnum), csv.GetField<string>("AdditionalConditionRightType").Trim()); 
                if (!StringFieldIsNull(csv, "AdditionalConditionRightValue"))
                {
                    rule.AdditionalConditionRight.ValueSet = csv.GetField<int>("AdditionalConditionRightValue");
                }
            }
            return rule;
        }
        /// <summary>
        /// Turns a cell into a nullable enum: blank or null gives null, a name matched
        /// case-insensitively after trimming gives its value, and anything else throws;
        /// Enum.TryParse also accepts a numeric string such as "2".
        /// </summary>
        private static TEnum? ParseNullableEnum<TEnum>(string value) where TEnum : struct
        {
            if (String.IsNullOrWhiteSpace(value))
                return null;

            if (Enum.TryParse<TEnum>(value.Trim(), true, out var result))
                return result;

            // The message quotes the raw, untrimmed text so it shows exactly what the file held.
            throw new Exception($"Invalid {typeof(TEnum).Name} value: '{value}'");
        }

        /// <summary>
        /// Blank test used by the additional-condition checks, true for null, empty or
        /// whitespace-only cells.
        /// </summary>
        public static bool StringFieldIsNull(CsvReader csv, string column)
        {
            return csv.GetField<string>(column) == null || String.IsNullOrWhiteSpace(csv.GetField<string>(column));
        }



    }
}
