using Jalsato;
using Rune = Jalsato.Service.Susanoo.UserData.Player.Rune;

////
//// Susano'o Client API classes for PlayerFieldRuneSet
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/field/rune_set<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: ルーン装着/交換<br />
	/// API領域: プレイヤーのフィールド操作<br />
	/// </summary>
	public class PlayerFieldRuneSet : CommandBase<PlayerFieldRuneSet.Request, PlayerFieldRuneSet.Response>
	{
		///////////////
		// properties

		public Rune rune { get; set; }

		///////////////
		// initialize method

		public void SetRune(Rune rune)
		{
			// SetRune must run before RequestPayload, which reads rune without a null check.
			this.rune = rune;
		}

		///////////////
		// other method

		public override string RequestPayload()
		{
			// Overwrites any player_rune_id set on request directly. The other three fields are
			// not filled here and must be set by the caller; unset_player_rune_id stays 0
			// otherwise.
			request.player_rune_id = rune.player_rune_id;

			return base.RequestPayload();
		}

		#region Request class

		public new class Request : RequestBase<PlayerFieldRuneSet.Request>
		{
			/// <summary>
			/// 施設ID
			/// </summary>
			public uint master_field_object_id;
			
			/// <summary>
			/// プレイヤールーンID
			/// </summary>
			public ulong player_rune_id;
			
			/// <summary>
			/// 施設ルーン枠INDEX
			/// </summary>
			public byte position;
			
			/// <summary>
			/// 外すプレイヤールーンID (force=true時のみ使用)
			/// </summary>
			public ulong unset_player_rune_id;
		} // end RequestBase<PlayerFieldRuneSet.Request>

		#endregion // Request class

		#region Response class

		public new class Response : ResponseBase<PlayerFieldRuneSet.Response>
		{
		} // end ResponseBase<PlayerFieldRuneSet.Response>

		#endregion // Response class
	} // end PlayerFieldRuneSet
} // end namespace Jalsato.Service.Susanoo.ServerAPI
