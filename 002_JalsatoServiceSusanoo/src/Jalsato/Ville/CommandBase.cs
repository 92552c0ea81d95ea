namespace Jalsato.Ville
{
	/// <summary>
	/// A command registered in CommandEngine under a name.
	/// </summary>
	public abstract class CommandBase
	{
		public abstract object Run(object pData);
	}
}
