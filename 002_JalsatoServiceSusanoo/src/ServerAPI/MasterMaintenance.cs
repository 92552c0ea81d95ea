/*
 * Asks a fixed URL, instead of AnimalMain's API root, for maintenance state. The reply carries
 * is_in_maintenance and a message, read through the usual status handling.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class MasterMaintenance : CommandBase<MasterMaintenance.Request, MasterMaintenance.Response>
    {
        public override string Server
        {
            get { return "https://game-api.example/rest/"; }
        }

        #region Request class
        public class Request : RequestBase<Request>
        {

        }
        #endregion
        #region Response class
        public class Response : ResponseBase<Response>
        {
            public bool is_in_maintenance;

            public string message;
        }
        #endregion
    }
}
