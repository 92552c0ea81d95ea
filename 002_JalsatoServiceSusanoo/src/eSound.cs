namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Sound ids of the treasure lottery.
	/// </summary>
	public enum eSound : uint
	{
		GACHA_SCASH = 56,
	}
}
