/*
 * Handles the four colored arrow markers shown at the bottom of a player's character in battle.
 * InitPlayerSign creates all four hidden, and PlayPlayerSign shows the one chosen by isGreen or by
 * the object's color. StopPlayerSign destroys them and clears the fields, while Destory only
 * clears the references after base cleanup.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Battle用プレイヤー矢印制御クラス
	/// </summary>
	public class BattleOrnamentPlayer : OrnamentPlayer
	{
		/// <summary>
		/// One arrow per player color; all four are created together by InitPlayerSign.
		/// </summary>
		private MeshSimpleOrnament playerSignGreen;
		private MeshSimpleOrnament playerSignBlue;
		private MeshSimpleOrnament playerSignYellow;
		private MeshSimpleOrnament playerSignPink;

		public BattleOrnamentPlayer(GameObject parent, string fieldObjectName, float parentSize)
			: base(parent, fieldObjectName, parentSize)
		{
		}

		public override void Destory()
		{
			base.Destory();

			playerSignGreen = null;
			playerSignBlue = null;
			playerSignYellow = null;
			playerSignPink = null;
		}
		
		#region ===== プレイヤー矢印 =====

		/// <summary>
		/// プレイヤーの矢印マークを初期化する。
		/// </summary>
		public void InitPlayerSign(GameObject game, ref SusanooPlugin.MapObject obj)
		{
			string prefabName = "charaArrowGreen";
			
			// Created under the game argument rather than the constructor's parent.
			playerSignGreen = Factory<MeshSimpleOrnament>.Create("PLAYER_SIGN", game);
			// The green arrow uses offsets of -0.15 where the other three use -0.1.
			playerSignGreen.Init(prefabName, MeshSimpleOrnament.PlayPositionMode.Bottom, -40f, 
				parentFieldObjectSize, -0.15f, -0.15f, true);
			createOrnaments.Add(playerSignGreen);

			// Update mode is set before hiding, and each arrow stays hidden until PlayPlayerSign.
			playerSignGreen.SetNonAnimationUpdateMode();
			playerSignGreen.Disappear();
			
			prefabName = "charaArrowBlue";
			
			playerSignBlue = Factory<MeshSimpleOrnament>.Create("PLAYER_SIGN", game);
			playerSignBlue.Init(prefabName, MeshSimpleOrnament.PlayPositionMode.Bottom, -40f, parentFieldObjectSize, -0.1f, -0.1f, true);
			createOrnaments.Add(playerSignBlue);
			
			playerSignBlue.SetNonAnimationUpdateMode();
			playerSignBlue.Disappear();
			
			prefabName = "charaArrowYellow";
			
			playerSignYellow = Factory<MeshSimpleOrnament>.Create("PLAYER_SIGN", game);
			playerSignYellow.Init(prefabName, MeshSimpleOrnament.PlayPositionMode.Bottom, -40f, parentFieldObjectSize, -0.1f, -0.1f, true);
			createOrnaments.Add(playerSignYellow);
			
			playerSignYellow.SetNonAnimationUpdateMode();
			playerSignYellow.Disappear();
			
			prefabName = "charaArrowPink";
			
			playerSignPink = Factory<MeshSimpleOrnament>.Create("PLAYER_SIGN", game);
			playerSignPink.Init(prefabName, MeshSimpleOrnament.PlayPositionMode.Bottom, -40f, parentFieldObjectSize, -0.1f, -0.1f, true);
			createOrnaments.Add(playerSignPink);
			
			playerSignPink.SetNonAnimationUpdateMode();
			playerSignPink.Disappear();
		}

		/// <summary>
		/// プレイヤーの矢印マークを再生する。
		/// </summary>
		public void PlayPlayerSign(bool isGreen, ref SusanooPlugin.MapObject obj)
		{
			// isGreen true forces the green arrow whatever the object's color is.
			if(!isGreen)
			{
				// Blue, Yellow and Pink map to their arrows, and any other color falls back to
				// green. The fields are used without a null check, so InitPlayerSign must have run
				// since the last StopPlayerSign.
				switch(obj.GetColor())
				{
				case SusanooPlugin.Color.Blue:
					playerSignBlue.Play();
					playerSignBlue.Appear();
					break;
				case SusanooPlugin.Color.Yellow:
					playerSignYellow.Play();
					playerSignYellow.Appear();
					break;
				case SusanooPlugin.Color.Pink:
					playerSignPink.Play();
					playerSignPink.Appear();
					break;
				default:
					playerSignGreen.Play();
					playerSignGreen.Appear();
					break;
				}
			}
			else
			{
				playerSignGreen.Play();
				playerSignGreen.Appear();
			}
		}

		/// <summary>
		/// プレイヤーの矢印マークを廃棄する。
		/// </summary>
		public void StopPlayerSign()
		{
			// Each arrow is checked on its own, so a repeated call does nothing for fields already
			// cleared.
			if(playerSignGreen != null)
			{
				playerSignGreen.Destroy();
				playerSignGreen = null;
			}
			
			if(playerSignBlue != null)
			{
				playerSignBlue.Destroy();
				playerSignBlue = null;
			}
			
			if(playerSignYellow != null)
			{
				playerSignYellow.Destroy();
				playerSignYellow = null;
			}
			
			if(playerSignPink != null)
			{
				playerSignPink.Destroy();
				playerSignPink = null;
			}
		}
		#endregion
	}
}
