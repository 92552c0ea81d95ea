/*
 * Fetches the player field. use_master is 0 unless SetUseMaster is called, which sets it to 1
 * before sending.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldAll : CommandBase<PlayerFieldAll.Request, PlayerFieldAll.Response>
    {
        #region Request class

        public class Request : RequestBase<Request>
        {
            public int use_master;

            public void SetUseMaster()
            {
                use_master = 1;
            }
        }
        #endregion
        #region Response class

        public class Response : ResponseBase<Response>
        {
        }
        #endregion
    }
}
