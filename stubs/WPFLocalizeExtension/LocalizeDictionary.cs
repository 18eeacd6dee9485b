// Stand-in for WPFLocalizeExtension (not served by any registry): the current UI culture and the
// lookup of a key in the program's .resx resources. A key is "Assembly:Dictionary:Key",
// "Dictionary:Key" or "Key"; the assembly defaults to the entry assembly, and with no dictionary
// every resource set of the assembly is searched in turn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Extensions")]
[assembly: XmlnsPrefix("http://wpflocalizeextension.codeplex.com", "lex")]

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();
        private CultureInfo culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        /// <summary>Whether setting Culture also sets the current thread's culture and UI culture.</summary>
        public bool SetCurrentThreadCulture { get; set; }

        /// <summary>The culture texts are looked up in; setting it refreshes every {lex:Loc} target.</summary>
        public CultureInfo Culture
        {
            get => culture;
            set
            {
                culture = value ?? CultureInfo.InvariantCulture;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                CultureChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CultureChanged;

        /// <summary>The text of a key in the current culture, or null when no resource holds it.</summary>
        public object GetLocalizedObject(string key, CultureInfo culture = null)
        {
            string[] parts = key.Split(':');
            string name = parts[parts.Length - 1];
            string dictionary = parts.Length >= 2 ? parts[parts.Length - 2] : null;
            Assembly assembly = parts.Length >= 3 ? FindAssembly(parts[0]) : Assembly.GetEntryAssembly();
            if (assembly == null) return null;
            foreach (var manager in Managers(assembly, dictionary))
            {
                object value = manager.GetObject(name, culture ?? Culture);
                if (value != null) return value;
            }
            return null;
        }

        private static Assembly FindAssembly(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
            ?? Assembly.Load(new AssemblyName(name));

        private IEnumerable<ResourceManager> Managers(Assembly assembly, string dictionary)
        {
            const string suffix = ".resources";
            foreach (string resource in assembly.GetManifestResourceNames().Where(r => r.EndsWith(suffix)))
            {
                string baseName = resource.Substring(0, resource.Length - suffix.Length);
                if (dictionary != null && baseName != dictionary && !baseName.EndsWith("." + dictionary)) continue;
                string id = assembly.FullName + "|" + baseName;
                ResourceManager manager;
                lock (managers)
                {
                    if (!managers.TryGetValue(id, out manager))
                        managers[id] = manager = new ResourceManager(baseName, assembly);
                }
                yield return manager;
            }
        }
    }
}
