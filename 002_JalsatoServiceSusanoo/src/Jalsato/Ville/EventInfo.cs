namespace Jalsato.Ville
{
	/// <summary>
	/// An event by name, with its data and the movie arguments attached when it fired.
	/// </summary>
	public class EventInfo
	{
		public string Name { get; private set; }
		public object Data { get; private set; }
		public object[] AttachedData { get; private set; }

		public EventInfo(string pName, object pData) : this(pName, pData, null) { }

		public EventInfo(string pName, object pData, object[] pAttachedData)
		{
			Name = pName;
			Data = pData;
			AttachedData = pAttachedData;
		}
	}
}
