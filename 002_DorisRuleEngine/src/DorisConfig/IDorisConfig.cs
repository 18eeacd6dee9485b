/*
 * Declares the configuration contract for the engine. It covers the DORIS and ICD version strings
 * and flags for general and language initialization. It also exposes the in-memory MMS
 * linearization with its index, the text-to-code converter, and the DORIS and CodEdit engines. The
 * current language and its resources, the lists of supported languages and versions, a default
 * dataset folder and a switch for free postcoordination matching complete the contract.
 */
using DorisRuleEngine;
using DorisRuleEngine.CodEditEngine;
using OCT.Base;
using OCT.InMemory;
using OCT.NewIndex;
using System.Net.Http;
using DorisRuleEngine.TextToCode;

namespace DorisConfig
{
    public interface IDorisConfig
    {
        public string DORISVersion { get; set; }
        public string ICDVersion { get; set; }
        public bool Initialized { get;  }
        public bool LanguageInitialized { get; }

        public InMemoryLinearization MMS { get; }
        public SingleIndex MmsIndex { get; }
        public TextToCodeConverter TextToCodeConverter { get; }
        public DorisEngine TheDorisEngine { get; }
        public CodEditEngine TheCodEditEngine { get; }

        public Language TheLanguage { get; set; }
        public ILanguageResource TheLanguageResource { get; }

        public void ChangeLanguage(Language language);

        public void ChangeICDVersion(string version);
        /// <summary>
        /// Returns a Task, so callers can await the refresh.
        /// </summary>
        public Task RefreshLanguageResources();

        public bool IsSupportedICDLanguage { get; }
        public bool IsSupportedUILanguage { get; }

        public IEnumerable<Language> SupportedICDLanguages { get; }
        public IEnumerable<Language> SupportedUILanguages { get; }
        public IEnumerable<Language> SupportedPrereleaseICDLanguages { get; }
        /// <summary>
        /// Unlike SupportedICDLanguages, this member takes an ICD version string as its argument.
        /// </summary>
        public IEnumerable<Language> SupportedICDLanguagesByVersion(string version);

        public IEnumerable<string> SupportedICDVersions { get; }
        public string DefaultDatasetFolder { get; set; }
        public bool UseFreePostcoordinationMatch { get; set; }

        /// <summary>
        /// These three events let callers react when initialization starts, when it finishes and
        /// when the language is initialized.
        /// </summary>
        public event EventHandler OnInitializing;
        public event EventHandler OnInitialized;
        public event EventHandler OnLanguageInitialized;
    }
}
