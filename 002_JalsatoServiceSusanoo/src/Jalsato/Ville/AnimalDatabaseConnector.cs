/*
 * GetInstance creates a connector, with its own Database, on the first request for a name and
 * returns that same connector afterwards. DestroyAll only empties the static map, so references
 * held by callers keep working and later calls start new databases. Observers attach to and detach
 * from that Database.
 */
using System.Collections.Generic;

namespace Jalsato.Ville
{
	/// <summary>
	/// One Database per name, shared by every caller that asks for that name until DestroyAll.
	/// </summary>
	public class AnimalDatabaseConnector
	{
		private static Dictionary<string, AnimalDatabaseConnector> mInstances = new Dictionary<string, AnimalDatabaseConnector>();

		private Database mDatabase = new Database();

		public static AnimalDatabaseConnector GetInstance(string pName)
		{
			AnimalDatabaseConnector connector;
			if (!mInstances.TryGetValue(pName, out connector)) {
				connector = new AnimalDatabaseConnector();
				mInstances[pName] = connector;
			}
			return connector;
		}

		public static void DestroyAll()
		{
			mInstances.Clear();
		}

		public Database GetDatabase()
		{
			return mDatabase;
		}

		public void AttachToDatabase(IObserver pObserver)
		{
			mDatabase.Attach(pObserver);
		}

		public void DetachFromDatabase(IObserver pObserver)
		{
			mDatabase.Detach(pObserver);
		}
	}
}
