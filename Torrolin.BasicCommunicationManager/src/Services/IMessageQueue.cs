/*
 * Queue contract covering initialization, registering and unregistering LMS URIs, enqueuing
 * QueueMessage entities, and lookup by message id.
 */
namespace Torrolin.BasicCommunicationManager.Services
{
    public interface IMessageQueue
    {
        void Initialize();
        void RegisterLms(string lmsUri);
        void UnRegisterLms(string lmsUri);
        void EnqueueMessage(Entities.QueueMessage message);
        Torrolin.BasicCommunicationManager.Entities.QueueMessage GetMessage(string messageId);
    }
}
