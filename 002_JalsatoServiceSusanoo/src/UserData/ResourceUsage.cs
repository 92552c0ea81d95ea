namespace Jalsato.Service.Susanoo.UserData
{
	using Jalsato.Ville;
	using MapObject = Map.MapObject;
	using Type = MasterFieldObjectLevelUpgrade.Type;

	/// <summary>
	/// The pay-for-an-action step. Update once per frame until IsDone. The price is checked first;
	/// a resource shortage is offered in crystal (CrystalConsumptionAndPurchase, with the shop when
	/// crystal is short too), a busy alchemist is freed first, and some actions ask for confirmation
	/// even when affordable. When paid, the matching Data action runs and PurchaseCompletion is set;
	/// new buildings, traps and decorations are only paid for here, their caller places them. A
	/// refusal, a cost above the storage capacity or any other error ends canceled. IsDone is set in
	/// every case.
	/// </summary>
	public class ResourceUsage
	{
		public enum ResourceUsageType
		{
			NewConstruction,
			PurchaseTrap,
			PurchaseDecoration,
			PurchaseLord,
			LordLevelUp,
			SoldierLevelUp,
			RemoveNature,
			RearmTraps,
			RearmSingleTrap,
			RepairUnionFlag,
			UpgradeBuilding,
		}

		public bool IsDone { get; private set; }
		public bool IsCanceled { get; private set; }
		public bool PurchaseCompletion { get; private set; }

		private uint id;
		private ResourceUsageType type;
		private bool confirm;
		private MapObject mapObject;

		private StateMachine mStateMachine;
		private CrystalConsumptionAndPurchase crystalConsumption;
		private bool popupClosed;
		private bool popupOk;
		private bool freed;

		/// <summary>
		/// id is the master field object id, except for LordLevelUp (map object id) and
		/// SoldierLevelUp (soldier's field object id). With confirm, an affordable action is asked
		/// about first.
		/// </summary>
		public ResourceUsage(uint id, ResourceUsageType type, bool confirm = false, MapObject mapObject = null)
		{
			this.id = id;
			this.type = type;
			this.confirm = confirm;
			this.mapObject = mapObject;
			mStateMachine = new StateMachine("ResourceUsage");
			mStateMachine.Spawn(StateStart);
		}

		public static ResourceUsage BuildUpgradeBuilding(MapObject mapObject)
		{
			return new ResourceUsage(mapObject.master_field_object_id, ResourceUsageType.UpgradeBuilding, false, mapObject);
		}

		public void Update()
		{
			mStateMachine.Exec();
		}

		private Data data
		{
			get { return AnimalMain.Instance.UserData; }
		}

		private void StateStart()
		{
			uint shortage;
			uint total;
			Type resourceType;
			Data.Error error = check(out shortage, out total, out resourceType);

			if (error == Data.Error.NoError) {
				if (confirm) {
					showPopup(text(confirmTextId()).Replace("#{Count}", total.ToString()), LwfPopupWindow.Label.SHOW_OK_CANCEL);
					mStateMachine.SwitchTo(StateWaitConfirmation);
				} else {
					mStateMachine.YieldTo(StateExecute);
				}
				return;
			}

			if (error == Data.Error.NotEnoughMateria || error == Data.Error.NotEnoughOrb) {
				bool isMateria = error == Data.Error.NotEnoughMateria;
				long capacity = isMateria ? data.GetPlayerMaxMateria() : data.GetPlayerMaxOrb();
				if (total > capacity) {
					showPopup(text(isMateria ? MasterText.RESOURCE_USAGE_MATERIA_MAX_SHORTAGE : MasterText.RESOURCE_USAGE_ORB_MAX_SHORTAGE), LwfPopupWindow.Label.SHOW_OK);
					mStateMachine.SwitchTo(StateWaitCapacityNotice);
					return;
				}
				long required = isMateria ? Converter.MateriaToCrystal(shortage) : Converter.OrbToCrystal(shortage);
				startCrystalConsumption(required, isMateria);
				return;
			}

			if (error == Data.Error.NotEnoughCrystal) {
				startCrystalConsumption(total, false);
				return;
			}

			if (error == Data.Error.NoAlchemistAvailable) {
				// An alchemist is freed first (Data.FreeAlchemist): a nature removal is cancelled, other
				// work finished now for crystal; then the action is checked again.
				uint crystalToFree;
				MapObject target;
				data.HasFreeAlchemist(out crystalToFree, out target);
				if (target.IsNatureObject()) {
					showPopup(text(MasterText.CONFIRM_CANCEL_ALCHEMIST), LwfPopupWindow.Label.SHOW_OK_CANCEL);
					mStateMachine.SwitchTo(StateWaitFreeAlchemist);
					return;
				}
				long held = data.GetPlayerCrystal();
				crystalConsumption = new CrystalConsumptionAndPurchase();
				crystalConsumption.Init(crystalToFree, crystalToFree > held ? crystalToFree - held : 0L,
					delegate(object _) { data.FreeAlchemist(); freed = true; },
					text(MasterText.CONFIRM_FINISH_ALCHEMIST), text(MasterText.UPGRADE_BUILDING_BY_CRYSTAL_SHORTAGE), null,
					delegate(object _) { mStateMachine.SwitchTo(StateCancel); });
				mStateMachine.SwitchTo(StateWaitCrystalConsumption);
				return;
			}

			ErrorEngine.LogWarning("[ResourceUsage] {0} {1}: {2}", type, id, error);
			mStateMachine.YieldTo(StateCancel);
		}

		private void StateWaitConfirmation()
		{
			if (!popupClosed) {
				return;
			}
			if (popupOk) {
				// The tutorial's purchase step waits for this confirmation.
				TutorialEngine.Instance.Event(Jalsato.Service.Susanoo.Tutorial.Event.PopupOk);
				mStateMachine.SwitchTo(StateExecute);
			} else {
				mStateMachine.SwitchTo(StateCancel);
			}
		}

		private void StateWaitFreeAlchemist()
		{
			if (!popupClosed) {
				return;
			}
			if (popupOk) {
				data.FreeAlchemist();
				mStateMachine.SwitchTo(StateStart);
			} else {
				mStateMachine.SwitchTo(StateCancel);
			}
		}

		private void StateWaitCapacityNotice()
		{
			if (popupClosed) {
				mStateMachine.SwitchTo(StateCancel);
			}
		}

		private void StateWaitCrystalConsumption()
		{
			crystalConsumption.Update();
			if (freed) {
				freed = false;
				mStateMachine.SwitchTo(StateStart);
			} else if (crystalConsumption.Done && !IsDone) {
				// The action or the cancel action ends the usage; reaching here with neither means
				// the flow stopped on its own.
				mStateMachine.SwitchTo(StateCancel);
			}
		}

		private void StateExecute()
		{
			execute(true);
		}

		private void StateCancel()
		{
			IsCanceled = true;
			IsDone = true;
			mStateMachine.Exit();
		}

		private void startCrystalConsumption(long requiredCrystal, bool isMateria)
		{
			long held = data.GetPlayerCrystal();
			long insufficient = requiredCrystal > held ? requiredCrystal - held : 0L;
			bool nature = type == ResourceUsageType.RemoveNature;
			string message = text(nature ? MasterText.REMOVE_NATURE_BY_MATERIA_SHORTAGE : MasterText.UPGRADE_BUILDING_BY_CRYSTAL_REQUIRED);
			string shortageMessage = text(nature ? MasterText.REMOVE_NATURE_BY_MATERIA_CRYSTAL_SHORTAGE : MasterText.UPGRADE_BUILDING_BY_CRYSTAL_SHORTAGE);
			crystalConsumption = new CrystalConsumptionAndPurchase();
			crystalConsumption.Init(requiredCrystal, insufficient,
				delegate(object _) { execute(false); },
				message, shortageMessage, null,
				delegate(object _) { mStateMachine.SwitchTo(StateCancel); });
			mStateMachine.SwitchTo(StateWaitCrystalConsumption);
		}

		/// <summary>
		/// Runs the Data action. affordable is false when the shortage is paid in crystal.
		/// </summary>
		private void execute(bool affordable)
		{
			Data.Error error = Data.Error.NoError;
			switch (type) {
			case ResourceUsageType.PurchaseLord:
				data.PurchaseLord(id);
				break;
			case ResourceUsageType.LordLevelUp:
				data.UpgradeLord(mapObject);
				break;
			case ResourceUsageType.SoldierLevelUp:
				error = data.LevelupSoldier(id);
				break;
			case ResourceUsageType.RearmTraps:
				error = data.RestoreAllTraps(!affordable);
				break;
			case ResourceUsageType.RearmSingleTrap:
				error = data.RestoreTrap(mapObject.id, !affordable);
				break;
			case ResourceUsageType.RepairUnionFlag:
				data.RepairUnionFlag(mapObject);
				break;
			case ResourceUsageType.UpgradeBuilding:
				error = data.UpgradeObject(mapObject);
				break;
			}
			if (error != Data.Error.NoError) {
				ErrorEngine.LogWarning("[ResourceUsage] {0} {1} failed: {2}", type, id, error);
				mStateMachine.SwitchTo(StateCancel);
				return;
			}
			PurchaseCompletion = true;
			IsDone = true;
			mStateMachine.Exit();
		}

		private Data.Error check(out uint shortage, out uint total, out Type resourceType)
		{
			shortage = 0;
			total = 0;
			resourceType = Type.Materia;
			switch (type) {
			case ResourceUsageType.NewConstruction:
			case ResourceUsageType.PurchaseTrap:
			case ResourceUsageType.PurchaseDecoration:
				return data.CanConstructBuilding(id, out shortage, out resourceType);
			case ResourceUsageType.PurchaseLord:
				resourceType = Type.Orb;
				return data.CanPurchaseLord(id, out shortage, out total);
			case ResourceUsageType.LordLevelUp:
				return data.CanUpgradeLord(mapObject, out shortage, out total, out resourceType);
			case ResourceUsageType.SoldierLevelUp:
				return data.CanLevelupSoldier(id, out shortage, out total);
			case ResourceUsageType.RemoveNature:
				return data.CanRemoveNatureObject(mapObject, out shortage, out total, out resourceType);
			case ResourceUsageType.RearmTraps:
				return data.CanRestoreAllTraps(out shortage, out total, out resourceType);
			case ResourceUsageType.RearmSingleTrap:
				return data.CanRestoreTrap(mapObject.id, out shortage, out total, out resourceType);
			case ResourceUsageType.RepairUnionFlag:
				return data.CanRepairUnionFlag(mapObject, out shortage, out total, out resourceType);
			default:
				return data.CanUpgradeBuilding(mapObject, out shortage, out total, out resourceType);
			}
		}

		private static string text(uint textId)
		{
			return MasterText.GetText(textId) ?? string.Empty;
		}

		private uint confirmTextId()
		{
			switch (type) {
			case ResourceUsageType.RearmTraps:
				return MasterText.CONFIRM_RESTORE_TRAPS;
			case ResourceUsageType.RearmSingleTrap:
				return MasterText.CONFIRM_RESTORE_SINGLE_TRAP;
			case ResourceUsageType.RepairUnionFlag:
				return MasterText.CONFIRM_REPAIR_DESTROYED_UNION_FLAG;
			default:
				return MasterText.CONFIRM_PURCHASE_SOMETHING;
			}
		}

		private void showPopup(string message, LwfPopupWindow.Label label)
		{
			popupClosed = false;
			popupOk = false;
			ViewEngine.GetInstance().ShowPopup(
				LwfPopupWindow.WindowType.S,
				LwfPopupWindow.BackgroundType.NORMAL,
				label,
				message,
				string.Empty, string.Empty, string.Empty,
				0, 0, 0, 0, 0, 0,
				null,
				null,
				delegate() { popupClosed = true; },
				delegate() { popupOk = true; },
				delegate() { popupOk = false; },
				delegate() { popupClosed = true; });
		}
	}
}
