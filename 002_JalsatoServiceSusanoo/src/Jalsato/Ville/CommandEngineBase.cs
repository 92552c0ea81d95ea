namespace Jalsato.Ville
{
	/// <summary>
	/// Base of the command engines; a command with no registered handler does nothing.
	/// </summary>
	public class CommandEngineBase : ICommandEngine
	{
		public virtual object Execute(string pCommandName, object pData)
		{
			return null;
		}
	}
}
