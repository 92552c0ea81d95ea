/*
 * Posts a log record made of an id, such as TraceLog or LobbyLog, and a piece of JSON text.
 */
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class DevLog : CommandBase<DevLog.Request, DevLog.Response>
    {
        public const string TraceLog = "BattleLog";
        public const string LobbyLog = "LobbyLog";

        /// <summary>
        /// Only id and data go out, with data parsed so it nests as JSON rather than as a string.
        /// Unlike the base payload, this does not run onSend.
        /// </summary>
        public override string RequestPayload()
        {
            var json = new JsonData();
            json["id"] = request.id;
            json["data"] = JsonMapper.ToObject(request.data);
            return json.ToJson();
        }

        public class Request : RequestBase<Request>
        {
            public string id;

            public string data;
        }

        public class Response : ResponseBase<Response>
        {
        }
    }
}
