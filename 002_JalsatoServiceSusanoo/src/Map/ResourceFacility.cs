/*
 * A resource facility adds volume and resource info to the usual building handling of state, HP,
 * level and position. Only the quarry and mine ids keep a normally updating animator, and their
 * animation depends on UpdateResourceInfoForBuilding each tick.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 資源施設のオブジェクトクラス(採掘場、研究施設、牧場）
    /// </summary>
    public class ResourceFacility : Building
    {
        /// <summary>
        /// 採石場のフィールドオブジェクトID
        /// </summary>
        private const uint FIELD_OBJECT_ID_QUARRY = 103000u;

        /// <summary>
        /// 精錬所のフィールドオブジェクトID
        /// </summary>
        private const uint FIELD_OBJECT_ID_MINE = 102000u;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ResourceFacility() : base()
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
            // Volume is initialised here and refreshed every Update by UpdateVolume.
            InitVolume(ref obj);
            InitHp(false, ref obj);
            InitLevel(ref obj);
            InitPosition(ref obj);
            InitAnimation();

            // 採石場と精錬所以外はアニメーションしないので、Mashの描画負荷を下げるために、Animatorの更新を止めておく
            // 採石場と精錬場は通常時は回したくないので、UpdateResourceInfoForBuildingの種別判定に頼る方向で...
            if (fieldObjectId != FIELD_OBJECT_ID_QUARRY && fieldObjectId != FIELD_OBJECT_ID_MINE)
            {
                SetNonAnimationUpdateMode();
            }
        }

        /// <summary>
        /// マップの更新処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Update(ref MapObject obj)
        {
            UpdateImprovementStateForBuilding(ref obj);
            UpdateSelectedOrFloatingStateForBuilding(ref obj);
            // Resource info is refreshed before volume, balloon, idle effect and HP, and the
            // animation is updated afterwards.
            UpdateResourceInfoForBuilding(ref obj);
            UpdateVolume(ref obj);
            UpdateBalloon(ref obj);
            UpdateIdleEffect(ref obj);
            UpdateHp(ref obj);
            UpdateLevel(ref obj);
            UpdatePosition(ref obj);

            UpdateAnimation(ref obj);
            UpdateRugs(ref obj);
        }
    }
}
