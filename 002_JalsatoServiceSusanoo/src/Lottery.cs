/*
 * Runs a treasure lottery screen as a small state machine that Update advances once per call.
 * StateStart adds the lottery UI and passes TryTreasureLottery as the callback that receives its
 * controller. That method ties the controller's button events to user-data requests. StateWait
 * drains the UI's event queue, opens rune details and starts the crystal purchase dialog. It ends
 * in StateDone once a rune is taken without moving to a next box. Callbacks never switch states
 * themselves; they set flags such as isFinish or TreasureLotteryBuyCrystalOK, which the current
 * state reads on a later Update.
 */
using UnityEngine;

using Jalsato.Ville;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo.UserData;

namespace Jalsato.Service.Susanoo
{
	public class Lottery
	{
		/// <summary>
		/// Used both to add and remove the lottery UI and as the event-queue key that StateWait
		/// polls.
		/// </summary>
		public const string TREASURE_LOTTERY_NAME = "treasureLottery";

		/// <summary>
		/// BlockInteractionLottery and UnlockInteractionLottery use the same tag, so the unlock
		/// releases exactly the block set before a retry.
		/// </summary>
		const string BLOCK_LOTTERY_TAG = "BlockInteractionLOTTERY";

		/// <summary>
		/// Set only in StateDone; the owner reads it after Update to know the flow has ended.
		/// </summary>
		public bool IsDone = false;

		StateMachine mStateMachine;

		/// <summary>
		/// When true, StateDone leaves the lottery UI on screen.
		/// </summary>
		bool isNotRemoveUI = false;
		bool isRuneDetailFinish;
		/// <summary>
		/// Set by the crystal popup's OK button and read by StateWait, which clears it before
		/// starting the purchase, so one confirmation starts one purchase.
		/// </summary>
		bool TreasureLotteryBuyCrystalOK;
		TreasureLottery treasureLottery;
		CrystalConsumptionAndPurchase crystalConsumptionAndPurchase;
		/// <summary>
		/// Set when a rune is taken with no next box; StateWait clears it and switches to
		/// StateDone.
		/// </summary>
		bool isFinish = false;
		/// <summary>
		/// Set by either purchase callback; StateWaitBuyCrystal returns to StateWait when it sees
		/// it.
		/// </summary>
		bool isSelectedQuestion = false;

		public Lottery()
		{
			initState();
		}

		public void Update()
		{

			execState();
		}

		void initState()
		{

			mStateMachine = new StateMachine("Lottery");
			mStateMachine.Spawn(StateStart);
		}

		void execState()
		{

			mStateMachine.Exec();
		}

		/// <summary>
		/// Exiting the machine is the last step, so later Exec calls run no state.
		/// </summary>
		void StateDone()
		{

			IsDone = true;
			treasureLottery = null;
			if (!isNotRemoveUI)
				RemoveUI();
			mStateMachine.Exit();
		}

		public void SetNotRemoveUIFlag(bool flag)
		{

			this.isNotRemoveUI = flag;
		}

		/// <summary>
		/// Static, so other code can clear the screen without an instance; effects are destroyed
		/// only if the controller is found, but the UI removal runs either way.
		/// </summary>
		public static void RemoveUI()
		{

			TreasureLottery tl = ViewEngine.GetInstance().GetUIController<TreasureLottery>(TREASURE_LOTTERY_NAME);
			if (tl != null)
				tl.DestroyAllEffect();
			ViewEngine.GetInstance().RemoveUI(TREASURE_LOTTERY_NAME);
		}

		/// <summary>
		/// Waits for the rune detail window's close callback to set isRuneDetailFinish.
		/// </summary>
		void StateRuneDetail()
		{

			if (isRuneDetailFinish)
				mStateMachine.SwitchTo(StateWait);
		}

		/// <summary>
		/// The window's init callback reads runeData[index], so index must be a valid position in
		/// treasureRune; the whole converted list goes along so the window can page through it.
		/// </summary>
		public void DisplayRuneDetail(ListEx<TreasureRuneData> treasureRune, int index)
		{

			ListEx<RuneData> runeData = new ListEx<RuneData>();

			int count = treasureRune.Count;
			for (int i = 0; i < count; ++i)
				runeData.Add(treasureRune[i].GetRuneData());

			ViewEngine.GetInstance().AddWindowUI(
				"runeDetail",
				(c) => {
					RuneDetail rd = c as RuneDetail;
					rd.init(runeData[index], runeData, true);
				},
				() => {
					isRuneDetailFinish = true;
				},
				null
			);
		}

