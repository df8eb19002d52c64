/*
 * Drives the dynamic web service proxy for each connection type through WebServiceProxyFactory.
 * Calls go either to the running fake LMS or to Loopback, an in-process HttpListener whose handler
 * records the request and returns a scripted answer. The tests check the round trip through the
 * fake LMS, how plain parameters are encoded (a wrapped XML body for Wcf, form fields for Rest),
 * SOAP action matching with its fault, and the exception for an endpoint nothing listens on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Torrolin.DynamicWebServiceProxy;
using Torrolin.DynamicWebServiceProxy.Core.Entities;
using Xunit;

namespace Torrolin.Tests
{
    public class ProxyTests
    {
        private static readonly XNamespace TempUri = "http://tempuri.org/";

        /// <summary>
        /// Passes null for the argument after the subtype and declares the type of every parameter
        /// as "String".
        /// </summary>
        private static string Send(TorrolinComponentConnectionType type, string url, string service, string method, string subtype, Dictionary<string, object> parameters)
        {
            return WebServiceProxyFactory.GetWebServiceProxy(type).ProcessSendMessage(url, service, method, subtype, null, parameters,
                                                                                      parameters.ToDictionary(p => p.Key, p => "String"));
        }

        [Theory]
        [InlineData(TorrolinComponentConnectionType.Wcf)]
        [InlineData(TorrolinComponentConnectionType.Rest)]
        public void PayloadReachesTheFakeLmsAndItsAnswerComesBack(TorrolinComponentConnectionType type)
        {
            // A fresh id lets the answer be matched to this very request.
            string mId = Guid.NewGuid().ToString();
            Programs.Start();

            // The LPM payload goes in as the requestXml parameter; the fake LMS answers with an
            // intuilms element.
            string answer = Send(type, Programs.FakeComponents + "LmsService/", "ILmsService", "LmsProfile", "PayloadXml",
                                 new Dictionary<string, object> { { "requestXml", Programs.Lpm("LmsProfile", "mId=\"" + mId + "\"") } });

            // The fake LMS is expected to answer with an intuilms LmsProfile that carries the same
            // mId.
            Assert.Contains("<intuilms:LmsProfile mId=\"" + mId + "\"", answer);
        }

        [Fact]
        public void WcfSendsPlainParametersWrapped()
        {
            string body = null;
            // The handler stores the body before it writes the response, so body is set by the
            // time Send returns.
            using (new Loopback((request, text) => { body = text; return "<Result>3</Result>"; }))
            {
                string answer = Send(TorrolinComponentConnectionType.Wcf, Loopback.Url, "ICalculator", "Add", string.Empty,
                                     new Dictionary<string, object> { { "a", "1" }, { "b", new DateTime(2020, 1, 2, 3, 4, 5) } });

                Assert.Equal("<Result>3</Result>", answer);
                // Parameters become child elements of the method element in the tempuri namespace,
                // in insertion order, and the DateTime is written as 2020-01-02T03:04:05 with no
                // zone.
                Assert.Equal("<Add xmlns=\"http://tempuri.org/\"><a>1</a><b>2020-01-02T03:04:05</b></Add>", body);
            }
        }

        [Fact]
        public void RestSendsPlainParametersAsFormFields()
        {
            string body = null;
            using (new Loopback((request, text) => { body = request.ContentType + " " + text; return "done"; }))
            {
                string answer = Send(TorrolinComponentConnectionType.Rest, Loopback.Url, "ICalculator", "Add", string.Empty,
                                     new Dictionary<string, object> { { "a", "1 & 2" }, { "b", new MemoryStream(Encoding.UTF8.GetBytes("<x/>")) } });

                Assert.Equal("done", answer);
                // Values are percent-encoded (a space becomes %20, not +), and the stream
                // parameter is sent as its text "<x/>", encoded as %3Cx%2F%3E.
                Assert.Equal("application/x-www-form-urlencoded a=1%20%26%202&b=%3Cx%2F%3E", body);
            }
        }

        [Fact]
        public void SoapCallsTheActionAndAnswersTheResult()
        {
            using (new Loopback((request, text) =>
                {
                    // Returning null makes Loopback answer 500. That happens unless the
                    // SOAPAction, with its quotes trimmed, is the tempuri ICalculator/Add action
                    // and the content type is text/xml, which is why the IOther call below throws.
                    if (request.Headers["SOAPAction"].Trim('"') != "http://tempuri.org/ICalculator/Add" || !request.ContentType.StartsWith("text/xml"))
                        return null;
                    XElement add = XDocument.Parse(text).Descendants(TempUri + "Add").Single();
                    // The explicit XElement casts parse the values as ints, so a=2 and b=3 give
                    // AddResult 5.
                    int sum = (int)add.Element(TempUri + "a") + (int)add.Element(TempUri + "b");
                    return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><AddResponse xmlns=\"http://tempuri.org/\"><AddResult>"
                           + sum + "</AddResult></AddResponse></s:Body></s:Envelope>";
                }))
            {
                // The SOAP proxy returns only the text of AddResult, not the envelope.
                Assert.Equal("5", Send(TorrolinComponentConnectionType.Soap, Loopback.Url, "ICalculator", "Add", string.Empty,
                                       new Dictionary<string, object> { { "a", "2" }, { "b", "3" } }));
                Assert.Throws<WebException>(() => Send(TorrolinComponentConnectionType.Soap, Loopback.Url, "IOther", "Add", string.Empty,
                                                       new Dictionary<string, object> { { "a", "2" }, { "b", "3" } }));
            }
        }

        [Fact]
        public void UnreachableEndpointThrows()
        {
            // The port from FreeLoopbackUrl has just been released, so nothing accepts the
            // connection.
            Assert.Throws<WebException>(() => Send(TorrolinComponentConnectionType.Wcf, FreeLoopbackUrl(), "ILmsService", "LmsProfile", "PayloadXml",
                                                   new Dictionary<string, object> { { "requestXml", "<a/>" } }));
        }

        private static string FreeLoopbackUrl()
        {
            // Port 0 lets the OS choose a free port. The probe is stopped right away so the port
            // is free for whoever uses the URL.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// Answers each request on a free loopback port with the handler's text, or 500 where it
        /// gives null.
        /// </summary>
        private sealed class Loopback : IDisposable
        {
            /// <summary>
            /// Static, and overwritten by each new Loopback, so tests read the address of the
            /// latest instance.
            /// </summary>
            internal static string Url;
            private readonly HttpListener _listener = new HttpListener();
            private readonly Func<HttpListenerRequest, string, string> _answer;

            internal Loopback(Func<HttpListenerRequest, string, string> answer)
            {
                _answer = answer;
                Url = FreeLoopbackUrl();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Only one request is awaited here; OnRequest arms the next one.
                _listener.BeginGetContext(OnRequest, null);
            }

            private void OnRequest(IAsyncResult result)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose closes the listener, the pending EndGetContext throws, and
                    // returning here ends the callback chain without re-arming.
                    context = _listener.EndGetContext(result);
                }
                catch (Exception)
                {
                    return;
                }
                // Re-armed before the handler runs, so a further request can be accepted while
                // this one is answered.
                _listener.BeginGetContext(OnRequest, null);
                string answer;
                using (var reader = new StreamReader(context.Request.InputStream))
                    answer = _answer(context.Request, reader.ReadToEnd());
                // A null answer becomes status 500 with the body "fault", which the proxies see as
                // a failed call.
                if (answer == null)
                    context.Response.StatusCode = 500;
                byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "fault");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it to the client.
                context.Response.Close();
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
