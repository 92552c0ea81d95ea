/*
 * Lists announcements. device_type is a byte that defaults to 1 unless the caller changes it
 * before sending.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class NotificationAnnounceList : CommandBase<NotificationAnnounceList.Request, NotificationAnnounceList.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
            public byte device_type=1;
        }
        #endregion

        #region Response class
        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
