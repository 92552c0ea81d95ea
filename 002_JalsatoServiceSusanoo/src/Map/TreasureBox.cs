/*
 * A treasure box is built once from the engine object, with mesh, level, position and animation.
 * After that its Update does nothing.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 宝箱のオブジェクトクラス
    /// </summary>
    public class TreasureBox : Building
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TreasureBox() : base()
        {
        }

        /// <summary>
        /// マップのスポット生成処理
        /// </summary>
        /// <param name="mapEngine">マップエンジン</param>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Init(MapEngine mapEngine, ref MapObject obj)
        {
            // There is no HP, rugs or SetNonAnimationUpdateMode, so unlike Tomb the animator keeps
            // its normal update mode.
            InitCommon(mapEngine, ref obj);
            InitMeshBuilding(ref obj);
            InitLevel(ref obj);
            InitPosition(ref obj);
            InitAnimation();
        }

        /// <summary>
        /// マップの更新処理
        /// </summary>
        /// <param name="obj">エンジンから受け取ったフィールドオブジェクト</param>
        public override void Update(ref MapObject obj)
        {
        }
    }
}
