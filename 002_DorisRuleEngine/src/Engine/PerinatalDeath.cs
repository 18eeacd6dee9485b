/*
 * Flags infant deaths by reported age and adjusts their coded conditions.
 * CheckRulePerinatalPreSteps is the entry point. It sorts the age into perinatal (at most 7 days)
 * or, failing that, neonatal (at most 28 days). In either case it records a warning, a rule id and
 * a markdown report line, then calls RecodeNonPerinatalConditions, which rewrites Part 1 and Part
 * 2 conditions in place toward their related perinatal-chapter entities. Apart from that branch,
 * it collects conditions from the age-restricted sets and reports them as an age consistency
 * warning, with all output appended to the shared UCComputed Warnings, RuleId and ReportMarkdown
 * strings.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Expressions.DurationNS;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using static DorisRuleEngine.Utils.Extension;

namespace DorisRuleEngine.Engine;

/// <summary>
/// Identifies cases for Perinatal Mortality tabulation. Eventually recode some other conditions. 
/// </summary>
public static class PerinatalDeath
{
   /// <summary>
   /// Builds a fresh map from set labels to the numeric set ids that IsCongenitalCase looks up; the
   /// keys must match the strings used there exactly, or the dictionary indexer throws
   /// KeyNotFoundException.
   /// </summary>
   private static Dictionary<string, int> InitSetDictionaryMapping(EngineSupport engineSupport)
   {
      Dictionary<string, int> setsDictionaryMapping = new()
      {
         ["Under 1 year of age"] = 2673,
         ["Under 4 weeks of age"] = 2674,
      };
      return setsDictionaryMapping;
   }

   /// <summary>
   /// Requires certificate.UCComputed to exist, since every branch writes into it. The congenital
   /// check runs even when neither age branch matched, so a certificate with a missing age still
   /// reaches it and simply gets an empty result.
   /// </summary>
   public static void CheckRulePerinatalPreSteps(EngineSupport engineSupport, ReasonerSupport reasonerSupport, DeathCertificateDoris certificate)
   {
      Dictionary<string, int> setsDictionaryMapping = InitSetDictionaryMapping(engineSupport);

      // Perinatal is tested first because any age of at most 7 days also passes the 28-day
      // neonatal test; the else keeps the outcomes exclusive, so 3 days gives BER-DRS-30 and 20
      // days gives BER-DRS-31.
      var isPeri = IsPerinatalCase(certificate);

      if (isPeri)
      {
         // The warning and rule id are appended before the try block, so they are kept even if
         // building or serializing the markdown report throws.
         certificate.UCComputed.Warnings = certificate.UCComputed.Warnings
             .AddNextLine(engineSupport.GetText("RE_W_Perinatal_CheckPerinatalConditions"));

         certificate.UCComputed.RuleId = certificate.UCComputed.RuleId.AddNextLine("BER-DRS-30");
         try
         {
            // The report entry repeats the warning text and rule id and points at the Age field;
            // any exception here is swallowed, so reporting cannot stop the rule run.
            var mcc = new MarkdownReport("MCC", true, "", "", null, null, null, 1,
                engineSupport.GetText("RE_W_Perinatal_CheckPerinatalConditions"), "", ["Age"], null, "BER-DRS-30");
            certificate.UCComputed.ReportMarkdown = certificate.UCComputed.ReportMarkdown.AddNextLine(mcc.Serialize());
         }
         catch (Exception e) { }

         // Recoding runs after this branch has logged its entries, so any BER-DRS-33 to 35 entries
         // it adds follow BER-DRS-30.
         RecodeNonPerinatalConditions(engineSupport, certificate);
      }
      else if (IsNeonatalCase(certificate))//les 2 sont exclusifs
      {
         certificate.UCComputed.Warnings = certificate.UCComputed.Warnings
             .AddNextLine(engineSupport.GetText("RE_W_Perinatal_CheckNeonatalConditions"));

         certificate.UCComputed.RuleId = certificate.UCComputed.RuleId.AddNextLine("BER-DRS-31");
         try
         {
            var mcc = new MarkdownReport("MCC", true, "", "", null, null, null, 1,
                engineSupport.GetText("RE_W_Perinatal_CheckNeonatalConditions"), "", ["Age"], null, "BER-DRS-31");
            certificate.UCComputed.ReportMarkdown = certificate.UCComputed.ReportMarkdown.AddNextLine(mcc.Serialize());
         }
         catch (Exception e) { }

         // Same recoding as the perinatal branch, here for ages above 7 and up to 28 days.
         RecodeNonPerinatalConditions(engineSupport, certificate);

      }


      // Conditions from any Part 1 line or Part 2 that belong to the under-4-weeks or under-1-year
      // sets, depending on the age.
      var congenitalConditions = PerinatalDeath.IsCongenitalCase(engineSupport, certificate, setsDictionaryMapping);
      // The pattern rejects both null and an empty list, so no warning is written when nothing
      // matched.
      if (congenitalConditions is { Count: > 0 })
      {
         //list all codes
         var condList = string.Join(", ", congenitalConditions.Select(x => DCReasoner.ShowTextualDescription ? x.ToStringDescription(engineSupport.Language) : x.GetFullCode(engineSupport.Language)));

         // Placeholders take the reported age and the comma-separated condition list, which shows
         // descriptions or full codes depending on DCReasoner.ShowTextualDescription.
         certificate.UCComputed.Warnings = certificate.UCComputed.Warnings
             .AddNextLine(string.Format(engineSupport.GetText("RE_W_Perinatal_ConsistencyAgeCondition"), certificate.AdministrativeData.Age, condList));

         certificate.UCComputed.RuleId = certificate.UCComputed.RuleId.AddNextLine("BER-DRS-32");
         try
         {
            var mcc = new MarkdownReport("MCC", true, "", "", null, null, null, 1,
                string.Format(engineSupport.GetText("RE_W_Perinatal_ConsistencyAgeCondition"), certificate.AdministrativeData.Age, condList), "", ["Age"], null, "BER-DRS-32");
            certificate.UCComputed.ReportMarkdown = certificate.UCComputed.ReportMarkdown.AddNextLine(mcc.Serialize());
         }
         catch (Exception e) { }
      }

   }

   /// <summary>
   /// Recode non perinatal conditions requires an inititial check to see if the expected conditions are not already present in the conditions.
   /// If the conditions are not already present, the engine will try to apply the condition to the residual of the non perinatal conditions.
   /// </summary>
   /// <param name="engineSupport"></param>
   /// <param name="certificate"></param>
   public static void RecodeNonPerinatalConditions(EngineSupport engineSupport, DeathCertificateDoris certificate)
   {
      // Recode all non perinatal Conditions:
      // foreach Condition that has a set in the property (RelatedEntitiesInPerinatalChapter)
      // if there is an entry in the set, recode to it
      if (engineSupport.Sets.ContainsKey("CertainConditionsOriginatingInThePerinatalPeriod")
         && engineSupport.Classification.GetClassification == Classification.ICD11)
      {
         // Part 2 is appended as one more field so both parts are scanned in one loop; conditions
         // are changed in place and never added or removed, so the lists being iterated keep their
         // size.
         foreach (var field in certificate.Part1.Concat([certificate.Part2]))
         {
            foreach (var cond in field.Conditions)
            {
               // Check if there is an entry in the property (RelatedEntitiesInPerinatalChapter)
               var conceptSet = cond.Concept.GetPropertyValues("RelatedEntitiesInPerinatalChapter");

               // Conditions without the RelatedEntitiesInPerinatalChapter property are left
               // untouched.
               if (conceptSet.Count() > 0)
               {
                  // With several related entities only a BER-DRS-33 warning is added; the recode
                  // below still uses the first value.
                  if (conceptSet.Count() > 1)
                  {
                     certificate.UCComputed.Warnings = certificate.UCComputed.Warnings
                     .AddNextLine(string.Format(engineSupport.GetText("RE_W_Perinatal_MultipleEntitiesRecodeToPer"), cond.GetCode(engineSupport.Language)));
                     certificate.UCComputed.RuleId = certificate.UCComputed.RuleId.AddNextLine("BER-DRS-33");
                     try
                     {
                        var mcc = new MarkdownReport("MCC", true, "", "", null, null, null, 1,
                            string.Format(engineSupport.GetText("RE_W_Perinatal_MultipleEntitiesRecodeToPer"), cond.GetCode(engineSupport.Language)), "", null, null, "BER-DRS-33");
                        certificate.UCComputed.ReportMarkdown = certificate.UCComputed.ReportMarkdown.AddNextLine(mcc.Serialize());
                     }
                     catch (Exception e) { }
                  }

                  List<string> warnings = new();
                  // Resolves the related entity to a condition; lookup problems come back through
                  // the warnings list, not the return value.
                  var perinatalCondSameValueExistP12 = engineSupport.Classification.GetCondition(engineSupport, conceptSet.First().ConceptValueId, warnings);
                  // A target that has children is replaced by its residual leaf, so the recode
                  // lands on a leaf entity.
                  if (perinatalCondSameValueExistP12.Concept.Children.Count() > 0)
                  {
                     perinatalCondSameValueExistP12 = perinatalCondSameValueExistP12.GetResidualLeaf();
                  }

                  // Any lookup warning abandons the recode for this condition and keeps the
                  // original code, with no message emitted.
                  if (warnings.Count <= 0)
                  {
                     // The combined code is the target's code joined by '/' to the original's full
                     // postcoordination string, so target T and original S give "T/S", carrying
                     // the original code as postcoordination on the target.
                     PostcoordinationCodeSetResult result = PostcoordinationCodeSet.CreateFromCode((ILinearization)perinatalCondSameValueExistP12.Concept.TheOntology,
                        perinatalCondSameValueExistP12.GetCode(engineSupport.Language) + "/" + cond.PostcoordinationCode.GetTheCodeString(true), true);
                     if (!result.Error)
                     {
                        perinatalCondSameValueExistP12.PostcoordinationCode = result.PCCS;

                        // The message is built before cond is overwritten, so it shows the
                        // original code next to the new combined code.
                        certificate.UCComputed.Warnings = certificate.UCComputed.Warnings
                        .AddNextLine(string.Format(engineSupport.GetText("RE_W_Perinatal_RecodeToPerinatal"), cond.PostcoordinationCode.GetTheCodeString(true), perinatalCondSameValueExistP12.GetCode(engineSupport.Language) + "/" + cond.PostcoordinationCode.GetTheCodeString(true)));

                        certificate.UCComputed.RuleId = certificate.UCComputed.RuleId.AddNextLine("BER-DRS-34");
                        try
                        {
                           var mcc = new MarkdownReport("MCC", true, "", "", null, null, null, 1,
                               string.Format(engineSupport.GetText("RE_W_Perinatal_RecodeToPerinatal"), cond.PostcoordinationCode.GetTheCodeString(true), perinatalCondSameValueExistP12.GetCode(engineSupport.Language) + "/" + cond.PostcoordinationCode.GetTheCodeString(true)), "", null, null, "BER-DRS-34");
                           certificate.UCComputed.ReportMarkdown = certificate.UCComputed.ReportMarkdown.AddNextLine(mcc.Serialize());
                        }
                        catch (Exception e) { }

                        // Only the concept and postcoordination code are copied onto the existing
                        // condition object; its other properties stay as they were.
                        cond.Concept = perinatalCondSameValueExistP12.Concept;
                        cond.PostcoordinationCode = perinatalCondSameValueExistP12.PostcoordinationCode;
                     }
                     else
                     {
                        //try to postcoordinat anyway to check the warning
                        List<string> warnings2 = new();
                        // When the combined code does not parse, TryPostcoordinate decides the
                        // outcome: any warning means the recode is reported as failed (BER-DRS-35)
                        // and cond is kept, none means it goes ahead as BER-DRS-34.
                        PostcoordinationSet.TryPostcoordinate(perinatalCondSameValueExistP12, cond, warnings2);

                        if (warnings2.Count > 0)
                        {
                           certificate.UCComputed.Warnings = certificate.UCComputed.Warnings
                           .AddNextLine(string.Format(engineSupport.GetText("RE_W_Perinatal_RecodeToPerinatalNotWorking"),
                           cond.PostcoordinationCode.GetTheCodeString(true),
                           perinatalCondSameValueExistP12.GetCode(engineSupport.Language) + "/" + cond.PostcoordinationCode.GetTheCodeString(true)));
                           certificate.UCComputed.RuleId = certificate.UCComputed.RuleId.AddNextLine("BER-DRS-35");
                           try
                           {
                              var mcc = new MarkdownReport("MCC", true, "", "", null, null, null, 1,
                                  string.Format(engineSupport.GetText("RE_W_Perinatal_RecodeToPerinatalNotWorking"),
                                  cond.PostcoordinationCode.GetTheCodeString(true),
                                  perinatalCondSameValueExistP12.GetCode(engineSupport.Language) + "/" + cond.PostcoordinationCode.GetTheCodeString(true)), "", null, null, "BER-DRS-35");
                              certificate.UCComputed.ReportMarkdown = certificate.UCComputed.ReportMarkdown.AddNextLine(mcc.Serialize());
                           }
                           catch (Exception e) { }
                        }
                        else
                        {
                           //DRS-34 message
                           certificate.UCComputed.Warnings = certificate.UCComputed.Warnings
                           .AddNextLine(string.Format(engineSupport.GetText("RE_W_Perinatal_RecodeToPerinatal"),
                           cond.PostcoordinationCode.GetTheCodeString(true),
                           perinatalCondSameValueExistP12.GetCode(engineSupport.Language) + "/" + cond.PostcoordinationCode.GetTheCodeString(true)));
                           certificate.UCComputed.RuleId = certificate.UCComputed.RuleId.AddNextLine("BER-DRS-34");
                           try
                           {
                              var mcc = new MarkdownReport("MCC", true, "", "", null, null, null, 1,
                                  string.Format(engineSupport.GetText("RE_W_Perinatal_RecodeToPerinatal"),
                                  cond.PostcoordinationCode.GetTheCodeString(true),
                                  perinatalCondSameValueExistP12.GetCode(engineSupport.Language) + "/" + cond.PostcoordinationCode.GetTheCodeString(true)), "", null, null, "BER-DRS-34");
                              certificate.UCComputed.ReportMarkdown = certificate.UCComputed.ReportMarkdown.AddNextLine(mcc.Serialize());
                           }
                           catch (Exception e) { }

                           // The postcoordination code copied here is whatever the target carries
                           // after TryPostcoordinate, not a parsed combined code as in the success
                           // path above.
                           cond.Concept = perinatalCondSameValueExistP12.Concept;
                           cond.PostcoordinationCode = perinatalCondSameValueExistP12.PostcoordinationCode;
                        }
                     }
                  }//else do nothing
               }
            }
         }
      }
   }



   /// <summary>
   /// True only when administrative data and age are both present and the age is at most one year
   /// (P1Y); a missing age gives false.
   /// </summary>
   public static bool IsAgeWithin1Y(DeathCertificateDoris certificate)//Common.isAgeWithin1Y
   {
      if (certificate.AdministrativeData != null && certificate.AdministrativeData.Age != null && certificate.AdministrativeData.Age.BeforeOrEqualDuration(new Duration("P1Y")))
      {
         return true;
      }
      return false;
   }

   /// <summary>
   /// A death is perinatal if the reported age at death is at most 1 week.
   /// </summary>
   public static bool IsPerinatalCase(DeathCertificateDoris certificate)//Common.isAgeWithinUnder1W
   {
      // A missing administrative record or age yields false, so such certificates never take the
      // perinatal branch.
      if (certificate.AdministrativeData != null && certificate.AdministrativeData.Age != null && certificate.AdministrativeData.Age.BeforeOrEqualDuration(new Duration("P7D")))
      {
         return true;
      }
      return false;
   }

   public static bool IsNeonatalCase(DeathCertificateDoris certificate)//DCF2.0: En cas Néonatal
   {
      // Inclusive 28-day limit; every perinatal age also passes it, which is why the caller tests
      // perinatal first.
      if (certificate.AdministrativeData != null && certificate.AdministrativeData.Age != null && certificate.AdministrativeData.Age.BeforeOrEqualDuration(new Duration("P28D")))
      {
         return true;
      }
      return false;
   }

   /// <summary>
   /// check if the case is congenital case
   /// </summary>
   public static List<Condition>? IsCongenitalCase(EngineSupport engineSupport, DeathCertificateDoris certificate, Dictionary<string, int> setsNameMapping)
   {
      // The shown code always returns this list, which stays empty when the age is missing or
      // above one year.
      List<Condition> res = new();

      // An age of at most four weeks passes both tests, so its list holds the under-4-weeks
      // matches followed by the under-1-year matches, and a condition in both sets is added twice.
      if (certificate.AdministrativeData != null && certificate.AdministrativeData.Age != null && certificate.AdministrativeData.Age.BeforeOrEqualDuration(new Duration("P4W")))
      {
         res.AddRange(certificate.GetAnyP1P2Set(engineSupport, setsNameMapping["Under 4 weeks of age"]));
      }

      if (certificate.AdministrativeData != null && certificate.AdministrativeData.Age != null && certificate.AdministrativeData.Age.BeforeOrEqualDuration(new Duration("P1Y")))
      {
         res.AddRange(certificate.GetAnyP1P2Set(engineSupport, setsNameMapping["Under 1 year of age"]));
      }

      return res;
   }

}
