//
// 戦場マップ
// 戦場マップ表示/戦場マップ演出
// ヒットプログラムオブジェクトラッパークラスについてのファイル
//

using UnityEngine;
using Jalsato.Ville;

///<summary>
/// ヒットプログラムオブジェクトラッパークラス
/// 左下(0, 0)を原点として
/// オフセットを持つ
/// (side-scrollerでは横幅 x 1ユニットのxyオフセットを持つが、
/// ここでは横幅 x 1ユニットのy軸ポジションを有効とすることとする)
///</summary>
namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Follows the X and negated Y of the parent's current "hit" program object.
	/// </summary>
	public class HitProgramObject : ProgramObject
	{
		/// <summary>
		/// プログラムオブジェクト名
		/// </summary>
		private const string PROGRAM_OBJECT_NAME = "hit";

		/// <summary>
		/// 直前の位置
		/// </summary>
		private float prevX = 0f;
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
		public HitProgramObject()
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
				if(result == true)
				{
					// A change on either axis applies both. Starting from (0, 0), an offset of (0,
					// 0) is never applied, and one-time mode stays armed.
					if(prevX != currentProgramObject.TranslateX || prevY != currentProgramObject.TranslateY)
					{
						// オフセットの計算は、MeshProgramObject.TranslateXのX、及び、
						// MeshProgramObject.TranslateYのYの逆を使用する
						this.transform.localPosition = new Vector3(currentProgramObject.TranslateX, -currentProgramObject.TranslateY, 0.0f);

						prevX = currentProgramObject.TranslateX;
						prevY = currentProgramObject.TranslateY;

						if(oneTime)
						{
							updatePositionFlag = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the last applied offset as placed in localPosition. For example, Translate (3,
		/// 8) gives (3, -8), and (0, 0) is returned before any update.
		/// </summary>
		public void GetOffsetPosition(out float x, out float y)
		{
			x = prevX;
			y = -prevY;
		}
	}
}
