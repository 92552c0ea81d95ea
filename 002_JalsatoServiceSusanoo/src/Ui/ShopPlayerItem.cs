/*
 * Holds one shop item's purchase state and build counts in public fields, with a nested enum of
 * four purchase states.
 */
namespace Jalsato.Service.Susanoo.Ui
{
    public class ShopPlayerItem
    {
        public uint fieldObjectId;
        public ItemState state;
        /// <summary>
        /// Nothing here keeps buildNum at or below maxBuildNum, so callers must enforce that.
        /// </summary>
        public uint buildNum;
        public uint maxBuildNum;

        public ShopPlayerItem(uint fieldObjectId, ItemState state, uint buildNum, uint maxBuildNum)
        {
            this.fieldObjectId = fieldObjectId;
            this.state = state;
            this.buildNum = buildNum;
            this.maxBuildNum = maxBuildNum;
        }

        public enum ItemState
        {
            New,
            CanPurchase,
            Locked,
            Purchased,
        }
    }
}
