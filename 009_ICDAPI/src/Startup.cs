/*
 * Sets up the web service's dependency-injection container and request pipeline. ConfigureServices
 * builds the ServiceConfig and its search index once at startup and registers them as singletons
 * beside per-request objects such as the APIVersion that CheckVersionAttribute fills in. It then
 * configures analytics, route constraints, MVC caching and the FHIR controller.
 * FhirControllerConvention and TerminologyModeFilter give the FHIR controller its own formatters
 * and its terminology metadata. Configure then orders static files, routing, Swagger and
 * controller endpoints.
 */
using System.Buffers;
using AnalyticsCore;
using Hl7.Fhir.NetCoreApi;
using Hl7.Fhir.Rest;
using Hl7.Fhir.WebApi;
using ICDAPI.Fhir;
using ICDAPI.Searching;
using ICDAPI.Swagger;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.OpenApi.Models;

namespace ICDAPI
{
    /// <summary>
    /// The services and middleware of the web service: the loaded ontologies (ServiceConfig) and
    /// their search indexes, the request-scoped API version and serializer, analytics, the route
    /// constraints of the coding-tool routes, MVC with views and caching profiles, the FHIR
    /// terminology endpoints (the controller of brianpos.Fhir.R4B.WebApi.AspNetCore on
    /// ICDAPIFhirService), and Swagger.
    /// </summary>
    public class Startup
    {
        public Startup(IConfiguration configuration, IWebHostEnvironment env)
        {
            Configuration = configuration;
            Environment = env;
        }

        public IConfiguration Configuration { get; }

        public IWebHostEnvironment Environment { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // The configuration and index are built here rather than by the container, so loading
            // and Initialize run during startup before any request. The same ServiceConfig
            // instance feeds the index accessor and is registered for everything else.
            var serviceConfig = new ServiceConfig(Environment.ContentRootPath, Environment.EnvironmentName, Configuration);
            services.AddSingleton(serviceConfig);
            var indexAccessor = new NewIndexAccessor(serviceConfig);
            indexAccessor.Initialize();
            services.AddSingleton(indexAccessor);
            // There is one APIVersion per request: CheckVersionAttribute writes TheVersionString
            // into this scoped instance, and anything else resolved in that request reads the same
            // value.
            services.AddScoped<APIVersion>();
            services.AddScoped<ICDServiceSerializer>();
            services.AddHttpContextAccessor();

            if (Configuration.GetValue<bool>("saveAnalytics"))
            {
                // If saveAnalytics is on but analyticsFolderName is missing, CreateDirectory
                // receives null and throws, so startup fails. A folder that already exists is not
                // an error.
                Directory.CreateDirectory(Configuration.GetValue<string>("analyticsFolderName")!);
                services.AddSingleton<IAnalyticsProcessor, TextFileAnalyticsProcessor>();
                if (!string.IsNullOrEmpty(Configuration.GetValue<string>("analyticsAzureBlobSASURI")))
                {
                    // The cloud pusher runs as a background hosted service only when a non-empty
                    // SAS URI is configured; otherwise analytics stay in the local text files.
                    services.AddHostedService<TextAnalyticsCloudPusher>();
                }
            }
            else
            {
                // With analytics off, a dummy processor is still registered, so
                // IAnalyticsProcessor always resolves.
                services.AddSingleton<IAnalyticsProcessor, DummyAnalyticsProcessor>();
            }

            services.Configure<RouteOptions>(o =>
            {
                // These names are the constraint keys that route templates use, as in
                // {name:language}.
                o.ConstraintMap["language"] = typeof(LanguageConstraint);
                o.ConstraintMap["minorversion"] = typeof(MinorVersionConstraint);
                o.ConstraintMap["residual"] = typeof(ResidualConstraint);
            });

            services.AddControllersWithViews(o =>
            {
                // Durations are in seconds: 3600 caches ordinary answers for one hour and 600
                // caches searches for ten minutes. Varying by API-Version and Accept-Language
                // keeps answers for different versions and languages in separate cache entries.
                o.CacheProfiles.Add("DefaultCaching", new CacheProfile { Duration = 3600, VaryByHeader = "Accept-Language,API-Version,Accept" });
                o.CacheProfiles.Add("SearchCaching", new CacheProfile { Duration = 600, VaryByHeader = "Accept-Language,API-Version,Accept" });
            });

            // The FHIR controller's setup replaces the output formatters with the FHIR ones and drops
            // the JSON input formatter; the service's own JSON answers and bodies need them back.
            // FHIR results get the FHIR formatters alone (FhirFormatterAttribute).
            services.AddSingleton<APICodeSystems>();
            services.AddSingleton<APIValueSets>();
            services.AddSingleton<ICDAPIFhirService>();
            // The factory hands out the already registered ICDAPIFhirService, so the interface and
            // the class resolve to one shared instance.
            services.AddSingleton<IFhirSystemServiceR4<IServiceProvider>>(s => s.GetRequiredService<ICDAPIFhirService>());
            services.UseFhirServerController(o =>
            {
                var fhirFormatters = new FormatterCollection<IOutputFormatter> { new XmlFhirOutputFormatter(), new JsonFhirOutputFormatter(ArrayPool<char>.Shared) };
                o.Conventions.Add(new FhirControllerConvention(fhirFormatters));
                var json = new JsonOptions();
                o.InputFormatters.Add(new SystemTextJsonInputFormatter(json, NullLogger<SystemTextJsonInputFormatter>.Instance));
                // MVC uses the first output formatter that can write a result. Putting the
                // no-content formatter first answers null results with 204, and the string
                // formatter writes plain strings before the JSON formatter sees them.
                o.OutputFormatters.Add(new HttpNoContentOutputFormatter());
                o.OutputFormatters.Add(new StringOutputFormatter());
                o.OutputFormatters.Add(new StreamOutputFormatter());
                o.OutputFormatters.Add(new SystemTextJsonOutputFormatter(json.JsonSerializerOptions));
            });

            services.AddSwaggerGen(c =>
            {
                // The document name "v2" must match the path segment of the swagger.json endpoint
                // registered in Configure.
                c.SwaggerDoc("v2", new OpenApiInfo { Title = "ICD API", Version = "v2" });
                c.OperationFilter<HeaderOperationFilter>();
                c.OperationFilter<IgnoreParametersOperationFilter>();
            });
        }

