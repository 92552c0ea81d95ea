/*
 * Sends one player_notification_announce_id; the response adds no fields to the base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class NotificationAnnounceDelete : CommandBase<NotificationAnnounceDelete.Request, NotificationAnnounceDelete.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
            public ulong player_notification_announce_id;
        }
        #endregion

        #region Response class
        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
