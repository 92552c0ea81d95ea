/*
 * Defines the second building tutorial scene as an ordered list of 23 steps built with
 * Step.Builder. After two tutorial messages and a tips window, the materia amount is set to 3000
 * and the camera moves to the lord square position. The player then places the lord square from
 * the shop's army tab and shortens its build with crystals while server time is held (steps 12 to
 * 15). After that, the player buys the Susanoo lord from the lord tab and changes the lord through
 * the field menu. Map interaction is held from the first step until the last step's post-action.
 */
using System.Collections.Generic;
using Jalsato.Service.Eden;
using Jalsato.Service.Susanoo.UserData;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Tutorial
{
    /// <summary>
    /// Tutorial scene defined entirely by the step list its constructor builds, plus the Scene
    /// value that identifies it.
    /// </summary>
    public sealed class Building2 : BuildingBase
    {
        /// <summary>
        /// Used in step 6 both as the camera destination and as TutorialEngine's
        /// TargetFieldPosition, ahead of the shop taps that place the lord square. With z left at
        /// 0, the position is (16, 13, 0).
        /// </summary>
        private readonly Vector3 LORDSQUARE_POSITION = new Vector3(16.0f, 13.0f);

        /// <summary>
        /// Builds the steps in order. The SetTutorialMateria(3000) post-action in step 4 runs
        /// before any shop step, so the purchases that follow start from that amount. The
        /// ServerTime hold set after step 12 is cleared by the crystal confirmation in step 15.
        /// </summary>
        public Building2()
        {
            // The order of the Add calls below is the order of the steps, because List keeps
            // insertion order.
            var steps = new List<Step>();
            //-----
            // 1
            //-----
            steps.Add(new Step.Builder().SetName("start building")
                .AddActionAsTrigger(new ActionWaitEvent(Susanoo.Tutorial.Event.BuildingStarted))
                .AddAction(new Simple(() =>
                {
                    // The map stays held until the post-action of step 23, the last step added.
                    Interaction.Instance.HoldMap = true;
                    // Runs in the first step together with the map lock, tied to the
                    // BuildingStarted trigger.
                    MapCamera.Instance.InitCameraPosition();
                })).Build());
            //-----
            // 2
            //-----
            steps.Add(new Step.Builder().AddActionAsTrigger(new ActionTutorialMessage(27)).Build());
            //-----
            // 3
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTutorialWindow("tutorial.Construction_Tips_5")).Build());
            //-----
            // 4
            //-----
            steps.Add(new Step.Builder().AddActionAsTrigger(new ActionTutorialMessage(48))
                .AddPostAction(() => AnimalMain.Instance.UserData.SetTutorialMateria(3000)
                ).Build());
            //-----
            // 5
            //-----
            steps.Add(new Step.Builder().AddActionAsTrigger(new ActionTimer(1.0f)).Build());
            //-----
            // 6
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionMoveCamera(LORDSQUARE_POSITION,
                    0.4f))
                .AddAction(new Simple(() => TutorialEngine.Instance.TargetFieldPosition = LORDSQUARE_POSITION))
                .Build());
            //-----
            // 7
            //-----
            steps.Add(new Step.Builder().SetName("shop button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.StartShop, MC_36_UI_SHOP)).Build());
            //-----
            // 8
            //-----
            steps.Add(new Step.Builder().SetName("army button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ShopArmy, MC_102_SHOP_ARMY)).Build());
            //-----
            // 9
            //-----
            steps.Add(new Step.Builder().SetName("lordsquare")
                .AddActionAsTrigger(new ActionWaitUITap(
                    Susanoo.Tutorial.Event.ShopItem, LordSquareShopIndex,
                    MC_103_SHOP_LORD_SQUARE)).Build());
            //-----
            // 10
            //-----
            steps.Add(new Step.Builder().SetName("ok button").AddActionAsTrigger(new ActionFieldOk()).Build());
            //-----
            // 11
            //-----
            steps.Add(new Step.Builder().SetName("wait building").AddActionAsTrigger(new ActionWaitBuilding()).Build());
            //-----
            // 12
            //-----
            steps.Add(new Step.Builder()
                .AddActionAsTrigger(new ActionTimer(2.0f))
                .AddPostAction(() => ServerTime.Instance.Hold = true).Build());
            //-----
            // 13
            //-----
            steps.Add(new Step.Builder().SetName("field object tap")
                .AddActionAsTrigger(new ActionMapTap(change: false)).Build());
            //-----
            // 14
            //-----
            steps.Add(new Step.Builder().SetName("shorten")
                .AddActionAsTrigger(new ActionFieldMenuTap(Susanoo.Tutorial.Event.FieldObjectMenu, "ON_PRESS_USE_GEM_BUILDINGMENU",
                    MC_40_BUILDING_TIME_SHORTENING)).Build());
            //-----
            // 15
            //-----
            steps.Add(new Step.Builder().SetName("confirm crystal")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ConfirmCrystalUse, MC_CONFIRM_CRYSTAL))
                .AddPostAction(() => ServerTime.Instance.Hold = false).Build());
            //-----
            // 16
            //-----
            steps.Add(new Step.Builder().SetName("shop button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.StartShop, MC_36_UI_SHOP)).Build());
            //-----
            // 17
            //-----
            steps.Add(new Step.Builder().SetName("lord button")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ShopLord, MC_108_SHOP_LORD)).Build());
            //-----
            // 18
            //-----
            steps.Add(new Step.Builder().SetName("lord susanoo")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.ShopItem, SusanooShopIndex,
                    MC_109_SHOP_LORD_SUSANOO)).Build());
            //-----
            // 19
            //-----
            steps.Add(new Step.Builder().SetName("popup ok")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.PopupOk, MC_109b_CONFIRM_PURCHASE_LORD)).Build());
            //-----
            // 20
            //-----
            steps.Add(new Step.Builder().SetName("confirm susanoo")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.CloseLord, MC_109b_SHOP_LORD_SUSANOO)).Build());
            //-----
            // 21
            //-----
            steps.Add(new Step.Builder().SetName("change lord")
                .AddActionAsTrigger(new ActionFieldMenuTap(Susanoo.Tutorial.Event.FieldObjectMenu, "ON_PRESS_LORD_CHANGE_BUILDINGMENU",
                    MC_112_BUILDING_LORD_CHANGE)).Build());
            //-----
            // 22
            //-----
            steps.Add(new Step.Builder().SetName("select lord")
                .AddActionAsTrigger(new ActionWaitUITap(Susanoo.Tutorial.Event.SelectLord,
                    MC_113_WINDOW_LORD_CATALOG_SUSANOO)).Build());
            //-----
            // 23
            //-----
            steps.Add(new Step.Builder()
                .AddAction(new Simple(() => SusanooSoundEngine.GetInstance().Play(32u)))
                .AddActionAsTrigger(new ActionTutorialMessage(37))
                .AddPostAction(() => Interaction.Instance.HoldMap = false).Build());

            // Assigns the completed 23-step list; no steps are added afterwards.
            this.steps = steps;
        }

        /// <summary>
        /// Identifies this step list as the Building2 scene.
        /// </summary>
        public override UserData.Tutorial.Scene Scene
        {
            // Constant result, independent of how far the steps have run.
            get { return UserData.Tutorial.Scene.Building2; }
        }
    }
}
