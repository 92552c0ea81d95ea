/*
 * Fetches the field of the player named by player_id; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldGet : CommandBase<PlayerFieldGet.Request, PlayerFieldGet.Response>
    {
        #region Request class

        public class Request : RequestBase<Request>
        {
            public ulong player_id;
        }
        #endregion
        #region Response class

        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
