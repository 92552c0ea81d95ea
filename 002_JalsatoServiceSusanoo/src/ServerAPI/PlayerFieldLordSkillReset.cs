/*
 * Resource-based command that sends an object id (a ulong here), the skill points before and
 * after, and an event time. The response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordSkillReset : ResourceCommandBase<PlayerFieldLordSkillReset.Request, PlayerFieldLordSkillReset.Response>
    {
        #region Request class

        public class Request : ResourceRequest<Request>
        {
            public ulong master_field_object_id;

            public ushort skill_point_before;

            public ushort skill_point_after;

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
