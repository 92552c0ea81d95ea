/*
 * Sends an invite code to the server. The response holds a result code, with five named values
 * from 900001 to 901005, and an array of CampaignResult entries.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class CampaignInviteSet : CommandBase<CampaignInviteSet.Request, CampaignInviteSet.Response>
    {
        public class Request : RequestBase<Request>
        {
            public string invite_code;
        }

        public class Response : ResponseBase<Response>
        {
            public enum Code
            {
                InviteNotActive = 900001,
                InviteInvalidFormat = 901002,
                InviteAlreadyInput = 901003,
                InviteNotFound = 901004,
                InviteOwnerNotValid = 901005
            }

            public Code code;
            public CampaignResult[] result;
        }
    }
}
