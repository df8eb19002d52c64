/*
 * Tells WCF to read XML and unrecognised content types as raw, so the body arrives untouched, and
 * any content type containing "json" as JSON.
 */
using System;
using System.ServiceModel.Channels;

namespace Torrolin.BasicCommunicationManager.Services
{
    public class XmlContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            // Comparisons ignore case, so "Application/XML" also maps to Raw; a null content type
            // throws here.
            if (contentType.Equals("application/xml", StringComparison.InvariantCultureIgnoreCase))
                return WebContentFormat.Raw;
            if (contentType.Equals("text/xml", StringComparison.InvariantCultureIgnoreCase))
                return WebContentFormat.Raw;
            //The choice that Default makes on .NET, which Mono does not take:
            if (contentType.IndexOf("json", StringComparison.InvariantCultureIgnoreCase) >= 0)
                return WebContentFormat.Json;
            return WebContentFormat.Raw;
        }

    }
}
