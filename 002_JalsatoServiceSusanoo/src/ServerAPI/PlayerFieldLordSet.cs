/*
 * Plain command that sends a field layout id, a master_field_object_id and an event time; the
 * response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordSet : CommandBase<PlayerFieldLordSet.Request, PlayerFieldLordSet.Response>
    {
        #region Request class

        public class Request : RequestBase<Request>
        {
            public ulong field_layout_id;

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
