/*
 * Static extension helpers shared across the rule engine, with no state of their own. One group
 * counts and groups items in dictionaries and nested dictionaries. Another asks where the computed
 * and the stated underlying cause sit among the Part1 lines of a death certificate, using only
 * each line's first condition. A third group tells residual, unspecified and other codes apart by
 * ontology major version ("11" through linearization flags, "10" through the last character of the
 * code). The rest cover list reordering and small string joins.
 */
using OCT.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using LinearizationsNS = OCT.LinearizationsNS;

namespace DorisRuleEngine.Utils
{
    /// <summary>
    /// Extension-method container; every method works only on its arguments.
    /// </summary>
    public static class Extension
    {


        /// <summary>
        /// For ICD11 the concept is cast to ILinearizationConcept and its TheCode is returned. The
        /// cast throws if the concept does not implement that interface. Every other classification
        /// returns ConceptID.
        /// </summary>
        public static string GetReadableId(this IConcept concept, Classification cls)
        {
            if (cls == Classification.ICD11)
            {
                LinearizationsNS.ILinearizationConcept cc = (LinearizationsNS.ILinearizationConcept)concept;
                return cc.TheCode;
            }
            else
            {
                return concept.ConceptID;
            }
        }

        /// <summary>
        /// Counter: the first call for a key stores 1 and each later call adds 1, so three calls
        /// with "A" leave A = 3.
        /// </summary>
        public static void Increment<TKey>(this Dictionary<TKey, int> dictionary, TKey key)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] += 1;
            }
            else
            {
                dictionary[key] = 1;
            }
        }


        /// <summary>
        /// Groups values under a key. Because the bucket is a HashSet, adding the same value twice
        /// keeps one copy.
        /// </summary>
        public static void AddToSet<TKey>(this Dictionary<TKey, HashSet<string>> dictionary, TKey key, string value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key].Add(value);
            }
            else
            {
                dictionary[key] = new HashSet<string> { value };
            }
        }


        /// <summary>
        /// Two-level counter. Example: calls with ("A","B"), ("A","B"), ("A","C") leave A → {B: 2,
        /// C: 1}; a new outer key starts with its inner key at 1.
        /// </summary>
        public static void AddToDictionary(this Dictionary<string, Dictionary<string, int>> dictionary, string key, string key2)
        {
            if (dictionary == null)
            {
                dictionary = new Dictionary<string, Dictionary<string, int>>();
            }
            if (dictionary.ContainsKey(key))
            {
                if (dictionary[key].ContainsKey(key2))
                {
                    dictionary[key][key2] += 1;
                }
                else
                {
                    dictionary[key][key2] = 1;
                }

            }
            else
            {
                dictionary[key] = new Dictionary<string, int> { { key2, 1 } };
            }

        }

        /// <summary>
        /// Two-level grouping: the inner bucket is created on the first value and later values are
        /// added to it, so duplicates collapse.
        /// </summary>
        public static void AddToDictionary(this Dictionary<string, Dictionary<string, HashSet<string>>> dictionary, string key, string key2, string value)
        {
            if (dictionary.ContainsKey(key))
            {
                if (dictionary[key].ContainsKey(key2))
                {
                    dictionary[key][key2].Add(value);
                }
                else
                {
                    dictionary[key][key2] = new HashSet<string> { value };
                }

            }
            else
            {
                dictionary[key] = new Dictionary<string, HashSet<string>> { { key2, new HashSet<string> { value } } };
            }

        }

        /// <summary>
        /// A certificate counts as valid when its computed underlying cause is not flagged Reject;
        /// UCComputed must be non-null.
        /// </summary>
        public static bool IsValid(this DeathCertificate.Doris.DeathCertificateDoris dc)
        {
            return !dc.UCComputed.Reject;
        }

        //Is the UCComputed selected before the stated?
        public static bool UCComputedBeforeUCStated(this DeathCertificate.Doris.DeathCertificateDoris dc)
        {
            // Takes the first condition of each Part1 line. The computed cause is matched as a
            // Condition and the stated cause by Concept. If the computed cause is not on any first
            // position, the answer is true.
            List<DeathCertificate.Doris.Condition> Conditions = dc.Part1.Select(x => x.Conditions[0]).ToList();
            if (Conditions.IndexOf(dc.UCComputed.UC) == -1)
            {
                return true;
            }
            else
            {
                // Example: computed at index 0 and stated at 2 gives 0 < 2, so true. If the stated
                // concept is absent, its index is -1 and no found index is smaller, so the result
                // is false.
                if (Conditions.IndexOf(dc.UCComputed.UC) < Conditions.Select(x => x.Concept).ToList().IndexOf(dc.UCStated.Concept))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Matches by concept, so any first-position condition with the same concept counts; the
        /// next method matches the Condition object itself.
        /// </summary>
        public static bool IsConceptInPart1Pos1(this DeathCertificate.Doris.DeathCertificateDoris dc, IConcept search)
        {
            if (dc.Part1.Select(x => x.Conditions[0].Concept).ToList().IndexOf(search) != -1)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public static bool IsConditionInPart1Pos1(this DeathCertificate.Doris.DeathCertificateDoris dc, DeathCertificate.Doris.Condition search)
        {
            if (dc.Part1.Select(x => x.Conditions[0]).ToList().IndexOf(search) != -1)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// True only when the stated cause sits on the line directly after the computed one.
        /// Example: computed at 1 and stated at 2 gives 2 − 1 = 1, so true. A computed cause absent
        /// from the first positions gives false.
        /// </summary>
        public static bool UCComputedDuetoUCStated(this DeathCertificate.Doris.DeathCertificateDoris dc)
        {
            List<DeathCertificate.Doris.Condition> Conditions = dc.Part1.Select(x => x.Conditions[0]).ToList();
            if (Conditions.IndexOf(dc.UCComputed.UC) == -1)
            {
                return false;
            }
            else
            {
                if (Conditions.Select(x => x.Concept).ToList().IndexOf(dc.UCStated.Concept) - Conditions.IndexOf(dc.UCComputed.UC) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Mirror case: true when the computed cause is one line after the stated one. Example:
        /// stated at 1 and computed at 2 gives true. A stated concept that is absent (-1) with the
        /// computed cause at 0 also gives 0 − (−1) = 1, so true.
        /// </summary>
        public static bool UCStatedDuetoUCComputed(this DeathCertificate.Doris.DeathCertificateDoris dc)
        {
            List<DeathCertificate.Doris.Condition> Conditions = dc.Part1.Select(x => x.Conditions[0]).ToList();
            if (Conditions.IndexOf(dc.UCComputed.UC) == -1)
            {
                return false;
            }
            else
            {
                if (Conditions.IndexOf(dc.UCComputed.UC) - Conditions.Select(x => x.Concept).ToList().IndexOf(dc.UCStated.Concept) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        public static bool PresentInDictionaryHashSet<TKey>(this Dictionary<TKey, HashSet<string>> dictionary, TKey key, string value)
        {
            if (dictionary.ContainsKey(key) && dictionary[key].Contains(value))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A key pair whose count is stored as 0 or below reads as absent.
        /// </summary>
        public static bool PresentInDictionaryOfDictionary<TKey>(this Dictionary<TKey, Dictionary<TKey, int>> dictionary, TKey key, TKey key2)
        {
            if (dictionary.ContainsKey(key) && dictionary[key].ContainsKey(key2) && dictionary[key][key2] > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Missing outer or inner keys give 0, so the result can feed arithmetic without a presence
        /// check.
        /// </summary>
        public static int GetValueInDictionaryOfDictionary(this Dictionary<string, Dictionary<string, int>> dictionary, string key, string key2)
        {
            if (dictionary.ContainsKey(key) && dictionary[key].ContainsKey(key2))
            {
                return dictionary[key][key2];
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Returns the concept on the line after the first line whose first condition has the
        /// searched concept. It gives null when the concept is not found or is on the last Part1
        /// line. Example: with three lines, a match at index 2 gives null.
        /// </summary>
        public static IConcept GetDueto(this DeathCertificate.Doris.DeathCertificateDoris dc, IConcept search)
        {
            var index = dc.Part1.Select(x => x.Conditions[0].Concept).ToList().IndexOf(search);
            if (index != -1 && index<dc.Part1.Count - 1)
            {
                return dc.Part1[dc.Part1.Select(x => x.Conditions[0].Concept).ToList().IndexOf(search) + 1].Conditions[0].Concept;
            }

            else
            {
                return null;
            }

        }


        //Insert "." if the item isn't present in the requested position
        public static string AddIfMissing(this string s, char c, int p)
        {
            // Inserts only when the string is longer than p. Example: ("A001", '.', 3) gives
            // "A00.1"; ("A00", '.', 3) is returned unchanged because its length is not greater
            // than 3.
            if (s.Length > p)
            {
                if (s[p] != c)
                {
                    return s.Insert(p, c.ToString());
                }
                else
                {
                    return s;
                }
            }
            else
            {
                return s;
            }
        }


        //Ad hoc move of items in a list even if the element is present only once
        public static void Move<T>(this List<T> list, int oldIndex, int newIndex)
        {
            // newIndex means a position in the list before removal. Example: [a,b,c,d] with
            // Move(0, 3) removes a to get [b,c,d], lowers the index to 2 and inserts, giving
            // [b,c,a,d].
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);

            if (newIndex > oldIndex) newIndex--;

            list.Insert(newIndex, item);
        }

        /// <summary>
        /// Moves the first occurrence found by IndexOf. A null item or one not in the list leaves
        /// the list unchanged.
        /// </summary>
        public static void Move<T>(this List<T> list, T item, int newIndex)
        {
            if (item != null)
            {
                var oldIndex = list.IndexOf(item);
                if (oldIndex > -1)
                {
                    list.RemoveAt(oldIndex);

                    if (newIndex > oldIndex) newIndex--;

                    list.Insert(newIndex, item);
                }
            }
        }


        /// <summary>
        /// For major version 11 the test is on postcoordination code sets: true when cond's set
        /// holds every value of cond2's. Other versions look for cond2's concept among the
        /// ancestors that cond's concept yields.
        /// </summary>
        public static bool TraverseAncestors(this DeathCertificate.Doris.Condition cond, DeathCertificate.Doris.Condition cond2)
        {
            if (cond.Concept.TheOntology.MajorVersion == "11")
            {
                return cond.PostcoordinationCode.IsSupersetOf(cond2.PostcoordinationCode);
            }
            else
            {
                return cond.Concept.TraverseAncestors().Contains(cond2.Concept);
            }
        }

        /// <summary>
        /// Null-safe: true when either the Include or the Exclude collection has at least one
        /// entry.
        /// </summary>
        public static bool HasPostcoordination(this Sets.PostcoordinationSet kv)
        {
            if (kv == null)
            {
                return false;
            }

            if ((kv.Include != null && kv.Include.Count > 0) || (kv.Exclude != null && kv.Exclude.Count > 0))
            {
                return true;
            }
            return false;
        }

        public static bool HasPostcoordinationInclude(this Sets.PostcoordinationSet kv)
        {
            if (kv == null)
            {
                return false;
            }

            if ((kv.Include != null && kv.Include.Count > 0))
            {
                return true;
            }
            return false;
        }

        public static bool HasPostcoordinationExclude(this Sets.PostcoordinationSet kv)
        {
            if (kv == null)
            {
                return false;
            }

            if (kv.Exclude != null && kv.Exclude.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the code set exists and has at least one PCValues entry; null sets and empty
        /// sets give false.
        /// </summary>
        public static bool IsPostcoordinated(this OCT.PostCoordination.PostcoordinationCodeSet pc)
        {
            if (pc != null && pc.PCValues != null && pc.PCValues.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Version 11 reads the residual flags from the linearization. Version 10 looks at the last
        /// character of ConceptID, where '8' or '9' counts as residual. Any other version gives
        /// false.
        /// </summary>
        public static bool IsResidual(this IConcept con)
        {
            if (con.TheOntology.MajorVersion == "11")
            {
                return ((LinearizationsNS.ILinearizationConcept)con).IsResidualUnspecified || ((LinearizationsNS.ILinearizationConcept)con).IsResidualOther;
            }
            else if (con.TheOntology.MajorVersion == "10")
            {
                return con.ConceptID.Last() == '8' || con.ConceptID.Last() == '9';
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Narrower than IsResidual: version 11 uses only the unspecified flag, and version 10 only
        /// a trailing '9'.
        /// </summary>
        public static bool IsUnspecified(this IConcept con)
        {
            if (con.TheOntology.MajorVersion == "11")
            {
                return ((LinearizationsNS.ILinearizationConcept)con).IsResidualUnspecified;
            }
            else if (con.TheOntology.MajorVersion == "10")
            {
                return con.ConceptID.Last() == '9';
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Version 11 uses only the other flag, and version 10 only a trailing '8'.
        /// </summary>
        public static bool IsOther(this IConcept con)
        {
            if (con.TheOntology.MajorVersion == "11")
            {
                return ((LinearizationsNS.ILinearizationConcept)con).IsResidualOther;
            }
            else if (con.TheOntology.MajorVersion == "10")
            {
                return con.ConceptID.Last() == '8';
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same split as GetReadableId, but it picks the branch from the concept's own ontology
        /// version, not a passed classification.
        /// </summary>
        public static string TheCode(this IConcept con)
        {
            if (con.TheOntology.MajorVersion == "11")
            {
                return ((LinearizationsNS.ILinearizationConcept)con).TheCode;
            }
            else
            {
                return con.ConceptID;
            }
        }

        /// <summary>
        /// Joins two texts on separate lines and always ends with a newline unless both are empty.
        /// Example: ("a", "b") gives "a\nb\n", ("a\n", "") gives "a\n", and (null, "") gives "".
        /// </summary>
        public static string AddNextLine(this String str, string con)
        {
            if ((str == null || str.Length == 0) && (con == null || con.Length == 0)) { return ""; }
            if (con == null || con.Length == 0) { return AddNewLine(str); }
            if (str == null || str.Length == 0) { return AddNewLine(con); }
            return AddNewLine(AddNewLine(str) + con);
        }

        /// <summary>
        /// Adds "\n" only when it is missing, so calling it twice does not double the line break;
        /// null or empty gives "".
        /// </summary>
        public static string AddNewLine(string str)
        {
            if (str == null || str == "") { return ""; }
            if (str.EndsWith("\n")) { return str; } else { return str + "\n"; }
        }

        /// <summary>
        /// Returns the text before the first '/'. Example: "ab/cd" gives "ab", a string with no
        /// slash comes back whole, and null gives "".
        /// </summary>
        public static string StemFromString(this String s)
        {
            if (String.IsNullOrEmpty(s))
            {
                return "";
            }
            int pos = s.IndexOf('/');
            if (pos < 0)
            {
                return s;
            }
            else
            {
                return s.Substring(0, pos);
            }
        }
    }
}
