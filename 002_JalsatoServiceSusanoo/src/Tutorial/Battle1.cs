/*
 * Scripts the first battle tutorial as an ordered list of steps, built once in the constructor
 * into the inherited steps field. Each step comes from Step.Builder and has a trigger action, and
 * may also have actions added with AddAction and post actions. The script waits for the tutorial
 * battle to load, shows a message and waits for the battle to start. It then guides three unit
 * placements, each as select unit, hold the map and move the camera, place, then release the map.
 * Between these it advances the battle by frame counts, pans the camera over four points, opens
 * and sends chat, and ends on the exit battle event.
 */
using System;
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
				public sealed class Battle1 : TutorialBase {
					/// <summary>
					/// Always returns Battle1, whatever the state of the tutorial.
					/// </summary>
					public override UserData.Tutorial.Scene Scene
					{
						get { return UserData.Tutorial.Scene.Battle1; }
					}
					/// <summary>
					/// base() runs before steps is assigned, and the field is then replaced by the
					/// whole new list.
					/// </summary>
					public Battle1():base()
					{
						// Frames per second, so N*oneSecondFrame is N seconds of frames. For
						// example, at 30 fps, 3*oneSecondFrame is 90.
						int oneSecondFrame = SusanooPlugin.GetFrameRate();
						// List order is play order. The first step waits for TutorialBattleLoaded
						// and lets LoadTutorialBattle through, so the load itself is not skipped,
						// while ActionWaitEvent.ShouldSkip returns true for every other event
						// until the trigger fires.
						steps = new List<Step>()
						{
							new Step.Builder().AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.TutorialBattleLoaded,Susanoo.Tutorial.Event.LoadTutorialBattle))
								.AddAction(new Simple(delegate{
									// HoldMap is set before the camera reset, and the first
									// placement's post action is the first code shown that sets it
									// back to false.
									Jalsato.Service.Eden.Interaction.Instance.HoldMap = true;
									MapCamera.Instance.InitCameraPosition();
									// Plays sound 1u when the battle loads, while Battle2 plays 2u
									// at the same point.
									SusanooSoundEngine.GetInstance().Play(1u);
								}, null)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTimer(2f)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTutorialMessage(1))
								.AddPostAction(delegate{
									// Progress markers Save2 to Save8 are sent in this order, each
									// only after the step it is attached to completes.
									AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save2);
								}).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.BattleStarted,Susanoo.Tutorial.Event.StartBattle)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTimer(2f)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTutorialWindow("tutorial.Battle_Tips_1")).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionSelectUnit(3)).Build(),
							new Step.Builder().AddAction(new Simple(delegate {
								// HoldMap stays true through the camera move and the placement,
								// and that placement's post action sets it back to false. The same
								// pairing repeats for each guided unit below.
								Jalsato.Service.Eden.Interaction.Instance.HoldMap = true;
							}, null))
								.AddActionAsTrigger(new ActionMoveCamera(30f,39f,2.5f,0.4f)).Build(),
							new Step.Builder().SetName("place fighter")
								.AddActionAsTrigger(new ActionPlaceUnit(new Vector3(30f,39f),10))
								.AddPostAction(delegate {
									// The map was held through the whole placement at (30, 39),
									// the same point the previous step moved the camera to.
									Jalsato.Service.Eden.Interaction.Instance.HoldMap = false;
									AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save3);
								}).Build(),
							new Step.Builder().SetName("execute until 3 seconds")
								.AddActionAsTrigger(new ActionUpdateBattle(3*oneSecondFrame)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTutorialWindow("tutorial.Battle_Tips_2")).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionSelectUnit(4)).Build(),
							new Step.Builder().AddAction(new Simple(delegate {
								Jalsato.Service.Eden.Interaction.Instance.HoldMap = true;
							}, null))
								.AddActionAsTrigger(new ActionMoveCamera(30f,39f,2.5f,0.4f)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionPlaceUnit(new Vector3(30f,39f),10))
								.AddPostAction(delegate {
									Jalsato.Service.Eden.Interaction.Instance.HoldMap = false;
									// The second placement reuses the (30, 39) target and the 10
									// argument of the first, and only the selected unit index
									// changes, from 3 to 4.
									AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save4);
								}).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(5*oneSecondFrame)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTutorialWindow("tutorial.Battle_Tips_3")).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionSelectUnit(0)).Build(),
							new Step.Builder().AddAction(new Simple(delegate {
								// The third unit, index 0, goes to (34, 39) instead, so the camera
								// step before it moves to (34, 39) to match.
								Jalsato.Service.Eden.Interaction.Instance.HoldMap = true;
							}, null))
								.AddActionAsTrigger(new ActionMoveCamera(34f,39f,2.5f,0.4f)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionPlaceUnit(new Vector3(34f,39f),1))
								.AddPostAction(delegate {
									Jalsato.Service.Eden.Interaction.Instance.HoldMap = false;
									// The frame targets keep rising from here (9, 21, 23, 25, 27,
									// 32, 36, 80 seconds), which matches the step name "execute
									// until 3 seconds" reading each value as a point to run until.
									// At 30 fps, 21*oneSecondFrame is 630.
									AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save5);
								}).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(9*oneSecondFrame)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTutorialWindow("tutorial.Battle_Tips_4")).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.ActiveSkillReady,Susanoo.Tutorial.Event.BattleUpdate)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionSelectUnit(0)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(21*oneSecondFrame)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionMoveCamera(3,29,3,0.3f)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(23*oneSecondFrame)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionMoveCamera(12,3,3,0.3f)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(25*oneSecondFrame)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionMoveCamera(29,3,3,0.3f)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(27*oneSecondFrame)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionMoveCamera(21,21,3.5f,0.3f)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(32*oneSecondFrame))
								.AddAction(new Simple(delegate {
									// Runs when the step starts, and Save6 is only sent after 32
									// seconds' worth of frames.
									Jalsato.Service.Eden.Interaction.Instance.HoldMap = false;
								}, null)).AddPostAction(delegate {
									// Save6 marks the end of the camera tour, which visits (3,
									// 29), (12, 3), (29, 3) and (21, 21) between the 21 and 32
									// second targets.
									AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save6);
								}).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTutorialWindow("tutorial.Battle_Tips_5")).Build(),
							new Step.Builder().SetName("open chat").AddActionAsTrigger(new ActionOpenChat()).Build(),
							new Step.Builder().SetName("send char message").AddActionAsTrigger(new ActionSendChat(1))
								.AddPostAction(delegate {
								// Save7 is sent only once the chat message step triggers, which
								// follows the open chat step.
								AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save7);
							}).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(36*oneSecondFrame,true)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionTutorialWindow("tutorial.Battle_Tips_6"))
								.AddPostAction(delegate {
									// Save8 is the last progress marker. After it, the battle runs
									// to the 80 second target, message 4 is shown, and the script
									// waits for ExitBattle with no allow list, so every other
									// event is skipped.
									AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save8);
								}).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionUpdateBattle(80*oneSecondFrame,true)).Build(),
							new Step.Builder()
								.AddAction(new Simple(delegate{
									// Both skill sound effects are stopped before the closing
									// message is shown.
									SoundUtil.StopSkillSE2(603000,true);
									SoundUtil.StopSkillSE2(609000,true);
								}, null))
								.AddActionAsTrigger(new ActionTutorialMessage(4)).Build(),
							new Step.Builder().AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.ExitBattle)).Build(),
						};
					}
				}
			}
		}
	}
}
