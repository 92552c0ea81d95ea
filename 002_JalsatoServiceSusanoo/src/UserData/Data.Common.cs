/*
 * Builds display data for the lord detail and skill detail screens from player state and master
 * tables. It also answers yes/no checks about units and runes, and queues server requests for
 * mission status that it turns into mission summaries. Lord and skill figures combine
 * current-level master rows with bonuses from attached runes and skill enhancements. Raw skill
 * parameters are first scaled per lord, and the bonuses are then sized from the scaled values.
 * Each mission request's callback parses the response, caches every mission status, and builds UI
 * records through GetMissionData and GetMissionProgress before calling the caller back.
 */
using System;
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo.ServerAPI;

using LordSkillEffectType = Jalsato.Service.Susanoo.MasterFieldLordSkillEffect.SkillType;

namespace Jalsato.Service.Susanoo.UserData
{
	using Mission = Jalsato.Service.Susanoo.ServerAPI.Mission;
	public partial class Data
	{
		/// <summary>
		/// Get lord detail.
		/// </summary>
		/// <param name="lordId">Lord identifier.</param>
		/// <param name="lordDetail">Lord detail.</param>
		/// <param name="lordDetailList">Lord detail list.</param>
		public void GetLordDetailData(uint lordId, out LordDetailData lordDetail, out ListEx<LordDetailData> lordDetailList)
		{
			// lordDetail stays null when lordId is not among the lords from GetLordsInfo or when
			// the player does not own that lord; the list is always a new instance.
			lordDetail = null;
			lordDetailList = new ListEx<LordDetailData>();

			Player player = AnimalMain.Instance.UserData.player;

			// Walks every lord returned by GetLordsInfo and skips any lord the player does not
			// own, so the list holds one entry per owned lord, in that order.
			foreach (LordSelectData lordSelect in (List<LordSelectData>)AnimalMain.Instance.UserData.GetLordsInfo(null))
			{
				Player.Lord playerLord = player.GetLord(lordSelect.LordId);
				int level = 1;
				if (playerLord != null)
				{
					level = playerLord.field_object_level;
				}
				else
				{
					continue;
				}

				// Rows that depend on level (skill level, lord level, military level) are keyed by
				// the Id of the field object level row for the lord's current level, not by the
				// lord id.
				MasterFieldObject.Element fieldObject = MasterFieldObject.Get(lordSelect.LordId);
				MasterFieldObjectLevel.Element fieldObjectLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(lordSelect.LordId, (UInt16)level);
				MasterFieldLordSkillLevel.Element lordSkillLevel = MasterFieldLordSkillLevel.Get(fieldObjectLevel.Id);
				MasterFieldLordLevel.Element lordLevel = MasterFieldLordLevel.Get(fieldObjectLevel.Id);
				MasterFieldMilitary.Element military = MasterFieldMilitary.Get(lordSelect.LordId);
				MasterFieldMilitaryLevel.Element militaryLevel = MasterFieldMilitaryLevel.Get(fieldObjectLevel.Id);
				MasterFieldObjectLevel.Element lordFormLevel = null;
				MasterFieldMilitaryLevel.Element militaryFormLevel = null;
				int next_level, max_level;
				// The 'Former' figures come from the row at the max_level returned by
				// GetNextAndMaxLevel, while the plain figures use the current level.
				GetNextAndMaxLevel(lordSelect.LordId, level, out next_level, out max_level);
				lordFormLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(lordSelect.LordId, (ushort)max_level);
				militaryFormLevel = MasterFieldMilitaryLevel.Get(lordFormLevel.Id);

				uint lordMasterId = fieldObject.Id;
				string name = fieldObject.NameLwf;
				float fps = SusanooPlugin.GetFrameRate();
				// Divides AttackPoint by AttackSpeed / fps and rounds up; for example, AttackPoint
				// 25, AttackSpeed 60 and a frame rate of 30 give 25 / 2 = 12.5, shown as 13.
				int attackPoint = (int)Math.Ceiling(militaryLevel.AttackPoint / (militaryLevel.AttackSpeed / fps));
				int attackPointFormer = (int)Math.Ceiling(militaryFormLevel.AttackPoint / (militaryFormLevel.AttackSpeed / fps));
				int hp = (int)fieldObjectLevel.Hp;
				int hpFormer = (int)lordFormLevel.Hp;
				// Text ids are formed by adding a master field value to a base reference number,
				// so consecutive values map to consecutive text entries.
				string type = MasterText.GetText((uint)(MasterText.LORD_TYPE_REF_NUM + fieldObject.TypeSpecific));
				string priorityTarget = MasterText.GetText((uint)(MasterText.PRIORITY_TARGET_REF_NUM + military.PriorityTarget));
				// AttackArea and AttackRange only choose between two fixed text ids: zero selects
				// the base reference id, and any other value selects the literal id.
				string attackArea = militaryLevel.AttackArea == 0 ? MasterText.GetText(MasterText.DAMAGE_TYPE_REF_NUM) : MasterText.GetText(10000201);
				string attackRange = MasterText.GetText((uint)(militaryLevel.AttackRange == 0 ? MasterText.ATTACK_TYPE_REF_NUM : 10000301)) + " (" + MasterText.GetText((uint)(MasterText.ATTACK_TARGET_REF_NUM + military.AttackTarget)) + ")";
				// The movement text joins the layer text with MoveSpeed divided by ten.
				string layer = MasterText.GetText((uint)(MasterText.MOVE_TYPE_REF_NUM + fieldObject.Layer)) + " (" + MasterText.GetText(MasterText.DISPLAY_SPEED) + ": " + militaryLevel.MoveSpeed/10 + ")";
				MasterFieldLord.Element masterLord = MasterFieldLord.Get(lordSelect.LordId);
				string skillName = MasterText.GetText(masterLord.PassiveSkillName);
				string activeSkillName = MasterText.GetText(masterLord.ActiveSkillName);
				string description = MasterText.GetText(fieldObject.Description);

				// Totals start from the current-level figures, and each rune bonus is sized from
				// the current-level figures.
				int attackPointFormerWithRune = attackPoint;
				int hpFormerWithRune = hp;
				// Slot states are 'no' for slots beyond rune_attached, 'empty' for an attached id
				// with no usable player or master rune, and 'equip' once the master rune is found.
				// Both arrays have three entries, so rune_attached is expected to hold at most
				// three ids.
				string[] runePlacement = new string[3] { "no", "no", "no" };
				LordDetailData.RuneData[] runes = new LordDetailData.RuneData[3];
				if (playerLord != null)
				{
					for (int i = 0; i < playerLord.rune_attached.Count; i++)
					{
						ulong player_rune_id = playerLord.rune_attached[i];
						// Attached ids are matched against the player's rune list by
						// player_rune_id; an id with no match leaves the slot 'empty' and adds no
						// bonus.
						Player.Rune playerRune = player.rune.Find(t => t.player_rune_id == player_rune_id);
						runePlacement[i] = "empty";
						if (playerRune != null)
						{
							MasterFieldLordRune.Element masterRune = MasterFieldLordRune.Get(playerRune.master_rune_id);
							if (masterRune != null)
							{
								attackPointFormerWithRune += masterRune.GetDamageToIncreaseForEquippedLord(attackPoint);
								hpFormerWithRune += masterRune.GetHpMaxToIncrease(hp);
								runePlacement[i] = "equip";

								// RuneData is filled only for equipped slots; every other slot
								// passes null to LordDetailData.
								runes[i] = new LordDetailData.RuneData(masterRune.Icon,playerRune.quantity,masterRune.UsageCount);
							}
						}
					}

					// Every skill enhancement adds an HP bonus, sized from the current-level hp,
					// into the same HP total as the runes.
					foreach (uint skillEnhanceId in playerLord.skill_enhanced)
					{
						MasterFieldLordSkillEffect.Element masterSkillEnhance = MasterFieldLordSkillEffect.Get(skillEnhanceId);
						hpFormerWithRune += masterSkillEnhance.GetIncreasedHp(hp);
					}
				}

				// Every owned lord is added whether or not it is the requested one; the requested
				// lord is then taken as the entry just added.
				lordDetailList.Add(new LordDetailData(lordMasterId, name, level, attackPoint, attackPointFormer, hp, hpFormer, type, priorityTarget, attackArea, attackRange, layer, skillName, activeSkillName, description,runePlacement[0],runePlacement[1],runePlacement[2],runes[0],runes[1],runes[2],attackPointFormerWithRune,hpFormerWithRune));
				if (lordId == lordSelect.LordId)
				{
					lordDetail = lordDetailList[lordDetailList.Count - 1];
				}
			}
		}
			
