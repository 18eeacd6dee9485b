/*
 * Wraps an ontology concept and, when the concept's ontology has major version "11", a
 * postcoordination code set. It presents code, identifier and label strings that change with that
 * version: version 11 values come from the code set when one is present, and other versions fall
 * back to ConceptID. GetResidualLeaf walks down the concept's children to a leaf. At each step it
 * rebuilds the code set so that the rest of the parent's code string is kept around the child's
 * code.
 */
using OCT;
using OCT.Base;
using OCT.PostCoordination;
using System;
using System.Linq;
using DorisRuleEngine.Utils;

namespace DorisRuleEngine
{
    [Serializable]
    public class Condition
    {
        /// <summary>
        /// Each of these three getters returns "null" for a null Concept.
        /// </summary>
        public string GetFullConditionId()
        {
            // For version 11 with a code set this returns the stem identifier, not a code; every
            // other case returns ConceptID.
            if (Concept != null && Concept.TheOntology.MajorVersion == "11")
            {
                if (this.PostcoordinationCode != null)
                {
                    return this.PostcoordinationCode.stemId;
                }
                return (Concept == null ? "null" : Concept.ConceptID);
            }
            return (Concept == null ? "null" : Concept.ConceptID);
        }
        /// <summary>
        /// For version 11 this returns only the stem's linearization code, without the rest of the
        /// code set; other versions return ConceptID.
        /// </summary>
        public string GetCode()
        {
            if (Concept != null && Concept.TheOntology.MajorVersion == "11")
            {
                if (this.PostcoordinationCode != null)
                {
                    return ((OCT.LinearizationsNS.ILinearizationConcept)this.PostcoordinationCode.Stem).TheCode;
                }
                return (Concept == null ? "null" : Concept.TheCode());
            }
            return (Concept == null ? "null" : Concept.ConceptID);
        }
        /// <summary>
        /// This is the only getter of the three that returns the code set's whole code string, and
        /// ToString relies on it.
        /// </summary>
        public string GetFullCode()
        {
            if (Concept != null && Concept.TheOntology.MajorVersion == "11")
            {
                if (this.PostcoordinationCode != null)
                {
                    return this.PostcoordinationCode.TheCodeString;
                }
                return (Concept == null ? "null" : Concept.TheCode());
            }
            return (Concept == null ? "null" : Concept.ConceptID);
        }

        public IConcept Concept { set; get; }
        public PostcoordinationCodeSet PostcoordinationCode { set; get; }
        public bool Disabled { set; get; }

        public bool IsPotentialUCOD { set; get; }

        public Duration Dur { set; get; }

        /// <summary>
        /// When the code set has a hasCausingCondition axis, the first value's stem replaces the
        /// condition's own concept.
        /// </summary>
        public IConcept GetRelevantStemCode()
        {
            IConcept retCon = Concept;
            if (PostcoordinationCode != null && PostcoordinationCode.AxisToValueIds.ContainsKey("hasCausingCondition"))
            {
                return PostcoordinationCode.AxisToValueIds["hasCausingCondition"][0].Stem;
            }
            return retCon;
        }

        public Condition()
        {
            Concept = null;
            PostcoordinationCode = null;
            Disabled = false;
            IsPotentialUCOD = false;
            Dur = new Duration();
        }

        /// <summary>
        /// The concept comes from the code set's stem, so postcond must not be null.
        /// </summary>
        public Condition(PostcoordinationCodeSet postcond)
        {
            Concept = postcond.Stem;
            PostcoordinationCode = postcond;
            Disabled = false;
            IsPotentialUCOD = false;
            Dur = new Duration();
        }

        public Condition(IConcept con, PostcoordinationCodeSet pc = null)
        {
            Concept = con;
            PostcoordinationCode = null;
            Disabled = false;
            IsPotentialUCOD = false;
            Dur = new Duration();
            // Without a version 11 ontology no code set is kept, even when pc is given. For
            // version 11, a missing pc is replaced by a code set built from the concept's ID.
            if (con == null || con.TheOntology == null || con.TheOntology.MajorVersion != "11")
            {
                return;
            }
            if (pc == null)
            {
                PostcoordinationCode = new PostcoordinationCodeSet((OCT.LinearizationsNS.ILinearization)con.TheOntology, con.ConceptID, null);
            }
            else
            {
                PostcoordinationCode = pc;
            }
        }

