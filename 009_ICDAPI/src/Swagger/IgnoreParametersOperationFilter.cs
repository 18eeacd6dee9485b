/*
 * A Swashbuckle operation filter that removes the includePostcoordination parameter from each
 * documented operation.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ICDAPI.Swagger;

public class IgnoreParametersOperationFilter : IOperationFilter
{
    private static string[] _toBeIgnored = new string[]
    {
        "includePostcoordination"
    };
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        context.ApiDescription.ParameterDescriptions.ToList().ForEach((param) =>
        {
            // The lookup repeats once per parameter description and removes at most one match each
            // time; SingleOrDefault throws if two parameters share an ignored name.
            var p = operation.Parameters.SingleOrDefault(p => _toBeIgnored.Contains(p.Name));
            if (p != null)
            {
                operation.Parameters.Remove(p);
            }
        });
    }
}
