/*
 * Shows one battle grid pointer per player color. Each pointer is created the first time its color
 * is played, then moved to the given grid position and played. Destory clears the four references,
 * so the next Play creates them again.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Battle用ポインター制御クラス
	/// </summary>
	public class BattlePointerPlayer : OrnamentPlayer
	{
		private MeshBattlePointer green;
		private MeshBattlePointer blue;
		private MeshBattlePointer yellow;
		private MeshBattlePointer pink;

		public BattlePointerPlayer(GameObject parent)
			: base(parent, string.Empty, 1f)
		{
		}

		public override void Destory()
		{
			base.Destory();

			green = null;
			blue = null;
			yellow = null;
			pink = null;
		}

		public void Play(BattleEngine.BattlePlayerColor color, ref Vector3 gridPos)
		{
			// Green and any color not listed both use the green pointer.
			switch(color)
			{
			case BattleEngine.BattlePlayerColor.Blue:
				Play(ref blue, "battlePointerBlue", ref gridPos);
				break;
			case BattleEngine.BattlePlayerColor.Pink:
				Play(ref pink, "battlePointerPink", ref gridPos);
				break;
			case BattleEngine.BattlePlayerColor.Yellow:
				Play(ref yellow, "battlePointerYellow", ref gridPos);
				break;
			case BattleEngine.BattlePlayerColor.Green:
			default:
				Play(ref green, "battlePointerGreen", ref gridPos);
				break;
			}
		}

		private void Play(ref MeshBattlePointer pointer, string name, ref Vector3 gridPos)
		{
			//初回
			if(pointer == null)
			{
				// The ref parameter stores the new pointer back into the color's field, so
				// creation happens once per color.
				pointer = Factory<MeshBattlePointer>.Create("BATTLE_POINTER", parent);
				pointer.Init(name, false);
				createOrnaments.Add(pointer);
			}
			
			pointer.Move(gridPos);
			pointer.Play();
		}
	}
}
