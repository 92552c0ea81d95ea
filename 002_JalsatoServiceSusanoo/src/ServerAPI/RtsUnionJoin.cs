/*
 * Joins a union by id through the realtime client; the reply goes first to the optional
 * onReceiveUnionJoin, then to onReceive.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	public class RtsUnionJoin : UnionJoin, IRtsCommand
	{
		/// <summary>
		/// The empty default delegate lets the handler raise onReceive even when no one subscribes.
		/// </summary>
		public event System.Action<ICommand, RtsClient.RtsResponse> onReceive = delegate {};
		
		public System.Action<RtsClient.UnionJoinResponse> onReceiveUnionJoin;

		public void Send ()
		{
			Rts.SharedInstance().RtsMain.OnReceivedUnionJoin = (RtsClient.UnionJoinResponse response) =>
			{
				if(onReceiveUnionJoin != null)
				{
					onReceiveUnionJoin(response);
				}

				this.onReceive (this, response);
			};
			Rts.SharedInstance().RtsMain.UnionJoin(request.union_id);
		}
	}
}
