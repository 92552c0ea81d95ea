/*
 * Sends an empty request and reads back players, a list of entries that each hold a player id and
 * a name.
 */
using System.Collections.Generic;
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class DevPlayerAll : CommandBase<DevPlayerAll.Request, DevPlayerAll.Response>
    {
        #region Request class
        public class Request : RequestBase<Request>
        {

        }
        #endregion
        #region Response class
        public class Response : ResponseBase<Response>
        {
            public List<Player> players;

            #region Player class
            public class Player
            {
                public ulong player_id;

                public string name;
            }
            #endregion

        }
        #endregion
    }
}
