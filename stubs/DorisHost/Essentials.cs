// Stand-in for the platform side of MAUI Essentials, whose Preferences, FileSystem, AppInfo and
// FilePicker throw on plain net10.0. Register sets implementations over this machine's files
// through MAUI's own (internal) SetDefault/SetCurrent hooks: app data and cache in a folder of the
// host's own, preferences in a JSON file there, app package files beside the program. There is no
// file dialog: the file and folder pickers answer with the paths a host setting lists (see Pick).
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace DorisHost;

public static class Essentials
{
    private static Func<string?> pickSetting = () => null;
    private static int filePicks, folderPicks;

    /// <summary>
    /// Sets the Essentials implementations over <paramref name="folder"/> (created if missing).
    /// <paramref name="pickPaths"/> gives the pickers' paths, separated by the path list separator.
    /// </summary>
    public static void Register(string folder, Func<string?> pickPaths)
    {
        Directory.CreateDirectory(folder);
        pickSetting = pickPaths;
        Set(typeof(FileSystem), "SetCurrent", new HostFileSystem(folder));
        Set(typeof(Preferences), "SetDefault", new HostPreferences(Path.Combine(folder, "preferences.json")));
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        Set(typeof(FilePicker), "SetDefault", new HostFilePicker());
        FolderPicker.Source = NextFolder;
    }

    private static void Set(Type essential, string hook, object implementation) =>
        essential.GetMethod(hook, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

    /// <summary>
    /// The listed paths that exist. Each pick takes the next one in turn that fits, so a user lists
    /// the answers of a session in order, e.g. the file to import, then the export folder.
    /// </summary>
    private static List<string> Listed() =>
        (pickSetting() ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(Path.GetFullPath).Where(p => File.Exists(p) || Directory.Exists(p)).ToList();

    private static string? NextFolder()
    {
        var folders = Listed().Where(Directory.Exists).ToList();
        if (folders.Count == 0)
            folders = Listed().Select(p => Path.GetDirectoryName(p)!).Distinct().ToList();
        return folders.Count == 0 ? null : folders[folderPicks++ % folders.Count];
    }

    private static string? NextFile(ICollection<string> extensions)
    {
        var files = Listed().Where(p => File.Exists(p) && (extensions.Count == 0 || extensions.Contains(Path.GetExtension(p).TrimStart('.').ToLowerInvariant()))).ToList();
        return files.Count == 0 ? null : files[filePicks++ % files.Count];
    }

    private class HostFilePicker : IFilePicker
    {
        public Task<FileResult?> PickAsync(PickOptions? options = null)
        {
            var path = NextFile(Extensions(options?.FileTypes));
            return Task.FromResult(path == null ? null : new FileResult(path));
        }

        public async Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
            (await PickAsync(options)) is { } file ? [file] : null;

        // The requested types by platform (".csv" for Windows, "csv" for Mac); the platform here is
        // none of them. Read without reflection, which would run the type's static constructor,
        // which throws on plain net10.0.
        private static HashSet<string> Extensions(FilePickerFileType? types) =>
            types == null ? [] : FileTypes(types).SelectMany(p => p.Value).Select(e => e.TrimStart('.').ToLowerInvariant()).ToHashSet();

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "fileTypes")]
        private static extern ref IDictionary<Microsoft.Maui.Devices.DevicePlatform, IEnumerable<string>> FileTypes(FilePickerFileType types);
    }

    private class HostFileSystem(string folder) : IFileSystem
    {
        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(folder, "Cache")).FullName;
        public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(folder, "AppData")).FullName;

        // The app package is the program's own folder.
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    private class HostPreferences(string file) : IPreferences
    {
        private readonly object sync = new();

        private Dictionary<string, Dictionary<string, JsonElement>> Load() =>
            File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(file)) ?? [] : [];

        private void Change(Action<Dictionary<string, Dictionary<string, JsonElement>>> change)
        {
            lock (sync)
            {
                var all = Load();
                change(all);
                File.WriteAllText(file, JsonSerializer.Serialize(all));
            }
        }

        public bool ContainsKey(string key, string? sharedName = null)
        {
            lock (sync) return Load().TryGetValue(sharedName ?? "", out var shared) && shared.ContainsKey(key);
        }

        public void Remove(string key, string? sharedName = null) => Change(all => { if (all.TryGetValue(sharedName ?? "", out var shared)) shared.Remove(key); });

        public void Clear(string? sharedName = null) => Change(all => all.Remove(sharedName ?? ""));

        public void Set<T>(string key, T value, string? sharedName = null) => Change(all =>
        {
            if (!all.TryGetValue(sharedName ?? "", out var shared))
                all[sharedName ?? ""] = shared = [];
            shared[key] = JsonSerializer.SerializeToElement(value);
        });

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            lock (sync)
                return Load().TryGetValue(sharedName ?? "", out var shared) && shared.TryGetValue(key, out var value)
                    ? value.Deserialize<T>() ?? defaultValue
                    : defaultValue;
        }
    }

    /// <summary>
    /// The desktop program's name and version, from its assembly.
    /// </summary>
    private class HostAppInfo : IAppInfo
    {
        private static readonly AssemblyName Program = typeof(DorisDesktop.MauiProgram).Assembly.GetName();

        public string PackageName => Program.Name!;
        public string Name => Program.Name!;
        public string VersionString => Version.ToString();
        public Version Version => Program.Version!;
        public string BuildString => Version.Build.ToString();
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }
}
