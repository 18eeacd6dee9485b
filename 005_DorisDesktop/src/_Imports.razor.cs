/*
 * Empty class; Execute holds no code and keeps no state.
 */
using Microsoft.AspNetCore.Components;

namespace DorisDesktop;

public class _Imports
{
    protected void Execute()
    {
    }
}
