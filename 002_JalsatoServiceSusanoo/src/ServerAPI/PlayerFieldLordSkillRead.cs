/*
 * Sends a master_field_object_id and an opened skill tier held as a ushort; the response adds no
 * fields to the base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldLordSkillRead : CommandBase<PlayerFieldLordSkillRead.Request, PlayerFieldLordSkillRead.Response>
    {
        #region Request class

        public class Request : RequestBase<Request>
        {
            public uint master_field_object_id;

            public ushort opened_skill_tier;
        }
        #endregion
        #region Response class

        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
