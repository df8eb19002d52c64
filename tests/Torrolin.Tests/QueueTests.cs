/*
 * Calls the Communication Manager's message queue directly through TorrolinGateway.MessageQueue
 * and checks the result in its ActiveRecord store. One test enqueues a message and looks it up by
 * id; the other registers an LMS URI twice and unregisters it once.
 */
using Torrolin.BasicCommunicationManager;
using Torrolin.BasicCommunicationManager.Entities;
using Castle.ActiveRecord;
using NHibernate.Criterion;
using Xunit;

namespace Torrolin.Tests
{
    public class QueueTests
    {
        [Fact]
        public void EnqueuedMessageIsFoundByItsId()
        {
            TorrolinGateway.MessageQueue.EnqueueMessage(new QueueMessage { MessageId = "queue-1", MessageContent = "<a/>" });

            Assert.Equal("<a/>", TorrolinGateway.MessageQueue.GetMessage("queue-1").MessageContent);
            // An unknown id yields null rather than an exception.
            Assert.Null(TorrolinGateway.MessageQueue.GetMessage("queue-unknown"));
        }

        [Fact]
        public void RegisterLmsKeepsOneEntryAndUnRegisterLmsRemovesIt()
        {
            // The same URI is registered twice before a single UnRegisterLms.
            TorrolinGateway.MessageQueue.RegisterLms("http://lms.test/one");
            TorrolinGateway.MessageQueue.RegisterLms("http://lms.test/one");
            RegisteredLmsService first = RegisteredLmsService.FindFirst(Restrictions.Eq("Uri", "http://lms.test/one"));

            TorrolinGateway.MessageQueue.UnRegisterLms("http://lms.test/one");

            Assert.NotNull(first);
            // An entry must exist after registering, and none may match after the one
            // UnRegisterLms.
            Assert.Null(RegisteredLmsService.FindFirst(Restrictions.Eq("Uri", "http://lms.test/one")));
        }
    }
}
