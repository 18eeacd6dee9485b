// Stand-in for the ontology library (OCT): the description of a data file a program fetches (name and address).
namespace OCT.ICD11.DownloadHelper.AzureBlobStorageAccess
{
    public class AssetInfo
    {
        /// <summary>Local file name.</summary>
        public string Name { get; set; }

        /// <summary>Where the file would come from.</summary>
        public string Url { get; set; }

        public override string ToString() => Name;
    }
}
