using System;
using System.Threading;
using Xunit;

// The simulated USB bus is static: device tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Devices.Tests
{
    internal static class Wait
    {
        /// <summary>Waits up to <paramref name="ms"/> for <paramref name="condition"/>; returns whether it held.</summary>
        public static bool Until(Func<bool> condition, int ms = 5000)
        {
            return SpinWait.SpinUntil(condition, ms);
        }
    }
}
