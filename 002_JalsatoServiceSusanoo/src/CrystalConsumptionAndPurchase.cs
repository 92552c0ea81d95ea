/*
 * Runs a crystal-spending confirmation as a StateMachine that advances once per Update until Done
 * is true, after Init has supplied the counts, messages and callbacks. A consumption dialog asks
 * first. If the player accepts and the shortfall is zero, the action runs. Otherwise an OK/cancel
 * popup offers a purchase. A CrystalShop then runs, and the shortfall is recomputed from the live
 * balance to choose between the action and the cancel action. Answers arrive either as events
 * popped from the view engine or as popup callbacks that set the isOK and isAnswered flags the
 * wait states poll.
 */
using UnityEngine;
using System.Collections;
using Jalsato.Ville;
using QuaviNex;
using System;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo
{
	public class CrystalConsumptionAndPurchase
	{
		/// <summary>
		/// The machine is spawned at StateStart here, so Init must run before the first Update,
		/// because StateStart reads the configured counts.
		/// </summary>
		public	CrystalConsumptionAndPurchase()
		{
			initState();
		}

		/// <summary>
		/// Only stores configuration; nothing is shown until Update runs. An
		/// insufficientCrystalsCount of zero lets a YES answer run the action at once, while any
		/// other value routes through the purchase popup.
		/// </summary>
		public void Init(long requiredCrystalsCount, long insufficientCrystalsCount, System.Action<object> action, string confirmationMessage, string confirmationWMessageForNotEnoughCrystal, object argument = null, System.Action<object> cancelAction = null, object cancelArgument = null, Ui.Shop shop = null)
		{
			this.requiredCrystalsCount							= requiredCrystalsCount;
			this.insufficientCrystalsCount						= insufficientCrystalsCount;
			this.action											= action;
			this.argument										= argument;
			this.confirmationMessage							= confirmationMessage;
			this.confirmationWMessageForNotEnoughCrystal		= confirmationWMessageForNotEnoughCrystal;
			this.cancelAction									= cancelAction;
			this.cancelArgument									= cancelArgument;
			this.shop											= shop;
		}

		public	bool		Done		{ get	{ return done; } }
		/// <summary>
		/// Becomes true when StateStartPurchase creates the shop and stays true afterwards, because
		/// the reference is not cleared anywhere in this class.
		/// </summary>
		public	bool		IsCrystalShopStarted	{ get	{ return (this.crystalShop != null); } }

		public void Update()
		{
			execState();
		}

		//	----------------------------------------------------
		//	StateMachine
		//	----------------------------------------------------

		private void				initState()
		{
			mStateMachine = new StateMachine("CrystalConsumptionAndPurchase");
			mStateMachine.Spawn(StateStart);
		}

		private void				execState()
		{
			mStateMachine.Exec();
			return;
		}

		private void				StateCancel()
		{
			if(this.cancelAction != null)
				this.cancelAction(this.cancelArgument);
			mStateMachine.SwitchTo(StateDone);
		}

		private void				StateDone()
		{
			done = true;
			return;
		}

		private void				StateError()
		{
			mStateMachine.SwitchTo(StateDone);
			return;
		}

		private void				StateExecuteAction()
		{
			if(this.action != null)
				this.action(this.argument);
			mStateMachine.SwitchTo(StateDone);
			return;
		}

		private void				StateStart()
		{
			// A zero requirement is treated as uninitialised and is only logged; the flow still
			// goes on to the confirmation dialog.
			if(this.requiredCrystalsCount == 0L)
				ErrorEngine.LogError("this CrystalConsumptionAndPurchase is not initialized.");
			mStateMachine.SwitchTo(StateStartConfirmation);
			return;
		}

		private void				StateStartConfirmation()
		{
			// The #{Count} placeholder is filled with the required count; for example, a template
			// 'Use #{Count}?' with 50 becomes 'Use 50?'.
			string		message	= this.confirmationMessage.Replace("#{Count}", this.requiredCrystalsCount.ToString());

			this.isOK			= false;
			this.isAnswered		= false;
			
			// The dialog is initialised in the AddUI callback with both counts narrowed to int.
			// The state switches below without waiting for that callback, and the answer is read
			// later from the dialog's events.
			ViewEngine.GetInstance().AddUI("crystalConsumptionDialog", (c) =>{
				CrystalConsumptionDialog dialog	= c as CrystalConsumptionDialog;
				dialog.init(message, (int)this.requiredCrystalsCount, (int)AnimalMain.Instance.UserData.GetPlayerCrystal(), 0, 0);
			}, null);

			mStateMachine.SwitchTo(StateWaitConfirmation);
			return;
		}

		//	Cause the Crystal-Shop was open in this timing.
		private void				StateStartPurchase()
		{
			this.crystalShop	= new CrystalShop(this.shop);
			mStateMachine.SwitchTo(StateWaitPurchase);
		}

		private void				StateStartPurchaseConfirmation()
		{
			// Shows the shortfall rather than the full requirement.
			string		message	= this.confirmationWMessageForNotEnoughCrystal.Replace("#{Count}", this.insufficientCrystalsCount.ToString());
			
			this.isOK			= false;
			this.isAnswered		= false;
			
			ViewEngine.GetInstance().ShowPopup
			(
				LwfPopupWindow.WindowType.S,
				LwfPopupWindow.BackgroundType.NORMAL,
				LwfPopupWindow.Label.SHOW_OK_CANCEL,
				message,
				string.Empty,
				string.Empty,
				string.Empty,
				0,
				0,
				0,
				0,
				0,
				0,
				null,
				null,
				delegate()
				{
					// StateWaitPurchaseConfirmation polls this flag. isOK was reset to false above
					// and becomes true only through the OK delegate, so an answer without OK
					// cancels.
					this.isAnswered	= true;
				},
				delegate() 
				{
					this.isOK		= true;
				},
				delegate() 
				{
					this.isOK		= false;
				}
			);

			
			mStateMachine.SwitchTo(StateWaitPurchaseConfirmation);
			return;
		}

		private void				StateWaitConfirmation()
		{
			EventInfo		eInfo;

//			Update WebView
			while(ViewEngine.GetInstance().TryPopEvent("Common.Information", out eInfo))
			{
				switch(eInfo.Name)
				{
					default:
					break;
				
					case "ClosePress":
					case "EscapePress":
						ViewEngine.GetInstance().RemoveView("Common.Information");
					break;
				}
			}

			// The information view opened by LAW is drained above so it can be closed while the
			// dialog stays up; the dialog's own answers are handled here.
			while(ViewEngine.GetInstance().TryPopEvent("crystalConsumptionDialog", out eInfo))
			{
				switch(eInfo.Name)
				{
					case "CLOSE_CrystalConsumptionDialogEvent":

						ViewEngine.GetInstance().RemoveUI("crystalConsumptionDialog");
						mStateMachine.SwitchTo(StateCancel);
						
					break;
					case "YES_CrystalConsumptionDialogEvent":
					
						ViewEngine.GetInstance().RemoveUI("crystalConsumptionDialog");
						// A zero shortfall from Init means the balance suffices, so the purchase
						// step is skipped.
						if(this.insufficientCrystalsCount == 0L)
							mStateMachine.SwitchTo(StateExecuteAction);
						else
							mStateMachine.SwitchTo(StateStartPurchaseConfirmation);
						
					break;
					case "NO_CrystalConsumptionDialogEvent":

						ViewEngine.GetInstance().RemoveUI("crystalConsumptionDialog");
						mStateMachine.SwitchTo(StateCancel);
						
					break;
					// Opens the legal page without removing the dialog or changing state, so the
					// player comes back to the same choice.
					case "LAW_CrystalConsumptionDialogEvent":
					
						Hashtable			param = new Hashtable();
						param["open_url"]		= SusanooConstants.OBTEBEX_URL_AOS;
						ViewEngine.GetInstance().AddView("Common.Information", param);
						
					break;
				}
			}

			return;
		}

		private void				StateWaitPurchase()
		{
			this.crystalShop.Update();
			if(this.crystalShop.Done == false)
				return;
				
			// The shortfall is recomputed from the live balance after the shop closes. For
			// example, with a requirement of 100, a balance of 70 leaves 30 and cancels, while a
			// balance of 120 leaves 0 and runs the action.
			this.insufficientCrystalsCount	= (this.requiredCrystalsCount > AnimalMain.Instance.UserData.GetPlayerCrystal()) ? (this.requiredCrystalsCount - AnimalMain.Instance.UserData.GetPlayerCrystal()) : 0L;
			if(this.insufficientCrystalsCount > 0L)
				mStateMachine.SwitchTo(StateCancel);
			else
				mStateMachine.SwitchTo(StateExecuteAction);
			return;
		}

		private void				StateWaitPurchaseConfirmation()
		{
			// Polled each frame until the popup's answer callback fires.
			if(this.isAnswered == false)
				return;
			if(this.isOK == false)
				mStateMachine.SwitchTo(StateCancel);
			else
				mStateMachine.SwitchTo(StateStartPurchase);
			return;
		}
		

		//	Privates
		private bool							done;

		private StateMachine					mStateMachine;

	//	Configure	---------------------------------------------------------------------------
		private long							requiredCrystalsCount;
		private long							insufficientCrystalsCount;			//	optional
		private System.Action<object>			action;
		private object							argument;
		private System.Action<object>			cancelAction;
		private object							cancelArgument;
		private string							confirmationMessage;
		private string							confirmationWMessageForNotEnoughCrystal;
		private	Ui.Shop							shop;
		
	//	for CrystalShop	-----------------------------------------------------------------------

		private bool							isOK;				//	as though OKFlag of CrystalShop, but somewhat Callback.
		private bool							isAnswered;			//	as though DoneFlag of CrystalShop, but somewhat Callback.
		private CrystalShop						crystalShop;
	}
}
