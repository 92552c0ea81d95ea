/*
 * Lord definition table. Each row holds a display order, numeric name and description values for a
 * passive and an active skill, seven parameters for each skill, and the active skill's charge
 * time. The string constants spell Element property names. GetLordListOrderByShowPosition returns
 * every row sorted by DisplayOrder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLord :
	MasterBase<uint, MasterFieldLord, MasterFieldLord.Element>
{
	/// <summary>
	/// Each prefix followed by 1 to 7 gives a parameter property name below. A property renamed
	/// without its constant no longer matches.
	/// </summary>
	public const string ACTIVE_SKILLS_PARAMETER_PROPERTY_PREFIX = "ActiveSkillParameter";
	public const string PASSIVE_SKILLS_PARAMETER_PROPERTY_PREFIX = "PassiveSkillParameter";

	public const string ACTIVE_SKILLS_CHARGETIME = "ActiveSkillChargeTime";

	public const string ACTIVE_SKILL_PARAMETER_1 = "ActiveSkillParameter1";
	public const string ACTIVE_SKILL_PARAMETER_2 = "ActiveSkillParameter2";
	public const string ACTIVE_SKILL_PARAMETER_3 = "ActiveSkillParameter3";
	public const string ACTIVE_SKILL_PARAMETER_4 = "ActiveSkillParameter4";
	public const string ACTIVE_SKILL_PARAMETER_5 = "ActiveSkillParameter5";
	public const string ACTIVE_SKILL_PARAMETER_6 = "ActiveSkillParameter6";
	public const string ACTIVE_SKILL_PARAMETER_7 = "ActiveSkillParameter7";

	public const string PASSIVE_SKILL_PARAMETER_1 = "PassiveSkillParameter1";
	public const string PASSIVE_SKILL_PARAMETER_2 = "PassiveSkillParameter2";
	public const string PASSIVE_SKILL_PARAMETER_3 = "PassiveSkillParameter3";
	public const string PASSIVE_SKILL_PARAMETER_4 = "PassiveSkillParameter4";
	public const string PASSIVE_SKILL_PARAMETER_5 = "PassiveSkillParameter5";
	public const string PASSIVE_SKILL_PARAMETER_6 = "PassiveSkillParameter6";
	public const string PASSIVE_SKILL_PARAMETER_7 = "PassiveSkillParameter7";

	public static List<Element> GetLordListOrderByShowPosition()
	{
		List<Element> re = new List<Element>();
		foreach(var element in All) {
			re.Add(element);
		}
		// List.Sort is unstable, so lords with equal DisplayOrder come out in no fixed order.
		re.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));
		return re;
	}

    public class Element
    {
		/// <summary>
		/// Element has no Id property, so a row's id column only sets its dictionary key and is
		/// skipped when properties are filled.
		/// </summary>
		public uint MasterFieldObjectId { get; protected set; }
        public int DisplayOrder { get; protected set; }

        public uint PassiveSkillName { get; protected set; }
		public uint PassiveSkillDescription { get; protected set; }
		public uint ActiveSkillName { get; protected set; }
		public uint ActiveSkillDescription { get; protected set; }

		public uint PassiveSkillParameter1 { get; protected set; }
		public uint PassiveSkillParameter2 { get; protected set; }
		public uint PassiveSkillParameter3 { get; protected set; }
		public uint PassiveSkillParameter4 { get; protected set; }
		public uint PassiveSkillParameter5 { get; protected set; }
		public uint PassiveSkillParameter6 { get; protected set; }
		public uint PassiveSkillParameter7 { get; protected set; }

		public uint ActiveSkillParameter1 { get; protected set; }
		public uint ActiveSkillParameter2 { get; protected set; }
		public uint ActiveSkillParameter3 { get; protected set; }
		public uint ActiveSkillParameter4 { get; protected set; }
		public uint ActiveSkillParameter5 { get; protected set; }
		public uint ActiveSkillParameter6 { get; protected set; }
		public uint ActiveSkillParameter7 { get; protected set; }

		public uint ActiveSkillChargeTime { get; protected set; }

		// 効果値に％が使われているか
		public bool IsPercent(uint target)
		{
			// Checks are by value: target is compared with the number stored in a parameter, so
			// any equal value passed in also counts. Ids not listed, plus 603000 and 604000,
			// return false. 608000, 611000, 612000 and 613000 throw NotImplementedException.
			// Example: for 614000, a target equal to PassiveSkillParameter4, ActiveSkillParameter2
			// or ActiveSkillParameter3 returns true.
			switch (MasterFieldObjectId) {
			case 602000: if (target == PassiveSkillParameter3) { return true; } break;
			case 603000: break;
			case 604000: break;
			case 605000: if (target == PassiveSkillParameter4) { return true; } break;
			case 609000: if (target == ActiveSkillParameter2) { return true; } break;
			case 610000: if (target == ActiveSkillParameter2) { return true; } break;
			case 600000: case 601000: case 606000: case 607000: if (target == PassiveSkillParameter4) { return true; } break;
			case 608000: case 611000: case 612000: case 613000: throw new System.NotImplementedException("Not Implemented");
			case 614000: if (target == PassiveSkillParameter4 || target == ActiveSkillParameter2 || target == ActiveSkillParameter3) { return true; } break;
			}
			return false;
		}
    }
}

}
