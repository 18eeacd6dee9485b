// Stand-in for CommunityToolkit.Maui.Storage's folder picker. There is no folder dialog here: the
// picker answers with the folder that its Source names (the host sets Source from a setting); no
// path, or one that does not exist, is a cancel.
namespace CommunityToolkit.Maui.Storage;

public static class FolderPicker
{
    /// <summary>Gives the folder the user chose; set by the program's host.</summary>
    public static Func<string?> Source { get; set; } = () => null;

    public static Task<FolderPickerResult> PickAsync(string initialPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var path = Source();
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            return Task.FromResult(new FolderPickerResult(null));
        }
        return Task.FromResult(new FolderPickerResult(new Folder(Path.GetFullPath(path))));
    }
}

public record FolderPickerResult(Folder? Folder);

public record Folder(string Path);
