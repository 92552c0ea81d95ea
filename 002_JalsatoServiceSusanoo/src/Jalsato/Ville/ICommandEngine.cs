/*
 * Contract for running a command chosen by name with untyped data, giving an untyped result.
 */
namespace Jalsato.Ville
{
	public interface ICommandEngine
	{
		object Execute(string pCommandName, object pData);
	}
}
