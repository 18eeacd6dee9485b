/*
 * Records, for each death certificate the engine processed, one delimited row of stated and
 * computed cause data and the rule columns. It also accumulates counters that are later summarised
 * in statistics CSV files. InitWritter opens the row file and sets LoggerPath, then WriteHeader
 * runs once, then WriteRow runs per certificate and feeds AddCertificate, which updates the shared
 * counter dictionaries through InsertInDictionary. StatisticsToCSV needs that LoggerPath. It dumps
 * the counters through the DictionaryToCSV overloads and DictionaryToCSV2, and the latter groups
 * cause codes into ontology root chapters using the ClassificationHandler given to the
 * constructor.
 */
namespace DorisRuleEngine.Utils
{
  using CsvHelper;
  using DorisRuleEngine.DeathCertificate.Doris;
  using DorisRuleEngine.Engine;
  using DorisRuleEngine.MainSteps;

  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  using OCT.Base;

  /// <summary>
  /// This class of methods was created to automatically generate the logging for the engine. 
  /// The logger was mainly used to help rule engine developers understand how rules performed.
  /// </summary>
  public class LoggerHelper
  {
    #region Auxliar Statistics

    /// <summary>
    /// Keyed by cause code, with three slots: [0] matched certificates with this stated code, [1]
    /// unmatched certificates with this stated code, [2] unmatched certificates with this computed
    /// code (see AddCertificate).
    /// </summary>
    public Dictionary<string, int[]> dictUCODTarget;
    /// <summary>
    /// Same three slots, nested under the cause code by the "-"-joined names of the rules that
    /// fired on the certificate.
    /// </summary>
    public Dictionary<string, Dictionary<string, int[]>> dictUCODRules;
    /// <summary>
    /// Same three slots, nested under the cause code by its counterpart code: the computed code
    /// under a stated one, and the stated code under a computed one.
    /// </summary>
    public Dictionary<string, Dictionary<string, int[]>> dictUCODAssociated;

    /// <summary>
    /// Keyed by the "-"-joined rule names, with two slots: [0] matched certificates, [1] unmatched
    /// ones. rulesUsedGold and rulesUsedComputed nest the same counts by stated and by computed
    /// code.
    /// </summary>
    public Dictionary<string, int[]> rulesUsed;
    public Dictionary<string, Dictionary<string, int[]>> rulesUsedGold;
    public Dictionary<string, Dictionary<string, int[]>> rulesUsedComputed;
    /// <summary>
    /// Only filled when more than one rule fired. Three slots: [0] matched, [1] unmatched but some
    /// rule proposed the stated code, [2] unmatched and no rule proposed it.
    /// </summary>
    public Dictionary<string, int[]> rulesUsedCombined;
    /// <summary>
    /// Keyed by a single rule name and counted once per certificate for each rule that fired, with
    /// the two slots of rulesUsed; its UCStated and UCProposed companions nest by stated code and
    /// by the code that rule proposed.
    /// </summary>
    public Dictionary<string, int[]> ruleInvolved;
    /// <summary>
    /// Keyed by the last rule that fired on a certificate, with the two slots of rulesUsed and with
    /// UCStated and UCComputed companions.
    /// </summary>
    public Dictionary<string, int[]> decisiveRule;
    public Dictionary<string, Dictionary<string, int[]>> ruleInvolvedUCStated;
    public Dictionary<string, Dictionary<string, int[]>> ruleInvolvedUCProposed;
    public Dictionary<string, Dictionary<string, int[]>> decisiveRuleUCStated;
    public Dictionary<string, Dictionary<string, int[]>> decisiveRuleUCComputed;
    /// <summary>
    /// Keyed like rulesUsed but split into the three slots of rulesUsedCombined, and counted even
    /// when only one rule fired.
    /// </summary>
    public Dictionary<string, int[]> ruleSequencesInvolved;

    #endregion Auxliar Statistics

    #region File Logger

    // Rule Logger to CSV
    public string LoggerPath
    {
      get;
      set;
    }

    public string Sep
    {
      get;
      set;
    }

    /// <summary>
    /// Opened by InitWritter and shared by WriteHeader and WriteRow, which both return false while
    /// it is null.
    /// </summary>
    private FileStream fileStream;
    private StreamWriter streamWriter;

    /// <summary>
    /// Supplies the classification lookup used for the code columns and the ontology root concepts
    /// used to group codes into chapters.
    /// </summary>
    private ClassificationHandler _classification;

