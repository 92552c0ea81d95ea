/*
 * Sends an empty request to a fixed URL instead of AnimalMain's API root and reads back a uuid.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class DevInstall : CommandBase<DevInstall.Request, DevInstall.Response>
    {
        public override string Server
        {
            get { return "https://game-api.example/rest/"; }
        }

        public class Request : RequestBase<Request>
        {
        }

        public class Response : ResponseBase<Response>
        {
            public string uuid;
        }
    }
}
