/*
 * Starts a battle through the realtime client. Send first installs a handler for the PvP init
 * reply, then starts a random or revenge match and passes the resource snapshots from client_data.
 * The handler forwards the raw JSON, then raises onReceive with a status it derives itself.
 */
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.ServerAPI
{
	using System;
	using RtsResponse = RtsClient.RtsResponse;

	public class RtsBattlePlayerStart : BattlePlayerStart, IRtsCommand
	{
		/// <summary>
		/// Starts as an empty delegate, so it can be raised without a null check.
		/// </summary>
		public event System.Action<ICommand, RtsClient.RtsResponse> onReceive = delegate {};
		public System.Action<string> onReceivedPvp;

		public void Send ()
		{
			// The handler is assigned with =, not added with +=; the optional onReceivedPvp gets
			// the raw JSON before it is parsed.
			Rts.SharedInstance().RtsMain.OnReceivedPvpInit = (string json) =>
			{
				if(onReceivedPvp != null)
				{
					onReceivedPvp(json);
				}

				
				JsonData respJson = JsonMapper.ToObject(json);
				// status becomes 1 only when the JSON status is 1 and code is 0; for example,
				// status 1 with code 3 gives 0.
				RtsResponse response = new RtsResponse
					{
						status = (((int)respJson["status"] == 1)
					     && ((int)respJson["code"] == 0) ? 1 : 0)
				};
				this.onReceive (this, response);
			};

			// A target id of 0 calls PvpRandomInit; any other id calls PvpRevengeInit with that id
			// and revenge_battle_id.
			if (this.request.target_player_id == 0)
			{
				Rts.SharedInstance().RtsMain.PvpRandomInit(request.client_data.materia_before, request.client_data.materia_after, request.client_data.orb_before, request.client_data.orb_after, request.client_data.crystal_before, request.client_data.crystal_after);
			}
			else
			{
				Rts.SharedInstance().RtsMain.PvpRevengeInit(request.target_player_id, request.client_data.revenge_battle_id, request.client_data.materia_before, request.client_data.materia_after, request.client_data.orb_before, request.client_data.orb_after, request.client_data.crystal_before, request.client_data.crystal_after);
			}
		}
	}
}
