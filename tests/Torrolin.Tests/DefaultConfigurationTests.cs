/*
 * Checks routes of the default configuration end to end: each test posts one message to the
 * communication manager and checks the answer and, where a queue record exists, the component it
 * was sent to.
 */
using System;
using Xunit;

namespace Torrolin.Tests
{
    public class DefaultConfigurationTests
    {
        private static readonly string Cm = Programs.CommunicationManager;

        [Fact]
        public void LoginIsAnsweredByTheLmsAuthenticationAndNeedsTheUserId()
        {
            int status;

            string answer = Programs.PostXml(Cm + "Login", Programs.Lpm("Authentication", "mId=\"a1\" uId=\"usr7\""));
            // The same login without uId must be rejected.
            Programs.Post(Cm + "Login", "application/xml", Programs.Lpm("Authentication", "mId=\"a2\""), out status);

            // The \s+ lets the status attribute follow on the same line or on a new one.
            Assert.Matches("<intuilms:Authentication uId=\"usr7\" mId=\"a1\"\\s+status=\"OK\"", answer);
            Assert.Equal(400, status);
        }

        [Fact]
        public void RecommendationIsAnsweredByTheEngine()
        {
            string mId = Guid.NewGuid().ToString();

            string answer = Programs.PostXml(Cm + "Recommendation", Programs.Lpm("Recommendation", "mId=\"" + mId + "\""));

            Assert.Contains("<ResponseText>OK</ResponseText>", answer);
            // The recorded request's destination proves the message went to the engine, not only
            // that an OK came back.
            Assert.Equal("TorrolinEngine", Programs.Received("RecommendationRequest", mId).Destination);
        }

        [Theory]
        [InlineData("Use/Environment", "UseEnv", "<intuilms:Data name=\"lName\" value=\"Alex Sample\"/>")]
        [InlineData("Use/Performance", "UsePerf", "<intuilms:Score type=\"completion\" value=\"100\"/>")]
        public void UseIsAnsweredByTheLms(string endpoint, string element, string expected)
        {
            // Each use request gets a fresh mId; the check looks only for one element expected in
            // the LMS answer.
            string answer = Programs.PostXml(Cm + endpoint, Programs.Lpm(element, "mId=\"" + Guid.NewGuid() + "\" uId=\"usr1\" rId=\"r1\""));

            Assert.Contains(expected, answer);
        }

        /// <summary>
        /// pushType picks the recorded message type, push for true and pull for false, and both
        /// must go to the LPM.
        /// </summary>
        [Theory]
        [InlineData("true", "LearnerUpdatePushRequest")]
        [InlineData("false", "LearnerUpdatePullRequest")]
        public void LmsLearnerIsAnsweredByTheLpm(string pushType, string messageType)
        {
            string mId = Guid.NewGuid().ToString();

            string answer = Programs.PostXml(Cm + "LearnerUpdate", Programs.Lms("Learner", "mId=\"" + mId + "\" uId=\"usr1\" time=\"1362575466\" pushType=\"" + pushType + "\""));

            Assert.Contains("<ResponseText>OK</ResponseText>", answer);
            Assert.Equal("LPM", Programs.Received(messageType, mId).Destination);
        }

        [Fact]
        public void LpmPollingIsAnsweredWithTheLmsLearners()
        {
            string mId = Guid.NewGuid().ToString();

            // An LPM Learners message sent to the same LearnerUpdate endpoint is treated as
            // polling and answered with the LMS learners.
            string answer = Programs.PostXml(Cm + "LearnerUpdate", Programs.Lpm("Learners", "mId=\"" + mId + "\""));

            Assert.Contains("<intuilms:Learners mId=\"" + mId + "\">", answer);
            Assert.Equal("LPM", Programs.Received("LearnerUpdatePollingResponse", mId).Destination);
        }
    }
}
