/*
 * Broadcasts each notification string, in registration order, to every subscriber added through
 * AddSubscriber; the private constructor keeps the class static-only.
 */
namespace Torrolin.FakeComponents
{
    using System.Collections.Generic;

    public class NotificationService
    {
        /// <summary>
        /// A plain shared List: a subscriber added twice is notified twice. Adding a subscriber
        /// while PublishNotification is enumerating the list makes the enumeration throw.
        /// </summary>
        private static readonly IList<INotificatorSubscriber> Subscribers = new List<INotificatorSubscriber>();

        private NotificationService()
        {
        }

        public static void PublishNotification(string notification)
        {
            foreach (INotificatorSubscriber subscriber in Subscribers)
            {
                subscriber.Notify(notification);
            }
        }

        public static void AddSubscriber(INotificatorSubscriber subscriber)
        {
            Subscribers.Add(subscriber);
        }

    }
}
