/*
 * Loads value sets of classification concepts from JSON and answers whether a condition or concept
 * belongs to a set. FromJson deserializes the sets and hands them to ProcessSets. ProcessSets
 * turns concept id strings into Condition objects through engineSupport.Classification and turns
 * set ids into object references. It then calls GetLeavesInclude on each set, which flattens
 * included conditions into leaf concepts in OptimizedInclude and merges in referenced sets that
 * are simple. Contains walks the raw conditions and references, while the OptimizedContains family
 * reads the flattened dictionaries, so those only give useful answers once ProcessSets has run.
 */
using System.Text;
using JiebaNet.Segmenter.Common;
using Newtonsoft.Json;
using OCT.Base;
using OCT.PostCoordination;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Engine;
using DorisRuleEngine.Utils;

namespace DorisRuleEngine.Sets
{
    /// <summary>
    /// A value set with included and excluded concept ids and nested set ids, plus the structures
    /// built from them at load time. Exclusion always wins over inclusion.
    /// </summary>
    public class Set
    {
        /// <summary>
        /// Key used to resolve includeSets and excludeSets references. ProcessSets throws if two
        /// loaded sets share a value.
        /// </summary>
        [JsonProperty("valueSetId", NullValueHandling = NullValueHandling.Ignore)]
        public int ValueSetId { get; set; }

        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string? Name { get; set; }

        /// <summary>
        /// Concept id strings. If the list holds the classification root, ProcessSets replaces it
        /// with the ids of all root concepts.
        /// </summary>
        [JsonProperty("include", NullValueHandling = NullValueHandling.Ignore)]
        public List<string>? Include { get; set; }

        /// <summary>
        /// Ids of other sets whose members join this set. ProcessSets resolves them into
        /// IncludeSetsRef.
        /// </summary>
        [JsonProperty("includeSets", NullValueHandling = NullValueHandling.Ignore)]
        public List<int>? IncludeSets { get; set; }

        [JsonProperty("exclude", NullValueHandling = NullValueHandling.Ignore)]
        public List<string>? Exclude { get; set; }

        [JsonProperty("excludeSets", NullValueHandling = NullValueHandling.Ignore)]
        public List<int>? ExcludeSets { get; set; }

        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string? Description { get; set; }

        [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
        public List<string>? Tags { get; set; }
        
        
        /// <summary>
        /// Built by ProcessSets from Include. Only conditions whose concept resolved are added.
        /// </summary>
        [JsonIgnore] 
        public List<Condition> IncludeConditions { get; set; }
        [JsonIgnore] 
        public List<Condition> ExcludeConditions { get; set; }
        /// <summary>
        /// After GetLeavesInclude, holds only included sets that could not be merged into
        /// OptimizedInclude. These are still checked one by one at query time.
        /// </summary>
        [JsonIgnore] 
        public List<Set> IncludeSetsRef { get; set; }
        /// <summary>
        /// After GetLeavesInclude, holds only excluded sets that could not be subtracted from
        /// OptimizedInclude up front.
        /// </summary>
        [JsonIgnore] 
        public List<Set> ExcludeSetsRef { get; set; }
        
        /// <summary>
        /// concepts from all sets.
        /// </summary>
        [JsonIgnore]
        public Dictionary<IConcept, PostcoordinationSet> OptimizedInclude { get; set; }
        /// <summary>
        /// excluded concepts
        /// </summary>
        public Dictionary<IConcept, PostcoordinationSet> OptimizedExclusions { get; set; }

        /// <summary>
        /// Builds a fresh name-to-id table on every call. Two names share id 584. Looking up a name
        /// that is not in the table throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, int> InitSetDictionaryMapping()
        {
            return new Dictionary<string, int>
            {
                { "AllExceptIll-definedConditions", 581 },
                { "UnlikelyToCauseDeathAndIll-definedConditions", 583 },
                { "ReactionToTreatmentOfUnlikely", 584 },
                { "TreatmentOfUnlikely", 584 },
                { "AllExceptUnlikelyToCauseDeathAndIll-definedConditions", 586 },
                { "UnlikelyToCauseDeath", 582 },
                { "InjuryPoisoningOrCertainOtherConsequencesOfExternalCauses", 555 },
                { "AllWithoutExternalCausesOfMorbidityOrMortality", 1903 },
                { "ExternalCausesOfMorbidityOrMortality", 556 },
                { "MaleOnlyDiagnosis", 588 },
                { "FemaleOnlyDiagnosis", 587 },
                { "ApplicationOfM4", 1499 },
                { "AllWithoutExternalCausesOrInjury", 2369 },
                { "ExternalCauseOrInjury", 2368 },
                { "AllExceptExternalCauses", 602 },
                { "DiabetesMellitus", 570 },
                { "AllExceptDiabetesMellitus", 2878 }
            };
        }

        /// <summary>
        /// Starts every list and dictionary empty, so the query methods can iterate without null
        /// checks. A new Set used as a placeholder contains nothing.
        /// </summary>
        public Set()
        {
            IncludeConditions = [];
            ExcludeConditions = [];
            IncludeSetsRef = [];
            ExcludeSetsRef = [];
            
            OptimizedInclude = new();
            OptimizedExclusions = new();
        }

        /// <summary>
        /// Looks only at OptimizedInclude. A set whose members come only through unmerged
        /// IncludeSetsRef entries still counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return OptimizedInclude.IsEmpty();
        }
        
