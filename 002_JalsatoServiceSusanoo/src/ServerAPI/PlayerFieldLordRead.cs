/*
 * Plain command that sends one master_field_object_id, without the resource request base used by
 * several sibling commands; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordRead : CommandBase<PlayerFieldLordRead.Request, PlayerFieldLordRead.Response>
    {
        #region Request class

        public class Request : RequestBase<Request>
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