		/// <summary>
		/// Gets the skill detail data.
		/// </summary>
		/// <param name="lordId">Lord identifier.</param>
		/// <param name="activeSkill">Active skill.</param>
		/// <param name="passiveSkill">Passive skill.</param>
		public void GetSkillDetailData(uint lordId,out SkillDetailData activeSkill, out SkillDetailData passiveSkill)
		{
			// A missing piece (the player's lord, its current-level row, its master lord row or
			// its skill level row) raises ArgumentException carrying the lord id.
			Player.Lord playerLord = player.GetLord (lordId);

			if (playerLord == null)
				throw new ArgumentException ("invalid id " + lordId);

			MasterFieldObjectLevel.Element fieldObjectLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel (lordId, playerLord.field_object_level);

			if (fieldObjectLevel == null)
				throw new ArgumentException("invalid id " + lordId);

			MasterFieldLord.Element masterLord = MasterFieldLord.Get(lordId);
			if (masterLord == null)
				throw new ArgumentException("invalid id " + lordId);

			MasterFieldLordSkillLevel.Element masterSkill = MasterFieldLordSkillLevel.Get(fieldObjectLevel.Id);
			if (masterSkill == null)
				throw new ArgumentException("invalid id " + lordId);

			ListEx<SkillDetailEffectData> activeSkillEffect = new ListEx<SkillDetailEffectData>();
			ListEx<SkillDetailEffectData> passiveSkillEffect = new ListEx<SkillDetailEffectData>();
				
			// Pairs each parameter's description text id with its value from the skill level row.
			// Active and passive parameters with the same index read the same ParameterN, and
			// ChargeTime reads Charge.
			Dictionary<string, Tuple<uint,uint>> allSkills = new Dictionary<string, Tuple<uint,uint>>();
			allSkills["ActiveSkillChargeTime"] = new Tuple<uint,uint>(masterLord.ActiveSkillChargeTime,masterSkill.Charge);
			allSkills["ActiveSkillParameter1"] = new Tuple<uint,uint>(masterLord.ActiveSkillParameter1,masterSkill.Parameter1);
	        allSkills["ActiveSkillParameter2"] = new Tuple<uint,uint>(masterLord.ActiveSkillParameter2,masterSkill.Parameter2);
			allSkills["ActiveSkillParameter3"] = new Tuple<uint,uint>(masterLord.ActiveSkillParameter3,masterSkill.Parameter3);
			allSkills["ActiveSkillParameter4"] = new Tuple<uint,uint>(masterLord.ActiveSkillParameter4,masterSkill.Parameter4);
			allSkills["ActiveSkillParameter5"] = new Tuple<uint,uint>(masterLord.ActiveSkillParameter5,masterSkill.Parameter5);
			allSkills["ActiveSkillParameter6"] = new Tuple<uint,uint>(masterLord.ActiveSkillParameter6,masterSkill.Parameter6);
			allSkills["ActiveSkillParameter7"] = new Tuple<uint,uint>(masterLord.ActiveSkillParameter7,masterSkill.Parameter7);
	        allSkills["PassiveSkillParameter1"] = new Tuple<uint,uint>(masterLord.PassiveSkillParameter1,masterSkill.Parameter1);
	        allSkills["PassiveSkillParameter2"] = new Tuple<uint,uint>(masterLord.PassiveSkillParameter2,masterSkill.Parameter2);
	        allSkills["PassiveSkillParameter3"] = new Tuple<uint,uint>(masterLord.PassiveSkillParameter3,masterSkill.Parameter3);
	        allSkills["PassiveSkillParameter4"] = new Tuple<uint,uint>(masterLord.PassiveSkillParameter4,masterSkill.Parameter4);
	        allSkills["PassiveSkillParameter5"] = new Tuple<uint,uint>(masterLord.PassiveSkillParameter5,masterSkill.Parameter5);
	        allSkills["PassiveSkillParameter6"] = new Tuple<uint,uint>(masterLord.PassiveSkillParameter6,masterSkill.Parameter6);
	        allSkills["PassiveSkillParameter7"] = new Tuple<uint,uint>(masterLord.PassiveSkillParameter7,masterSkill.Parameter7);
				
	        // Active keys get both skill-enhance and rune bonuses, passive keys get only
	        // skill-enhance bonuses, and either kind is shown only when its description text is
	        // non-empty.
	        foreach (string k in allSkills.Keys)
	        {
				uint effectDescription = allSkills[k].Item1;
				uint baseEffect = allSkills[k].Item2;

				// if it is empty effect, nothing is shown
				if (k.StartsWith("ActiveSkillParameter") || k.StartsWith("ActiveSkillChargeTime"))
				{
					// The raw value is scaled per lord first, and both bonuses are computed
					// against that scaled value, so conversion has to come before the
					// skill-enhance and rune steps.
					if (MasterText.GetText(effectDescription) != String.Empty)
					{
						// unit conversion
						float baseNum = ActiveSkillUnitConversion(lordId, baseEffect, k);

						// extra number from skill enhance
						LordSkillEffectType type = GetActiveSkillEffectTypeByParameterName(lordId, k);
						float extraNum = GetExtraNumBySkillEnhance(playerLord, type, baseNum);

						// extra num from runes
						extraNum += GetExtraNumByRune(playerLord, k, baseNum);

						// Every entry built here passes true as its last argument.
						activeSkillEffect.Add(new SkillDetailEffectData(MasterText.GetText(effectDescription), baseNum, extraNum, true));
					}
				}
				if (k.StartsWith("PassiveSkillParameter"))
				{
					if (MasterText.GetText(effectDescription) != String.Empty)
					{
						// Passive values go through their own conversion table, which for some
						// lords replaces the value with a percentage.
						float baseNum = PassiveSkillUnitConversion(lordId, baseEffect, k);

						// extra number from skill enhance
						LordSkillEffectType type = GetPassiveSkillEffectTypeByParameterName(lordId, k);
						float extraNum = GetExtraNumBySkillEnhance(playerLord, type, baseNum);

						passiveSkillEffect.Add(new SkillDetailEffectData(
							MasterText.GetText(effectDescription), baseNum, extraNum, true));
					}
				}
			}
				
			// Names and descriptions come from the master lord row; an effect list is empty when
			// every description text for it is empty.
			activeSkill = new SkillDetailData(MasterText.GetText(masterLord.ActiveSkillName), MasterText.GetText(masterLord.ActiveSkillDescription), activeSkillEffect);
			passiveSkill = new SkillDetailData(MasterText.GetText(masterLord.PassiveSkillName), MasterText.GetText(masterLord.PassiveSkillDescription), passiveSkillEffect);
		}
		
