namespace QuaviNex
{
	/// <summary>
	/// Balances listed by expiry date.
	/// </summary>
	public class BalanceList : PluginObjectBase
	{
		public BalanceList(string json) : base(json)
		{
		}
	}
}
