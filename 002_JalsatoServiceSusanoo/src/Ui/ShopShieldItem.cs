/*
 * Holds one shield item's id, availability flag, availability time and use interval in public
 * fields. Nothing here derives the flag from the two times.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class ShopShieldItem
    {
        public uint fieldObjectId;
        public bool available;
        public long availableTime;
        public long useInterval;

        public ShopShieldItem(uint fieldObjectId, bool available, long availableTime, long useInterval)
        {
            this.fieldObjectId = fieldObjectId;
            this.available = available;
            this.availableTime = availableTime;
            this.useInterval = useInterval;
        }
    }
}
