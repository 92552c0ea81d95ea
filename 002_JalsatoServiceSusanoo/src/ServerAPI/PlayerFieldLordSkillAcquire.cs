/*
 * Sends an object id, a skill effect id, the skill points before and after as ushort values, and
 * an event time. The response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordSkillAcquire : CommandBase<PlayerFieldLordSkillAcquire.Request, PlayerFieldLordSkillAcquire.Response>
    {
        #region Request class

        public class Request : RequestBase<Request>
        {
            public uint master_field_object_id;

            public uint master_field_lord_skill_effect_id;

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
