/*
 * Recipe table keyed by id. Each row links a MasterFieldObjectId and MasterWorldFieldId with the
 * magic points required, an unlock level and the rarity of three runes.
 */
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLordRecipe :
    MasterBase<uint, MasterFieldLordRecipe, MasterFieldLordRecipe.Element>
{
	/// <summary>
	/// Rarity columns may hold the number, as 2 for SRare, or the exact member name.
	/// </summary>
	public enum RarityRank : byte
	{
	    Normal = 0,
	    Rare = 1,
	    SRare = 2,
	    URare = 3,
	}

    public class Element
    {
		public uint Id { get; protected set; }
        public uint Name { get; protected set; }
        public uint Description { get; protected set; }
        public string Icon { get; protected set; }
        public uint MasterFieldObjectId { get; protected set; }
        public uint MasterWorldFieldId { get; protected set; }
        public ushort RequiredMagicPoint { get; protected set; }
        public RarityRank RuneRarity1 { get; protected set; }
        public RarityRank RuneRarity2 { get; protected set; }
        public RarityRank RuneRarity3 { get; protected set; }
        public ushort LevelUnlock { get; protected set; }
    }
}

}
