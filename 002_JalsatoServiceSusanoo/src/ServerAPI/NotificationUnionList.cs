/*
 * Requests the union notification list with no parameters of its own; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class NotificationUnionList : CommandBase<NotificationUnionList.Request, NotificationUnionList.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
        }
        #endregion

        #region Response class
        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
