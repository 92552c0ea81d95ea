namespace Jalsato.Service.Susanoo.ServerAPI {
	public class Mission {

		/// <summary>
		/// Values are the implicit 0..4 in declaration order, so inserting a member renumbers every
		/// member after it.
		/// </summary>
		public enum Status : ushort {
			NotStarted,						// 0 ミッション未達成
			InProgress,						// 1 ミッション挑戦中
			CompletedButUnseen,				// 2 ミッション達成済み・画面表示前
			CompletedAndSeen,				// 3 ミッション達成済み・画面表示済み（クリア時のみ）
			CompletedAndRewarded,			// 4 ミッション達成済み・報酬を回収済み（クリア時のみ）
		}

		public class Parameter
		{
			/// <summary>
			/// Rejects any requirement below 1, meaning 0 or negative, with
			/// InvalidOperationException naming the parameter id.
			/// </summary>
			public void ValidateRequirement()
			{
				if (1 > requirement) {
					string message = "Invalid parameter requirement (master_mission_parameter_id:" + master_mission_parameter_id + " requirement:" + requirement + ")";
					throw new System.InvalidOperationException(message);
				}
			}
			/// <summary>
			/// マスターミッションパラメータID
			/// </summary>
			public uint master_mission_parameter_id;

			/// <summary>
			/// ミッションパラメータ状態
			/// </summary>
			public Mission.Status status;

			/// <summary>
			/// 自己申告進捗度 (0 or requirement)
			/// </summary>
			public long progress;

			/// <summary>
			/// 達成要求値
			/// </summary>
			public long requirement;
		}

		/// <summary>
		/// マスターミッションID
		/// </summary>
		public uint master_mission_id;

		/// <summary>
		/// 状態
		/// </summary>
		public Mission.Status status;

		/// <summary>
		/// ミッションパラメータ
		/// </summary>
		public Mission.Parameter[] parameter;

		// CompletedAndRewarded || CompletedAndSeen || CompletedButUnseen
		static public bool IsStatusClear(Mission.Status s)
		{
			return Mission.Status.CompletedAndRewarded == s || Mission.Status.CompletedAndSeen == s || Mission.Status.CompletedButUnseen == s;
		}

		// NotStarted || InProgress || CompletedButUnseen
		static public bool IsStatusRead(Mission.Status s)
		{
			// CompletedButUnseen satisfies both this check and IsStatusClear.
			return Mission.Status.NotStarted == s || Mission.Status.InProgress == s || Mission.Status.CompletedButUnseen == s;
		}
	}
}
