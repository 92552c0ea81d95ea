/*
 * Rune effect table: each row says when an effect triggers, what it does, how its four integer
 * parameters are read and which one the UI shows. Ratio values are stored in thousandths, so the
 * stat helpers divide by 1000 and the display helpers divide by 10, so 150 shows as 15.
 * GetDamageToIncreaseForEquippedLord also consults MasterFieldLordRuneEffectTarget.
 */
using System;
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
public class MasterFieldLordRuneEffect :
	MasterBase<uint, MasterFieldLordRuneEffect, MasterFieldLordRuneEffect.Element>
{
	public enum Uis : int
	{
		ActionParameter1 = 1,
		ActionParameter2 = 2,
		ActionParameter3 = 3,
		ActionParameter4 = 4,
	}

	public enum ActionTypes : byte
	{
	    Point = 0,
	    Ratio = 1,
	    ProbabilityPoint = 2,
	    ProbabilityRatio = 3,
	    TimesPoint = 4,
	    TimesRatio = 5,
	}

	public enum Actions : ushort
	{
		NormalAttackUp = 0,
		NormalAttackSpeedUp = 1,
		NormalMoveSpeedUp = 2,
		SkillChargeUp = 3,
		SkillChargeSpeedUp = 4,
		HpMaxUp = 5,
		HpUp = 6,
		SurroundingAlliesDamageUp = 7,
		SurroungingAlliesMoveSpeedUp = 8,
		SurroundingAlliesHpUp = 9,
		AvoidDamage = 10,
		AvoidSkillDamage = 11,
		JumpWalls = 12,
		CriticalHit = 13,
		DamageAccumulation = 14,
		None = 15,
	}

	public enum TimingType : ushort
	{
		Initialization = 0,
		Attack = 1,
		SkillAttack = 2,
		Attacked = 3,
		FindRoute = 4,
		Update = 5,
		Death = 6,
	}

	public class Element
	{
		public uint Id { get; protected set; }
		public string Icon { get; protected set; }
		public uint Description { get; protected set; }
		public uint TargetId { get; protected set; }
		public TimingType Timing { get; protected set; }
		public Actions Action { get; protected set; }
		public ActionTypes ActionType { get; protected set; }
		public int ActionParameter1 { get; protected set; }
		public int ActionParameter2 { get; protected set; }
		public int ActionParameter3 { get; protected set; }
		public int ActionParameter4 { get; protected set; }
		public Uis Ui { get; protected set; }

		public bool ShouldAffectPoint()
		{
			// Point, ProbabilityPoint and TimesPoint. GetHumanReadableParameter1 shows these raw
			// and divides the others by 10.
			return ActionType == ActionTypes.Point || ActionType == ActionTypes.ProbabilityPoint || ActionType == ActionTypes.TimesPoint;
		}

		public bool UsesProbability()
		{
			return ActionType == ActionTypes.ProbabilityPoint || ActionType == ActionTypes.ProbabilityRatio;
		}

		int GetHumanReadableParameter1()
		{
			// ActionType.POINTであるか
			return ShouldAffectPoint() ? ActionParameter1 : ActionParameter1 / 10;
		}

		int GetHumanReadableParameter2()
		{
			return ActionParameter2;
		}

		int GetHumanReadableParameter3()
		{
			// For probability types ActionParameter3 is divided by 10, so 255 shows as 25 because
			// of integer division.
			return UsesProbability() ? ActionParameter3 / 10 : ActionParameter3;
		}

		int GetHumanReadableParameter4()
		{
			return ActionParameter4;
		}

		public int GetParameterToShow()
		{
			// Ui picks the parameter to show. A row without a ui column keeps 0, which is no
			// member, and throws here.
			switch (Ui) {
			case Uis.ActionParameter1:
				return GetHumanReadableParameter1();
			case Uis.ActionParameter2:
				return GetHumanReadableParameter2();
			case Uis.ActionParameter3:
				return GetHumanReadableParameter3();
			case Uis.ActionParameter4:
				return GetHumanReadableParameter4();
			default:
				throw new System.ArgumentException("invalid ui type");
			}
		}

		/// <summary>
		/// このルーンが持つ効果非発動時のHPを取得する
		/// </summary>
		/// <param name="baseHp">基礎HP</param>
		/// <returns>ルーン効果分の増加HP</returns>
		public int GetHpMaxToIncrease(int baseHp)
		{
			if (Action != Actions.HpMaxUp) {
				return 0;
			}

			// Only Point and Ratio add HP; the probability and times types give 0. Example: baseHp
			// 1234 with Ratio 150 gives 185100 / 1000 = 185.
			switch (ActionType) {
			case ActionTypes.Point:
				return ActionParameter1;
			case ActionTypes.Ratio:
				return baseHp * ActionParameter1 / 1000;
			default:
				return 0;
			}
		}

		public int GetDamageToIncreaseForEquippedLord(int baseDamage)
		{
			var t = MasterFieldLordRuneEffectTarget.Get(TargetId);
			// The short-circuit means the target is only used for NormalAttackUp. In that case a
			// TargetId with no row leaves t null and throws NullReferenceException. Only a
			// UserLord target counts.
			if (Action != Actions.NormalAttackUp || !t.IsTargetMyself()) {
				return 0;
			}

			switch (ActionType) {
			case ActionTypes.Point:
				return ActionParameter1;
			case ActionTypes.Ratio:
				return baseDamage * ActionParameter1 / 1000;
			default:
				return 0;
			}
		}
	}
}

}
