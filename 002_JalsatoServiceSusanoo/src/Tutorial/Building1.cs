/*
 * Defines the first building tutorial scene as an ordered list of steps, each assembled with
 * Step.Builder from one trigger action plus optional actions and post-actions. The sequence has
 * the player place a materia mine from the shop's resource tab and shorten its build with
 * crystals, upgrade the palace, place an iced magic battery, place six fence pieces in a row, and
 * train ten fighters at the barrack. Map interaction is held from the first step until the last
 * step's post-action, and server time is held around each crystal shortening. Progress is sent to
 * the user data at three points (Save10, Save11, Save12).
 */
using System;
using System.Collections.Generic;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.UserData;
using MapObject = Jalsato.Service.Susanoo.UserData.Map.MapObject;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Tutorial
{
    /// <summary>
    /// Tutorial scene whose whole content is the step list built in the constructor; the only other
    /// member is the Scene value that identifies it.
    /// </summary>
    public sealed class Building1 : BuildingBase
    {
        /// <summary>
        /// Field position targeted in step 8, set just before the shop item tap for the materia
        /// mine. The two-argument Vector3 constructor leaves z at 0, so this is (25, 23, 0).
        /// </summary>
        private readonly Vector3 MATERIA_MINE_POSITION = new Vector3(25.0f, 23.0f);
        /// <summary>
        /// Used twice in step 27: as the camera destination of ActionMoveCamera and as
        /// TutorialEngine's TargetFieldPosition, so the camera and the placement target agree.
        /// </summary>
        private readonly Vector3 ICED_MAGIC_BATTERY_POSITION = new Vector3(25.0f, 18.0f);
        /// <summary>
        /// Position of the first fence piece, set in step 38. Each of the six "fence ok button"
        /// steps then adds Vector3.right in its post-action. The target therefore moves (15,21) →
        /// (16,21) → … → (21,21), and the last increment runs after the sixth piece.
        /// </summary>
        private readonly Vector3 FENCE_START_POSITION = new Vector3(15.0f, 21.0f);

        /// <summary>
        /// Builds all 58 steps in a fixed order. Steps that shorten a timer come in pairs: a timed
        /// step sets ServerTime.Instance.Hold to true in its post-action (steps 11, 21, 33 and 51),
        /// and a later "confirm crystal" step sets it back to false (steps 14, 23, 36 and 54).
        /// Reordering or dropping one side of a pair leaves server time held or released at the
        /// wrong point.
        /// </summary>
        public Building1()
        {
            // A List keeps insertion order, so the order of the Add calls below is the order of
            // the steps. Inserting a step shifts every later step, which also moves the
            // SendProgress post-actions relative to the steps around them.
            var steps = new List<Step>();
            //-----
            // 1
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.BuildingStarted))
                .AddAction(new Simple(() =>
                {
                    // Locks map interaction for the whole scene. Only the post-action of the final
                    // step (58) sets HoldMap back to false, so any path that ends the scene
                    // earlier would leave the map held.
                    Interaction.Instance.HoldMap = true;
                    // Runs in the same first step as the HoldMap lock, after the BuildingStarted
                    // event is awaited as that step's trigger.
                    MapCamera.Instance.InitCameraPosition();
                })).Build());
            //-----
            // 2
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTimer(0.5f))
                .AddAction(new Simple(() => TutorialEngine.Instance.Ui.StopConversationBlackoutEffect()))
                .Build());
            //-----
            // 3
            //-----
            steps.Add(new Step.Builder().AddActionAsTrigger(new ActionTutorialMessage(7)).Build());
            //-----
            // 4
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTutorialWindow("tutorial.Construction_Tips_1"))
                .AddPostAction(() => AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save10)).Build());
            //-----
            // 5
            //-----
            steps.Add(new Step.Builder()
                .AddAction(new Simple(() =>
                {
                    // Looks up the materia mine map object so that the following map-tap trigger
                    // in this same step has a target. If GetMateriaMine returned null, reading .id
                    // on the next line would throw.
                    MapObject materiaMine = AnimalMain.Instance.UserData.GetMateriaMine();
                    // Sets the field object that the ActionMapTap trigger in this step refers to.
                    // The tap is built with change: false, unlike the palace tap in step 18, which
                    // uses change: true.
                    TutorialEngine.Instance.CurrentFieldObjectId = materiaMine.id;
                }))
                .AddActionAsTrigger(new ActionMapTap(change: false)).Build());
            //-----
            // 6
            //-----
            steps.Add(new Step.Builder().SetName("shop button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.StartShop, MC_36_UI_SHOP)).Build());
            //-----
            // 7
            //-----
            steps.Add(new Step.Builder().SetName("resource button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ShopResource, MC_37_SHOP_RESOURCE)).Build());
            //-----
            // 8
            //-----
            steps.Add(new Step.Builder().SetName("materia mine")
                .AddAction(new Simple(() => TutorialEngine.Instance.TargetFieldPosition = MATERIA_MINE_POSITION))
                .AddActionAsTrigger(new ActionWaitUITap(
                    Susanoo.Tutorial.Event.ShopItem, MateriaMineShopIndex,
                    MC_38_SHOP_RESOURCE_MATERIA_MINING_MACHINE)).Build());
            //-----
            // 9
            //-----
            steps.Add(new Step.Builder().SetName("ok button").AddActionAsTrigger(new ActionFieldOk()).Build());
            //-----
            // 10
            //-----
            steps.Add(new Step.Builder().SetName("wait building").AddActionAsTrigger(new ActionWaitBuilding()).Build());
            //-----
            // 11
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTimer(2.0f))
                .AddPostAction(() => ServerTime.Instance.Hold = true).Build());
            //-----
            // 12
            //-----
            steps.Add(new Step.Builder().SetName("field object tap")
                .AddActionAsTrigger(new ActionMapTap(change: false)).Build());
            //-----
            // 13
            //-----
            steps.Add(new Step.Builder().SetName("shorten")
                .AddActionAsTrigger(new ActionFieldMenuTap(Susanoo.Tutorial.Event.FieldObjectMenu, "ON_PRESS_USE_GEM_BUILDINGMENU",
                    MC_40_BUILDING_TIME_SHORTENING)).Build());
            //-----
            // 14
            //-----
            steps.Add(new Step.Builder().SetName("confirm crystal")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ConfirmCrystalUse, MC_CONFIRM_CRYSTAL))
                .AddPostAction(() => ServerTime.Instance.Hold = false).Build());
            //-----
            // 15
            //-----
            steps.Add(new Step.Builder()
                .AddAction(new Simple(() => SusanooSoundEngine.GetInstance().Play(38u)))
                .AddActionAsTrigger(new ActionTutorialMessage(10))
                .AddPostAction(() =>
                    AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save11)).Build());
            //-----
            // 16
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.CancelMapTap)).Build());
            //-----
            // 17
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTutorialWindow("tutorial.Construction_Tips_2")).Build());
            //-----
            // 18
            //-----
            steps.Add(new Step.Builder().SetName("palace tap")
                .AddActionAsTrigger(new ActionMapTap(change: true)).Build());
            //-----
            // 19
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionFieldMenuTap(Susanoo.Tutorial.Event.FieldObjectMenu, "ON_PRESS_UPGRADE_BUILDINGMENU",
                    MC_48c_BUILDING_PALACE_UPGRADE)).Build());
            //-----
            // 20
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ConfirmUpgrade, MC_48d_WINDOW_PALACE_UPGRADE)).Build());
            //-----
            // 21
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTimer(2.0f))
                .AddPostAction(() => ServerTime.Instance.Hold = true).Build());
            //-----
            // 22
            //-----
            steps.Add(new Step.Builder().SetName("shorten")
                .AddActionAsTrigger(new ActionFieldMenuTap(Susanoo.Tutorial.Event.FieldObjectMenu, "ON_PRESS_USE_GEM_BUILDINGMENU",
                    MC_40_BUILDING_TIME_SHORTENING)).Build());
            //-----
            // 23
            //-----
            steps.Add(new Step.Builder().SetName("confirm crystal")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ConfirmCrystalUse, MC_CONFIRM_CRYSTAL))
                .AddPostAction(() => ServerTime.Instance.Hold = false).Build());
            //-----
            // 24
            //-----
            steps.Add(new Step.Builder()
                .AddAction(new Simple(() => SusanooSoundEngine.GetInstance().Play(32u)))
                .AddActionAsTrigger(new ActionTutorialMessage(12)).Build());
            //-----
            // 25
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.CancelMapTap)).Build());
            //-----
            // 26
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTutorialWindow("tutorial.Construction_Tips_3")).Build());
            //-----
            // 27
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionMoveCamera(ICED_MAGIC_BATTERY_POSITION,
                    0.4f))
                .AddAction(new Simple(() => TutorialEngine.Instance.TargetFieldPosition = ICED_MAGIC_BATTERY_POSITION))
                .Build());
            //-----
            // 28
            //-----
            steps.Add(new Step.Builder().SetName("shop button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.StartShop, MC_36_UI_SHOP)).Build());
            //-----
            // 29
            //-----
            steps.Add(new Step.Builder().SetName("defense button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ShopDefense, MC_51_SHOP_DEFENSE)).Build());
            //-----
            // 30
            //-----
            steps.Add(new Step.Builder().SetName("iced magic battery")
                .AddActionAsTrigger(new ActionWaitUITap(
                    Susanoo.Tutorial.Event.ShopItem, 1, MC_52_SHOP_DEFENCE_ICED_MAGIC_BATTERY)).Build());
            //-----
            // 31
            //-----
            steps.Add(new Step.Builder().SetName("ok button").AddActionAsTrigger(new ActionFieldOk()).Build());
            //-----
            // 32
            //-----
            steps.Add(new Step.Builder().SetName("wait building").AddActionAsTrigger(new ActionWaitBuilding()).Build());
            //-----
            // 33
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTimer(2.0f))
                .AddPostAction(() => ServerTime.Instance.Hold = true).Build());
            //-----
            // 34
            //-----
            steps.Add(new Step.Builder().SetName("field object tap")
                .AddActionAsTrigger(new ActionMapTap(change: false)).Build());
            //-----
            // 35
            //-----
            steps.Add(new Step.Builder().SetName("shorten")
                .AddActionAsTrigger(new ActionFieldMenuTap(Susanoo.Tutorial.Event.FieldObjectMenu, "ON_PRESS_USE_GEM_BUILDINGMENU",
                    MC_40_BUILDING_TIME_SHORTENING)).Build());
            //-----
            // 36
            //-----
            steps.Add(new Step.Builder().SetName("confirm crystal")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ConfirmCrystalUse, MC_CONFIRM_CRYSTAL))
                .AddPostAction(() => ServerTime.Instance.Hold = false).Build());
            //-----
            // 37
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.CancelMapTap)).Build());
            //-----
            // 38
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionMoveCamera(FENCE_START_POSITION,
                    0.4f))
                .AddAction(new Simple(() => TutorialEngine.Instance.TargetFieldPosition = FENCE_START_POSITION))
                .Build());
            //-----
            // 39
            //-----
            steps.Add(new Step.Builder().SetName("shop button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.StartShop, MC_36_UI_SHOP)).Build());
            //-----
            // 40
            //-----
            steps.Add(new Step.Builder().SetName("defense button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ShopDefense, MC_51_SHOP_DEFENSE)).Build());
            //-----
            // 41
            //-----
            steps.Add(new Step.Builder().SetName("fence")
                .AddActionAsTrigger(new ActionWaitUITap(
                    Susanoo.Tutorial.Event.ShopItem, 0, MC_57_SHOP_DEFENCE_CASTLE_WALL)).Build());
            //-----
            // 42
            //-----
            steps.Add(new Step.Builder().SetName("fence ok button 1")
                .AddActionAsTrigger(new ActionFieldOk())
                .AddPostAction(() => TutorialEngine.Instance.TargetFieldPosition += Vector3.right).Build());
            //-----
            // 43
            //-----
            steps.Add(new Step.Builder().SetName("fence ok button 2")
                .AddActionAsTrigger(new ActionFieldOk())
                .AddPostAction(() => TutorialEngine.Instance.TargetFieldPosition += Vector3.right).Build());
            //-----
            // 44
            //-----
            steps.Add(new Step.Builder().SetName("fence ok button 3")
                .AddActionAsTrigger(new ActionFieldOk())
                .AddPostAction(() => TutorialEngine.Instance.TargetFieldPosition += Vector3.right).Build());
            //-----
            // 45
            //-----
            steps.Add(new Step.Builder().SetName("fence ok button 4")
                .AddActionAsTrigger(new ActionFieldOk())
                .AddPostAction(() => TutorialEngine.Instance.TargetFieldPosition += Vector3.right).Build());
            //-----
            // 46
            //-----
            steps.Add(new Step.Builder().SetName("fence ok button 5")
                .AddActionAsTrigger(new ActionFieldOk())
                .AddPostAction(() => TutorialEngine.Instance.TargetFieldPosition += Vector3.right).Build());
            //-----
            // 47
            //-----
            steps.Add(new Step.Builder().SetName("fence ok button 6")
                .AddActionAsTrigger(new ActionFieldOk())
                .AddPostAction(() => TutorialEngine.Instance.TargetFieldPosition += Vector3.right).Build());
            //-----
            // 48
            //-----
            steps.Add(new Step.Builder().SetName("conversation 60")
                .AddAction(new Simple(() => SusanooSoundEngine.GetInstance().Play(38u)))
                .AddActionAsTrigger(new ActionTutorialMessage(14))
                .AddPostAction(() =>
                    AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save12)).Build());
            //-----
            // 49
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTutorialWindow("tutorial.Construction_Tips_4")).Build());
            //-----
            // 50
            //-----
            steps.Add(new Step.Builder()
                .AddAction(new Simple(() =>
                {
                    // Same pattern as step 5, with the barrack object used as the map-tap target
                    // for step 50. The "start training" menu tap in step 51 follows on from this
                    // selection.
                    MapObject trainingFacility = AnimalMain.Instance.UserData.GetBarrack();
                    // Must be assigned inside this step's action, ahead of the step's ActionMapTap
                    // trigger, so that the tap refers to the barrack and not to the object
                    // selected earlier.
                    TutorialEngine.Instance
                        .CurrentFieldObjectId = trainingFacility.id;
                }))
                .AddActionAsTrigger(new ActionMapTap(change: false)).Build());
            //-----
            // 51
            //-----
            steps.Add(new Step.Builder().SetName("start training")
                .AddActionAsTrigger(new ActionFieldMenuTap(Susanoo.Tutorial.Event.FieldObjectMenu, "ON_PRESS_SOLDIER_MAKE_BUILDINGMENU",
                    MC_75_BUILDING_FIGHTER_TRAINING))
                .AddPostAction(() => ServerTime.Instance.Hold = true).Build());
            //-----
            // 52
            //-----
            steps.Add(new Step.Builder().SetName("press fighter x 10")
                .AddActionAsTrigger(new ActionMakeFighter(10, MC_76_WINDOW_FIGHTER_TRAINING)).Build());
            //-----
            // 53
            //-----
            steps.Add(new Step.Builder().SetName("complete making now")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.TapShorten, MC_78_BUILDING_TIME_SHORTENING)).Build());
            //-----
            // 54
            //-----
            steps.Add(new Step.Builder().SetName("confirm crystal")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ConfirmCrystalUse, MC_CONFIRM_CRYSTAL))
                .AddPostAction(() => ServerTime.Instance.Hold = false).Build());
            //-----
            // 55
            //-----
            steps.Add(new Step.Builder().SetName("close window")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.CloseWindow, CLOSE_WINDOW)).Build());
            //-----
            // 56
            //-----
            steps.Add(new Step.Builder()
                .AddAction(new Simple(() => SusanooSoundEngine.GetInstance().Play(32u)))
                .AddActionAsTrigger(new ActionTutorialMessage(16))
                .AddPostAction(() =>
                    AnimalMain.Instance.UserData.Tutorial.SendProgress(UserData.Tutorial.Progress.Save13)).Build());
            //-----
            // 57
            //-----
            steps.Add(new Step.Builder().AddActionAsTrigger(new ActionLetsGo()).Build());
            //-----
            // 58
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTutorialMessage(21))
                .AddPostAction(() => Interaction.Instance.HoldMap = false).Build());

            // Publishes the finished list through the steps member. Nothing is added after this
            // line, so the list holds exactly the 58 steps built above.
            this.steps = steps;
        }

        /// <summary>
        /// Identifies this step list as the Building1 scene of the user data tutorial state.
        /// </summary>
        public override UserData.Tutorial.Scene Scene
        {
            // Returns a constant, so the value does not depend on progress within the steps.
            get { return UserData.Tutorial.Scene.Building1; }
        }
    }

}