		/// <summary>
		/// Scales a raw master value for display by property name and lord id. ChargeTime is always
		/// divided by 1000, so 15000 becomes 15. ActiveSkillParameter1 to 4 are divided by 10 or
		/// 1000 only for the listed lord ids, and any other combination is returned unchanged.
		/// </summary>
		private float ActiveSkillUnitConversion(uint masterFieldObjectId, float baseNum, string propertyName)
		{
			switch (propertyName)
			{
				case "ActiveSkillChargeTime":
					baseNum /= 1000.0f;
					break;
				case "ActiveSkillParameter1":
					switch (masterFieldObjectId)
					{
						// For example, lord 602000 with a raw ActiveSkillParameter1 of 35 yields
						// 3.5.
						case 602000:
						case 603000:
						case 605000:
						case 607000:
						case 609000:
						case 610000:
							baseNum /= 10.0f;
							break;
						case 614000:
							baseNum /= 1000.0f;
							break;
						default:
							break;
					}
					break;
				case "ActiveSkillParameter2":
					switch (masterFieldObjectId)
					{
						case 609000:
						case 610000:
						case 614000:
							baseNum /= 10.0f;
							break;
						case 602000:
							baseNum /= 1000.0f;
							break;
						default:
							break;
					}
					break;
				case "ActiveSkillParameter3":
					switch (masterFieldObjectId)
					{
						case 603000:
						case 609000:
						case 610000:
							baseNum /= 1000.0f;
							break;
						case 614000:
							baseNum /= 10.0f;
							break;
						default:
							break;
					}
					break;
				case "ActiveSkillParameter4":
					switch (masterFieldObjectId)
					{
						case 603000:
							baseNum /= 1000.0f;
							break;
						default:
							break;
					}
					break;
				// Parameters 5 to 7 are not scaled for any lord.
				case "ActiveSkillParameter5":
					break;
				case "ActiveSkillParameter6":
					break;
				case "ActiveSkillParameter7":
					break;
				default:
					break;
			}
			return baseNum;
		}
		
