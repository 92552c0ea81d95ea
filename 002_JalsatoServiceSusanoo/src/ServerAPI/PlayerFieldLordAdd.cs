/*
 * Resource-based command that sends one master_field_object_id; the response adds no fields to the
 * base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordAdd : ResourceCommandBase<PlayerFieldLordAdd.Request, PlayerFieldLordAdd.Response>
    {
        #region Request class

        public class Request : ResourceRequest<Request>
        {
            public uint master_field_object_id;
        }
        #endregion
        #region Response class

        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
