/*
 * Exposes two GET endpoints that are kept out of API explorer listings. The refresh endpoint asks
 * the injected ServiceConfig to reload ICD-11 data and then renders the Message view. The other
 * endpoint returns the paths of the files in the folder named by the analyticsFolderName setting,
 * as plain text.
 */
using Hl7.FhirPath;
using Hl7.Fhir.Model;
using Microsoft.AspNetCore.Mvc;
using static Hl7.Fhir.Model.CapabilityStatement;

namespace ICDAPI.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    public class RefreshController : Controller
    {
        private ServiceConfig _serviceConfig;
        private Microsoft.Extensions.Configuration.IConfiguration _configuration;
        public RefreshController(ServiceConfig serviceConfig, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this._serviceConfig = serviceConfig;
            this._configuration = configuration;
        }
        [HttpGet("refresh")]       
        public ActionResult Refresh()
        {
            _serviceConfig.RefreshICD11();

            // The string is passed as the view's model, not as a layout name.
            return View("Message", "Refresh Completed");
        }
        [HttpGet("adisk")]
        public ActionResult adisk()
        {
            // Throws if the setting is absent or the folder is missing.
            var files = System.IO.Directory.EnumerateFiles(_configuration.GetValue<string>("analyticsFolderName"));
            // Each path goes on its own CRLF-separated line.
            return Content(string.Join("\r\n", files));
        }
    }
}
