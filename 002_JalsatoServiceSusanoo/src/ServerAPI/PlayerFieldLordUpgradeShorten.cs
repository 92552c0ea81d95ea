/*
 * Resource-based command that sends an object id (a ulong here) and an event time; the response
 * adds no fields to the base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordUpgradeShorten : ResourceCommandBase<PlayerFieldLordUpgradeShorten.Request, PlayerFieldLordUpgradeShorten.Response>
    {
        #region Request class

        public class Request : ResourceRequest<Request>
        {
            public ulong master_field_object_id;

            public long event_time;
        }
        #endregion
        #region Response class

        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