		/// <summary>
		/// Passive counterpart of ActiveSkillUnitConversion. Parameters 1 to 3 are scaled only for
		/// 602000, while 4 and 6 are divided by 10 or 1000 depending on the lord. Parameter7 and
		/// unknown names are returned unchanged.
		/// </summary>
		private float PassiveSkillUnitConversion(uint masterFieldObjectId, float baseNum, string propertyName)
		{
			switch (propertyName)
			{
				case "PassiveSkillParameter1":
				case "PassiveSkillParameter2":
				case "PassiveSkillParameter3":
					switch (masterFieldObjectId)
					{
						case 602000:
							baseNum /= 10.0f;
							break;
						default:
							break;
					}
					break;
				case "PassiveSkillParameter4":
					switch (masterFieldObjectId)
					{
						case 602000:
						case 604000:
						case 605000:
						case 614000:
							baseNum /= 10.0f;
							break;
						case 607000:
						case 609000:
							baseNum /= 1000.0f;
							break;
						default:
							break;
					}
					break;
				case "PassiveSkillParameter5":
					switch (masterFieldObjectId)
					{
						case 610000:
							baseNum /= 10.0f;
							break;
						case 607000:
						case 609000:
						case 614000:
							// For these lords Parameter5 becomes 100 times its reciprocal, rounded
							// by Convert.ToUInt32 to the nearest whole number: a raw 4 gives 25
							// and a raw 3 gives 33. Zero is left as zero so it is never divided
							// by.
							if (baseNum != 0)
							{
								float num = (1 / baseNum);
								baseNum = Convert.ToUInt32(num * 100);
							}
							break;
						default:
							break;
					}
					break;
				case "PassiveSkillParameter6":
					switch (masterFieldObjectId)
					{
						case 603000:
							baseNum /= 10.0f;
							break;
						case 610000:
							baseNum /= 1000.0f;
							break;
						default:
							break;
					}
					break;
				case "PassiveSkillParameter7":
					break;
				default:
					break;
			}
			return baseNum;
		}

