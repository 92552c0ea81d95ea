/*
 * Lobby session state: user and ready-state handlers, lobby, field and own player ids, lobby type,
 * field, UI status and RTS client.
 */
namespace Jalsato.Service.Susanoo.UserData {
	public partial class Data {
		public partial class LobbyInfo {
			public AddUser addUser;
			public UpdateUser updateUser;
			public RemoveUser removeUser;
			public SetReady setReady;
			public UnsetReady unsetReady;
			public ulong lobbyId;
			public uint fieldId;
			public ulong ownPlayerId;
			public Type type;
			public Player.World.Map.Area.Field field;
			public UiStatus status;
			public RtsClient rts;
		}
	}
}
