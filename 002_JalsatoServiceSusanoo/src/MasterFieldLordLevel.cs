/*
 * Per-level lord data keyed by each row's id: rune slot count, skill tier, skill points and
 * full-recovery time. Element has no Id property.
 */
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLordLevel :
    MasterBase<uint, MasterFieldLordLevel, MasterFieldLordLevel.Element>
{
    public class Element
    {
		public uint MasterFieldObjectLevelId { get; protected set; }
        public byte RuneSlotNum { get; protected set; }
        public byte SkillTier { get; protected set; }
        public ushort SkillPoint { get; protected set; }
        public long TimeToFullRecover { get; protected set; }
    }
}

}
