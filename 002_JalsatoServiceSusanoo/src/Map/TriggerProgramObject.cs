//
// 戦場マップ
// 戦場マップ表示/戦場マップ演出
// トリガープログラムオブジェクトラッパークラスについてのファイル
//

using UnityEngine;
using Jalsato.Ville;

///<summary>
/// トリガープログラムオブジェクトラッパークラス
/// 左下(0, 0)を原点として
/// オフセットを持つ
/// (side-scrollerでは横幅 x 1ユニットのxyオフセットを持つが、
/// ここでは横幅 x 1ユニットのy軸ポジションを有効とすることとする)
///</summary>
namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Unlike hit and collider, it has no one-time mode. It tracks the "trigger" program object
	/// every frame after Init.
	/// </summary>
	public class TriggerProgramObject : ProgramObject
	{
		/// <summary>
		/// プログラムオブジェクト名
		/// </summary>
		private const string PROGRAM_OBJECT_NAME = "trigger";

		/// <summary>
		/// 直前の位置
		/// </summary>
		private float prevX = 0f;
		private float prevY = 0f;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TriggerProgramObject()
		{
		}

		/// <summary>
		/// アップデート処理
		/// 親GameObjectの状態に応じて、自身のオフセット値を更新する
		/// </summary>
		protected override void Update()
		{
			if(initialized)
			{
				MeshProgramObject currentProgramObject;
				bool result = parent.GetCurrentMeshProgramObject(PROGRAM_OBJECT_NAME, out currentProgramObject);
				if(result == true)
				{
					// Applies only on change of X or Y. An offset of (0, 0) from the start is
					// never applied.
					if(prevX != currentProgramObject.TranslateX || prevY != currentProgramObject.TranslateY)
					{
						// オフセットの計算は、MeshProgramObject.TranslateXのX、及び、
						// MeshProgramObject.TranslateYのYの逆を使用する
						this.transform.localPosition = new Vector3(currentProgramObject.TranslateX, -currentProgramObject.TranslateY, 0.0f);

						prevX = currentProgramObject.TranslateX;
						prevY = currentProgramObject.TranslateY;
					}
				}
			}
		}

		/// <summary>
		/// Returns the last applied offset with Y negated, matching localPosition. For example,
		/// Translate (2, 5) gives (2, -5).
		/// </summary>
		public void GetOffsetPosition(out float x, out float y)
		{
			x = prevX;
			y = -prevY;
		}
	}
}
