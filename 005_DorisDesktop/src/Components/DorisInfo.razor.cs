/*
 * Translates display text for a Razor component into the language its parent passes in, using the
 * injected config's language resource.
 */
using DorisConfig;
using Microsoft.AspNetCore.Components;
using OCT.Base;

namespace DorisDesktop.Components;

public partial class DorisInfo
{  
    [Parameter]
    public Language TheLanguage
    {
        get;
        set;
    }

    /// <summary>
    /// Reads TheLanguage at call time, so text follows the current parameter value.
    /// </summary>
    public string L(string text)
    {
        return TheDorisConfig.TheLanguageResource.GetText(text, TheLanguage);
    }

    [Inject]
    private IDorisConfig TheDorisConfig
    {
        get;
        set;
    }

}
