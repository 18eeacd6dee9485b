/*
 * Holds include and exclude lists of postcoordination code sets, and offers a static helper that
 * merges a second condition's postcoordination code into the first's. The helper builds two
 * candidate codes from the first condition's full code and the second's code string, joined by a
 * slash or an ampersand. It validates them against the first condition's ontology in that order
 * and keeps the first one that parses.
 */
using System;
using System.Collections.Generic;


using OCT.PostCoordination;
using Newtonsoft.Json;
using OCT;
using OCT.LinearizationsNS;
using Condition = DorisRuleEngine.DeathCertificate.Doris.Condition;
using System.Collections.Concurrent;
using System.Text.Json;

namespace DorisRuleEngine.Sets
{
    public class PostcoordinationSet
    {
        /// <summary>
        /// Both lists are marked to be skipped during JSON serialization.
        /// </summary>
        [JsonIgnore]
        public List<PostcoordinationCodeSet> Include { get; set; }
        [JsonIgnore]
        public List<PostcoordinationCodeSet> Exclude { get; set; }

        public PostcoordinationSet () {

            Include = new List<PostcoordinationCodeSet>();    
            Exclude = new List<PostcoordinationCodeSet>();
        
        
        }
        /// <summary>
        /// Null arguments become empty lists, so Include and Exclude are never null after
        /// construction.
        /// </summary>
        public PostcoordinationSet(List<PostcoordinationCodeSet> include = null, List<PostcoordinationCodeSet> exclude = null)
        {
            // Initialize Include with new list if null
            if (include != null)
                Include = include;
            else
                Include = new List<PostcoordinationCodeSet>();

            // Initialize Exclude with new list if null
            if (exclude != null)
                Exclude = exclude;
            else
                Exclude = new List<PostcoordinationCodeSet>();
        }


        /// <summary>
        /// On success only cond1.PostcoordinationCode is replaced and cond2 is left as it was;
        /// messages are appended to the caller's errors list.
        /// </summary>
        public static void TryPostcoordinate(Condition cond1, Condition cond2, List<string> errors)
        {
            // A missing code is added to errors and also thrown, so the message survives even if
            // the caller catches the exception.
            if (cond1.PostcoordinationCode == null)
            {
                errors.Add("The Id " + cond1.Concept.ConceptID+ "has no postcoordinated associated");
                throw new NullReferenceException("The Id " + cond1.Concept.ConceptID + "has no postcoordinated associated");
            }
            if (cond2.PostcoordinationCode == null)
            {
                errors.Add("The Id " + cond2.Concept.ConceptID + "has no postcoordinated associated");
                throw new NullReferenceException("The Id " + cond2.Concept.ConceptID + "has no postcoordinated associated");

            }
            // For example, a full code "A" and a code string "B" give "A&B" here and "A/B" below.
            string ampersandCode = cond1.GetFullCode() + "&" + cond2.PostcoordinationCode.GetTheCodeString(true);
            string slashCode = cond1.GetFullCode() + "/" + cond2.PostcoordinationCode.GetTheCodeString(true);
            // The slash form is tried first, and when it parses the ampersand form is never built
            // into a set.
            var slashResult = PostcoordinationCodeSet.CreateFromCode(cond1.Concept.TheOntology, slashCode, true);
            if (slashResult.Error == false) {
                cond1.PostcoordinationCode = slashResult.PCCS;
                return;
            }
            var ampersandResult = PostcoordinationCodeSet.CreateFromCode(cond1.Concept.TheOntology, ampersandCode, true);

            if (ampersandResult.Error == false)
            {
                cond1.PostcoordinationCode = ampersandResult.PCCS;
                return;
            }
            // When both forms fail, only the slash attempt's message is recorded.
            errors.Add(slashResult.ErrorMessage);
 
        }


    }
}
