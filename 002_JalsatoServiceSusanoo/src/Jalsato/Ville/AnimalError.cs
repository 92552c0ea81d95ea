namespace Jalsato.Ville
{
	/// <summary>
	/// Error codes of AnimalException.
	/// </summary>
	public static class AnimalError
	{
		public const string TIME_CHANG = "TIME_CHANG";
	}
}
