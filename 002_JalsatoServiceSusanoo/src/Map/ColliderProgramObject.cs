//
// 戦場マップ
// 戦場マップ表示/戦場マップ演出
// コライダープログラムオブジェクトラッパークラスについてのファイル
//

using UnityEngine;
using Jalsato.Ville;

///<summary>
/// コライダープログラムオブジェクトラッパークラス
/// 左下(0, 0)を原点として
/// オフセットを持つ
/// (side-scrollerでは横幅 x 1ユニットのxyオフセットを持つが、
/// ここでは横幅 x 1ユニットのy軸ポジションを有効とすることとする)
///</summary>
namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Follows the Y offset of the parent's current "collider" program object, applied negated to
	/// localPosition. X is always 0.
	/// </summary>
	public class ColliderProgramObject : ProgramObject
	{
		/// <summary>
		/// プログラムオブジェクト名
		/// </summary>
		private const string PROGRAM_OBJECT_NAME = "collider";

		/// <summary>
		/// 直前の位置
		/// </summary>
		private float prevY = 0f;

		/// <summary>
		/// オフセット位置のアップデートを行わすフラグ
		/// </summary>
		private bool updatePositionFlag = false;

		/// <summary>
		/// オフセット位置のアップデートを一回のみ行うフラグ
		/// </summary>
		private bool oneTime = false;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ColliderProgramObject()
		{
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="parent"></param>
		/// アニメーションを持つMeshFieldObject
		/// <param name="getOneTime">
		/// アップデートを一度きりにするならばtrue
		/// </param>
		public void Init(MeshFieldObject parent, bool getOneTime)
		{
			oneTime = getOneTime;
			updatePositionFlag = true;
			Init(parent);
		}

		/// <summary>
		/// Re-arms updating even after a one-time update has already fired.
		/// </summary>
		public void SetOneTimeMode(bool getOneTime)
		{
			oneTime = getOneTime;
			updatePositionFlag = true;
		}

		/// <summary>
		/// アップデート処理
		/// 親GameObjectの状態に応じて、自身のオフセット値を更新する
		/// </summary>
		protected override void Update()
		{
			if(updatePositionFlag && initialized)
			{
				MeshProgramObject currentProgramObject;
				bool result = parent.GetCurrentMeshProgramObject(PROGRAM_OBJECT_NAME, out currentProgramObject);
				// Moves only when Y changes. Since prevY starts at 0, a TranslateY of 0 never
				// moves the object, and in one-time mode it stays armed. For example, TranslateY
				// 12.5 gives localPosition y -12.5.
				if(result == true && prevY != currentProgramObject.TranslateY)
				{
					// オフセットの計算は、MeshProgramObject.TranslateYのYの逆を使用する
					this.transform.localPosition = new Vector3(0.0f, -currentProgramObject.TranslateY, 0);
					prevY = currentProgramObject.TranslateY;

					// In one-time mode updating stops after the first applied change, until
					// SetOneTimeMode re-arms it.
					if(oneTime)
					{
						updatePositionFlag = false;
					}
				}
			}
		}
	}
}
