/*
 * A natural object has no HP and no balloon. It tracks only improvement and selection state, level
 * and position, and turns its animator to the non-animation update mode after setup.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 自然物のオブジェクトクラス
    /// </summary>
    public class NatureObject : Building
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NatureObject() : base()
        {
        }

        /// <summary>
        /// マップのスポット生成処理
        /// </summary>
        /// <param name="mapEngine">マップエンジン</param>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Init(MapEngine mapEngine, ref MapObject obj)
        {
            // No InitHp call, so a natural object never shows HP, and Update never calls UpdateHp.
            InitCommon(mapEngine, ref obj);
            InitMeshBuilding(ref obj);
            InitBuildingOrnamentPlayer();
            InitRugs(ref obj);
            InitImprovementStateForBuilding(ref obj);
            InitSelectedOrFloatingStateForBuilding(ref obj);
            InitLevel(ref obj);
            InitPosition(ref obj);
            InitAnimation();
            // Called after InitAnimation, so the animator is already in its first state when it
            // switches modes.
            SetNonAnimationUpdateMode();
        }

        /// <summary>
        /// マップの更新処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Update(ref MapObject obj)
        {
            // Rugs are refreshed last, after the position and animation.
            UpdateImprovementStateForBuilding(ref obj);
            UpdateSelectedOrFloatingStateForBuilding(ref obj);
            UpdateLevel(ref obj);
            UpdatePosition(ref obj);

            UpdateAnimation(ref obj);
            UpdateRugs(ref obj);
        }
    }
}