		void StateStart()
		{
			SusanooSoundEngine.GetInstance().Play((uint)eSound.GACHA_SCASH);
			treasureLottery = null;
			// The controller arrives later through TryTreasureLottery, which is why
			// treasureLottery was cleared just above.
			ViewEngine.GetInstance().AddTreasureLotteryUI(
				TryTreasureLottery,
				TREASURE_LOTTERY_NAME
			);
			mStateMachine.SwitchTo(StateWait);
		}

		public void TryTreasureLottery(object c, string name)
		{
			this.isFinish = false;
			treasureLottery = c as TreasureLottery;
			// FirstTreasure uses treasureLottery, so the assignment above has to come before this
			// request.
			AnimalMain.Instance.UserData.FirstTreasureLottery(FirstTreasure);

			treasureLottery.AddEH(
				"OPEN_TREASURE_BOX_TreasureLotteryEvent",
				() => {
					AnimalMain.Instance.UserData.OpenTreasureBox();
					treasureLottery.showResult();
				}
			);

			// On OK, input stays blocked until RetryTreasureLottery unlocks it; on cancel, only
			// the orb button is enabled again.
			treasureLottery.AddEH(
				"LOTTERY_ORB_TreasureLotteryEvent",
				() => {
					ViewEngine.GetInstance().ShowPopup(
						LwfPopupWindow.WindowType.S,
						LwfPopupWindow.BackgroundType.NORMAL,
						LwfPopupWindow.Label.SHOW_OK_CANCEL,
						MasterText.GetText(21000000),
						string.Empty, // optionalText
						string.Empty, // capture
						string.Empty, // referer
						0, // imageId
						0, // imageIndex
						0, // imageNum
						0, // imagePatternNum
						0, // evolution
						0, // rare
						null, // imageHandling
						null, // backButtonFunction
						null, // okButtonFunction
						() => { // okButtonFunction2
							BlockInteractionLottery();
							AnimalMain.Instance.UserData.RetryTreasureLotteryWithOrb(RetryTreasureLottery);
						},
						() => { // cancelButtonFunction2
							treasureLottery.EnableLotteryOrbButton();
						},
						null, // showParam
						false // skipLock
					);
				}
			);

			// OK only disables both buttons and raises a flag; the purchase itself starts in
			// StateWait on the next Update.
			treasureLottery.AddEH(
				"LOTTERY_CRYSTAL_TreasureLotteryEvent",
				() => {
					TreasureLotteryBuyCrystalOK = false;
					ViewEngine.GetInstance().ShowPopup(
						LwfPopupWindow.WindowType.S,
						LwfPopupWindow.BackgroundType.NORMAL,
						LwfPopupWindow.Label.SHOW_OK_CANCEL,
						MasterText.GetText(21000000),
						string.Empty, // optionalText
						string.Empty, // capture
						string.Empty, // referer
						0, // imageId
						0, // imageIndex
						0, // imageNum
						0, // imagePatternNum
						0, // evolution
						0, // rare
						null, // imageHandling
						null, // backButtonFunction
						null, // okButtonFunction
						() => { // okButtonFunction2
							treasureLottery.DisableLotteryCrystalButton();
							treasureLottery.DisableLotteryOrbButton();
							TreasureLotteryBuyCrystalOK = true;
						},
						() => { // cancelButtonFunction2
							treasureLottery.EnableLotteryCrystalButton();
							treasureLottery.EnableLotteryOrbButton();
						},
						null, // showParam
						false // skipLock
					);
				}
			);

			// Takes the rune and asks for the next box, so the lottery keeps going.
			treasureLottery.AddEH(
				"RUNE_GET_AND_NEXT_TreasureLotteryEvent",
				() => {
					AnimalMain.Instance.UserData.Tutorial.OpenTipDialog(
						UserData.Tutorial.Dialog.GetFirstRune,
						() => {
							AnimalMain.Instance.UserData.GetTreasure();
							AnimalMain.Instance.UserData.NextTreasureLottery(treasureLottery.nextTreasure);
						}
					);
				}
			);

			// Takes the rune and ends the lottery through isFinish.
			treasureLottery.AddEH(
				"RUNE_GET_TreasureLotteryEvent",
				() => {
					AnimalMain.Instance.UserData.Tutorial.OpenTipDialog(
						UserData.Tutorial.Dialog.GetFirstRune,
						() => {
							AnimalMain.Instance.UserData.GetTreasure();
							this.isFinish = true;
						}
					);
				}
			);
		}