        /// <summary>
        /// Works on IncludeConditions and the remaining set references, not on the optimized
        /// dictionaries. Exclusions are checked first, so an entity matching both sides is
        /// rejected. A condition matches if the entity equals it or TraverseAncestors on the entity
        /// reports it. Recursion into referenced sets assumes the references form no cycle.
        /// </summary>
        public bool Contains(Condition entity)
        {
            if (ExcludeConditions != null)
                foreach (Condition cond in ExcludeConditions)
                {
                    if (entity == cond)
                        return false;

                    if (entity.TraverseAncestors(cond))
                        return false;
                }

            // Each excluded set is asked through its own Contains, so its own exclusions apply
            // before it rejects the entity.
            if (ExcludeSetsRef != null)
                foreach (Set set in ExcludeSetsRef)
                {
                    if (set.Contains(entity))
                        return false;
                }

            if (IncludeConditions != null)
                foreach (Condition item in IncludeConditions)
                {
                    if (entity == item)
                        return true;

                    if (entity.TraverseAncestors(item))
                        return true;
                }

            // Included sets are reached only when no exclusion matched at this level.
            if (IncludeSetsRef != null)
                foreach (Set set in IncludeSetsRef)
                {
                    if (set.Contains(entity))
                        return true;
                }

            return false;
        }
        
