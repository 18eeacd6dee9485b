using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ICDAPI.Filters
{
    /// <summary>
    /// Reads the API-Version header (e.g. "v2") into the request's scoped <see cref="APIVersion"/>.
    /// A missing header, or a version with no entry under "apiMinorVersions" in the settings, is
    /// answered with 400.
    /// </summary>
    public class CheckVersionAttribute : ActionFilterAttribute
    {
        public const string HeaderName = "API-Version";

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var services = context.HttpContext.RequestServices;
            string version = context.HttpContext.Request.Headers[HeaderName].ToString().Trim();
            var supported = services.GetRequiredService<IConfiguration>().GetSection("apiMinorVersions");
            if (version.Length < 2 || supported.GetValue<string>(version) == null)
            {
                context.Result = new BadRequestObjectResult($"Please provide a valid {HeaderName} header; supported values: {string.Join(", ", supported.GetChildren().Select(c => c.Key))}");
                return;
            }

            services.GetRequiredService<APIVersion>().TheVersionString = version;
        }
    }
}
