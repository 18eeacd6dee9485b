/*
 * No-op IAnalyticsProcessor: the synchronous methods discard each record, the async ones throw
 * NotSupportedException, and AsyncImplementation reports false so callers stay on the synchronous
 * path.
 */
using System;
using System.Threading.Tasks;

namespace AnalyticsCore
{
    public class DummyAnalyticsProcessor : IAnalyticsProcessor
    {
        public bool AsyncImplementation => false;

        public void ProcessClientsideAnalytics(ICDAPISearchAnalyticsClientSide clientsideAnalytics)
        {
        }

        public Task ProcessClientsideAnalyticsAsync(ICDAPISearchAnalyticsClientSide clientsideAnalytics)
        {
            // Not reached as long as callers respect AsyncImplementation being false.
            throw new NotSupportedException();
        }

        public void ProcessServersideAnalytics(ICDAPISearchAnalyticsServerSide serversideAnalytics)
        {
        }

        public Task ProcessServersideAnalyticsAsync(ICDAPISearchAnalyticsServerSide serversideAnalytics)
        {
            throw new NotSupportedException();
        }
    }
}
