/*
 * Gives building-related tutorial scenes a shared set of arrow targets, each naming a view, a clip
 * path inside that view, and an offset and scale. Three of the shop paths are not fixed. They
 * splice in a showcase slot number that the static properties below get from MasterShop.GetOrder.
 * Because these are instance field initializers, that lookup runs again each time a derived scene
 * is constructed, so the slot reflects the shop data at that moment.
 */
namespace Jalsato.Service.Susanoo.Tutorial
{
	public abstract class BuildingBase : TutorialBase
	{
		protected Arrow MC_36_UI_SHOP = new Arrow { viewName = "Ui", movieClipPath = "_root.btnShopUIMain", offsetX = 80, offsetY = 80 };
		protected Arrow MC_37_SHOP_RESOURCE = new Arrow { viewName = "Shop", movieClipPath = "_root.windowShop.btnResource", offsetX = 60, offsetY = -160 };
		/// <summary>
		/// The showcase number in this path comes from MateriaMineShopIndex at construction. For
		/// example, a result of 2 yields "...mc_btnShowcase2.btnBuy".
		/// </summary>
		protected Arrow MC_38_SHOP_RESOURCE_MATERIA_MINING_MACHINE = new Arrow { viewName = "Shop", movieClipPath = "_root.windowTarget.mc_windowShowcase.target.mc_btnShowcase" + MateriaMineShopIndex + ".btnBuy", offsetX = 240, offsetY = -40 };
		/// <summary>
		/// Shares view and path "_root.empty2" with MC_75_BUILDING_FIGHTER_TRAINING, with the same
		/// offsetX of 80, so the two arrows land on the same spot.
		/// </summary>
		protected Arrow MC_40_BUILDING_TIME_SHORTENING = new Arrow { viewName = "buildingMenu", movieClipPath = "_root.empty2", offsetX = 80 };
		protected Arrow MC_CONFIRM_CRYSTAL = new Arrow { viewName = "crystalConsumptionDialog", movieClipPath = "_root.btnYes", offsetX = 180 };
		/// <summary>
		/// Same view and path as MC_112_BUILDING_LORD_CHANGE. Only offsetX differs, 80 here against
		/// 120 there.
		/// </summary>
		protected Arrow MC_48c_BUILDING_PALACE_UPGRADE = new Arrow { viewName = "buildingMenu", movieClipPath = "_root.empty1", offsetX = 80 };
		protected Arrow MC_48d_WINDOW_PALACE_UPGRADE = new Arrow { viewName = "windowBase", movieClipPath = "_root.target.buildingDetail.btnPriceBuildingDetail", offsetX = 120 };
		protected Arrow MC_51_SHOP_DEFENSE = new Arrow { viewName = "Shop", movieClipPath = "_root.windowShop.btnDefense", offsetX = 60, offsetY = -160 };
		/// <summary>
		/// Unlike the materia, lord square and Susanoo entries, this slot is written in as 1 rather
		/// than looked up. MC_57 likewise uses slot 0.
		/// </summary>
		protected Arrow MC_52_SHOP_DEFENCE_ICED_MAGIC_BATTERY = new Arrow { viewName = "Shop", movieClipPath = "_root.windowTarget.mc_windowShowcase.target.mc_btnShowcase1.btnBuy", offsetX = 240, offsetY = -40 };
		protected Arrow MC_57_SHOP_DEFENCE_CASTLE_WALL = new Arrow { viewName = "Shop", movieClipPath = "_root.windowTarget.mc_windowShowcase.target.mc_btnShowcase0.btnBuy", offsetX = 240, offsetY = -40 };
		protected Arrow MC_75_BUILDING_FIGHTER_TRAINING = new Arrow { viewName = "buildingMenu", movieClipPath = "_root.empty2", offsetX = 80 };
		/// <summary>
		/// One of two arrows here with scaleX -1. The other is MC_113. Every other scale here is 1,
		/// except CLOSE_WINDOW's scaleY.
		/// </summary>
		protected Arrow MC_76_WINDOW_FIGHTER_TRAINING = new Arrow { viewName = "windowBase", movieClipPath = "_root.target.barrackMenu.selectScrollMaskSet.targetUnit.unit0.btnMake", offsetX = 40, offsetY = -10, scaleX = -1 };
		protected Arrow MC_78_BUILDING_TIME_SHORTENING = new Arrow { viewName = "windowBase", movieClipPath = "_root.target.barrackMenu.ribbonMake.btnMake", offsetX = 100 };
		protected Arrow CLOSE_WINDOW = new Arrow { viewName = "windowBase", movieClipPath = "_root.btnCloseWindowBase", offsetX = 45, offsetY = 45, scaleX = 1, scaleY = -1 };
		protected Arrow MC_102_SHOP_ARMY = new Arrow { viewName = "Shop", movieClipPath = "_root.windowShop.btnArmy", offsetX = 60, offsetY = -160 };
		protected Arrow MC_103_SHOP_LORD_SQUARE = new Arrow { viewName = "Shop", movieClipPath = "_root.windowTarget.mc_windowShowcase.target.mc_btnShowcase" + LordSquareShopIndex + ".btnBuy", offsetX = 200, offsetY = -40 };
		protected Arrow MC_108_SHOP_LORD = new Arrow { viewName = "Shop", movieClipPath = "_root.windowShop.btnLord", offsetX = 60, offsetY = -160 };
		protected Arrow MC_109_SHOP_LORD_SUSANOO = new Arrow { viewName = "Shop", movieClipPath = "_root.windowTarget.mc_windowShowcase.target.mc_btnShowcase" + SusanooShopIndex + ".btnBuy", offsetX = 200, offsetY = -40 };
		protected Arrow MC_109b_CONFIRM_PURCHASE_LORD = new Arrow { viewName = "Popup.Window", movieClipPath = "_root.PopupWindow_Mc_Frame.PopupWindow_Window_Frame", offsetX = 200, offsetY = 40 };
		protected Arrow MC_109b_SHOP_LORD_SUSANOO = new Arrow { viewName = "LordReleaseDialog", movieClipPath = "_root.btnCloseLordReleaseDialog", offsetX = 50 };
		protected Arrow MC_112_BUILDING_LORD_CHANGE = new Arrow { viewName = "buildingMenu", movieClipPath = "_root.empty1", offsetX = 120 };
		protected Arrow MC_113_WINDOW_LORD_CATALOG_SUSANOO = new Arrow { viewName = "windowBase", movieClipPath = "_root.target.lordSelectScroll.scrollMaskSet.target.unit0", offsetX = 50, offsetY = 50, scaleX = -1 };
		/// <summary>
		/// Sets no offset or scale, so it keeps the defaults of 0 offset and scale 1.
		/// </summary>
		protected Arrow MC_120b_UI_HOME = new Arrow { viewName = "Ui", movieClipPath = "_root.expandMenu.btnArrowUIExpand" };
		protected Arrow MC_120c_UI_HOME_MISSION = new Arrow { viewName = "Ui", movieClipPath = "_root.expandMenu.btnMissionUIExpand", offsetX = 60 };
		protected Arrow MC_120d_UI_BATTLE = new Arrow { viewName = "Ui", movieClipPath = "_root.btnAttackUIMain", offsetX = 80 };
		protected Arrow MC_120f_BATTLE_AREA = new Arrow { viewName = "battleMap", movieClipPath = "_root.mapView.targetMap.map1.point1", offsetX = 40, offsetY = -80 };
		protected Arrow MC_120g_BATTLE_AREA_STAGE = new Arrow { viewName = "battleMap", movieClipPath = "_root.targetStage.stageView.target.xunit0.rock", offsetX = 160, offsetY = 40 };

		/// <summary>
		/// Each index property passes its two literal arguments straight to MasterShop.GetOrder and
		/// returns the result unchanged. Nothing is cached, so every read queries again.
		/// </summary>
		protected static int MateriaMineShopIndex
		{
			get
			{
				return MasterShop.GetOrder(3, 103000u);
			}
		}

		protected static int LordSquareShopIndex
		{
			get
			{
				return MasterShop.GetOrder(2, 107000u);
			}
		}

		protected static int SusanooShopIndex
		{
			get
			{
				return MasterShop.GetOrder(1, 605000u);
			}
		}
	}
}
