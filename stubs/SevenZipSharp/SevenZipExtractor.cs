// Stand-in for SevenZipSharp (not served by any registry): lists and extracts the entries of a
// 7z archive. The reading is done by SharpCompress, so no native 7z.dll is loaded.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        /// <summary>Where the native 7z library lies; unused, as SharpCompress needs none.</summary>
        public static void SetLibraryPath(string libraryPath)
        {
        }
    }

    public struct ArchiveFileInfo
    {
        public string FileName { get; set; }
        public bool IsDirectory { get; set; }
    }

    public sealed class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly IArchive archive;

        public SevenZipExtractor(string archiveFullName)
        {
            archive = SevenZipArchive.OpenArchive(archiveFullName);
            ArchiveFileData = new ReadOnlyCollection<ArchiveFileInfo>(archive.Entries.Select(entry => new ArchiveFileInfo
            {
                FileName = entry.Key,
                IsDirectory = entry.IsDirectory
            }).ToList());
        }

        public ReadOnlyCollection<ArchiveFileInfo> ArchiveFileData { get; }

        /// <summary>Writes the entry named <paramref name="fileName"/> to the stream.</summary>
        public void ExtractFile(string fileName, Stream stream)
        {
            var entry = archive.Entries.FirstOrDefault(e => e.Key == fileName)
                ?? throw new ArgumentOutOfRangeException(nameof(fileName), fileName, "No such entry in the archive");
            using (var source = entry.OpenEntryStream()) source.CopyTo(stream);
        }

        public void Dispose() => archive.Dispose();
    }
}
