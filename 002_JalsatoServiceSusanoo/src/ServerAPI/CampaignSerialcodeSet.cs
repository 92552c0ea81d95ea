/*
 * Sends a prefix code together with a serial code. The response holds a result code, with five
 * named values from 902001 to 902005, and an array of CampaignResult entries like the invite
 * command's.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class CampaignSerialcodeSet : CommandBase<CampaignSerialcodeSet.Request, CampaignSerialcodeSet.Response>
    {
        public class Request : RequestBase<Request>
        {
            public string prefix_code;

            public string serialcode;
        }

        public class Response : ResponseBase<Response>
        {
            public enum Code
            {
                SerialCodeInvalid = 902001,
                SerialCodeAlreadyUsed = 902002,
                SerialCodeInputLimitation = 902003,
                SerialCodeInvalidCampaignCode = 902004,
                SerialCodeCampaignNotActive = 902005
            }

            public Code code;
            public CampaignResult[] result;
        }
    }
}
