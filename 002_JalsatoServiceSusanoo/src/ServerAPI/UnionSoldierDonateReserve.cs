/*
 * Sends unit records for a target player at an event time; the response returns a serial and a
 * result code.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class UnionSoldierDonateReserve : CommandBase<UnionSoldierDonateReserve.Request, UnionSoldierDonateReserve.Response>
	{
		public class Request : RequestBase<Request>
		{
			public Union.Unit[] union_units;
			public ulong target_player_id;
			public long event_time;
		}

		public class Response : ResponseBase<Response>
		{
			public ulong serial;
			public uint code;
		}
	}
}
