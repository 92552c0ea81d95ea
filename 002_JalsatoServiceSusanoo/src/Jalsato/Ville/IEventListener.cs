/*
 * Contract for a listener that receives one EventInfo through HandleEvent.
 */
namespace Jalsato.Ville
{
	public interface IEventListener
	{
		void HandleEvent(EventInfo pEvent);
	}
}
