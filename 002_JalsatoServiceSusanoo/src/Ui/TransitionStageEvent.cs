namespace Jalsato.Service.Susanoo.Ui
{
	using LWF;

	/// <summary>
	/// Event type names dispatched by the transition views. ON_END is also sent by
	/// TransitionStageLoop.
	/// </summary>
	class TransitionStageEvent
	{
		/// <summary>
		/// ループアニメ到達時。
		///
		/// @see EventManager.ListenerDelegate.type
		/// </summary>
		public static readonly string ON_LOOP = "ON_LOOP_TransitionStageEvent"; //$NON-NLS-0$

		/// <summary>
		/// 画面FOUT完了時。
		///
		/// @see EventManager.ListenerDelegate.type
		/// </summary>
		public static readonly string ON_END = "ON_END_TransitionStageEvent"; //$NON-NLS-0$
	}
}
