/*
 * Shared harness for the integration tests: its static constructor runs once per test process,
 * deletes any Torrolin.config in the working directory, sends the console into an in-memory
 * writer, and starts the fake components and then the Communication Manager. Tests call Start to
 * trigger that start-up. They then talk to the programs over HTTP with Post or PostXml, build
 * payloads with Lpm and Lms, and poll the stored queue with Received and Eventually. Test
 * parallelization is disabled for the assembly, so these shared programs, the console and the
 * database serve one test at a time.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Castle.ActiveRecord;
using NHibernate.Criterion;
using Torrolin.BasicCommunicationManager.Entities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrolin.Tests
{
    /// <summary>
    /// Starts both programs once in this process, as their Main does, with the default
    /// Torrolin.config, and captures the console.
    /// </summary>
    internal static class Programs
    {
        /// <summary>
        /// Read from the test app settings; ConfigurationManager gives null when the key is absent.
        /// </summary>
        internal static readonly string CommunicationManager = ConfigurationManager.AppSettings["CommunicationLayerEndPoint"];
        internal const string FakeComponents = Torrolin.FakeComponents.Program.BaseAddress;
        private static readonly StringWriter ConsoleText = new StringWriter();
        /// <summary>
        /// All console writes go through this synchronized wrapper, and ConsoleOutput locks the
        /// same object, so a snapshot is not taken in the middle of a write.
        /// </summary>
        private static readonly TextWriter ConsoleWriter = TextWriter.Synchronized(ConsoleText);

        static Programs()
        {
            // A Torrolin.config left by an earlier run would otherwise be picked up at start-up.
            File.Delete(Path.Combine(Environment.CurrentDirectory, "Torrolin.config"));
            // Redirected before the programs start so their start-up output is captured too.
            Console.SetOut(ConsoleWriter);
            Torrolin.FakeComponents.Program.Start();
            Torrolin.BasicCommunicationManager.Program.Start();
        }

        /// <summary>
        /// Nothing more than the first use, which starts the programs.
        /// </summary>
        internal static void Start()
        {
        }

        internal static string ConsoleOutput
        {
            get { lock (ConsoleWriter) return ConsoleText.ToString(); }
        }

        /// <summary>
        /// Returns the body and the status for error statuses too: a WebException that carries a
        /// response is caught and read like a success. Failures without a response, such as a
        /// refused connection, still throw.
        /// </summary>
        internal static string Post(string url, string contentType, string body, out int status)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                status = (int)response.StatusCode;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Fails the test unless the status is 200.
        /// </summary>
        internal static string PostXml(string url, string body)
        {
            int status;
            string response = Post(url, "application/xml", body, out status);
            Assert.Equal(200, status);
            return response;
        }

        /// <summary>
        /// The message that the Communication Manager stored with all the texts, of that kind
        /// unless null, once it has been sent on or has failed.
        /// </summary>
        internal static QueueMessage Received(string messageType, params string[] texts)
        {
            // Each text becomes a LIKE '%text%' on MessageContent, so a % or _ inside a text also
            // acts as a wildcard.
            var criteria = texts.Select(text => (ICriterion)Restrictions.Like("MessageContent", "%" + text + "%")).ToList();
            if (messageType != null)
                criteria.Add(Restrictions.Eq("MessageType", messageType));
            QueueMessage message = null;
            // The message is fetched again on every poll, so the returned value is the last row
            // read, and only once it has a response or an error.
            Eventually(() => (message = QueueMessage.FindFirst(criteria.ToArray())) != null
                             && (message.ResponseContent != null || message.Error != null));
            return message;
        }

        internal static void Eventually(Func<bool> condition)
        {
            // The condition is checked at most 100 times, with a 100 ms sleep after each false
            // result (about 10 s). When i reaches 100 the && short-circuits, so the final check
            // below is the 101st call, and the assert fails if it is still false.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// The attributes string is inserted raw. For example, Lpm("LmsProfile", "mId=\"1\"") gives
        /// a TORROLIN root in the intuilpm namespace that wraps &lt;intuilpm:LmsProfile
        /// mId="1"&gt;&lt;/intuilpm:LmsProfile&gt;. Empty attributes leave a harmless space before
        /// '&gt;'.
        /// </summary>
        internal static string Lpm(string element, string attributes, string content = "")
        {
            return "<intuilpm:TORROLIN xmlns:intuilpm=\"http://www.torrolin.eu/public/intui_DMLPM.xsd\"><intuilpm:" + element + " " + attributes + ">"
                   + content + "</intuilpm:" + element + "></intuilpm:TORROLIN>";
        }

        /// <summary>
        /// Same shape as Lpm, but with the intuilms prefix and namespace.
        /// </summary>
        internal static string Lms(string element, string attributes, string content = "")
        {
            return "<intuilms:TORROLIN xmlns:intuilms=\"http://www.torrolin.eu/public/intui_DMLMS.xsd\"><intuilms:" + element + " " + attributes + ">"
                   + content + "</intuilms:" + element + "></intuilms:TORROLIN>";
        }
    }
}
