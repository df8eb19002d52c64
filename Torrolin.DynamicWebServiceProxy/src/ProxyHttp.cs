namespace Torrolin.DynamicWebServiceProxy
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// What the dynamic proxies share: the HTTP POST, the parameters as text and WCF's request
    /// element. A transport failure or an HTTP error status throws a WebException.
    /// </summary>
    internal static class ProxyHttp
    {
        internal const string PayloadXml = "PayloadXml";
        internal static readonly XNamespace TempUri = "http://tempuri.org/";

        internal static string Post(string url, string contentType, string body, string soapAction = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                if (soapAction != null)
                    client.Headers["SOAPAction"] = "\"" + soapAction + "\"";
                return client.UploadString(url, "POST", body);
            }
        }

        /// <summary>
        /// Sends the single parameter, the message itself, as the body.
        /// </summary>
        internal static string PostPayload(string url, string contentType, Dictionary<string, object> parameters)
        {
            return Post(url, XmlContentType(contentType), ToText(parameters.Values.Single()));
        }

        /// <summary>
        /// The method's content type, or application/xml where it has none.
        /// </summary>
        internal static string XmlContentType(string contentType)
        {
            return string.IsNullOrEmpty(contentType) ? "application/xml" : contentType;
        }

        /// <summary>
        /// An element named after the method in http://tempuri.org/ with one element per parameter.
        /// </summary>
        internal static string Wrap(string methodName, Dictionary<string, object> parameters)
        {
            return new XElement(TempUri + methodName,
                                parameters.Select(p => new XElement(TempUri + p.Key, ToText(p.Value)))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// A string as it is, a DateTime as XML writes it, a MemoryStream as its UTF-8 text, null as
        /// empty.
        /// </summary>
        internal static string ToText(object value)
        {
            if (value is System.DateTime)
                return XmlConvert.ToString((System.DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            var stream = value as MemoryStream;
            if (stream != null)
                return Encoding.UTF8.GetString(stream.ToArray());
            return value == null ? string.Empty : value.ToString();
        }
    }
}
