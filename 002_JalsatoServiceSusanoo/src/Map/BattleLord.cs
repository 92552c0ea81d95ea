/*
 * Provides the shared behaviour of every battle lord on the map, driven by the engine's MapObject.
 * Scramble prepares the character and creates skillEffectPlayer, and Standby reuses it. Init
 * builds the spot, loads the active-skill status and runs the InitActiveSkill and InitPassiveSkill
 * hooks that subclasses fill in. Update runs every engine tick, and most state overrides cancel
 * any running attack motion before handing on to the base. A skill prologue freezes the rest of
 * the map and zooms the camera in, and the Update that first sees the engine leave SkillPrologue
 * undoes this.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;
using ActiveSkillStatus = Jalsato.Service.Susanoo.SusanooPlugin.ActiveSkillStatus;
using Animation = Jalsato.Service.Susanoo.SusanooPlugin.Animation;
using Color = Jalsato.Service.Susanoo.SusanooPlugin.Color;
using Jalsato.Ville;
using Jalsato.Service.Eden;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// バトル領主のオブジェクトクラス。全領主が継承する。
	/// </summary>
	public class BattleLord : Character
	{
		/// <summary>
		/// カメラを寄せる際の地面からの距離
		/// </summary>
		private const float PROLOGUE_GROUND_DISTANCE = 0.5678788f;

		/// <summary>
		/// アクティブスキルの状態データ
		/// </summary>
		protected ActiveSkillStatus activeSkillStatus;

		/// <summary>
		/// アクティブスキルのプロローグの開始をチェックするフラグ
		/// </summary>
		private bool isStartActiveSkillPrologue;

		/// <summary>
		/// スキルエフェクトプレーヤー(キャラごとにインスタンスが存在している)
		/// </summary>
		protected SkillEffectPlayer skillEffectPlayer { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BattleLord() : base()
		{
		}

		/// <summary>
		/// スポット生成前の事前処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		public override void Scramble(ref MapObject obj)
		{
			// The order matters. InitHit and InitTrigger take character, and InitActiveSkillCommon
			// further down reads character, fieldObjectName, fieldObjectId and trigger, so the
			// setup that fills those values has to stay above it.
			CacheInfo(ref obj);
			InitMeshCharacter(ref obj);
			CheckDarkCharacter(ref obj);
			CheckAttackerRangeType(ref obj);

			InitHit(character, ref obj);
			InitTrigger(character, ref obj);

			InitBattleCommonEffectPlayer();
			InitBattleOrnamentPlayer();

			InitVisibility();
			InitHp(true, ref obj);
			InitPlayerSign(ref obj);

			// This is the only place that assigns skillEffectPlayer apart from Destroy. The
			// subclass hooks run from Init and pass it to their effects, so Scramble or Standby
			// has to run before Init, or they receive null.
			InitActiveSkillCommon(ref obj);

			InitPosition(ref obj);
			InitCondition(fieldObjectName);

			InitAnimation();
		}

		/// <summary>
		/// スタンバイ前の事前処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		public override void Standby(ref MapObject obj)
		{
			// Standby repeats the full Scramble preparation and then asks the character to get
			// ready. StandbyOK reports when the character says it has finished.
			Scramble(ref obj);
			character.Standby();
		}

		/// <summary>
		/// スタンバイOKかどうか
		/// </summary>
		/// <returns>スタンバイOK</returns>
		public override bool StandbyOK()
		{
			return character.StandbyOK();
		}

		/// <summary>
		/// スポット生成処理
		/// </summary>
		/// <param name="mapEngine">マップエンジン</param>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		public override void Init(MapEngine mapEngine, ref MapObject obj)
		{
			// Init does not call Scramble. It relies on what Scramble set up earlier and only
			// refreshes the engine link, the position, the HP parameters and the player sign.
			InitCommon2(mapEngine, ref obj);
			InitPosition(ref obj);
			InitHpParame(ref obj);
			SetPlayerSign(ref obj);

			// The status is loaded before the subclass hook so that handlers registered there can
			// later read activeSkillStatus, for example its radius.
			InitActiveSkillCommon2(ref obj);
			InitActiveSkill(ref obj);
			InitPassiveSkill(ref obj);

			// Summon and Appear come last, after every skill effect and callback is registered.
			Summon();
			character.Appear();
		}

		/// <summary>
		/// スポット生成後の行動処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		public override void Update(ref MapObject obj)
		{
			UpdateCondition(ref obj);
			UpdateVisibility(ref obj);
			UpdateHp(ref obj);
			UpdatePosition(ref obj);
			UpdateAnimation(ref obj);
			UpdateMotionSpeed(ref obj);

			// The prologue check runs after the animation update, so it sees the animation the
			// engine reports for this tick.
			CheckStartActiveSkillPrologue(ref obj);
		}

		/// <summary>
		/// アクティブスキルに共通する初期処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		protected void InitActiveSkillCommon(ref MapObject obj)
		{
			// One player exists per lord. It is bound to this character's GameObject and priority
			// coefficient and initialised with the object's id and trigger.
			skillEffectPlayer = new SkillEffectPlayer(character.gameObject, fieldObjectName, coefficientOfPriority);
			skillEffectPlayer.Init(fieldObjectId, trigger);
		}

		/// <summary>
		/// アクティブスキルに共通する初期処理2
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		protected void InitActiveSkillCommon2(ref MapObject obj)
		{
			activeSkillStatus = new ActiveSkillStatus();
			// A negative return counts as failure. The error is only logged, the freshly
			// constructed status stays in place, and initialisation goes on.
			if (SusanooPlugin.GetActiveSkillStatus(obj.id, ref activeSkillStatus) < 0)
			{
				ErrorEngine.LogError("Failure GetActiveSkillStatus. ID = " + obj.id);
			}
			// Clears the prologue flag so that a respawned lord does not start with a pending
			// zoom-out.
			isStartActiveSkillPrologue = false;
		}

		/// <summary>
		/// アクティブスキルの初期処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		protected virtual void InitActiveSkill(ref MapObject obj)
		{
		}

		/// <summary>
		/// パッシブスキルの初期処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		protected virtual void InitPassiveSkill(ref MapObject obj)
		{
		}

		/// <summary>
		/// 移動処理
		/// </summary>
		protected override void Jump()
		{
			// Each non-attack state cancels the attack motion first, so an attack started earlier
			// does not keep playing over the new action.
			CancelAttackMotion();
			base.Jump();
		}

		/// <summary>
		/// 歩行処理
		/// </summary>
		protected override void Walk()
		{
			CancelAttackMotion();
			base.Walk();
		}

		/// <summary>
		/// 待機処理
		/// </summary>
		protected override void Idle()
		{
			CancelAttackMotion();
			base.Idle();
		}

		/// <summary>
		/// 感情表現処理
		/// </summary>
		protected override void Emotion()
		{
			CancelAttackMotion();
			base.Emotion();
		}

		/// <summary>
		/// 休憩処理
		/// </summary>
		protected override void Rest()
		{
			CancelAttackMotion();
			base.Rest();
		}

		/// <summary>
		/// 攻撃1の処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		protected override void Attack1(ref MapObject obj)
		{
			// The character swings first. Then the motion type is read from obj, and the motion
			// and hit are applied in that order, so the hit uses the type just set.
			character.Attack1(direction);
			SetAttackMotionType(ref obj);
			SetAttackMotion();
			SetAttackHit(ref obj);
		}

		/// <summary>
		/// 攻撃2の処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		protected override void Attack2(ref MapObject obj)
		{
			character.Attack2(direction);
			SetAttackMotionType(ref obj);
			SetAttackMotion();
			SetAttackHit(ref obj);
		}

		/// <summary>
		/// 死亡処理
		/// </summary>
		protected override void Dead()
		{
			// Does not call base.Dead. It cancels the attack, plays the character's death, and
			// plays the common death effect with the isSuicide variant.
			CancelAttackMotion();
			character.Dead();
			battleCommonEffectPlayer.PlayDead(isSuicide);
		}

		/// <summary>
		/// アクティブスキルのプロローグ処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		protected override void SkillPrologue(ref MapObject obj)
		{
			CancelAttackMotion();
			base.SkillPrologue(ref obj);

			// Runs after the base prologue, so the cut-in, freeze and zoom start once the base has
			// switched the character into the prologue.
			StartActiveSkillPrologue(ref obj);
		}

		/// <summary>
		/// アクティブスキルのアクション処理
		/// </summary>
		protected override void SkillAction()
		{
			CancelAttackMotion();
			base.SkillAction();
		}

		/// <summary>
		/// アクティブスキルのエピローグ処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		protected override void SkillEpilogue(ref MapObject obj)
		{
			CancelAttackMotion();
			base.SkillEpilogue(ref obj);
		}

		/// <summary>
		/// アクティブスキルのプロローグ開始かのチェック
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		private void CheckStartActiveSkillPrologue(ref MapObject obj)
		{
			// Ends the prologue once, on the first tick where the flag is set but the engine
			// animation is no longer SkillPrologue, for example when it moves on to SkillAction.
			// The end routine clears the flag, so later ticks do nothing.
			if (isStartActiveSkillPrologue && obj.animation != Animation.SkillPrologue)
			{
				EndStartActiveSkillPrologue(ref obj);
			}
		}

		/// <summary>
		/// アクティブスキルのプロローグを開始するための処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		private void StartActiveSkillPrologue(ref MapObject obj)
		{
			// Order: cut-in, freeze everything else, notify the map root, zoom in, and only then
			// mark the prologue as started so Update can detect its end.
			skillEffectPlayer.PlayCutin();

			StopOtherObject();
			MapRootObject.Instance.ActiveSkillPrologueStart(isDarkCharacter, fieldObjectName);
			ZoomInActiveSkillPrologue(ref obj);
			isStartActiveSkillPrologue = true;
		}

		/// <summary>
		/// アクティブスキルのプロローグを終了する為の処理
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		private void EndStartActiveSkillPrologue(ref MapObject obj)
		{
			// Undoes StartActiveSkillPrologue in the reverse order: zoom out, notify the root,
			// resume the other objects, then clear the flag.
			ZoomOutActiveSkillPrologue(ref obj);
			MapRootObject.Instance.ActiveSkillPrologueEnd(isDarkCharacter);
			MoveOtherObject();
			isStartActiveSkillPrologue = false;
		}

		/// <summary>
		/// 自分以外のオブジェクトの動きを止める
		/// </summary>
		private void StopOtherObject()
		{
			// The character is made the invoker before the map root is deactivated. Forced camera
			// shake is turned off so it does not fight the zoom.
			character.AppointedToInvoker();

			MapRootObject.Instance.Active = false;
			MapCamera.Instance.IsForceShake = false;
		}

		/// <summary>
		/// 自分以外の止めていたオブジェクトを動かす
		/// </summary>
		private void MoveOtherObject()
		{
			MapRootObject.Instance.Active = true;

			// The root is reactivated first, then both the character and its effect player drop
			// the invoker role that was set when the map froze.
			character.DismissInvoker();
			skillEffectPlayer.DismissInvoker();
		}

		/// <summary>
		/// カメラを領主の元まで寄らせる
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		private void ZoomInActiveSkillPrologue(ref MapObject obj)
		{
			// The camera target is the lord's grid x and y converted to world space, with the
			// third argument 0 and PROLOGUE_GROUND_DISTANCE as the height above ground.
			MapCamera.Instance.StartActiveSkill(isDarkCharacter, GridPosition.GridCordinateToPosition(obj.position.x, obj.position.y, 0, PROLOGUE_GROUND_DISTANCE));
		}

		/// <summary>
		/// カメラを領主から離す
		/// </summary>
		/// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
		private void ZoomOutActiveSkillPrologue(ref MapObject obj)
		{
			// The camera gets true when the object is defending or its colour is anything other
			// than Green, and false only for a non-defending Green object.
			MapCamera.Instance.EndActiveSkill(obj.IsDefense() || obj.GetColor() != Color.Green);
		}

		/// <summary>
		/// マップの破棄処理
		/// </summary>
		public override void Destroy()
		{
			// skillEffectPlayer is null if Scramble never ran, so it is released only when it
			// exists. Setting it to null makes a second Destroy skip the release, and base.Destroy
			// runs last.
			if (skillEffectPlayer != null)
			{
				OrnamentPlayer.PlayerDestory(skillEffectPlayer);
			}
			skillEffectPlayer = null;

			base.Destroy();
		}
	}
}
