/*
 * A wall keeps its HP, fence type, level, position, selection state and rugs in step with the
 * engine object. The animator is set to the non-animation update mode after setup.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 壁のオブジェクトクラス
    /// </summary>
    public class Fence : Building
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Fence() : base()
        {
        }

        /// <summary>
        /// マップのスポット生成処理
        /// </summary>
        /// <param name="mapEngine">マップエンジン</param>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Init(MapEngine mapEngine, ref MapObject obj)
        {
            // Unlike GeneralFacility, there is no improvement state, balloon or idle effect.
            InitCommon(mapEngine, ref obj);
            InitMeshBuilding(ref obj);
            InitBuildingOrnamentPlayer();
            InitRugs(ref obj);
            InitSelectedOrFloatingStateForBuilding(ref obj);
            InitHp(false, ref obj);
            InitFenceType(ref obj);
            InitLevel(ref obj);
            InitPosition(ref obj);
            InitAnimation();
            // Called after InitAnimation, so the initial animation state is set before the
            // animator switches to the non-animation update mode.
            SetNonAnimationUpdateMode();
        }

        /// <summary>
        /// マップの更新処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Update(ref MapObject obj)
        {
            // Updates HP and fence type each tick, then moves the wall and refreshes the animation
            // and rugs after the position.
            UpdateSelectedOrFloatingStateForBuilding(ref obj);
            UpdateHp(ref obj);
            UpdateFenceType(ref obj);
            UpdateLevel(ref obj);
            UpdatePosition(ref obj);

            UpdateAnimation(ref obj);
            UpdateRugs(ref obj);
        }
    }
}
