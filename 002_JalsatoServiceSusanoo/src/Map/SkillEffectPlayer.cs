/*
 * Builds and plays the skill effects and sounds of one field object on the map. Init stores the
 * object ID, creates the cut-in and then, for the recognised ID pairs, pre-creates that
 * character's hidden effects, which the matching Play methods later scale, reparent, delay and
 * show. Other Play methods build a fresh effect on each call instead of reusing a field. Every
 * created effect is added to the inherited createOrnaments list, and sounds go through SoundUtil
 * keyed by the stored ID. The pre-created Play methods check their field for null, so after
 * Destory, or for a character whose effects Init never built, they do nothing; the slow-area
 * methods instead create their pair on demand.
 */
namespace Jalsato.Service.Susanoo.Map
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// スキル演出エフェクトプレイヤー
	/// </summary>
	public class SkillEffectPlayer : OrnamentPlayer
	{
		#region 定数
		/// <summary>
		/// カイザーのAスキル範囲半径のデフォルト値
		/// </summary>
		private const float DEFAULT_KYZER_ASKILL_RADIUS = 3f;

		/// <summary>
		/// フォードのバリア半径のデフォルト値
		/// </summary>
		private const float DEFAULT_FORD_BARRIER_RADIUS = 8f;

		/// <summary>
		/// ネルフィの炎範囲半径のデフォルト値
		/// </summary>
		private const float DEFAULT_NELFY_FIRE_RADIUS = 4f;

		/// <summary>
		/// ライザックの演出半径のデフォルト値
		/// </summary>
		private const float DEFAULT_RYZAC_DEMO_RADIUS = 5f;

		/// <summary>
		/// フラガルの演出半径のデフォルト値
		/// </summary>
		private const float DEFAULT_FRAGA_DEMO_RADIUS = 4f;

		/// <summary>
		/// フラガルのスローエリア半径のデフォルト値
		/// </summary>
		private const float DEFAULT_FRAGA_SLOW_AREA_RADIUS = 4f;

		/// <summary>
		/// デービンの火術範囲のデフォルト値
		/// </summary>
		private const float DEFAULT_DAVIN_ASKILL_RADIUS = 5f;
		#endregion


		#region field

		/// <summary>
		/// ダークユニットフラグ(「ダーク属性用のエフェクトを再生するか」ではなく「ダークユニットか」で扱う)
		/// </summary>
		private bool isDarkUnit;

		/// <summary>
		/// FieldObjectID
		/// </summary>
		private uint fieldObjectId;

		/// <summary>
		/// カットイン
		/// </summary>
		private MeshEffect cutin;

		/// <summary>
		/// カイザー演出エフェクト
		/// </summary>
		private MeshEffect demoKyzer;

		/// <summary>
		/// カイザーSkill終了エフェクト
		/// </summary>
		private MeshEffect skillEndKyzer;

		/// <summary>
		/// デービン炎エフェクト
		/// </summary>
		private MeshEffect actionDavinFire;

		/// <summary>
		/// デービンスキル終了エフェクト
		/// </summary>
		private MeshEffect endDavin;

		/// <summary>
		/// ルコ演出エフェクト
		/// </summary>
		private MeshEffect demoLuko;

		/// <summary>
		/// フォード演出エフェクト
		/// </summary>
		private MeshEffect demoFord;

		/// <summary>
		/// フォードバリア
		/// </summary>
		private List<MeshEffect> fordBarriers;

		/// <summary>
		/// フォードバリア終了エフェクト
		/// </summary>
		private MeshEffect fordBarrierEnd;

		/// <summary>
		/// ネルフィ演出エフェクト
		/// </summary>
		private MeshEffect demoNelfy;

		/// <summary>
		/// ネルフィ隕石演出エフェクト
		/// </summary>
		private MeshEffect nelfyMeteor;

		/// <summary>
		/// ライザック演出エフェクト
		/// </summary>
		private MeshEffect demoRyzac;

		/// <summary>
		/// フラガル演出エフェクト
		/// </summary>
		private MeshEffect demoFraga;

		/// <summary>
		/// フラガル氷漬けエフェクト
		/// </summary>
		private MeshEffect fragaFrozen;

		/// <summary>
		/// フラガルスローエリアエフェクト１
		/// </summary>
		private MeshEffect fragaSlowArea1;

		/// <summary>
		/// フラガルスローエリアエフェクト２
		/// </summary>
		private MeshEffect fragaSlowArea2;

		/// <summary>
		/// フラガルスローエリアエフェクトフラグ(交互に切り替えて使用する)
		/// </summary>
		private bool fragaSlowNext1;

		/// <summary>
		/// フラガルスローエリアサブエフェクト１
		/// </summary>
		private MeshEffect fragaSlowAreaSub1;

		/// <summary>
		/// フラガルスローエリアサブエフェクト２
		/// </summary>
		private MeshEffect fragaSlowAreaSub2;

		/// <summary>
		/// フラガルスローエリアサブエフェクトフラグ(交互に切り替えて使用する)
		/// </summary>
		private bool fragaSlowSubNext1;

		/// <summary>
		/// フラガルスローエリア生成元
		/// </summary>
		private GameObject producerFragaSlowAreaSub;

		/// <summary>
		/// ツバキ演出エフェクト
		/// </summary>
		private MeshEffect demoTsubaki;

		/// <summary>
		/// ツバキSkill終了エフェクト
		/// </summary>
		private MeshEffect skillEndTsubaki;
		#endregion


		#region Constructor
		/// <summary>
		/// Passes the parent object, name and size straight to the base player; no effect exists
		/// until Init runs.
		/// </summary>
		public SkillEffectPlayer(GameObject parent, string fieldObjectName, float parentSize) : base(parent, fieldObjectName, parentSize)
		{
		}
		#endregion


		/// <summary>
		/// Runs the base teardown first and then drops every effect reference, so the null-guarded
		/// Play methods become no-ops; PlayFragaSlowArea and PlayFragaSlowAreaSub instead rebuild
		/// their pairs because they test for null.
		/// </summary>
		public override void Destory()
		{
			base.Destory();

			this.cutin = null;
			this.demoFord = null;
			this.demoFraga = null;
			this.demoKyzer = null;
			this.demoLuko = null;
			this.demoNelfy = null;
			this.demoRyzac = null;
			this.demoTsubaki = null;
			this.actionDavinFire = null;
			this.skillEndKyzer = null;
			this.skillEndTsubaki = null;
			this.endDavin = null;
			this.fordBarrierEnd = null;
			this.fordBarriers = null;
			this.nelfyMeteor = null;
			this.fragaFrozen = null;
			this.fragaSlowArea1 = null;
			this.fragaSlowArea2 = null;
			this.fragaSlowAreaSub1 = null;
			this.fragaSlowAreaSub2 = null;
			this.producerFragaSlowAreaSub = null;
		}

		/// <summary>
		/// Must run before any Play method. The cut-in is built for every ID, even one that matches
		/// no case; such an ID gets nothing else and leaves isDarkUnit unchanged. The trigger is
		/// only dereferenced for 603000 and 653000, so it may be null for the others.
		/// </summary>
		public void Init(uint aFieldObjectId, TriggerProgramObject trigger)
		{
			// Stored first because the sound calls in the Play methods are keyed by this ID.
			this.fieldObjectId = aFieldObjectId;
			this.InitCutin();

			switch (this.fieldObjectId)
			{
				// カイザー
				case 605000:
				case 655000:
					this.InitDemoKyzer();
					this.InitSkillEndKyzer();
					// The second ID of each pair marks the dark unit: 655000 gives true, 605000
					// gives false, and the same pattern repeats in every case below.
					isDarkUnit = this.fieldObjectId == 655000u;
					break;

				// ツバキ
				case 614000:
				case 664000:
					this.InitDemoTsubaki();
					this.InitSkillEndTsubaki();
					isDarkUnit = this.fieldObjectId == 664000u;
					break;

				// ライザック
				case 610000:
				case 660000:
					this.InitDemoRyzac();
					isDarkUnit = this.fieldObjectId == 660000u;
					break;

				// ネルフィ
				case 603000:
				case 653000:
					// The demo effect is parented to the trigger's GameObject instead of the
					// player's parent, so trigger must be non-null for these IDs.
					this.InitDemoNelfy(trigger.gameObject);
					this.InitNelfyMeteor();
					isDarkUnit = this.fieldObjectId == 653000u;
					break;

				// デービン
				case 607000:
				case 657000:
					this.InitActionDavinFire();
					this.InitSkillEndDavin();
					isDarkUnit = this.fieldObjectId == 657000u;
					break;

				// フォード
				case 609000:
				case 659000:
					this.InitDemoFord();
					this.InitFordBarrierEnd();
					isDarkUnit = this.fieldObjectId == 659000u;
					break;

				// フラガル
				case 602000:
				case 652000:
					this.InitDemoFraga();
					this.InitFragaFrozen();
					// Both slow-area pairs are built here up front; their Play methods would
					// otherwise build them on first use.
					this.InitFragaSlowArea();
					this.InitFragaSlowAreaSub();
					isDarkUnit = this.fieldObjectId == 652000u;
					break;

				// ルコ
				case 604000:
				case 654000:
					this.InitDemoLuko();
					isDarkUnit = this.fieldObjectId == 654000u;
					break;
			}
		}

		#region カットイン
		public void InitCutin()
		{
			const string prefabName = "EF_skillA_start";

			// Unlike the other pre-created effects the cut-in is not hidden after Init, and
			// PlayCutin plays it with no table delay.
			this.cutin = Factory<MeshEffect>.Create("EF_CUTIN", parent);
			this.cutin.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);

			createOrnaments.Add(this.cutin);
		}

		public void PlayCutin()
		{
			// The cut-in is null only before Init or after Destory.
			if (this.cutin != null)
			{
				// Plays at once, then appears, and triggers the cut-in SE chosen by isDarkUnit and
				// the voice chosen by fieldObjectId.
				this.cutin.Play(0);
				this.cutin.Appear();

				// カットイン時のSE再生
				SoundUtil.PlayCutin(isDarkUnit);

				// カットイン時の音声再生
				SoundUtil.PlayCutinVoice(fieldObjectId);
			}
		}
		#endregion


		#region カイザー
		public void InitDemoKyzer()
		{
			const string prefabName = "EF_kyzer_skillA_start";

			this.demoKyzer = Factory<MeshEffect>.Create("EF_KYZER_DEMO", parent);
			this.demoKyzer.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);
			// Hidden right after creation so nothing shows until PlayDemoKyzer calls Appear; the
			// other Init methods of this kind follow the same pattern.
			this.demoKyzer.Disappear();

			createOrnaments.Add(this.demoKyzer);
		}

		public void PlayDemoKyzer()
		{
			if (this.demoKyzer != null)
			{
				const string prefabName = "EF_kyzer_skillA_start";
				// Looked up in the effect parameter table at each play; an entry without a
				// SKILL_DEMO row gives 0, so the effect starts immediately.
				float delay = GetDelay(prefabName, "SKILL_DEMO");
				this.demoKyzer.Play(delay);
				this.demoKyzer.Appear();
			}
		}

		/// <summary>
		/// Creates a new effect on every call rather than reusing a field, so each activation gets
		/// its own instance; the only reference kept is the entry in createOrnaments.
		/// </summary>
		public void PlayActionKyzer(float radius)
		{
			// 再生時にパーティクルの嵌め込みを行う
			const string prefabName = "EF_kyzer_skillA_loop";
			MeshEffect action = Factory<MeshEffect>.Create("EF_KYZER_ACTION", parent);
			action.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			// Scales by the ratio to the default radius: a radius of 6 gives 6 / 3 = 2, and a
			// radius of 3 leaves the size unchanged.
			action.Scaling(radius / DEFAULT_KYZER_ASKILL_RADIUS);
			// Moved under the map root after scaling so the area stays where it was cast instead
			// of moving with the unit.
			action.ChangeParent(MapRootObject.Instance.gameObject);
			action.Play(0);

			createOrnaments.Add(action);

			// スキル発動時の音声・SEの再生
			SoundUtil.PlaySkillSE1(fieldObjectId);
			SoundUtil.PlaySkillVoice(fieldObjectId);
		}

		public void InitSkillEndKyzer()
		{
			const string prefabName = "EF_kyzer_skillA_end";

			this.skillEndKyzer = Factory<MeshEffect>.Create("EF_KYZER_END", parent);
			this.skillEndKyzer.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.skillEndKyzer.Disappear();

			createOrnaments.Add(this.skillEndKyzer);
		}

		public void PlaySkillEndKyzer()
		{
			if (this.skillEndKyzer != null)
			{
				// 行動慣性で移動しないように持ち上げる
				this.skillEndKyzer.ChangeParent(MapRootObject.Instance.gameObject);
				// Play is called without a delay argument, unlike the demo effects that read
				// theirs from the table; the end SE2 follows.
				this.skillEndKyzer.Play();
				this.skillEndKyzer.Appear();

				SoundUtil.PlaySkillSE2(fieldObjectId);
			}
		}
		#endregion


		#region デービン
		public void InitActionDavinFire()
		{
			const string prefabName = "EF_davin_skillA_start";

			this.actionDavinFire = Factory<MeshEffect>.Create("EF_DAVIN_ACTION_FIRE", parent);
			this.actionDavinFire.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.actionDavinFire.Disappear();

			createOrnaments.Add(this.actionDavinFire);
		}

		/// <summary>
		/// Plays the pre-created start effect together with SE1 and the voice; the scaled range
		/// particle comes separately from PlayActionDavin, which plays no sound.
		/// </summary>
		public void PlayActionDavinFire()
		{
			if (this.actionDavinFire != null)
			{
				// 行動慣性で移動しないように持ち上げる
				this.actionDavinFire.ChangeParent(MapRootObject.Instance.gameObject);
				this.actionDavinFire.Play();
				this.actionDavinFire.Appear();

				SoundUtil.PlaySkillSE1(fieldObjectId);
				SoundUtil.PlaySkillVoice(fieldObjectId);
			}
		}

		/// <summary>
		/// スキル発動時の範囲を表現するパーティクルです。
		/// </summary>
		public void PlayActionDavin(float radius)
		{
			const string prefabName = "EF_davin_skillA_loop";

			MeshEffect action = Factory<MeshEffect>.Create("EF_DAVIN_ACTION", parent);
			action.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			// A radius of 10 gives 10 / 5 = 2; the new instance then moves under the map root so
			// it stays at the cast position.
			action.Scaling(radius / DEFAULT_DAVIN_ASKILL_RADIUS);
			action.ChangeParent(MapRootObject.Instance.gameObject);
			action.Play(0);

			createOrnaments.Add(action);
		}

		public void InitSkillEndDavin()
		{
			const string prefabName = "EF_davin_skillA_end";

			this.endDavin = Factory<MeshEffect>.Create("EF_DAVIN_SKILL_END", parent);
			this.endDavin.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.endDavin.Disappear();

			createOrnaments.Add(this.endDavin);
		}

		public void PlaySkillEndDavin()
		{
			if (this.endDavin != null)
			{
				// 行動慣性で移動しないように持ち上げる
				this.endDavin.ChangeParent(MapRootObject.Instance.gameObject);
				this.endDavin.Play();
				this.endDavin.Appear();

				SoundUtil.PlaySkillSE2(fieldObjectId);
			}
		}
		#endregion


		#region ルコ
		public void InitDemoLuko()
		{
			const string prefabName = "EF_luko_skillA_start";

			this.demoLuko = Factory<MeshEffect>.Create("EF_DEMO_LUKO", parent);
			this.demoLuko.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);
			this.demoLuko.Disappear();

			createOrnaments.Add(this.demoLuko);
		}

		public void PlayDemoLuko()
		{
			if (this.demoLuko != null)
			{
				const string prefabName = "EF_luko_skillA_start";
				float delay = GetDelay(prefabName, "SKILL_DEMO");

				// ルコの定位置が画面中心が多い為、エフェクト自体は奥に置く方針に
				this.demoLuko.ChangeParent(MapRootObject.Instance.gameObject);
				this.demoLuko.Play(delay);
				this.demoLuko.Appear();

				// No other effect is built for the ルコ IDs, so this demo is their only skill sound
				// trigger besides the cut-in.
				SoundUtil.PlaySkillSE1(fieldObjectId);
				SoundUtil.PlaySkillVoice(fieldObjectId);
			}
		}
		#endregion


		#region フォード
		public void InitDemoFord()
		{
			const string prefabName = "EF_ford_skillA_start";
			float delay = GetDelay(prefabName, "SKILL_DEMO");

			this.demoFord = Factory<MeshEffect>.Create("EF_FORD_DEMO", parent);
			this.demoFord.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);
			this.demoFord.Disappear();

			createOrnaments.Add(this.demoFord);
		}

		public void PlayDemoFord()
		{
			if (this.demoFord != null)
			{
				const string prefabName = "EF_ford_skillA_start";
				float delay = GetDelay(prefabName, "SKILL_DEMO");
				// Stays under parent rather than moving to the map root like most other demos.
				this.demoFord.Play(delay);
				this.demoFord.Appear();

				SoundUtil.PlaySkillSE1(fieldObjectId);
				SoundUtil.PlaySkillVoice(fieldObjectId);
			}
		}

		/// <summary>
		/// Each call adds one more barrier, parented to producer, and keeps it in fordBarriers
		/// until StopFordBarrier; the list is created on first use and again after each stop.
		/// </summary>
		public void PlayFordBarrier(float radius, GameObject producer)
		{
			if (this.fordBarriers == null) {
				fordBarriers = new List<MeshEffect>();
			}
			// 再生時にパーティクルの嵌め込みを行う
			const string prefabName = "EF_ford_skillA_loop";
			MeshEffect barrier = Factory<MeshEffect>.Create("EF_FORD_BARRIER", parent);
			barrier.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			// A radius of 4 gives 4 / 8 = 0.5 of the prefab size.
			barrier.Scaling(radius / DEFAULT_FORD_BARRIER_RADIUS);
			barrier.ChangeParent(producer);
			barrier.Play(0);

			createOrnaments.Add(barrier);
			this.fordBarriers.Add(barrier);

			// スキル発動時の音声・SEの再生
			SoundUtil.PlaySkillSE2(fieldObjectId);
		}

		/// <summary>
		/// Destroys every tracked barrier, skipping entries that are null or whose GameObject Unity
		/// already reports as destroyed, then discards the list. A second call before any new
		/// PlayFordBarrier finds the list null and plays no sound.
		/// </summary>
		public void StopFordBarrier() {
			if (this.fordBarriers != null) {
				foreach (MeshEffect barrier in this.fordBarriers) {
					if (barrier != null && barrier.gameObject != null) {
						barrier.Destroy();
					}
				}
				this.fordBarriers = null;
				// The barrier SE2 is stopped before the end SE3 starts.
				SoundUtil.StopSkillSE2(fieldObjectId);
				SoundUtil.PlaySkillSE3(fieldObjectId);
			}
		}

		public void InitFordBarrierEnd()
		{
			const string prefabName = "EF_ford_skillA_end";

			this.fordBarrierEnd = Factory<MeshEffect>.Create("EF_FORD_BARRIER_END", parent);
			this.fordBarrierEnd.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.fordBarrierEnd.Disappear();

			createOrnaments.Add(this.fordBarrierEnd);
		}

		/// <summary>
		/// Rescales the single shared end effect on every call with the same default radius as the
		/// barrier, so both get the same factor: radius 16 gives 2.
		/// </summary>
		public void PlayFordBarrierEnd(float radius)
		{
			if (this.fordBarrierEnd != null)
			{
				this.fordBarrierEnd.Scaling(radius / DEFAULT_FORD_BARRIER_RADIUS);
				this.fordBarrierEnd.Play();
				this.fordBarrierEnd.Appear();
			}
		}
		#endregion


		#region ネルフィ
		/// <summary>
		/// Created under producer, which Init passes as the trigger's GameObject.
		/// </summary>
		public void InitDemoNelfy(GameObject producer)
		{
			const string prefabName = "EF_nelfy_skillA_start";

			this.demoNelfy = Factory<MeshEffect>.Create("EF_NELFY_DEMO", producer);
			this.demoNelfy.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);
			this.demoNelfy.Disappear();

			createOrnaments.Add(this.demoNelfy);
		}

		public void PlayDemoNelfy()
		{
			if (this.demoNelfy != null)
			{
				const string prefabName = "EF_nelfy_skillA_start";
				float delay = GetDelay(prefabName, "SKILL_DEMO");
				this.demoNelfy.Play(delay);
				this.demoNelfy.Appear();

				// Only the voice plays here; SE1 is played later by PlayNelfyMeteor.
				SoundUtil.PlaySkillVoice(fieldObjectId);
			}
		}

		public void InitNelfyMeteor()
		{
			const string prefabName = "EF_nelfy_skillA_meteor";

			// Created directly under the map root rather than under parent; PlayNelfyMeteor only
			// moves it.
			this.nelfyMeteor = Factory<MeshEffect>.Create("EF_NELFY_METEOR", MapRootObject.Instance.gameObject);
			this.nelfyMeteor.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.nelfyMeteor.Disappear();

			createOrnaments.Add(this.nelfyMeteor);
		}

		public void PlayNelfyMeteor(Vector3 gridPos, bool goToLeft)
		{
			// The single meteor instance is moved to gridPos on each call, so a new call
			// repositions and replays the same effect.
			if (this.nelfyMeteor != null)
			{
				const string prefabName = "EF_nelfy_skillA_meteor";

				// 位置設定
				this.nelfyMeteor.Move(gridPos);
				this.nelfyMeteor.Play();
				this.nelfyMeteor.Appear();

				SoundUtil.PlaySkillSE1(fieldObjectId);
			}
		}

		/// <summary>
		/// Builds a new fire area per call under producer, placed at gridPos and scaled so that
		/// radius 8 gives 8 / 4 = 2. Its Init arguments differ from those of every other effect in
		/// this player.
		/// </summary>
		public void PlayNelfyFire(float radius, Vector3 gridPos, GameObject producer)
		{
			// 再生時にパーティクルの嵌め込みを行う
			const string prefabName = "EF_nelfy_skillA_loop";
			MeshEffect fire = Factory<MeshEffect>.Create("EF_NELFY_FIRE", producer);
			fire.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, 9.9f, parentFieldObjectSize, 1, false, false);
			fire.Move(gridPos);
			fire.Scaling(radius / DEFAULT_NELFY_FIRE_RADIUS);
			fire.Play(0);

			createOrnaments.Add(fire);
		}
		#endregion


		#region ライザック
		public void InitDemoRyzac()
		{
			const string prefabName = "EF_ryzac_skillA_start";
			float delay = GetDelay(prefabName, "SKILL_DEMO");

			this.demoRyzac = Factory<MeshEffect>.Create("EF_DEMO_RYZAC", parent);
			this.demoRyzac.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);
			this.demoRyzac.Disappear();

			createOrnaments.Add(this.demoRyzac);
		}

		/// <summary>
		/// ライザックのA演出を再生する
		/// </summary>
		public void PlayDemoRyzac(float radius)
		{
			// Returns early when Init was not called for a ライザック ID or after Destory.
			if (this.demoRyzac == null)
			{
				return;
			}
			const string prefabName = "EF_ryzac_skillA_start";
			float delay = GetDelay(prefabName, "SKILL_DEMO");

			// Radius 10 gives 10 / 5 = 2; scaling precedes the move to the map root and the
			// delayed play.
			this.demoRyzac.Scaling(radius / DEFAULT_RYZAC_DEMO_RADIUS);
			this.demoRyzac.ChangeParent(MapRootObject.Instance.gameObject);
			this.demoRyzac.Play(delay);
			this.demoRyzac.Appear();

			SoundUtil.PlaySkillSE1(fieldObjectId);
			SoundUtil.PlaySkillVoice(fieldObjectId);
		}
		#endregion


		#region フラガル
		public void InitDemoFraga()
		{
			const string prefabName = "EF_fraga_skillA_start";

			this.demoFraga = Factory<MeshEffect>.Create("EF_DEMO_FRAGA", parent);
			this.demoFraga.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);
			this.demoFraga.Disappear();

			createOrnaments.Add(this.demoFraga);
		}

		public void PlayDemoFraga(float radius)
		{
			if (this.demoFraga != null)
			{
				const string prefabName = "EF_fraga_skillA_start";
				float delay = GetDelay(prefabName, "SKILL_DEMO");

				// Radius 8 gives 8 / 4 = 2 of the demo prefab size.
				this.demoFraga.Scaling(radius / DEFAULT_FRAGA_DEMO_RADIUS);
				this.demoFraga.ChangeParent(MapRootObject.Instance.gameObject);
				this.demoFraga.Play(delay);
				this.demoFraga.Appear();

				SoundUtil.PlaySkillSE1(fieldObjectId);
				SoundUtil.PlaySkillVoice(fieldObjectId);
			}
		}

		/// <summary>
		/// 氷漬け
		/// </summary>
		public void InitFragaFrozen()
		{
			const string prefabName = "EF_fraga_skillA_end";

			this.fragaFrozen = Factory<MeshEffect>.Create("EF_FROZEN_FRAGA", parent);
			this.fragaFrozen.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);
			this.fragaFrozen.Disappear();

			createOrnaments.Add(this.fragaFrozen);
		}

		/// <summary>
		/// 氷漬け
		/// </summary>
		public void PlayFragaFrozen(float radius)
		{
			if (this.fragaFrozen != null)
			{
				// Scaled with the demo default, so for the same radius the frozen effect and the
				// demo get the same factor.
				this.fragaFrozen.Scaling(radius / DEFAULT_FRAGA_DEMO_RADIUS);
				this.fragaFrozen.ChangeParent(MapRootObject.Instance.gameObject);
				this.fragaFrozen.Play();
				this.fragaFrozen.Appear();
			}
		}

		/// <summary>
		/// Builds two reusable instances of the same prefab and resets the toggle so the next
		/// PlayFragaSlowArea uses the first one.
		/// </summary>
		public void InitFragaSlowArea()
		{
			const string prefabName = "EF_fraga_skillP";

			this.fragaSlowArea1 = Factory<MeshEffect>.Create("EF_AREA_FRAGA", parent);
			this.fragaSlowArea1.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.fragaSlowArea1.Disappear();

			createOrnaments.Add(this.fragaSlowArea1);

			this.fragaSlowArea2 = Factory<MeshEffect>.Create("EF_AREA_FRAGA", parent);
			this.fragaSlowArea2.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.fragaSlowArea2.Disappear();

			createOrnaments.Add(this.fragaSlowArea2);

			fragaSlowNext1 = true;
		}

		public void SetParentFragaSlowArea(GameObject producer)
		{
			// Only the second field is tested; Init assigns it last, so a non-null second instance
			// means the first exists too.
			if (this.fragaSlowArea2 == null)
			{
				InitFragaSlowArea();
			}
			// Both instances follow producer, whichever one plays next.
			this.fragaSlowArea1.ChangeParent(producer);
			this.fragaSlowArea2.ChangeParent(producer);
		}

		/// <param name="radius">ノックバック判定の半径</param>
		public void PlayFragaSlowArea(float radius)
		{
			if (this.fragaSlowArea2 == null)
			{
				InitFragaSlowArea();
			}
			MeshEffect slowArea = null;
			// Alternates between the two instances: the first, second and third calls use instance
			// 1, 2 and 1, so a play never lands on the instance used just before it.
			if (fragaSlowNext1)
			{
				slowArea = this.fragaSlowArea1;
			}
			else
			{
				slowArea = this.fragaSlowArea2;
			}
			// Radius 2 gives 2 / 4 = 0.5.
			slowArea.Scaling(radius / DEFAULT_FRAGA_SLOW_AREA_RADIUS);
			slowArea.Play(0);
			slowArea.Appear();
			// Flipped after playing so the next call takes the other instance.
			fragaSlowNext1 = !fragaSlowNext1;
		}

		/// <summary>
		/// Same two-instance scheme as InitFragaSlowArea, with its own toggle reset to the first
		/// instance.
		/// </summary>
		public void InitFragaSlowAreaSub() {
			const string prefabName = "EF_fraga_skillP_sthDown";

			this.fragaSlowAreaSub1 = Factory<MeshEffect>.Create("EF_AREA_SUB_FRAGA", parent);
			this.fragaSlowAreaSub1.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.fragaSlowAreaSub1.Disappear();

			createOrnaments.Add(this.fragaSlowAreaSub1);

			this.fragaSlowAreaSub2 = Factory<MeshEffect>.Create("EF_AREA_SUB_FRAGA", parent);
			this.fragaSlowAreaSub2.Init(prefabName, MeshEffect.PlayMode.OneTimeReuse, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.fragaSlowAreaSub2.Disappear();

			createOrnaments.Add(this.fragaSlowAreaSub2);

			fragaSlowSubNext1 = true;
		}
		public void SetParentFragaSlowAreaSub(GameObject producer) {
			if (this.fragaSlowAreaSub2 == null)
			{
				InitFragaSlowAreaSub();
			}
			this.fragaSlowAreaSub1.ChangeParent(producer);
			this.fragaSlowAreaSub2.ChangeParent(producer);
			// Remembered because PlayFragaSlowAreaSub reparents to it on every play, so this must
			// be called before playing.
			this.producerFragaSlowAreaSub = producer;
		}
		/// <summary>
		/// Uses the producer stored by SetParentFragaSlowAreaSub and alternates instances like
		/// PlayFragaSlowArea.
		/// </summary>
		public void PlayFragaSlowAreaSub(float radius) {
			if (this.fragaSlowAreaSub2 == null)
			{
				InitFragaSlowAreaSub();
			}
			MeshEffect slowAreaSub = null;
			if (fragaSlowSubNext1)
			{
				slowAreaSub = this.fragaSlowAreaSub1;
			}
			else
			{
				slowAreaSub = this.fragaSlowAreaSub2;
			}
			// ここでの処理順序出ないと正しく表示されない。
			slowAreaSub.ChangeParent(producerFragaSlowAreaSub);
			// Zeroing the local position right after parenting to the producer snaps the effect to
			// the producer's origin; scaling follows, and only then does it move under the map
			// root before SetPriorty and play.
			slowAreaSub.gameObject.transform.localPosition = Vector3.zero;
			slowAreaSub.Scaling(radius / DEFAULT_FRAGA_SLOW_AREA_RADIUS);
			slowAreaSub.ChangeParent(MapRootObject.Instance.gameObject);
			slowAreaSub.SetPriorty();
			slowAreaSub.Play(0);
			slowAreaSub.Appear();

			fragaSlowSubNext1 = !fragaSlowSubNext1;
		}
		#endregion


		#region ツバキ
		public void InitDemoTsubaki()
		{
			const string prefabName = "EF_tsubaki_skillA_start";

			this.demoTsubaki = Factory<MeshEffect>.Create("EF_DEMO_TSUBAKI", parent);
			this.demoTsubaki.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, true, true);
			this.demoTsubaki.Disappear();

			createOrnaments.Add(this.demoTsubaki);
		}

		public void PlayDemoTsubaki()
		{
			if (this.demoTsubaki != null)
			{
				const string prefabName = "EF_tsubaki_skillA_start";
				float delay = GetDelay(prefabName, "SKILL_DEMO");

				// Moved under the map root before the delayed play, like the other demos that
				// detach from the unit.
				this.demoTsubaki.ChangeParent(MapRootObject.Instance.gameObject);
				this.demoTsubaki.Play(delay);
				this.demoTsubaki.Appear();

				SoundUtil.PlaySkillSE1(fieldObjectId);
				SoundUtil.PlaySkillVoice(fieldObjectId);
			}
		}

		public void InitSkillEndTsubaki()
		{
			const string prefabName = "EF_tsubaki_skillA_end";

			this.skillEndTsubaki = Factory<MeshEffect>.Create("EF_SKILL_END_TSUBAKI", parent);
			this.skillEndTsubaki.Init(prefabName, MeshEffect.PlayMode.OneTime, MeshEffect.PlayPositionMode.Bottom, -198f, parentFieldObjectSize, 1, false, true);
			this.skillEndTsubaki.Disappear();

			createOrnaments.Add(this.skillEndTsubaki);
		}

		public void PlaySkillEndTsubaki()
		{
			if (this.skillEndTsubaki != null)
			{
				// 行動慣性で移動しないように持ち上げる
				this.skillEndTsubaki.ChangeParent(MapRootObject.Instance.gameObject);
				this.skillEndTsubaki.Play();
				this.skillEndTsubaki.Appear();

				SoundUtil.PlaySkillSE2(fieldObjectId);
			}
		}
		#endregion

		/// <summary>
		/// エフェクトパラメータテーブルから遅延時間を取得する
		/// </summary>
		private float GetDelay(string prefabName, string animation)
		{
			// Starts at 0 so a missing prefab entry or a missing animation row yields no delay;
			// both lookups are checked for null before the delay value is read and cast to float.
			float res = 0;
			if (MapEngine.effectParamTable[prefabName] != null
				&& MapEngine.effectParamTable[prefabName][animation] != null)
			{
				res = (float)MapEngine.effectParamTable[prefabName][animation]["delay"];
			}
			return res;
		}

	}
}
