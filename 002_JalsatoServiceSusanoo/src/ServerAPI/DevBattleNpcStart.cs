/*
 * Uses the same request and response shape as BattleNpcStart, but as a separate class it gets its
 * own endpoint from its name. client_data carries an event time and a world field id,
 * battleengine_data is sent as an empty object, and the response adds nothing.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class DevBattleNpcStart : CommandBase<DevBattleNpcStart.Request, DevBattleNpcStart.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {
            public Request.BattleEngineData battleengine_data = new Request.BattleEngineData();

            public Request.ClientData client_data = new Request.ClientData();

            #region BattleEngineData
            public class BattleEngineData
            {
            }
            #endregion

            #region ClientData
            public class ClientData
            {
                public long event_time;

                public uint master_world_field_id;
            }
            #endregion

        }
        #endregion

        #region Response class
        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
