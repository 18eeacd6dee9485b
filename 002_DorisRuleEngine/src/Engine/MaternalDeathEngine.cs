/*
 * Applies the maternal-death steps of cause-of-death coding to one certificate after its
 * underlying cause (UC) has been computed. CheckRuleMaternalPostSteps first asks
 * IsPregnancyMentioned, then sends the UC to one or more of three panels depending on which named
 * sets contain it. Each panel chooses a time band from the UC's duration or, when that is empty,
 * from the certificate's TimeFromPregnancy value. It then adds a remark, adds a warning, or
 * replaces the UC with a condition taken from AddCodes. Every set check goes through
 * _setsNameMapping, which turns a set name into a numeric id looked up among the engine's loaded
 * sets. Every path writes to the same UCComputed object, appending to ReportShort, ReportFull,
 * Warnings or RuleId and adding a serialized markdown report.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Expressions.DurationNS;
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using System;
using System.Collections.Generic;
using System.Linq;
#nullable disable
namespace DorisRuleEngine.Engine
{
    /// <summary>
    /// Holds one certificate and the engine services. The constructor builds the set name map that
    /// every set check needs, so an instance is ready to use once constructed.
    /// </summary>
    public class MaternalDeathEngine
    {
        /// <summary>
        /// Supplies localized texts, code lookups (AddCodes), the loaded sets (SetsId) and the
        /// classification with its ontology date.
        /// </summary>
        private readonly EngineSupport _engineSupport;
        /// <summary>
        /// Used only to pass along to PerformActions.Select in MaternalPanel2.
        /// </summary>
        private ReasonerSupport _reasonerSupport;
        /// <summary>
        /// The certificate whose Part1, Part2, MaternalDeath and UCComputed are read and changed in
        /// place by the public methods.
        /// </summary>
        internal DeathCertificateDoris _certificate;
        /// <summary>
        /// Maps readable set names to numeric set ids. InitSetDictionaryMapping fills it once, and
        /// the set-test helpers read it with the indexer.
        /// </summary>
        private Dictionary<string, int> _setsNameMapping;

        /// <summary>
        /// The arguments are stored as given, and the name map is built here because any set lookup
        /// before it exists would fail.
        /// </summary>
        public MaternalDeathEngine(DeathCertificateDoris certificate, EngineSupport engineSupport, ReasonerSupport reasonerSupport)
        {
            _engineSupport = engineSupport;
            _reasonerSupport = reasonerSupport;
            _certificate = certificate;
            InitSetDictionaryMapping();
        }

        /// <summary>
        /// Entry point for the maternal step, which does nothing when IsPregnancyMentioned is
        /// false. The four checks are separate ifs, not else-ifs, and a panel may replace the UC. A
        /// later check therefore tests the UC an earlier panel produced. For example, if
        /// MaternalPanel1 replaces the UC with a code in the "TucIsJB61.1orJB62.1" set,
        /// MaternalPanel2 then also runs on that new UC.
        /// </summary>
        public void CheckRuleMaternalPostSteps()
        {
            if (IsPregnancyMentioned())
            {
                if (IsUcInSet("TucIsPregnancy"))
                {
                    MaternalPanel1();
                }
                if (IsUcInSet("TucIsCh22Ch23"))
                {
                    MaternalPanel3();
                }
                if (IsUcInSet("TucIsJB61.1orJB62.1"))
                {
                    MaternalPanel2(false);
                }
                if (IsUcInSet("TucIsOther"))
                {
                    // The UC goes through MaternalPanel2 with RecodeToJ enabled when there is no
                    // MaternalDeath record, or when PregnancyContribute is 1, 9 or has no value.
                    // Any other value, such as 2, sends it to MaternalPanel3 instead. Equality
                    // tests on a nullable value are false when it is empty, so the HasValue test
                    // is what catches the empty case.
                    if (_certificate.MaternalDeath == null || 
                        _certificate.MaternalDeath.PregnancyContribute == 1 || 
                        _certificate.MaternalDeath.PregnancyContribute == 9 || 
                        !_certificate.MaternalDeath.PregnancyContribute.HasValue)
                    {
                        MaternalPanel2(recodeToJ: true);
                        // Ends the method at once; no check follows, so this only closes the
                        // TucIsOther branch.
                        return;
                    }
                    MaternalPanel3();
                }
            }
        }

        /// <summary>
        /// The set ids are fixed numbers read through the dictionary indexer. A name missing from
        /// this map throws KeyNotFoundException when it is looked up. A name present here whose id
        /// is absent from SetsId simply tests false.
        /// </summary>
        private void InitSetDictionaryMapping()
        {
            _setsNameMapping = new Dictionary<string, int>();
            _setsNameMapping["PregnancyCondition"] = 551;
            _setsNameMapping["PregnancyMention"] = 1500;
            _setsNameMapping["TucIsPregnancy"] = 1509;
            _setsNameMapping["TucIsCh22Ch23"] = 1521;
            _setsNameMapping["TucIsJB61.1orJB62.1"] = 2349;
            _setsNameMapping["TucIsOther"] = 2343;
            _setsNameMapping["JA00 to JB4Z, JB60, JB6Y, 1C14"] = 1510;
            _setsNameMapping["JA00 to JB4Z, JB6Y, 1C14"] = 2357;
            _setsNameMapping["JB63, JB64"] = 1511;
            _setsNameMapping["JB60"] = 2356;
            _setsNameMapping["JB61"] = 1512;
            _setsNameMapping["JB63"] = 2351;
            _setsNameMapping["JB64"] = 2352;
            _setsNameMapping["JB62.0"] = 1513;
            _setsNameMapping["JB62.1"] = 2353;
            _setsNameMapping["JB62.Z"] = 2344;
            _setsNameMapping["Chapter 1 or other infections"] = 2672;
            _setsNameMapping["Outside ch1 and ch18"] = 1522;
            _setsNameMapping["Outside ch18 plus JB61.2"] = 2345;
            _setsNameMapping["Outside ch18 plus JB62.2"] = 2347;
            _setsNameMapping["Outside ch18"] = 2350;
            _setsNameMapping["MH14"] = 2204;
            // Assigning through the indexer replaces an existing value, so repeating a key with
            // the same id leaves the map as it was.
            _setsNameMapping["JB62.1"] = 2353;
        }

        /// <summary>
        /// Handles a UC in "TucIsPregnancy" across three time bands, where P42D is 42 days and P1Y
        /// is one year in ISO 8601. A 30-day duration falls in the first band, 100 days in the
        /// second and 400 days in the third. With no duration, a missing record or
        /// TimeFromPregnancy of null, 0, 1 or 9 selects the first band, 2 the second and 3 the
        /// third. Any other value, such as 4, reaches the final warning branch.
        /// </summary>
        public void MaternalPanel1()
        {
            string text = "";
            int codeMessage = 0;
            Condition targetPostcoord = null;
            // Captured before any change, so the markdown report keeps the code the UC had on
            // entry even after AddNewConditionAndSetUCOD swaps in a new UC.
            string originalUcCode = this._certificate.UCComputed.UC.GetFullCode();
            if ((!this._certificate.UCComputed.UC.Dur.IsEmpty() && this._certificate.UCComputed.UC.Dur.BeforeOrEqualDuration(new Duration("P42D"))) || (this._certificate.UCComputed.UC.Dur.IsEmpty() && (this._certificate.MaternalDeath == null || !this._certificate.MaternalDeath.TimeFromPregnancy.HasValue || this._certificate.MaternalDeath.TimeFromPregnancy == 0 || this._certificate.MaternalDeath.TimeFromPregnancy == 1 || this._certificate.MaternalDeath.TimeFromPregnancy == 9)))
            {
                // A UC in either of these sets fits the 42-day band and only gets a remark; the
                // two sets produce the same text.
                if (this.IsUcInSet("JA00 to JB4Z, JB60, JB6Y, 1C14"))
                {
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_Rem_WasPregnant42"), this._certificate.UCComputed.UC.GetFullCode());
                    this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(text);
                    this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else if (this.IsUcInSet("JB63, JB64"))
                {
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_Rem_WasPregnant42"), this._certificate.UCComputed.UC.GetFullCode());
                    this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(text);
                    this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else
                {
                    // Any other UC is reported as inconsistent. The text goes to Warnings and
                    // BER-DRS-28 to RuleId. codeMessage becomes 1, the same value used for warning
                    // messages elsewhere in this class.
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), this._certificate.UCComputed.UC.GetFullCode());
                    this._certificate.UCComputed.Warnings = this._certificate.UCComputed.Warnings.AddNextLine(text);
                    this._certificate.UCComputed.RuleId = this._certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");
                    codeMessage = 1;
                }
                // No target code is passed because this band never replaces the UC. If building or
                // serializing the report throws, the exception is caught and only the markdown
                // line is missing; the fields written above stay as they are.
                try
                {
                    MarkdownReport markdownReport = new MarkdownReport("M4", true, originalUcCode, "", null, null, null, codeMessage, text, "", null, null, "");
                    this._certificate.UCComputed.ReportMarkdown = this._certificate.UCComputed.ReportMarkdown.AddNextLine(markdownReport.Serialize());
                }
                catch (Exception ex)
                {
                }
            }
            else if ((!this._certificate.UCComputed.UC.Dur.IsEmpty() && this._certificate.UCComputed.UC.Dur.AfterDuration(new Duration("P42D")) && this._certificate.UCComputed.UC.Dur.BeforeDuration(new Duration("P1Y"))) || (this._certificate.UCComputed.UC.Dur.IsEmpty() && this._certificate.MaternalDeath != null && this._certificate.MaternalDeath.TimeFromPregnancy == 2))
            {
                // Keeps a reference to the UC object on entry. AddNewConditionAndSetUCOD later
                // points UC at a new object, and this reference is what the new UC is
                // postcoordinated with and what the message names as the earlier code.
                Condition previousUc = this._certificate.UCComputed.UC;
                // A UC already in "JB61" fits this band, so it is only remarked on.
                if (this.IsUcInSet("JB61"))
                {
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_Rem_WasPregnant43-1"), this._certificate.UCComputed.UC.GetFullCode());
                    this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(text);
                    this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else if (this.IsUcInSet("JA00 to JB4Z, JB60, JB6Y, 1C14") || this.IsUcInSet("JB63, JB64"))
                {
                    // The year of the ontology date picks the replacement. A year of 2023 or
                    // earlier uses the AddCodes entry "JB61", and later years use "JB61.0".
                    Condition newCond = (this._engineSupport.Classification.Ontology.Date.Year <= 2023 ? new Condition(this._engineSupport.AddCodes["JB61"], null) : new Condition(this._engineSupport.AddCodes["JB61.0"], null));
                    // The new condition is inserted just before the old UC in its field and
                    // becomes the UC. TryPostcoordinate then attempts to postcoordinate it with
                    // the previous UC, and targetPostcoord records the UC for the report.
                    this.AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(this._certificate.UCComputed.UC, previousUc, new List<string>());
                    targetPostcoord = this._certificate.UCComputed.UC;
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_Rec_WasPregnant43-1"), previousUc.GetCode(), this._certificate.UCComputed.UC.GetCode());
                    this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(text);
                    this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else
                {
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), this._certificate.UCComputed.UC.GetFullCode());
                    this._certificate.UCComputed.Warnings = this._certificate.UCComputed.Warnings.AddNextLine(text);
                    this._certificate.UCComputed.RuleId = this._certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");
                    codeMessage = 1;
                }
                try
                {
                    // targetPostcoord is set only in the recode branch, so the report shows an
                    // empty target when the UC was only remarked on or warned about.
                    MarkdownReport markdownReport = new MarkdownReport("M4", true, originalUcCode, targetPostcoord == null ? "" : targetPostcoord.GetFullCode(), null, null, null, codeMessage, text, "", null, null, "");
                    this._certificate.UCComputed.ReportMarkdown = this._certificate.UCComputed.ReportMarkdown.AddNextLine(markdownReport.Serialize());
                }
                catch (Exception ex)
                {
                }
            }
            else if ((!this._certificate.UCComputed.UC.Dur.IsEmpty() && this._certificate.UCComputed.UC.Dur.AfterOrEqualDuration(new Duration("P1Y"))) || (this._certificate.UCComputed.UC.Dur.IsEmpty() && this._certificate.MaternalDeath != null && this._certificate.MaternalDeath.TimeFromPregnancy == 3))
            {
                Condition previousUc = this._certificate.UCComputed.UC;
                // A UC in "JB62.0" or "JB62.Z" already fits the one-year-or-more band and only
                // gets a remark.
                if (this.IsUcInSet("JB62.0") || this.IsUcInSet("JB62.Z"))
                {
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_Rem_WasPregnant1"), this._certificate.UCComputed.UC.GetFullCode());
                    this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(text);
                    this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else if (this.IsUcInSet("JA00 to JB4Z, JB60, JB6Y, 1C14"))
                {
                    // The two recode branches in this band differ only in the replacement. A UC in
                    // the first set becomes "JB62.0", and a UC in "JB63, JB64" becomes "JB62.1".
                    Condition newCond = new Condition(this._engineSupport.AddCodes["JB62.0"], null);
                    this.AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(this._certificate.UCComputed.UC, previousUc, new List<string>());
                    targetPostcoord = this._certificate.UCComputed.UC;
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_Rec_WasPregnant43-1"), previousUc.GetCode(), this._certificate.UCComputed.UC.GetCode());
                    this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(text);
                    this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else if (this.IsUcInSet("JB63, JB64"))
                {
                    Condition newCond = new Condition(this._engineSupport.AddCodes["JB62.1"], null);
                    this.AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(this._certificate.UCComputed.UC, previousUc, new List<string>());
                    targetPostcoord = this._certificate.UCComputed.UC;
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_Rec_WasPregnant43-1"), previousUc.GetCode(), this._certificate.UCComputed.UC.GetCode());
                    this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(text);
                    this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else
                {
                    text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), this._certificate.UCComputed.UC.GetFullCode());
                    this._certificate.UCComputed.Warnings = this._certificate.UCComputed.Warnings.AddNextLine(text);
                    this._certificate.UCComputed.RuleId = this._certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");
                    codeMessage = 1;
                }
                try
                {
                    MarkdownReport markdownReport = new MarkdownReport("M4", true, originalUcCode, targetPostcoord == null ? "" : targetPostcoord.GetFullCode(), null, null, null, codeMessage, text, "", null, null, "");
                    this._certificate.UCComputed.ReportMarkdown = this._certificate.UCComputed.ReportMarkdown.AddNextLine(markdownReport.Serialize());
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // Reached in two cases: the duration is empty and MaternalDeath holds a
                // TimeFromPregnancy outside 0, 1, 2, 3 and 9, or a non-empty duration passes none
                // of the three comparisons. Here the rule id is also passed to the report, and
                // codeMessage is given directly as 1.
                text = string.Format(this._engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), this._certificate.UCComputed.UC.GetFullCode());
                this._certificate.UCComputed.Warnings = this._certificate.UCComputed.Warnings.AddNextLine(text);
                this._certificate.UCComputed.RuleId = this._certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");
                try
                {
                    MarkdownReport markdownReport = new MarkdownReport("M4", true, originalUcCode, "", null, null, null, 1, text, "", null, null, "BER-DRS-28");
                    this._certificate.UCComputed.ReportMarkdown = this._certificate.UCComputed.ReportMarkdown.AddNextLine(markdownReport.Serialize());
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Handles a UC in "TucIsJB61.1orJB62.1". With recodeToJ true, it also handles a
        /// "TucIsOther" UC whose pregnancy contribution is 1, 9 or unknown. It uses the same three
        /// time bands as MaternalPanel1. A UC whose set fits the band gets a remark, a UC in "JB61"
        /// or "JB62.1" outside its band gets BER-DRS-28, and other UCs are replaced from AddCodes
        /// and postcoordinated with an earlier condition. Unlike the other panels, it collects
        /// MessageStructure entries and passes codeMessage 0 on every path.
        /// </summary>
        public void MaternalPanel2(bool recodeToJ = false)
        {
            string text = "";
            List<MessageStructure> ruleMessages = new List<MessageStructure>();
            Condition targetPostcoord = null;
            // Read before the optional RecodeToJ, so the report shows the code the UC had on
            // entry.
            string originalUcCode = _certificate.UCComputed.UC.GetFullCode();
            // Built from the UC before RecodeToJ changes that object in place. The messages and
            // postcoordination below use it as the earlier condition.
            Condition cond = new Condition(_certificate.UCComputed.UC);
            
            // Recoding is skipped for a UC in "Chapter 1 or other infections" and for one already
            // in "PregnancyCondition". RecodeToJ changes the UC object itself and can throw
            // DorisInternalErrorException, which is not caught in this method.
            if (recodeToJ && !IsUcInSet("Chapter 1 or other infections") && !IsMaternalCondition(_certificate.UCComputed.UC))
                RecodeToJ(_certificate.UCComputed.UC);
            // RecodeToJ changes the concept but not Dur, so the band still comes from the original
            // duration. The set tests inside each band, however, see the recoded concept.
            if ((!_certificate.UCComputed.UC.Dur.IsEmpty() && _certificate.UCComputed.UC.Dur.BeforeOrEqualDuration(new Duration("P42D"))) || (_certificate.UCComputed.UC.Dur.IsEmpty() && (_certificate.MaternalDeath == null || !_certificate.MaternalDeath.TimeFromPregnancy.HasValue || _certificate.MaternalDeath.TimeFromPregnancy == 0 || _certificate.MaternalDeath.TimeFromPregnancy == 1 || _certificate.MaternalDeath.TimeFromPregnancy == 9)))
            {
                // A UC in "JB61" within 42 days does not fit the band and is warned about. When
                // recoding was requested, the warning also goes into ruleMessages, and text is
                // replaced by a note naming cond and the recoded UC.
                if (IsUcInSet("JB61"))
                {
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), _certificate.UCComputed.UC.GetFullCode());
                    _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(text);
                    _certificate.UCComputed.RuleId = _certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");

                    if (recodeToJ)
                    {
                        ruleMessages.Add(new MessageStructure(1, text, "BER-DRS-28"));
                        text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_RepInJChapterPregContrib"), cond.GetCode(), _certificate.UCComputed.UC.GetCode());
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    }
                }
                else if (IsUcInSet("JB62.1"))
                {
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), _certificate.UCComputed.UC.GetFullCode());
                    _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(text);
                    _certificate.UCComputed.RuleId = _certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");

                    if (recodeToJ)
                    {
                        ruleMessages.Add(new MessageStructure(1, text, "BER-DRS-28"));
                        text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_RepInJChapterPregContrib"), cond.GetCode(), _certificate.UCComputed.UC.GetCode());
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    }
                }
                else if (IsUcInSet("Chapter 1 or other infections"))
                {
                    // If any Part1 or Part2 condition is in "JB63", those conditions are labelled
                    // "newUCOD" in the map given to PerformActions.Select, together with the
                    // "UCOD" label and priority order. Otherwise a new "JB63.Z" condition from
                    // AddCodes becomes the UC. Either way, the resulting UC is then
                    // postcoordinated with cond.
                    if (AnyP1P2Set("JB63"))
                    {
                        // Every field and every condition appears as a key. Only conditions in
                        // "JB63" carry the label; the rest map to an empty set.
                        Dictionary<Field, Dictionary<Condition, HashSet<string>>> part_cond = InitFieldsWithCondition("JB63", "newUCOD");                       
                                              
                        // The UCComputed object itself is passed in, and the UC is read back from
                        // _certificate.UCComputed.UC right after.
                        PerformActions.Select(_engineSupport, _reasonerSupport, _certificate.Part1, _certificate.Part2, _certificate.UCComputed, "UCOD", "newUCOD", part_cond, MainSteps.SelectOrder.Priority, new RuleLogger());
                    }
                    else
                    {
                        Condition newCond = new Condition(_engineSupport.AddCodes["JB63.Z"], null);
                        AddNewConditionAndSetUCOD(newCond);
                    }
                    PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, cond, new List<string>());
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_DoNotHaveAComInJ42"), cond.GetCode(), _certificate.UCComputed.UC.GetCode());
                    targetPostcoord = _certificate.UCComputed.UC;
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else if (IsUcInSet("Outside ch1 and ch18"))
                {
                    // Same pattern using "JB64". The fallback code depends on the ontology year:
                    // "JB64.Z" for 2023 or earlier and "JB64.Y" after. It is added only when its
                    // Concept is not null.
                    if (AnyP1P2Set("JB64"))
                    {
                        Dictionary<Field, Dictionary<Condition, HashSet<string>>> part_cond = InitFieldsWithCondition("JB64", "newUCOD");
                        PerformActions.Select(_engineSupport, _reasonerSupport, _certificate.Part1, _certificate.Part2, _certificate.UCComputed, "UCOD", "newUCOD", part_cond, MainSteps.SelectOrder.Priority, new RuleLogger());
                    }
                    else
                    {
                        Condition newCond = (_engineSupport.Classification.Ontology.Date.Year <= 2023 ? new Condition(_engineSupport.AddCodes["JB64.Z"], null) : new Condition(_engineSupport.AddCodes["JB64.Y"], null));
                        if (newCond != null && newCond.Concept != null)
                        {
                            AddNewConditionAndSetUCOD(newCond);
                        }
                        
                    }
                    // Postcoordination and the message happen only if the UC now lies in "JB64".
                    // If neither the selection nor the fallback produced such a UC, text stays
                    // empty and no target code is reported.
                    if (IsUcInSet("JB64"))
                    {
                        PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, cond, new List<string>());
                        text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_DoNotHaveAComInJ42"), cond.GetCode(), _certificate.UCComputed.UC.GetCode());
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                        targetPostcoord = _certificate.UCComputed.UC;
                    }                   
                        
                }
                else
                {
                    // Any other UC in this band keeps its code. The message pairs cond with the
                    // UC, so with recodeToJ it names the codes before and after RecodeToJ.
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_RepInJChapterPregContrib"), cond.GetCode(), _certificate.UCComputed.UC.GetCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                }
            }
            else if ((!_certificate.UCComputed.UC.Dur.IsEmpty() && _certificate.UCComputed.UC.Dur.AfterDuration(new Duration("P42D")) && _certificate.UCComputed.UC.Dur.BeforeDuration(new Duration("P1Y"))) || (_certificate.UCComputed.UC.Dur.IsEmpty() && _certificate.MaternalDeath != null && _certificate.MaternalDeath.TimeFromPregnancy == 2))
            {
                // Middle band, over 42 days and under one year. A UC in "JB61" fits and is
                // remarked on, while one in "JB62.1" gets warning BER-DRS-28.
                if (IsUcInSet("JB61"))
                {
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rem_WasPregnant43-1"), _certificate.UCComputed.UC.GetFullCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else if (IsUcInSet("JB62.1"))
                {
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), _certificate.UCComputed.UC.GetFullCode());
                    _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(text);
                    _certificate.UCComputed.RuleId = _certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");
                }
                else if (IsUcInSet("PregnancyCondition") && !IsUcInSet("JB63, JB64"))
                {
                    Condition intermediateUc = new Condition(_certificate.UCComputed.UC);
                    Condition newCond = (_engineSupport.Classification.Ontology.Date.Year <= 2023 ? new Condition(_engineSupport.AddCodes["JB61"], null) : new Condition(_engineSupport.AddCodes["JB61.1"], null));
                    AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, intermediateUc, new List<string>());
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_RepInJChapter43-1"), _certificate.UCComputed.UC.GetCode(), cond.GetCode(), intermediateUc.GetCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    targetPostcoord = _certificate.UCComputed.UC;
                }
                else if (IsUcInSet("JB63, JB64"))
                {
                    Condition intermediateUc = new Condition(_certificate.UCComputed.UC);
                    Condition newCond = (_engineSupport.Classification.Ontology.Date.Year <= 2023 ? new Condition(_engineSupport.AddCodes["JB61"], null) : new Condition(_engineSupport.AddCodes["JB61.1"], null));
                    AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, intermediateUc, new List<string>());
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_RepInJChapter43-1"), _certificate.UCComputed.UC.GetCode(), cond.GetCode(), intermediateUc.GetCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    targetPostcoord = _certificate.UCComputed.UC;
                }
                else
                {
                    // A UC that is not a pregnancy condition is replaced the same way, but it is
                    // postcoordinated with cond directly and reported with the two-code message.
                    Condition newCond = (_engineSupport.Classification.Ontology.Date.Year <= 2023 ? new Condition(_engineSupport.AddCodes["JB61"], null) : new Condition(_engineSupport.AddCodes["JB61.1"], null));
                    AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, cond, new List<string>());
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_DoNotHaveAComInJ43-1"), cond.GetCode(), _certificate.UCComputed.UC.GetCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    targetPostcoord = _certificate.UCComputed.UC;
                }
            }
            else if (_certificate.UCComputed.UC.Dur.AfterOrEqualDuration(new Duration("P1Y")) || (_certificate.UCComputed.UC.Dur.IsEmpty() && _certificate.MaternalDeath != null && _certificate.MaternalDeath.TimeFromPregnancy == 3))
            {
                if (IsUcInSet("JB61"))
                {
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), _certificate.UCComputed.UC.GetFullCode());
                    _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(text);
                    _certificate.UCComputed.RuleId = _certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");
                }
                else if (IsUcInSet("JB62.1"))
                {
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rem_WasPregnant1"), _certificate.UCComputed.UC.GetFullCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                }
                else if (IsUcInSet("PregnancyCondition") && !IsUcInSet("JB63, JB64"))
                {
                    // As in the middle band, the UC being replaced is kept as intermediateUc. The
                    // new code is postcoordinated with the condition it directly replaces.
                    Condition intermediateUc = new Condition(_certificate.UCComputed.UC);
                    Condition newCond = new Condition(_engineSupport.AddCodes["JB62.0"], null);
                    AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, intermediateUc, new List<string>());
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_RepInJChapter1"), _certificate.UCComputed.UC.GetCode(), cond.GetCode(), intermediateUc.GetCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    targetPostcoord = _certificate.UCComputed.UC;
                }
                else if (IsUcInSet("JB63, JB64"))
                {
                    Condition intermediateUc = new Condition(_certificate.UCComputed.UC);
                    Condition newCond = new Condition(_engineSupport.AddCodes["JB62.1"], null);
                    AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, intermediateUc, new List<string>());
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_RepInJChapter1"), _certificate.UCComputed.UC.GetCode(), cond.GetCode(), intermediateUc.GetCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    targetPostcoord = _certificate.UCComputed.UC;
                }
                else
                {
                    // A UC that is not a pregnancy condition gets "JB62.1" and is postcoordinated
                    // with cond.
                    Condition newCond = new Condition(_engineSupport.AddCodes["JB62.1"], null);
                    AddNewConditionAndSetUCOD(newCond);
                    PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, cond, new List<string>());
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rec_DoNotHaveAComInJ1"), cond.GetCode(), _certificate.UCComputed.UC.GetCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    targetPostcoord = _certificate.UCComputed.UC;
                }
            }
            else
            {
                // Reached when no band matches, for example an empty duration with a MaternalDeath
                // TimeFromPregnancy of 4.
                text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_W_Consistency"), _certificate.UCComputed.UC.GetFullCode());
                _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(text);
                _certificate.UCComputed.RuleId = _certificate.UCComputed.RuleId.AddNextLine("BER-DRS-28");
            }
            // A single report is written after all branches, whatever path was taken. codeMessage
            // is 0 here, and the warnings gathered in ruleMessages are passed alongside the final
            // text.
            try
            {
                MarkdownReport markdownReport = new MarkdownReport("M4", true, originalUcCode, targetPostcoord == null ? "" : targetPostcoord.GetFullCode(), null, null, null, 0, text, "", null, ruleMessages, "");
                _certificate.UCComputed.ReportMarkdown = _certificate.UCComputed.ReportMarkdown.AddNextLine(markdownReport.Serialize());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Handles a UC in "TucIsCh22Ch23", and a "TucIsOther" UC whose MaternalDeath record has a
        /// pregnancy contribution other than 1 or 9. The UC code is never replaced here. Within 42
        /// days it is postcoordinated with the AddCodes condition "XT0S Pregnancy"; otherwise,
        /// including when the duration is empty, it only gets the "43-1" remark. For example, a
        /// 10-day duration leads to postcoordination, while 60 days or no duration leads to the
        /// remark.
        /// </summary>
        public void MaternalPanel3()
        {
            string text = "";
            Condition targetPostcoord = null;
            string originalUcCode = _certificate.UCComputed.UC.GetFullCode();
            if ((!_certificate.UCComputed.UC.Dur.IsEmpty()))
            {
                if (_certificate.UCComputed.UC.Dur.BeforeOrEqualDuration(new Duration("P42D")))
                {
                    // The UC is passed to TryPostcoordinate as the stem, so targetPostcoord refers
                    // to the UC after the attempt.
                    Condition pregnancy = new(_engineSupport.AddCodes["XT0S Pregnancy"], null);
                    PostcoordinationSet.TryPostcoordinate(_certificate.UCComputed.UC, pregnancy, new List<string>());
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rem_AddPostcoordination"), _certificate.UCComputed.UC.GetCode(), pregnancy.GetCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                    targetPostcoord = _certificate.UCComputed.UC;
                }
                else
                {
                    text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rem_WasPregnant43-1"), _certificate.UCComputed.UC.GetFullCode());
                    _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                    _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
                }
            }
            else
            {
                text = string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_Rem_WasPregnant43-1"), _certificate.UCComputed.UC.GetFullCode());
                _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(text);
                _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(text);
            }
            try
            {
                MarkdownReport markdownReport = new MarkdownReport("M4", true, originalUcCode, targetPostcoord == null ? "" : targetPostcoord.GetFullCode(), null, null, null, 0, text, "", null, null, "");
                _certificate.UCComputed.ReportMarkdown = _certificate.UCComputed.ReportMarkdown.AddNextLine(markdownReport.Serialize());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs only when the set mapped to "PregnancyMention" is loaded and the classification is
        /// ICD11. It walks each condition in every Part1 field and in Part2. Each one outside
        /// "PregnancyCondition" whose concept has "RelatedEntitiesInMaternalChapter" values is
        /// changed in place to the first listed entity, with its old postcoordination string placed
        /// after the new stem. Successes and failures go to Warnings and ruleMessages, and one
        /// markdown entry summarises the run.
        /// </summary>
        public void RecodeNonPregnancyConditions()
        {
            if (_engineSupport.SetsId.ContainsKey(_setsNameMapping["PregnancyMention"]) 
                && _engineSupport.Classification.GetClassification == Classification.ICD11)
            {
                List<MessageStructure> ruleMessages = new List<MessageStructure>();
                string pregnancyMessage = _engineSupport.GetText("RE_R_MS_M4_Ma_PregnancyMentioned");

                _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine(pregnancyMessage);
                _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine(pregnancyMessage);

                // Part2 is treated as one more field after the Part1 fields. Conditions are
                // modified, but no list gains or loses items, so the enumeration stays valid.
                foreach (var f in _certificate.Part1.Concat(new List<Field>() { _certificate.Part2 }))
                {
                    foreach (var c in f.Conditions)
                    {
                        if (!IsMaternalCondition(c))
                        {
                            var relatedEntities = c.Concept.GetPropertyValues("RelatedEntitiesInMaternalChapter");
                            // With several related entities, a BER-DRS-29 warning is added, but
                            // the first entity is still used below.
                            if (relatedEntities.Count() > 0)
                            {
                                if (relatedEntities.Count() > 1)
                                {
                                    _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_W_MultipleRecodeEntities"), c.GetCode()));
                                    _certificate.UCComputed.RuleId = _certificate.UCComputed.RuleId.AddNextLine("BER-DRS-29");
                                    ruleMessages.Add(new MessageStructure(1, string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_W_MultipleRecodeEntities"), c.GetCode()), "BER-DRS-29"));
                                }

                                List<string> parents = new List<string>();
                                // parents is passed in empty. Recoding continues only if it is
                                // still empty after GetCondition, so any entry GetCondition adds
                                // stops the recode of this condition.
                                Condition residual = _engineSupport.Classification.GetCondition(_engineSupport, relatedEntities.First().ConceptValueId, parents);
                                if(residual.Concept.Children.Count() > 0)     //Ensures we only use leaves
                                {
                                    residual = residual.GetResidualLeaf();
                                }

                                if (parents.Count <= 0)
                                {
                                    // The new code is the residual's code, a slash, then the old
                                    // condition's full postcoordination string: for residual code
                                    // R and old string S it is "R/S". The concept and
                                    // postcoordination code of c change only when CreateFromCode
                                    // reports no error.
                                    PostcoordinationCodeSetResult result 
                                        = PostcoordinationCodeSet.CreateFromCode(residual.Concept.TheOntology, residual.GetCode() + "/" + c.PostcoordinationCode.GetTheCodeString(true), true);
                                    if (!result.Error)
                                    {
                                        residual.PostcoordinationCode = result.PCCS;
                                        // On success, the warning and the rule message carry the
                                        // same text with an empty rule id.
                                        _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(string.Format("{0} has a related entities in maternal chapter and was recoded to {1}", c.PostcoordinationCode.GetTheCodeString(true), (residual.GetCode() + "/" + c.PostcoordinationCode.GetTheCodeString(true))));
                                        ruleMessages.Add(new MessageStructure(1, string.Format("{0} has a related entities in maternal chapter and was recoded to {1}", c.PostcoordinationCode.GetTheCodeString(true), (residual.GetCode() + "/" + c.PostcoordinationCode.GetTheCodeString(true))), ""));
                                        c.Concept = residual.Concept;
                                        c.PostcoordinationCode = residual.PostcoordinationCode;
                                    }
                                    else
                                    {
                                        // On failure, c stays as it was and only the message is
                                        // recorded.
                                        _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(string.Format("{0} has a related entities in maternal chapter, but it was not possible to create the entity {1}", c.PostcoordinationCode.GetTheCodeString(true), (residual.GetCode() + "/" + c.PostcoordinationCode.GetTheCodeString(true))));
                                        ruleMessages.Add(new MessageStructure(1, string.Format("{0} has a related entities in maternal chapter, but it was not possible to create the entity {1}", c.PostcoordinationCode.GetTheCodeString(true), (residual.GetCode() + "/" + c.PostcoordinationCode.GetTheCodeString(true))), ""));
                                    }
                                }
                            }

                        }

                    }
                }
                try
                {
                    // The original UC argument is the literal "{$OLD_UCOD}" token rather than a
                    // code, and no target code is given.
                    MarkdownReport markdownReport = new MarkdownReport("M4", true, "{$OLD_UCOD}", "", null, null, null, 0, pregnancyMessage, "", null, ruleMessages, "");
                    _certificate.UCComputed.ReportMarkdown = _certificate.UCComputed.ReportMarkdown.AddNextLine(markdownReport.Serialize());

                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Recodes one condition in place the same way RecodeNonPregnancyConditions does for each
        /// condition, but it adds no rule messages. A failed CreateFromCode throws
        /// DorisInternalErrorException instead of adding a warning. A concept with no
        /// "RelatedEntitiesInMaternalChapter" values, or a non-empty parents list after
        /// GetCondition, leaves c untouched.
        /// </summary>
        public void RecodeToJ(Condition c)
        {
            var relatedEntities = c.Concept.GetPropertyValues("RelatedEntitiesInMaternalChapter");
            if (relatedEntities.Count() > 0)
            {
                if (relatedEntities.Count() > 1)
                {
                    _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(string.Format(_engineSupport.GetText("RE_R_MS_M4_Ma_W_MultipleRecodeEntities"), c.GetCode()));
                    _certificate.UCComputed.RuleId = _certificate.UCComputed.RuleId.AddNextLine("BER-DRS-29");
                }

                List<string> parents = new List<string>();
                Condition residual = _engineSupport.Classification.GetCondition(_engineSupport, relatedEntities.First().ConceptValueId, parents);
                if (residual.Concept.Children.Count() > 0)     //Ensures we only use leaves
                {
                    residual = residual.GetResidualLeaf();
                }

                if (parents.Count <= 0)
                {
                    PostcoordinationCodeSetResult result 
                        = PostcoordinationCodeSet.CreateFromCode(residual.Concept.TheOntology, residual.GetCode() + "/" + c.PostcoordinationCode.GetTheCodeString(true), true);

                    if(!result.Error)
                    {
                        // The combined code is set on residual first and then copied with its
                        // concept onto c. c ends with the residual's concept and the "R/S" code.
                        residual.PostcoordinationCode = result.PCCS;

                        c.Concept = residual.Concept;
                        c.PostcoordinationCode = residual.PostcoordinationCode;
                    }
                    else
                    {
                        throw new DorisInternalErrorException(_engineSupport.GetText("RE_E_ComputationalError"));
                    }
                }
            }
        }
        /// <summary>
        /// True when the MaternalDeath record shows WasPregnant 1, PregnancyContribute 1, or
        /// TimeFromPregnancy 0, 1 or 2. Also true when any Part1 or Part2 condition is in
        /// "PregnancyCondition". TimeFromPregnancy 3 or 9 alone does not count: a record with only
        /// TimeFromPregnancy 3 and no pregnancy condition returns false, and
        /// CheckRuleMaternalPostSteps then does nothing.
        /// </summary>
        public bool IsPregnancyMentioned()
        {
            if ((_certificate.MaternalDeath != null && 
                (_certificate.MaternalDeath.WasPregnant == 1 || 
                _certificate.MaternalDeath.PregnancyContribute == 1 || 
                (_certificate.MaternalDeath.TimeFromPregnancy.HasValue && 
                (_certificate.MaternalDeath.TimeFromPregnancy == 0 || 
                _certificate.MaternalDeath.TimeFromPregnancy == 1 ||
                _certificate.MaternalDeath.TimeFromPregnancy == 2))))
                || 
                _certificate.Part1.Any(f => f.Conditions.Any(c => IsMaternalCondition(c))) || 
                _certificate.Part2.Conditions.Any(c => IsMaternalCondition(c))) 
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// False when no UC concept has been computed or the mapped set is not loaded. Because of
        /// short-circuiting, an unknown set name throws from the dictionary indexer only when a UC
        /// concept exists.
        /// </summary>
        public bool IsUcInSet(string set)
        {
            if (_certificate.HasUCConceptComputed() && _engineSupport.SetsId.ContainsKey(_setsNameMapping[set]) && Set.GetSetById(_engineSupport.SetsId, _setsNameMapping[set]).OptimizedContains(_certificate.UCComputed.UC))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test for any condition, without the UC check, so an unknown set name always throws
        /// here.
        /// </summary>
        public bool IsConditionInSet(Condition c, string set)
        {
            if (_engineSupport.SetsId.ContainsKey(_setsNameMapping[set]) && Set.GetSetById(_engineSupport.SetsId, _setsNameMapping[set]).OptimizedContains(c))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fixed to the "PregnancyCondition" set. If that set is not loaded, no condition counts as
        /// maternal, and RecodeNonPregnancyConditions then considers every condition for recoding.
        /// </summary>
        public bool IsMaternalCondition(Condition c)
        {
            if (_engineSupport.SetsId.ContainsKey(_setsNameMapping["PregnancyCondition"]) && Set.GetSetById(_engineSupport.SetsId, _setsNameMapping["PregnancyCondition"]).OptimizedContains(c))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// All returns true on empty sequences, so a certificate whose fields hold no conditions
        /// counts as all maternal.
        /// </summary>
        public bool AllP1P2Maternal()
        {
            if (_certificate.Part1.All(f => f.Conditions.All(c => IsMaternalCondition(c))) && _certificate.Part2.Conditions.All(c => IsMaternalCondition(c)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the same result as the condition half of IsPregnancyMentioned.
        /// </summary>
        public bool AnyP1P2Maternal()
        {
            if (_certificate.Part1.Any(f => f.Conditions.Any(c => IsMaternalCondition(c))) || _certificate.Part2.Conditions.Any(c => IsMaternalCondition(c)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// MaternalPanel2 uses this to decide between offering existing conditions to
        /// PerformActions.Select and adding a new fallback condition.
        /// </summary>
        public bool AnyP1P2Set(string set)
        {
            if (_certificate.Part1.Any(f => f.Conditions.Any(c => IsConditionInSet(c, set))) || _certificate.Part2.Conditions.Any(c => IsConditionInSet(c, set)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// AddNewCondition must run first, because it finds the insertion point by locating the
        /// current UC in the fields, and that is no longer possible once UC points at newCond. The
        /// code and linearization URI are then copied from the new concept onto the UC.
        /// </summary>
        public void AddNewConditionAndSetUCOD(Condition newCond)
        {
            AddNewCondition(newCond);
            _certificate.UCComputed.UC = newCond;
            _certificate.UCComputed.UC.Dur = newCond.Dur;
            _certificate.UCComputed.UC.Code = newCond.Concept.TheCode();
            _certificate.UCComputed.UC.LinearizationURI = newCond.Concept.ConceptID;
        }

        /// <summary>
        /// Inserts newCond directly before the current UC in the first field that contains it,
        /// found with the list's own equality; for a field [A, UC, B] the result is [A, newCond,
        /// UC, B]. When no UC has been computed or no field contains it, newCond goes into a new
        /// field appended to Part1.
        /// </summary>
        public void AddNewCondition(Condition newCond)
        {
            if (_certificate.HasUCComputed())
            {
                foreach (var f in _certificate.Part1.Concat(new List<Field>() { _certificate.Part2 }))
                {
                    var index = f.Conditions.IndexOf(_certificate.UCComputed.UC);
                    if (index != -1)
                    {
                        f.Conditions.Insert(index, newCond);
                        return;
                    }
                }
            }

            Field fieldNew = new Field();
            fieldNew.Conditions.Add(newCond);
            _certificate.Part1.Add(fieldNew);
        }

        /// <summary>
        /// Tries to postcoordinate stem with every condition in the named set, across every Part1
        /// field and Part2. The stem may receive several attempts, made in field order.
        /// </summary>
        public void AddPostcoordination(Condition stem, string set)
        {
            foreach (var f in _certificate.Part1.Concat(new List<Field>() { _certificate.Part2 }))
            {
                foreach (Condition condition in f.Conditions.Where(ci => IsConditionInSet(ci, set)))
                {
                    PostcoordinationSet.TryPostcoordinate(stem, condition, new List<string>());
                }
            }
        }

        /// <summary>
        /// Builds the label map handed to PerformActions.Select. Each field maps each of its
        /// conditions to a set holding label when the condition is in the named set, or to an empty
        /// set. ToDictionary throws ArgumentException if the same field, or the same condition
        /// within one field, appears twice as a key.
        /// </summary>
        public Dictionary<Field, Dictionary<Condition, HashSet<string>>> InitFieldsWithCondition(string @set, string label)
        {            
            IEnumerable<Field> fields = _certificate.Part1.Concat(new List<Field> {_certificate.Part2});
            
            var res = fields.ToDictionary(
                    p1 => p1,
                    p1 => p1.Conditions.ToDictionary(
                        c => c,
                        c => IsConditionInSet(c, set) ? new HashSet<string> {label} : new HashSet<string>())
            );

            return res;
        }
    }
}
