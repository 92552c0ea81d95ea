namespace SoundCommand
{
	/// <summary>
	/// Ids of the system sound effects, passed to SusanooSoundEngine.Play.
	/// </summary>
	public static class ESusanooSE
	{
		public const uint SE_SYSTEM_04 = 4;
		public const uint SE_SYSTEM_44 = 44;
		public const uint SE_SYSTEM_45 = 45;
	}
}
