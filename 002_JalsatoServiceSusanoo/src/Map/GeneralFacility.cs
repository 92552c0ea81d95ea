/*
 * A general facility covers buildings with improvement and selection state, HP, level, balloons
 * and idle effects. The union flag is handled only when the field object id equals
 * UNION_FLAG_MESH_ID. This check is made on both Init and Update, and the building-mode animation
 * is layered on the normal animation.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 一般施設のオブジェクトクラス
    /// </summary>
    public class GeneralFacility : Building
    {
        /// <summary>
        /// ユニオンフラッグのフィールドオブジェクトID
        /// </summary>
        private const uint UNION_FLAG_MESH_ID = 110000u;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GeneralFacility() : base()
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
            // The id check reads obj.fieldObjectId directly. With 110000 the flag is initialised
            // here and updated on every Update, and for any other id both calls are skipped.
            if(obj.fieldObjectId == UNION_FLAG_MESH_ID) InitUnionFlag(ref obj);
            InitPosition(ref obj);
            InitAnimation();
            // Unlike Fence and NatureObject there is no SetNonAnimationUpdateMode, so the animator
            // keeps its normal update mode.
            InitBuildingModeAnimation();
        }

        /// <summary>
        /// マップの更新処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Update(ref MapObject obj)
        {
            UpdateImprovementStateForBuilding(ref obj);
            UpdateSelectedOrFloatingStateForBuilding(ref obj);
            // Balloon and idle effects are refreshed before HP and level, and the rugs are
            // refreshed last, after the animation.
            UpdateBalloon(ref obj);
            UpdateIdleEffect(ref obj);
            UpdateHp(ref obj);
            UpdateLevel(ref obj);
            if(obj.fieldObjectId == UNION_FLAG_MESH_ID) UpdateUnionFlag(ref obj);
            UpdatePosition(ref obj);
            UpdateAnimation(ref obj);
            UpdateBuildingModeAnimation(ref obj);
            UpdateRugs(ref obj);
        }
    }
}
