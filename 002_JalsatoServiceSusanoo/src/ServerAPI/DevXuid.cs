/*
 * Sends a uuid to a fixed URL rather than AnimalMain's API root and reads back an x_uid value.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class DevXuid : CommandBase<DevXuid.Request, DevXuid.Response>
    {
        public override string Server
        {
            get { return "https://game-api.example/rest/"; }
        }

        public class Request : RequestBase<Request>
        {
            public string uuid;
        }

        public class Response : ResponseBase<Response>
        {
            public ulong x_uid;
        }
    }
}
