using System.Collections.Generic;

namespace Jalsato.Ville
{
	public interface IDatabase
	{
		// Returns all the values in a given column in a database.
		List<T> GetAllColumnValues<T>(string pRootIdentifier, string pFieldName);
	}
}
