/*
 * Receivers implement Notify to get each notification as a plain string.
 */
namespace Torrolin.FakeComponents
{
	public interface INotificatorSubscriber
	{
		void Notify(string notification);
	}
}