        /// <summary>
        /// If the box was already opened, the result is shown at once instead of waiting for the
        /// open event.
        /// </summary>
        void FirstTreasure( bool opened, TreasureQueue.BoxType type, ListEx<TreasureRuneData> data )
        {
			treasureLottery.init( type, data );
            if( opened ) treasureLottery.showResult();
        }
		void BlockInteractionLottery()
		{
			ViewEngine.GetInstance().BlockInteraction(BLOCK_LOTTERY_TAG, true, 0.0f);
		}
		void UnlockInteractionLottery()
		{
			ViewEngine.GetInstance().UnlockInteraction(BLOCK_LOTTERY_TAG, true);
		}
        /// <summary>
        /// Both retry paths, orb and crystal, end here: the UI is refilled with the new box and the
        /// input block is released.
        /// </summary>
        public void RetryTreasureLottery(TreasureQueue.BoxType type, ListEx<TreasureRuneData> runeDataArr)
        {
			treasureLottery.retryLottery( type, runeDataArr );
			UnlockInteractionLottery();
		}

		void StateWait()
		{

			EventInfo ti;
			while (ViewEngine.GetInstance().TryPopEvent(TREASURE_LOTTERY_NAME, out ti)) {
				switch (ti.Name) {
					case "SHOW_RUNE_INFO_TreasureLotteryEvent":
						// The event carries the rune list at AttachedData[1] and the selected
						// index at AttachedData[2].
						DisplayRuneDetail((ListEx<TreasureRuneData>)ti.AttachedData[1], (int)ti.AttachedData[2]);
						mStateMachine.SwitchTo(StateRuneDetail);
						break;
				}
			}
			if (TreasureLotteryBuyCrystalOK) {
				isSelectedQuestion = false;
				TreasureLotteryBuyCrystalOK = false;
				int needCrystal;
				// needCrystal comes back through the out parameter next to the cost, and both are
				// passed to the purchase dialog.
				int cost = AnimalMain.Instance.UserData.GetTreasureLotteryCostByCrystal(out needCrystal);
				crystalConsumptionAndPurchase = new CrystalConsumptionAndPurchase();
				// OK blocks input and requests the crystal retry, and cancel only enables the
				// buttons again; both set isSelectedQuestion so the wait state ends.
				crystalConsumptionAndPurchase.Init((uint)cost, (uint)needCrystal, (delegate(object _) {
					BlockInteractionLottery();
					treasureLottery.EnableLotteryCrystalButton();
					treasureLottery.EnableLotteryOrbButton();
					AnimalMain.Instance.UserData.RetryTreasureLotteryWithCrystal(RetryTreasureLottery);
					isSelectedQuestion = true;
				}), 
					MasterText.GetText(21000001),
					MasterText.GetText(21000002),
					null,
					(delegate(object _) {
						treasureLottery.EnableLotteryCrystalButton();
						treasureLottery.EnableLotteryOrbButton();
						isSelectedQuestion = true;
					})
				);
				mStateMachine.SwitchTo(StateWaitBuyCrystal);
				// Returning here leaves any isFinish check for a later call.
				return;
			}
			if (this.isFinish) {
				this.isFinish = false;
				mStateMachine.SwitchTo(StateDone);
			}
		}
		/// <summary>
		/// Drives the purchase dialog once per call until one of its callbacks sets
		/// isSelectedQuestion.
		/// </summary>
		void StateWaitBuyCrystal()
		{
			crystalConsumptionAndPurchase.Update();
			if (isSelectedQuestion) mStateMachine.SwitchTo(StateWait);
		}
	}
}
