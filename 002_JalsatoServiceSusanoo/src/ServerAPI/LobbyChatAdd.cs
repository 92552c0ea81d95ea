/*
 * Posts a comment to the lobby named by lobby_id; the response carries a union_id.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class LobbyChatAdd : CommandBase<LobbyChatAdd.Request, LobbyChatAdd.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
            public string lobby_id;

            public string comment;
        }
        #endregion
        #region Response class
        public class Response : ResponseBase<Response>
        {
            public ulong union_id;
        }
        #endregion

    }
}
