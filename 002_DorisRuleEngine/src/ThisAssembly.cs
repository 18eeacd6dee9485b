/// <summary>Provides version information about the build associated with this assembly.</summary>
[global::System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.7.115.8147")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly {
    /// <summary>
    /// The assembly name.
    /// </summary>
    internal const string AssemblyName = "DorisRuleEngine";

    /// <summary>
    /// The assembly title.
    /// </summary>
    internal const string AssemblyTitle = "DorisRuleEngine";

    /// <summary>
    /// The version number for the current build, not including prerelease tags or git hash.
    /// </summary>
    internal const string AssemblyVersion = "1.2.0.0";

    /// <summary>
    /// The file version for the current build.
    /// </summary>
    internal const string AssemblyFileVersion = "1.2.1.7617";

    /// <summary>
    /// The informational version for the current build, including the SemVer portion and the git hash.
    /// </summary>
    internal const string AssemblyInformationalVersion = "1.2.1+1dc1b78c7a";

    /// <summary>
    /// Whether the assembly is intended as a prerelease only.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// Whether we're building from a public branch/tag and the assembly is built only from fully committed code.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The full Git commit hash of the current build.
    /// </summary>
    internal const string GitCommitId = "1dc1b78c7a05cb64b61f33092d72f69f2c46a90b";

    /// <summary>
    /// The date of the git commit specified by <see cref="GitCommitId"/>.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639124604960000000L, global::System.DateTimeKind.Utc);

    /// <summary>
    /// The author date of the git commit specified by <see cref="GitCommitId"/>.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitAuthorDate = new global::System.DateTime(639124604960000000L, global::System.DateTimeKind.Utc);

    /// <summary>
    /// The root namespace that contains all version-stamped assemblies.
    /// </summary>
    internal const string RootNamespace = "DorisRuleEngine";

    /// <summary>
    /// The configuration.
    /// </summary>
    /// <remarks>
    /// Either Debug or Release.
    /// </remarks>
    internal const string AssemblyConfiguration = "Release";
}
