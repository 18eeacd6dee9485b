/*
 * Bundles a postcoordination code set with a language and two boolean options that travel with it.
 */
using OCT.PostCoordination;

namespace ICDAPI.Models;

public class PostcoordinationCodeSetWithLanguage
{
    public PostcoordinationCodeSet PCCS { get; set; }
    public OCT.Base.Language TheLanguage { get; set; } 
    public bool ConvertToTerminalCodes { get; set; }
    public bool SimplifiedMode { get; set; } 
}
