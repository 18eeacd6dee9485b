/*
 * Turns a death certificate's tabular rule report into two Mermaid diagram texts for a Blazor
 * view. When the TheDeathCertificateEntity parameter is assigned, its setter parses the reports
 * and builds both diagrams at once, using L to translate labels. L relies on DCComponentDependency
 * for the translation and the language code. Tab changes and diagram changes are only logged to
 * the browser console.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using JiebaNet.Segmenter.Common;
using DorisRuleEngine.DeathCertificate.Doris.Output.Visualization;
using DorisRuleEngine.Utils;
using System;
using DorisRuleEngine.DeathCertificate.Standard;

namespace StructuredView;
public partial class StructuredViews : ComponentBase
{
    private IJSObjectReference mermaidModule;

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Parameter]
    public required DCComponent.IDCComponentDependency DCComponentDependency { get; set; }

    private DeathCertificateFlat _theDeathCertificateEntity;
    [Parameter]
    public DeathCertificateFlat TheDeathCertificateEntity
    {
        get => _theDeathCertificateEntity;
        set
        {
            _theDeathCertificateEntity = value;
            try
            {
                // Diagrams are built only when a tabular report exists and neither ready-made
                // RuleFlow nor RuleProgression text is present; any other case resets all three
                // fields, so output from a previously assigned entity does not linger.
                if (_theDeathCertificateEntity.ExtraFields.IsNotNull() && 
                    _theDeathCertificateEntity.ExtraFields.ContainsKey("ReportTabular") && 
                    !_theDeathCertificateEntity.ExtraFields.ContainsKey("RuleFlow") && 
                    !_theDeathCertificateEntity.ExtraFields.ContainsKey("RuleProgression"))
                {
                    // The text is trimmed and split on newlines, and each line becomes one
                    // MarkdownReport.
                    _markdownReports = _theDeathCertificateEntity.ExtraFields["ReportTabular"].Trim().SplitCsvLine('\n').Select(r => MarkdownReport.Deserialize(r)).ToList();
                    MermaidStructureHandler msh = new(new MermaidStructureGeneratorFactory());
                    // One handler builds both diagrams from the same report list, with L passed as
                    // the label translator.
                    _reportRuleFlow = msh.GenerateStructure("RuleFlow", _markdownReports, t => L(t), true);
                    _reportRuleProgression = msh.GenerateStructure("RuleProgression", _markdownReports, t => L(t), true); ;
                }
                else
                {
                    _markdownReports = new();
                    _reportRuleFlow = string.Empty;
                    _reportRuleProgression = string.Empty;
                }

            }
            catch (Exception ex)
            {
                // Any failure in parsing or generation leaves no reports and empty diagrams
                // instead of letting the exception escape the parameter setter.
                _markdownReports = new();
                _reportRuleFlow = string.Empty;
                _reportRuleProgression = string.Empty;
            }
        }
    }

    [Parameter]
    public string ExternalDorisUCDExplanation { get; set; }
    [Parameter]
    public string ExternalDorisUCDErrors { get; set; }
    [Parameter]
    public string ExternalDorisUCDWarnings { get; set; }

    private List<MarkdownReport> _markdownReports = new();

    string? _reportRuleFlow = string.Empty;

    string? _reportRuleProgression = string.Empty;

    private void OnChange(int index)
    {
        // The call is not awaited, so the synchronous handler returns at once.
        JSRuntime.InvokeVoidAsync("console.log", $"Tab with index {index} was selected.");
    }

    private async Task ChangeDiagram()
    {
        await JSRuntime.InvokeVoidAsync("console.log", @"working");

    }

    private TabPosition tabPosition = TabPosition.Top;


    public string L(string text, string add = "")
    {   
        // For example, L("Cause", ": ") returns the translation of "Cause" for the current
        // language code, followed by ": ".
        return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add; 
    }
}
