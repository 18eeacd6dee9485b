/*
 * Checks that FastReplace swaps dictionary keys for their values in one scan.
 */
using System.Collections.Generic;
using Flier.Toolbox.Text;
using Xunit;

public class FastReplaceTests
{
    [Fact]
    public void ReplaceAllSubstitutesEveryKeyInOnePass()
    {
        var replace = new FastReplace(new Dictionary<string, string>
        {
            ["{@Name@}"] = "Ann",
            ["{@SYS@}"] = "{@Name@}",
            ["{@DIA@}"] = "80",
        });

        // Replacement text is not rescanned, so {@SYS@} yields a literal {@Name@}, and the
        // unterminated {@x stays unchanged.
        Assert.Equal("Ann: {@Name@}/80 {@x", replace.ReplaceAll("{@Name@}: {@SYS@}/{@DIA@} {@x"));
        Assert.Equal("no keys here", replace.ReplaceAll("no keys here"));
    }
}
