using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// A master table filled from the rows of its JSON array.
	/// </summary>
	public interface IMaster
	{
		void Load(JsonData pData);
	}
}
