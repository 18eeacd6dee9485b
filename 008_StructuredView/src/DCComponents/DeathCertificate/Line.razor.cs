/*
 * Code-behind for a Blazor component that edits the list of conditions for one certificate line.
 * Typed codes are looked up through DCComponentDependency for a title and linearization URI,
 * appended to the shared list, and reported through ConditionsChanged. An interval editor
 * (IntervalVal plus IntervalType) writes to the selected condition, or to every condition when
 * none is selected. ConditionSelected fills the fields from a condition, and IntervalChanged
 * writes them back before notifying.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Radzen;
using DCComponent;

namespace DCComponents.DeathCertificate;
public partial class Line
{
    /// <summary>
    /// Raw text of the code box; it is cleared only after a successful add, so a rejected code
    /// stays for correction.
    /// </summary>
    private string currentInput = string.Empty;
    public string? ErrorMessage { get; set; }


    [Parameter, EditorRequired]
    public required IDCComponentDependency DCComponentDependency { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public string? LineName { get; set; }

    [Parameter]
    public bool IsSaveDisabled { get; set; }

    private List<Condition>? _conditions;
    /// <summary>
    /// The setter raises ConditionsChanged only when the list reference changes, and it does not
    /// await the callback.
    /// </summary>
    [Parameter]
    public List<Condition>? Conditions
    {
        get => _conditions;
        set
        {
            if (_conditions != value)
            {
                _conditions = value;
                ConditionsChanged.InvokeAsync(_conditions);
            }
        }
    }

    [Parameter]
    public EventCallback<List<Condition>?> ConditionsChanged { get; set; }

    [Parameter]
    public string? Text { get; set; }

    [Parameter]
    public List<Condition>? ConditionsAuto { get; set; }

    [Parameter]
    public bool ShowProcessedData { get; set; }


    public void UpdateConditions()
    {
        ConditionsChanged.InvokeAsync(Conditions);
    }

    public Condition? CondSelected { get; set; }

    public int? IntervalVal { get; set; }
    public string? IntervalType { get; set; }

    /// <summary>
    /// The "null" key pairs with UpdateInterval, which treats an IntervalType of "null" as no unit
    /// and clears intervals.
    /// </summary>
    public Dictionary<string, string> durationList = new()
    {
        { "null"   , ""},
        { "Years"  , "DORIS_DC_IntervalTypeYears"},
        { "Months" , "DORIS_DC_IntervalTypeMonths"},
        { "Weeks"  , "DORIS_DC_IntervalTypeWeeks"},
        { "Days"   , "DORIS_DC_IntervalTypeDays"},
        { "Hours"  , "DORIS_DC_IntervalTypeHours"},
        { "Minutes", "DORIS_DC_IntervalTypeMinutes"},
        { "Seconds", "DORIS_DC_IntervalTypeSeconds"},
        { "Unknown", "DORIS_DC_General_Unknown"},
    };

    protected override void OnParametersSet()
    {
        // The fields are prefilled only when all intervals match and are non-null; otherwise they
        // keep their current values. The guard makes index 0 valid here.
        if (CheckIntervalsAreSame(_conditions))
        {
            IntervalVal = Utils.DurationFromStandardGetValue(_conditions[0].Interval);
            IntervalType = Utils.DurationFromStandardGetType(_conditions[0].Interval);
        }
    }

    /// <summary>
    /// Returns false for a null list, an empty list, or a null first interval; strings are compared
    /// by value, so ["2d","2d"] gives true.
    /// </summary>
    public bool CheckIntervalsAreSame(List<Condition> objects)
    {
        if (objects == null || !objects.Any() || objects.First().Interval == null)
            return false;

        return objects.All(x => x.Interval == objects.First().Interval);
    }


    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        // The error is cleared on every key press, not only on Enter.
        ErrorMessage = string.Empty;

        if (currentInput == string.Empty)
            return;

        if (e.Code == "Enter" || e.Code == "NumpadEnter")
            if (await AddConditionAsync())
                currentInput = string.Empty;
    }

    private async Task AddButton()
    {
        if (currentInput == string.Empty)
            return;

        if (await AddConditionAsync())
            currentInput = string.Empty;
    }

    public async Task<bool> AddConditionAsync()
    {
        // The code is trimmed and upper-cased, so " ab1 " is looked up as "AB1".
        Condition newCond = new()
        {
            Code = currentInput.Trim().ToUpper()
        };
        newCond.Text = await DCComponentDependency.GetTitleFromCode(newCond.Code);
        newCond.LinearizationURI = await DCComponentDependency.GetLinearizationURIFromCode(newCond.Code);

        // Both lookups must return non-empty text; otherwise the list is left untouched and false
        // is returned.
        if (string.IsNullOrEmpty(newCond.LinearizationURI) || string.IsNullOrEmpty(newCond.Text))
        {
            ErrorMessage = string.Format(L("DORIS_RE_E_ComputationalError"), newCond.Code);
            return false;
        }

        _conditions!.Add(newCond);
        // With no selection, passing null takes the toggle branch, which still clears the interval
        // fields when intervals differ.
        ConditionSelected(null);
        UpdateConditions();

        return true;
    }

    private void RemoveItem(Condition cond)
    {
        _conditions!.Remove(cond);

        // If the removed condition was selected, the selection is dropped so the interval fields
        // no longer point at it.
        if (CondSelected == cond)
            ConditionSelected(null);

        UpdateConditions();
    }

    public string L(string text, string add = "")
    {
        // The add suffix is appended after translation, not translated itself.
        return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
    }

    public void IntervalChanged()
    {
        // Conditions must be updated before the notification so that listeners see the new
        // intervals.
        UpdateInterval();
        UpdateConditions();
    }

    public bool AllSameInterval()
    {
        // Unlike CheckIntervalsAreSame, this returns true when all intervals are null.
        return Conditions.Any() && Conditions.All(c => c.Interval == Conditions.First().Interval);
    }

    public bool NotAllSameInterval()
    {
        return !AllSameInterval();
    }

    public void ConditionSelected(Condition? cond)
    {
        // Ignored while saving is disabled, or for a condition not in the list.
        if (IsSaveDisabled || (cond != null && !Conditions.Contains(cond)))
            return;

        // Clicking the selected condition deselects it; the fields are kept only if every
        // condition shares one interval.
        if (cond == CondSelected)
        {
            CondSelected = null;
            if (!Conditions.All(c => c.Interval == Conditions.First().Interval))
            {
                IntervalVal = null;
                IntervalType = null;
                return;
            }
        }
        else
        {
            CondSelected = cond;
            if (cond != null && cond.Interval != null && cond.Interval != "")
            {
                IntervalVal = Utils.DurationFromStandardGetValue(cond.Interval)!;
                IntervalType = Utils.DurationFromStandardGetType(cond.Interval);
                return;
            }

            IntervalVal = null;
            IntervalType = null;
        }
    }

    public void UpdateInterval()
    {
        if (CondSelected == null)
        {
            // A value counts when it is non-null and at least zero (so 0 is allowed) and its unit
            // is neither empty nor "null"; anything else clears the intervals.
            if (IntervalVal != null && IntervalVal >= 0 && IntervalType != null && IntervalType != "" && IntervalType != "null")
            {
                string value = Utils.DurationToStandard((int)IntervalVal!, IntervalType);
                foreach (Condition cond in Conditions)
                    cond.Interval = value;
            }
            else
            {
                foreach (Condition cond in Conditions)
                    cond.Interval = null;
            }
        }
        else
        {
            if (IntervalVal != null && IntervalVal >= 0 && IntervalType != null && IntervalType != "" && IntervalType != "null")
                CondSelected.Interval = Utils.DurationToStandard((int)IntervalVal!, IntervalType);
            else if (CondSelected != null)
                CondSelected.Interval = null;
        }
    }
}
