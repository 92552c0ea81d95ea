// Stands in for the game server's notices: the signed-in player's announcements and union notices.
using System;
using System.Collections.Generic;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// The player's "announce_notifications" and "union_notifications" lists (player.json) are
	/// what notification/announce/list and notification/union/list answer; a delete or an
	/// approval removes the notice it names; an approved join request's player (player_id) joins the
	/// player's union, an approved invitation's union (union_id) takes the player in and is answered.
	/// A listed lobby invitation naming its sender (player_id) has his lobby open.
	/// </summary>
	public static class Notices
	{
		public static void Register(Dictionary<string, Action<JsonData, JsonData>> handlers, GameState state)
		{
			handlers["notification/announce/list"] = (req, rep) => {
				JsonData notices = Json.Get(state.Player, "announce_notifications");
				for (int i = 0; notices != null && i < notices.Count; i++) {
					RtsCommands.InvitingLobby(state, notices[i]);
				}
				rep["notifications"] = Json.Copy(notices) ?? Json.Array();
			};
			handlers["notification/announce/delete"] = (req, rep) => Remove(state, "announce_notifications", "player_notification_announce_id", Json.ULong(req, "player_notification_announce_id"));
			handlers["notification/union/list"] = (req, rep) => rep["notifications"] = Json.Copy(Json.Get(state.Player, "union_notifications")) ?? Json.Array();
			handlers["union/member/approval"] = (req, rep) => {
				JsonData notices = state.Player["union_notifications"];
				for (int i = 0; i < notices.Count; i++) {
					if (Json.ULong(notices[i], "player_notification_union_id") != Json.ULong(req, "player_notification_union_id") || Json.Long(req, "approval") != 1) {
						continue;
					}
					JsonData asking = state.FindPlayer(Json.ULong(notices[i], "player_id"));
					if (asking != null) {
						asking["player"]["union_id"] = state.Player["player"]["union_id"];
					}
					if (Json.Long(notices[i], "type") == 4) {
						state.Player["player"]["union_id"] = notices[i]["union_id"];
						rep["union"] = RtsCommands.Union(state, Json.ULong(notices[i], "union_id"));
					}
				}
				Remove(state, "union_notifications", "player_notification_union_id", Json.ULong(req, "player_notification_union_id"));
			};
		}

		/// <summary>That player asks to join the player's union (a union notice of type 1).</summary>
		public static void JoinRequest(GameState state, JsonData player)
		{
			JsonData notice = UnionNotice(state, 1);
			notice["player_id"] = (long)Json.ULong(player, "player_id");
			notice["player_name"] = Json.Str(player, "player_name");
			notice["master_personal_league_id"] = Json.Long(player, "personal_league_id");
		}

		/// <summary>That union invites the player (a union notice of type 4).</summary>
		public static void Invite(GameState state, JsonData union)
		{
			JsonData notice = UnionNotice(state, 4);
			notice["union_id"] = union["union_id"];
			notice["union_name"] = union["union_name"];
			notice["master_field_object_id"] = union["master_field_object_id"];
		}

		// A new unread union notice of that type in the player's list.
		static JsonData UnionNotice(GameState state, int type)
		{
			JsonData notice = Json.Object();
			notice["player_notification_union_id"] = (long)state.NextId++;
			notice["type"] = type;
			notice["checked"] = false;
			notice["opened_at"] = GameState.Now;
			state.Player["union_notifications"].Add(notice);
			return notice;
		}

		static void Remove(GameState state, string list, string idKey, ulong id)
		{
			JsonData notices = Json.Get(state.Player, list);
			JsonData kept = Json.Array();
			for (int i = 0; notices != null && i < notices.Count; i++) {
				if (Json.ULong(notices[i], idKey) != id) {
					kept.Add(notices[i]);
				}
			}
			state.Player[list] = kept;
		}
	}
}
