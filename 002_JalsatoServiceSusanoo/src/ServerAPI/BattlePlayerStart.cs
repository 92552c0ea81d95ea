/*
 * Command built on ResourceCommandBase. Its request names a target player and carries client_data
 * with an event time, paired before and after values for three amounts, and a revenge battle id.
 * battleengine_data is sent as an empty object, and the response adds no fields.
 */
using Jalsato.Ville.LitJson;
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class BattlePlayerStart : ResourceCommandBase<BattlePlayerStart.Request, BattlePlayerStart.Response>
    {
        public class Request : ResourceRequest<Request>
        {
            public ulong target_player_id;

            public Request.BattleEngineData battleengine_data = new Request.BattleEngineData();

            public Request.ClientData client_data = new Request.ClientData();

            public class BattleEngineData
            {
            }

            public class ClientData
            {
                public long event_time;

                public long materia_before;

                public long materia_after;

                public long orb_before;

                public long orb_after;

                public long crystal_before;

                public long crystal_after;

                public ulong revenge_battle_id;
            }
        }

        public class Response : ResponseBase<Response>
        {
        }
    }
}
