/*
 * Defines the third building tutorial scene as 12 ordered steps built with Step.Builder. After a
 * tips window whose post-action sends Save18, a message is shown and a name-input step runs. The
 * message step that follows calls DeploySoldier as its post-action to add tutorial soldiers. The
 * remaining steps lead through the home sub menu, the mission window and the battle area and stage
 * selection. The map is held from the first step and released after the stage tap in step 12.
 */
using System;
using System.Collections.Generic;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.UserData;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Tutorial
{
    /// <summary>
    /// Tutorial scene made of the constructor's step list, the Scene value and the soldier-adding
    /// helper.
    /// </summary>
    public sealed class Building3 : BuildingBase
    {
        /// <summary>
        /// Soldier ID passed to every AddTutorialSoldier call in DeploySoldier.
        /// </summary>
        private const uint TutorialSoldierId = 500000u;
        /// <summary>
        /// Number of AddTutorialSoldier calls that DeploySoldier makes: 20, each with the same ID.
        /// </summary>
        private const int NumTutorialSoldiers = 20;

        /// <summary>
        /// Builds the steps in order. DeploySoldier is passed as a method group to step 5's
        /// post-action, so the soldiers are added after the name-input step (4), before the battle
        /// steps.
        /// </summary>
        public Building3()
        {
            // List insertion order is the step order.
            var steps = new List<Step>();
            //-----
            // 1
            //-----
            steps.Add(new Step.Builder().SetName("starting building 3")
                .AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.BuildingStarted))
                .AddAction(new Simple(() =>
                {
                    // Released only by the post-action of step 12.
                    Interaction.Instance.HoldMap = true;
                    // Runs in the first step alongside the map lock.
                    MapCamera.Instance.InitCameraPosition();
                })).Build());
            //-----
            // 2
            //-----
            steps.Add(new Step.Builder().SetName("tips 6")
                .AddActionAsTrigger(new ActionTutorialWindow("tutorial.Construction_Tips_6"))
                .AddPostAction(() => AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save18)
                ).Build());
            //-----
            // 3
            //-----
            steps.Add(new Step.Builder()
                .AddAction(new Simple(() => SusanooSoundEngine.GetInstance().Play(31u)))
                .AddActionAsTrigger(new ActionTutorialMessage(40)).Build());
            //-----
            // 4
            //-----
            steps.Add(new Step.Builder().AddActionAsTrigger(new ActionInputName()).Build());
            //-----
            // 5
            //-----
            steps.Add(new Step.Builder()
                .AddAction(new Simple(() => SusanooSoundEngine.GetInstance().Play(34u)))
                .AddActionAsTrigger(new ActionTutorialMessage(43))
                .AddPostAction(DeploySoldier).Build());
            //-----
            // 6
            //-----
            steps.Add(new Step.Builder().SetName("sub menu")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.SubMenu, MC_120b_UI_HOME)).Build());
            //-----
            // 7
            //-----
            steps.Add(new Step.Builder().SetName("mission")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.Mission, MC_120c_UI_HOME_MISSION)).Build());
            //-----
            // 8
            //-----
            steps.Add(new Step.Builder().SetName("mission window")
                .AddActionAsTrigger(new ActionTutorialWindow("tutorial.Construction_Tips_7")).Build());
            //-----
            // 9
            //-----
            steps.Add(new Step.Builder().SetName("close window")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.CloseWindow, CLOSE_WINDOW)).Build());
            //-----
            // 10
            //-----
            steps.Add(new Step.Builder().SetName("go battle")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.GoBattle, MC_120d_UI_BATTLE)).Build());
            //-----
            // 11
            //-----
            steps.Add(new Step.Builder().SetName("select area")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.NpcArea, MC_120f_BATTLE_AREA)).Build());
            //-----
            // 12
            //-----
            steps.Add(new Step.Builder().SetName("select stage")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.NpcStage, MC_120g_BATTLE_AREA_STAGE))
                .AddPostAction(() => Interaction.Instance.HoldMap = false).Build());

            // Assigns the finished 12-step list.
            this.steps = steps;
        }

        /// <summary>
        /// Identifies this step list as the Building3 scene.
        /// </summary>
        public override UserData.Tutorial.Scene Scene
        {
            // Returns a constant value.
            get { return UserData.Tutorial.Scene.Building3; }
        }

        /// <summary>
        /// Adds the tutorial soldiers one call at a time. For example, with NumTutorialSoldiers =
        /// 20 the loop runs i = 0..19 and calls AddTutorialSoldier(500000) twenty times.
        /// </summary>
        private void DeploySoldier()
        {
            // Reads the user data once and reuses it for every call in the loop.
            Data data = AnimalMain.Instance.UserData;
            // Running this method twice would make forty calls, because nothing here checks
            // whether soldiers were already added.
            for (int i = 0; i < NumTutorialSoldiers; ++i)
            {
                // Each call receives the same ID; any counting or merging of these soldiers
                // happens inside AddTutorialSoldier.
                data.AddTutorialSoldier(TutorialSoldierId);
            }
        }
    }
}
