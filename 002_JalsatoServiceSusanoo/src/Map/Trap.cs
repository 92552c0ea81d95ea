/*
 * A trap follows the usual building setup with trap-specific animation and rug handling. It
 * overrides Prepare to make the building appear at once, and Break to play the trap's own break.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// トラップのオブジェクトクラス
    /// </summary>
    public class Trap : Building
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Trap() : base()
        {
        }

        /// <summary>
        /// マップのスポット生成処理
        /// </summary>
        /// <param name="mapEngine">マップエンジン</param>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Init(MapEngine mapEngine, ref MapObject obj)
        {
            InitCommon(mapEngine, ref obj);
            InitMeshBuilding(ref obj);
            InitBuildingOrnamentPlayer();
            InitRugs(ref obj);
            InitImprovementStateForBuilding(ref obj);
            InitSelectedOrFloatingStateForBuilding(ref obj);
            InitHp(false, ref obj);
            InitLevel(ref obj);
            InitPosition(ref obj);
            // Trap-specific animation setup takes the place of InitAnimation, and
            // UpdateTrapAnimation drives it every tick.
            InitTrapAnimation(ref obj);
            SetNonAnimationUpdateMode();
        }

        /// <summary>
        /// マップの更新処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Update(ref MapObject obj)
        {
            UpdateImprovementStateForBuilding(ref obj);
            UpdateSelectedOrFloatingStateForBuilding(ref obj);
            // Trap rugs are updated before HP, level and position, and the general UpdateRugs
            // still runs at the end.
            UpdateTrapRugs(ref obj);
            UpdateHp(ref obj);
            UpdateLevel(ref obj);
            UpdatePosition(ref obj);

            UpdateTrapAnimation(ref obj);
            UpdateRugs(ref obj);
        }

        /// <summary>
        /// 登場ポーズの前処理
        /// </summary>
        protected override void Prepare()
        {
            // The appear pose is played directly on the building.
            building.Appear();
        }

        /// <summary>
        /// 破壊
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        protected override void Break(ref MapObject obj)
        {
            // Plays the trap's break on the building. obj is not read.
            building.BreakTrap();
        }
    }
}
