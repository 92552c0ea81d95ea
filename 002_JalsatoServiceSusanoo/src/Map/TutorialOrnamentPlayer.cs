/*
 * Shows tutorial guidance on the map: an arrow image and a green battle pointer. Each is created
 * lazily on its first Play call, registered in the inherited createOrnaments list and reused by
 * later calls until its Stop method releases it, after which the next Play creates a fresh one.
 * Destory stops both before the base teardown and then clears the fields.
 */
namespace Jalsato.Service.Susanoo.Map
{
	using UnityEngine;

	/// <summary>
	/// チュートリアルオーナメントプレイヤー
	/// </summary>
	public class TutorialOrnamentPlayer : OrnamentPlayer
	{
		#region field
		/// <summary>
		/// 矢印
		/// </summary>
		private MeshTutorialArrow arrow;

		/// <summary>
		/// ポインタ
		/// </summary>
		private MeshBattlePointer pointer;
		#endregion


		#region Constructor
		/// <summary>
		/// Always roots the player at the map root with an empty name and size 1, so parent below
		/// is the map root.
		/// </summary>
		public TutorialOrnamentPlayer() : base(MapRootObject.Instance.gameObject, string.Empty, 1f)
		{
		}
		#endregion


		public override void Destory()
		{
			// ポインタ
			StopPointer();

			// 矢印画像
			StopArrow();

			base.Destory();

			this.arrow = null;
			this.pointer = null;
		}


		#region 矢印
		public void PlayArrow(GameObject newParent, float offsetX, float offsetY, bool isLongPress)
		{
			CreateArrow(newParent, offsetX, offsetY, isLongPress);
			this.arrow.Play();
		}

		public void PlayArrow(float x, float y, bool isLongPress)
		{
			// When an arrow already exists CreateArrow returns early, so isLongPress is ignored
			// and only the move to (x, y) applies.
			CreateArrow(parent, 0, 0, isLongPress); // オフセット固定
			this.arrow.Move(new Vector3(x, y, 0));
			this.arrow.Play();
		}

		private void CreateArrow(GameObject game, float offsetX, float offsetY, bool isLongPress)
		{
			if (this.arrow != null)
			{
				return;
			}

			// 生成
			string imgName = "tutorialArrow";
			if (isLongPress)
			{
				imgName = "tutorialArrowLongPress";
			}
			this.arrow = Factory<MeshTutorialArrow>.Create("ARROW", game);
			this.arrow.Init(imgName);
			createOrnaments.Add(this.arrow);

			//オフセットを加える
			arrow.MoveOffset(offsetX, offsetY);
		}

		public void StopArrow()
		{
			if (this.arrow != null)
			{
				this.arrow.Stop();
				// The arrow is stopped, whereas StopPointer destroys its pointer; both clear the
				// field so the next Play recreates it.
				this.arrow = null;
			}
		}
		#endregion


		#region ポインタ
		/// <summary>
		/// 位置を呼び出しごとに変更したい場合はこちらを使用
		/// </summary>
		public void PlayPointer(float x, float y, float scale)
		{
			CreatePointer(x, y, scale);
			pointer.Move(new Vector3(x, y, 0));
			this.pointer.Play();
		}

		/// <summary>
		/// 位置を呼び出したユニットに依存させたい場合はこちらを使用
		/// </summary>
		public void PlayPointer(byte fieldObjectSize, float x, float y, float scale)
		{
			CreatePointer(x, y, scale);
			pointer.MoveCenterPosition(new Vector3(x, y, 0), fieldObjectSize);
			this.pointer.Play();
		}

		private void CreatePointer(float x, float y, float scale)
		{
			// Scale is applied only when the pointer is first built; later calls with another
			// scale just move the existing one.
			if (this.pointer != null)
			{
				return;
			}

			// 生成
			const string prefabName = "battlePointerGreen";
			this.pointer = Factory<MeshBattlePointer>.Create("POINTER", parent);
			this.pointer.Init(prefabName, true);
			createOrnaments.Add(this.pointer);

			// スケール設定
			pointer.Scale(scale);
		}

		public void StopPointer()
		{
			if (this.pointer != null)
			{
				this.pointer.Destroy();
				this.pointer = null;
			}
		}
		#endregion
	}
}
