/*
 * Asks for one player by target_player_id; the response adds no fields to the base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class LobbyPlayerGet : CommandBase<LobbyPlayerGet.Request, LobbyPlayerGet.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
            public ulong target_player_id;
        }
        #endregion
        #region Response class
        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
