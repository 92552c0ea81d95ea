/*
 * Message shapes for a server command whose endpoint comes from this class's name. The request
 * sends an empty battleengine_data object and a client_data object with an event time and a world
 * field id, and the response adds no fields to the base.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class BattleNpcStart : CommandBase<BattleNpcStart.Request, BattleNpcStart.Response>
    {
        public class Request : RequestBase<Request>
        {
            public Request.BattleEngineData battleengine_data = new Request.BattleEngineData();

            public Request.ClientData client_data = new Request.ClientData();

            public class BattleEngineData
            {
            }

            public class ClientData
            {
                public long event_time;

                public uint master_world_field_id;
            }
        }

        public class Response : ResponseBase<Response>
        {

        }
    }
}
