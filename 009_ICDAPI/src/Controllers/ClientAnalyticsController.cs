/*
 * Accepts client-side search analytics posted as JSON and hands them to the injected analytics
 * processor, doing nothing when that processor is the dummy implementation.
 */
using Microsoft.AspNetCore.Mvc;
using AnalyticsCore;

namespace ICDAPI.Controllers
{

    //For potential client side analytics.
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("analytics/[controller]")]
    [ApiController]
    public class ClientAnalyticsController : ControllerBase
    {

        IAnalyticsProcessor _analyticsProcessor;

        public ClientAnalyticsController(IAnalyticsProcessor analyticsProcessor)
        {
            _analyticsProcessor = analyticsProcessor;
            
        }

        [HttpPost]
        public async Task Post([FromBody] ICDAPISearchAnalyticsClientSide ca)
        {
            if(!(_analyticsProcessor is DummyAnalyticsProcessor))
            {
                // The processor's AsyncImplementation flag decides which entry point is called;
                // either way the action returns an empty success response once processing
                // finishes.
                if(_analyticsProcessor.AsyncImplementation)
                { 
                    await _analyticsProcessor.ProcessClientsideAnalyticsAsync(ca);
                }
                else
                {
                    _analyticsProcessor.ProcessClientsideAnalytics(ca);
                }
               
            }
        }
    }
}