    /// <summary>
    /// Sets LoggerPath, which StatisticsToCSV later requires, and opens path/Logger/name, creating
    /// the folder if needed; FileMode.Create overwrites an existing file. Any exception, such as an
    /// invalid path or a locked file, is swallowed and reported as false.
    /// </summary>
    public bool InitWritter ( string path, string name = "logger.csv", string sep = ","
      )
    {
      LoggerPath = path;
      Sep = sep;
      try
      {
        string subfolder = Path.Combine(LoggerPath, "Logger");
        Directory.CreateDirectory(subfolder);
        subfolder = Path.Combine(subfolder, name);
        fileStream = File.Open(subfolder, FileMode.Create);
        streamWriter = new StreamWriter(fileStream);
      }
      catch ( Exception ex )
      {
        return false;
      }

      return true;
    }
    /// <summary>
    /// Ten fixed certificate columns come first, then three blocks with one column per rule step in
    /// ruleSet order. Example: steps A and B give 16 columns ending
    /// A_DecisiveRule;B_DecisiveRule;A_RuleCandidate;B_RuleCandidate;A_RuleSequence;B_RuleSequence.
    /// </summary>
    public bool WriteHeader ( StepInstructions[] ruleSet )
    {
      if ( streamWriter == null ) return false;

      try
      {
        List<string> header = new List<string>();
        header.AddRange(new List<string> { "Id", "Valid", "CertificateLength", "St_UCOD", "UCOD",
                                         "St_UCODInPart","UCODInPart","St_UCODPosition","UCODPosition","St_Before_Com" });
        header.AddRange(ruleSet.Select(rs => rs.Name + "_DecisiveRule"));
        header.AddRange(ruleSet.Select(rs => rs.Name + "_RuleCandidate"));
        header.AddRange(ruleSet.Select(rs => rs.Name + "_RuleSequence"));

        streamWriter.WriteLine(string.Join(";", header));
      }
      catch ( Exception ex )
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns false when no writer has been opened or when any step throws.
    /// </summary>
    public bool WriteRow ( StepInstructions[] ruleSet, DeathCertificateDoris certificate )
    {
      if ( streamWriter == null ) return false;

      try
      {
        // AddCertificate splits this array into three equal blocks matching the header: rule names
        // per step, then the code each rule proposed at the same step index, then a third block.
        string[] decisiveRules = RuleLogger.GetDecisiveRule(certificate.UCComputed.RuleLogger, ruleSet);
        List<string> rowValues = new List<string>();

        // The ten values line up with the fixed header columns, and Valid means the computed
        // result is not rejected and is validated. The last value compares stated and computed
        // positions: "Same" when they are equal, "True" when the stated one is lower (e.g. 1 vs
        // 3), "False" otherwise.
        List<string> cert = new List<string>{certificate.CertificateKey,(!certificate.UCComputed.Reject && certificate
          .UCComputed.Validate).ToString(),certificate.GetRealFieldsCount().ToString(),certificate.GetUCStated
          (_classification.GetClassification),certificate.GetUCComputed(_classification.GetClassification),certificate
          .GetPositionOfCode(certificate.UCStated.Concept),certificate.GetPositionOfCode(certificate.UCComputed.UC
          .Concept),certificate.GetUCStatedPosition().ToString(),certificate.GetUCComputedPosition().ToString(),
                          certificate.GetUCStatedPosition() == certificate.GetUCComputedPosition() ?
                          "Same" : certificate.GetUCStatedPosition() < certificate.GetUCComputedPosition() ?
                          "True" : "False" };

        rowValues.AddRange(cert);
        rowValues.AddRange(decisiveRules);

        streamWriter.WriteLine(string.Join(";", rowValues));

        // rowValues[3] and [4] are the stated and computed codes built above. The counters are
        // updated only after the row is written, so an exception here leaves the row in the file
        // while the method returns false.
        AddCertificate((!certificate.UCComputed.Reject && certificate.UCComputed.Validate), rowValues[3],
                         rowValues[4], decisiveRules);
      }
      catch ( Exception ex )
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Rejects certificates lacking either result, having computed errors or a rejection, lacking a
    /// stated concept, or having no rule logger entries. The || chain short-circuits, so each null
    /// check guards the dereferences after it.
    /// </summary>
    public static bool IsCertificateValidForLogger ( DeathCertificateDoris certificate )
    {
      if ( certificate.UCComputed == null ||
      certificate.UCStated == null ||
      certificate.UCComputed.Errors.Length > 0 || certificate.UCComputed.Reject || certificate.UCStated == null ||
      certificate.UCStated.Concept == null ||
      certificate.UCComputed.RuleLogger == null ||
      !certificate.UCComputed.RuleLogger.Any() )
      {
        return false;
      }
      return true;
    }


    #endregion File Logger

    #region Creator of Logger Statistics

    /// <summary>
    /// The method creates a data colector for logger statistics.
    /// </summary>
    public LoggerHelper ( ClassificationHandler classification )
    {
      // Every counter starts empty, and AddCertificate only ever adds to it, so one instance
      // accumulates statistics for every certificate passed to it.
      this._classification = classification;
      this.dictUCODTarget = new Dictionary<string, int[]>();
      this.dictUCODRules = new Dictionary<string, Dictionary<string, int[]>>();
      this.dictUCODAssociated = new Dictionary<string, Dictionary<string, int[]>>();

      this.rulesUsed = new Dictionary<string, int[]>();
      this.rulesUsedGold = new Dictionary<string, Dictionary<string, int[]>>();
      this.rulesUsedComputed = new Dictionary<string, Dictionary<string, int[]>>();
      this.rulesUsedCombined = new Dictionary<string, int[]>();
      this.ruleInvolved = new Dictionary<string, int[]>();
      this.decisiveRule = new Dictionary<string, int[]>();
      this.ruleInvolvedUCStated = new Dictionary<string, Dictionary<string, int[]>>();
      this.ruleInvolvedUCProposed = new Dictionary<string, Dictionary<string, int[]>>();
      this.decisiveRuleUCStated = new Dictionary<string, Dictionary<string, int[]>>();
      this.decisiveRuleUCComputed = new Dictionary<string, Dictionary<string, int[]>>();
      this.ruleSequencesInvolved = new Dictionary<string, int[]>();
    }


    /// <summary>
    /// Inside this method the logic of the collection depends heavily on how the UCOD choice was defined.
    /// Therefore, and because of the additional complexity, I decided to make the method freely accessible.
    /// </summary>
    public void AddCertificate ( bool satisfied, string UCstated, string UCComputed, string[] decisiveUCOD )
    {
      // Only the first third of decisiveUCOD (the rule names) is scanned, and empty slots for
      // steps that did not fire are skipped. Example: {"R1","","R3","A01","","B02",...} of length
      // 9 gives rulesApplied R1,R3 and rules "R1-R3".
      List<string> rulesApplied = decisiveUCOD.Where(( e, i ) => i < decisiveUCOD.Length / 3 && e != "").ToList();
      string rules = string.Join("-", rulesApplied);
      // At least one non-empty rule name is required; with none, indexing Count - 1 throws
      // ArgumentOutOfRangeException, which WriteRow catches.
      string lastRule = rulesApplied[rulesApplied.Count - 1];
      // Built exactly like rules, so the sequence counter uses the same key string.
      string ruleSequences = string.Join("-", rulesApplied);

      if ( satisfied )
      {
        // A matched certificate counts once, in slot 0, under its stated code only.
        InsertInDictionary(dictUCODTarget, UCstated, 3, 0, 1);
        InsertInDictionary(dictUCODRules, UCstated, rules, 3, 0, 1);
        InsertInDictionary(dictUCODAssociated, UCstated, UCComputed, 3, 0, 1);

        InsertInDictionary(rulesUsed, rules, 2, 0, 1);
        InsertInDictionary(rulesUsedGold, rules, UCstated, 2, 0, 1);
        InsertInDictionary(rulesUsedComputed, rules, UCComputed, 2, 0, 1);
        // The combination counter only sees certificates where at least two rules fired.
        if ( rulesApplied.Count > 1 )
        {
          InsertInDictionary(rulesUsedCombined, rules, 3, 0, 1);
        }

        for ( int i = 0; i < decisiveUCOD.Length / 3; i++ )
        {
          if ( decisiveUCOD[i] != "" )
          {
            InsertInDictionary(ruleInvolved, decisiveUCOD[i], 2, 0, 1);
            InsertInDictionary(ruleInvolvedUCStated, decisiveUCOD[i], UCstated, 2, 0, 1);
            // decisiveUCOD[Length / 3 + i] is the code that rule i proposed, read from the second
            // block at the same step index.
            InsertInDictionary(ruleInvolvedUCProposed, decisiveUCOD[i], decisiveUCOD[decisiveUCOD.Length / 3 + i], 2,
              0, 1);
          }
        }

        // The last non-empty rule in step order counts as the decisive one.
        InsertInDictionary(decisiveRule, lastRule, 2, 0, 1);
        InsertInDictionary(decisiveRuleUCStated, lastRule, UCstated, 2, 0, 1);
        InsertInDictionary(decisiveRuleUCComputed, lastRule, UCComputed, 2, 0, 1);
        InsertInDictionary(ruleSequencesInvolved, ruleSequences, 3, 0, 1);
      }
      else
      {
        // An unmatched certificate counts twice: in slot 1 under its stated code and in slot 2
        // under its computed code, with the associated dictionary keyed the other way round each
        // time.
        InsertInDictionary(dictUCODTarget, UCstated, 3, 1, 1);
        InsertInDictionary(dictUCODRules, UCstated, rules, 3, 1, 1);
        InsertInDictionary(dictUCODAssociated, UCstated, UCComputed, 3, 1, 1);

        InsertInDictionary(dictUCODTarget, UCComputed, 3, 2, 1);
        InsertInDictionary(dictUCODRules, UCComputed, rules, 3, 2, 1);
        InsertInDictionary(dictUCODAssociated, UCComputed, UCstated, 3, 2, 1);

        InsertInDictionary(rulesUsed, rules, 2, 1, 1);
        InsertInDictionary(rulesUsedGold, rules, UCstated, 2, 1, 1);
        InsertInDictionary(rulesUsedComputed, rules, UCComputed, 2, 1, 1);
        if ( rulesApplied.Count > 1 )
        {
          // Looks for the stated code among the non-empty proposed codes in the second block.
          // Example: rules proposed A01 then B02 and the stated code is A01, so slot 1 (reported
          // as Correct_Prior Wrong_Post); otherwise slot 2.
          if ( decisiveUCOD.Where(( e, i ) => (i >= decisiveUCOD.Length / 3 && i < decisiveUCOD.Length / 3 * 2 ) &&
            i != decisiveUCOD.Length - 1 && e != "").ToList()
         .IndexOf(UCstated) != -1 )
          {
            InsertInDictionary(rulesUsedCombined, rules, 3, 1, 1);
          }
          else
          {
            InsertInDictionary(rulesUsedCombined, rules, 3, 2, 1);
          }
        }

        for ( int i = 0; i < decisiveUCOD.Length / 3; i++ )
        {
          if ( decisiveUCOD[i] != "" )
          {
            InsertInDictionary(ruleInvolved, decisiveUCOD[i], 2, 1, 1);
            InsertInDictionary(ruleInvolvedUCStated, decisiveUCOD[i], UCstated, 2, 1, 1);
            InsertInDictionary(ruleInvolvedUCProposed, decisiveUCOD[i], decisiveUCOD[decisiveUCOD.Length / 3 + i],
              2, 1, 1);
          }
        }

        InsertInDictionary(decisiveRule, lastRule, 2, 1, 1);
        InsertInDictionary(decisiveRuleUCStated, lastRule, UCstated, 2, 1, 1);
        InsertInDictionary(decisiveRuleUCComputed, lastRule, UCComputed, 2, 1, 1);
        // The same proposed-code test as above, applied to the sequence counter whether or not
        // more than one rule fired.
        if ( decisiveUCOD.Where(( e, i ) => (i >= decisiveUCOD.Length / 3 && i < decisiveUCOD.Length / 3 * 2 ) &&
        i != decisiveUCOD.Length - 1 && e != "").ToList().IndexOf(UCstated) != -1 )
        {
          InsertInDictionary(ruleSequencesInvolved, ruleSequences, 3, 1, 1);
        }
        else
        {
          InsertInDictionary(ruleSequencesInvolved, ruleSequences, 3, 2, 1);
        }
      }
    }

    /// <summary>
    /// An existing key gets value added at position. A new key gets an array of the given length
    /// with only that slot set, so length matters only on creation and a position past the array
    /// throws. Example: on an empty dict, ("R1",2,1,1) gives [0,1], and then ("R1",2,0,1) gives
    /// [1,1].
    /// </summary>
    public void InsertInDictionary ( Dictionary<string, int[]> dict, string key, int length, int position,
      int value )
    {
      if ( dict.ContainsKey(key) )
      {
        dict[key][position] = dict[key][position] + value;
      }
      else
      {
        dict[key] = new int[length];
        for ( int i = 0; i < dict[key].Length; i++ )
        {
          if ( i == position ) dict[key][i] = value;
          else
          {
            dict[key][i] = 0;
          }
        }
      }
    }

    public void InsertInDictionary ( Dictionary<string, Dictionary<string, int[]>> dict, string keyMain,
      string keyIntern, int length, int position, int value )
    {
      // A key equal to "False" is reported on the console but still inserted.
      if ( keyMain == "False" || keyIntern == "False" )
      {
        Console.WriteLine("error");
      }
      // Two-level form of the method above: the outer key selects an inner dictionary, created on
      // first use, and the inner key's array is created or incremented the same way.
      if ( dict.ContainsKey(keyMain) )
      {
        if ( dict[keyMain].ContainsKey(keyIntern) )
        {
          dict[keyMain][keyIntern][position] = dict[keyMain][keyIntern][position] + value;
        }
        else
        {
          dict[keyMain][keyIntern] = new int[length];
          for ( int i = 0; i < dict[keyMain][keyIntern].Length; i++ )
          {
            if ( i == position ) dict[keyMain][keyIntern][i] = value;
            else
            {
              dict[keyMain][keyIntern][i] = 0;
            }
          }
        }
      }
      else
      {
        dict[keyMain] = new Dictionary<string, int[]>() { { keyIntern, new int[length] } };
        for ( int i = 0; i < dict[keyMain][keyIntern].Length; i++ )
        {
          if ( i == position ) dict[keyMain][keyIntern][i] = value;
          else
          {
            dict[keyMain][keyIntern][i] = 0;
          }
        }
      }
    }

    #endregion Creator of Logger Statistics

    #region Statistics Logger to CSV

    /// <summary>
    /// This method creates a summary of the logger data in a csv file.
    /// </summary>
    public bool StatisticsToCSV ( EngineSupport engineSupport )
    {
      // Without an existing LoggerPath folder nothing is written and false is returned. Output
      // goes to a Statistics subfolder beside Logger, and exceptions from the writers propagate to
      // the caller.
      if ( LoggerPath == null || LoggerPath == "" || !Directory.Exists(LoggerPath) ) return false;

      string path = Path.Combine(LoggerPath, "Statistics");
      Directory.CreateDirectory(path);

      // The header lists three counts, each followed by its percentages, matching the per-slot
      // output of DictionaryToCSV2; headerChapter drops "URI" so the chapter file starts with
      // Chapter.
      List<string> headerList = new List<string> { "URI", "Chapter" };
      headerList.AddRange(new string[] { "Count Good", "Percentage (%) Good/Good + Gold not Proposed"
                                       , "Percentage (%) Good/Good + UCOD Wrong Proposed",
        "Count as Gold not Proposed", "Percentage (%) Gold not Proposed/Good + Gold not Proposed", "Count UCOD Wrong Proposed",
        "Percentage (%) UCOD Wrong Proposed/Good + UCOD Wrong Proposed" });
      headerList.AddRange(new string[] { "Rules applied when Correct", "Rules applied as Gold not Proposed"
                                       , "Rules applied as UCOD Wrong Proposed" });
      headerList.AddRange(new string[] { "Associated Propoesced UCOD for the Gold URI", "The associated Gold Standard when UCOD " +
        "Wrong Proposed"});
      DictionaryToCSV2(engineSupport, path, "UCODUsed.csv",
        string.Join(";", headerList), string.Join(";", headerList.GetRange(1, headerList.Count - 1)), dictUCODTarget, dictUCODRules, dictUCODAssociated);

      DictionaryToCSV(path, "rulesUsed.csv",
          "Rule;Correct;Percentage(%) Correct/Correct + Wrong;Wrong;Percentage(%) Wrong/Wrong + Correct;Percentage(%) on Total;Correct Gold = Correct Proposed;When wrong, the Gold standard UCOD was:;Correct Proposed = Correct Gold;When wrong, the proposed UCOD was:",
          rulesUsed, rulesUsedGold, rulesUsedComputed);
      // The total passed is the sum of all rulesUsed counts, which gain one count per certificate,
      // so the last column is relative to every certificate rather than only those with combined
      // rules.
      DictionaryToCSV(path, "rulesUsedCombined.csv",
          "Rule;Correct;Percentage(%) Correct/Correct + Wrong;Correct_Prior Wrong_Post;Percentage(%) Wrong only Post;Wrong Prior and Post;Percentage(%) Wrong Prior and Post;Percentage(%) on Total",
          rulesUsedCombined, rulesUsed.ToList().Sum(x => x.Value.Sum()));
      DictionaryToCSV(path, "ruleInvolved.csv",
          "Rule;Correct;Percentage(%) Correct/Correct + Wrong;Wrong;Percentage(%) Wrong/Wrong + Correct;Percentage(%) on Total;Correct Gold = Correct Proposed;When wrong, the Gold standard UCOD was:;Correct Proposed = Correct Gold;When wrong, the proposed UCOD was:",
          ruleInvolved, ruleInvolvedUCStated, ruleInvolvedUCProposed);
      DictionaryToCSV(path, "decisiveRule.csv",
            "Rule;Correct;Percentage(%) Correct/Correct + Wrong;Wrong;Percentage(%) Wrong/Wrong + Correct;Percentage(%) on Total;Correct Gold = Correct Proposed;When wrong, the Gold standard UCOD was:;Correct Proposed = Correct Gold;When wrong, the proposed UCOD was:",
            decisiveRule, decisiveRuleUCStated, decisiveRuleUCComputed);
      // The total here likewise comes from decisiveRule, which also gains one count per
      // certificate.
      DictionaryToCSV(path, "ruleSequencesInvolved.csv",
            "Rule;Correct;Percentage(%) Correct/Correct + Wrong;Correct_Prior Wrong_Post;Percentage(%) Wrong only Post;Wrong Prior and Post;Percentage(%) Wrong Prior and Post;Percentage(%) on Total",
            ruleSequencesInvolved, decisiveRule.ToList().Sum(x => x.Value.Sum()));
      return true;
    }

    /// <summary>
    /// A total of -1 means use the sum of every count in dict. Rows are ordered by slot 0
    /// descending, and each slot prints its count and its share of the row sum, then the row sum as
    /// a share of total. Example: [3,1] with total 8 gives "3;75%;1;25%;50%" after the key.
    /// </summary>
    private void DictionaryToCSV ( string path, string fileName, string header, Dictionary<string, int[]> dict,
      float total = -1 )
    {
      using ( FileStream fileStream = File.Open(Path.Combine(path, fileName), FileMode.Create) )
      {
        using ( StreamWriter streamWriter = new StreamWriter(fileStream) )
        {
          List<KeyValuePair<string, int[]>> list = dict.ToList();
          if ( total == -1 )
          {
            total = list.Sum(x => x.Value.Sum());
          }
          streamWriter.WriteLine(header);
          foreach ( KeyValuePair<string, int[]> entry in list.OrderByDescending(x => x.Value[0]).ToList() )
          {
            List<string> line = new List<string> { entry.Key };
            foreach ( int value in entry.Value )
            {
              line.Add(value.ToString());
              line.Add(((float)value / entry.Value.Sum() * 100).ToString() + "%");
            }
            // entry.Value.Sum() is an int divided by the float total, so this is floating-point
            // division.
            line.Add((entry.Value.Sum() / total * 100).ToString() + "%");
            streamWriter.WriteLine(string.Join(";", line));
          }
        }
      }
    }
    /// <summary>
    /// Writes the same columns as the overload above. Then, per slot, it writes the dict2 entries
    /// and then the dict3 entries that share the row key and have a positive count in that slot, as
    /// comma-joined "code:count" sorted by that count. Every key of dict must be in dict2 and
    /// dict3, which AddCertificate fills together; otherwise KeyNotFoundException. Example:
    /// dict2["R1"] = {"A01":[2,0],"B02":[0,1]} gives "A01:2" and then "B02:1".
    /// </summary>
    private void DictionaryToCSV ( string path, string fileName, string header, Dictionary<string, int[]> dict,
      Dictionary<string, Dictionary<string, int[]>> dict2, Dictionary<string, Dictionary<string, int[]>> dict3,
      float total = -1 )

    {
      using ( FileStream fileStream = File.Open(Path.Combine(path, fileName), FileMode.Create) )
      {
        using ( StreamWriter streamWriter = new StreamWriter(fileStream) )
        {
          List<KeyValuePair<string, int[]>> list = dict.ToList();
          if ( total == -1 )
          {
            total = list.Sum(x => x.Value.Sum());
          }
          streamWriter.WriteLine(header);
          foreach ( KeyValuePair<string, int[]> entry in list.OrderByDescending(x => x.Value[0]).ToList() )
          {
            List<string> line = new List<string> { entry.Key };
            foreach ( int value in entry.Value )
            {
              line.Add(value.ToString());
              line.Add(((float)value / entry.Value.Sum() * 100).ToString() + "%");
            }
            line.Add((entry.Value.Sum() / total * 100).ToString() + "%");
            for ( int i = 0; i < entry.Value.Length; i++ )
            {
              line.Add(string.Join(",",
                dict2[entry.Key].ToList().OrderByDescending(y => y.Value[i]).ToList()
                  .Where(y => y.Value[i] > 0).Select(y => y.Key + ":" + y.Value[i].ToString())));
            }
            for ( int i = 0; i < entry.Value.Length; i++ )
            {
              line.Add(string.Join(",",
                dict3[entry.Key].ToList().OrderByDescending(y => y.Value[i]).ToList()
                  .Where(y => y.Value[i] > 0).Select(y => y.Key + ":" + y.Value[i].ToString())));
            }
            streamWriter.WriteLine(string.Join(";", line));
          }
        }
      }
    }

    /// <summary>
    /// Writes one row per cause code, then a Chapter_ file with the same counts summed by the
    /// ontology root concept of each code. Both files share the same percentage layout, and only
    /// slots 1 and 2 of dict3 are written.
    /// </summary>
    private void DictionaryToCSV2 ( EngineSupport engineSupport, string path, string fileName, string header, string
      headerChapter, Dictionary<string, int[]> dict, Dictionary<string, Dictionary<string, int[]>> dict2,
      Dictionary<string, Dictionary<string, int[]>> dict3 )
    {
      List<string> removeFromConcept = new List<string>();

      // One zeroed three-slot counter and two empty maps per ontology root concept, so every
      // chapter gets a row even with zero counts; the root chosen for a code must be one of these
      // keys.
      Dictionary<IConcept, int[]> chapterSum = _classification.Ontology.RootConcepts.ToDictionary(x =>
        x, x => new int[3]);
      Dictionary<IConcept, Dictionary<string, int[]>> chapterUCOD = _classification.Ontology.RootConcepts.
        ToDictionary(x => x, x => new Dictionary<string, int[]>());
      Dictionary<IConcept, Dictionary<IConcept, int[]>> chapterUCODAssociated = _classification.Ontology.RootConcepts.
        ToDictionary(x => x, x => new Dictionary<IConcept, int[]>());
      using ( FileStream fileStream = File.Open(Path.Combine(path, fileName), FileMode.Create) )
      {
        using ( StreamWriter streamWriter = new StreamWriter(fileStream) )
        {
          List<KeyValuePair<string, int[]>> list = dict.ToList();
          streamWriter.WriteLine(header);
          foreach ( KeyValuePair<string, int[]> entry in list.OrderByDescending(x => x.Value[0]).ToList() )
          {
            IConcept concept = _classification.GetConcept(engineSupport, entry.Key, removeFromConcept);
            // A code's chapter is the first of its roots, or the concept itself when it has none.
            IConcept root = concept.Roots().Count() > 0 ? concept.Roots().First() : concept;
            List<string> line = new List<string> { entry.Key, root.ConceptID };
            for ( int i = 0; i < entry.Value.Length; i++ )
            {
              chapterSum[root][i] += entry.Value[i];
              line.AddRange(new string[] { entry.Value[i].ToString() });
              // Slot 0 is followed by two percentages, good over good plus each failure slot,
              // while the other slots show their share against slot 0; zero denominators print
              // "0%". Example: [6,2,4] gives 6;75%;60%;2;25%;4;40%.
              if ( i == 0 )
              {
                for ( int j = 1; j < entry.Value.Length; j++ )
                {
                  line.AddRange(new string[] { ((float)entry.Value[i] + (float)entry.Value[j]) != 0 ?
                    (entry.Value[i] / ((float)entry.Value[i] + (float)entry.Value[j]) * 100).ToString() + "%" : "0%" });
                }
              }
              else
                line.AddRange(new string[] { ((float)entry.Value[i] + (float)entry.Value[0]) != 0 ?
                    (entry.Value[i] / ((float)entry.Value[i] + (float)entry.Value[0]) * 100).ToString() + "%" : "0%" });
            }
            for ( int i = 0; i < entry.Value.Length; i++ )
            {
              // The code's per-rule-combination counts are summed into its chapter slot by slot; a
              // combination new to the chapter starts a three-slot array holding only this slot's
              // count.
              foreach ( KeyValuePair<string, int[]> codes in dict2[entry.Key].ToList())
              {
                if ( chapterUCOD[root].ContainsKey(codes.Key) )
                {
                  chapterUCOD[root][codes.Key][i] += codes.Value[i];
                }
                else
                {
                  chapterUCOD[root][codes.Key] = new int[3];
                  chapterUCOD[root][codes.Key][i] = codes.Value[i];
                }
              }

              line.AddRange(new string[] { string.Join(",",
                dict2[entry.Key].ToList().OrderByDescending(y => y.Value[i]).ToList()
                  .Where(y => y.Value[i] > 0).Select(y => y.Key + ":" + y.Value[i].ToString())) });
            }
            // Starting at 1 means slot 0 of dict3 is neither written nor added to the chapter
            // maps.
            for ( int i = 1; i < entry.Value.Length; i++ )
            {
              foreach ( KeyValuePair<string, int[]> codes in dict3[entry.Key].ToList() )
              {
                // Each associated code is resolved to its own root chapter, and existing entries
                // for that root under this code's chapter gain the count in slot i.
                IConcept associatedConcept = _classification.GetConcept(engineSupport, codes.Key, removeFromConcept);
                IConcept rootUcod = associatedConcept.Roots().Count() > 0 ? associatedConcept.Roots().First() : associatedConcept;
                if ( chapterUCODAssociated[root].ContainsKey(rootUcod) )
                {
                  chapterUCODAssociated[root][rootUcod][i] += codes.Value[i];
                }
                else
                {
                  chapterUCODAssociated[root][rootUcod] = new int[] { 0, codes.Value[i], 0 };
                }
              }

              line.AddRange(new string[] { string.Join(",",
                dict3[entry.Key].ToList().OrderByDescending(y => y.Value[i]).ToList()
                  .Where(y => y.Value[i] > 0).Select(y => y.Key + ":" + y.Value[i].ToString())) });
            }
            streamWriter.WriteLine(string.Join(";", line));
          }
        }
      }

      // Values come only from the chapter maps filled by the loop above, which must finish first;
      // rows are ordered by the chapter's good count.
      using ( FileStream fileStream = File.Open(Path.Combine(path, "Chapter_" + fileName), FileMode.Create) )
      {
        using ( StreamWriter streamWriter = new StreamWriter(fileStream) )
        {
          List<KeyValuePair<IConcept, int[]>> list = chapterSum.ToList();
          streamWriter.WriteLine(headerChapter);
          foreach ( KeyValuePair<IConcept, int[]> entry in list.OrderByDescending(x => x.Value[0]).ToList() )
          {
            List<string> line = new List<string> { entry.Key.ConceptID };
            for ( int i = 0; i < entry.Value.Length; i++ )
            {
              line.AddRange(new string[] { entry.Value[i].ToString() });
              if ( i == 0 )
              {
                for ( int j = 1; j < entry.Value.Length; j++ )
                {
                  line.AddRange(new string[] { ((float)entry.Value[i] + (float)entry.Value[j]) != 0 ?
                    (entry.Value[i] / ((float)entry.Value[i] + (float)entry.Value[j]) * 100).ToString() + "%" : "0%" });
                }
              }
              else
                line.AddRange(new string[] { ((float)entry.Value[i] + (float)entry.Value[0]) != 0 ?
                    (entry.Value[i] / ((float)entry.Value[i] + (float)entry.Value[0]) * 100).ToString() + "%" : "0%" });
            }
            for ( int i = 0; i < entry.Value.Length; i++ )
            {
              line.AddRange(new string[] { string.Join(",",
                chapterUCOD[entry.Key].ToList().OrderByDescending(y => y.Value[i]).ToList()
                  .Where(y => y.Value[i] > 0).Select(y => y.Key + ":" + y.Value[i].ToString())) });
            }
            for ( int i = 1; i < entry.Value.Length; i++ )
            {
              // Associated chapters are printed by their ConceptID.
              line.AddRange(new string[] { string.Join(",",
                chapterUCODAssociated[entry.Key].ToList().OrderByDescending(y => y.Value[i]).ToList()
                  .Where(y => y.Value[i] > 0).Select(y => y.Key.ConceptID + ":" + y.Value[i].ToString())) });
            }
            streamWriter.WriteLine(string.Join(";", line));
          }
        }
      }
    }
    #endregion Statistics Logger to CSV
  }
}
