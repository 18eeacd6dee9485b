/*
 * A Swashbuckle operation filter that adds two required header parameters, API-Version and
 * Accept-Language, to every operation in the generated document.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ICDAPI.Swagger;

public class HeaderOperationFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // An operation with no parameter list first gets an empty one, so the Add calls below
        // always have a list to add to.
        if (operation.Parameters == null)
            operation.Parameters = new List<OpenApiParameter>();

        // Both headers are appended after any parameters the operation already declares, and both
        // are marked required.
        operation.Parameters.Add(
            new OpenApiParameter
            {
                Name = "API-Version",
                In = ParameterLocation.Header,
                Schema = new OpenApiSchema
                {
                    Type = "string"
                },
                Description = "Version of the API. Values are like v1,v2.\n For example, if you provide value v2, the API will respond in the format of the version 2 of the API",
                Required = true
            });

        
        operation.Parameters.Add(
            new OpenApiParameter
            {
                Name = "Accept-Language",
                In = ParameterLocation.Header,
                Schema = new OpenApiSchema
                {
                    Type = "string"
                },
                Description = "ICD-API is multi-lingual. By changing this header, you may make the API respond in different languages\n" +
                              "Languages will be available as the translations of ICD-11 completes. \n" +
                              "The values are language codes such as en, es, zh, etc.",
                Required = true
            });
    }
}
