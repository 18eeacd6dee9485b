using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Expressions.DurationNS;
using OCT.Base;
using OCT.PostCoordination;
using static DorisRuleEngine.Utils.Extension;

namespace DorisRuleEngine.Engine;

/// <summary>
/// ReasonerUtils
/// </summary>
public static class ReasonerUtil
{

   /// <summary>
   /// IsInSet
   /// </summary>
   /// <param name="cond"></param>
   /// <param name="engineSupport"></param>
   /// <param name="set"></param>    
   /// <returns></returns>    
   public static bool IsInSet(this Condition cond, EngineSupport engineSupport, int set)
   {
      // Returns false for a null condition or a set id not in SetsId, so callers do not have to
      // check either.
      if (cond != null && engineSupport.SetsId.ContainsKey(set) && Set.GetSetById(engineSupport.SetsId, set).OptimizedContains(cond))
      {
         return true;
      }
      return false;
   }

   /// <summary>
   /// Eelements of the axis are not saved in the condition so to check the Postoordination we need to recreate the postcoordination from the axis wich are at the title level.
   /// </summary>
   /// <param name="cond"></param>
   /// <param name="engineSupport"></param>
   /// <param name="set"></param>
   /// <returns></returns>
   public static Condition? GetPostcoordinationInSet(this Condition cond, EngineSupport engineSupport, int set)
   {
      // Each postcoordination value is parsed again as a code on its own, and the first one whose
      // condition is in the set is returned.
      foreach (var list in cond.PostcoordinationCode.AxisToValueIds.Values)
      {
         foreach (var pc in list)
         {
            var retpc = PostcoordinationCodeSet.CreateFromCode(pc.TheLinearization, pc.GetTheCodeString(false), true);

            // Values whose code does not parse are skipped rather than failing the lookup.
            if (!retpc.Error)
            {
               Condition c = new Condition(retpc.PCCS);

               if (engineSupport.SetsId.ContainsKey(set) && Set.GetSetById(engineSupport.SetsId, set).OptimizedContains(c))
               {
                  return c;
               }
            }
         }
      }
      return null;
   }

   /// <summary>
   /// IsUcInSet
   /// </summary>
   /// <param name="certificate"></param>
   /// <param name="engineSupport"></param>
   /// <param name="set"></param>    
   /// <returns></returns>    
   public static bool IsUcInSet(this DeathCertificateDoris certificate, EngineSupport engineSupport, int set)
   {
      // Returns false when no underlying cause has been computed or the set id is unknown.
      if (certificate.HasUCConceptComputed() && engineSupport.SetsId.ContainsKey(set) && Set.GetSetById(engineSupport.SetsId, set).OptimizedContains(certificate.UCComputed!.UC))
      {
         return true;
      }
      return false;
   }

   /// <summary>
   /// AnyP1P2Set
   /// </summary>
   /// <param name="certificate"></param>
   /// <param name="engineSupport"></param>
   /// <param name="set"></param>
   /// <returns></returns>
   public static bool AnyP1P2Set(this DeathCertificateDoris certificate, EngineSupport engineSupport, int set)
   {
      if (certificate.Part1.Any(f => f.Conditions.Any(c => IsConditionInSet(c, engineSupport, set))) ||
          certificate.Part2.Conditions.Any(c => IsConditionInSet(c, engineSupport, set)))
         return true;
      return false;
   }
   /// <summary>
   /// GetAnyP1P2Set
   /// </summary>
   /// <param name="certificate"></param>
   /// <param name="engineSupport"></param>
   /// <param name="set"></param>
   /// <returns></returns>
   public static List<Condition> GetAnyP1P2Set(this DeathCertificateDoris certificate, EngineSupport engineSupport, int set)
   {
      // Keeps Part 1 field order and then condition order, with Part 2 conditions added last.
      var res = certificate.Part1.Select(f => f.Conditions.Where(c => IsConditionInSet(c, engineSupport, set))).SelectMany(f => f)
          .ToList();
      res.AddRange(certificate.Part2.Conditions.Where(c => IsConditionInSet(c, engineSupport, set)));
      return res;
   }
   /// <summary>
   /// IsConditionInSet
   /// </summary>
   /// <param name="c"></param>
   /// <param name="engineSupport"></param>
   /// <param name="set"> set</param>
   /// <returns></returns>
   public static bool IsConditionInSet(this Condition c, EngineSupport engineSupport, int set)
   {
      if (engineSupport.SetsId.ContainsKey(set) && Set.GetSetById(engineSupport.SetsId, set).OptimizedContains(c))
      {
         return true;
      }
      return false;
   }

   public static Dictionary<Field, Dictionary<Condition, HashSet<string>>> InitFieldsWithCondition(this DeathCertificateDoris certificate, EngineSupport engineSupport, int set, string label)
   {
      IEnumerable<Field> l = certificate.Part1.Concat([certificate.Part2]);
      // Conditions are dictionary keys, so a field holding the same condition object twice makes
      // ToDictionary throw.
      return l.ToDictionary(p1 => p1, p1 => p1.Conditions.ToDictionary(c => c, c => IsConditionInSet(c, engineSupport, set) ? [label] : new HashSet<string>()));
   }

   public static void AddNewConditionAndSetUCOD(this DeathCertificateDoris certificate, Condition newCond)
   {
      AddNewCondition(certificate, newCond);
      // The new condition becomes the underlying cause, with its code and linearization URI copied
      // from its concept.
      certificate.UCComputed!.UC = newCond;
      certificate.UCComputed!.UC.Dur = newCond.Dur;
      certificate.UCComputed!.UC.Code = newCond.Concept.TheCode();
      certificate.UCComputed!.UC.LinearizationURI = newCond.Concept.ConceptID;
   }

   public static void AddNewCondition(this DeathCertificateDoris certificate, Condition newCond)
   {
      // find the UC, if UC exist,
      // Insert new condition before the UC, else add a new field
      if (certificate.HasUCComputed())
      {
         foreach (var field in certificate.Part1.Concat([certificate.Part2]))
         {
            int index = field.Conditions.IndexOf(certificate.UCComputed!.UC);
            if (index != -1)
            {
               field.Conditions.Insert(index, newCond);
               return;
            }
         }
      }

      Field f = new Field();
      f.Conditions.Add(newCond);
      certificate.Part1.Add(f);
   }  
}
