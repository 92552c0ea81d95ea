/*
 * Holds one change shown after a lord levels up, set once in the constructor and read only through
 * getters. DetailLordLevelUp compares Type with "activeSkill", "passiveSkill" and "other" to
 * choose a row, and passes Detail, NumPlus and IsPercent on to that row.
 */
using System;
using UnityEngine;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
//	===========================================================
//	Class	: LordLevelUpDetailData
//	Date	: 2013/06/04
//	Summary	: 強化後に表示する情報を格納
//	===========================================================
	public class LordLevelUpDetailData
	{
		private string type;
		private string skillName;
		private string detail;
		private float numPlus;
		private bool isPercent;
		
		public LordLevelUpDetailData (string type, string skillName, string detail, float numPlus, bool isPercent)
		{
			this.type = type;
			this.skillName = skillName;
			this.detail = detail;
			this.numPlus = numPlus;
			this.isPercent = isPercent;
		}
		
		public string Type
		{
			get { return this.type; }
		}
		
		public string SkillName
		{
			get { return this.skillName; }
		}
		
		public string Detail
		{
			get { return this.detail; }
		}
		
		public float NumPlus
		{
			get { return this.numPlus; }
		}
		
		public bool IsPercent
		{
			get { return this.isPercent; }
		}
	}
}
