/*
 * One returned entry: an item id, a present type and a quantity.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class CampaignResult
    {
        public uint master_item_id;

        public UserData.Player.Present.Type type;

        public uint quantity;
    }
}
