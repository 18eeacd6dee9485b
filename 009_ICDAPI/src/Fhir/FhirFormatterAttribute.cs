/*
 * A result filter that makes object results use a fixed set of output formatters instead of the
 * globally configured ones.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace ICDAPI.Fhir
{
    public class FhirFormatterAttribute : ResultFilterAttribute
    {
        FormatterCollection<IOutputFormatter> _fhirOutputFormatters;
        public FhirFormatterAttribute(FormatterCollection<IOutputFormatter> fhirOutputFormatters
            )
        {
            _fhirOutputFormatters = fhirOutputFormatters;
        }

        public void OnResultExecuted(ResultExecutedContext context)
        {

        }

        public override void OnResultExecuting(ResultExecutingContext context)
        {
            if (context.Result is Microsoft.AspNetCore.Mvc.ObjectResult result)
            {
                // The formatter collection is replaced, not extended. Results that are not
                // ObjectResult keep their normal formatting.
                result.Formatters = _fhirOutputFormatters; ;

            }
        }
    }
}