        /// <summary>
        /// Concept, code set and Dur are taken directly from cond, but Disabled and IsPotentialUCOD
        /// are reset to false instead of being copied.
        /// </summary>
        public Condition(Condition cond)
        {
            Concept = cond.Concept;
            PostcoordinationCode = cond.PostcoordinationCode;
            Dur = cond.Dur;
            Disabled = false;
            IsPotentialUCOD = false;
        }


        public override string ToString()
        {
            return GetFullCode();
        }

        /// <summary>
        /// Requires a non-null Concept; for version 11 it also needs a non-null code set, whose
        /// CodableStem supplies the English term.
        /// </summary>
        public string ToStringDescription()
        {
            if (Concept.TheOntology.MajorVersion == "10")
            {
                return Concept.GetPreferredTerm(OCT.Base.Language.EN);
            }
            else if (Concept.TheOntology.MajorVersion == "11")
            {
                return ((IConcept)this.PostcoordinationCode.CodableStem).GetPreferredTerm(OCT.Base.Language.EN);
            }
            return Concept.ConceptID;
        }

        /// <summary>
        /// Like the two checks below, this delegates to Concept and fails if Concept is null.
        /// </summary>
        public bool IsResidual()
        {
            if (this.Concept.IsResidual())
            {
                return true;
            }

            return false;
        }

        public bool IsResidualUnspecified()
        {
            if (Concept.IsUnspecified())
            {
                return true;
            }

            return false;
        }

        public bool IsResidualOther()
        {
            if (Concept.IsOther())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A concept without children returns this condition; otherwise the first unspecified child
        /// is preferred, and if there is none the last child is used.
        /// </summary>
        public Condition GetResidualLeaf()
        {
            if (Concept.Children == null || Concept.Children.Count() == 0)
            {
                return this;
            }
            Condition p;
            if (Concept.Children.Any(c => c.IsUnspecified()))
            {
                // Choosing an unspecified child ends the walk here without recursing, even if that
                // child has children.
                p = new Condition(Concept.Children.First(c => c.IsUnspecified()));
                if (p.Concept.TheOntology.MajorVersion == "11")
                {
                    // The parent's stem code is replaced inside SimplifiedCodeString, so a parent
                    // "A/B" with stem "A" and a child code "A1" gives "A1/B". An empty parent code
                    // falls back to the child's code alone, and a parse error throws.
                    PostcoordinationCodeSetResult pc = PostcoordinationCodeSet.CreateFromCode((OCT.LinearizationsNS.ILinearization)p.Concept.TheOntology, this.GetCode()!= "" ? this.PostcoordinationCode.SimplifiedCodeString.Replace(this.GetCode(), p.GetCode()) : p.GetCode(), true);
                    if (!pc.Error)
                    {
                        p.PostcoordinationCode = pc.PCCS;
                    }
                    else
                    {
                        throw new Exception(pc.ErrorMessage);
                    }
                }
                return p;
            }
            else
            {
                p = new Condition(Concept.Children.Last());
                if (p.Concept.TheOntology.MajorVersion == "11")
                {
                    PostcoordinationCodeSetResult pc = PostcoordinationCodeSet.CreateFromCode((OCT.LinearizationsNS.ILinearization)p.Concept.TheOntology, this.GetCode() != "" ? this.PostcoordinationCode.SimplifiedCodeString.Replace(this.GetCode(), p.GetCode()) : p.GetCode(), true);
                    if (!pc.Error)
                    {
                        p.PostcoordinationCode = pc.PCCS;
                    }
                    else
                    {
                        throw new Exception(pc.ErrorMessage);
                    }
                }
            }

            // Only the last-child branch reaches this recursion, which repeats until it finds a
            // concept without children.
            return p.GetResidualLeaf();
        }

    }
}
