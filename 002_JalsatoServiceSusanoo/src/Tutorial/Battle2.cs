/*
 * Scripts the second battle tutorial as a shorter step list built in the constructor. After the
 * load and a message, it waits for the battle to start and runs it, then lets the player select
 * any unit and place at (21, 38). It runs the battle again and finally waits for the exit event.
 * Unlike Battle1, it sets no HoldMap and sends no progress markers.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Jalsato
{
	namespace Service
	{
		namespace Susanoo
		{
			namespace Tutorial
			{
				public sealed class Battle2 : TutorialBase
				{
					public override UserData.Tutorial.Scene Scene
					{
						get { return UserData.Tutorial.Scene.Battle2; }
					}
					public Battle2():base()
					{
						// At 30 fps, the two run targets below are 3000 and 5400 frames.
						int oneSecondFrame = SusanooPlugin.GetFrameRate();
						// The start battle step uses the array constructor, so both StartBattle
						// and SelectUnit pass through while it waits for BattleStarted.
						steps = new List<Step>
						{
							new Step.Builder().AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.TutorialBattleLoaded,Susanoo.Tutorial.Event.LoadTutorialBattle))
								.AddAction(new Simple(delegate{
									MapCamera.Instance.InitCameraPosition();
									SusanooSoundEngine.GetInstance().Play(2u);
								}, null)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTimer(2f)).Build(),
							new Step.Builder().AddAction(new Simple(delegate {
									// Sound 33u starts with the step, before message 23 is shown.
									SusanooSoundEngine.GetInstance().Play(33u);
								}, null))
								.AddActionAsTrigger(new ActionTutorialMessage(23)).Build(),
							new Step.Builder().SetName("start battle")
								.AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.BattleStarted, new Event[]{Susanoo.Tutorial.Event.StartBattle,Susanoo.Tutorial.Event.SelectUnit}))
								.Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(100*oneSecondFrame,true)).Build(),
							new Step.Builder().SetName("select unit").AddActionAsTrigger(new ActionSelectUnitAny())
								.Build(),
							new Step.Builder().SetName("place unit").AddActionAsTrigger(new ActionPlaceUnitAll(new Vector3(21f,38f),10))
								.Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(180*oneSecondFrame,true)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.ExitBattle)).Build(),
						};
					}
				}
			}
		}
	}
}
