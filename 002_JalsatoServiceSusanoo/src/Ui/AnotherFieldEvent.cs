namespace Jalsato.Service.Susanoo.Ui
{
    /// <summary>
    /// Event names for AnotherField; the class-name suffix keeps them distinct from other views'
    /// events.
    /// </summary>
    internal class AnotherFieldEvent
    {
		/// <summary>
		/// ホームへ戻る
		/// </summary>
		public const string BACK_HOME = "BACK_HOME_AnotherFieldEvent";
		
		/// <summary>
		/// 勢力情報
		/// </summary>
		public const string SHOW_UNION_INFO = "SHOW_UNION_INFO_AnotherFieldEvent";
		
		/// <summary>
		/// ランキング
		/// </summary>
		public const string SHOW_RANKING = "SHOW_RANKING_AnotherFieldEvent";
		
		/// <summary>
		/// 勧誘
		/// </summary>
		public const string INVITE_UNION = "INVITE_UNION_AnotherFieldEvent";
	}
}
