/*
 * Models a single coded condition, which may carry an ontology concept and a postcoordination set,
 * and a Field that groups an ordered list of conditions. Conditions are built from standard
 * records, postcoordination sets, bare concepts or other conditions. The id and code getters then
 * prefer the concept, then LinearizationURI, then the stored Code. A global DCReasoner flag
 * switches the code getters of a condition that has a concept to a textual description. Field
 * answers emptiness, concept and UCOD questions over its list, and it compares entries by
 * reference.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Engine;
using DorisRuleEngine.Utils;
using Expressions.DurationNS;
using Newtonsoft.Json;
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    [Serializable]
    public class Condition
    {
        public string Text { get; set; }
        [JsonProperty("Code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }
        [JsonProperty("LinearizationURI", NullValueHandling = NullValueHandling.Ignore)]
        public string LinearizationURI { get; set; }
        [JsonProperty("FoundationURI", NullValueHandling = NullValueHandling.Ignore)]
        public string FoundationURI { get; set; }
        [JsonProperty("Interval", NullValueHandling = NullValueHandling.Ignore)]
        public string Interval { get; set; }

        public IConcept Concept { get; set; }
        public PostcoordinationCodeSet PostcoordinationCode { get; set; }
        public bool IsPotentialUCOD { get; set; }
        public Duration Dur { get; set; }

        /// <summary>
        /// When the postcoordination set has a hasCausingCondition axis, the stem of that axis's
        /// first value stands in for the condition. Otherwise the condition's own concept is
        /// returned, which may be null.
        /// </summary>
        public IConcept GetRelevantStemCode()
        {
            if (PostcoordinationCode != null && PostcoordinationCode.AxisToValueIds.ContainsKey("hasCausingCondition"))
            {
                return PostcoordinationCode.AxisToValueIds["hasCausingCondition"][0].Stem;
            }
            return Concept;
        }
        #region Constructors
        public Condition()
        {
            InitializeEmpty();
        }

        /// <summary>
        /// Null strings from the standard record become empty strings, except Interval, which is
        /// copied as is. No concept is attached, so the getters fall back to LinearizationURI or
        /// Code.
        /// </summary>
        public Condition(Standard.Condition standard)
        {
            if (standard == null)
            {
                InitializeEmpty();
                return;
            }

            Code = standard.Code != null ? standard.Code : "";
            Text = standard.Text != null ? standard.Text : "";
            LinearizationURI = standard.LinearizationURI != null ? standard.LinearizationURI : "";
            FoundationURI = standard.FoundationURI != null ? standard.FoundationURI : "";
            Interval = standard.Interval;
            PostcoordinationCode = null;
            IsPotentialUCOD = false;
            Dur = new Duration();
        }

        /// <summary>
        /// Code and LinearizationURI come from the set's stem. The set itself is stored, so the
        /// full-code getters return its complete code string.
        /// </summary>
        public Condition(PostcoordinationCodeSet postcond)
        {
            if (postcond == null)
            {
                InitializeEmpty();
                return;
            }
            Code = postcond.Stem.TheCode;
            Text = "";
            LinearizationURI = postcond.Stem.ConceptID;
            FoundationURI = "";
            Interval = "";
            Concept = postcond.Stem;
            PostcoordinationCode = postcond;
            IsPotentialUCOD = false;
            Dur = new Duration();
        }

        /// <summary>
        /// Code and LinearizationURI are computed while PostcoordinationCode is still null, so they
        /// reflect the bare concept, or its description when the textual flag is on. Only an
        /// ontology with major version 11 gets a postcoordination set: either the given pc or a new
        /// one built from the concept and marked as user selection. For other versions pc is
        /// ignored.
        /// </summary>
        public Condition(IConcept con, PostcoordinationCodeSet pc = null)
        {
            Concept = con;
            PostcoordinationCode = null;
            IsPotentialUCOD = false;
            Dur = new Duration();
            Code = GetFullCode();
            LinearizationURI = GetFullId();
            if (con?.TheOntology != null && con.TheOntology.MajorVersion == "11")
            {
                if (pc == null)
                    PostcoordinationCode = new PostcoordinationCodeSet((ILinearization)con.TheOntology, con.ConceptID,
                        PCCSSourceEnum.UserSelection);
                else
                    PostcoordinationCode = pc;
            }
        }

        /// <summary>
        /// The concept and the postcoordination set are shared with the source rather than rebuilt,
        /// and IsPotentialUCOD always restarts as false.
        /// </summary>
        public Condition(Condition cond)
        {
            if (cond == null)
            {
                InitializeEmpty();
                return;
            }
            Code = cond.Code;
            Text = cond.Text;
            LinearizationURI = cond.LinearizationURI;
            FoundationURI = cond.FoundationURI;
            Interval = cond.Interval;
            Concept = cond.Concept;
            PostcoordinationCode = cond.PostcoordinationCode;
            Dur = cond.Dur;
            IsPotentialUCOD = false;
        }
        private void InitializeEmpty()
        {
            Code = "";
            Text = "";
            LinearizationURI = "";
            FoundationURI = "";
            Interval = "";
            PostcoordinationCode = null;
            IsPotentialUCOD = false;
            Dur = new Duration();
        }
        #endregion
        #region isEmpty and toString
        /// <summary>
        /// Text is ignored here. A condition with only free text, such as Text "pneumonia" with
        /// blank Code and LinearizationURI, counts as empty here but not for IsCodEditEmpty.
        /// </summary>
        public virtual bool IsEmpty()
        {
            if ((Code == null || Code.Trim() == "") &&
                (LinearizationURI == null || LinearizationURI.Trim() == ""))
                return true;
            return false;
        }
        public virtual bool IsCodEditEmpty()
        {
            if ((Text == null || Text.Trim() == "") &&
                (Code == null || Code.Trim() == "") &&
                (LinearizationURI == null || LinearizationURI.Trim() == ""))
                return true;
            return false;
        }
        public override string ToString()
        {
            return GetFullCode(Language.EN);
        }
        public string ToString(Language lang)
        {
            return GetFullCode(lang);
        }
        /// <summary>
        /// Concepts of major version 10 give their preferred term. Version 11 concepts give the
        /// codable stem's term when a postcoordination set exists, and the concept's own term
        /// otherwise. Any other version falls back to ConceptID. Concept.TheOntology must be set.
        /// </summary>
        public string ToStringDescription(Language lang)
        {
            if (Concept == null) return "";
            if (Concept.TheOntology.MajorVersion == "10")
                return Concept.GetPreferredTerm(lang);

            if (Concept.TheOntology.MajorVersion == "11")
            {
                if (PostcoordinationCode != null)
                    return PostcoordinationCode.CodableStem.GetPreferredTerm(lang);
                return Concept.GetPreferredTerm(lang);
            }
            return Concept.ConceptID;
        }
        #endregion

        /// <summary>
        /// This and the two residual checks below delegate to Concept and require it to be set.
        /// </summary>
        public bool IsResidual()
        {
            if (Concept.IsResidual()) return true;
            return false;
        }

        public bool IsResidualUnspecified()
        {
            if (Concept.IsUnspecified()) return true;
            return false;
        }

        public bool IsResidualOther()
        {
            if (Concept.IsOther()) return true;
            return false;
        }

        /// <summary>
        /// A concept without children is already a leaf, so the condition itself is returned.
        /// Otherwise the full code string of PostcoordinationCode, which must then be set, is
        /// parsed again against the concept's linearization, and a new Condition is built from the
        /// result. A parse error is raised as an exception carrying its message.
        /// </summary>
        public Condition GetResidualLeaf()
        {
            if (Concept.Children == null || Concept.Children.Count() == 0)
                return this;
            PostcoordinationCodeSetResult pccsr = 
                PostcoordinationCodeSet.CreateFromCode(
                    (ILinearization)Concept.TheOntology,
                    PostcoordinationCode.GetTheCodeString(true),
                    true);


            if (!pccsr.Error)
            {
                
                return new Condition(pccsr.PCCS);
            }
            else
            {
                throw new Exception(pccsr.ErrorMessage);
            }
        }

        /// <summary>
        /// Falls back from the concept's id to LinearizationURI and then to Code, ignoring any
        /// postcoordination set. GetFullId differs only in returning the set's stem id for version
        /// 11 concepts.
        /// </summary>
        public string GetId()
        {
            if (Concept != null)
            {
                return Concept.ConceptID;
            }

            if (LinearizationURI != null && LinearizationURI != "")
            {
                return LinearizationURI;
            }

            return Code;
        }

        public string GetFullId()
        {
            if (Concept != null)
            {
                if (Concept.TheOntology.MajorVersion == "11" && PostcoordinationCode != null)
                {
                    return PostcoordinationCode.stemId;
                }

                return Concept.ConceptID;
            }
            if (LinearizationURI != null && LinearizationURI != "")
                return LinearizationURI;
            return Code;
        }

        /// <summary>
        /// Returns only the stem code and leaves out postcoordination, unlike GetFullCode. With the
        /// global textual flag on, the English description replaces the code.
        /// </summary>
        public string GetCode()
        {
            if (Concept != null)
            {
                if (DCReasoner.ShowTextualDescription)
                    return ToStringDescription(Language.EN);

                if (Concept.TheOntology.MajorVersion == "11")
                {
                    if (PostcoordinationCode != null)
                    {
                        return PostcoordinationCode.Stem.TheCode;
                    }

                    return Concept.TheCode();
                }

                return Concept.ConceptID;
            }

            return Code;
        }

        /// <summary>
        /// Follows the same decision order as GetCode, with the description given in the requested
        /// language.
        /// </summary>
        public string GetCode(Language lang)
        {
            if (Concept != null)
            {
                if (DCReasoner.ShowTextualDescription)
                    return ToStringDescription(lang);

                if (Concept.TheOntology.MajorVersion == "11")
                {
                    if (PostcoordinationCode != null)
                        return PostcoordinationCode.Stem.TheCode;
                    return Concept.TheCode();
                }
                return Concept.ConceptID;
            }
            return Code;
        }

        /// <summary>
        /// Version 11 conditions with a postcoordination set return its complete code string;
        /// otherwise the order matches GetCode. The IConcept constructor uses this method to fill
        /// Code.
        /// </summary>
        public string GetFullCode()
        {

            

            if (Concept != null)
            {
                if (DCReasoner.ShowTextualDescription)
                    return ToStringDescription(Language.EN);

                if (Concept.TheOntology.MajorVersion == "11")
                {
                    if (PostcoordinationCode != null)
                    {
                        return PostcoordinationCode.GetTheCodeString(false);
                    }

                    return Concept.TheCode();
                }
                return Concept.ConceptID;
            }

            return Code;
        }

        /// <summary>
        /// Language-aware twin of GetFullCode; ToString calls it with English.
        /// </summary>
        public string GetFullCode(Language lang)
        {
            if (Concept != null)
            {
                if (DCReasoner.ShowTextualDescription)
                    return ToStringDescription(lang);

                if (Concept.TheOntology.MajorVersion == "11")
                {
                    if (PostcoordinationCode != null)
                        return PostcoordinationCode.GetTheCodeString(false);
                    return Concept.TheCode();
                }
                return Concept.ConceptID;
            }
            return Code;
        }

       

    }

    /// <summary>
    /// Groups the conditions of one certificate line, as built from Standard.Line, in their written
    /// order.
    /// </summary>
    public class Field
    {
        public List<Condition> Conditions { get; set; }

        #region constructors
        public Field()
        {
            InitializeEmpty();
        }
        private void InitializeEmpty()
        {
            Conditions = new List<Condition>();
        }
        /// <summary>
        /// The copy shares the source's list instance, so adding or removing entries through either
        /// field affects both until ClearEmpty replaces one of the lists.
        /// </summary>
        public Field(Field f)
        {
            if(f == null)
            {
                InitializeEmpty();
                return;
            }
            Conditions = f.Conditions;
        }

        public Field(Standard.Line line)
        {
            if(line == null || line.Conditions == null || line.Conditions.Count() == 0)
            {
                InitializeEmpty();
                return;
            }
            Conditions = line.Conditions.Select(c => new Condition(c)).ToList();
        }

        /// <summary>
        /// The caller's list is kept as it is, not copied.
        /// </summary>
        public Field(List<Condition> cond)
        {
            if(cond == null)
            {
                InitializeEmpty();
                return;
            }
            Conditions = cond;
        }
        #endregion
        #region standard single condition

        public List<string> GetIDs()
        {
            if (Conditions != null) 
            {
                return Conditions.Select(c => c.GetId()).ToList();
            }
            return new List<string>();
        }


        /// <summary>
        /// Null entries are skipped, and the result is true once any condition has a concept.
        /// </summary>
        public bool HasConcept()
        {
            return Conditions.Where(x => x != null && x.Concept != null).ToList().Count > 0;
        }

        public IConcept GetFirstConcept()
        {
            if (!HasConcept())
                return null;

            return Conditions.Where(x => x != null).Select(x => x.Concept).FirstOrDefault(x => x != null);
        }

        public Condition GetFirstCondition()
        {
            return Conditions.Count == 0 ? null : Conditions[0];
        }


        /// <summary>
        /// Unlike HasConcept, this reads the entries without a null check.
        /// </summary>
        public bool HasConceptWithDisabled()
        {
            return Conditions.Where(x => x.Concept != null).ToList().Count > 0;
        }

        public IConcept GetFirstConceptWithDisabled()
        {
            if (!HasConceptWithDisabled())
                return null;

            return Conditions.Where(x => x != null).Select(x => x.Concept).FirstOrDefault(x => x != null);
        }

        #endregion

        /// <summary>
        /// Matches by reference to the given concept, not by code, so an equal concept loaded
        /// separately does not count.
        /// </summary>
        public bool IsUCOD(IConcept ucod)
        {

            if (Conditions.Count <= 0) return false;

            return Conditions.Where(x => x.Concept == ucod).ToList().Count > 0;
        }

        /// <summary>
        /// Condition does not override equality, so this checks whether this exact instance is in
        /// the list.
        /// </summary>
        public bool IsUCOD(Condition ucod)
        {
            if (Conditions.Count <= 0) return false;

            return Conditions.Where(x => x == ucod).ToList().Count > 0;
        }

        public bool IsFieldPotentialUCOD()
        {
            return Conditions.Any(c => c.IsPotentialUCOD);
        }

        /// <summary>
        /// A field in which no condition has a Code or a LinearizationURI counts as empty, even if
        /// the conditions hold text.
        /// </summary>
        public bool IsEmpty()
        {
            if(Conditions == null || Conditions.Count == 0)
                return true;
            return Conditions.All(c => c.IsEmpty());
        }

        /// <summary>
        /// checks if all conditions are empty regarding the mandatory cod edit fields &lt; text, code, linearization &gt;, this is used in the cod editor only!
        /// </summary>
        /// <returns></returns>
        public bool IsCodEditEmpty()
        {
            if (Conditions == null || Conditions.Count == 0 || Conditions.All(c => c.IsCodEditEmpty()))
                return true;

            return false;
        }

        /// <summary>
        /// checks if any condition is empty
        /// </summary>
        /// <returns></returns>
        public bool HasEmpty()
        {
            // A null list reports no empty entries here, while IsEmpty treats a null list as
            // empty.
            if (Conditions == null)
                return false;
            return Conditions.Any(c => c.IsEmpty());
        }

        /// <summary>
        /// Builds a new list instead of removing entries in place, so any field that shared the old
        /// list keeps the empty entries.
        /// </summary>
        public void ClearEmpty()
        {
            if (Conditions != null)
            {
                Conditions = Conditions.Where(c => !c.IsEmpty()).ToList();
            }
        }
    }
}
