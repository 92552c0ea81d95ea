/*
 * Works like LobbyPlayerInvite but without player ids, sending a lobby id, a host string and a
 * world field id. The response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class LobbyUnionInvite : CommandBase<LobbyUnionInvite.Request, LobbyUnionInvite.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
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
