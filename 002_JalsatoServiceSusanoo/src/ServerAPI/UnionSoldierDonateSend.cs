/*
 * Sends a serial, a target player and an event time; the response returns donation records and a
 * result code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionSoldierDonateSend : CommandBase<UnionSoldierDonateSend.Request, UnionSoldierDonateSend.Response>
	{
		public class Request : RequestBase<Request>
		{
			public ulong serial;
			public ulong target_player_id;
			public long event_time;
		}

		public class Response : ResponseBase<Response>
		{
			public Union.Donation[] donations;

			public uint code;
		}
	}
}
