/*
 * Holds what a coding-tool view needs: linearization name, release id, current language, API base
 * URL, and supported and prerelease language lists.
 */
using OCT.Base;

namespace ICDAPI.Models;

public class CodingToolViewModel
{
    public const string Beta = "beta";
    public const string Foundation = "foundation";
    public string LinearizationName { get; set; }
    
    public string ReleaseId { get; set; }
    
    public Language? TheLanguage { get; set; }
    public string? ApiBaseUrl { get; set; } = default!;
    public IEnumerable<Language> SupportedLanguages { get; set; } = default!;
    public IEnumerable<Language> PrereleaseLanguages { get; set; } = default!;

    private static String[] RTLLanguages = new string[] { "ar", "he" };
    
    /// <summary>
    /// Only the part before the first hyphen is compared, so "ar-EG" and "he" count as right to
    /// left.
    /// </summary>
    public static bool isRTL(Language language){
        return (RTLLanguages.Contains(language.LanguageCode.Split('-')[0]));
    }
}
