// Stand-in for the ontology library (OCT): ICD-10 read from its ClaML file.
using OCT.Base;

namespace OCT.ClaML.ICD10
{
    /// <summary>ICD-10 (major version "10") read from a ClaML file; concept ids are the codes, e.g. "I21.9".</summary>
    public class ICD10Classification : ClaMLClassification
    {
        /// <param name="version">e.g. "2019".</param>
        /// <param name="path">The ClaML file.</param>
        /// <param name="languageCode">Language of labels without xml:lang when the file names none.</param>
        /// <param name="languageResource">Not used by this reader.</param>
        /// <param name="flag1">Not used by this reader.</param>
        /// <param name="flag2">Not used by this reader.</param>
        /// <param name="flag3">Not used by this reader.</param>
        public ICD10Classification(string version, string path, string languageCode, ILanguageResource languageResource, bool flag1, bool flag2, bool flag3)
            : base(path, "icd10", "ICD-10", "10", version, Language.GetLanguage(languageCode) ?? Language.EN)
        {
        }
    }
}
