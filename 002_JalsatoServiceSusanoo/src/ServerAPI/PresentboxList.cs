using Jalsato;

////
//// Susano'o Client API classes for PresentboxList
////
namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// Post対象クラス: /presentbox/list<br />
	/// GET/PUT/POST/DELETE可否: POST解放<br />
	/// Processing: プレゼントbox取得<br />
	/// API領域: プレゼントboxインターフェイス<br />
	/// </summary>
	public class PresentboxList : CommandBase<PresentboxList.Request, PresentboxList.Response>
	{
		#region Request class

		/// <summary>
		/// limit is a ushort, so it is 0 when left unset and at most 65535.
		/// </summary>
		public new class Request : RequestBase<PresentboxList.Request>
		{
			/// <summary>
			/// 取得件数(nullの場合は無制限)
			/// </summary>
			public ushort limit;
			
			/// <summary>
			/// 処理タイムスタンプ(時間経過して消費になるリソースも一括検証のため再度検査するときにつかう) (可変)
			/// </summary>
			public long event_time;
		} // end RequestBase<PresentboxList.Request>

		#endregion // Request class

		#region Response class

		/// <summary>
		/// Declares no fields of its own.
		/// </summary>
		public new class Response : ResponseBase<PresentboxList.Response>
		{
		} // end ResponseBase<PresentboxList.Response>

		#endregion // Response class
	} // end PresentboxList
} // end namespace Jalsato.Service.Susanoo.ServerAPI
