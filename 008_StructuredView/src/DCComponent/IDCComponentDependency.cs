/*
 * Declares the services a death-certificate component relies on: saving, translation, conversions
 * between codes, titles and URIs, two entity passes, and the current language code.
 */
using System.Threading.Tasks;
using DorisRuleEngine.DeathCertificate.Standard;

namespace DCComponent
{
    public interface IDCComponentDependency
    {
        Task OnSaving();
        string GetTranslation(string key, string languageCode);
        Task<string> GetTitleFromCode(string code);
        Task<string> GetCodeFromURI(string uri);
        Task<string> GetLinearizationURIFromCode(string code);
        /// <summary>
        /// Preprocess and Process return nothing, so any effect must come from changing the passed
        /// entity or other state.
        /// </summary>
        void Preprocess(DeathCertificateFlat entity);
        void Process(DeathCertificateFlat entity);
        string LanguageCode { get; }
    }
}
