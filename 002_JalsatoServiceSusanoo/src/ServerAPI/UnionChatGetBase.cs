/*
 * Chat fetch request anchored on a base record's microtime and player id, with a limit; the
 * response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	using UnityEngine;

	public class UnionChatGetBase : CommandBase<UnionChatGetBase.Request, UnionChatGetBase.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong base_record_microtime;
			public ulong base_record_player_id;
			public uint limit;
		}

		public class Response : ResponseBase<Response>
		{
		}
	}
}
