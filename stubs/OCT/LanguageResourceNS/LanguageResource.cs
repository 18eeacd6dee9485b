// Stand-in for the ontology library (OCT): user interface and message texts per language (LanguageResourceNS).
using OCT.Base;

namespace LanguageResourceNS
{
    /// <summary>
    /// Texts read from a UTF-8 file of lines "key&lt;TAB&gt;language&lt;TAB&gt;text" (e.g.
    /// languageResources.txt); "\n" and "\t" in a text stand for a line break and a tab, blank lines
    /// and lines starting with '#' are skipped. A text missing in a language falls back to English,
    /// and an unknown key comes back as the key itself.
    /// </summary>
    public class LanguageResource : ILanguageResource
    {
        private readonly Dictionary<string, Dictionary<string, string>> _texts = new(StringComparer.Ordinal);

        public LanguageResource(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Language resource file not found: " + fileName, fileName);
            }

            var lineNo = 0;
            foreach (var raw in File.ReadLines(fileName))
            {
                lineNo++;
                var line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }

                var cols = line.Split('\t', 3);
                if (cols.Length < 3)
                {
                    throw new OCTException($"{fileName}:{lineNo}: expected 'key<TAB>language<TAB>text'");
                }

                if (!_texts.TryGetValue(cols[0], out var byLang))
                {
                    _texts[cols[0]] = byLang = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }

                byLang[cols[1].Trim()] = cols[2].Replace("\\n", "\n").Replace("\\t", "\t");
            }
        }

        public string GetText(string key, Language language) => GetText(key, language?.LanguageCode);

        public string GetText(string key, string languageCode)
        {
            if (key == null || !_texts.TryGetValue(key, out var byLang))
            {
                return key;
            }

            if (languageCode != null && byLang.TryGetValue(languageCode, out var text))
            {
                return text;
            }

            return byLang.TryGetValue("en", out var en) ? en : byLang.Values.First();
        }
    }
}
