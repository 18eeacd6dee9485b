// Stand-in for CommunityToolkit.Maui.Storage's folder picker. There is no folder dialog here: the
// picker answers with the folder that its Source names (the host sets Source from a setting). A
// file path stands for the folder that holds it; no path, or one that does not exist, is a cancel.
namespace CommunityToolkit.Maui.Storage;

public static class FolderPicker
{
    /// <summary>Gives the path the user chose; set by the program's host.</summary>
    public static Func<string?> Source { get; set; } = () => null;

    public static Task<FolderPickerResult> PickAsync(string initialPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var path = Source();
        if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            path = Path.GetDirectoryName(Path.GetFullPath(path));
        }
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            return Task.FromResult(new FolderPickerResult(null));
        }
        var full = Path.GetFullPath(path);
        return Task.FromResult(new FolderPickerResult(new Folder(full)));
    }
}

public record FolderPickerResult(Folder? Folder);

public record Folder(string Path);
