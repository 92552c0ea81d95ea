/*
 * Resource-based command that sends a master_field_object_id and an event time; the response adds
 * no fields to the base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordRecoverShorten : ResourceCommandBase<PlayerFieldLordRecoverShorten.Request, PlayerFieldLordRecoverShorten.Response>
    {
        #region Request class

        public class Request : ResourceRequest<Request>
        {
            public uint master_field_object_id;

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
