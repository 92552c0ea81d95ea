/*
 * Skill tier table keyed by id: each row links a field object and tier level to a skill id, with a
 * learning cost and a Locked byte.
 */
using Jalsato.Service.Susanoo;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLordSkillTier :
    MasterBase<uint, MasterFieldLordSkillTier, MasterFieldLordSkillTier.Element>
{
    public class Element
    {
		public uint Id { get; protected set; }
        public uint FieldObjectId { get; protected set; }
        public byte TierLevel { get; protected set; }
        public uint SkillId { get; protected set; }
        public uint LearningCost { get; protected set; }
        public byte Locked { get; protected set; }

    }
}

}
