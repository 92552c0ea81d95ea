/*
 * Creates a union through the realtime client. Send installs a reply handler, then passes the
 * resource snapshots and the union settings held in the request.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	using UnionCreateResponse = RtsClient.UnionCreateResponse;

	public class RtsUnionAdd : UnionAdd, IRtsCommand
	{
		public event System.Action<ICommand, RtsClient.RtsResponse> onReceive = delegate {};
		
		public System.Action<UnionCreateResponse> onReceiveUnionAdd;

		public void Send ()
		{
			Rts.SharedInstance().RtsMain.OnReceivedUnionCreate = (UnionCreateResponse response) =>
			{
				// The optional onReceiveUnionAdd runs before the general onReceive, and both get
				// the same response object.
				if(onReceiveUnionAdd != null)
				{
					onReceiveUnionAdd(response);
				}

				this.onReceive (this, response);
			};
			Rts.SharedInstance().RtsMain.UnionCreate(
				request.materia_before, request.materia_after,
				request.orb_before, request.orb_after,
				request.crystal_before, request.crystal_after,
				request.union_name,
				request.master_field_object_id,
				request.message,
				request.qualify,
				request.required_trophy,
				request.talk,
				request.style);
		}
	}
}
