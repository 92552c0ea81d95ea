/*
 * Requests master data for one category and language, with version, client version and type
 * strings; the response adds no fields.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class MasterAll : CommandBase<MasterAll.Request, MasterAll.Response>
    {
        public class Request : RequestBase<Request>
        {
            public int master_category;

            public int language;

            public string version;

            public string client_version;

            public string type;
        }

        public class Response : ResponseBase<Response>
        {
        }
    }
}