        public void Configure(IApplicationBuilder app)
        {
            // Static files are served before routing, so those requests never reach controllers.
            app.UseStaticFiles();
            app.UseRouting();
            app.UseSwagger();
            app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v2/swagger.json", "ICD API v2"));
            app.UseEndpoints(e => e.MapControllers());
        }

        /// <summary>Gives the FHIR controller the FHIR formatters and the terminology mode of metadata, and keeps it out of Swagger.</summary>
        private class FhirControllerConvention(FormatterCollection<IOutputFormatter> fhirFormatters) : IControllerModelConvention
        {
            public void Apply(ControllerModel controller)
            {
                // Only this exact controller type is changed; every other controller keeps the
                // service's JSON formatters and stays visible in Swagger.
                if (controller.ControllerType == typeof(FhirR4Controller))
                {
                    controller.Filters.Add(new FhirFormatterAttribute(fhirFormatters));
                    controller.Filters.Add(new TerminologyModeFilter());
                    controller.ApiExplorer.IsVisible = false;
                }
            }
        }

        /// <summary>metadata?mode=terminology answers with the TerminologyCapabilities of ICDAPIFhirService instead of the CapabilityStatement.</summary>
        private class TerminologyModeFilter : IAsyncActionFilter
        {
            public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
            {
                var request = context.HttpContext.Request;
                // Only this exact path and mode value take the terminology branch; every other
                // request continues to the normal action through next().
                if (request.Path == "/metadata" && request.Query["mode"] == "terminology")
                {
                    var services = context.HttpContext.RequestServices;
                    // The base URI is rebuilt from the request's scheme, host and path base with a
                    // trailing slash, so links stay correct behind a path base.
                    var inputs = new SystemModelBaseInputs<IServiceProvider>(new Uri($"{request.Scheme}://{request.Host}{request.PathBase}/"), services);
                    var capabilities = await services.GetRequiredService<ICDAPIFhirService>().GetTerminologyConformance(inputs, SummaryType.False);
                    capabilities!.ResourceBase = inputs.BaseUri;
                    // Setting Result and returning without calling next() skips the controller's
                    // own metadata action.
                    context.Result = new ObjectResult(capabilities);
                    return;
                }

                await next();
            }
        }
    }
}
