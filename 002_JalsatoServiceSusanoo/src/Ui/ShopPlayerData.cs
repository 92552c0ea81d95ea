/*
 * Holds a player's levels, currency amounts and per-category shop item states in public fields.
 */
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Ui
{
    public class ShopPlayerData
    {
        public uint playerLV;
        public uint palaceLV;
        public ulong orb;
        public ulong materia;
        public uint gem;
        public uint trophy;
        public Dictionary<string, Dictionary<uint, ShopPlayerItem>> items;

        public ShopPlayerData(uint playerLV, uint palaceLV, ulong orb, ulong materia, uint gem, uint trophy,
            Dictionary<string, Dictionary<uint, ShopPlayerItem>> items)
        {
            this.playerLV = playerLV;
            this.palaceLV = palaceLV;
            this.orb = orb;
            this.materia = materia;
            this.gem = gem;
            this.trophy = trophy;
            // Copies only the outer dictionary, so adding or removing a category here leaves the
            // caller's dictionary untouched. The inner dictionaries and their ShopPlayerItem
            // objects are still shared, and a null items argument throws.
            this.items = new Dictionary<string, Dictionary<uint, ShopPlayerItem>>(items);
        }
    }
}