		/// <summary>
		/// Sums the bonuses of every enhancement on the lord whose Type equals the requested type;
		/// NotClassified is compared like any other type.
		/// </summary>
		private float GetExtraNumBySkillEnhance(Player.Lord lord, LordSkillEffectType type, float baseNum)
		{
			float extraNum = 0;

			foreach (uint enhanceId in lord.skill_enhanced)
			{
				MasterFieldLordSkillEffect.Element skillEnhance = MasterFieldLordSkillEffect.Get(enhanceId);
				if (skillEnhance.Type == type)
				{
					// Integer effects become a percentage of the already converted base, so an
					// effect of 2 on a base of 8 adds 25; other effect types are added as given.
					if (skillEnhance.EffectType == MasterFieldLordSkillEffect.EffectTypes.Integer)
					{
						extraNum += skillEnhance.GetEffectNumberToShow() * 100 / baseNum;
					}
					else
					{
						extraNum += skillEnhance.GetEffectNumberToShow();
					}
				}
			}

			return extraNum;
		}

		/// <summary>
		/// Only ActiveSkillChargeTime gets rune bonuses; every other property returns zero without
		/// looking at runes.
		/// </summary>
		private float GetExtraNumByRune(Player.Lord lord, string propertyName, float baseNum)
		{
			float extraNum = 0;

			if (propertyName != "ActiveSkillChargeTime")
				return extraNum;

			// Scans the runes attached to every lord the player owns, not only the given one,
			// because some rune targets apply to all lords.
			foreach (Player.Lord playerLord in player.lord)
			{
				foreach (ulong playerRuneId in playerLord.rune_attached)
				{
					// A zero id marks an empty slot.
					if (playerRuneId == 0)
						continue;

					// Each non-empty attached id is expected to resolve to a player rune and a
					// master rune, whose three effect slots are then checked in turn.
					Player.Rune playerRune = player.GetRune(playerRuneId);
					MasterFieldLordRune.Element masterRune = MasterFieldLordRune.Get(playerRune.master_rune_id);
					Dictionary<string, uint> allEffects = new Dictionary<string, uint>();
					allEffects["Effect1"] = masterRune.Effect1;
					allEffects["Effect2"] = masterRune.Effect2;
					allEffects["Effect3"] = masterRune.Effect3;

					foreach (string k in allEffects.Keys)
					{
						if (k.StartsWith("Effect"))
						{
							uint matchedEffectId;
							// k is either Effect1, Effect2 or Effect3
							allEffects.TryGetValue(k, out matchedEffectId);

							MasterFieldLordRuneEffect.Element runeEffect = MasterFieldLordRuneEffect.Get(matchedEffectId);

							// An effect id with no master row is skipped, but an effect whose
							// target row is missing raises ArgumentException naming the rune.
							if (runeEffect == null)
								continue;

							MasterFieldLordRuneEffectTarget.Element target = MasterFieldLordRuneEffectTarget.Get(runeEffect.TargetId);
							if (target == null)
								throw new ArgumentException("Invalid id " + masterRune.Id);

							if (runeEffect.Action == MasterFieldLordRuneEffect.Actions.SkillChargeSpeedUp)
							{
								// A UserLord target counts only when the rune sits on the lord
								// being shown, compared by reference; UserAll and UserAllLord
								// targets count from any lord.
								if ((target.Type == MasterFieldLordRuneEffectTarget.TargetTypes.UserLord 
									&& lord == playerLord) 
									|| target.Type == MasterFieldLordRuneEffectTarget.TargetTypes.UserAll 
									|| target.Type == MasterFieldLordRuneEffectTarget.TargetTypes.UserAllLord)
								{
									// Point values become a percentage of the converted charge
									// time, so 3 on a base of 15 adds 20. Ratio values are added
									// as they are, and any other action type adds nothing.
									if (runeEffect.ActionType == MasterFieldLordRuneEffect.ActionTypes.Point)
									{
										extraNum += runeEffect.ActionParameter1 * 100 / baseNum;
									}
									else if (runeEffect.ActionType == MasterFieldLordRuneEffect.ActionTypes.Ratio)
									{
										extraNum += runeEffect.ActionParameter1;
									}
								}
							}
						}
					}				
				}
			}
			return extraNum;
		}
		
