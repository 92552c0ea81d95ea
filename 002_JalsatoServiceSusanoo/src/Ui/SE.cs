namespace Jalsato.Service.Susanoo.Ui
{
	/// <summary>
	/// Sound ids of the UI effects.
	/// </summary>
	public enum SE : uint
	{
		TAP = 91,
	}
}
