namespace Jalsato.Service.Susanoo.Ui
{
	public static class MasterTextData
	{
		/// <summary>
		/// Text ids by number, for MasterText.GetText.
		/// </summary>
		public static class ID
		{
			public const uint MSTXT_ID_111000021 = MasterText.INVADED;
		}
	}
}
