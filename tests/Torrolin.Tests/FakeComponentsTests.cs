/*
 * Calls each fake component directly at its service path and checks what it answers, what it
 * notifies and what it posts on to the communication manager. Notifications are checked both as
 * counted console lines and as ServiceMessage rows in the database, filtered by content and
 * receive time.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using NHibernate.Criterion;
using Torrolin.FakeComponents.Entities;
using Xunit;

namespace Torrolin.Tests
{
    public class FakeComponentsTests
    {
        private const string Fake = Programs.FakeComponents;

        /// <summary>
        /// Lines that hold the notification alone, as the program's console subscriber writes it.
        /// </summary>
        private static int Count(string notification)
        {
            // With the anchors and Multiline, only whole lines equal to the notification count, so
            // a line that merely contains it is not counted.
            return Regex.Matches(Programs.ConsoleOutput, "^" + Regex.Escape(notification) + "$", RegexOptions.Multiline).Count;
        }

        [Fact]
        public void LmsAnswersTheProfileNotifiesAndPostsItToTheCommunicationManager()
        {
            Programs.Start();
            string mId = Guid.NewGuid().ToString();
            // The one-second margin lets a row stamped slightly before this moment still pass the
            // Received filter.
            DateTime start = DateTime.Now.AddSeconds(-1);
            // Counts are compared with their values from before the call, so lines left by other
            // tests don't satisfy the check.
            int ini = Count("INI LmsService.LmsProfile"), end = Count("END LmsService.LmsProfile");

            string answer = Programs.PostXml(Fake + "LmsService/LmsProfile", Programs.Lpm("LmsProfile", "mId=\"" + mId + "\""));

            Assert.Contains("<intuilms:LmsProfile mId=\"" + mId + "\"", answer);
            Assert.True(Count("INI LmsService.LmsProfile") > ini && Count("END LmsService.LmsProfile") > end);
            // FindFirst returns null when no row matches, so a missing notification fails with a
            // NullReferenceException rather than an assertion message.
            foreach (string notification in new[] { "INI LmsService.LmsProfile", "END LmsService.LmsProfile" })
                Assert.Equal("LMS", ServiceMessage.FindFirst(Restrictions.Eq("MessageContent", notification), Restrictions.Ge("Received", start)).ServiceName);
            Assert.Equal("LPM", Programs.Received("LmsProfileResponse", mId).Destination);
        }

        [Fact]
        public void LmsAnswersItsErrorForARequestWithoutMessageId()
        {
            // Without an mId the fake LMS still answers, with a response text that starts with
            // Error.
            string answer = Programs.PostXml(Fake + "LmsService/LmsProfile", Programs.Lpm("LmsProfile", ""));

            Assert.Contains("<ResponseText>Error: ", answer);
        }

        [Fact]
        public void LpmPostsItsProfileRequest()
        {
            Programs.PostXml(Fake + "LpmService/SendLmsProfileRequest", "");

            // The request body is empty, so the expected id is a constant rather than a fresh
            // GUID.
            Assert.Equal("LMS", Programs.Received("LmsProfileRequest", "12345678-1234-abcd-ef12-123456789012").Destination);
        }

        [Fact]
        public void EngineAnswersRecommendation()
        {
            Assert.Contains("<ResponseText>OK</ResponseText>", Programs.PostXml(Fake + "TorrolinEngineService/Recommendation", Programs.Lpm("Recommendation", "")));
        }

        [Fact]
        public void LsoRepositoryStoresAndPostsItsResponseAndServesTheFile()
        {
            string rId = Guid.NewGuid().ToString();

            // uId holds an escaped ampersand; the posted response must still carry it escaped.
            Programs.PostXml(Fake + "LsoRepositoryService/StoreLso", Programs.Lpm("Lso", "mId=\"m\" uId=\"R&amp;D\" rId=\"" + rId + "\""));

            Assert.NotNull(Programs.Received(null, "LsoResponse", rId, "uId=\"R&amp;D\""));
            // GetLso takes itemId from the query string; item 1 answers a fixed file element.
            Assert.Equal("<file>FILE WITH CONTENTS</file>", new WebClient().DownloadString(Fake + "LsoRepositoryService/GetLso?itemId=1"));
        }

        [Fact]
        public void QueryBuilderPostsReasoningResults()
        {
            string rId = Guid.NewGuid().ToString();

            // The notification is wrapped in the LSO repository's namespace, and the fresh rId
            // finds the reasoning results posted for it.
            Programs.PostXml(Fake + "QueryBuilderService/LsoNotification",
                             "<intuilsr:TORROLIN xmlns:intuilsr=\"http://www.torrolin.eu/public/intui_DMLsoRepo.xsd\"><intuilsr:LsoResponse uId=\"R&amp;D\" rId=\"" + rId + "\"/></intuilsr:TORROLIN>");

            Assert.NotNull(Programs.Received(null, "ReasoningResults", rId, "uId=\"R&amp;D\""));
            // An error text that holds markup is still answered as XML
            new XmlDocument().LoadXml(Programs.PostXml(Fake + "QueryBuilderService/LsoNotification", "<a><<b/></a>"));
        }

        [Fact]
        public void RecommendationRewritePostsLoreAndTug()
        {
            string rId = Guid.NewGuid().ToString();

            Programs.PostXml(Fake + "RecommendationRewriteService/ReasoningResults",
                             "<intuiqb:TORROLIN xmlns:intuiqb=\"http://www.torrolin.eu/public/intui_DMQB.xsd\"><intuiqb:ReasoningResults uId=\"R&amp;D\" rId=\"" + rId + "\"/></intuiqb:TORROLIN>");

            // The trailing space after each element name keeps intuirr:Lore from matching a longer
            // name that starts with it.
            Assert.NotNull(Programs.Received(null, "intuirr:Lore ", rId, "uId=\"R&amp;D\""));
            Assert.NotNull(Programs.Received(null, "intuirr:Tug ", rId, "uId=\"R&amp;D\""));
        }
    }
}
