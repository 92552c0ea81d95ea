/*
 * Sends several player ids together with a lobby id, a host string and a world field id; the
 * response adds no fields to the base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class LobbyPlayerInvite : CommandBase<LobbyPlayerInvite.Request, LobbyPlayerInvite.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
            public ulong[] player_ids;

            public ulong lobby_id;

            public string host;

            public uint master_world_field_id;
        }
        #endregion
        #region Response class
        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
