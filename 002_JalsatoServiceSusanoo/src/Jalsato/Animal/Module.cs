using Jalsato.Ville;

namespace Jalsato.Animal
{
	/// <summary>
	/// Base of the modules ModuleEngine creates by name; each works on the engine's Database.
	/// </summary>
	public abstract class Module
	{
		protected Database mDB;

		protected Module(Database pDB)
		{
			mDB = pDB;
		}
	}
}
