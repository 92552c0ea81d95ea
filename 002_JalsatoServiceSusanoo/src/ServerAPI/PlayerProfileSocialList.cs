using System;
using System.Collections.Generic;
using Jalsato;

////
//// Susano'o Client API classes for PlayerProfileSocialList
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /player/profile/social_list<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: リスト交換<br />
	/// API領域: プレイヤープロフィール<br />
	/// </summary>
	public class PlayerProfileSocialList : CommandBase<PlayerProfileSocialList.Request, PlayerProfileSocialList.Response>
	{

		/// <summary>
		/// Sent as its int value, so 0 and 1 are the numbers the server receives.
		/// </summary>
		public enum Type : int
		{
			ALL = 0, //ALL
			FACEBOOK = 1, //Facebook

		}

		public List<ulong> playerIdBuffer = new List<ulong>();
		public List<Type> typeBuffer = new List<Type>();

		public void SetParameter(List<ulong> playerIds, Type type)
		{
			// Keeps the caller's list itself, not a copy, so later changes to it show up in the
			// payload.
			playerIdBuffer = playerIds;
			// Types are appended while ids are replaced, so each call adds one more type entry.
			typeBuffer.Add(type);
		}
		
		public override string RequestPayload()
		{
			// Both lists are cleared first, so repeated RequestPayload calls do not duplicate
			// entries.
			request.player_ids.Clear();
			request.types.Clear();
			
			foreach (ulong id in playerIdBuffer)
			{
				request.player_ids.Add(id);
			}

			foreach (Type t in typeBuffer)
			{
				request.types.Add((int)t);
			}

			return base.RequestPayload();
		}
		#region Request class

		public new class Request : RequestBase<PlayerProfileSocialList.Request>
		{
			/// <summary>
			/// プレイヤーID配列
			/// </summary>
			public List<ulong> player_ids = new List<ulong>();

			/// <summary>
			/// 種別配列
			/// </summary>
			public List<int> types = new List<int>();
		} // end RequestBase<PlayerProfileSocialList.Request>

		#endregion // Request class

		#region Response class

		public new class Response : ResponseBase<PlayerProfileSocialList.Response>
		{
		} // end ResponseBase<PlayerProfileSocialList.Response>

		#endregion // Response class
	} // end PlayerProfileSocialList
} // end namespace Jalsato.Service.Susanoo.ServerAPI
