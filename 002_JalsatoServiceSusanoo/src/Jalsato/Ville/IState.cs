/*
 * State contract where Handle returns an untyped result and Stockable reports a boolean.
 */
namespace Jalsato.Ville
{
	public interface IState
	{
		object Handle();

		bool Stockable();
	}
}
