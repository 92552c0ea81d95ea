//
// 戦場マップ
// 戦場マップ表示/戦場マップ演出
// プログラムオブジェクトラッパークラスについてのファイル
//

using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.Map
{
	///<summary>
	/// プログラムオブジェクトラッパークラス
	/// 左下(0, 0)を原点として
	/// オフセットを持つ
	/// (side-scrollerでは横幅 x 1ユニットのxyオフセットを持つが、
	/// ここでは横幅 x 1ユニットのy軸ポジションを有効とすることとする)
	///</summary>
	public abstract class ProgramObject : MonoBehaviour
	{
		/// <summary>
		/// アニメーションを持つ親GameObject
		/// </summary>
		protected MeshFieldObject parent;

		/// <summary>
		/// 初期化が正常に終了したかを保持する
		/// </summary>
		protected bool initialized = false;

		/// <summary>
		/// アップデートで自身の状態を更新する
		/// </summary>
		protected abstract void Update();

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="parent"></param>
		/// アニメーションを持つMeshFieldObject
		public void Init(MeshFieldObject parent)
		{
			// Subclass Update does nothing until this sets initialized. After that, parent is used
			// every frame, so it must not be null.
			this.parent = parent;
			initialized = true;
		}
	}
}