		/// <summary>
		/// Maps an active parameter name to the enhancement type that boosts it. Numbered
		/// parameters are mapped by lord id and trailing digit, unlisted digits fall back to
		/// NotClassified, and the ids in the last group throw NotImplementedException.
		/// </summary>
		private LordSkillEffectType GetActiveSkillEffectTypeByParameterName(uint masterFieldObjectId, string propertyName)
		{
			// Default: no effect type
			LordSkillEffectType type = LordSkillEffectType.NotClassified;
			
			// This check runs before the id switch, so even the ids that throw below get
			// ReduceChargeTime for the charge time entry.
			if (propertyName.EndsWith("Time"))
			{
				return LordSkillEffectType.ReduceChargeTime;
			}

			switch (masterFieldObjectId)
			{
				case 602000:
					if (propertyName.EndsWith("1"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillRadius;
					}
					else if (propertyName.EndsWith("2"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillDuration;
					}
					break;
				case 603000:
					if (propertyName.EndsWith("1"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillRadius;
					}
					else if (propertyName.EndsWith("2"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillEffect;
					}
					else if (propertyName.EndsWith("3"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillDuration;
					}
					break;
				case 604000:
					if (propertyName.EndsWith("1"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillEffect;
					}
					else if (propertyName.EndsWith("2"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillRepeat;
					}
					break;
				case 605000:
				case 607000:
					if (propertyName.EndsWith("1"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillRadius;
					}
					else if (propertyName.EndsWith("2"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillRepeat;
					}
					else if (propertyName.EndsWith("3"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillEffect;
					}
					break;
				case 609000:
				case 610000:
					if (propertyName.EndsWith("1"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillRadius;
					}
					else if (propertyName.EndsWith("2"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillEffect;
					}
					else if (propertyName.EndsWith("3"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillDuration;
					}
					break;
				case 614000:
					if (propertyName.EndsWith("1"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillDuration;
					}
					else if (propertyName.EndsWith("2"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillEffect;
					}
					else if (propertyName.EndsWith("3"))
					{
						type = LordSkillEffectType.IncreaseActiveSkillMoveSpeed;
					}
					break;
				// These ids throw for any numbered parameter; ids in neither list return
				// NotClassified.
				case 600000:
				case 601000:
				case 606000:
				case 608000:
				case 611000:
				case 612000:
				case 613000:
					throw new NotImplementedException("Invalid id " + masterFieldObjectId);
				default:
					break;
			}
			return type;
		}
		
		/// <summary>
		/// Passive counterpart: for each listed lord, one parameter index maps to
		/// IncreasePassiveSkillEffect and every other index to NotClassified. The last group of ids
		/// throws NotImplementedException for every passive parameter.
		/// </summary>
		private LordSkillEffectType GetPassiveSkillEffectTypeByParameterName(uint masterFieldObjectId, string propertyName)
		{
			// Default: no effect type
			LordSkillEffectType type = LordSkillEffectType.NotClassified;
			
			switch (masterFieldObjectId)
			{
				case 602000:
					if (propertyName.EndsWith("3"))
					{
						type = LordSkillEffectType.IncreasePassiveSkillEffect;
					}
					break;
				case 603000:
					if (propertyName.EndsWith("7"))
					{
						type = LordSkillEffectType.IncreasePassiveSkillEffect;
					}
					break;
				case 604000:
					if (propertyName.EndsWith("3"))
					{
						type = LordSkillEffectType.IncreasePassiveSkillEffect;
					}
					break;
				case 605000:
				case 607000:
				case 609000:
				case 610000:
					if (propertyName.EndsWith("4"))
					{
						type = LordSkillEffectType.IncreasePassiveSkillEffect;
					}
					break;
				case 614000:
					if (propertyName.EndsWith("4"))
					{
						type = LordSkillEffectType.IncreasePassiveSkillEffect;
					}
					break;
				case 600000:
				case 601000:
				case 606000:
				case 608000:
				case 611000:
				case 612000:
				case 613000:
					throw new NotImplementedException("Not Implemented");
				default:
					break;
			}
			return type;
		}

		/// <summary>
		/// Check if player can attack at least one time.
		/// </summary>
		/// <returns>Player can attack or not</returns>
		public bool HasAnyUnitToBattle()
		{
			// Returns true as soon as any owned unit has a positive quantity; otherwise it falls
			// back to checking the map's lord squares.
			foreach (Player.Unit u in this.player.player_unit)
			{
				if (u.quantity > 0)
				{
					return true;
				}
			}
			List<Map.MapObject> units = this.map.GetLordSquareList();
			foreach (Map.MapObject u in units)
			{
				// A lord square counts only when it holds a lord (a non-zero id) and that lord is
				// idle.
				if (u.lord_master_field_object_id != 0 && u.IsIdle())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns if there is as least one broken rune attached to a lord
		/// </summary>
		/// <returns>True if there are broken runes, false if not</returns>
		public bool IsEquipBrokenRune()
		{			
			// With no lords or no runes nothing can be attached, so the answer is false.
			if (player.lord == null || player.rune == null || player.lord.Count <= 0 || player.rune.Count <= 0)
			{
				return false;
			}
			
			// maintain the IDs for each rune in an optimized data structure
			HashSet<ulong> brokenRunes = new HashSet<ulong> ();
			
			foreach (Player.Rune rune in player.rune)
			{
				// A rune whose quantity has dropped to zero counts as broken.
				if (rune.quantity == 0)
				{
					brokenRunes.Add (rune.player_rune_id);
				}
			}
			
			// for each lord which has at least a rune attached
			// for each rune attached to the lord currently being tested,
			// check if there is at least a broken rune by
			// iterating over the runes of the lord we're checking geeting the ids for each rune and
			// verifying if it is present in the set we built above
			foreach (Player.Lord lord in player.lord)
			{
				foreach (ulong runeAttachedId in lord.rune_attached)
				{
					// Zero marks an empty slot and is never looked up.
					if (runeAttachedId == 0)
						continue;
	
					if (brokenRunes.Contains (runeAttachedId))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 指定されたミッションIDのミッションが既読かどうかを返す。
		/// </summary>
		public bool IsMissionNew(uint missionId)
		{
			// Returns true while the cached status is not read; missionId must already be present
			// in missionCache.
			return !Jalsato.Service.Susanoo.ServerAPI.Mission.IsStatusRead(missionCache[missionId]);
		}

		/// <summary>
		/// Requests the player's mission status with the current server time. The callback caches
		/// every status, then picks one detail per category and passes them in the order building,
		/// battle, soldier.
		/// </summary>
		public void ShowMissionCategory(Action<MissionUnitDetail, MissionUnitDetail, MissionUnitDetail> onReceive) {
			var cmd = new PlayerMissionStatus ();
			cmd.request.event_time = GetServerTime ();
			cmd.onReceive = (json) => {
				cmd.response = cmd.ToObject (json);
				CacheAllMissionStatus (cmd.response.mission);

				MissionUnitDetail clearBuild = null, someBuild = null, clearBattle = null, someBattle = null, clearSoldier = null, someSoldier = null;
				foreach (MissionUnitDetail detail in GetMissionUnitDetails(cmd.response.mission))
				{
					// Within each category the first cleared mission is preferred, and the first
					// mission in any state is kept as a fallback. A category with no missions
					// yields null, and an unknown category throws InvalidOperationException inside
					// the callback.
					switch (detail.missionType)
					{
					case MissionCategory.Building:
						if (someBuild == null) someBuild = detail;
						if (clearBuild == null && detail.clear) clearBuild = detail;
						break;
					case MissionCategory.Battle:
						if (someBattle == null) someBattle = detail;
						if (clearBattle == null && detail.clear) clearBattle = detail;
						break;
					case MissionCategory.Soldier:
						if (someSoldier == null) someSoldier = detail;
						if (clearSoldier == null && detail.clear) clearSoldier = detail;
						break;
					default:
						throw new InvalidOperationException("Unknown mission category " + detail.missionType);
					}
					// The scan stops early only once a cleared mission has been found in all three
					// categories.
					if (clearSoldier != null && clearBuild != null && clearBattle != null) break;
				}
				onReceive(clearBuild ?? someBuild, clearBattle ?? someBattle, clearSoldier ?? someSoldier);
			};
			SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
		}

		/// <summary>
		/// Sends the same request as ShowMissionCategory but looks at one category. The scan stops
		/// at that category's first cleared mission; otherwise func gets the category's first
		/// mission, or null when there is none.
		/// </summary>
		public void UpdateMissionCategory(Action<MissionUnitDetail> func, MissionCategory missionCategory)
		{
			var cmd = new PlayerMissionStatus();
			cmd.request.event_time = GetServerTime();
			cmd.onReceive = (json) =>
			{
				cmd.response = cmd.ToObject(json);
				CacheAllMissionStatus(cmd.response.mission);

				MissionUnitDetail cleared = null, some = null;
				foreach (MissionUnitDetail detail in GetMissionUnitDetails(cmd.response.mission))
				{
					if (detail.missionType == missionCategory)
					{
						if (some == null) some = detail;
						if (cleared == null && detail.clear)
						{
							cleared = detail;
							break;
						}
					}
				}
				func(cleared ?? some);
			};
			SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
		}

		public void ShowMissionList(Action<ListEx<MissionListInfo>> onReceive) {
			// The cache is flushed before the request is queued, so it stays empty until the
			// response arrives and is cached again.
			FlushMissionCache();
			var cmd = new PlayerMissionStatus ();
			cmd.request.event_time = GetServerTime ();
			cmd.onReceive = (json) => {
				cmd.response = cmd.ToObject (json);
				CacheAllMissionStatus (cmd.response.mission);
				ListEx<MissionListInfo> listInfo = GetMissionListInfos (cmd.response.mission);
				onReceive(listInfo);
			};
			SusanooCommunicationEngine.GetInstance ().AddCommand (cmd);

		}

		/// <summary>
		/// Returns the first reward of the given type after passing over skip earlier matches, or
		/// null when there is none; for example, skip 1 returns the second Rune reward, which
		/// GetMissionData uses for rune2.
		/// </summary>
		private MasterMissionReward.Element GetReward(ListEx<MasterMissionReward.Element> list, MasterMissionReward.RewardType rewardType, uint skip = 0)
		{
			foreach (MasterMissionReward.Element element in list)
			{
				if (element.Type == rewardType)
				{
					if (skip > 0)
					{
						--skip;
						continue;
					}
					return element;
				}
			}
			return null;
		}

		/// <summary>
		/// Calculates mission progress.
		/// 0~100
		/// </summary>
		/// <param name="mission">Mission</param>
		/// <param name="clear">
		/// <c>true</c> if clear.
		/// <c>false</c> if not clear yet.
		/// </param>
		/// <returns></returns>
		private int GetMissionProgress(Mission mission, out bool clear)
		{
			// Progress is summed across all parameters rather than averaged, so parameters at 3 of
			// 5 and 2 of 5 give 5 * 100 / 10 = 50, truncated to an int. A total requirement of
			// zero gives 0.
			long progress_total = 0, requirement_total = 0;
			foreach (Mission.Parameter p in mission.parameter)
			{
				p.ValidateRequirement();
				// A matching entry in player.soldier_mission_parameters overrides the progress
				// carried by the mission itself; the requirement always comes from the mission.
				Mission.Parameter parameter = player.soldier_mission_parameters.Find (x => x.master_mission_parameter_id == p.master_mission_parameter_id);
				progress_total += (parameter == null ? p.progress : parameter.progress);
				requirement_total += p.requirement;
			}
			// clear comes from the mission status alone, independent of the computed percentage.
			clear = Mission.IsStatusClear(mission.status);
			int progress = (requirement_total == 0) ? 0 : (int)(progress_total * 100.0f / requirement_total);
			return progress;
		}

		private void GetMissionData(Mission mission, out int materia, out int orb, out int crystal, out MissionRuneData rune1, out MissionRuneData rune2, out string unionFlagName, out MasterMission.Element mm)
		{
			// Throws InvalidOperationException when the mission has no master row; rewards are
			// then read from that master mission's reward list.
			mm = MasterMission.Get(mission.master_mission_id);
			if (mm == null)
			{
				throw new InvalidOperationException("No MasterMission found for id: " + mission.master_mission_id);
			}
			ListEx<MasterMissionReward.Element> list = MasterMissionReward.GetRewardsForMasterMissionId(mm.Id);

			MasterMissionReward.Element materiaReward = GetReward(list, MasterMissionReward.RewardType.Materia);
			MasterMissionReward.Element orbReward = GetReward(list, MasterMissionReward.RewardType.Orb);
			MasterMissionReward.Element crystalReward = GetReward(list, MasterMissionReward.RewardType.Crystal);
			MasterMissionReward.Element rune1Reward = GetReward(list, MasterMissionReward.RewardType.Rune);
			MasterMissionReward.Element rune2Reward = GetReward(list, MasterMissionReward.RewardType.Rune, 1);
			MasterMissionReward.Element unionFlagReward = GetReward(list, MasterMissionReward.RewardType.UnionFlag);

			// Rune rewards are resolved to their master rune for name and icon. A missing reward
			// leaves its output null, and a missing currency reward gives 0.
			rune1 = null;
			if (rune1Reward != null)
			{
				MasterFieldLordRune.Element rune = MasterFieldLordRune.Get(rune1Reward.MasterItemId);
				rune1 = new MissionRuneData(MasterText.GetText(rune.Name), rune.Icon, (int)rune1Reward.Quantity);
			}
			rune2 = null;
			if (rune2Reward != null)
			{
				MasterFieldLordRune.Element rune = MasterFieldLordRune.Get(rune2Reward.MasterItemId);
				rune2 = new MissionRuneData(MasterText.GetText(rune.Name), rune.Icon, (int)rune2Reward.Quantity);
			}
			unionFlagName = null;
			if (unionFlagReward != null)
			{
				unionFlagName = MasterUnionFlag.GetNameLwfById(unionFlagReward.MasterItemId);
			}

			materia = materiaReward == null ? 0 : (int)materiaReward.Quantity;
			orb = orbReward == null ? 0 : (int)orbReward.Quantity;
			crystal = crystalReward == null ? 0 : (int)crystalReward.Quantity;
		}
		
		private MissionUnitDetail GetMissionUnitDetail(Mission mission, int uiId)
		{
			int materia, orb, crystal;
			MissionRuneData rune1, rune2;
			string unionFlagName;
			MasterMission.Element mm;
			GetMissionData(mission, out materia, out orb, out crystal, out rune1, out rune2, out unionFlagName, out mm);
			bool clear;
			int progress = GetMissionProgress(mission, out clear);
			// unionTitle is empty, so the title is just the mission name text.
			string unionTitle = string.Empty;
			return new MissionUnitDetail(uiId, mm.Id, (MissionCategory)mm.MissionCategory, unionTitle + MasterText.GetText(mm.Name), progress, clear, rune1, rune2, materia, orb, crystal, unionFlagName);
		}

		private MissionDetailInfo GetMissionDetailInfo(Mission mission)
		{
			int materia, orb, crystal;
			MissionRuneData rune1, rune2;
			string unionFlagName;
			MasterMission.Element mm;
			GetMissionData(mission, out materia, out orb, out crystal, out rune1, out rune2, out unionFlagName, out mm);
			// Uses the same reward extraction as GetMissionUnitDetail and attaches the conditions
			// built from the mission's parameters.
			MissionRewardInfo rewardInfo = new MissionRewardInfo(rune1, rune2, materia, orb, crystal, unionFlagName);
			return new MissionDetailInfo(MasterText.GetText(mm.Name), rewardInfo, GetMissionConditions(mission.parameter));
		}
	}
}
