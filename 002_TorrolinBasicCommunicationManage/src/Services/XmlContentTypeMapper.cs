using System;
using System.ServiceModel.Channels;

namespace Torrolin.BasicCommunicationManager.Services
{
    public class XmlContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            if (contentType.Equals("application/xml", StringComparison.InvariantCultureIgnoreCase))
                return WebContentFormat.Raw;
            if (contentType.Equals("text/xml", StringComparison.InvariantCultureIgnoreCase))
                return WebContentFormat.Raw;
            //This is the default:
            return WebContentFormat.Default;
        }

    }
}
