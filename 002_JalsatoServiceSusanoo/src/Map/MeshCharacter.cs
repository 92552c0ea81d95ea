using System;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Eden;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Mesh of a unit (soldier, lord, villager). A motion and a facing choose the sequence
	/// "animation@:MOTION|direction@:DIR" of the unit's mesh; the change is played on the next
	/// Update after loading. Mesh events of the played frames call the attack and skill handlers.
	/// </summary>
	public class MeshCharacter : MeshFieldObject
	{
		public enum DirectionType
		{
			INIT,
			FL,
			FR,
			BL,
			BR,
			L,
			R,
		}

		/// <summary>Frame events that call the handlers.</summary>
		public const string EVENT_ATTACK_HIT = "ATTACK_HIT";
		public const string EVENT_SKILL_DEMO = "SKILL_DEMO";
		public const string EVENT_SKILL_ACTION = "SKILL_ACTION";
		public const string EVENT_SKILL_DEMO_END = "SKILL_END";
		public const string EVENT_SKILL_METEOR = "SKILL_METEOR";

		/// <summary>
		/// Facing per quarter of the angle (0 is straight down, 90 right, 270 left): the grid axes
		/// run diagonally on screen, so moving units face one of the four diagonals.
		/// </summary>
		private static DirectionType[] directionTable;

		private string motion = "IDLE";
		private DirectionType direction = DirectionType.FL;
		private bool updateAnimationFlag;
		private bool standby;
		private Action attackHitFunc;
		private Action skillDemoFunc;
		private Action skillActionFunc;
		private Action skillDemoEndFunc;
		private Action skillMeteorFunc;

		public static void MakeDirectionTable()
		{
			directionTable = new DirectionType[] { DirectionType.FR, DirectionType.BR, DirectionType.BL, DirectionType.FL };
		}

		public static void ClearDirectionTable()
		{
			directionTable = null;
		}

		/// <summary>
		/// Key of a unit's mesh in the mesh sources table: "name_level" when the table has a
		/// level-specific entry, else the unit's LWF name.
		/// </summary>
		public static string GetUnitArcKeyName(uint fieldObjectId, ushort level)
		{
			string name = MasterFieldObject.GetLwfNameById(fieldObjectId);
			string withLevel = name + "_" + level;
			if (MapEngine.meshSourcesPathTable != null && MapEngine.meshSourcesPathTable.Keys.Contains(withLevel)) {
				return withLevel;
			}
			return name;
		}

		#region init
		/// <summary>Loads the mesh of this unit only (lords, villagers).</summary>
		public void Init(ref SusanooPlugin.MapObject obj)
		{
			meshSources = new Dictionary<string, List<MeshSource>>();
			AddMeshSource(GetUnitArcKeyName(obj.fieldObjectId, (ushort)obj.level));
			SetMeshName(ref obj);
		}

		/// <summary>
		/// Loads every soldier mesh of the soldier list, so a pooled soldier can become any
		/// soldier type through SetMeshName.
		/// </summary>
		public void InitBattleSoldier()
		{
			meshSources = new Dictionary<string, List<MeshSource>>();
			var list = MapEngine.soldierListTable[MapEngine.SoldierList.SOLDIER];
			for (int i = 0; i < list.Count; i++) {
				AddMeshSource(list[i].ToString());
			}
		}

		private void AddMeshSource(string key)
		{
			string arc, texture, mesh;
			if (meshSources.ContainsKey(key) || !GetMeshSourcesNecessaryInfo(key, out arc, out texture, out mesh)) {
				if (!meshSources.ContainsKey(key)) {
					ErrorEngine.LogWarning("[MeshCharacter] no mesh sources for " + key);
				}
				return;
			}
			meshSources.Add(key, new List<MeshSource> { new MeshSource(arc, texture, mesh) });
		}

		/// <summary>Chooses which loaded mesh this unit plays.</summary>
		public void SetMeshName(ref SusanooPlugin.MapObject obj)
		{
			defaultName = GetUnitArcKeyName(obj.fieldObjectId, (ushort)obj.level);
			updateAnimationFlag = true;
		}
		#endregion

		#region standby / visibility
		/// <summary>Hides the unit as soon as it is loaded (pooled soldiers).</summary>
		public void Standby()
		{
			standby = false;
			if (initialized) {
				gameObject.SetActive(false);
			} else {
				standby = true;
			}
		}

		public bool StandbyOK()
		{
			return initialized;
		}

		public void Appear()
		{
			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}
		}

		public void Disappear()
		{
			if (gameObject.activeSelf) {
				gameObject.SetActive(false);
			}
		}

		/// <summary>Back to the pooled state: idle, normal speed and alpha, no handlers.</summary>
		public void Refresh()
		{
			motion = "IDLE";
			direction = DirectionType.FL;
			updateAnimationFlag = true;
			SetMotionStopFlag(false);
			ResetFrameRateRatio();
			SetScale(1f);
			attackHitFunc = null;
			skillDemoFunc = null;
			skillActionFunc = null;
			skillDemoEndFunc = null;
			skillMeteorFunc = null;
			DismissInvoker();
		}

		public void ChangeAlpha(float alpha)
		{
			if (meshRenderers == null) {
				return;
			}
			foreach (MeshRenderer meshRenderer in meshRenderers) {
				// A renderer has no material until its mesh is played.
				if (meshRenderer.material == null) {
					continue;
				}
				Color color = meshRenderer.material.color;
				meshRenderer.material.color = new Color(color.r, color.g, color.b, alpha);
			}
		}
		#endregion

		#region position
		public void Move(Vector3 gridPosition, float coefficientOfPriority)
		{
			SetGridPosition(gridPosition, coefficientOfPriority);
		}

		public void MoveKnockBack(Vector3 gridPosition, float coefficientOfPriority)
		{
			SetGridPosition(gridPosition, coefficientOfPriority);
		}

		public void Scaling(float scale)
		{
			SetScale(scale);
		}
		#endregion

		#region direction
		public DirectionType GetDirection(DirectionType prevDirection, Vector3 gridPosition, Vector3 gridTargetPosition)
		{
			if (gridPosition.x == gridTargetPosition.x && gridPosition.y == gridTargetPosition.y) {
				return prevDirection == DirectionType.INIT ? DirectionType.FL : prevDirection;
			}
			return DiagonalDirection(GetAngle(gridPosition, gridTargetPosition));
		}

		public DirectionType GetDirectionIdle(float angle, DirectionType prevDirection)
		{
			return DiagonalDirection(angle);
		}

		public DirectionType GetDirectionSkill(float angle, DirectionType prevDirection)
		{
			return DiagonalDirection(angle);
		}

		/// <summary>Working units face only left or right.</summary>
		public DirectionType GetDirectionAlchemy(float angle, DirectionType prevDirection)
		{
			return SideDirection(angle);
		}

		public DirectionType GetDirectionAction(float angle, DirectionType prevDirection)
		{
			return SideDirection(angle);
		}

		public string DirectionTypeToString(DirectionType type)
		{
			return type.ToString();
		}

		private static DirectionType DiagonalDirection(float angle)
		{
			if (directionTable == null) {
				MakeDirectionTable();
			}
			int index = Mathf.FloorToInt(Normalize(angle) / 90f) % 4;
			return directionTable[index];
		}

		private static float Normalize(float angle)
		{
			angle %= 360f;
			return angle < 0 ? angle + 360f : angle;
		}

		private static DirectionType SideDirection(float angle)
		{
			return Normalize(angle) < 180f ? DirectionType.R : DirectionType.L;
		}
		#endregion

		#region motions
		private void SetMotion(string newMotion, DirectionType newDirection)
		{
			motion = newMotion;
			if (newDirection != DirectionType.INIT) {
				direction = newDirection;
			}
			updateAnimationFlag = true;
		}

		public void Idle(DirectionType dir = DirectionType.INIT) { SetMotion("IDLE", dir); }
		public void Walk(DirectionType dir) { SetMotion("WALK", dir); }
		public void Jump(DirectionType dir) { SetMotion("JUMP", dir); }
		public void Attack1(DirectionType dir) { SetMotion("ATTACK1", dir); }
		public void Attack2(DirectionType dir) { SetMotion("ATTACK2", dir); }
		public void Alchemy1(DirectionType dir) { SetMotion("ALCHEMY1", dir); }
		public void Alchemy2(DirectionType dir) { SetMotion("ALCHEMY2", dir); }
		public void Action(DirectionType dir) { SetMotion("ACTION", dir); }
		public void Dead() { SetMotion("DEAD", DirectionType.INIT); }
		public void Emotion() { SetMotion("EMOTION", DirectionType.INIT); }
		public void Rest() { SetMotion("REST", DirectionType.INIT); }
		public void SkillPrologue(DirectionType dir) { SetMotion("SKILL_PROLOGUE", dir); }
		public void SkillAction(DirectionType dir) { SetMotion("SKILL_ACTION", dir); }
		public void SkillEpilogue(DirectionType dir) { SetMotion("SKILL_EPILOGUE", dir); }

		/// <summary>Holds the current frame (stun, freeze, knock-back).</summary>
		public void StopAnimation(bool stop)
		{
			SetMotionStopFlag(stop);
		}

		/// <summary>Plays faster (attack or move speed ratio); 1 is normal.</summary>
		public void ChangeMotionSpeed(float ratio)
		{
			SetFrameRateRatio(ratio);
		}

		public string SequenceName
		{
			get { return "animation@:" + motion + "|direction@:" + DirectionTypeToString(direction); }
		}
		#endregion

		#region handlers
		public void SetAttackHitFunc(Action func) { attackHitFunc = func; }
		public void SetSkillDemoFunc(Action func) { skillDemoFunc = func; }
		public void SetSkillActionFunc(Action func) { skillActionFunc = func; }
		public void SetSkillDemoEndFunc(Action func) { skillDemoEndFunc = func; }
		public void SetSkillMeteorFunc(Action func) { skillMeteorFunc = func; }

		private void CallEvents()
		{
			if (retainEvents == null || retainEvents.Count == 0) {
				return;
			}
			string[] events = new string[retainEvents.Count];
			retainEvents.CopyTo(events);
			retainEvents.Clear();
			foreach (string e in events) {
				Action func = null;
				switch (e) {
				case EVENT_ATTACK_HIT: func = attackHitFunc; break;
				case EVENT_SKILL_DEMO: func = skillDemoFunc; break;
				case EVENT_SKILL_ACTION: func = skillActionFunc; break;
				case EVENT_SKILL_DEMO_END: func = skillDemoEndFunc; break;
				case EVENT_SKILL_METEOR: func = skillMeteorFunc; break;
				}
				if (func != null) {
					func();
				}
			}
		}
		#endregion

		#region update
		protected override void OnLoad()
		{
			base.OnLoad();
			if (standby) {
				gameObject.SetActive(false);
				standby = false;
			}
		}

		public override void Update()
		{
			if (initialized && updateAnimationFlag && HasMesh(defaultName)) {
				updateAnimationFlag = false;
				PlaySequence(SequenceName, 0, defaultName);
			}
			base.Update();
			if (initialized) {
				CallEvents();
			}
		}
		#endregion
	}
}
