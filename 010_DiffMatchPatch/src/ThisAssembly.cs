/// <summary>
/// Build details held as const strings, so each use is copied into the using code at compile time.
/// The text after '+' in the informational version is the first ten characters of GitCommitId.
/// </summary>
internal static class ThisAssembly
{
    /// <summary>
    /// The assembly version.
    /// </summary>
    internal const string AssemblyVersion = "2.4.0.0";
    /// <summary>
    /// The assembly informational version.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.4.231+419395d3ae";
    /// <summary>
    /// The assembly file version.
    /// </summary>
    internal const string AssemblyFileVersion = "2.4.231.37697";
    /// <summary>
    /// The most recent Git commit id.
    /// </summary>
    internal const string GitCommitId = "419395d3ae1140cd9f269e4a872d10381f6b03e2";
    /// <summary>
    /// The assembly configuration.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The assembly title.
    /// </summary>
    internal const string AssemblyTitle = "DiffMatchPatch.NetStandard";
    /// <summary>
    /// The assembly name.
    /// </summary>
    internal const string AssemblyName = "DiffMatchPatch.NetStandard";
    /// <summary>
    /// The root namespace.
    /// </summary>
    internal const string RootNamespace = "DiffMatchPatch.NetStandard";
}
