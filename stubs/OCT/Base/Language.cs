// Stand-in for the ontology library (OCT): languages known to the classifications.
namespace OCT.Base
{
    /// <summary>
    /// A language of the classifications and the user interface. One instance per code, so
    /// instances compare by reference.
    /// </summary>
    public sealed class Language
    {
        private static readonly Dictionary<string, Language> _byCode = new(StringComparer.OrdinalIgnoreCase);

        public static readonly Language EN = Add("en", "English");
        internal static readonly Language AR = Add("ar", "العربية");
        internal static readonly Language CS = Add("cs", "Čeština");
        internal static readonly Language DE = Add("de", "Deutsch");
        internal static readonly Language ES = Add("es", "Español");
        internal static readonly Language FR = Add("fr", "Français");
        internal static readonly Language IT = Add("it", "Italiano");
        internal static readonly Language JA = Add("ja", "日本語");
        internal static readonly Language KO = Add("ko", "한국어");
        internal static readonly Language NL = Add("nl", "Nederlands");
        internal static readonly Language PT = Add("pt", "Português");
        internal static readonly Language RU = Add("ru", "Русский");
        internal static readonly Language SV = Add("sv", "Svenska");
        internal static readonly Language TR = Add("tr", "Türkçe");
        internal static readonly Language UZ = Add("uz", "Oʻzbekcha");
        internal static readonly Language ZH = Add("zh", "中文");

        private Language(string code, string name)
        {
            LanguageCode = code;
            LanguageName = name;
        }

        /// <summary>ISO 639-1 code, e.g. "en".</summary>
        public string LanguageCode { get; }

        /// <summary>The language's own name for itself.</summary>
        public string LanguageName { get; }

        /// <summary>Returns the language for a code (case-insensitive), or null for an unknown code.</summary>
        public static Language GetLanguage(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }

            return _byCode.TryGetValue(code.Trim(), out var l) ? l : null;
        }

        public override string ToString() => LanguageCode;

        private static Language Add(string code, string name)
        {
            var l = new Language(code, name);
            _byCode[code] = l;
            return l;
        }
    }
}
