/*
 * Contract for an observer that is handed a single untyped object through Notify.
 */
namespace Jalsato.Ville
{
	public interface IObserver
	{
		void Notify(object pObj);
	}
}
