/*
 * Tests how the communication manager's gateway uses its configuration: the init method named on a
 * component, and a component whose URI comes with an incoming message. Both tests change the
 * shared object from GetConfiguration, adding components, message types and routes whose XPath
 * matches only a fresh GUID, then post through the manager and check the answer.
 */
using System;
using System.Text.RegularExpressions;
using Torrolin.DynamicWebServiceProxy.Core.Entities;
using Xunit;

namespace Torrolin.Tests
{
    /// <summary>
    /// Each test adds its own component, kind and route to the loaded configuration, selected by
    /// its own ids, so the defaults that the other tests use stay as they are.
    /// </summary>
    public class GatewayTests
    {
        private static readonly string Cm = Programs.CommunicationManager;
        private static readonly TorrolinConfiguration Configuration = TorrolinConfiguration.GetConfiguration();
        private const string Lpm = "http://www.torrolin.eu/public/intui_DMLPM.xsd";

        /// <summary>
        /// Copies the endpoint, service name, method list and connection type under a new name;
        /// other settings, such as InitMethodCall, stay at their defaults.
        /// </summary>
        private static TorrolinComponent CopyOf(string name, string copyName)
        {
            TorrolinComponent component = Configuration.Components.Find(x => x.Name == name);
            return new TorrolinComponent { Name = copyName, EndPoint = component.EndPoint, ServiceName = component.ServiceName, MethodList = component.MethodList,
                                           ConnectionType = component.ConnectionType };
        }

        private static int EngineCalls()
        {
            // Counts matches anywhere in the output, not whole lines, so the engine's own line and
            // its subscriber's echo both count.
            return Regex.Matches(Programs.ConsoleOutput, "INI TorrolinEngineService.Recommendation").Count;
        }

        [Fact]
        public void InitMethodIsCalledBeforeTheFirstMessage()
        {
            string mId = Guid.NewGuid().ToString();
            TorrolinComponent engine = CopyOf("TorrolinEngine", "InitEngine " + mId);
            // Naming Recommendation as the init method means the engine runs it once more before
            // the message itself, giving two calls.
            engine.InitMethodCall = "Recommendation";
            Configuration.Components.Add(engine);
            // The route matches only a Recommendation whose mId is this test's GUID, so it sends
            // just this message to the copy.
            Configuration.Routes.Add(new TorrolinRoute { SourceMessageType = "RecommendationRequest", XPathRecognition = "//intuilpm:Recommendation[@mId='" + mId + "']",
                                                         DestinationComponentName = engine.Name, MethodNameToBeCall = "Recommendation" });
            // Taken before the post, so only the calls this test causes are counted.
            int calls = EngineCalls();

            string answer = Programs.PostXml(Cm + "Recommendation", Programs.Lpm("Recommendation", "mId=\"" + mId + "\""));

            Assert.Contains("<ResponseText>OK</ResponseText>", answer);
            // Two calls, the init call first; the engine writes each line and its console subscriber again.
            Programs.Eventually(() => EngineCalls() == calls + 2 * 2);
        }

        [Fact]
        public void MessageForARegisteredLmsGoesToTheUriItSentFrom()
        {
            string mId = Guid.NewGuid().ToString();
            TorrolinComponent lms = CopyOf("LMS", "RegisteredLms");
            // An endpoint not expected to answer, so a passing answer shows the message went to
            // the registered URI instead.
            lms.EndPoint = "http://localhost:1/";
            lms.ConnectionType = TorrolinComponentConnectionType.LMS;
            Configuration.Components.Add(lms);
            // Put at the front of the list, ahead of the default message types; its XPath matches
            // only a UsePerf with this test's rId.
            Configuration.MessageTypes.Insert(0, new TorrolinMessageType { Name = "UsePerfRequest", NamespaceRecognition = Lpm, XPathResponsesMessageIdValue = "//@rId",
                                                                           XPathRecognition = "/intuilpm:TORROLIN/intuilpm:UsePerf[@rId='" + mId + "']" });
            Configuration.Routes.Add(new TorrolinRoute { SourceMessageType = "UsePerfRequest", XPathRecognition = "//intuilpm:UsePerf[@rId='" + mId + "']",
                                                         DestinationComponentName = lms.Name, MethodNameToBeCall = "Use" });

            // The wrapper names the registered component and the fake LMS URI it sends from; CDATA
            // keeps the inner message's markup from being parsed as part of the wrapper.
            string profile = Programs.PostXml(Cm + "LMSProfile", "<TorrolinMessage serviceId=\"RegisteredLms\" serviceUri=\"" + Programs.FakeComponents + "LmsService/\"><![CDATA["
                                                                  + Programs.Lpm("LmsProfile", "mId=\"" + mId + "\"") + "]]></TorrolinMessage>");
            // Carrying the same GUID as rId makes the route above send this use request to the
            // registered component.
            string answer = Programs.PostXml(Cm + "Use/Performance", Programs.Lpm("UsePerf", "mId=\"" + Guid.NewGuid() + "\" uId=\"usr1\" rId=\"" + mId + "\""));

            Assert.Contains("<intuilms:LmsProfile mId=\"" + mId + "\"", profile);
            Assert.Contains("<intuilms:Score type=\"completion\" value=\"100\"/>", answer);
        }
    }
}
