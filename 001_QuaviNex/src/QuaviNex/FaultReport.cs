namespace QuaviNex
{
	/// <summary>
	/// Fault report of the payment service.
	/// </summary>
	public class FaultReport : PluginObjectBase
	{
		public FaultReport(string json) : base(json)
		{
		}
	}
}
