/*
 * Lord skill effect table: each row ties a skill to a lord object and tier, with a cost, a
 * SkillType and an Effect amount. That amount is either a plain integer or, for Percent,
 * thousandths, and the display and HP helpers read it that way.
 */
using System;
using System.Collections.Generic;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLordSkillEffect :
    MasterBase<uint, MasterFieldLordSkillEffect, MasterFieldLordSkillEffect.Element>
{
    public enum SkillType : byte
    {
        IncreaseMaximumHp = 0,
        IncreaseDamage = 1,
        ReduceChargeTime = 2,
        IncreasePassiveSkillEffect = 3,
        IncreaseActiveSkillEffect = 4,
        IncreaseActiveSkillRepeat = 5,
        IncreaseActiveSkillRadius = 6,
        IncreaseActiveSkillDuration = 7,
        LordSpecific = 8,
        IncreaseActiveSkillMoveSpeed = 9,
        IncreaseMoveSpeed = 10,
        IncreaseAttackSpeed = 11,
        NotClassified = 12,
    }

    public enum EffectTypes : byte
    {
        Integer = 0,
        Percent = 1,
    }

	public static List<Element> GetSkillList(uint masterFieldObjectId, int skillTier)
	{
		List<Element> re = new List<Element>();
		// Matches come in All's order, which is unspecified; the list is not sorted.
		foreach(var element in All) {
			if (element.MasterFieldObjectId == masterFieldObjectId && element.SkillTier == skillTier) {
				re.Add(element);
			}
		}
		return re;
	}

    public class Element
    {
        public uint Id { get; protected set; }
        public uint Name { get; protected set; }
        public uint Description { get; protected set; }
        public uint MasterFieldObjectId { get; protected set; }
        public int SkillTier { get; protected set; }
        public ushort Cost { get; protected set; }
        public SkillType Type { get; protected set; }
        public ushort Effect { get; protected set; }
        public EffectTypes EffectType { get; protected set; }

        public float GetEffectNumberToShow()
        {
			float f = Effect;
			// Percent values divide by 10 before any type check, so 125 shows as 12.5. Otherwise
			// radius divides by 10, and charge time and duration divide by 1000, so 1500 shows as
			// 1.5.
			if (EffectType == EffectTypes.Percent) {
				return f /= 10;
			}

			switch(Type) {
			case SkillType.IncreaseActiveSkillRadius:
				return f /= 10;
			case SkillType.ReduceChargeTime:
			case SkillType.IncreaseActiveSkillDuration:
				return f /= 1000;
			default:
				break;
			}
			return f;
        }

		/// <summary>
		/// 取得できる最大体力を返す
		/// </summary>
        public int GetIncreasedHp(int baseHp)
        {
            if (Type != SkillType.IncreaseMaximumHp) {
                return 0;
            }

			// Percent reads Effect as thousandths and truncates. Effect 50 with baseHp 2000 gives
			// 100, matching the 5.0 that GetEffectNumberToShow displays. Other skill types give 0.
			if (EffectType == EffectTypes.Percent)
				return (int)(Effect / 1000.0f * baseHp);
			else
				return Effect;
        }
    }
}

}
