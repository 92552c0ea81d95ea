/*
 * Fetches lobby chat by offset and limit instead of by a base record; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class LobbyChatRangeGet : CommandBase<LobbyChatRangeGet.Request, LobbyChatRangeGet.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
            public string lobby_id;

            public uint offset;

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
