/*
 * Leaves a union by id through the realtime client and raises onReceive with the leave reply.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	using UnionLeaveResponse = RtsClient.UnionLeaveResponse;
	
	public class RtsUnionLeave : UnionLeave, IRtsCommand
	{
		/// <summary>
		/// The empty default delegate lets onReceive be raised with no subscribers.
		/// </summary>
		public event System.Action<ICommand, RtsClient.RtsResponse> onReceive = delegate {};

		public void Send ()
		{
			Rts.SharedInstance().RtsMain.OnReceivedUnionLeave = (UnionLeaveResponse response) =>
			{
				this.onReceive (this, response);
			};
			Rts.SharedInstance().RtsMain.UnionLeave(request.union_id);
		}
	}
}
