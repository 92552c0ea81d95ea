/*
 * A tomb is only built and placed. After Init sets up its mesh, rugs, level, position and a still
 * animator, Update does nothing.
 */
using MapObject = Jalsato.Service.Susanoo.SusanooPlugin.MapObject;

namespace Jalsato.Service.Susanoo.Map
{
    /// <summary>
    /// 墓石のオブジェクトクラス
    /// </summary>
    public class Tomb : Building
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Tomb() : base()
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
            InitRugs(ref obj);
            InitLevel(ref obj);
            InitPosition(ref obj);
            InitAnimation();
            // Since Update is empty, nothing changes after spawn, and the animator can stay in the
            // non-animation update mode.
            SetNonAnimationUpdateMode();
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
