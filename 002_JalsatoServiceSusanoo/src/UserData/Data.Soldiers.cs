/*
 * Handles the barrack side of soldier production: estimating and paying crystals to finish queued
 * or reserved soldiers at once, building the barrack panel data and soldier detail texts, soldier
 * level upgrades at the training center, and syncing the results to the server. Each "Check"
 * method runs the same estimate as its paying counterpart but changes nothing, so the UI can show
 * costs before the player commits. The paying methods subtract crystals, produce soldiers into
 * gates through ProduceSoldier and CompleteSoldierMissionIfNeeded, then queue a snapshot command
 * through SendSoldierSnapShot. All methods share the player state (crystal, materia, units,
 * upgrade info, mission parameters) and the map (barracks, gates, training center). The free space
 * summed over all gates caps how many soldiers any of these paths can produce.
 */
using System;
using System.Collections.Generic;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.UserData
{

    public partial class Data
    {
		///	<summary>
		///	wait until it completes. no crystal cost.
		///	soldiers which are not available to add are not included in result</summary>
		///	<param name="soldiersToBeProduced">n.b. this value can be smaller than gateCapacity.</param>
        public void CheckToFinishProducingSoldiersNow(Map.MapObject mapObject,
				out ListEx<BarrackSoldierMakeData> soldiersToBeProduced,
				out int gateCapacity, out uint shortageCrystals, out uint requiredCrystals)
        {
			// EnsureBarrack throws ArgumentException unless the map object really is a Barrack, so
			// callers can pass the generic map object the UI holds.
			Map.Barrack barrack = EnsureBarrack(mapObject);
			// This is the free space summed over every gate; it caps which queued soldiers count,
			// which is why the returned list can be shorter than the barrack queue.
			gateCapacity = GetAvailableGateValue();
			long now = GetServerTime();
			// Only an estimate: nothing is dequeued or paid here, and FinishProducingSoldiersNow
			// repeats the same computation before it acts.
			GetRequiredCrystalsToFinishProducingSoldiersNow(barrack, now, gateCapacity,
					out soldiersToBeProduced, out shortageCrystals, out requiredCrystals);
		}

		/// <summary>
		/// Converts the barrack's remaining time, for just the soldiers that fit in gateCapacity,
		/// into crystals and compares it with the balance. Example: if the time converts to 30
		/// crystals and the player has 12, requiredCrystals is 30 and shortageCrystals is 18; with
		/// 40 crystals the shortage stays 0.
		/// </summary>
		private void GetRequiredCrystalsToFinishProducingSoldiersNow(Map.Barrack barrack, long now, int gateCapacity,
				out ListEx<BarrackSoldierMakeData> soldiersToBeProduced,
				out uint shortageCrystals, out uint requiredCrystals)
		{
			// Both outs must be assigned on every path, and shortage stays 0 whenever the balance
			// covers the cost.
			shortageCrystals = 0;
			requiredCrystals = 0;
			long barrackTimeToComplete = barrack.GetTimeToComplete(now, gateCapacity, out soldiersToBeProduced);
			// Convert.ToUInt32 throws OverflowException if the converted crystal value is negative
			// or above the uint range.
			requiredCrystals = Convert.ToUInt32(Converter.TimeToCrystal(barrackTimeToComplete));
			if (requiredCrystals > player.crystal.Value) {
				// The subtraction runs only after the comparison, so the unsigned difference
				// cannot wrap.
				shortageCrystals = Convert.ToUInt32(requiredCrystals - player.crystal.Value);
			}
		}

		/// <summary>
		/// Pays crystals to finish at once those barrack-queued soldiers that fit in the gates,
		/// then syncs the new state to the server.
		/// </summary>
		public Error FinishProducingSoldiersNow(Map.MapObject mapObject, int gateCapacityAllowed,
				Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo)
        {
			// in case it was underestimated, produce soldiers
			Map.Barrack barrack = EnsureBarrack(mapObject);
            uint shortageCrystals;
            uint requiredCrystals;
			long now = GetServerTime();
			// The UI passes the capacity it showed; taking the minimum with the live gate value
			// keeps this from producing more than the cost shown or more than the gates can now
			// hold.
			int gateCapacity = Math.Min(gateCapacityAllowed, GetAvailableGateValue());
            ListEx<BarrackSoldierMakeData> soldiersProduced;
			GetRequiredCrystalsToFinishProducingSoldiersNow(barrack, now, gateCapacity,
                    out soldiersProduced, out shortageCrystals, out requiredCrystals);
			// Returns before any crystals or queue entries are touched, so a failed attempt leaves
			// the state as it was.
			if (shortageCrystals > 0) {
				return Error.NotEnoughCrystal;
			}
			// The whole cost is taken before dequeuing, so the loop below never has to pay per
			// soldier.
			Crystal.Subtract(requiredCrystals);
			uint masterFieldObjectId;
			// This string collects each produced id and is sent to the server in the snapshot; the
			// client never reads it back.
			var debug = new System.Text.StringBuilder();
			debug.Append("shorten_with_crystal=");
			// Consumes capacity by the head soldier's value until the next soldier no longer fits.
			// Example: capacity 5 and queue values 2, 2, 2: two soldiers are dequeued leaving 1,
			// and the third (2 > 1) ends the loop.
			while (barrack.PeekValue <= gateCapacity) {
				// Capacity is reduced before TryDequeue, so a failed dequeue still leaves the loop
				// through the break below.
				gateCapacity -= barrack.PeekValue;
				if (!barrack.TryDequeue(now, out masterFieldObjectId)) {
					break;
				}
				// Each soldier is placed at the barrack portal and counted toward soldier missions
				// one at a time.
				ProduceSoldier(barrack.Portal, masterFieldObjectId);
				CompleteSoldierMissionIfNeeded(masterFieldObjectId);
				debug.AppendFormat("({0})", masterFieldObjectId);
			}
			// This overload sends no crystal soldier list, so the request's flush_reserve_queue is
			// false.
			SendSoldierSnapShot(now, barrack, soldierInfo, debug.ToString());
			return Error.NoError;
		}

		///	<param name="gateCapacityAllowed">this is n.b. coordinated with crystal purchase panel</param>
		public Error ProduceReservedSoldiersNow(Map.MapObject mapObject,
				ListEx<BarrackSoldierMakeData> reservedSoldiers,
				int gateCapacityAllowed,
				Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo)
		{
			// Pays for reserved soldiers, which are not yet in the barrack queue, including any
			// missing materia converted to crystals, and produces them at once.
			Map.Barrack barrack = EnsureBarrack(mapObject);
			int gateCapacity = Math.Min(gateCapacityAllowed, GetAvailableGateValue());
			ListEx<BarrackSoldierMakeData> soldiersToBeProduced;
			uint shortageCrystals;
			uint requiredCrystals;
			Player.ProduceQueue queue;
			// The returned queue holds only the prefix of reservedSoldiers that fits in
			// gateCapacity; its times are not real and it is used only to decide which soldiers
			// are produced.
			EstimateReservedSoldiers(reservedSoldiers, gateCapacity, soldierInfo,
					out soldiersToBeProduced, out shortageCrystals, out requiredCrystals, out queue);
			// Unlike FinishProducingSoldiersNow this throws instead of returning an error, so the
			// UI is expected to have checked first with CheckToProduceReservedSoldiersNow.
			if (shortageCrystals > 0) {
				throw new InvalidOperationException("not enough crystals");
			}
			// requiredCrystals already includes the crystal price of the missing materia, which is
			// why all materia is then set to zero.
			Crystal.Subtract(requiredCrystals);
            Materia.Set(0);
			uint masterFieldObjectId;
			long now = GetServerTime();
			// IsEmpty keeps PeekValue from being read on an empty queue; each popped soldier plays
			// a sound, is placed at the barrack portal and counted for missions.
			while (!queue.IsEmpty && queue.PeekValue <= gateCapacity) {
				gateCapacity -= queue.PeekValue;
				if (queue.TryPop(now, out masterFieldObjectId)) {
                    SusanooSoundEngine.GetInstance().Play(1701003u);
					ProduceSoldier(barrack.Portal, masterFieldObjectId);
					CompleteSoldierMissionIfNeeded(masterFieldObjectId);
				}
			}
			// Passing the produced list sets flush_reserve_queue and lists these crystal-bought
			// soldiers in the request.
			SendSoldierSnapShot(now, barrack, soldierInfo, soldiersToBeProduced);
			return Error.NoError;
		}
    
		/// <param name="gateCapacity">estimated gate value</param>
		/// <param name="soldiersToBeProduced">may be smaller than gateCapacity</param>
		public void CheckToProduceReservedSoldiersNow(ListEx<BarrackSoldierMakeData> reservedSoldiers,
				Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo,
				out ListEx<BarrackSoldierMakeData> soldiersToBeProduced,
				out int gateCapacity, out uint shortageCrystals, out uint requiredCrystals)
		{
			// Uses the full gate value, with no UI limit, and neither pays nor changes anything.
			gateCapacity = GetAvailableGateValue();
			// NOTE: produceQueue is dummy
			Player.ProduceQueue produceQueue;
			// The queue is discarded; only the list and the crystal figures are returned.
			EstimateReservedSoldiers(reservedSoldiers, gateCapacity, soldierInfo,
					out soldiersToBeProduced, out shortageCrystals, out requiredCrystals, out produceQueue);
		}
		
		/// <param name="gateCapacity">estimated gate value. it determines number of soldiers to be produced.
		/// returned produceQueue uses dummy time and can be used only to determine number of soldiers.</param>
		private void EstimateReservedSoldiers(ListEx<BarrackSoldierMakeData> reservedSoldiers, int gateCapacity,
				Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo,
				out ListEx<BarrackSoldierMakeData> soldiersToBeProduced,
				out uint shortageCrystals, out uint requiredCrystals,
				out Player.ProduceQueue produceQueue)
		{
			// Both costs stay 0 when nothing fits in the gates.
			shortageCrystals = 0;
			requiredCrystals = 0;
			long now = GetServerTime();  // this is dummy
			// MakeProduceQueue stops at the first soldier that would exceed gateCapacity, so the
			// queue holds only soldiers that fit.
			produceQueue = MakeProduceQueue(now, gateCapacity, reservedSoldiers);
			// duration is the time needed to finish the queued soldiers, which is converted to
			// crystals below.
			int duration = produceQueue.GetTimeToComplete(now, gateCapacity, out soldiersToBeProduced);
			if (soldiersToBeProduced.Count > 0) {
				requiredCrystals = Convert.ToUInt32(Converter.TimeToCrystal(duration));
				// materia is part of server stored data
				long requiredMateria = GetRequiredMateriaForSoldier(soldiersToBeProduced, soldierInfo);
				// When there are soldiers and the stored materia already covers them, this path
				// throws; it only handles a materia shortage.
				if (!produceQueue.IsEmpty && requiredMateria <= Materia.Value) {
					throw new InvalidOperationException("has enough materia " + Materia.Value);
				}
				// After the check this is the missing amount. Example: 500 needed and 320 held
				// leaves 180, whose crystal price is added to the time cost.
				requiredMateria -= Materia.Value;
				requiredCrystals += (uint)Converter.MateriaToCrystal(requiredMateria);
				if (requiredCrystals > player.crystal.Value) {
					// As in GetRequiredCrystalsToFinishProducingSoldiersNow, the shortage is
					// computed only once the cost exceeds the balance.
					shortageCrystals = Convert.ToUInt32(requiredCrystals - player.crystal.Value);
				}
			}
		}
		
		/// <summary>total requiredMaterial for supposed soldiers.</summary>
		private int GetRequiredMateriaForSoldier(ListEx<BarrackSoldierMakeData> list,
				Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo)
		{
			// Sums per-soldier materia times the count for each entry. Example: 3 soldiers at 100
			// and 2 at 50 give 400.
			int sum = 0;
			foreach (BarrackSoldierMakeData soldier in list) {
				// The dictionary indexer throws KeyNotFoundException if a soldier type is missing
				// from soldierInfo, that is, not among the player's units.
				int individual = (int)soldierInfo[soldier.fieldObjectId].RequiredMateria;
				sum += individual * soldier.numMake;
			}
			return sum;
		}

		/// <summary>
		/// Expands each entry into numMake single pushes with the same time, keeping a running
		/// total of master values, and returns as soon as one more would exceed capacity, so later
		/// entries are never tried even if smaller. Example: capacity 5, two of value 2 then three
		/// of value 1: totals 2, 4, 5 are pushed and the next (6) stops with three entries.
		/// </summary>
		private Player.ProduceQueue MakeProduceQueue(long now, int capacity, ListEx<BarrackSoldierMakeData> queue)
		{
			var result = new Player.ProduceQueue();
			int sum = 0;
			foreach (BarrackSoldierMakeData pair in queue) {
				MasterFieldObject.Element masterFieldObject =
						MasterFieldObject.Get(pair.fieldObjectId);
				for (int i = 0; i < pair.numMake; i++) {
					sum += masterFieldObject.Value;
					if (sum > capacity) {
						return result;
					}
					result.Push(pair.fieldObjectId, now);
				}
			}
			return result;
		}

		public void GetProducingSoldierInfo(Map.MapObject mapObject, ListEx<BarrackSoldierMakeData> reservedSoldiers,
				out int barrackNumUnitUsed, out int barrackUnitCapacity,
				out ListEx<BarrackSoldierMakeData> soldiersInProduction,
				out int totalTimeToProduceAllSoldiers,
				out int timeRemainsToFinishProducingCurrentSoldier,
				out int totalTimeToProduceCurrentSoldier,
				out ListEx<BarrackSoldierData> soldiers,
				out uint requiredCrystalsToProduceReservedAllSoldiers,
				out uint requiredCrystalsToFinishProducingAllSoldiers,
				out Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo,
                out bool isProducingStuck)
        {
			// Every out gets a default first, because later calls may throw and C# needs all outs
			// assigned.
			isProducingStuck = false;
			barrackUnitCapacity = 0;
			barrackNumUnitUsed = 0;
			totalTimeToProduceAllSoldiers = 0;
			timeRemainsToFinishProducingCurrentSoldier = 0;
			totalTimeToProduceCurrentSoldier = 0;
            soldiersInProduction = null;
			soldiers = null;
			requiredCrystalsToProduceReservedAllSoldiers = 0;
			requiredCrystalsToFinishProducingAllSoldiers = 0;
			// Built fresh from the player's units and also returned so the UI can pass it back
			// into the production methods.
			soldierInfo = GetSoldierInfo();
			Map.Barrack barrack = EnsureBarrack(mapObject);
			long now = GetServerTime();
			// Reports whether the barrack queue is currently suspended at server time.
			isProducingStuck = barrack.IsSuspended(now);

			barrackUnitCapacity = barrack.Capacity;
			// Used units count both what the barrack already holds and the reserved soldiers not
			// yet queued.
			barrackNumUnitUsed = barrack.CurrentValue + BarrackSoldierMakeData.GetValue(reservedSoldiers);
			// The barrack fills in the in-production list and its timing figures for the current
			// server time.
			barrack.GetInfo(now, out soldiersInProduction, out totalTimeToProduceAllSoldiers,
					out timeRemainsToFinishProducingCurrentSoldier,
					out totalTimeToProduceCurrentSoldier);

			soldiers = new ListEx<BarrackSoldierData>();
			// One row per owned unit type; isFull means one more of this type would not fit in the
			// barrack, and hasCosts compares the materia with the cost of a single soldier.
			foreach (Player.Unit soldier in player.player_unit) {
				bool isUnlocked = barrack.IsSoldierUnlocked(soldier.master_field_object_id);
				int requiredBarrackFieldObjectLevel =
						barrack.GetRequiredLevel(soldier.master_field_object_id);
				bool isFull = !CanAddSoldier(barrack, reservedSoldiers,
						soldier.masterFieldObject.Id);
				bool hasCosts = player.materia.Value >=
						soldier.masterConstructionLevel.RequiredMateria;
				soldiers.Add(new BarrackSoldierData
						(soldier.masterFieldObject.NameLwf,
						(int)soldier.masterConstructionLevel.RequiredMateria, "materia",
						soldier.quantity,
						soldier.field_object_level, requiredBarrackFieldObjectLevel,
						hasCosts, isUnlocked, isFull));
			}

			// Both estimates are reused; requiredCrystals and soldiersToBeProduced are scratch
			// outs, and only the two required crystal totals are kept.
			int gateCapacity = GetAvailableGateValue();
			uint requiredCrystals;
			ListEx<BarrackSoldierMakeData> soldiersToBeProduced;
			GetRequiredCrystalsToFinishProducingSoldiersNow(barrack, now, gateCapacity,
					out soldiersToBeProduced, out requiredCrystals, out requiredCrystalsToFinishProducingAllSoldiers);
			// This call reassigns gateCapacity with the same gate value and prices the reserved
			// soldiers separately from the queued ones.
			CheckToProduceReservedSoldiersNow(reservedSoldiers, soldierInfo,
					out soldiersToBeProduced, out gateCapacity, out requiredCrystals, out requiredCrystalsToProduceReservedAllSoldiers);
        }

		/// <summary>
		/// True when the barrack's current value plus the reserved soldiers (cut at capacity by
		/// MakeProduceQueue) plus one more soldier of this type stays within capacity. Example:
		/// capacity 20, current 12, reserved 6, new 3 gives 21, so false.
		/// </summary>
		public bool CanAddSoldier(Map.MapObject mapObject, ListEx<BarrackSoldierMakeData> reservedSoldiers,
				uint fieldObjectId)
		{
			Map.Barrack barrack = EnsureBarrack(mapObject);
			long now = GetServerTime();
			Player.ProduceQueue produceQueue = MakeProduceQueue(now, barrack.Capacity, reservedSoldiers);
			// GetOrFail is used for the new type, so an unknown id fails rather than counting as
			// zero.
			MasterFieldObject.Element masterFieldObject = MasterFieldObject.GetOrFail(fieldObjectId);
			bool result = (barrack.CurrentValue + produceQueue.Value + masterFieldObject.Value
					<= barrack.Capacity);
			return result;
		}
		
		private Map.Barrack EnsureBarrack(Map.MapObject mapObject)
		{
			Map.Barrack barrack = mapObject as Map.Barrack;
			if (barrack == null) {
				throw new ArgumentException("not a barrack" + mapObject);
			}
			return barrack;
		}

		/// <summary>key is field_object_id</summary>
		private Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> GetSoldierInfo()
		{
			var result
					= new Dictionary<uint, MasterFieldSoldierConstructionLevel.Element>();
			foreach (Player.Unit unit in player.player_unit) {
				result[unit.master_field_object_id] = unit.masterConstructionLevel;
			}
			return result;
		}

		/// <summary>
		/// Builds a detail row for every owned unit; nowSoldier is the row whose id matches
		/// fieldObjectId and stays null when none does.
		/// </summary>
		public void GetSoldierDetail(uint fieldObjectId,
				out SoldierDetailData nowSoldier, out ListEx<SoldierDetailData> soldierList)
		{
			nowSoldier = null;
			soldierList = new ListEx<SoldierDetailData>();
			foreach (Player.Unit soldier in player.player_unit) {
				MasterFieldObject.Element masterFieldObject = MasterFieldObject.Get(soldier.master_field_object_id);
				// Every owned unit must have a master field object row, otherwise the whole
				// listing fails.
				if (masterFieldObject == null) {
					throw new ArgumentException("no master field object for " + soldier.master_field_object_id);
				}

				int nextLevel;
				int maxLevel;
				// The comparison stats below are read at the level returned as maxLevel.
				GetNextAndMaxLevel(soldier.master_field_object_id, soldier.field_object_level,
						out nextLevel, out maxLevel);
				int damage;
				int hp;
				int cost;
				GetSoldierData(soldier.master_field_object_id, soldier.field_object_level,
						out hp, out damage, out cost);
				int damageNext;
				int hpNext;
				int costNext;
				GetSoldierData(soldier.master_field_object_id, maxLevel,
						out hpNext, out damageNext, out costNext);
				
				// The id for the current level selects the military and construction rows used for
				// the texts and the time.
				uint masterFieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(
							soldier.master_field_object_id, (ushort)soldier.field_object_level);
				MasterFieldMilitary.Element militaryType = MasterFieldMilitary.Get(soldier.master_field_object_id);
				MasterFieldMilitaryLevel.Element militaryLevel = MasterFieldMilitaryLevel.Get(masterFieldObjectLevelId);
				MasterFieldSoldierConstructionLevel.Element soldierCost = MasterFieldSoldierConstructionLevel.Get(masterFieldObjectLevelId);
				string name = MasterText.GetText(masterFieldObject.Name);
				// Several texts are looked up by adding a master value to a base text id, while
				// attack area and range pick one of two texts by zero versus nonzero.
				string priorityTarget = MasterText.GetText(10000100u + militaryType.PriorityTarget);
				string attackArea;
				if (militaryLevel.AttackArea == (byte)0) {
					attackArea = MasterText.GetText(10000200u);
				} else {
					attackArea = MasterText.GetText(10000201u);
				}
				string attackRange;
				if (militaryLevel.AttackRange == (byte)0) {
					attackRange = MasterText.GetText(10000300u);
				} else {
					attackRange = MasterText.GetText(10000301u);
				}
				string attackTarget = MasterText.GetText(10000000u + militaryType.AttackTarget);
				string position = MasterText.GetText(10000400u + masterFieldObject.Layer);
				// The stored speed is divided by ten for display, so 25 is shown as 2.5.
				double moveSpeed = (double)militaryLevel.MoveSpeed / 10.0;
				int requiredMateria = masterFieldObject.Value;
				int time = soldierCost.TimeToComplete;
				string description = MasterText.GetText(masterFieldObject.Description);
				var levelData = new SoldierDetailData(masterFieldObject.NameLwf, name,
						soldier.field_object_level, hp, hpNext,
						damage, damageNext, cost, costNext,
						priorityTarget, attackArea,
						attackRange + " (" + attackTarget + ")",
						position + " (" + MasterText.GetText(15000000u) + " : " + moveSpeed.ToString() + ")",
						requiredMateria,
						time.ToString() + " " + MasterText.GetText(15000001u),
						description);
				soldierList.Add(levelData);
				// A row is still added to soldierList for every unit, matched or not.
				if (soldier.master_field_object_id == fieldObjectId) {
					nowSoldier = levelData;
				}
			}
		}
		
		public Map.MapObject GetBarrack()
		{
			// Throws when the map has no barrack; otherwise it returns the first in the list.
			List<Map.Barrack> barracks = map.GetBarrackList();
			if (barracks.Count == 0) {
				throw new InvalidOperationException("no barrack");
			}
			return barracks[0];  // n.b. there is only one barrack
		}

		/// <summary>
		/// Simulates production on cloned queues, so real barracks are untouched, to decide whether
		/// to schedule or cancel a local push. Each step dequeues into the remaining gate space,
		/// moves the simulated time to the last completion, and recomputes the expected gate
		/// capacity for that time.
		/// </summary>
		public void SetSoldierReadyNotification()
		{
			var queues = new List<Player.ProduceQueue>();
			foreach (Map.Barrack barrack in map.GetBarrackList()) {
				queues.Add(barrack.CloneQueue());
			}
			
			long now = GetServerTime();
			// Starting units are the cost sum of all current units, subtracted from the expected
			// capacity to get the free space.
			int currentUnitNumber = (int)player.CountUnitsCostSum(player.player_unit);

			int capacity = GetExpectedGateCapacity(now);
			int remainingCapacity = capacity - currentUnitNumber;

			VirtualQueueOperation operation = VirtualQueueOperation.CanGoFurther;
				// to generate exception in debug phase
			bool result = true;
			while (operation == VirtualQueueOperation.CanGoFurther) {
				// to generate exception in debug phase
				if (!result && operation == VirtualQueueOperation.CanGoFurther) {
					throw new InvalidOperationException("Virtual barrack stuck in loop");
				}
				int produced;
				int remainingQueueValue;
				long lastProduceCompleteTime;
				result = TryDequeueProduceQueue(remainingCapacity, queues,
						out produced, out remainingQueueValue,
						out lastProduceCompleteTime);
				if (result) {
					currentUnitNumber += produced;
					now = lastProduceCompleteTime;
					// Capacity is recomputed at the new simulated time because the expected gate
					// capacity depends on time.
					capacity = GetExpectedGateCapacity(now);
					remainingCapacity = capacity - currentUnitNumber;
				}
				operation = GetNextOperation(remainingCapacity, remainingQueueValue, result);
				switch (operation) {
					case VirtualQueueOperation.ShouldRegisterLocalPush:
						// The push is scheduled at the simulated completion time; the same id is
						// used in Cancel below so the two refer to the same notification.
						Jalsato.Ville.LocalPushNotification.Schedule(now
								, (MasterText.GetText(70000003u)), 123456789L);
						break;
					case VirtualQueueOperation.ShouldCancelLocalPush:
						Jalsato.Ville.LocalPushNotification.Cancel(123456789L);
						break;
					case VirtualQueueOperation.CanGoFurther:
						break;
				}
			}
		}

        /// <summary>
        /// Places the soldier at the first gate's portal directly, bypassing the barrack queue and
        /// any crystal or materia cost.
        /// </summary>
        public void AddTutorialSoldier(uint masterFieldObjectId)
        {
            // Gateの中身が空だと表示されても弓が来ないので、チュートレィアルの時はここで登場させる
            Map.Gate gate = map.GetGateList()[0];
            ProduceSoldier(gate.Portal, masterFieldObjectId);
        }

        /// <summary>
        /// Finishes a running unit upgrade once its end time has passed; before that it does
        /// nothing, and with no upgrade running it throws.
        /// </summary>
        private void UpdateUnitLevelupStatus()
        {
            Player.UnitUpgradeInfo unitUpgrade = player.unit_upgrade_info;
            if (unitUpgrade == null)
            {
                throw new InvalidOperationException("No soldier is upgrding");
            }
            if (unitUpgrade.end_time <= GetServerTime())
            {
                Player.Unit unit = player.player_unit.Find(
                        (u => u.master_field_object_id == unitUpgrade.master_field_object_id));
                if (unit == null)
                {
                    throw new InvalidOperationException("Soldier is not in user data id "
                            + unitUpgrade.master_field_object_id);
                }
                unit.Upgrade();
                // Clearing the info lets LevelupSoldierInternal start a new upgrade, since it
                // refuses while this is set.
                player.unit_upgrade_info = null;
                Map.MapObject trainingCenter = map.GetTrainingCenter();
                trainingCenter.SetState(Map.MapObject.State.Idle);
                // The completion event is tied to the training center's layout id.
                SendCompleteEvent(ServerAPI.PlayerFieldComplete.EventType.SoldierUpgradeComplete,
                        trainingCenter.field_layout_id);
            }
        }

        /// <summary>
        /// Reads attack, hp and materia cost for one level; each of the three master tables must
        /// hold a row for that level id or ArgumentException is thrown.
        /// </summary>
        private void GetSoldierData(UInt32 fieldObjectId, int level, out int damage, out int hp, out int cost)
        {
			uint masterFieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId,
					(ushort)level);
			MasterFieldMilitaryLevel.Element military = MasterFieldMilitaryLevel.Get(masterFieldObjectLevelId);
			if (military == null) {
				throw new ArgumentException("invalid id " + fieldObjectId + " level " + level);
			}
			damage = military.AttackPoint;

			MasterFieldObjectLevel.Element fieldObject = MasterFieldObjectLevel.Get(masterFieldObjectLevelId);
			if (fieldObject == null) {
				throw new ArgumentException("invalid id " + fieldObjectId + " level " + level);
			}
			hp = fieldObject.Hp;

			MasterFieldSoldierConstructionLevel.Element construction =
					MasterFieldSoldierConstructionLevel.Get(masterFieldObjectLevelId);
			if (construction == null) {
				throw new ArgumentException("invalid id " + fieldObjectId + " level " + level);
			}
			cost = (int)construction.RequiredMateria;
		}

        /// <summary>dryRunならレベルアップにマテリアが不足している時はNotEnoughMateriaを返す。本当のレベルアップ時はコストはクリスタルで払うのでNoError。</summary>
        private Error LevelupSoldierInternal(uint fieldObjectId, bool dryRun,
				out uint shortageAmount, out uint totalAmount)
        {
			shortageAmount = 0;
			totalAmount = 0;
			Player.Unit soldier = player.player_unit.Find((u => u.master_field_object_id == fieldObjectId));
			if (soldier == null) {
				// An unowned type is treated as a new level 1 unit so the cost of its first
				// upgrade can still be looked up.
				soldier = new Player.Unit(fieldObjectId, 1, 0, 0, false);
			}
			int nextLevel;
			int maxLevel;
			GetNextAndMaxLevel(soldier.master_field_object_id, soldier.field_object_level,
					out nextLevel, out maxLevel);
			uint requiredResourceLevel;
			// A lock from IsUnlocked is returned as is in both modes.
			Error result = IsUnlocked(soldier.master_field_object_id, (UInt16)nextLevel, out requiredResourceLevel);
			if (result != Error.NoError) {
				return result;
			}
            // Only one upgrade can run at a time: the dry run reports it as an error, the real run
            // throws.
            if (player.unit_upgrade_info != null)
            {
				if (dryRun) {
					return Error.NotEnoughSpaceToTrainSoldier;
				}
				throw new InvalidOperationException("Training Center is busy");
			}
			uint masterFieldObjectLevelUpgradeId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(
						fieldObjectId, (UInt16)nextLevel);
			MasterFieldObjectLevelUpgrade.Element useResource = MasterFieldObjectLevelUpgrade.Get(masterFieldObjectLevelUpgradeId);
			if (useResource == null) {
				throw new ArgumentException("invalid id " + fieldObjectId + " level " + nextLevel);
			}
			MasterFieldObjectLevelUpgrade.Type resourceType = useResource.ResourceType;
			uint resourceCost = useResource.ResourceQuantity;
			totalAmount = resourceCost;
            // Only materia upgrade costs are handled; any other resource type throws.
            if (resourceType != MasterFieldObjectLevelUpgrade.Type.Materia)
            {
                throw new ArgumentException("unsupported type " + resourceType);
            }
			result = HasEnoughResourcesToUpgrade(useResource, out shortageAmount);
            // The dry run returns the resource check as is, NotEnoughMateria included; the real
            // run goes on for NoError or NotEnoughMateria, since a materia shortage is paid with
            // crystals below.
            if (dryRun || (result != Error.NoError && result != Error.NotEnoughMateria))
            {
                return result;
            }
            Map.MapObject trainingCenter = map.GetTrainingCenter();
			if (trainingCenter == null) {
				throw new InvalidOperationException("no training center");
			}
			// The training center must be idle, in addition to the unit_upgrade_info check above.
			if (trainingCenter.state != Map.MapObject.State.Idle) {
				throw new InvalidOperationException("training center is busy " + trainingCenter.state);
			}
			long now = GetServerTime();
			var command = new ServerAPI.PlayerFieldMilitaryTrainingcenterUpgrade();
			ServerAPI.PlayerFieldMilitaryTrainingcenterUpgrade.Request request = command.request;
			request.event_time = now;
			request.master_field_object_id = fieldObjectId;
			// The end time is the server time plus the level's time to complete; the same value
			// goes to the upgrade info, the push and the training center.
			long endTime = now + useResource.TimeToComplete;
			player.SetUnitUpgradeInfo(fieldObjectId, nextLevel, endTime);
            if (result == Error.NotEnoughMateria)
            {
                // Only the missing materia is passed here; with enough materia the full cost is
                // subtracted instead.
                PayCrystalForShortage(Materia, (int)shortageAmount);
            }
            else
            {
                Materia.Subtract(resourceCost);
			}
			// UpdateAfter runs after the local state changes and before the command is queued.
			command.UpdateAfter();
			SusanooCommunicationEngine.GetInstance().AddCommand(command);
			// The push id is the training center's layout id, which
			// FinishSoldierLevelUpNowInternal uses to cancel it.
			Jalsato.Ville.LocalPushNotification.Schedule(endTime,
					MasterText.GetText(70000004u),
					trainingCenter.field_layout_id);
			trainingCenter.SetState(Map.MapObject.State.UnitUpgrading);
			trainingCenter.SetEndTime(endTime);
			return Error.NoError;
		}

        /// <summary>
        /// Prices the remaining upgrade time in crystals; the dry run stops after the affordability
        /// check, the real run completes the upgrade at once.
        /// </summary>
        private Error FinishSoldierLevelUpNowInternal(bool dryRun, out uint shortageAmount)
        {
            if (player.unit_upgrade_info == null)
            {
                throw new InvalidOperationException("no upgrading unit");
            }
			uint soldierFieldObjectId = player.unit_upgrade_info.master_field_object_id;
            uint requiredCrystals;
			long unused;
            bool hasEnoughCrystal = HasEnoughCrystalToBuyTime(player.unit_upgrade_info.end_time,
					out requiredCrystals, out shortageAmount,
					out unused);
			// Returned before any state changes, in both modes.
			if (!hasEnoughCrystal) {
				return Error.NotEnoughCrystal;
			}
			if (dryRun) {
				return Error.NoError;
			}
			
			Map.MapObject trainingCenter = map.GetTrainingCenter();
			if (trainingCenter == null) {
				throw new InvalidOperationException("no training center");
			}
			// The training center must show an upgrade in progress, matching unit_upgrade_info.
			if (trainingCenter.state != Map.MapObject.State.UnitUpgrading) {
				throw new InvalidOperationException("training center is not upgrading");
			}
			long now = GetServerTime();
			var command = new ServerAPI.PlayerFieldMilitaryTrainingcenterUpgradeShorten();
			ServerAPI.PlayerFieldMilitaryTrainingcenterUpgradeShorten.Request request = command.request;
			request.event_time = now;
			request.master_field_object_id = soldierFieldObjectId;
			Player.Unit upgradeSoldier = player.player_unit.Find(
					(u => u.master_field_object_id == soldierFieldObjectId));
			if (upgradeSoldier == null) {
				throw new InvalidOperationException("Soldier is not in user data id "
						+ soldierFieldObjectId);
			}
			// Applies the level-up at once and resets the same state UpdateUnitLevelupStatus
			// resets when the end time passes.
			upgradeSoldier.Upgrade();
			player.unit_upgrade_info = null;
			trainingCenter.SetState(Map.MapObject.State.Idle);
			request.crystal_after -= requiredCrystals;
			// The request's crystal_after, after the cost is deducted, becomes the player's
			// balance.
			SetPlayerCrystal(request.crystal_after);

			// The completion push scheduled by LevelupSoldierInternal is no longer needed, so it
			// is cancelled by the same id.
			Jalsato.Ville.LocalPushNotification.Cancel(trainingCenter.field_layout_id);
			SusanooCommunicationEngine.GetInstance().AddCommand(command);
			return Error.NoError;
		}
		
		/// <param name="debug">This is used to record appropriate statistics from client to server ad hoc,
		/// is passed down to server as is and is NOT interpreted in client.</param>
		private void SendSoldierSnapShot(long now, Map.Barrack barrack,
				Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo,
				string debug = "")
		{
			// Passing null crystal soldiers makes the request's flush_reserve_queue false.
			SendSoldierSnapShot(now, barrack, soldierInfo, null, debug);
		}

		/// <param name="debug">This is used to record appropriate statistics from client to server ad hoc,
		/// is passed down to server as is and is NOT interpreted in client.</param>
		private void SendSoldierSnapShot(long now, Map.Barrack barrack, Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo,
				ListEx<BarrackSoldierMakeData> crystalSoldiers, string debug = "")
		{
			// The snapshot time is moved forward to the latest barrack finish time if that is
			// later, and the queues are updated to that same time before the snapshot is taken.
			long latest = GetLatestFinishTime();
			if (latest > now) {
				now = latest;
			}
			UpdateProduceQueue(now);
			var command = new ServerAPI.PlayerFieldMilitaryBarrackTrain();
			ServerAPI.PlayerFieldMilitaryBarrackTrain.Request request = command.request;
			request.snapshot_time = now;
			request.crystal = player.crystal.Value;
			request.materia = player.materia.Value;
			request.flush_reserve_queue = (crystalSoldiers != null);
			// Crystal soldier entries carry each type's current level, looked up through
			// soldierInfo; a type missing from it throws KeyNotFoundException.
			if (crystalSoldiers != null) {
			request.crystal_soldier =
					new ServerAPI.PlayerFieldMilitaryBarrackTrain.Request.Soldier[crystalSoldiers.Count];
				for (int i = 0; i < crystalSoldiers.Count; i++) {
					request.crystal_soldier[i] = new ServerAPI.PlayerFieldMilitaryBarrackTrain.Request.Soldier();
					request.crystal_soldier[i].master_field_object_id = crystalSoldiers[i].fieldObjectId;
					request.crystal_soldier[i].quantity = crystalSoldiers[i].numMake;
					ushort fieldObjectLevel = MasterFieldObjectLevel.Get(
							soldierInfo[crystalSoldiers[i].fieldObjectId].MasterFieldObjectLevelId).FieldObjectLevel;
					request.crystal_soldier[i].field_object_level = fieldObjectLevel;
				}
			}
			// Every owned unit is reported with its quantity, accumulation and current level.
			request.soldier = new ServerAPI.PlayerFieldMilitaryBarrackTrain.Request.Soldier[player.player_unit.Count];
			for (int i = 0; i < player.player_unit.Count; i++) {
				Player.Unit unit = player.player_unit[i];
				request.soldier[i] = new ServerAPI.PlayerFieldMilitaryBarrackTrain.Request.Soldier();
				request.soldier[i].master_field_object_id = unit.master_field_object_id;
				request.soldier[i].quantity = unit.quantity;
				request.soldier[i].accumulation = unit.accumulation;
				ushort fieldObjectLevel = MasterFieldObjectLevel.Get(
						soldierInfo[unit.master_field_object_id].MasterFieldObjectLevelId).FieldObjectLevel;
				request.soldier[i].field_object_level = fieldObjectLevel;
			}
			request.produce_queue = barrack.SnapShot();
			request.debug_info = debug;
			// The barrack id is filled in by the onSend callback, when the command is actually
			// sent, rather than now.
			command.onSend = () => {
				request.produce_queue.barrack_id = barrack.field_layout_id;
			};
			SusanooCommunicationEngine.GetInstance().AddCommand(command);
		}
		
		/// <summary>
		/// Sends one snapshot per barrack, sharing a single soldierInfo built once.
		/// </summary>
		private void SendAllBarrackInfo(long now)
		{
			Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo = GetSoldierInfo();
			foreach (Map.Barrack barrack in map.GetBarrackList()) {
				SendSoldierSnapShot(now, barrack, soldierInfo, string.Empty);
			}
		}

		/// <summary>
		/// Sum of AvailableValue over every gate; 0 when there are no gates.
		/// </summary>
		private int GetAvailableGateValue()
		{
			int sum = 0;
			foreach (Map.Gate gate in map.GetGateList()) {
				sum += gate.AvailableValue;
			}
			return sum;
		}

		/// <summary>
		/// Advances soldier missions for one produced soldier and completes any mission that has
		/// reached its requirement.
		/// </summary>
		private void CompleteSoldierMissionIfNeeded(UInt32 soldierMasterFieldObjectId)
		{
			List<ServerAPI.Mission.Parameter> parameters = player.soldier_mission_parameters;
			if (parameters == null) {
				throw new InvalidOperationException("Mission parameters must not be null");
			}
			// The loop runs backward because completed parameters are removed with RemoveAt inside
			// it.
			for (int i = parameters.Count - 1; i >= 0; i--) {
				ServerAPI.Mission.Parameter parameter = player.soldier_mission_parameters[i];
				MasterMissionParameter.Element missionParameter =
						MasterMissionParameter.Get(parameter.master_mission_parameter_id);
				// Evaluation id 23 counts every soldier, while 16 counts only when Parameter1
				// equals this soldier's id.
				if (missionParameter.MasterMissionEvaluationId == 23
						|| (missionParameter.MasterMissionEvaluationId == 16
						&& missionParameter.Parameter1 == soldierMasterFieldObjectId) ) {
					++parameter.progress;
				}
				// This check runs for every parameter, including ones this soldier did not
				// advance, so any already met are completed too.
				if (parameter.progress >= parameter.requirement) {
					parameter.status = ServerAPI.Mission.Status.CompletedButUnseen;
					ServerAPI.PlayerFieldComplete.EventType eventType =
							missionParameter.MasterMissionEvaluationId == 23
							? ServerAPI.PlayerFieldComplete.EventType.MissionAcclaimComplete
							: ServerAPI.PlayerFieldComplete.EventType.MissionCompleteParameter;
					SendCompleteEvent(eventType, 0);
					player.soldier_mission_parameters.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// The unit count is increased first; a gate with room for this soldier's value is then
		/// looked for, and if none is found only a warning is logged and no soldier is placed.
		/// </summary>
		private void ProduceSoldier(UnityEngine.Vector3 position, UInt32 masterFieldObjectId)
		{
			player.IncreaseUnitQuantity(masterFieldObjectId);
			Player.Unit soldier = player.FindPlayerSoldier(masterFieldObjectId);
			Map.Gate gate = map.FindAvailableGate(soldier.masterFieldObject.Value);
			if (gate != null) {
				gate.AddSoldier(masterFieldObjectId);
				buildingEngine.AddBuildingSoldier(masterFieldObjectId, soldier.field_object_level, ref position, gate.id);
			} else {
				Jalsato.Ville.ErrorEngine.LogWarning("exceeds limit. no new soldier deployed " + masterFieldObjectId);
			}
		}

		private long GetLatestFinishTime()
		{
			// Returns 0 when there are no barracks, so SendSoldierSnapShot then keeps its own
			// time.
			long result = 0;
			foreach (Map.Barrack barrack in map.GetBarrackList()) {
				if (barrack.LastFinishTime > result) {
					result = barrack.LastFinishTime;
				}
			}
			return result;
		}

		private void UpdateProduceQueue(long now)
		{
			foreach (Map.Barrack barrack in map.GetBarrackList()) {
				// The gate value is read again for each barrack; each soldier a barrack produces
				// is placed, counted for missions and plays a sound.
				barrack.Update(now, GetAvailableGateValue(),
						(position, masterFieldObjectId) => {
					ProduceSoldier(position, masterFieldObjectId);
					CompleteSoldierMissionIfNeeded(masterFieldObjectId);
                    SusanooSoundEngine.GetInstance().Play(16u);
				});
			}
		}
	}
}
