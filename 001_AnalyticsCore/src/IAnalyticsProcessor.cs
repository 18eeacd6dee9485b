using System.Threading.Tasks;

namespace AnalyticsCore
{
    /// <summary>
    /// Main analytics interface
    /// It provides you to process serverside analytical data of ICD-API
    /// And also provides clientside analytics (the information that comes from API caller like, What code is selected from search..)
    /// on ICD-API Search operations.
    /// </summary>
    public interface IAnalyticsProcessor
    {
        /// <summary>
        /// If Async methods will be used or not. If your implementation uses async methods
        /// you must implement them and turn this on.
        /// </summary>
        bool AsyncImplementation { get; }
        /// <summary>
        /// The async variants are used only when AsyncImplementation is true. Both shown
        /// implementations return false and throw from these methods.
        /// </summary>
        Task ProcessServersideAnalyticsAsync(ICDAPISearchAnalyticsServerSide serversideAnalytics);
        Task ProcessClientsideAnalyticsAsync(ICDAPISearchAnalyticsClientSide clientsideAnalytics);
        /// <summary>
        /// Synchronous path. Implementations in this set catch and log write errors rather than
        /// throw them.
        /// </summary>
        void ProcessServersideAnalytics(ICDAPISearchAnalyticsServerSide serversideAnalytics);
        void ProcessClientsideAnalytics(ICDAPISearchAnalyticsClientSide clientsideAnalytics);
    }


}
