/*
 * Drives the running communication manager over HTTP and checks its answers, status codes and the
 * queue messages it records. Each test builds a request with the Programs helpers, posts it, then
 * checks the answer text, or what Programs.Received finds for a message type and id. Fresh GUIDs
 * as message ids keep those lookups from finding another test's messages.
 */
using System;
using System.IO;
using NHibernate.Criterion;
using Torrolin.BasicCommunicationManager.Entities;
using Torrolin.BasicCommunicationManager.Util;
using Xunit;

namespace Torrolin.Tests
{
    public class CommunicationManagerTests
    {
        private static readonly string Cm = Programs.CommunicationManager;

        /// <summary>
        /// Both endpoint names must handle a profile request the same way: forwarded to the LMS,
        /// with the LMS answer sent on to the LPM.
        /// </summary>
        [Theory]
        [InlineData("LMSProfile")]
        [InlineData("Message")]
        public void ProfileRequestIsRoutedToTheLmsAndItsAnswerToTheLpm(string endpoint)
        {
            string mId = Guid.NewGuid().ToString();

            string answer = Programs.PostXml(Cm + endpoint, Programs.Lpm("LmsProfile", "mId=\"" + mId + "\""));

            Assert.Contains("<intuilms:LmsProfile mId=\"" + mId + "\"", answer);
            // Two queue records are expected per request: the request bound for LMS carrying the
            // id, and the response bound for LPM with an OK text.
            QueueMessage request = Programs.Received("LmsProfileRequest", mId);
            Assert.Equal("LMS", request.Destination);
            Assert.Contains(mId, request.ResponseContent);
            QueueMessage response = Programs.Received("LmsProfileResponse", mId);
            Assert.Equal("LPM", response.Destination);
            Assert.Contains("<ResponseText>OK</ResponseText>", response.ResponseContent);
        }

        [Theory]
        [InlineData("LoMapping")]
        [InlineData("Mapping")]
        public void MappingRequestIsAnsweredWithTheLmsMapping(string endpoint)
        {
            string mId = Guid.NewGuid().ToString();

            // The mapping request carries a learning object id as a Data element; only the echo of
            // the message id in the answer is checked.
            string answer = Programs.PostXml(Cm + endpoint, Programs.Lpm("LoMapping", "mId=\"" + mId + "\"", "<intuilpm:Data name=\"loId\" value=\"LO4712\"/>"));

            Assert.Contains("<intuilms:LoMapping mId=\"" + mId + "\"", answer);
        }

        [Theory]
        [InlineData("Lore")]
        [InlineData("Tug")]
        public void LpmLoreAndTugAreAnsweredByTheLms(string element)
        {
            string mId = Guid.NewGuid().ToString();

            string answer = Programs.PostXml(Cm + element, Programs.Lpm(element, "mId=\"" + mId + "\" uId=\"u1\""));

            // The expected text fixes the attribute order uId, mId, retVal, so an answer with the
            // same attributes in another order fails.
            Assert.Contains("<intuilms:" + element + " uId=\"u1\" mId=\"" + mId + "\" retVal=\"OK\"", answer);
        }

        [Fact]
        public void DelayedTugResponseIsAnsweredByTheLpm()
        {
            // Here the LMS side sends the Tug, and the manager answers with an OK response text.
            string answer = Programs.PostXml(Cm + "TugDelayedResponse", Programs.Lms("Tug", "mId=\"t1\" uId=\"u1\"", "<intuilms:Data name=\"n\" value=\"v\"/>"));

            Assert.Contains("<ResponseText>OK</ResponseText>", answer);
        }

        [Fact]
        public void XmlWithACharsetIsAccepted()
        {
            int status;

            // A charset parameter on the content type must still count as XML and get status 200.
            Assert.Contains("<intuilms:LmsProfile mId=\"cs1\"", Programs.Post(Cm + "LMSProfile", "application/xml; charset=utf-8", Programs.Lpm("LmsProfile", "mId=\"cs1\""), out status));
            Assert.Equal(200, status);
        }

        [Fact]
        public void ValidateXmlReportsADocumentThatIsNotWellFormed()
        {
            string path = Path.GetTempPath();
            // Writes a one-element schema into the temp folder so ValidateXml can load it by file
            // name and folder.
            File.WriteAllText(Path.Combine(path, "a.xsd"), "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"a\"/></xs:schema>");

            // An empty string means valid; an unclosed element gives a non-empty report rather
            // than an exception.
            Assert.Equal("", XmlUtils.ValidateXml("<a/>", "a.xsd", path));
            Assert.NotEqual("", XmlUtils.ValidateXml("<a>", "a.xsd", path));
        }

        [Fact]
        public void RejectsOtherContentTypesUnknownXmlAndProfileRequestsWithoutMessageId()
        {
            int status;

            // A non-XML content type gives 415, XML matching no message type gives 400 with the
            // apostrophe escaped in the text, and a profile request without mId gives 400.
            Assert.Contains("Invalid Content Type", Programs.Post(Cm + "Message", "text/plain", "hello", out status));
            Assert.Equal(415, status);
            Assert.Contains("Xml Message Type isn&apos;t recognized", Programs.Post(Cm + "LMSProfile", "application/xml", "<unknown/>", out status));
            Assert.Equal(400, status);
            Programs.Post(Cm + "LMSProfile", "application/xml", Programs.Lpm("LmsProfile", ""), out status);
            Assert.Equal(400, status);
        }

        [Fact]
        public void RegisterLmsStoresTheUriAndUnRegisterLmsRemovesIt()
        {
            string uri = "http://lms.test/" + Guid.NewGuid();
            int status;

            // The URI goes as a JSON string; >true< in the body shows the call succeeded, and the
            // lookup by Uri confirms the stored row.
            Assert.Contains(">true<", Programs.Post(Cm + "RegisterLms", "application/json", "\"" + uri + "\"", out status));
            Assert.NotNull(RegisteredLmsService.FindFirst(Restrictions.Eq("Uri", uri)));
            Assert.Contains(">true<", Programs.Post(Cm + "UnRegisterLms", "application/json", "\"" + uri + "\"", out status));
            // After unregistering, no row with that Uri remains.
            Assert.Null(RegisteredLmsService.FindFirst(Restrictions.Eq("Uri", uri)));
        }
    }
}
