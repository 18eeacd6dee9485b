/*
 * Connects FHIR XML to ASP.NET Core MVC content negotiation. The input formatter makes sure the
 * request body is fully buffered and encoded as UTF-8, then parses it into a Resource; a parse
 * failure becomes a 400 error. The output formatter replaces the negotiated content type with one
 * derived from the result's type, then serializes either an OperationOutcome or any other Resource
 * to the response stream. Both formatters register every media type in
 * ContentType.XML_CONTENT_HEADERS, so MVC selects them for any of those types. For output, the
 * summary mode comes from a SummaryType annotation on the object and falls back to
 * SummaryType.False.
 */
using Hl7.Fhir.Rest;
using Hl7.Fhir.Model;
using Hl7.Fhir.Serialization;
using Hl7.Fhir.Utility;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using System;
using System.IO;
using System.Net;
using Hl7.Fhir.WebApi;
using System.Xml;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Features;

namespace Hl7.Fhir.WebApi
{
    public class XmlFhirInputFormatter : FhirMediaTypeInputFormatter
    {
        public XmlFhirInputFormatter()
        {
            foreach (var contentType in ContentType.XML_CONTENT_HEADERS)
            {
                SupportedMediaTypes.Add(contentType);
            }
        }

        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (encoding == null) throw new ArgumentNullException(nameof(encoding));

            // The comparison uses encoding names, so any encoding MVC selected from the request
            // other than UTF-8 is rejected with a 400 before the body is read.
            if (encoding.EncodingName != Encoding.UTF8.EncodingName)
            {
                throw new FhirOperationException("FHIR supports UTF-8 encoding exclusively, not " + encoding.WebName, HttpStatusCode.BadRequest);
            }

            // when receiving xml the stream might be not seekable and we would like to read the
            // contents multiple times to avoid ridiculously much allocations
            var request = context.HttpContext.Request;
            if (!request.Body.CanSeek)
            {
                request.EnableBuffering();
                // Draining reads the whole body into the buffer that EnableBuffering installed.
                // The seek back to 0 is required, because without it the XML reader would start at
                // end-of-stream and find no content.
                await request.Body.DrainAsync(System.Threading.CancellationToken.None);
                request.Body.Seek(0, SeekOrigin.Begin);
            }

            using (XmlReader reader = SerializationUtil.XmlReaderFromStream(request.Body, true))
            {
                try
                {
                    // Parsing as the base Resource type accepts any resource kind. Only a
                    // FormatException is turned into a 400 carrying its message; other exceptions
                    // propagate unchanged.
                    var result = new FhirXmlParser().Parse<Resource>(reader);
                    return InputFormatterResult.Success(result);
                }
                catch (System.FormatException fe)
                {
                    throw new FhirOperationException("Body parsing failed: " + fe.Message, HttpStatusCode.BadRequest);
                }
            }
        }

    }

    public class XmlFhirOutputFormatter : FhirMediaTypeOutputFormatter
    {
        public XmlFhirOutputFormatter()
        {
            foreach (var contentType in ContentType.XML_CONTENT_HEADERS)
            {
                SupportedMediaTypes.Add(contentType);
            }
        }

        public override void WriteResponseHeaders(OutputFormatterWriteContext context)
        {
            // This runs before the base call, so the header that gets written reflects the runtime
            // object type rather than the media type the client asked for.
            context.ContentType = FhirMediaType.GetMediaTypeHeaderValue(context.ObjectType, ResourceFormat.Xml);
            base.WriteResponseHeaders(context);
        }

        public override async System.Threading.Tasks.Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (selectedEncoding == null) throw new ArgumentNullException(nameof(selectedEncoding));

            if (context.ObjectType == null) return;   //Seen a null ref when doing 415 and causing null content type
            XmlWriterSettings settings = null;
            // The writer emits no byte-order mark, no XML declaration, two-space indentation and
            // entitized newlines. Because CloseOutput is set, disposing the writer also closes the
            // response body stream.
            settings = new XmlWriterSettings()
            {
                Encoding = new UTF8Encoding(false),
                OmitXmlDeclaration = true,
                Async = true,
                CloseOutput = true,
                Indent = true,
                NewLineHandling = NewLineHandling.Entitize,
                IndentChars = "  "
            };
            
            using (XmlWriter writer = XmlWriter.Create(context.HttpContext.Response.Body, settings))
            {
                // The serializer writes synchronously to the XmlWriter, and ASP.NET Core servers
                // reject synchronous body I/O by default. Synchronous I/O is therefore enabled for
                // this request when the feature is present.
                var syncIOFeature = context.HttpContext.Features.Get<IHttpBodyControlFeature>();
                if (syncIOFeature != null)
                {
                    syncIOFeature.AllowSynchronousIO = true;
                }

                var summary = SummaryType.False; // indicate that this was not present

                var serializer = new FhirXmlSerializer();

                // This is an exact type match, so subclasses of OperationOutcome take the general
                // Resource branch.
                if (context.ObjectType == typeof(OperationOutcome))
                {
                    // hapi sets summary on outcomes sent back (only?).
                    var outcome = context.Object as OperationOutcome;
                    // An outcome's SummaryType annotation is honoured only when the outcome has no
                    // Id; an outcome with an Id is always written with SummaryType.False.
                    if (string.IsNullOrEmpty(outcome.Id))
                    {
                        if (outcome.HasAnnotation<SummaryType>())
                        {
                            summary = outcome.Annotation<SummaryType>();
                        }
                    }
                    serializer.Serialize(outcome, writer, summary);
                }
                else if (typeof(Resource).IsAssignableFrom(context.ObjectType) && context.Object != null)
                {
                    var resource = context.Object as Resource;
                    // Reaching this branch requires a non-null object assignable to Resource. Any
                    // other object produces an empty body, although the flush below still runs.
                    if (resource.HasAnnotation<SummaryType>())
                    {
                        summary = resource.Annotation<SummaryType>();
                    }
                    serializer.Serialize(resource, writer, summary);
                }

                // Wait for the flush to finish before the writer and response body are disposed.
                await writer.FlushAsync();
            }
        }
    }
}
