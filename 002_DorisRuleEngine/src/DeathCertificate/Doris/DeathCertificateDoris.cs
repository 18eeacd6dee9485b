/*
 * Holds one death certificate in the rule engine's working form and moves it between JSON, an XML
 * layout with one element per line part, and the standard certificate model. Build resolves the
 * written codes or URIs of each Part 1 line, of Part 2 and of the stated cause into conditions
 * through the classification handler. Problems that still allow coding go to UCComputed.Warnings;
 * the rest end Build in a single ArgumentException, and Build finishes by expanding Part 1 into
 * Part1Sequences. The CodEdit methods do similar resolution and checks but return reports instead
 * of throwing. After Build, query helpers locate the computed and stated cause among the lines,
 * and StoreCompiled must run before the parameterless LoadCompiled restores its snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DorisRuleEngine;
using DorisRuleEngine.CodEditEngine;
using DorisRuleEngine.DeathCertificate.Other;
using DorisRuleEngine.Engine;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Expressions.DurationNS;
using Newtonsoft.Json;
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.PostCoordination;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    using System.Numerics;
    /// <summary>
    /// Certificate as the engine works on it. Public properties carry their JSON names, while the
    /// JsonIgnore and NonSerialized members hold state that exists only during a run: sequences,
    /// their condition mapping, per-sequence results and the compiled snapshot.
    /// </summary>
    [Serializable]
    public class DeathCertificateDoris
    {

        // Original case ID 
        [JsonProperty("CertificateKey", NullValueHandling = NullValueHandling.Ignore)]
        public string CertificateKey { get; set; }

        // Original user ID 
        [JsonProperty("Issuer", NullValueHandling = NullValueHandling.Ignore)]
        public string Issuer { get; set; }


        // Comments
        [JsonProperty("Comments", NullValueHandling = NullValueHandling.Ignore)]
        public string Comments { get; set; }


        // Free text
        [JsonProperty("FreeText", NullValueHandling = NullValueHandling.Ignore)]
        public string FreeText { get; set; }


        // Version of ICD10 - user's version
        [JsonProperty("ICDVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string ICDVersion { get; set; }


        // Minor version of ICD10 - user's version
        [JsonProperty("ICDMinorVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string ICDMinorVersion { get; set; }


        // UCOD selected by user
        [JsonProperty("UCStated", NullValueHandling = NullValueHandling.Ignore)]
        public Condition UCStated { get; set; }


        // UCOD found by DoRIS
        [JsonProperty("UCComputed", NullValueHandling = NullValueHandling.Ignore)]
        public UCComputed UCComputed { get; set; }

        /// <summary>
        /// Build replaces a null value with an empty record and otherwise normalises the age and
        /// sex on it; the parameterless constructor starts it non-null.
        /// </summary>
        [JsonProperty("AdministrativeData", NullValueHandling = NullValueHandling.Ignore)]
        public AdministrativeData AdministrativeData { get; set; }

        // List of conditions selected by user to start the death process
        [JsonProperty("Part1")]
        public List<Field> Part1 { get; set; }

        /// <summary>
        /// Every combination of one condition per Part 1 line, each held as a list of
        /// single-condition fields, produced by ComputeSequences at the end of Build;
        /// MapSequenceCond later swaps its conditions for copies.
        /// </summary>
        [JsonIgnore]
        public List<List<Field>> Part1Sequences { get; set; }

        [JsonIgnore]
        public List<Field> SavedSequences { get; set; }

        /// <summary>
        /// Filled by MapSequenceCond: each copied condition in Part1Sequences maps back to the
        /// certificate condition it was copied from, so a result found on a sequence can be traced
        /// to the original line.
        /// </summary>
        [JsonIgnore]
        public Dictionary<Condition, Condition> Part1SequencesMapping { get; set; }

        /// <summary>
        /// One result per entry of Part1Sequences, in the same order; Build creates them empty, so
        /// index i belongs to sequence i.
        /// </summary>
        [JsonIgnore]
        public List<UCComputed> UCComputedSequences { get; set; }

        // List of conditions selected by user as comment
        [JsonProperty("Part2")]
        public Field Part2 { get; set; }

        // Surgery data
        [JsonProperty("Surgery", NullValueHandling = NullValueHandling.Ignore)]
        public Surgery Surgery { get; set; }

        // Autopsy data
        [JsonProperty("Autopsy", NullValueHandling = NullValueHandling.Ignore)]
        public Autopsy Autopsy { get; set; }

        // Manner of death data
        [JsonProperty("MannerOfDeath", NullValueHandling = NullValueHandling.Ignore)]
        public MannerOfDeathStandard MannerOfDeath { get; set; }

        // Fetal or infant death data
        [JsonProperty("FetalOrInfantDeath", NullValueHandling = NullValueHandling.Ignore)]
        public FetalOrInfantDeath FetalOrInfantDeath { get; set; }

        // Maternal death data
        [JsonProperty("MaternalDeath", NullValueHandling = NullValueHandling.Ignore)]
        public MaternalDeath MaternalDeath { get; set; }

        /// <summary>
        /// Extra status and code lists carried by the XML format; FromXMLElement fills it and
        /// ToXMLElement writes it back, with default Status, Reject and Coding elements when it is
        /// null. It is never written to JSON.
        /// </summary>
        [JsonIgnore]
        public AdditionalIris AdditionalIris { get; set; }

        /// <summary>
        /// Snapshot of each Part 1 condition's IsPotentialUCOD flag, keyed by the Field and
        /// Condition objects; LoadCompiled() looks entries up with those same objects, so it must
        /// run after StoreCompiled and on an unchanged Part1.
        /// </summary>
        [NonSerialized]
        private Dictionary<Field, Dictionary<Condition, bool>> _storePotentialCompiled = null;

        /// <summary>
        /// Snapshot of the computed cause as code, then linearization URI, then the condition
        /// object, taken by StoreCompiled and restored by the parameterless LoadCompiled.
        /// </summary>
        [NonSerialized]
        private KeyValuePair<string, KeyValuePair<string, Condition>> _storeUCODCompiled;

        /// <summary>
        /// Builds a multi-line text dump. UCStated must be non-null because its Code is read
        /// unconditionally, while the optional sections are appended only when present. Part 1
        /// shows one row per field that has entries, with codes joined by commas, so empty lines
        /// are skipped rather than shown blank.
        /// </summary>
        public override string ToString()
        {
            string aux = "Death Certificate:";
            aux += "\r\n\tKey: " + CertificateKey;
            aux += "\r\n\tIssuer: " + Issuer;
            aux += "\r\n\tFreeText: " + FreeText;
            aux += "\r\n\tComments: " + Comments;
            aux += "\r\n\tICD version: " + ICDVersion;
            aux += "\r\n\tICD minor version: " + ICDMinorVersion;
            aux += "\r\n\tUCCodeStated: " + UCStated.Code;
            if (AdministrativeData != null)
            {
                aux += "\r\n" + AdministrativeData.ToString();
            }
            if (Part1 is { Count: > 0 })
            {
                aux += "\r\nPart1: \t" + string.Join("\r\n\t", Part1.Where(x => x.Conditions.Any()).Select(x => string.Join(", ", x.Conditions.Select(c => c.Code))));
            }

            if (Part2 != null)
            {
                aux += "\r\nPart2: " + string.Join(", ", Part2.Conditions.Select(c => c.Code));
            }
            if (Surgery != null)
            {
                aux += "\r\n" + Surgery.ToString();
            }
            if (Autopsy != null)
            {
                aux += "\r\n" + Autopsy.ToString();
            }
            if (MannerOfDeath != null)
            {
                aux += "\r\n" + MannerOfDeath.ToString();
            }
            if (FetalOrInfantDeath != null)
            {
                aux += "\r\n" + FetalOrInfantDeath.ToString();
            }
            if (MaternalDeath != null)
            {
                aux += "\r\n" + MaternalDeath.ToString();
            }
            if (UCComputed != null)
            {
                aux += "\r\n\r\nUCComputed: " + "\r\n" + UCComputed.ToString();
            }
            return aux;
        }

        /// <summary>
        /// Walks a dotted path of public property names with reflection; for example
        /// "AdministrativeData.Sex" reads AdministrativeData and then Sex on it. A null value
        /// part-way returns null instead of failing, and a name that is not a public property of
        /// the current type throws ArgumentException.
        /// </summary>
        public static object GetValueFromInstancePath(object instance, string path)
        {
            var propertyNamesarr = path.Split('.');

            Type type = instance.GetType();

            foreach (var propertyName in propertyNamesarr)
            {
                var pi = type.GetProperty(propertyName);

                if (pi != null)
                {
                    instance = pi.GetValue(instance, null);
                    if (instance == null)
                    {
                        return null;
                    }
                    else
                    {
                        // Continues with the declared property type, not the runtime type of the
                        // value, so members that exist only on a derived type of that property
                        // cannot be reached.
                        type = pi.PropertyType;
                    }
                }
                else
                {
                    throw new ArgumentException("Properties path is not correct");
                }
            }

            return instance;
        }

        /// <summary>
        /// Records the computed cause and every Part 1 condition's potential-cause flag so that a
        /// later LoadCompiled can undo changes made by another evaluation. Part 2 flags are not
        /// recorded. UCComputed.UC must be set, and ToDictionary throws if Part1 holds the same
        /// field twice or a field holds the same condition twice, as those types compare them.
        /// </summary>
        public void StoreCompiled()
        {
            _storeUCODCompiled = new KeyValuePair<string, KeyValuePair<string, Condition>>(UCComputed.UC.Code,
                            new KeyValuePair<string, Condition>(UCComputed.UC.LinearizationURI, UCComputed.UC));

            _storePotentialCompiled = Part1.ToDictionary(f => f,
                f => f.Conditions.ToDictionary(c => c, c => c.IsPotentialUCOD));
        }

        /// <summary>
        /// Same snapshot as StoreCompiled, but handed back to the caller instead of being kept in
        /// the private fields. Several snapshots can therefore exist, each restorable through the
        /// LoadCompiled overload that takes one.
        /// </summary>
        public KeyValuePair<KeyValuePair<string, KeyValuePair<string, Condition>>, Dictionary<Field, Dictionary<Condition, bool>>> getCompiled()
        {
            return new KeyValuePair<KeyValuePair<string, KeyValuePair<string, Condition>>, Dictionary<Field, Dictionary<Condition, bool>>>(
                new KeyValuePair<string, KeyValuePair<string, Condition>>(UCComputed.UC.Code, new KeyValuePair<string, Condition>(UCComputed.UC.LinearizationURI, UCComputed.UC)),
                Part1.ToDictionary(f => f, f => f.Conditions.ToDictionary(c => c, c => c.IsPotentialUCOD)));
        }

        /// <summary>
        /// Restores the flags by looking each current field and condition up in the snapshot, which
        /// throws KeyNotFoundException for any object added since StoreCompiled. The code and URI
        /// are written onto the current UC before UC is replaced by the saved condition object, so
        /// the final UC is the stored instance.
        /// </summary>
        public void LoadCompiled()
        {
            Part1.ForEach(f => f.Conditions.ForEach(c => c.IsPotentialUCOD = _storePotentialCompiled[f][c]));
            UCComputed.UC.Code = _storeUCODCompiled.Key;
            UCComputed.UC.LinearizationURI = _storeUCODCompiled.Value.Key;
            UCComputed.UC = _storeUCODCompiled.Value.Value;
        }

        /// <summary>
        /// Restores from a snapshot returned by getCompiled, with the same lookup rules and step
        /// order as the parameterless overload.
        /// </summary>
        public void LoadCompiled(KeyValuePair<KeyValuePair<string, KeyValuePair<string, Condition>>, Dictionary<Field, Dictionary<Condition, bool>>> storeCompiled)
        {
            Part1.ForEach(f => f.Conditions.ForEach(c => c.IsPotentialUCOD = storeCompiled.Value[f][c]));
            UCComputed.UC.Code = storeCompiled.Key.Key;
            UCComputed.UC.LinearizationURI = storeCompiled.Key.Value.Key;
            UCComputed.UC = storeCompiled.Key.Value.Value;
        }

        /// <summary>
        /// Only the resolved concept decides: a stated cause with a code but no concept counts as
        /// absent. UCStated must not be null.
        /// </summary>
        public bool HasUCConceptStated()
        {
            if (UCStated.Concept != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets either a boolean value indicating if there is a UCC for the deathcertificate
        /// </summary>
        /// <returns></returns>
        public bool HasUCConceptComputed()
        {
            // The pattern already rules out a null UCComputed and a null UC, so only the concept
            // decides the result.
            if (UCComputed is { UC: not null } && UCComputed.UC != null && UCComputed.UC.Concept != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Discards the computed result, warnings included, and clears every Part 1 and Part 2
        /// potential-cause flag.
        /// </summary>
        public void CleanCompiled()
        {
            UCComputed = new UCComputed();
            ResetPotentialUCOD();
        }

        /// <summary>
        /// Leaves empty strings, which UpdateUC treats as missing text and refills for ICD-10 and
        /// SMoL; DeleteUCOD leaves nulls instead.
        /// </summary>
        public void CleanUCOD()
        {
            UCComputed.UC = new Condition();
            UCComputed.UC.Code = "";
            UCComputed.UC.Text = "";
            UCComputed.UC.LinearizationURI = "";
        }

        public void ResetPotentialUCOD()
        {
            // Part2 must be non-null here; an empty Part1 simply does nothing.
            Part1.ForEach(f => f.Conditions.ForEach(c => c.IsPotentialUCOD = false));
            Part2.Conditions.ForEach(c => c.IsPotentialUCOD = false);
        }

        /// <summary>
        /// Counts Part 1 lines holding at least one entry, null entries included; GetFieldsCount
        /// gives the same number.
        /// </summary>
        public int GetRealFieldsCount()
        {
            return Part1.Where(x => x.Conditions.Count > 0).ToArray().Length;
        }

        public int GetFieldsCount()
        {
            return Part1.Where(x => x.Conditions.Any()).ToList().Count;
        }

        /// <summary>
        /// Gets the index of the UCOD in Part1
        /// </summary>
        /// <returns></returns>
        public int GetUCComputedPosition()
        {
            // Walks Part 1 from the bottom, counting only non-empty lines, so the result is the
            // 1-based rank of the lowest line holding the computed concept among the non-empty
            // lines. For lines [A, empty, B, C] with the concept in B, count starts at 3, C lowers
            // it to 2 and B returns 2. The result is -1 when no line holds it.
            var count = GetFieldsCount();
            for (var i = Part1.Count - 1; i >= 0; i--)
            {
                if (Part1[i].Conditions.Count == 0)
                {
                    continue;
                }
                // GetUCConceptComputed dereferences UCComputed.UC, so a computed condition object
                // must exist before this is called.
                if (Part1[i].Conditions.Select(x => x.Concept).ToList().Contains(GetUCConceptComputed()))
                {
                    return count;
                }
                count--;
            }
            return -1;
        }

        public int GetUCStatedPosition()
        {
            // Same bottom-up ranking as GetUCComputedPosition, using the stated concept that Build
            // stores on UCStated.
            var count = GetFieldsCount();
            for (var i = Part1.Count - 1; i >= 0; i--)
            {
                if (Part1[i].Conditions.Count == 0)
                {
                    continue;
                }

                if (Part1[i].Conditions.Select(x => x.Concept).ToList().Contains(GetUCConceptStated()))
                {
                    return count;
                }
                count--;
            }
            return -1;
        }

        public bool Part1IsEmpty()
        {
            // Also true for an empty Part1, because the fold starts from true; a line counts as
            // empty when it has no entries or only null entries.
            return Part1.Aggregate(true, (current, field) => current && (field.Conditions.Count == 0 || field.Conditions.TrueForAll(x => x == null)));
        }

        public void DeleteUCOD()
        {
            // Leaves a null code and URI, whereas CleanUCOD leaves empty strings; code that tests
            // for "" sees the two differently.
            UCComputed.UC = new Condition();
            UCComputed.UC.Code = null;
            UCComputed.UC.LinearizationURI = null;
        }

        /// <summary>
        /// Gets UCStated as code
        /// </summary>
        /// <param name="cls"></param>
        /// <returns></returns>
        public string GetUCStated(Classification cls)
        {
            // For ICD-11, a postcoordinated stated cause with a hasCausingCondition axis reports
            // the first value on that axis, not the stem; otherwise the stated concept's id is
            // returned. UCStated.Concept must already be resolved, as Build does, or the ICD-11
            // branch throws.
            if (cls == Classification.ICD11)
            {
                if (UCStated.PostcoordinationCode != null && UCStated.PostcoordinationCode.AxisToValueIds.ContainsKey("hasCausingCondition"))
                {
                    return ((IConcept)UCStated.PostcoordinationCode.AxisToValueIds["hasCausingCondition"][0].Stem).ConceptID;
                }
                else
                {
                    return UCStated.Concept.ConceptID;
                }
            }
            else
            {
                // Other classifications return the written code as Build trimmed it.
                return UCStated.Code;
            }
        }

        /// <summary>
        /// Gets UCStated as readable text
        /// </summary>
        /// <returns></returns>
        public string GetUCStatedReadable()
        {
            return UCStated.Code;
        }

        /// <summary>
        /// Gets UCC as concept
        /// </summary>
        /// <returns></returns>
        public IConcept GetUCConceptStated()
        {
            return UCStated.Concept;
        }

        /// <summary>
        /// Gets UCComputed as code
        /// </summary>
        /// <param name="cls"></param>
        /// <returns></returns>
        public string GetUCComputed(Classification cls)
        {
            if (cls == Classification.ICD11)
            {
                // For ICD-11 the computed cause is identified by the URI that UpdateUC stores from
                // the stem's concept id.
                return UCComputed.UC.LinearizationURI;
            }
            else
            {
                return UCComputed.UC.Code;
            }
        }

        /// <summary>
        /// Gets UCComputed as readable text
        /// </summary>
        /// <returns></returns>
        public string GetUCComputedReadable()
        {
            return UCComputed.UC.Code;
        }

        /// <summary>
        /// Gets UCC condition
        /// </summary>
        /// <returns></returns>
        public Condition GetUCConceptConditionComputed()
        {
            return UCComputed.UC;
        }

        /// <summary>
        /// Gets UCC as concept
        /// </summary>
        /// <returns></returns>
        public IConcept GetUCConceptComputed()
        {
            return UCComputed.UC.Concept;
        }

        /// <summary>
        /// Check if UCComputed condition is on one of the P1/P2
        /// </summary>
        /// <returns></returns>
        public bool IsUCConceptComputedInForm()
        {
            return IsUCConceptComputedInPart1() || IsUCConceptComputedInPart2();
        }

        /// <summary>
        /// Check if UCComputed condition is on part1
        /// </summary>
        /// <returns></returns>
        public bool IsUCConceptComputedInPart1()
        {
            foreach (var item in Part1)
            {
                // Matches by Condition equality against the conditions currently held on each
                // line, stopping at the first line that has it.
                if (item.Conditions.Select(x => x).Contains(UCComputed.UC))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if UCComputed condition is on part2
        /// </summary>
        /// <returns></returns>
        public bool IsUCConceptComputedInPart2()
        {
            // Part2 must be non-null.
            if (Part2.Conditions.Select(x => x).Contains(UCComputed.UC))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if input field is the first field of the sequence in part1
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool InPart1IsFirstField(Field field)
        {
            return DeathCertificateDorisExtension.InPart1GetFirstField(Part1) == field;
        }

        /// <summary>
        /// Gets the first field of the sequence in part1
        /// </summary>
        /// <returns></returns>
        public Field InPart1GetFirstField()
        {
            return DeathCertificateDorisExtension.InPart1GetFirstField(Part1);
        }

        /// <summary>
        /// Check if input field is the last field of the sequence in part1
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool InPart1IsLastField(Field field)
        {
            return DeathCertificateDorisExtension.InPart1GetLastField(Part1) == field;
        }

        /// <summary>
        /// Gets the real last field of the sequence in part1
        /// </summary>
        /// <returns></returns>
        public Field InPart1GetRealLastField()
        {
            // Counts the non-empty lines and indexes Part1 by that count. This gives the last
            // non-empty line when the non-empty lines come first, and after Build Part 1 holds
            // only non-empty lines. With no non-empty line it falls back to InPart1GetFirstField.
            var nonEmptyCount = Part1.Where(p => p.Conditions.Any() == true).Count();
            if (nonEmptyCount <= 0)
            {
                return InPart1GetFirstField();
            }
            else
            {
                return Part1[nonEmptyCount - 1];
            }
        }

        /// <summary>
        /// Check if input field is the UCC in part1
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool InPart1IsFieldUCOD(Field field)
        {
            // Whether the field holds the cause is decided by Field.IsUCOD against the computed
            // concept.
            return field.IsUCOD(GetUCConceptComputed());
        }

        /// <summary>
        /// Check if input field is in part1
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool IsFieldInPart1(Field field)
        {
            return DeathCertificateDorisExtension.IsFieldInPart1(Part1, field);
        }

        /// <summary>
        /// Check if input field is the part2
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool IsPart2Field(Field field)
        {
            return field == Part2;
        }

        /// <summary>
        /// Check if input field is in part1 or part2
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool IsOneOfP1P2(Field field)
        {
            return IsFieldInPart1(field) || IsPart2Field(field);
        }

        /// <summary>
        /// Check if given field has DueTo in the sequence
        /// </summary>
        /// <param name="p1"></param>
        /// <returns></returns>
        public bool InPart1HasDueTo(Field p1)
        {
            // The plausible sequence comes from
            // DeathCertificateDorisExtension.GetSequencePlausible; a field has a due-to when it is
            // in that list and is not its last element. For plausible [a, b, c], b sits at index
            // 1, below 2, so the result is true; c at index 2 gives false, and a field outside the
            // list gives -1 and false.
            var plausible = DeathCertificateDorisExtension.GetSequencePlausible(Part1);
            var fieldIndex = plausible.FindIndex(a => a == p1);
            if (fieldIndex >= 0 && fieldIndex < plausible.Count() - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the field due to from the sequence
        /// </summary>
        /// <param name="p1"></param>
        /// <returns></returns>
        public Field InPart1GetDueTo(Field p1)
        {
            // Recomputes the plausible sequence and returns the element after p1. Callers should
            // test InPart1HasDueTo first, since a last or absent field throws
            // IndexOutOfRangeException.
            var plausible = DeathCertificateDorisExtension.GetSequencePlausible(Part1);
            var fieldIndex = plausible.FindIndex(a => a == p1);
            if (fieldIndex != -1 && InPart1HasDueTo(p1))
            {
                return plausible[fieldIndex + 1];
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Update UCOD
        /// </summary>
        /// <param name="code"></param>
        /// <param name="uri"></param>
        /// <param name="text"></param>
        /// <param name="concept"></param>
        public void SetUCOD(string code, string uri, string text, Condition concept)
        {
            // A given condition is reused and overwritten in place, so the caller's object carries
            // the new code, URI and text afterwards; null starts from a fresh Condition.
            UCComputed.UC = concept ?? new Condition();
            UCComputed.UC.Code = code;
            UCComputed.UC.LinearizationURI = uri;
            UCComputed.UC.Text = text;
        }

        /// <summary>
        /// Recursively forms the Cartesian product of the Part 1 lines, one condition per line in
        /// top-to-bottom order. Lines whose entries are all null are dropped first. With
        /// isFirstLine only the first entry of the top line is used, while lower lines contribute
        /// every non-null entry. For lines [A1, A2], [B1, B2], [C1] this gives A1-B1-C1 and
        /// A1-B2-C1 with isFirstLine, and four sequences without it.
        /// </summary>
        public List<List<Field>> ComputeSequences(List<Field> part1ToEvaluate, bool isFirstLine = false)
        {
            var fields = part1ToEvaluate.Where(f => f.Conditions.Any(c => c != null)).ToList();
            var sequences = new List<List<Field>>();

            if (fields.Count == 0)
            {
                // Base case: one empty sequence, so each level above can prepend its choices;
                // returning an empty list here would make every product empty.
                sequences.Add(new List<Field>());
                return sequences;
            }

            // Recurses on the lines below; the flag is only honoured at the top call.
            var computed = ComputeSequences(fields.GetRange(1, fields.Count - 1), false);
            var i = 0;
            while (i < (isFirstLine ? 1 : fields[0].Conditions.Count))
            {

                // Null entries add no sequences. When isFirstLine is set and the top line's first
                // entry is null, no entry is taken and the result is an empty list.
                if (fields[0].Conditions[i] != null)
                {
                    // One new single-condition field per chosen entry, shared by every sequence
                    // built from it; the condition inside is the certificate's own object, not a
                    // copy.
                    var newField = new Field();
                    newField.Conditions = new() { fields[0].Conditions[i] };
                    computed.ForEach(x => sequences.Add(new List<Field>() { newField }.Concat(x).ToList()));
                }
                i++;
            }
            return sequences;
        }

        /// <summary>
        /// Sequence mutates condition, we need a mapping to recover the original references
        /// </summary>
        /// <returns></returns>
        public void MapSequenceCond()
        {
            // Gives every sequence its own fields and condition copies, so later changes on one
            // sequence do not reach the certificate or the other sequences; the mapping leads each
            // copy back to its original. Part1Sequences must already be set, as Build does.
            Dictionary<Condition, Condition> mapping = new();
            List<List<Field>> sequences = new();

            // n^2
            foreach (var seq in Part1Sequences)
            {
                List<Field> list = new();
                foreach (Field field in seq)
                {
                    Field newF = new()
                    {
                        Conditions = new()
                    };

                    foreach (Condition cond in field.Conditions)
                    {
                        // Copy made through Condition's copy constructor and used as the key, so a
                        // condition shared by several sequences gets one entry per sequence, each
                        // pointing to the same original.
                        Condition newC = new(cond);
                        mapping[newC] = cond;
                        newF.Conditions.Add(newC);
                    }
                    list.Add(newF);
                }
                sequences.Add(list);
            }

            Part1Sequences = sequences;
            Part1SequencesMapping = mapping;
        }

        /// <summary>
        /// Part 1 is searched before Part 2, so a condition object present on both is reported on
        /// its Part 1 line; the result is null when it is on neither. Part2 must be non-null.
        /// </summary>
        public Field GetFieldFromCondition(Condition cond)
        {
            foreach (var f in Part1)
            {
                if (f.Conditions.Contains(cond))
                {
                    return f;
                }
            }
            if (Part2.Conditions.Contains(cond))
            {
                return Part2;
            }
            return null;
        }

        /// <summary>
        /// Concepts are compared with == on the IConcept interface, which is reference equality, so
        /// the same concept object must sit on the line. Part 1 wins over Part 2, and a null id or
        /// no match gives "NF".
        /// </summary>
        public string GetPositionOfCode(IConcept id)
        {
            if (id == null)
            {
                return "NF";
            }
            else if (Part1.Any(f => f.Conditions.Any(c => c.Concept == id)))
            {
                return "P1";
            }
            else if (Part2.Conditions.Any(c => c.Concept == id))
            {
                return "P2";
            }
            else
            {
                return "NF";
            }
        }

        /// <summary>
        /// Update UCOD based on the classification
        /// </summary>
        /// <param name="cls"></param>
        public void UpdateUC(Classification cls, EngineSupport engineSupport = null)
        {
            // Fills the display fields of the computed cause from its concept. For ICD-10 and SMoL
            // only a Text equal to the empty string is filled, from the preferred term in the
            // engine's language, or English when no engine support is given; any other value, null
            // included, is kept.
            switch (cls)
            {
                case Classification.ICD10:
                    if (UCComputed.UC.Text == "")
                    {
                        UCComputed.UC.Text = UCComputed.UC.Concept.GetPreferredTerm(engineSupport?.Language ?? Language.EN);
                    }
                    break;
                case Classification.ICD11:
                    // ICD-11 needs the postcoordination code; without it the certificate is
                    // printed to the console and a NullReferenceException is thrown.
                    if (UCComputed == null || UCComputed.UC == null || UCComputed.UC.PostcoordinationCode == null)
                    {
                        Console.WriteLine(this);
                        throw new NullReferenceException("Postcoordination code is empty");
                    }
                    // UC gets the stem alone (its code, preferred term and concept id), while
                    // UCComplete gets the full postcoordinated code string and URI, so the two
                    // differ when axes are present.
                    UCComputed.UC.Code = ((ILinearizationConcept)UCComputed.UC.PostcoordinationCode.CodableStem).TheCode;
                    UCComputed.UCComplete.Code = UCComputed.UC.PostcoordinationCode.TheCodeString;
                    UCComputed.UC.Text = ((IConcept)UCComputed.UC.PostcoordinationCode.CodableStem).GetPreferredTerm(engineSupport?.Language ?? Language.EN);
                    UCComputed.UC.LinearizationURI = ((IConcept)UCComputed.UC.PostcoordinationCode.CodableStem).ConceptID;
                    UCComputed.UCComplete.LinearizationURI = ICD11Handler.UriToId(UCComputed.UC.PostcoordinationCode.TheURIString);
                    break;
                case Classification.SMoL:
                    if (UCComputed.UC.Text == "")
                    {
                        UCComputed.UC.Text = UCComputed.UC.Concept.GetPreferredTerm(engineSupport?.Language ?? Language.EN);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the full postcoordination expression: the stem's concept id, then the ids of
        /// values on ordinary axes, each after " &amp; ", then values on the three slash axes, each
        /// after " / ". With stem S, a severity axis holding X, and hasCausingCondition holding Y
        /// that itself has an axis value Z, the result is "S &amp; X / Y &amp; Z". A null condition
        /// gives ""; otherwise PostcoordinationCode must be set.
        /// </summary>
        public static string GetURIComplete(Condition condition)
        {
            if (condition == null)
            {
                return "";
            }
            // WHO specification - IC11 - Rules for the separation of stems with "/" in step laadonernity - 3.1.1. Postcoordination of non-expanded axes
            List<string> postcoordinationWithSlash = new()
            {
            "hasManifestation",
            "hasCausingCondition",
            "associatedWith"
            };

            // WHO specification - IC11 - Generation of a complete expression of the PostCoordination
            var res = "";
            res += ((IConcept)condition.PostcoordinationCode.CodableStem).ConceptID;

            // Axis order follows the enumeration of AxisToValueIds, so ordinary values keep that
            // order within the " & " part.
            var axisConceptsCodes = condition.PostcoordinationCode.AxisToValueIds.Where(x => postcoordinationWithSlash.Contains(x.Key) == false).SelectMany(x => x.Value).ToList();
            if (axisConceptsCodes.Count > 0)
            {
                res += " & " + string.Join(" & ", axisConceptsCodes.Select(p => ((IConcept)p.CodableStem).ConceptID));
            }

            // Slash axes nested under a slash value are not written; only that value's ordinary
            // axes follow it.
            var slashConceptCodes = condition.PostcoordinationCode.AxisToValueIds.Where(x => postcoordinationWithSlash.Contains(x.Key)).SelectMany(x => x.Value).ToList();
            if (slashConceptCodes.Count > 0)
            {
                // A slash value's own non-slash axes follow its id, each after " & ".
                res += " / " + string.Join(" / ", slashConceptCodes.Select(p => ((IConcept)p.CodableStem).ConceptID + (p.AxisToValueIds.Count == 0 ? "" : string.Concat(p.AxisToValueIds.Where(x => postcoordinationWithSlash.Contains(x.Key) == false).SelectMany(x => x.Value).Select(pi => " & " + ((IConcept)pi.CodableStem).ConceptID)))));
            }
            return res;
        }
        /// <summary>
        /// Serialises the certificate as indented JSON, replacing any existing file; JsonIgnore
        /// members are left out, and properties marked NullValueHandling.Ignore are omitted when
        /// null.
        /// </summary>
        public void ToJson(string outFile)
        {
            JsonSerializer serializer = new()
            {
                Formatting = Formatting.Indented
            };
            using FileStream s = File.Open(outFile, FileMode.Create);
            using StreamWriter sw = new(s);
            using JsonWriter writer = new JsonTextWriter(sw);
            serializer.Serialize(writer, this);
        }

        /// <summary>
        /// Resolves the written certificate in this order: administrative data, coded frame B
        /// answers, Part 1 lines, Part 2, the stated cause, then the sequences. Problems that still
        /// allow coding become lines in UCComputed.Warnings, while messages in localerrors abort
        /// with one ArgumentException after all input is processed. fullyAutomatic decides where
        /// lookup messages go: to warnings when true, to localerrors and so to an exception when
        /// false.
        /// </summary>
        public void Build(EngineSupport engineSupport, bool fullyAutomatic = true)
        {
            ClassificationHandler classification = engineSupport.Classification;
            // Starts from a fresh result, dropping any earlier cause and warnings.
            UCComputed = new UCComputed();

            if (AdministrativeData == null)
            {
                AdministrativeData = new AdministrativeData
                {
                    SexDoris = null,
                    Sex = default,
                    EstimatedAge = null
                };
            }
            else
            {
                // The age string is normalised first; when both dates are given, the
                // birth-to-death interval from GetInterval replaces it.
                AdministrativeData.EstimatedAge = AdministrativeData.ParseAge(AdministrativeData.EstimatedAge);
                if (AdministrativeData.DateBirth != null && AdministrativeData.DateBirth != "" && AdministrativeData.DateDeath != null && AdministrativeData.DateDeath != "")
                {
                    AdministrativeData.EstimatedAge = GetInterval(AdministrativeData.DateBirth, AdministrativeData.DateDeath);
                }
                // An invalid sex code only warns; SexDoris is still set from it.
                AdministrativeData.SexDoris = AdministrativeData.GetSexCode(AdministrativeData.Sex);
                if (!AdministrativeData.IsValidSexCode(AdministrativeData.Sex))
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("Sex code is not a valid value: The value can not be set or can be set to the values 1: Male, 2: Female, 9: Unknown");
                }
                // Age is parsed from the estimated-age string; a format problem becomes a warning
                // and Build continues.
                AdministrativeData.Age = new Duration(AdministrativeData.EstimatedAge, out FormatException error);
                if (error != null)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine(error.Message);
                }
            }
            // Each coded answer below is checked against the values its message lists. Null means
            // unanswered and passes, and an invalid value only adds a warning; CheckFrameBFields
            // makes the same checks as CodEdit reports.
            if (Surgery != null && (Surgery.WasPerformed != null && Surgery.WasPerformed != 0 && Surgery.WasPerformed != 1 && Surgery.WasPerformed != 9))
            {
                UCComputed.Warnings = UCComputed.Warnings.AddNextLine("Surgery WasPerformed code is not a valid value: The value can not be set or can be set to the values 0: No, 1: Yes, 9: Unknown");
            }
            if (Autopsy != null)
            {
                if (Autopsy.WasRequested != null && Autopsy.WasRequested != 0 && Autopsy.WasRequested != 1 && Autopsy.WasRequested != 9)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("Autopsy WasRequested code is not a valid value: The value can not be set or can be set to the values 0: No, 1: Yes, 9: Unknown");
                }
                if (Autopsy.Findings != null && Autopsy.Findings != 0 && Autopsy.Findings != 1 && Autopsy.Findings != 9)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("Autopsy Findings code is not a valid value: The value can not be set or can be set to the values 0: No, 1: Yes, 9: Unknown");
                }
            }
            if (MannerOfDeath != null)
            {
                // Accepts 0 to 6 and 9; for example 7 is rejected because it is above 6 and is not
                // 9, and the -1 that FromXMLElement sets when only injuries are given is rejected
                // too.
                if (MannerOfDeath.MannerOfDeath != null && (MannerOfDeath.MannerOfDeath < 0 || (MannerOfDeath.MannerOfDeath > 6 && MannerOfDeath.MannerOfDeath != 9)))
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("MannerOfDeath MannerOfDeath code is not a valid value: The value can not be set or can be set to the values 0: Disease, 1: Assault, 2: Could not be determined, 3: Accident, 4:Legal intervention, 5: Pending investigation, 6: Intentional self harm, 9: Unknown");
                }
                // Accepts 0 to 10 and 99.
                if (MannerOfDeath.PlaceOfOccuranceExternalCause != null && (MannerOfDeath.PlaceOfOccuranceExternalCause < 0 || (MannerOfDeath.PlaceOfOccuranceExternalCause > 10 && MannerOfDeath.PlaceOfOccuranceExternalCause != 99)))
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("MannerOfDeath PlaceOfOccuranceExternalCause code is not a valid value: The value can not be set or can be set to the values 0: At home, 1: Residential institution, 2: School, 3: other institution, 4: public administrative area, 5: Sports and athletics area, 6: Street and highway, 7: rade and service area, 8: Industrial and construction area, 9: Farm, 10: Other place, 99: Unknown");
                }
            }
            if (FetalOrInfantDeath != null)
            {
                if (FetalOrInfantDeath.MultiplePregnancy != null && FetalOrInfantDeath.MultiplePregnancy != 0 && FetalOrInfantDeath.MultiplePregnancy != 1 && FetalOrInfantDeath.MultiplePregnancy != 9)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("FetalOrInfantDeath MultiplePregnancy code is not a valid value: The value can not be set or can be set to the values 0: No, 1: Yes, 9: Unknown");
                }
                if (FetalOrInfantDeath.Stillborn != null && FetalOrInfantDeath.Stillborn != 0 && FetalOrInfantDeath.Stillborn != 1 && FetalOrInfantDeath.Stillborn != 9)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("FetalOrInfantDeath Stillborn code is not a valid value: The value can not be set or can be set to the values 0: No, 1: Yes, 9: Unknown");
                }
            }
            if (MaternalDeath != null)
            {
                if (MaternalDeath.WasPregnant != null & MaternalDeath.WasPregnant != 0 && MaternalDeath.WasPregnant != 1 && MaternalDeath.WasPregnant != 9)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("MaternalDeath WasPregnant code is not a valid value: The value can not be set or can be set to the values 0: No, 1: Yes, 9: Unknown");
                }
                if (MaternalDeath.TimeFromPregnancy != null && MaternalDeath.TimeFromPregnancy != 0 && MaternalDeath.TimeFromPregnancy != 1 && MaternalDeath.TimeFromPregnancy != 2 && MaternalDeath.TimeFromPregnancy != 9)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("MaternalDeath TimeFromPregnancy  code is not a valid value: The value can not be set or can be set to the values 0: At time of death, 1: Within 42 days before the death, 2: Between 43 days up to 1 year before death, 9: Unknown");
                }
                if (MaternalDeath.PregnancyContribute != null && MaternalDeath.PregnancyContribute != 0 && MaternalDeath.PregnancyContribute != 1 && MaternalDeath.PregnancyContribute != 9)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine("MaternalDeath PregnancyContribute code is not a valid value: The value can not be set or can be set to the values 0: No, 1: Yes, 9: Unknown");
                }
            }

            // Messages that make the certificate uncodable; they are thrown together near the end,
            // after Part1 and Part2 have been written back.
            List<string> localerrors = new();

            // A missing stated cause is replaced so that the stated-cause step below runs on empty
            // strings instead of null.
            if (UCStated == null)
            {
                UCStated = new Condition();
            }

            // The lines as written (codes, URIs and intervals joined per line) are resolved below
            // and written back to Part1 and Part2 as conditions.
            var Part1 = this.Part1 == null ? new List<WrittenLine>() : this.Part1.Select(f => new WrittenLine(f)).ToList();
            // The local Part1 and Part2 shadow the properties until they are written back near the
            // end of Build.
            var Part2 = new WrittenLine(this.Part2, durationsInCodes: true);

            // Lines with neither a URI nor a code are dropped here, so a line carrying only text
            // or an interval is lost before resolution.
            Part1 = Part1.Where(x => (x.LinearizationURI != null && x.LinearizationURI.Trim() != "") || (x.Code != null && x.Code.Trim() != "")).ToList();

            foreach (WrittenLine field in Part1)
            {
                if (field.LinearizationURI == null)
                {
                    field.LinearizationURI = "";
                }
                if (field.Code == null)
                {
                    field.Code = "";
                }
                // One duration per line, parsed from the line's interval and later shared by every
                // condition of that line.
                field.Dur = new Duration(field.Interval, out FormatException error);
                if (error != null)
                {
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine(error.Message);
                }
            }
            // Comma lists become trimmed lists without blanks, so "A, ,B" gives [A, B].
            Part1.ForEach(x => x.URISplit = x.LinearizationURI.Split(',').Select(y => y.Trim()).Where(c => c != "").ToList());
            Part1.ForEach(x => x.CodeSplit = x.Code.Split(',').Select(y => y.Trim()).Where(u => u != "").ToList());
            // For ICD-11, a line written only with codes gets its URIs looked up one by one, while
            // a line that already has URIs keeps them and its codes are ignored. A code that fails
            // is left out of URISplit, and its message goes to warnings or localerrors according
            // to fullyAutomatic.
            if (classification.GetClassification == Classification.ICD11)
            {
                foreach (WrittenLine field in Part1)
                {
                    if (classification.GetClassification == Classification.ICD11 && field.CodeSplit.Count > 0 && field.URISplit.Count == 0)
                    {
                        field.URISplit = new List<string>();
                        foreach (var code in field.CodeSplit)
                        {
                            try
                            {
                                var uri = FromCodeToURI(engineSupport, code);
                                field.URISplit.Add(uri);
                            }
                            catch (Exception e)
                            {
                                if (fullyAutomatic)
                                {
                                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine(e.Message);
                                }
                                else
                                {
                                    localerrors.Add(e.Message);
                                }
                            }
                        }
                        // The URI string is rebuilt from the codes that resolved.
                        field.LinearizationURI = string.Join(",", field.URISplit);
                    }
                }
            }

            for (int i = 0; i < Part1.Count; i++)
            {
                Part1[i].Conditions = new List<Condition>();

                // Lookups use URIs for ICD-11 and codes otherwise (see GetIDs). Only conditions
                // with a concept are kept, so an id that is not found drops out of the line after
                // its message is recorded.
                foreach (string id in Part1[i].GetIDs(classification.GetClassification))
                {
                    List<string> warnings = new();
                    var condition = classification.GetCondition(engineSupport, id, warnings);
                    if (warnings.Count > 0)
                    {
                        if (fullyAutomatic)
                        {
                            UCComputed.Warnings = UCComputed.Warnings.AddNextLine(string.Join("\n", warnings));
                        }
                        else
                        {
                            localerrors.AddRange(warnings);
                        }
                    }
                    if (condition != null && condition.Concept != null)
                    {
                        Part1[i].Conditions.Add(condition);
                    }
                }

                Part1[i].Conditions.RemoveAll(x => x == null || x.Concept == null);
                // Every condition of the line shares the line's Duration object.
                Part1[i].Conditions.ForEach(c => c.Dur = Part1[i].Dur);
            }

            // A resolved concept with children is not a leaf. The message is recorded, and the
            // condition takes the concept and postcoordination of GetResidualLeaf while staying
            // the same Condition object on the line. Recoding messages are added only in fully
            // automatic mode.
            foreach (Condition condition in Part1.SelectMany(x => x.Conditions))
            {
                if (condition != null && condition.Concept.Children.ToArray().Length != 0)
                {
                    string warning = condition.GetCode() + " is not a terminal code in the linearization MMS.";
                    if (fullyAutomatic)
                    {
                        UCComputed.Warnings = UCComputed.Warnings.AddNextLine(warning);
                    }
                    else
                    {
                        localerrors.Add(warning);
                    }

                    Condition cond = condition.GetResidualLeaf();

                    if (fullyAutomatic && cond != null)
                    {
                        if (cond.Concept.Children == null || cond.Concept.Children.ToArray().Length == 0)
                        {
                            // The recoding message differs by whether the leaf found is an
                            // unspecified concept.
                            if (cond.Concept.IsUnspecified())
                            {
                                UCComputed.Warnings = UCComputed.Warnings.AddNextLine(condition.GetCode() + " was recoded to " + cond.GetCode());
                            }
                            else
                            {
                                UCComputed.Warnings = UCComputed.Warnings.AddNextLine(condition.GetCode() + " was recoded to " + cond.GetCode() + " which is not a residual!");

                            }
                        }
                    }
                    condition.Concept = cond.Concept;
                    condition.PostcoordinationCode = cond.PostcoordinationCode;
                }
            }

            // Part 2 follows the same steps as a Part 1 line, except that each entry may end with
            // its own interval in brackets.
            if (Part2 != null)
            {
                if (Part2.LinearizationURI == null)
                {
                    Part2.LinearizationURI = "";
                }
                if (Part2.Code == null)
                {
                    Part2.Code = "";
                }
                if (Part2.LinearizationURI != null && Part2.LinearizationURI != "")
                {
                    Part2.URISplit = Part2.LinearizationURI.Split(',').Select(y => y.Trim()).Where(c => c != "").ToList();
                }
                if (Part2.Code != null && Part2.Code != "")
                {
                    Part2.CodeSplit = Part2.Code.Split(',').Select(y => y.Trim()).Where(u => u != "").ToList();
                }
                if (Part2.CodeSplit == null)
                {
                    Part2.CodeSplit = new List<string>();
                }
                if (Part2.URISplit == null)
                {
                    Part2.URISplit = new List<string>();
                }
                // regex_dur takes the text between the first '(' and the next ')'; regex_code
                // takes the text before a bracketed part, or the whole entry when there is none.
                // For "X (P2D)" they give "P2D" and "X " up to the bracket; for "X" only
                // regex_code matches, giving "X".
                Regex regex_dur = new(@"(?<=\()(.*?)(?=\))", RegexOptions.IgnoreCase);
                Regex regex_code = new(@".+?(?=\(.*\)|$)", RegexOptions.IgnoreCase);
                if (classification.GetClassification == Classification.ICD11 && Part2.CodeSplit.Count > 0 && Part2.URISplit.Count == 0)
                {
                    Part2.Conditions = new List<Condition>();
                    Part2.URISplit = new List<string>();
                    foreach (var code in Part2.CodeSplit)
                    {
                        var regex_dur_match = regex_dur.Match(code);
                        var regex_code_match = regex_code.Match(code);
                        try
                        {
                            // Only the code part is translated, and the bracketed interval is
                            // appended to the URI so that the lookup loop below can read it again.
                            var uri = regex_dur_match.Success ? FromCodeToURI(engineSupport, regex_code_match.Value) + " (" + regex_dur_match.Value + ")" : FromCodeToURI(engineSupport, code);
                            Part2.URISplit.Add(uri);
                        }
                        catch (Exception e)
                        {
                            if (fullyAutomatic)
                            {
                                UCComputed.Warnings = UCComputed.Warnings.AddNextLine(e.Message);
                            }
                            else
                            {
                                localerrors.Add(e.Message);
                            }
                        }
                    }
                    Part2.LinearizationURI = string.Join(",", Part2.URISplit);
                }

                Part2.Conditions = new List<Condition>();
                foreach (string id in Part2.GetIDs(classification.GetClassification))
                {
                    List<string> warnings = new();
                    // Brackets are stripped before the lookup, so the id used is the part before
                    // the interval.
                    var condition = classification.GetCondition(engineSupport, regex_code.Match(id).Success ? regex_code.Match(id).Value : id, warnings);
                    if (warnings.Count > 0)
                    {
                        if (fullyAutomatic)
                        {
                            UCComputed.Warnings = UCComputed.Warnings.AddNextLine(string.Join("\n", warnings));
                        }
                        else
                        {
                            localerrors.AddRange(warnings);
                        }
                    }
                    if (condition != null && condition.Concept != null)
                    {
                        // Unlike in Part 1, each Part 2 condition gets its own duration from its
                        // brackets; an entry without brackets gets none set here. A bad interval
                        // only warns.
                        var regex_dur_match = regex_dur.Match(id);
                        if (regex_dur_match.Success)
                        {
                            condition.Dur = new Duration(regex_dur_match.Value, out FormatException duratonError);
                            if (duratonError != null)
                            {
                                UCComputed.Warnings = UCComputed.Warnings.AddNextLine(duratonError.Message);
                            }
                        }
                        Part2.Conditions.Add(condition);
                    }
                }
                Part2.Conditions.RemoveAll(x => x == null || x.Concept == null);
            }

            // Same leaf replacement as for Part 1.
            foreach (Condition condition in Part2.Conditions)
            {
                if (condition.Concept.Children.ToArray().Length != 0)
                {
                    string warning = condition.GetCode() + " is not a terminal code in the linearization MMS.";

                    if (fullyAutomatic)
                    {
                        UCComputed.Warnings = UCComputed.Warnings.AddNextLine(warning);
                    }
                    else
                    {
                        localerrors.Add(warning);
                    }
                    Condition cond = condition.GetResidualLeaf();
                    if (fullyAutomatic && cond != null)
                    {
                        if (cond.Concept.Children == null || cond.Concept.Children.ToArray().Length == 0)
                        {
                            if (cond.Concept.IsUnspecified())
                            {
                                UCComputed.Warnings = UCComputed.Warnings.AddNextLine(condition.GetCode() + " was recoded to " + cond.GetCode());
                            }
                            else
                            {
                                UCComputed.Warnings = UCComputed.Warnings.AddNextLine(condition.GetCode() + " was recoded to " + cond.GetCode() + " which is not a residual!");

                            }
                        }
                    }
                    condition.Concept = cond.Concept;
                    condition.PostcoordinationCode = cond.PostcoordinationCode;
                }
            }

            if (UCStated != null)
            {
                // The stated cause resolves to at most one condition, whose concept is kept on UCStated.
                List<Condition> statedConditions = new List<Condition>();
                if (UCStated.Code == null)
                {
                    UCStated.Code = "";
                }
                if (UCStated.LinearizationURI == null)
                {
                    UCStated.LinearizationURI = "";
                }
                // The trimmed values are written back, so UCStated keeps them after Build.
                UCStated.LinearizationURI = UCStated.LinearizationURI.Trim();
                UCStated.Code = UCStated.Code.Trim();
                if (classification.GetClassification == Classification.ICD11)
                {
                    // Several stated causes only warn; the first URI of the comma split is the one
                    // resolved.
                    if ((UCStated.Code != null && UCStated.Code.Contains(",")) || (UCStated.LinearizationURI != null && UCStated.LinearizationURI.Contains(",")))
                    {
                        UCComputed.Warnings = UCComputed.Warnings.AddNextLine("UCStated contains multiple conditions, it is suposed to have a single condition.");
                    }

                    // With only a code, the ICD-11 URI is looked up; a failure becomes a warning,
                    // and a null lookup result leaves the URI empty.
                    if (UCStated.Code.Length > 0 && UCStated.LinearizationURI.Length == 0)
                    {
                        try
                        {
                            UCStated.LinearizationURI = ((ICD11Handler)classification).FromCodeToURI(engineSupport, UCStated.Code, new List<string>(), true) ?? "";
                        }
                        catch (Exception e)
                        {
                            UCComputed.Warnings = UCComputed.Warnings.AddNextLine(string.Join("\n", e.Message));
                        }
                    }
                    if (UCStated.LinearizationURI != "")
                    {
                        try
                        {
                            // Lookup messages are discarded in this branch; an exception becomes a
                            // warning and an empty result.
                            statedConditions = new List<Condition>() { classification.GetCondition(engineSupport, UCStated.LinearizationURI.Split(",")[0], new List<string>()) };
                        }
                        catch (Exception e)
                        {
                            statedConditions = new List<Condition>();
                            UCComputed.Warnings = UCComputed.Warnings.AddNextLine(string.Join("\n", e.Message));
                        }
                    }
                    else
                    {
                        statedConditions = new List<Condition>();
                    }
                }
                else
                {
                    if (UCStated.Code != "")
                    {
                        try
                        {
                            // For other classifications the code is looked up directly, and any
                            // lookup message goes straight into localerrors, which aborts Build
                            // whatever fullyAutomatic is.
                            statedConditions = new List<Condition>() { classification.GetCondition(engineSupport, UCStated.Code, localerrors) };
                        }
                        catch (Exception)
                        {
                            statedConditions = new List<Condition>();
                        }
                    }
                    else
                    {
                        statedConditions = new List<Condition>();
                    }
                }
                // A null result with a non-blank code becomes a "code not found" error; a non-leaf
                // concept warns and is replaced by its residual leaf, as on the lines.
                if (statedConditions.Contains(null) && UCStated.Code.Trim() != "")
                {
                    statedConditions = new List<Condition>();
                    localerrors.Add(UCStated.Code + " code not found.");
                }
                else if (statedConditions != null && statedConditions.Count > 0 && statedConditions[0].Concept.Children.ToArray().Length != 0)
                {
                    string warningUCcodestated = "The Underlying cause of death stated - " + statedConditions[0].GetCode() + " - is not a terminal code in the linearization MMS.";
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine(warningUCcodestated);

                    Condition cond = statedConditions[0].GetResidualLeaf();

                    statedConditions[0].Concept = cond.Concept;
                    statedConditions[0].PostcoordinationCode = cond.PostcoordinationCode;
                }
                // Only the concept and postcoordination are copied to UCStated; its written code
                // and URI stay as given.
                if (statedConditions.Count > 0)
                {
                    UCStated.Concept = statedConditions[0].Concept;
                    UCStated.PostcoordinationCode = statedConditions[0].PostcoordinationCode;
                }
            }

            // Lines left without any resolved condition are removed, so after Build Part1 holds
            // only non-empty lines and positions count from the first line kept.
            Part1 = Part1.Where(x => x.Conditions.Count > 0).ToList();
            if (Part1.Count == 0)
            {
                if (Part2 == null || Part2.Conditions.Count == 0)
                {
                    localerrors.Add("On the certificates has not been found any condition stated that can be evaluated.");
                }
            }
            // Resolved conditions are written back before the error check, so even a failing Build
            // leaves the certificate holding them.
            this.Part1 = Part1.Select(x => new Field(x.Conditions)).ToList();
            this.Part2 = new Field(Part2.Conditions);
            if (localerrors.Count > 0)
            {
                // All collected messages are thrown together, one per line.
                throw new ArgumentException(string.Join("\n", localerrors));
            }

            // Only the first condition of the top line starts the sequences, while every condition
            // of the lower lines is combined; one empty result is created per sequence.
            Part1Sequences = ComputeSequences(this.Part1, isFirstLine: true);
            UCComputedSequences = new List<UCComputed>();
            Part1Sequences.ForEach(seq => UCComputedSequences.Add(new UCComputed()));

            // Errors on the result reject the certificate and end Build with DorisMCCDException,
            // after the sequences have been built.
            if (UCComputed.Errors.Length > 0)
            {
                UCComputed.Reject = true;
                throw new DorisMCCDException();
            }
        }


        /// <summary>
        /// Starts with UCStated, UCComputed, Part1, Part2 and AdministrativeData non-null, so
        /// helpers that dereference them work on a new certificate; the frame B sections stay null.
        /// </summary>
        public DeathCertificateDoris()
        {
            UCStated = new Condition();
            UCComputed = new UCComputed();
            Part1 = new List<Field>();
            Part2 = new Field();
            AdministrativeData = new AdministrativeData();
        }

        /// <summary>
        /// Copies each part through its own copy constructor. The working state (sequences,
        /// mapping, per-sequence results, snapshots), AdditionalIris and ExtraFields are not
        /// copied, and copy.Part1 must be non-null.
        /// </summary>
        public DeathCertificateDoris(DeathCertificateDoris copy)
        {
            CertificateKey = copy.CertificateKey;
            Issuer = copy.Issuer;
            Comments = copy.Comments;
            FreeText = copy.FreeText;
            ICDVersion = copy.ICDVersion;
            ICDMinorVersion = copy.ICDMinorVersion;
            UCStated = new Condition(copy.UCStated);
            UCComputed = new UCComputed(copy.UCComputed);
            AdministrativeData = new AdministrativeData(copy.AdministrativeData);
            Part1 = copy.Part1.Select(f => new Field(f)).ToList();
            Part2 = new Field(copy.Part2);
            Surgery = new Surgery(copy.Surgery);
            Autopsy = new Autopsy(copy.Autopsy);
            MannerOfDeath = new MannerOfDeathStandard(copy.MannerOfDeath);
            FetalOrInfantDeath = new FetalOrInfantDeath(copy.FetalOrInfantDeath);
            MaternalDeath = new MaternalDeath(copy.MaternalDeath);
        }

        /// <summary>
        /// Expects a JSON array of certificates and applies the shared Converter.SettingsGlobal
        /// settings.
        /// </summary>
        public static DeathCertificateDoris[] FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DeathCertificateDoris[]>(json, Converter.SettingsGlobal);
        }

        /// <summary>
        /// The argument is a file path. Tokens are read up to the first object start and only that
        /// object is deserialised, with a default serializer rather than Converter.SettingsGlobal;
        /// the result is null when the file holds no object.
        /// </summary>
        public static DeathCertificateDoris FromJsonSingle(string json)
        {
            JsonSerializer serializer = new()
            {
                Formatting = Formatting.Indented
            };
            using FileStream s = File.Open(json, FileMode.Open);
            using StreamReader sr = new(s);
            using JsonReader reader = new JsonTextReader(sr);
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.StartObject)
                {
                    return serializer.Deserialize<DeathCertificateDoris>(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads death certificates from an XML file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static DeathCertificateDoris[] FromXML(string file)
        {
            // Read XML input file
            var xml = XDocument.Load(file);

            // Remove namespaces
            xml.Descendants().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();
            // Elements are renamed to their local names, so the plain-name lookups in
            // FromXMLElement match whatever namespace the file used.
            foreach (var element in xml.Descendants())
            {
                element.Name = element.Name.LocalName;
            }

            // Only Certificate elements directly under the root are read, each through
            // FromXMLElement.
            var myCertificates = xml.Root.Elements("Certificate").Select(x => FromXMLElement(x)).ToArray();
            return myCertificates;
        }

        public static DeathCertificateDoris FromXMLElement(XElement node)
        {
            // Maps one Certificate element onto the working form. Repeated elements with the same
            // name are joined: codes, texts and intervals with commas into one written line,
            // injuries and surgery entries with semicolons, and comments and free text with
            // newlines. The age comes from Age, else from the whole years between the two dates as
            // "P{n}Y", else "PT". MannerOfDeath is -1 when only MainInjury is present.
            var cert = new DeathCertificateDoris
            {
                CertificateKey = node.Element("CertificateKey") != null ? node.Element("CertificateKey").Value.Trim('\r', '\n', '\t') : null,
                AdministrativeData = new()
                {
                    DateDeath = node.Element("DateDeath") != null ? FromIrisDate(node.Element("DateDeath").Value.Trim('\r', '\n', '\t')) : null,
                    DateBirth = node.Element("DateBirth") != null ? FromIrisDate(node.Element("DateBirth").Value.Trim('\r', '\n', '\t')) : null,
                    EstimatedAge = node.Element("Age") != null ? node.Element("Age").Value.Trim('\r', '\n', '\t') : (node.Element("DateDeath") != null && node.Element("DateBirth") != null ? "P" + GetAge(FromIrisDate(node.Element("DateBirth").Value.Trim('\r', '\n', '\t')).ToString(), FromIrisDate(node.Element("DateDeath").Value.Trim('\r', '\n', '\t'))).ToString() + "Y" : "PT"),
                    Sex = node.Element("Sex") != null ? FromIrisSex(node.Element("Sex").Value.Trim('\r', '\n', '\t')) : null
                },

                Part1 = new List<Field>()
                {
                    new WrittenLine()
                    {
                        // Part 1 gets five written lines, a to e, at this point, empty ones
                        // included; empty lines are removed after the initializer.
                        Code = string.Join(",", node.Elements("CodeLineIa").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Text = string.Join(",", node.Elements("TextLineIa").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Interval = string.Join(",", node.Elements("IntervalLineIa").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList())
                    },
                    new WrittenLine()
                    {
                        Code = string.Join(",", node.Elements("CodeLineIb").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Text = string.Join(",", node.Elements("TextLineIb").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Interval = string.Join(",", node.Elements("IntervalLineIb").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList())
                    },
                    new WrittenLine()
                    {
                        Code = string.Join(",", node.Elements("CodeLineIc").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Text = string.Join(",", node.Elements("TextLineIc").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Interval = string.Join(",", node.Elements("IntervalLineIc").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList())
                    },
                    new WrittenLine()
                    {
                        Code = string.Join(",", node.Elements("CodeLineId").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Text = string.Join(",", node.Elements("TextLineId").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Interval = string.Join(",", node.Elements("IntervalLineId").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList())
                    },
                    new WrittenLine()
                    {
                        Code = string.Join(",", node.Elements("CodeLineIe").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Text = string.Join(",", node.Elements("TextLineIe").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                        Interval = string.Join(",", node.Elements("IntervalLineIe").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList())
                    }
                },

                Part2 = new WrittenLine()
                {
                    Code = string.Join(",", node.Elements("CodeLineII").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                    Text = string.Join(",", node.Elements("TextLineII").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                    Interval = string.Join(",", node.Elements("IntervalLineII").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList())
                },
                UCStated = new Condition
                {
                    Code = node.Element("UCCode") != null ? node.Element("UCCode").Value.Trim('\r', '\n', '\t') : null,
                    LinearizationURI = node.Element("UCCodeAdditional") != null ? node.Element("UCCodeAdditional").Value.Trim('\r', '\n', '\t') : null
                },
                MannerOfDeath = node.Element("MannerOfDeath") != null || node.Element("MainInjury") != null ?
                            new MannerOfDeathStandard()
                            {
                                MannerOfDeath = Convert.ToInt32(node.Element("MannerOfDeath") != null ? Convert.ToInt32(node.Element("MannerOfDeath").Value.Trim('\r', '\n', '\t')) : -1),
                                DescriptionExternalCause = string.Join(";", node.Elements("MainInjury").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList())
                            } : null,
                Surgery = node.Element("ReasonSurgery") != null || node.Element("DateOfSurgery") != null ?
                            new Surgery()
                            {
                                Reason = node.Element("ReasonSurgery") != null ? string.Join(";", node.Elements("ReasonSurgery").Select(y => y.Value.Trim('\r', '\n', '\t'))) : null,
                                Date = node.Element("DateOfSurgery") != null ? string.Join(";", node.Elements("DateOfSurgery").Select(y => FromIrisDate(y.Value.Trim('\r', '\n', '\t')))) : null
                            } : null,
                AdditionalIris = new AdditionalIris()
                {
                    Status = node.Element("Status") != null ? node.Element("Status").Value.Trim('\r', '\n', '\t') : null,
                    Reject = node.Element("Reject") != null ? node.Element("Reject").Value.Trim('\r', '\n', '\t') : null,
                    Coding = node.Element("Coding") != null ? node.Element("Coding").Value.Trim('\r', '\n', '\t') : null,
                    SubstitutedCodes = node.Elements("SubstitutedCodes").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList(),
                    ErnCodes = node.Elements("ErnCodes").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList(),
                    AcmeCodes = node.Elements("AcmeCodes").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()
                },
                Comments = string.Join("\n", node.Elements("Comments").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                FreeText = string.Join("\n", node.Elements("FreeText").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                ICDVersion = string.Join("\n", node.Elements("CodingVersion").Select(y => y.Value.Trim('\r', '\n', '\t')).ToList()),
                ICDMinorVersion = ""
            };
            // Empty strings from missing elements become null on each condition of Part 1 and Part
            // 2.
            cert.Part1.SelectMany(f => f.Conditions).Concat(cert.Part2.Conditions).ToList().ForEach(x =>
            {
                if (x.Interval == "")
                {
                    x.Interval = null;
                }
                if (x.Code == "")
                {
                    x.Code = null;
                }
                if (x.Text == "")
                {
                    x.Text = null;
                }
            });
            // Part 1 lines whose conditions are all empty are dropped; Part 2 is kept as it is.
            cert.Part1 = cert.Part1.Where(x => x.Conditions.Any(c => !c.IsEmpty())).ToList();
            if (cert.Comments == "")
            {
                cert.Comments = null;
            }
            if (cert.FreeText == "")
            {
                cert.FreeText = null;
            }
            if (cert.MannerOfDeath != null && cert.MannerOfDeath.DescriptionExternalCause == "")
            {
                cert.MannerOfDeath.DescriptionExternalCause = null;
            }

            return cert;
        }

        /// <summary>
        /// Converts the death certificate to an XML element
        /// </summary>
        /// <param name="myNs"></param>
        /// <param name="fakeDate"></param>
        /// <returns></returns>
        public XElement ToXMLElement(XNamespace myNs = null, bool fakeDate = false)
        {
            // IRIS writes each line as comma-joined codes, texts and intervals.
            var Part1 = this.Part1?.Select(f => new WrittenLine(f)).ToList();
            // Part1 stays null when the property is null, and then no line elements are written.
            var Part2 = this.Part2 == null ? null : new WrittenLine(this.Part2);
            XElement xmlCert = new("Certificate");
            if (CertificateKey != null && CertificateKey != "")
            {
                xmlCert.Add(new XElement("CertificateKey", CertificateKey));
            }

            if (AdministrativeData != null)
            {
                // Age is written only when the estimated age parses to a year count of at least
                // zero.
                if (new Duration(AdministrativeData.EstimatedAge).Years >= 0)
                {
                    xmlCert.Add(new XElement("Age", AdministrativeData.EstimatedAge));
                }
                // Sex codes 1, 2 and 9 go through ToIrisSex, which writes 9 as "3"; any other
                // value gives an empty Sex element.
                if (AdministrativeData.Sex == 1 || AdministrativeData.Sex == 2 || AdministrativeData.Sex == 9)
                {
                    xmlCert.Add(new XElement("Sex", ToIrisSex(AdministrativeData.Sex)));
                }
                else
                {
                    xmlCert.Add(new XElement("Sex", ""));
                }
                if (AdministrativeData.DateBirth != null && AdministrativeData.DateBirth != "")
                {
                    xmlCert.Add(new XElement("DateBirth", ToIrisDate(AdministrativeData.DateBirth)));
                }
                else if (fakeDate && new Duration(AdministrativeData.EstimatedAge).Years >= 0)
                {

                    // With fakeDate and a usable age, a missing birth date is made up from the
                    // death date's day and month with the year lowered by the age in years. A
                    // death on day 5 of month 3 at age 40 gives "0503" followed by the death year
                    // minus 40. Without a death date the result is "0101" with the current UTC
                    // year minus the age.
                    if (AdministrativeData.DateDeath != null && AdministrativeData.DateDeath != "")
                    {
                        var dateD = DateTime.Parse(AdministrativeData.DateDeath);
                        xmlCert.Add(new XElement("DateBirth", (dateD.Day < 10 ? "0" : "") + dateD.Day + (dateD.Month < 10 ? "0" : "") + dateD.Month + (dateD.Year - new Duration(AdministrativeData.EstimatedAge).Years)));
                    }
                    else
                    {
                        xmlCert.Add(new XElement("DateBirth", ("0101" + (DateTime.Now.ToUniversalTime().Year - new Duration(AdministrativeData.EstimatedAge).Years))));
                    }
                }
                else
                {
                    xmlCert.Add(new XElement("DateBirth", ""));
                }
                if (AdministrativeData.DateDeath != null && AdministrativeData.DateDeath != "")
                {
                    xmlCert.Add(new XElement("DateDeath", ToIrisDate(AdministrativeData.DateDeath)));
                }
                else if (fakeDate && new Duration(AdministrativeData.EstimatedAge).Years >= 0)
                {
                    // The death date is made up the same way from the birth date plus the age, or
                    // as "0101" with the current UTC year.
                    if (AdministrativeData.DateBirth != null && AdministrativeData.DateBirth != "")
                    {
                        var dateB = DateTime.Parse(AdministrativeData.DateBirth);
                        xmlCert.Add(new XElement("DateDeath", (dateB.Day < 10 ? "0" : "") + dateB.Day + (dateB.Month < 10 ? "0" : "") + dateB.Month + (dateB.Year + new Duration(AdministrativeData.EstimatedAge).Years)));
                    }
                    else
                    {
                        xmlCert.Add(new XElement("DateDeath", ("0101" + DateTime.Now.ToUniversalTime().Year)));
                    }
                }
                else
                {
                    xmlCert.Add(new XElement("DateDeath", ""));
                }
            }

            if (AdditionalIris != null)
            {
                if (AdditionalIris.Status != null && AdditionalIris.Status != "")
                {
                    xmlCert.Add(new XElement("Status", AdditionalIris.Status));
                }
                if (AdditionalIris.Reject != null && AdditionalIris.Reject != "")
                {
                    xmlCert.Add(new XElement("Reject", AdditionalIris.Reject));
                }
                if (AdditionalIris.Coding != null && AdditionalIris.Coding != "")
                {
                    xmlCert.Add(new XElement("Coding", AdditionalIris.Coding));
                }
                if (AdditionalIris.SubstitutedCodes != null)
                {
                    AdditionalIris.SubstitutedCodes.ForEach(x => xmlCert.Add(new XElement("SubstitutedCodes", x)));
                }
                if (AdditionalIris.ErnCodes != null)
                {
                    AdditionalIris.ErnCodes.ForEach(x => xmlCert.Add(new XElement("ErnCodes", x)));
                }
                if (AdditionalIris.AcmeCodes != null)
                {
                    AdditionalIris.AcmeCodes.ForEach(x => xmlCert.Add(new XElement("AcmeCodes", x)));
                }
            }
            else
            {
                // Without extra XML data, default Status, Reject and Coding elements are written.
                xmlCert.Add(new XElement("Status", "Initial"));
                xmlCert.Add(new XElement("Reject", "No"));
                xmlCert.Add(new XElement("Coding", "Automatic"));
            }
            if (Comments != null)
            {
                xmlCert.Add(new XElement("Comments", Comments));
            }
            if (FreeText != null)
            {
                xmlCert.Add(new XElement("FreeText", FreeText));
            }
            if (ICDVersion != null)
            {
                xmlCert.Add(new XElement("CodingVersion", ICDVersion));
            }
            else
            {
                xmlCert.Add(new XElement("CodingVersion", ""));
            }
            // The stated cause is written by its code only; its URI is not written here.
            if (UCStated != null && UCStated.Code != "")
            {
                xmlCert.Add(new XElement("UCCode", UCStated.Code));
            }
            // Fields map by position to lines a to e, so a sixth or later Part 1 field is not
            // written. Each line's elements come from the comma-joined WrittenLine, and null parts
            // are left out.
            if (Part1 != null)
            {
                if (Part1.Count > 0)
                {
                    if (Part1[0].Code != null)
                    {
                        xmlCert.Add(new XElement("CodeLineIa", Part1[0].Code));
                    }
                    if (Part1[0].Text != null)
                    {
                        xmlCert.Add(new XElement("TextLineIa", Part1[0].Text));
                    }
                    if (Part1[0].Interval != null)
                    {
                        xmlCert.Add(new XElement("IntervalLineIa", Part1[0].Interval));
                    }
                }
                if (Part1.Count > 1)
                {
                    if (Part1[1].Code != null)
                    {
                        xmlCert.Add(new XElement("CodeLineIb", Part1[1].Code));
                    }
                    if (Part1[1].Text != null)
                    {
                        xmlCert.Add(new XElement("TextLineIb", Part1[1].Text));
                    }
                    if (Part1[1].Interval != null)
                    {
                        xmlCert.Add(new XElement("IntervalLineIb", Part1[1].Interval));
                    }
                }
                if (Part1.Count > 2)
                {
                    if (Part1[2].Code != null)
                    {
                        xmlCert.Add(new XElement("CodeLineIc", Part1[2].Code));
                    }
                    if (Part1[2].Text != null)
                    {
                        xmlCert.Add(new XElement("TextLineIc", Part1[2].Text));
                    }
                    if (Part1[2].Interval != null)
                    {
                        xmlCert.Add(new XElement("IntervalLineIc", Part1[2].Interval));
                    }
                }
                if (Part1.Count > 3)
                {
                    if (Part1[3].Code != null)
                    {
                        xmlCert.Add(new XElement("CodeLineId", Part1[3].Code));
                    }
                    if (Part1[3].Text != null)
                    {
                        xmlCert.Add(new XElement("TextLineId", Part1[3].Text));
                    }
                    if (Part1[3].Interval != null)
                    {
                        xmlCert.Add(new XElement("IntervalLineId", Part1[3].Interval));
                    }
                }
                if (Part1.Count > 4)
                {
                    if (Part1[4].Code != null)
                    {
                        xmlCert.Add(new XElement("CodeLineIe", Part1[4].Code));
                    }
                    if (Part1[4].Text != null)
                    {
                        xmlCert.Add(new XElement("TextLineIe", Part1[4].Text));
                    }
                    if (Part1[4].Interval != null)
                    {
                        xmlCert.Add(new XElement("IntervalLineIe", Part1[4].Interval));
                    }
                }
            }

            if (Part2 != null)
            {
                if (Part2.Code != null)
                {
                    xmlCert.Add(new XElement("CodeLineII", Part2.Code));
                }
                if (Part2.Text != null)
                {
                    xmlCert.Add(new XElement("TextLineII", Part2.Text));
                }
                if (Part2.Interval != null)
                {
                    xmlCert.Add(new XElement("IntervalLineII", Part2.Interval));
                }
            }
            if (MannerOfDeath != null)
            {
                if (MannerOfDeath.MannerOfDeath != null)
                {
                    xmlCert.Add(new XElement("MannerOfDeath", MannerOfDeath.MannerOfDeath));
                }
                if (MannerOfDeath.DescriptionExternalCause != null)
                {
                    // Split on ';' again, so each injury joined by FromXMLElement returns as its
                    // own MainInjury element.
                    MannerOfDeath.DescriptionExternalCause.Split(';').ToList().ForEach(x => xmlCert.Add(new XElement("MainInjury", x)));
                }
            }
            else
            {
                // A certificate without manner-of-death data still gets a MannerOfDeath element
                // holding 0.
                xmlCert.Add(new XElement("MannerOfDeath", 0));
            }

            if (Surgery != null)
            {
                if (Surgery.Reason != null && Surgery.Reason != "")
                {
                    Surgery.Reason.Split(';').ToList().ForEach(x => xmlCert.Add(new XElement("ReasonSurgery", x)));
                }
                if (Surgery.Date != null && Surgery.Date != "")
                {
                    Surgery.Date.Split(';').ToList().ForEach(x => xmlCert.Add(new XElement("DateOfSurgery", x)));
                }
            }

            // The namespace is applied last, to the root and every descendant, so the element
            // building above can use plain names.
            if (myNs != null && myNs != "")
            {
                xmlCert.Name = myNs + xmlCert.Name.LocalName;
                foreach (var element in xmlCert.Descendants())
                {
                    element.Name = myNs + element.Name.LocalName;
                }
            }

            return xmlCert;
        }

        /// <summary>
        /// Convert date string to date in IRIS format
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ToIrisDate(string date)
        {
            // Formats the day and month padded to two digits, followed by the year, with no
            // separators: day 7 of month 11 gives "0711" and then the year. The input goes through
            // DateTime.Parse, so it must be readable in the current culture.
            var dated = DateTime.Parse(date);
            return (dated.Day < 10 ? "0" : "") + dated.Day + (dated.Month < 10 ? "0" : "") + dated.Month + dated.Year;
        }

        /// <summary>
        /// Convert date string from IRIS format to normal date string
        /// </summary>
        /// <param name="irisDate"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static string FromIrisDate(string irisDate)
        {
            // Reads an eight-character ddMMyyyy string: the last four characters are the year, the
            // two after the day are the month, and the first two are the day. The result is
            // DateTime.ToString() in the current culture. Null or empty gives "", any other length
            // throws ArgumentException, and non-digits or impossible dates throw from int.Parse or
            // the DateTime constructor.
            if (irisDate != null && irisDate != "")
            {
                if (irisDate.Length == 8)
                {
                    return new DateTime(int.Parse(irisDate[4..]), int.Parse((irisDate[2..])[..2]), int.Parse(irisDate[..2])).ToString();
                }
                throw new ArgumentException("Date not valid format! " + irisDate);
            }
            return "";
        }

        /// <summary>
        /// Convert sex string to code
        /// </summary>
        /// <param name="sex"></param>
        /// <returns></returns>
        public static int? FromIrisSex(string sex)
        {
            // "1" and "2" keep their value, "U", "3" and "9" all become 9, and anything else gives
            // null.
            if (sex == "1")
            {
                return 1;
            }
            else if (sex == "2")
            {
                return 2;
            }
            else if (sex == "U")
            {
                return 9;
            }
            else if (sex == "3")
            {
                return 9;
            }
            else if (sex == "9")
            {
                return 9;
            }
            return null;
        }

        /// <summary>
        /// Convert sex code to string
        /// </summary>
        /// <param name="sex"></param>
        /// <returns></returns>
        public static string ToIrisSex(int? sex)
        {
            // Anything other than 1 or 2, including 9 and null, becomes "3", which FromIrisSex
            // reads back as 9.
            if (sex == 1)
            {
                return "1";
            }
            else if (sex == 2)
            {
                return "2";
            }
            return "3";
        }

        /// <summary>
        /// Values outside the standard set during a run (reports, diagrams, rule ids), copied back
        /// to the standard certificate by CopyOutput.
        /// </summary>
        [JsonProperty("ExtraFields", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> ExtraFields { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Builds the engine's form from a certificate as read from a file. Conditions keep the
        /// code, URI, text and interval as written; Build or CheckAndBuildConditions resolves them.
        /// </summary>
        public DeathCertificateDoris(DeathCertificateStandard standard) : this()
        {
            // The parameterless constructor has already run, so a null standard yields the empty
            // defaults.
            if (standard == null) return;
            CertificateKey = standard.CertificateKey;
            Issuer = standard.Issuer;
            Comments = standard.Comments;
            FreeText = standard.FreeText;
            ICDVersion = standard.ICDVersion;
            ICDMinorVersion = standard.ICDMinorVersion;
            UCStated = new Condition(standard.UCStated);
            UCComputed = new UCComputed(standard.UCComputed);
            AdministrativeData = new AdministrativeData(standard.AdministrativeData);
            // Each part is copied through its own constructor; null frame B sections stay null
            // rather than becoming empty objects.
            Part1 = standard.Part1 == null ? new List<Field>() : standard.Part1.Select(l => new Field(l)).ToList();
            Part2 = new Field(standard.Part2);
            Surgery = standard.Surgery == null ? null : new Surgery(standard.Surgery);
            Autopsy = standard.Autopsy == null ? null : new Autopsy(standard.Autopsy);
            MannerOfDeath = standard.MannerOfDeath == null ? null : new MannerOfDeathStandard(standard.MannerOfDeath);
            FetalOrInfantDeath = standard.FetalOrInfantDeath == null ? null : new FetalOrInfantDeath(standard.FetalOrInfantDeath);
            MaternalDeath = standard.MaternalDeath == null ? null : new MaternalDeath(standard.MaternalDeath);
            // The dictionary itself is copied, but its values are shared with the standard
            // certificate.
            ExtraFields = standard.ExtraFields == null ? new Dictionary<string, object>() : new Dictionary<string, object>(standard.ExtraFields);
        }

        /// <summary>
        /// True when a cause has been computed (UC holds a code, URI or concept).
        /// </summary>
        public bool HasUCComputed()
        {
            // Unlike HasUCConceptComputed, this also counts a written code or URI without a
            // resolved concept, as decided by Condition.IsEmpty.
            return UCComputed?.UC != null && (UCComputed.UC.Concept != null || !UCComputed.UC.IsEmpty());
        }

        /// <summary>
        /// Line of a field as recorded in code modifications: 1 for line a of Part 1, 2 for line b
        /// and so on, 0 for Part 2, -1 for a field on neither.
        /// </summary>
        public int GetFieldPosition(Field field)
        {
            // Part 2 is tested before Part 1; for a Part 1 of three fields, the second gives 2.
            // IndexOf uses Field equality.
            if (field == null) return -1;
            if (field == Part2) return 0;
            int index = Part1.IndexOf(field);
            return index < 0 ? -1 : index + 1;
        }

        /// <summary>
        /// Resolves one condition as written (code, URI, text, interval) into a condition with its
        /// concept and postcoordination, keeping the written text and interval and parsing the
        /// interval into Dur. Null when it is not found; the reasons go to warnings.
        /// </summary>
        private static Condition ResolveCondition(EngineSupport engineSupport, Condition written, List<string> warnings, out FormatException intervalError)
        {
            // The written condition is trimmed in place, so the caller's object keeps the trimmed
            // code and URI even when resolution fails.
            intervalError = null;
            ClassificationHandler classification = engineSupport.Classification;
            written.LinearizationURI = written.LinearizationURI == null ? "" : written.LinearizationURI.Trim();
            written.Code = written.Code == null ? "" : written.Code.Trim();
            // For ICD-11 the URI is derived from the code only when none was given; a given URI
            // always takes precedence over the code.
            if (classification.GetClassification == Classification.ICD11 && written.Code != "" && written.LinearizationURI == "")
            {
                written.LinearizationURI = ((ICD11Handler)classification).FromCodeToURI(engineSupport, written.Code, warnings, true) ?? "";
            }
            // Any message from the code-to-URI step skips the lookup and makes the result null,
            // even if a URI came back.
            var condition = warnings.Count > 0 ? null : classification.GetCondition(engineSupport, written.GetId(), warnings);
            if (condition == null || condition.Concept == null)
            {
                return null;
            }
            // The looked-up condition gets the written text (empty string for null) and interval.
            // A failed interval parse comes back through intervalError while the condition is
            // still returned.
            condition.Text = written.Text ?? "";
            condition.Interval = written.Interval;
            condition.Dur = new Duration(written.Interval, out intervalError);
            return condition;
        }

        /// <summary>
        /// CodEdit: resolves every written condition of Part 1 and Part 2 in place and reports the
        /// ones whose code is not found (high priority) or whose interval is not an ISO 8601
        /// duration. Unresolved conditions stay on their line without a concept.
        /// </summary>
        public List<CodEditReport> CheckAndBuildConditions(EngineSupport engineSupport)
        {
            var reports = new List<CodEditReport>();
            // Part 2 is included unless it is null; null and empty entries are skipped without a
            // report.
            foreach (Field field in Part1.Concat(new[] { Part2 }).Where(f => f != null))
            {
                for (int i = 0; i < field.Conditions.Count; i++)
                {
                    Condition written = field.Conditions[i];
                    if (written == null || written.IsEmpty()) continue;
                    List<string> warnings = new();
                    Condition resolved = ResolveCondition(engineSupport, written, warnings, out FormatException error);
                    if (resolved == null)
                    {
                        // Severity 2, with all lookup messages joined by spaces; the entry stays
                        // on its line as written.
                        reports.Add(new CodEditReport(null, null, null, new MessageStructure(2, string.Join(" ", warnings), "CE-InvalidCode"), "") { TextualCondition = written.GetId() });
                        continue;
                    }
                    // Replaces the written entry at the same index, so the line keeps its order;
                    // lookup messages on a condition that was found are dropped.
                    field.Conditions[i] = resolved;
                    if (error != null)
                    {
                        // An interval that does not parse is reported with severity 1, but the
                        // resolved condition is kept.
                        reports.Add(new CodEditReport(new List<Condition> { resolved }, null, null, new MessageStructure(1, string.Format(engineSupport.GetText("CE_InvalidInterval"), written.Interval), "CE-InvalidInterval"), ""));
                    }
                }
            }
            return reports;
        }

        /// <summary>
        /// CodEdit: checks the sex code and the dates, and sets Age from the dates or the estimated
        /// age.
        /// </summary>
        public List<CodEditReport> CheckAndBuildAdministrativeField(EngineSupport engineSupport)
        {
            var reports = new List<CodEditReport>();
            // Nothing to check without administrative data.
            if (AdministrativeData == null) return reports;
            if (!AdministrativeData.IsValidSexCode(AdministrativeData.Sex))
            {
                reports.Add(new CodEditReport(null, null, null, new MessageStructure(1, engineSupport.GetText("RE_W_IV_Sex"), "CE-InvalidSex"), ""));
            }
            // SexDoris is set even when the code was reported invalid.
            AdministrativeData.SexDoris = AdministrativeData.GetSexCode(AdministrativeData.Sex);
            bool hasDates = !string.IsNullOrEmpty(AdministrativeData.DateBirth) && !string.IsNullOrEmpty(AdministrativeData.DateDeath);
            if (hasDates && !Duration.IsValidInterval(AdministrativeData.DateBirth, AdministrativeData.DateDeath))
            {
                reports.Add(new CodEditReport(null, null, null, new MessageStructure(1, string.Format(engineSupport.GetText("CE_InvalidDates"), AdministrativeData.DateBirth, AdministrativeData.DateDeath), "CE-InvalidDates"), ""));
            }
            AdministrativeData.EstimatedAge = AdministrativeData.ParseAge(AdministrativeData.EstimatedAge);
            // The Duration is built only to test the age string; an empty age produces no report.
            new Duration(AdministrativeData.EstimatedAge, out FormatException ageError);
            if (ageError != null && !string.IsNullOrEmpty(AdministrativeData.EstimatedAge))
            {
                reports.Add(new CodEditReport(null, null, null, new MessageStructure(1, string.Format(engineSupport.GetText("CE_InvalidAge"), AdministrativeData.EstimatedAge), "CE-InvalidAge"), ""));
            }
            // Age is taken from GetComputedAge on the updated record.
            AdministrativeData.Age = AdministrativeData.GetComputedAge();
            return reports;
        }

        /// <summary>
        /// CodEdit: a certificate needs at least one condition in Part 1, the sex and an age (dates
        /// or estimated age).
        /// </summary>
        public List<CodEditReport> CheckMinimumMandatoryFields(EngineSupport engineSupport)
        {
            var reports = new List<CodEditReport>();
            // Part 1 counts as missing when it is null or when every line is empty by
            // Field.IsCodEditEmpty. This is the only severity 2 check here; the missing sex and
            // age reports use 0.
            if (Part1 == null || Part1.All(f => f.IsCodEditEmpty()))
            {
                reports.Add(new CodEditReport(null, null, null, new MessageStructure(2, engineSupport.GetText("CE_MissingPart1"), "CE-MissingPart1"), ""));
            }
            if (AdministrativeData == null || !AdministrativeData.Sex.HasValue)
            {
                reports.Add(new CodEditReport(null, null, null, new MessageStructure(0, engineSupport.GetText("CE_MissingSex"), "CE-MissingSex"), ""));
            }
            // The age is present with an estimated age or with both dates.
            if (AdministrativeData == null || (string.IsNullOrEmpty(AdministrativeData.EstimatedAge) && (string.IsNullOrEmpty(AdministrativeData.DateBirth) || string.IsNullOrEmpty(AdministrativeData.DateDeath))))
            {
                reports.Add(new CodEditReport(null, null, null, new MessageStructure(0, engineSupport.GetText("CE_MissingAge"), "CE-MissingAge"), ""));
            }
            return reports;
        }

        /// <summary>
        /// CodEdit: the coded answers of frame B (surgery, autopsy, manner of death, fetal or infant
        /// death, maternal death) must be one of the values the form allows.
        /// </summary>
        public List<CodEditReport> CheckFrameBFields(EngineSupport engineSupport)
        {
            var reports = new List<CodEditReport>();
            // Adds a severity 1 report when an answered value is outside its allowed list; null
            // means unanswered and passes. The report id is "CE-" plus the text key with
            // "RE_W_IV_" removed, so "RE_W_IV_AutopsyFindings" gives "CE-AutopsyFindings".
            void Check(int? value, int[] allowed, string key)
            {
                if (value.HasValue && !allowed.Contains(value.Value))
                    reports.Add(new CodEditReport(null, null, null, new MessageStructure(1, engineSupport.GetText(key), "CE-" + key.Replace("RE_W_IV_", "")), ""));
            }
            // The allowed values match the warnings raised in Build.
            int[] yesNo = { 0, 1, 9 };
            Check(Surgery?.WasPerformed, yesNo, "RE_W_IV_SurgeryWasPerformed");
            Check(Autopsy?.WasRequested, yesNo, "RE_W_IV_AutopsyWasRequested");
            Check(Autopsy?.Findings, yesNo, "RE_W_IV_AutopsyFindings");
            Check(MannerOfDeath?.MannerOfDeath, new[] { 0, 1, 2, 3, 4, 5, 6, 9 }, "RE_W_IV_MannerOfDeath");
            Check(MannerOfDeath?.PlaceOfOccuranceExternalCause, new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 99 }, "RE_W_IV_MannerOfDeathPlaceOfOccuranceEC");
            Check(FetalOrInfantDeath?.MultiplePregnancy, yesNo, "RE_W_IV_FetalOrInfantDeathMultiplePregnancy");
            Check(FetalOrInfantDeath?.Stillborn, yesNo, "RE_W_IV_FetalOrInfantDeathStillborn");
            Check(MaternalDeath?.WasPregnant, yesNo, "RE_W_IV_MaternalDeathWasPregnant");
            Check(MaternalDeath?.TimeFromPregnancy, new[] { 0, 1, 2, 9 }, "RE_W_IV_MaternalDeathTimeFromPregnancy");
            Check(MaternalDeath?.PregnancyContribute, yesNo, "RE_W_IV_MaternalDeathPregnancyContribute");
            return reports;
        }

        /// <summary>
        /// ICD-11 URI of a code; throws with the lookup message when the code is not found, as the
        /// line-by-line resolution in Build expects.
        /// </summary>
        private static string FromCodeToURI(EngineSupport engineSupport, string code)
        {
            // The engine's classification must be the ICD-11 handler, or the cast throws
            // InvalidCastException.
            var errors = new List<string>();
            var uri = ((ICD11Handler)engineSupport.Classification).FromCodeToURI(engineSupport, code, errors, true);
            if (uri == null) throw new ArgumentException(string.Join("\n", errors));
            return uri;
        }

        /// <summary>
        /// A certificate line as written: its codes, URIs and texts joined with commas and one
        /// interval for the line (the form of the IRIS XML lines). Build resolves the ids of such a
        /// line into Conditions. In Part 2 each condition keeps its own interval in brackets after
        /// the code or URI, as in "5A11 (P12Y)".
        /// </summary>
        private class WrittenLine
        {
            public string Code { get; set; }
            public string LinearizationURI { get; set; }
            public string Text { get; set; }
            public string Interval { get; set; }
            public List<string> CodeSplit { get; set; }
            public List<string> URISplit { get; set; }
            public Duration Dur { get; set; }
            public List<Condition> Conditions { get; set; } = new List<Condition>();

            public WrittenLine()
            {
            }

            public WrittenLine(Field field, bool durationsInCodes = false)
            {
                // Null conditions are ignored, and a null field or list gives an empty line.
                var conditions = field?.Conditions?.Where(c => c != null).ToList() ?? new List<Condition>();
                // Join gives null when every value is null or empty, including when there are no
                // conditions, so an empty line has null parts rather than empty strings.
                static string Join(IEnumerable<string> values) => values.All(string.IsNullOrEmpty) ? null : string.Join(",", values);
                // For Part 2, each code and URI carries its own interval through
                // Duration.GetConditionWithDuration.
                Code = Join(conditions.Select(c => durationsInCodes ? Duration.GetConditionWithDuration(c.Code, c.Interval) : c.Code));
                LinearizationURI = Join(conditions.Select(c => durationsInCodes ? Duration.GetConditionWithDuration(c.LinearizationURI, c.Interval) : c.LinearizationURI));
                Text = Join(conditions.Select(c => c.Text));
                // A Part 1 line keeps the first non-empty interval among its conditions; Part 2
                // has no line interval because its intervals travel in the codes.
                Interval = durationsInCodes ? null : conditions.Select(c => c.Interval).FirstOrDefault(i => !string.IsNullOrEmpty(i));
            }

            /// <summary>
            /// The ids to look up: the URIs for ICD-11, the codes otherwise.
            /// </summary>
            public List<string> GetIDs(Classification classification)
            {
                // Never null: a missing split gives an empty list. The splits are filled by Build,
                // so before that the result is empty.
                return (classification == Classification.ICD11 ? URISplit : CodeSplit) ?? new List<string>();
            }

            /// <summary>
            /// Converts to a Field holding one Line with the joined strings; FromXMLElement relies
            /// on this to build its lines.
            /// </summary>
            public static implicit operator Field(WrittenLine line) => line == null ? null : new Field(new Line(line.Code, line.LinearizationURI, line.Text, line.Interval));
        }

        /// <summary>
        /// Get age (in years) from a date of birth and a date of death 
        /// </summary>
        /// <param name="DateBirth"></param>
        /// <param name="DateDeath"></param>
        /// <returns></returns>
        private static int GetAge(string DateBirth, string DateDeath)
        {
            // Year difference, less one when the birthday has not yet come in the year of death:
            // birth in month 6 and death in month 3, forty calendar years later, gives 39. Both
            // strings go through DateTime.Parse.
            var dateBirth = DateTime.Parse(DateBirth);
            var dateDeath = DateTime.Parse(DateDeath);

            int age = dateDeath.Year - dateBirth.Year;

            if (dateBirth.Date > dateDeath.AddYears(-age)) age--;

            return age;
        }

        /// <summary>
        /// Get time interval from a date of birth and a date of death
        /// </summary>
        /// <param name="DateBirth"></param>
        /// <param name="DateDeath"></param>
        /// <returns></returns>
        private static string GetInterval(string DateBirth, string DateDeath)
        {
            // Splits the elapsed days into ISO 8601-style parts using 365.25 days per year,
            // 30.4375 per month and 7 per week, subtracting the truncated amount at each step. For
            // 400 days, 1 year leaves 35 days and 1 month leaves 5, with no week, giving
            // "P1Y1M5D". Equal dates give "P", and a death before the birth gives no day part.
            string ret = "P";
            var dateBirth = DateTime.Parse(DateBirth);
            var dateDeath = DateTime.Parse(DateDeath);
            var dTime = (dateDeath - dateBirth);
            if (dTime.Days > 0)
            {
                var days = dTime.Days;
                var y = (int)((float)days / 365.25);
                if (y > 0)
                {
                    ret += y.ToString() + "Y";
                }
                days -= (int)(y * 365.25);
                var m = (int)((float)days / 30.4375);
                if (m > 0)
                {
                    ret += m.ToString() + "M";
                }
                days -= (int)(m * 30.4375);
                var w = (int)((float)days / 7);
                if (w > 0)
                {
                    ret += w.ToString() + "W";
                }
                days -= (int)(w * 7);
                if (days > 0)
                {
                    ret += days.ToString() + "D";
                }
            }
            // Hours, minutes and seconds of the difference follow "T", each only when non-zero.
            if (dTime.Hours != 0 || dTime.Minutes != 0 || dTime.Seconds != 0)
            {
                ret += "T";
                if (dTime.Hours != 0)
                {
                    ret += dTime.Hours.ToString() + "H";
                }
                if (dTime.Minutes != 0)
                {
                    ret += dTime.Minutes.ToString() + "M";
                }
                if (dTime.Seconds != 0)
                {
                    ret += dTime.Seconds.ToString() + "S";
                }
            }
            return ret;
        }
    }
}
