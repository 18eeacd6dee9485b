using AnalyticsCore;
using ICDAPI.Searching;
using ICDAPI.Swagger;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OpenApi.Models;

namespace ICDAPI
{
    /// <summary>
    /// The services and middleware of the web service: the loaded ontologies (ServiceConfig) and
    /// their search indexes, the request-scoped API version and serializer, analytics, the route
    /// constraints of the coding-tool routes, MVC with views and caching profiles, and Swagger.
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
            var serviceConfig = new ServiceConfig(Environment.ContentRootPath, Environment.EnvironmentName, Configuration);
            services.AddSingleton(serviceConfig);
            var indexAccessor = new NewIndexAccessor(serviceConfig);
            indexAccessor.Initialize();
            services.AddSingleton(indexAccessor);
            services.AddScoped<APIVersion>();
            services.AddScoped<ICDServiceSerializer>();
            services.AddHttpContextAccessor();

            if (Configuration.GetValue<bool>("saveAnalytics"))
            {
                Directory.CreateDirectory(Configuration.GetValue<string>("analyticsFolderName")!);
                services.AddSingleton<IAnalyticsProcessor, TextFileAnalyticsProcessor>();
            }
            else
            {
                services.AddSingleton<IAnalyticsProcessor, DummyAnalyticsProcessor>();
            }

            services.Configure<RouteOptions>(o =>
            {
                o.ConstraintMap["language"] = typeof(LanguageConstraint);
                o.ConstraintMap["minorversion"] = typeof(MinorVersionConstraint);
                o.ConstraintMap["residual"] = typeof(ResidualConstraint);
            });

            services.AddControllersWithViews(o =>
            {
                o.CacheProfiles.Add("DefaultCaching", new CacheProfile { Duration = 3600, VaryByHeader = "Accept-Language,API-Version,Accept" });
                o.CacheProfiles.Add("SearchCaching", new CacheProfile { Duration = 600, VaryByHeader = "Accept-Language,API-Version,Accept" });
            });

            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v2", new OpenApiInfo { Title = "ICD API", Version = "v2" });
                c.OperationFilter<HeaderOperationFilter>();
                c.OperationFilter<IgnoreParametersOperationFilter>();
            });
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseStaticFiles();
            app.UseRouting();
            app.UseSwagger();
            app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v2/swagger.json", "ICD API v2"));
            app.UseEndpoints(e => e.MapControllers());
        }
    }
}
