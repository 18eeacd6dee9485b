// Stand-in for the ontology library's helpers (UtilityClasses): "downloads" served from local files only; nothing reaches the network.
using System.IO.Compression;

namespace UtilityClasses
{
    public static class HttpHelper
    {
        /// <summary>
        /// Makes the file available in the local folder without any network access: it is used when
        /// it is already there, else copied from the program's folder (files shipped with the
        /// program). A zip is then unpacked into the folder. A missing file is an error naming it.
        /// </summary>
        /// <returns>The local path of the file.</returns>
        public static Task<string> GetWebFileToLocalFolderAsync(string baseUrl, string localFolder, string fileName)
        {
            Directory.CreateDirectory(localFolder);
            var target = Path.Combine(localFolder, fileName);
            if (!File.Exists(target))
            {
                var shipped = Path.Combine(AppContext.BaseDirectory, fileName);
                if (!File.Exists(shipped))
                {
                    throw new FileNotFoundException(
                        $"'{fileName}' is not available locally (looked in {localFolder} and {AppContext.BaseDirectory}); it would come from {baseUrl}{fileName}, and nothing is downloaded.",
                        target);
                }

                File.Copy(shipped, target);
            }

            if (target.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                using var archive = ZipFile.OpenRead(target);
                archive.MyExtractToDirectory(localFolder, true);
            }

            return Task.FromResult(target);
        }
    }

    public static class ZipArchiveExtensions
    {
        /// <summary>Extracts every entry below the folder (entries that would land outside it are refused), overwriting when asked.</summary>
        public static void MyExtractToDirectory(this ZipArchive archive, string destinationFolder, bool overwrite)
        {
            archive.ExtractToDirectory(destinationFolder, overwrite);
        }
    }
}
