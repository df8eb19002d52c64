/*
 * Tells WCF how to read an incoming body by its content type, so XML bodies reach operations as
 * raw streams.
 */
using System;
using System.ServiceModel.Channels;

namespace Torrolin.FakeComponents.Services {
    public class XmlContentTypeMapper : WebContentTypeMapper {
        public override WebContentFormat GetMessageFormatForContentType(string contentType) {
            if (contentType.Equals("application/xml", StringComparison.InvariantCultureIgnoreCase))
                return WebContentFormat.Raw;
            else if (contentType.Equals("text/xml", StringComparison.InvariantCultureIgnoreCase))
                return WebContentFormat.Raw;
            else if (contentType.IndexOf("json", StringComparison.InvariantCultureIgnoreCase) >= 0)
                return WebContentFormat.Json;
            return WebContentFormat.Raw;
        }

    }
}