        /// <summary>
        /// Concept-only check that ignores the postcoordination constraints stored with each key
        /// and ignores OptimizedExclusions. Only leaf concepts are keys, so a non-leaf concept
        /// matches only through a remaining referenced set.
        /// </summary>
        public bool OptimizedContains(IConcept entity)
        {
            if (OptimizedInclude.ContainsKey(entity) || IncludeSetsRef.Any(s => s.OptimizedContains(entity)))
            {
                if (!ExcludeSetsRef.Any(s => s.OptimizedContains(entity)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A missing concept gives false. A major version "11" concept without a postcoordination
        /// code also gives false.
        /// </summary>
        public bool OptimizedContains(Condition cond)
        {
            if (cond.Concept == null || (cond.Concept.TheOntology.MajorVersion == "11" && cond.PostcoordinationCode == null))
                return false;
            
            // Concepts from other major versions have no postcoordination, so only the concept
            // itself is looked up.
            if (cond.Concept.TheOntology.MajorVersion != "11")
                return OptimizedContains(cond.Concept);
            
            if (OptimizedContainsCheck(cond))
                return true;

            return false;
        }

        /// <summary>
        /// For version "11", PostcoordinationCode must be non-null. Its code string
        /// (GetTheCodeString(true)) is split on '/' and each trimmed part is resolved into its own
        /// Condition. For example, "A/B" with checkIfAllPass false passes if A or B is in the set,
        /// and with true only if both are.
        /// </summary>
        public bool OptimizedContainsInStemOrPostcoordination(Condition cond, EngineSupport engineSupport, bool checkIfAllPass = false)
        {
            if (cond.Concept.TheOntology.MajorVersion != "11")
                return OptimizedContains(cond.Concept);
            
            // A code with no '/' is a single stem, so the whole condition is checked directly.
            if (!cond.PostcoordinationCode.GetTheCodeString(true).Contains('/'))
                return OptimizedContainsCheck(cond);
            
            if (checkIfAllPass)
                return cond.PostcoordinationCode.GetTheCodeString(true).Split("/")
                    .All(c => OptimizedContainsCheck(engineSupport.Classification.GetCondition(engineSupport, c.Trim(), [])));
            
            return cond.PostcoordinationCode.GetTheCodeString(true).Split("/")
                .Any(c => OptimizedContainsCheck(engineSupport.Classification.GetCondition(engineSupport, c.Trim(), [])));
        }
        
        /// <summary>
        /// Membership needs an inclusion and no exclusion. Inclusion means the concept is a key in
        /// OptimizedInclude whose stored constraints accept the condition, or a remaining included
        /// set accepts it. Exclusion means the same test against OptimizedExclusions or a remaining
        /// excluded set. Nested sets are asked through OptimizedContains(Condition), so their
        /// version and null checks apply.
        /// </summary>
        public bool OptimizedContainsCheck(Condition cond)
        {
            // A null value for the key means the whole concept is included with no
            // postcoordination limits.
            if ((OptimizedInclude.ContainsKey(cond.Concept) && OptimizedContainsPostcoordinated(OptimizedInclude[cond.Concept], cond)) || IncludeSetsRef.Any(s => s.OptimizedContains(cond)))
            {
                if (!(OptimizedExclusions.ContainsKey(cond.Concept) && OptimizedContainsPostcoordinated(OptimizedExclusions[cond.Concept], cond)) && !ExcludeSetsRef.Any(s => s.OptimizedContains(cond)))
                {
                    return true;
                }
            }

            return false;
        }

        //specific for postcoordination, with two lists: some get included and some do not, then we might loose information.
        //this is not perfect and might need updates in the future, in case we have include and exclude both for the same concept or direct in sections.
        public bool OptimizedContainsPostcoordinated(PostcoordinationSet pcSet, Condition cond)
        {
            // No stored constraints means every variant of the concept is accepted.
            if (pcSet == null)
            {
                return true;
            }
            // A postcoordinated condition must be covered by some include entry, if any exist, and
            // by no exclude entry. Coverage means IsSupersetOf on the entry reports true for the
            // condition's code.
            if (cond.PostcoordinationCode.IsPostcoordinated())
            {
                // Either side passes automatically when that list is absent.
                if ((!pcSet.HasPostcoordinationInclude() || pcSet.Include.Any(pc => pc.IsSupersetOf(cond.PostcoordinationCode)))
                    && (!pcSet.HasPostcoordinationExclude() || !pcSet.Exclude.Any(pc => pc.IsSupersetOf(cond.PostcoordinationCode))))
                {
                    return true;
                }
            }
            else if (!pcSet.HasPostcoordinationInclude())
            {
                // A stem-only condition passes only when the concept is not limited to specific
                // postcoordinations. For example, an entry with include [X] rejects the bare stem.
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Matches on the Name property, not on the fixed name table. Returns null if no set has
        /// the name. SingleOrDefault throws if two sets share it.
        /// </summary>
        public static int? GetSetIdByName(Dictionary<int, Set> sets, string name)
        {
            Set? set = sets.Values.ToList().SingleOrDefault(s => s.Name == name);
            return set?.ValueSetId;
        }
        
        /// <summary>
        /// Goes through the fixed name table. A name that is in the table but whose id is not in
        /// the list yields null.
        /// </summary>
        public static Set? GetSetByName(List<Set> sets, string name)
        {
            var nameMapping = InitSetDictionaryMapping();
            return GetSetById(sets, nameMapping[name]);
        }

        /// <summary>
        /// Never returns null, because a missing id yields a new empty Set.
        /// </summary>
        public static Set? GetSetByName(Dictionary<int, Set> sets, string name)
        {
            var nameMapping = InitSetDictionaryMapping();
            return GetSetById(sets, nameMapping[name]);
        }

        /// <summary>
        /// SingleOrDefault throws on duplicate ids, which ProcessSets rules out before it calls
        /// this.
        /// </summary>
        public static Set? GetSetById(List<Set> sets, int id)
        {
            Set? set = sets.SingleOrDefault(s => s.ValueSetId == id);
            if (set == null)
            {
                return default;
            }
            return set;
        }
        
        /// <summary>
        /// Returns an empty placeholder instead of null. An unknown id therefore behaves as a set
        /// with no members.
        /// </summary>
        public static Set GetSetById(Dictionary<int, Set> sets, int id)
        {
            if (sets.ContainsKey(id))
            {
                return sets[id];
            }

            return new Set();
        }
        
        /// <summary>
        /// Separators for a set group string such as "DiabetesMellitus, MaleOnlyDiagnosis".
        /// </summary>
        [JsonIgnore] 
        static char[] setGroupDelimteres = { ',' };

        /// <summary>
        /// Each comma-separated name is trimmed and looked up through the fixed table. The group
        /// returns true on the first set whose Contains accepts the entity. A name missing from the
        /// table throws KeyNotFoundException. The "incorrect set reference" exception fires only
        /// when the name is known but its id is not in the list.
        /// </summary>
        public static bool IsInSetGroup(List<Set> sets, string group, Condition linEntity)
        {
            foreach (string set in group.Split(setGroupDelimteres, StringSplitOptions.RemoveEmptyEntries))
            {
                Set? current = GetSetByName(sets, set.Trim());
                if (current == null)
                    throw new Exception("incorrect set reference " + set);
                if (current.Contains(linEntity))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when no value carries postcoordination, either because it is null or because
        /// HasPostcoordination reports false. An empty dictionary gives true.
        /// </summary>
        public bool AllNoPostcoordination(Dictionary<IConcept, PostcoordinationSet> pcl)
        {
            return pcl.ToList().All(pc => pc.Value == null || (pc.Value != null && !pc.Value.HasPostcoordination()));
        }

        /// <summary>
        /// No additionalSets are passed, so every set id referenced in the JSON has to be defined
        /// in the same JSON.
        /// </summary>
        public static List<Set> FromJson(string json, EngineSupport engineSupport)
        {
            List<Set>? setsJson = JsonConvert.DeserializeObject<List<Set>>(json, Converter.SettingsGlobal);

            ProcessSets(setsJson, engineSupport);

            return setsJson;
        }

        /// <summary>
        /// Uses the same shared settings as FromJson. Properties marked JsonIgnore are left out.
        /// </summary>
        public static string ToJson(Set[] sets)
        {
            return JsonConvert.SerializeObject(sets, Converter.SettingsGlobal);
        }

        /// <summary>
        /// When true, ProcessSets rejects sets whose references form a cycle. With the value false,
        /// that pass is skipped.
        /// </summary>
        private static readonly bool checkLoops = false;
        
        /// <summary>
        /// The order is fixed: duplicate-id check, then per-set resolution of concepts and
        /// references, then the optional loop check, and only then GetLeavesInclude. That last step
        /// must wait, because a set may reference one later in the list whose conditions are not
        /// yet resolved. Messages about missing concepts collect in exceptions and are appended to
        /// log.txt under Utils.Utils.Logger, both before every throw and at the end.
        /// </summary>
        public static void ProcessSets(List<Set> sets, EngineSupport engineSupport, Dictionary<int, Set>? additionalSets = null)
        {
            StringBuilder exceptions = new StringBuilder();
            
            foreach (Set set in sets)
            {
                if (set != null)
                {
                    // Counts every set against the whole list, so one duplicate id stops the whole
                    // load.
                    int countIds = sets.Count(other => other.ValueSetId == set.ValueSetId);
                    if (countIds > 1)
                    {
                        throw new Exception("Multiple sets with the same id detected! " + set.ValueSetId);
                    }
                }
            }

            foreach (Set set in sets)
            {
                if (set == null)
                    continue;
                
                if (set.Include != null)
                {
                    // The root entry stands for everything, so it is swapped for the root
                    // concepts, each with no postcoordination code.
                    if (set.Include.Contains(engineSupport.Classification.GetRoot()))
                    {
                        set.Include = engineSupport.Classification.GetRootConcepts().Select(x => x.ConceptID).ToList();
                        set.IncludeConditions = engineSupport.Classification.GetRootConcepts().Select(c => new Condition(c, null)).ToList();
                    }
                    else
                    {
                        foreach (string conceptID in set.Include)
                        {
                            // An id that does not resolve is logged and skipped rather than
                            // thrown, so the set loads without it.
                            Condition? cond = engineSupport.Classification.GetCondition(engineSupport, conceptID.Trim(), new List<string>());
                            
                            if (cond != null && cond.Concept != null)
                                set.IncludeConditions.Add(cond);
                            else
                                exceptions.Append($"Concepts not found for some sets: (SetId: {set.ValueSetId}, SetName: {set.Name}, id: {conceptID})\n");
                        }
                    }
                }
                else
                {
                    // Null lists become empty, so later steps need no null checks.
                    set.Include = new List<string>();
                    set.IncludeConditions = new List<Condition>();
                }

                if (set.IncludeSets != null)
                {
                    List<Set> lst = new List<Set>();
                    foreach (int includeSet in set.IncludeSets)
                    {
                        // Looks in the list first, then in additionalSets, which must be non-null
                        // in that case. An id found in neither throws ArgumentNullException with
                        // the id.
                        Set? s = GetSetById(sets, includeSet);
                        if (s == null)
                            s = additionalSets.ContainsKey(includeSet) ? additionalSets[includeSet] : null;

                        if (s == null)
                            throw new ArgumentNullException("Set not found! " + includeSet);

                        lst.Add(s);
                    }

                    set.IncludeSetsRef = lst;
                }
                else
                {
                    set.IncludeSets = new List<int>();
                    set.IncludeSetsRef = new List<Set>();
                }

                if (set.Exclude != null)
                {
                    if (set.Exclude.Contains(engineSupport.Classification.GetRoot()))
                    {
                        set.Exclude = engineSupport.Classification.GetRootConcepts().Select(x => x.ConceptID).ToList();
                        set.ExcludeConditions = engineSupport.Classification.GetRootConcepts().Select(c => new Condition(c, null)).ToList();
                    }
                    else
                    {
                        foreach (string conceptID in set.Exclude)
                        {
                            Condition? cond = engineSupport.Classification.GetCondition(engineSupport, conceptID.Trim(), new List<string>());
                            
                            if (cond != null && cond.Concept != null)
                                set.ExcludeConditions.Add(cond);
                            else
                                exceptions.Append($"Concepts not found for some sets: (SetId: {set.ValueSetId}, SetName: {set.Name}, id: {conceptID})\n");
                        }
                    }
                }
                else
                {
                    set.Exclude = new List<string>();
                    set.ExcludeConditions = new List<Condition>();
                }

                if (set.ExcludeSets != null)
                {
                    List<Set> lst = new List<Set>();
                    foreach (int excludeSet in set.ExcludeSets)
                    {
                        // The fallback here is the dictionary overload, which returns an empty Set
                        // instead of null. An excluded id found nowhere therefore excludes
                        // nothing. additionalSets must be non-null when the list lookup fails.
                        var s = GetSetById(sets, excludeSet);
                        if (s == null)
                            s = GetSetById(additionalSets, excludeSet);
                        
                        lst.Add(s);
                    }

                    set.ExcludeSetsRef = lst;
                }
                else
                {
                    set.ExcludeSets = new List<int>();
                    set.ExcludeSetsRef = new List<Set>();
                }

                // The null checks below log the collected messages before throwing
                // NullContributableIdException.
                if (set.IncludeConditions != null)
                {
                    int nullConceptsCount = set.IncludeConditions.Where(x => x == null || x.Concept == null).Count();
                    if (nullConceptsCount > 0)
                    {
                        File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), exceptions.ToString());
                        throw new NullContributableIdException("Concepts not found for some sets: " + string.Join(", ", set.Include.Where(x => engineSupport.Classification.GetConcept(engineSupport, x.Trim(), new List<string>()) == null)));
                    }
                }

                if (set.IncludeSetsRef != null)
                {
                    int nullIncludeSetsCount = set.IncludeSetsRef.Where(x => x == null).Count();
                    if (nullIncludeSetsCount > 0)
                    {
                        File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), exceptions.ToString());
                        throw new NullContributableIdException(
                            "Set name not found for some sets: " + string.Join(", ", set.IncludeSets.Where(x => GetSetById(sets, x) == null)));
                    }
                }
                
                if (set.ExcludeConditions != null)
                {
                    int nullConceptsCount = set.ExcludeConditions.Where(x => x == null || x.Concept == null).Count();
                    if (nullConceptsCount > 0)
                    {
                        File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), exceptions.ToString());
                        throw new NullContributableIdException("Concepts not found for some sets: " + set.Name + string.Join(", ", set.Exclude) + string.Join(", ", set.Exclude.Where(x => engineSupport.Classification.GetConcept(engineSupport, x.Trim(), new List<string>()) == null)));
                    }
                }

                if (set.ExcludeSetsRef != null)
                {
                    int nullExcludeSetsCount = set.ExcludeSetsRef.Where(x => x == null).Count();
                    if (nullExcludeSetsCount > 0)
                    {
                        File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), exceptions.ToString());
                        throw new NullContributableIdException("Set name not found for some sets: " + set.Name + string.Join(", ", set.ExcludeSets) + string.Join(", ", set.Exclude.Where(x => GetSetByName(sets, x) == null)));
                    }
                }
            }

            // Runs only when checkLoops is true, after all references exist, because CheckLoop
            // follows IncludeSetsRef and ExcludeSetsRef.
            if (checkLoops)
            {
                foreach (Set set in sets)
                {
                    if (set == null)
                        continue;
                    if (CheckLoop(set, new List<Set>()))
                    {
                        File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), exceptions.ToString());
                        throw new Exception("Loop exception in set: " + set.Name);
                    }
                }
            }

