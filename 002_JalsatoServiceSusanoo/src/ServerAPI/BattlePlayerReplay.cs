/*
 * Command whose request names one battle by battle_id; the response adds nothing to the base
 * fields.
 */
using Jalsato.Ville.LitJson;
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class BattlePlayerReplay : CommandBase<BattlePlayerReplay.Request, BattlePlayerReplay.Response>
    {
        public class Request : RequestBase<Request>
        {
            public ulong battle_id;
        }

        public class Response : ResponseBase<Response>
        {

        }
    }
}
