/*
 * Chat fetch keyed by a lobby, a base record's microtime and player id, and a limit.
 * LobbyChatNewGet and LobbyChatOldGet inherit it unchanged. Because the endpoint comes from the
 * runtime class name, each subclass sends this same request to its own path.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class LobbyChatGetBase : CommandBase<LobbyChatGetBase.Request, LobbyChatGetBase.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
            public string lobby_id;

            public ulong base_record_microtime;

            public ulong base_record_player_id;

            public uint limit;
        }
        #endregion
        #region Response class
        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
