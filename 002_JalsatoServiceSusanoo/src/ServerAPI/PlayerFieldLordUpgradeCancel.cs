/*
 * Has the same request fields as PlayerFieldLordUpgrade under its own class name and endpoint; the
 * response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordUpgradeCancel : ResourceCommandBase<PlayerFieldLordUpgradeCancel.Request, PlayerFieldLordUpgradeCancel.Response>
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