            // A set whose OptimizedInclude is already filled returns at once. Sets first built
            // through another set's references are not rebuilt when this loop reaches them.
            foreach (Set set in sets)
            {
                set?.GetLeavesInclude();
            }
            
            // Appended even when nothing was collected.
            File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), exceptions.ToString());
        }

        /// <summary>
        /// Depth-first walk in which each branch gets its own copy of the path. Only a set found
        /// again on its own path counts. For example, A includes B and C, both include D: D is seen
        /// on paths [A,B] and [A,C], which is not a loop. If A includes B and B includes A, the
        /// path [A,B] already holds A, so a loop is found.
        /// </summary>
        private static bool CheckLoop(Set set, List<Set> alreadyChecked)
        {
            bool loopFound = false;
            if (alreadyChecked.Contains(set))
                return true;
            alreadyChecked.Add(set);
            foreach (Set nestedSet in set.IncludeSetsRef)
            {
                loopFound |= CheckLoop(nestedSet,
                    new List<Set>(alreadyChecked));
            }

            foreach (Set nestedSet in set.ExcludeSetsRef)
            {
                loopFound |= CheckLoop(nestedSet,
                    new List<Set>(alreadyChecked));
            }

            return loopFound;
        }

        /// <summary>
        /// Flattens this set and returns whether it is simple: no postcoordination constraints and
        /// no remaining set references. The steps run in this order: include conditions, include
        /// sets, exclude conditions, exclude sets. Exclude conditions therefore also remove leaves
        /// merged in from included sets.
        /// </summary>
        public bool GetLeavesInclude()
        {
            // Already built, so only the simplicity result is recomputed.
            if (this.OptimizedInclude != null && this.OptimizedInclude.Count > 0)
            {
                return AllNoPostcoordination(this.OptimizedInclude) && (this.IncludeSetsRef == null || this.IncludeSetsRef.Count == 0) && (this.ExcludeSetsRef == null || this.ExcludeSetsRef.Count == 0);
            }

            if (OptimizedInclude == null)
            {
                OptimizedInclude = new Dictionary<IConcept, PostcoordinationSet>();
            }

            if (OptimizedExclusions == null)
            {
                OptimizedExclusions = new Dictionary<IConcept, PostcoordinationSet>();
            }

            if (this.IncludeConditions != null)
            {
                foreach (Condition cond in this.IncludeConditions)
                {
                    // Only leaf concepts become keys. A non-leaf condition contributes each leaf
                    // among its descendants, all carrying the condition's postcoordination code.
                    if (cond.Concept.IsLeaf())
                    {
                        AddConceptPCInOptimized(cond.Concept, cond.PostcoordinationCode, OptimizedInclude);
                    }

                    foreach (IConcept item in cond.Concept.TraverseDescendants())
                    {
                        if (item.IsLeaf())
                        {
                            AddConceptPCInOptimized(item, cond.PostcoordinationCode, OptimizedInclude);
                        }
                    }
                }
            }

            if (this.IncludeSetsRef != null)
            {
                List<Set> toRemove = new List<Set>();
                // Nested sets are built first, so their OptimizedInclude is ready for the merge.
                this.IncludeSetsRef.ForEach(pc => pc.GetLeavesInclude());
                foreach (Set set in this.IncludeSetsRef)
                {
                    // Only a simple nested set can be merged as plain leaves. Any other set stays
                    // in IncludeSetsRef and is checked at query time.
                    if (AllNoPostcoordination(set.OptimizedInclude))
                    {
                        if (set.IncludeSetsRef == null || set.IncludeSetsRef.Count == 0)
                        {
                            if (set.ExcludeSetsRef == null || set.ExcludeSetsRef.Count == 0)
                            {
                                UnionOptimized(this.OptimizedInclude, set.OptimizedInclude);

                                toRemove.Add(set);
                            }
                        }
                    }
                }
                // Removal waits until after the loop, because changing the list during foreach
                // throws InvalidOperationException.
                toRemove.ForEach(r => this.IncludeSetsRef.Remove(r));
            }

            if (ExcludeConditions != null)
            {
                foreach (Condition cond in this.ExcludeConditions)
                {
                    if (cond.Concept.IsLeaf())
                    {
                        // Each excluded leaf is narrowed or dropped in OptimizedInclude and also
                        // recorded in OptimizedExclusions, which OptimizedContainsCheck consults.
                        RemoveConceptPCInOptimized(cond.Concept, cond.PostcoordinationCode,
                            OptimizedInclude);
                        AddConceptPCInOptimized(cond.Concept, cond.PostcoordinationCode, OptimizedExclusions);
                    }

                    foreach (IConcept descendant in cond.Concept.TraverseDescendants())
                    {
                        if (descendant.IsLeaf())
                        {
                            RemoveConceptPCInOptimized(descendant, cond.PostcoordinationCode,
                                OptimizedInclude);
                            AddConceptPCInOptimized(descendant, cond.PostcoordinationCode,
                                OptimizedExclusions);
                        }
                    }
                }
            }

            if (this.ExcludeSetsRef != null)
            {
                List<Set> toRemove = new List<Set>();
                // Excluded sets are built first, for the same reason as included sets.
                this.ExcludeSetsRef.ForEach(pc => pc.GetLeavesInclude());
                foreach (Set set in this.ExcludeSetsRef)
                {
                    if (AllNoPostcoordination(set.OptimizedInclude))
                    {
                        if (set.IncludeSetsRef == null || set.IncludeSetsRef.Count == 0)
                        {
                            if (set.ExcludeSetsRef == null || set.ExcludeSetsRef.Count == 0)
                            {
                                // Subtracts whole concepts, whatever constraints this set stored
                                // for them.
                                ExceptWithOptimized(this.OptimizedInclude, set.OptimizedInclude);

                                toRemove.Add(set);
                            }
                        }
                    }
                }
                toRemove.ForEach(r => this.ExcludeSetsRef.Remove(r));
            }

            // Same simplicity test as the early return, now on the finished dictionaries.
            return AllNoPostcoordination(this.OptimizedInclude) && (this.IncludeSetsRef == null || this.IncludeSetsRef.Count == 0) && (this.ExcludeSetsRef == null || this.ExcludeSetsRef.Count == 0);
        }

        /// <summary>
        /// A null or empty pc means the whole concept, so the key is set to null and any earlier
        /// constraint is overwritten. For example, with an empty dictionary, adding A with code P
        /// gives A → include [P]. Adding A again with no code then gives A → null.
        /// </summary>
        public void AddConceptPCInOptimized(IConcept con, PostcoordinationCodeSet pc, Dictionary<IConcept, PostcoordinationSet> dict)
        {
            if (pc != null && !pc.PCValues.IsEmpty())
            {
                if (dict.ContainsKey(con))
                {
                    // A null or unconstrained value already admits every variant, so nothing is
                    // added.
                    if (dict[con] == null || !dict[con].HasPostcoordination())
                    {
                        return;
                    }

                    // pc is added only when no existing include entry already covers it.
                    if (dict[con].HasPostcoordinationInclude())
                    {
                        if (dict[con].Include.FirstOrDefault(x => x.IsSupersetOf(pc)) == null)
                        {
                            dict[con].Include.Add(pc);
                        }

                        foreach (PostcoordinationCodeSet pcSet in dict[con].Include.Where(x => pc.IsSupersetOf(x)).ToList()
                        )
                        {
                            dict[con].Exclude.Remove(pcSet);
                        }
                    }

                    // Exclude entries covered by pc are dropped, since pc now admits them.
                    if (dict[con].HasPostcoordinationExclude())
                    {
                        foreach (PostcoordinationCodeSet pcSet in dict[con].Exclude.Where(x => pc.IsSupersetOf(x))
                                     .ToList())
                        {
                            dict[con].Exclude.Remove(pcSet);
                        }
                    }
                }
                else
                {
                    dict[con] = new PostcoordinationSet(new List<PostcoordinationCodeSet>() { pc }, null);
                    return;
                }
            }
            else
            {
                dict[con] = null;
                return;
            }
        }

        /// <summary>
        /// A null or empty pc removes the whole concept key. A key that is absent is left alone,
        /// since there is nothing to narrow.
        /// </summary>
        public void RemoveConceptPCInOptimized(IConcept con, PostcoordinationCodeSet pc, Dictionary<IConcept, PostcoordinationSet> dict)
        {
            if (pc != null && !pc.PCValues.IsEmpty())
            {
                if (dict.ContainsKey(con))
                {
                    // A whole-concept entry becomes "everything except pc", with pc passed as the
                    // second (exclude) list. For example, A → null becomes A → exclude [P], so the
                    // bare stem still matches but variants covered by P do not.
                    if (dict[con] == null || !dict[con].HasPostcoordination())
                    {
                        dict[con] = new PostcoordinationSet(null, new List<PostcoordinationCodeSet>() { pc });
                        return;
                    }

                    if (dict[con].HasPostcoordinationInclude())
                    {
                        // Include entries that pc covers can no longer match, so they are removed.
                        foreach (PostcoordinationCodeSet pcSet in dict[con].Include.Where(x => pc.IsSupersetOf(x))
                                     .ToList())
                        {
                            dict[con].Include.Remove(pcSet);
                        }
                    }

                    if (dict[con].HasPostcoordinationExclude())
                    {
                        // Exclude entries covered by pc are replaced by pc itself, which keeps the
                        // list from growing with redundant entries.
                        foreach (PostcoordinationCodeSet pcSet in dict[con].Exclude.Where(x => pc.IsSupersetOf(x))
                                     .ToList())
                        {
                            dict[con].Exclude.Remove(pcSet);
                        }

                        dict[con].Exclude.Add(pc);
                    }
                    else
                    {
                        dict[con].Exclude = new List<PostcoordinationCodeSet>() { pc };
                    }
                }
            }
            else
            {
                dict.Remove(con);
            }
        }

        /// <summary>
        /// dict2 must be simple, otherwise this throws. Its leaf keys become whole-concept entries
        /// (null) in dict1, overriding any constraints there. Its non-leaf keys are removed from
        /// dict1.
        /// </summary>
        public void UnionOptimized(Dictionary<IConcept, PostcoordinationSet> dict1, Dictionary<IConcept, PostcoordinationSet> dict2)
        {
            if (!AllNoPostcoordination(dict2))
            {
                throw new Exception("UnionOptimized used for not simple sets.");
            }

            foreach (IConcept key in dict2.Keys)
            {
                if (key.IsLeaf())
                {
                    dict1[key] = null;
                }
                else
                {
                    dict1.Remove(key);
                }
            }
        }

        /// <summary>
        /// dict2 must be simple, otherwise this throws. Every key of dict2 is removed from dict1
        /// whatever constraints dict1 held for it.
        /// </summary>
        public void ExceptWithOptimized(Dictionary<IConcept, PostcoordinationSet> dict1, Dictionary<IConcept, PostcoordinationSet> dict2)
        {
            if (!AllNoPostcoordination(dict2))
            {
                throw new Exception("UnionOptimized used for not simple sets.");
            }

            foreach (IConcept key in dict2.Keys)
            {
                if (dict1.ContainsKey(key))
                {
                    dict1.Remove(key);
                }
            }
        }
    }
}
