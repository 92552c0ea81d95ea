/*
 * A per-frame state machine runs the crystal store: StateStart opens or refreshes the gem showcase
 * and starts the product, balance and age queries, StateWaitStore waits for them, and
 * StateShowcase dispatches the shop's UI events. A purchase runs order, optional caution, submit,
 * confirm, then a new balance read, and comes back to the showcase each time. UserData calls are
 * polled through their phase values (0 when no call is running), and Payment calls through
 * storeAnswered and storeFailed, which startStoreCall resets before each call. Interaction stays
 * blocked from the order until the balance is read, except while a caution popup waits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Eden;
using QuaviNex;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// The real-money crystal store, on the treasure showcase of the shop (opened here when no shop
	/// is given). It asks the store for the product list, the balance and the age group, then
	/// serves the showcase: a bought pack is ordered, submitted and confirmed with the store, and
	/// the balance is read again. Update once per frame until Done; IsBack tells that the player
	/// went back to the shop rather than closing it. Nothing is credited by the client: the game
	/// server's crystal balance is re-read by the callers.
	/// </summary>
	public class CrystalShop
	{
		/// <summary>
		/// These names serve both to open the views and to pop their events.
		/// </summary>
		private const string SHOP_UI_NAME = "Shop";
		private const string COMMON_INFORMATION_UI_NAME = "Common.Information";
		private const string AGE_DIALOG_UI_NAME = "crystalPurchaseAgeDialog";

		public bool Done { get; private set; }
		public bool IsBack { get; private set; }

		/// <summary>
		/// Null until the AddUI callback sets it when no shop was given; StateWaitStore waits for
		/// it.
		/// </summary>
		private Ui.Shop shop;
		private StateMachine mStateMachine;
		private CrystalHistory crystalHistory;
		private Order order;
		/// <summary>
		/// Written by the Payment callbacks and polled by the wait states.
		/// </summary>
		private bool storeAnswered;
		private bool storeFailed;
		/// <summary>
		/// Set by either closing callback of showMessage; only StateWaitCaution reads it.
		/// </summary>
		private bool popupClosed;

		public CrystalShop(Ui.Shop shop)
		{
			this.shop = shop;
			mStateMachine = new StateMachine("CrystalShop");
			mStateMachine.Spawn(StateStart);
		}

		public void Update()
		{
			mStateMachine.Exec();
		}

		private Jalsato.Service.Susanoo.UserData.Data data
		{
			get { return AnimalMain.Instance.UserData; }
		}

		private void StateStart()
		{
			if (shop == null) {
				ViewEngine.GetInstance().AddUI(SHOP_UI_NAME, delegate(object view) {
					shop = (Ui.Shop)view;
					// The shop is set up inside the callback, so it is not usable until the view
					// has loaded.
					shop.initGemOnly(data.GetShopData(), data.GetShopPlayerData());
				}, Ui.ShopEvent.CLOSE);
			} else {
				shop.updateGemOnly(data.GetShopData(), data.GetShopPlayerData());
			}
			data.GGLQueryProductList();
			data.GGLQueryBalance();
			data.GGLVerifyAge();
			mStateMachine.SwitchTo(StateWaitStore);
		}

		private void StateWaitStore()
		{
			// Only the product list status can close the store here; balance and age are shown
			// with whatever values were read.
			if (shop == null || data.GetGGLQueryProductListPhase() != 0 || data.GetGGLQueryBalancePhase() != 0 || data.GetGGLVerifyAgePhase() != 0) {
				return;
			}
			int code;
			string error;
			data.GetGGLQueryProductListStatus(out code, out error);
			if (code != 0) {
				storeError("queryProductList", code, error);
				mStateMachine.SwitchTo(StateClose);
				return;
			}
			int ageGroup, year, month, day;
			data.GetAge(out ageGroup, out year, out month, out day);
			// Age group 0, which means no age registered, shows the verification button.
			showBalance(ageGroup == 0);
			mStateMachine.SwitchTo(StateShowcase);
		}

		private void StateShowcase()
		{
			EventInfo ev;
			while (ViewEngine.GetInstance().TryPopEvent(COMMON_INFORMATION_UI_NAME, out ev)) {
				if (ev.Name == "ClosePress" || ev.Name == "EscapePress") {
					ViewEngine.GetInstance().RemoveView(COMMON_INFORMATION_UI_NAME);
				}
			}
			// Buy, Back, Close, History, Inquiry and Age take one event and leave the rest for
			// later frames; Currency and Law only open a page and go on reading.
			while (ViewEngine.GetInstance().TryPopEvent(SHOP_UI_NAME, out ev)) {
				switch (ev.Name) {
				case Ui.ShopEvent.BUY:
					buy(shop.getBuyItemData());
					return;
				case Ui.ShopEvent.BACK:
					IsBack = true;
					mStateMachine.SwitchTo(StateDone);
					return;
				case Ui.ShopEvent.CLOSE:
					mStateMachine.SwitchTo(StateClose);
					return;
				case Ui.ShopEvent.HISTORY:
				case Ui.ShopEvent.INQUIRY:
					// The same history view serves both buttons; the flag tells it which one was
					// pressed.
					crystalHistory = new CrystalHistory(ev.Name == Ui.ShopEvent.INQUIRY);
					mStateMachine.SwitchTo(StateHistory);
					return;
				case Ui.ShopEvent.AGE:
					openAgeDialog();
					return;
				case Ui.ShopEvent.CURRENCY:
					openPage(SusanooConstants.OBTEBEX_URL_CURRENCY);
					break;
				case Ui.ShopEvent.LAW:
					openPage(SusanooConstants.OBTEBEX_URL_AOS);
					break;
				}
			}
		}

		private void StateHistory()
		{
			crystalHistory.Update();
			if (crystalHistory.Done) {
				crystalHistory = null;
				mStateMachine.SwitchTo(StateShowcase);
			}
		}

		/// <summary>
		/// The age check asks whether the player is over 19: Yes registers an adult, No asks the
		/// birth date and registers a minor by it, close goes back to the showcase.
		/// </summary>
		private void openAgeDialog()
		{
			ViewEngine.GetInstance().AddUI(AGE_DIALOG_UI_NAME, delegate(object view) {
				Ui.CrystalPurchaseAgeDialog dialog = (Ui.CrystalPurchaseAgeDialog)view;
				dialog.init("YesNo", closeAgeDialog, delegate() { registerAge(false, 0, 0, 0); },
					delegate() { dialog.init("OK", closeAgeDialog, null, null, delegate(int y, int m, int d) { registerAge(true, y, m, d); }); },
					null, "WHETHER_OVER_19");
			});
			// StateAgeDialog does nothing; the dialog's callbacks leave it, through closeAgeDialog
			// or registerAge.
			mStateMachine.SwitchTo(StateAgeDialog);
		}

		private void StateAgeDialog()
		{
		}

		private void closeAgeDialog()
		{
			ViewEngine.GetInstance().RemoveUI(AGE_DIALOG_UI_NAME);
			mStateMachine.SwitchTo(StateShowcase);
		}

		private void registerAge(bool isMinor, int year, int month, int day)
		{
			// The dialog is removed before the store call so it cannot be answered twice.
			ViewEngine.GetInstance().RemoveUI(AGE_DIALOG_UI_NAME);
			data.GGLRegisterAge(isMinor, year, month, day);
			mStateMachine.SwitchTo(StateWaitRegisterAge);
		}

		/// <summary>
		/// Registered or not, the age is read again from the store and the balance shown anew.
		/// </summary>
		private void StateWaitRegisterAge()
		{
			if (data.GetGGLRegisterAgePhase() != 0) {
				return;
			}
			int code;
			string error;
			data.GetGGLRegisterAgeStatus(out code, out error);
			// A failure is only reported; the flow goes on as after a success.
			if (code != 0) {
				storeError("registerAge", code, error);
			}
			// Back through StateWaitStore, which waits for the new age and shows the balance with
			// the right button.
			data.GGLVerifyAge();
			mStateMachine.SwitchTo(StateWaitStore);
		}

		/// <summary>
		/// Orders the pack from the store: an order that needs a caution is shown first.
		/// </summary>
		private void buy(Ui.ItemData item)
		{
			int ageGroup, year, month, day;
			data.GetAge(out ageGroup, out year, out month, out day);
			// Without a registered age nothing is ordered, and the state stays at the showcase.
			if (ageGroup == 0) {
				showMessage(MasterText.GetText(MasterText.CRYSTAL_SHOP_ERROR_REGISTER_AGE_1));
				return;
			}
			string productId = findProductId(item);
			if (productId == null) {
				// No matching product leaves only a warning; no store call is made.
				ErrorEngine.LogWarning("[CrystalShop] no product for " + (item == null ? "null" : item.getLabel()));
				return;
			}
			order = null;
			startStoreCall();
			// The third callback is handled like success: the order is kept and the wait ends.
			Payment.queryOrder(productId,
				(Order o) => { order = o; storeAnswered = true; },
				(int code, string error) => { storeError("queryOrder", code, error); storeFailed = true; storeAnswered = true; },
				(Order o) => { order = o; storeAnswered = true; });
			// Stays blocked until StateWaitBalance, unless a caution unlocks it.
			ViewEngine.GetInstance().BlockInteraction(EdenConstants.SDK_PAYMENT, true);
			mStateMachine.SwitchTo(StateWaitOrder);
		}

		private void StateWaitOrder()
		{
			if (!storeAnswered) {
				return;
			}
			if (storeFailed) {
				mStateMachine.SwitchTo(StatePurchaseEnded);
				return;
			}
			if (order.getNeedCaution()) {
				// Unlocked so the player can close the popup; StateWaitCaution blocks again before
				// submitting.
				ViewEngine.GetInstance().UnlockInteraction(EdenConstants.SDK_PAYMENT);
				showMessage(MasterText.GetText(MasterText.CONFIRM_PURCHASE_SOMETHING));
				mStateMachine.SwitchTo(StateWaitCaution);
				return;
			}
			mStateMachine.YieldTo(StateSubmit);
		}

		private void StateWaitCaution()
		{
			if (popupClosed) {
				ViewEngine.GetInstance().BlockInteraction(EdenConstants.SDK_PAYMENT, true);
				mStateMachine.SwitchTo(StateSubmit);
			}
		}

		private void StateSubmit()
		{
			startStoreCall();
			Payment.submit(order,
				() => { storeAnswered = true; },
				(int code, string error) => { storeError("submit", code, error); storeFailed = true; storeAnswered = true; });
			mStateMachine.SwitchTo(StateWaitSubmit);
		}

		private void StateWaitSubmit()
		{
			if (!storeAnswered) {
				return;
			}
			// A failed submit skips the confirm and goes straight to the new balance read.
			if (storeFailed) {
				mStateMachine.SwitchTo(StatePurchaseEnded);
				return;
			}
			startStoreCall();
			// Neither an unconfirmed purchase nor a confirm error sets storeFailed; both end in
			// the new balance read.
			Payment.confirmPurchaseTransaction(
				(bool confirmed) => {
					if (!confirmed) {
						ErrorEngine.Log("[CrystalShop] purchase not confirmed");
					}
					storeAnswered = true;
				},
				(int code, string error) => { storeError("confirmPurchaseTransaction", code, error); storeAnswered = true; });
			mStateMachine.SwitchTo(StateWaitConfirm);
		}

		private void StateWaitConfirm()
		{
			if (storeAnswered) {
				mStateMachine.SwitchTo(StatePurchaseEnded);
			}
		}

		/// <summary>
		/// Bought or not, the balance is read again and the showcase serves on.
		/// </summary>
		private void StatePurchaseEnded()
		{
			order = null;
			data.GGLQueryBalance();
			mStateMachine.SwitchTo(StateWaitBalance);
		}

		private void StateWaitBalance()
		{
			if (data.GetGGLQueryBalancePhase() != 0) {
				return;
			}
			// Every purchase path, failed or not, ends here, so this is where interaction opens
			// again.
			ViewEngine.GetInstance().UnlockInteraction(EdenConstants.SDK_PAYMENT);
			int total, charge, free, chargeEx, freeEx;
			data.GetBalance(out total, out charge, out free, out chargeEx, out freeEx);
			shop.updateBalance(total, charge, free);
			mStateMachine.SwitchTo(StateShowcase);
		}

		private void StateClose()
		{
			mStateMachine.SwitchTo(StateDone);
		}

		private void StateDone()
		{
			Done = true;
			mStateMachine.Exit();
		}

		private void showBalance(bool showAgeVerificationButton)
		{
			int total, charge, free, chargeEx, freeEx;
			data.GetBalance(out total, out charge, out free, out chargeEx, out freeEx);
			shop.showAgreement(total, charge, free, showAgeVerificationButton);
		}

		/// <summary>
		/// A showcase item is the product whose display name is the item's label.
		/// </summary>
		private string findProductId(Ui.ItemData item)
		{
			ProductList productList;
			data.GetProductList(out productList);
			if (item == null || productList == null) {
				return null;
			}
			// Each shown entry pairs a product list index with its display name; the first whose
			// name matches the label wins.
			foreach (Tuple<int, string> shown in MasterPurchaseProduct.GetProcutListToShow(productList)) {
				if (shown.Item2 == item.getLabel()) {
					return productList.getProduct(shown.Item1).getProductId();
				}
			}
			return null;
		}

		private void startStoreCall()
		{
			storeAnswered = false;
			storeFailed = false;
		}

		private static void storeError(string call, int code, string error)
		{
			// e.g. a failed submit with code 3 reads "ERROR: Gamelib : Payment.submit : 3 (…)",
			// both as a red toast and in the log.
			string message = "ERROR: Gamelib : Payment." + call + " : " + code + " (" + error + ")";
			Toast.SharedInstance().PopupMessage(message, Color.red);
			ErrorEngine.Log(message);
		}

		private void showMessage(string message)
		{
			popupClosed = false;
			// A null message is shown as an empty one.
			ViewEngine.GetInstance().ShowPopup(LwfPopupWindow.WindowType.S, LwfPopupWindow.BackgroundType.NORMAL, LwfPopupWindow.Label.SHOW_OK,
				message ?? string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, null, null,
				delegate() { popupClosed = true; }, null, null, delegate() { popupClosed = true; });
		}

		private static void openPage(string url)
		{
			Hashtable param = new Hashtable();
			// The information view takes the page address under "open_url".
			param["open_url"] = url;
			ViewEngine.GetInstance().AddView(COMMON_INFORMATION_UI_NAME, param);
		}
	}
}
