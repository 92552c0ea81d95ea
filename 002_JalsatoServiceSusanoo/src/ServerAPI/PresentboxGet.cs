using System.Collections.Generic;
using Jalsato;

////
//// Susano'o Client API classes for PresentboxGet
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /presentbox/get<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: 報酬受け取り処理<br />
	/// API領域: プレゼントboxインターフェイス<br />
	/// </summary>
	public class PresentboxGet : ResourceCommandBase<PresentboxGet.Request, PresentboxGet.Response>
	{

		/// <summary>
		/// Present ids only accumulate; nothing removes them from the buffer.
		/// </summary>
		private List<ulong> presentIdBuffer = new List<ulong>();
		public void Add(ulong presentId)
		{
			presentIdBuffer.Add(presentId);
		}

		public override string RequestPayload()
		{
			// Cleared first, so repeated payload builds do not duplicate ids.
			request.player_present_ids.Clear();
			
			foreach (ulong id in presentIdBuffer)
			{
				request.player_present_ids.Add(id);
			}
			
			return base.RequestPayload();
		}
		#region Request class

		/// <summary>
		/// RequestPayload does not fill event_time; the caller has to set it.
		/// </summary>
		public new class Request : ResourceRequest<PresentboxGet.Request>
		{
			/// <summary>
			/// 処理タイムスタンプ(電池変換など時間による効果の検算に使う) (可変)
			/// </summary>
			public long event_time;
			
			/// <summary>
			/// プレゼントID
			/// </summary>
			public List<ulong> player_present_ids = new List<ulong>();
		} // end ResourceRequest<PresentboxGet.Request>

		#endregion // Request class

		#region Response class

		public new class Response : ResponseBase<PresentboxGet.Response>
		{
		} // end ResponseBase<PresentboxGet.Response>

		#endregion // Response class
	} // end PresentboxGet
} // end namespace Jalsato.Service.Susanoo.ServerAPI
