/*
 * Handles building construction, upgrades and obstacle removal, trap restoring, and lord purchase,
 * upgrade and rune equipment on the player's map. Most operations follow the same sequence. First
 * they check master data and player balances, and a dry run returns at that point with the result.
 * Then they update local state and balances. Last, they queue a server command on
 * SusanooCommunicationEngine. Validation errors report a shortage amount so callers can show how
 * much is missing, and lord purchase and upgrade cover an orb shortage with crystals.
 */
using System;
using System.Collections.Generic;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Ville;
using UnityEngine;


namespace Jalsato.Service.Susanoo.UserData {
  public partial class Data {

    /// <summary>
    /// When upgradeMode is true, this prices and starts an upgrade to the next level. When it is
    /// false, it uses the current level's upgrade record to remove the object and sends an obstacle
    /// delete. A dry run performs every check and returns the resource result without changing
    /// anything, so callers can preview totalAmount, amountType and shortageAmount.
    /// </summary>
    Error UpgradeObjectInternal(Map.MapObject mapObject, bool upgradeMode, bool dryRun, out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType) {
      shortageAmount = 0;
      totalAmount = 0;
      amountType = MasterFieldObjectLevelUpgrade.Type.Materia;
      // A missing level row for the object's current level means the map and master data disagree,
      // so this throws instead of returning an Error.
      MasterFieldObjectLevel.Element objectLevelMaster = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(mapObject.master_field_object_id, mapObject.field_object_level);
      if (objectLevelMaster == null) {
        throw new InvalidOperationException("Invalid object " + mapObject + ". Could not get MasterFieldObjectLevel");
      }
      // In removal mode the current level's id is used for the cost lookup. Upgrade mode replaces
      // it with the next level's id further down.
      uint fieldObjectLevelId = objectLevelMaster.Id;
      Error result = Error.NoError;
      if (upgradeMode) {
        ushort maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(mapObject.master_field_object_id);
        if (maxLevel == 0) {
          throw new InvalidOperationException("Invalid object " + mapObject + ". Couldn't get maximum level");
        }
        // Example: an object at level 5 whose master maximum is 5 returns MaximumLevelReached
        // before the unlock check runs.
        if (mapObject.field_object_level >= maxLevel) {
          return Error.MaximumLevelReached;
        }
        // The unlock requirement is checked for the target level, one above the current level, and
        // IsUnlocked fills shortageAmount.
        result = IsUnlocked(mapObject.master_field_object_id, (ushort)(mapObject.field_object_level + 1), out shortageAmount);
        if (result != 0) {
          return result;
        }
        fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(mapObject.master_field_object_id, (ushort)(mapObject.field_object_level + 1));
      }
      MasterFieldObjectLevelUpgrade.Element masterUpgrade = MasterFieldObjectLevelUpgrade.Get(fieldObjectLevelId);
      if (masterUpgrade == null) {
        throw new InvalidOperationException("no master upgrade for " + mapObject + " upgradeMode: " + upgradeMode);
      }
      // These out values are set before the balance check, so callers get the cost even when the
      // result is a shortage error.
      totalAmount = masterUpgrade.ResourceQuantity;
      amountType = masterUpgrade.ResourceType;
      // This result is not returned yet. The alchemist check below can replace it, and only the
      // dry run returns it as is.
      result = HasEnoughResourcesToUpgrade(masterUpgrade, out shortageAmount);
      Map.MapObject alchemist;
      uint cost;
      // A busy alchemist takes precedence over a resource shortage. The cost and alchemist outputs
      // are not used here.
      if (!HasFreeAlchemistInternal(out cost, out alchemist)) {
        return Error.NoAlchemistAvailable;
      }

      // Everything above only reads state. Everything below pays, changes state and queues
      // commands.
      if (dryRun) {
        return result;
      }
      Map.AlchemistHouse alchemistHouse = null;
      // Objects whose upgrade is immediate do not take an alchemist, so alchemistHouse stays null
      // and no alchemist id is put in the request.
      if (!mapObject.IsUpgradeImmediate()) {
        alchemistHouse = AllocateAlchemist(mapObject);
      }

      long now = GetServerTime();

      //--resource area--
      if (mapObject.masterFieldObject.IsMateriaMine()) {
        // Materia is collected from a mine before its end time and state change below.
        GetMateriaFromResourceBuilding(mapObject, now);
      }
      //--resource area end--

      mapObject.SetEndTime(now + masterUpgrade.TimeToComplete);
      if (upgradeMode) {
        if (masterUpgrade.TimeToComplete > 0) {
          // A notification is only scheduled when there is time to wait for.
          LocalPushNotification.Schedule(now + masterUpgrade.TimeToComplete, MasterText.GetText(70000001), mapObject.field_layout_id);
        }
        mapObject.SetState(Map.MapObject.State.Upgrading);
        buildingEngine.SetState(mapObject.id, SusanooPlugin.State.Upgrading);
        if (mapObject is Map.Gate) {
          SetSoldierReadyNotification();
        }
        // This runs after the state is set to Upgrading, so an immediate upgrade goes through that
        // state and is completed here.
        if (mapObject.IsUpgradeImmediate()) {
          CompleteUpdateNow(mapObject);
        }
        PlayerFieldObjectLayoutUpgrade command = new PlayerFieldObjectLayoutUpgrade();
        PlayerFieldObjectLayoutUpgrade.Request request = command.request;
        request.event_time = now;
        // Payment happens after the request's event_time is set but before the command is queued,
        // so the local balance already reflects the cost when the command is sent.
        Pay(masterUpgrade);
        if (mapObject is Map.Barrack) {
          // A barrack being upgraded also has RefundSoldier applied to it.
          RefundSoldier(mapObject as Map.Barrack);
        }
        command.UpdateAfter();
        // The layout id and alchemist link are read when the command is sent, not now, so any
        // change to mapObject.field_layout_id before sending is picked up.
        command.onSend = () => {
          request.field_layout_id = mapObject.field_layout_id;
          if (alchemistHouse != null) {
            request.alchemist_house_id = alchemistHouse.field_layout_id;
            alchemistHouse.SetTargetFieldLayoutId(mapObject.field_layout_id);
          }
        };
        command.onReceive = (json) => {
          // 建築完了イベントはサーバレスポンスが来てからローカルでキューイング
          if (masterUpgrade.TimeToComplete == 0) {
            SendCompleteEvent(PlayerFieldComplete.EventType.BuildingUpgradeComplete, mapObject.field_layout_id, now);
          }
        };
        SusanooCommunicationEngine.GetInstance().AddCommand(command);
      } else {
        // Removal uses its own notification text and the Removing state, but otherwise follows the
        // same pay-then-queue order as an upgrade.
        if (masterUpgrade.TimeToComplete > 0) {
          LocalPushNotification.Schedule(now + masterUpgrade.TimeToComplete, MasterText.GetText(70000008), mapObject.field_layout_id);
        }
        mapObject.SetState(Map.MapObject.State.Removing);
        buildingEngine.SetState(mapObject.id, SusanooPlugin.State.Removing);
        PlayerFieldObjectObstacleDelete command = new PlayerFieldObjectObstacleDelete();
        PlayerFieldObjectObstacleDelete.Request request = command.request;
        // Unlike the upgrade request, the removal request takes the layout id immediately. Only
        // the alchemist id is set at send time.
        request.field_layout_id = mapObject.field_layout_id;
        request.event_time = now;
        Pay(masterUpgrade);
        command.UpdateAfter();
        command.onSend = () => {
          if (alchemistHouse != null) {
            request.alchemist_house_id = alchemistHouse.field_layout_id;
          }
        };
        SusanooCommunicationEngine.GetInstance().AddCommand(command);
      } // !upgradeMode

      return Error.NoError;
    }

    /// <summary>
    /// Compares GetPrice(masterUpgrade), not the raw ResourceQuantity, with the balance of the
    /// matching currency. Example: a price of 500 materia with 320 held gives NotEnoughMateria and
    /// a shortage of 180. A resource type other than materia, orb or crystal throws.
    /// </summary>
    Error HasEnoughResourcesToUpgrade(MasterFieldObjectLevelUpgrade.Element masterUpgrade, out uint shortageAmount) {
      if (masterUpgrade == null) {
        throw new ArgumentException("Master cannot be null");
      }
      uint requiredAmount = (uint)GetPrice(masterUpgrade);
      shortageAmount = 0;
      switch (masterUpgrade.ResourceType) {
        case MasterFieldObjectLevelUpgrade.Type.Materia:
          if (requiredAmount > GetPlayerMateria()) {
            shortageAmount = requiredAmount - (uint)GetPlayerMateria();
            return Error.NotEnoughMateria;
          }
          break;
        case MasterFieldObjectLevelUpgrade.Type.Orb:
          if (requiredAmount > GetPlayerOrb()) {
            shortageAmount = requiredAmount - (uint)GetPlayerOrb();
            return Error.NotEnoughOrb;
          }
          break;
        case MasterFieldObjectLevelUpgrade.Type.Crystal:
          if (requiredAmount > GetPlayerCrystal()) {
            shortageAmount = requiredAmount - (uint)GetPlayerCrystal();
            return Error.NotEnoughCrystal;
          }
          break;
        default:
          throw new InvalidOperationException("Unhandled masterUpgrade ResourceType " + masterUpgrade.ResourceType + " resourceQuantity" + masterUpgrade.ResourceQuantity);
      }
      return Error.NoError;
    }

    //Stateから終わるタイミングの残り時間からクリスタルの数を返す(計算してから購入に足りなかった時の為)
    uint RequiredCrystalToFinishState(Map.MapObject obj) {
      // The crystal count is derived from the time left until the object's end_time, measured
      // against server time.
      return (uint)Converter.TimeToCrystal(obj.end_time - GetServerTime());
    }

    /// <summary>
    /// Looks up the upgrade record for the given level. A missing record throws. The type and price
    /// are returned even when the result is a shortage error, so callers can display both.
    /// </summary>
    Error HasEnoughResourceInternal(
            uint fieldObjectId, int level,
            out MasterFieldObjectLevelUpgrade.Type type, out uint requiredAmount, out uint shortageAmount) {
      requiredAmount = 0;
      shortageAmount = 0;
      uint levelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId, (ushort)level);
      MasterFieldObjectLevelUpgrade.Element master = MasterFieldObjectLevelUpgrade.Get(levelId);
      if (master == null) {
        throw new ArgumentException("Invalid id " + fieldObjectId + " level " + level);
      }
      Error result = HasEnoughResourcesToUpgrade(master, out shortageAmount);
      type = master.ResourceType;
      // Uses the same GetPrice value that HasEnoughResourcesToUpgrade compared, so requiredAmount
      // and shortageAmount are consistent.
      requiredAmount = (uint)GetPrice(master);
      return result;
    }

    //残り時間からクリスタルを計算してクリスタルが足りているかを調べる
    bool HasEnoughCrystalToBuyTime(long endTime, out uint requiredCrystal, out uint shortageAmount, out long timeToComplete) {
      requiredCrystal = 0;
      shortageAmount = 0;
      timeToComplete = 0;
      // A timer that has already ended costs nothing: this returns true with every output at 0.
      long now = GetServerTime();
      if (endTime <= now) {
        return true;
      }
      // Example: endTime = 1300 and now = 1000 give 300 remaining. The crystals for that are
      // compared with the balance, and the difference is reported as the shortage.
      timeToComplete = endTime - now;
      requiredCrystal = (uint)Converter.TimeToCrystal(timeToComplete);
      if (requiredCrystal > GetPlayerCrystal()) {
        shortageAmount = requiredCrystal - (uint)GetPlayerCrystal();
        return false;
      }
      return true;
    }

    /// <summary>
    /// The purchase price is the level-1 upgrade record. The type and required amount are
    /// discarded.
    /// </summary>
    Error HasEnoughResourceToPurchase(uint fieldObjectId, out uint shortageAmount) {
      shortageAmount = 0;
      ushort level = 1;//一つ目の建物のLevel
      MasterFieldObjectLevelUpgrade.Type type;
      uint requiredAmount;
      return HasEnoughResourceInternal(fieldObjectId, level, out type, out requiredAmount, out shortageAmount);
    }

    /// <summary>
    /// Example: a maximum of 3 with 3 already placed gives TooManyBuildings, and max and current
    /// are returned for display.
    /// </summary>
    Error CheckMaxAndCurrentNumerOfBuildings(uint fieldObjectId, out int max, out int current) {
      CountMaxAndCurrentNumberOfBuildings(fieldObjectId, out max, out current);
      if (current >= max) {
        return Error.TooManyBuildings;
      }
      return Error.NoError;
    }

    /// <summary>
    /// Decides which object types occupy an alchemist while being built: fence, resource, artillery
    /// and nature objects, and every general facility except id 109000. An id missing from
    /// MasterFieldObject throws.
    /// </summary>
    bool IsAlchemistRequiredToConstruct(uint fieldObjectId) {
      MasterFieldObject.Element info = MasterFieldObject.Get(fieldObjectId);
      if (info == null) {
        throw new ArgumentException("Invalid id " + fieldObjectId + ". item is not registered in master shop");
      }
      return info.Type == MasterFieldObject.ObjectType.FENCE_FACILITY ||
             (info.Type == MasterFieldObject.ObjectType.GENERAL_FACILITY && info.Id != 109000u) ||
             info.Type == MasterFieldObject.ObjectType.RESOURCE_FACILITY ||
             info.Type == MasterFieldObject.ObjectType.ARTILLERY ||
             info.Type == MasterFieldObject.ObjectType.NATURE_OBJECT;
    }

    /// <summary>
    /// Places a new object on the map. When isPresent is true, the unlock check, the resource check
    /// and payment are all skipped. A dry run returns after the checks, with mapObject and
    /// alchemistHouse left null.
    /// </summary>
    Error ConstructInternal(uint fieldObjectId, int mapObjectId, Grid grid, bool dryRun, bool isPresent, long now, out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type type, out Map.MapObject mapObject, out Map.AlchemistHouse alchemistHouse) {
      shortageAmount = 0;
      totalAmount = 0;
      type = MasterFieldObjectLevelUpgrade.Type.Materia;
      mapObject = null;
      alchemistHouse = null;
      Error result = Error.NoError;
      if (!isPresent) {
        result = IsUnlocked(fieldObjectId, 1, out shortageAmount);
        if (result != 0) {
          return result;
        }
      }

      int max;
      int current;
      if (CheckMaxAndCurrentNumerOfBuildings(fieldObjectId, out max, out current) == Error.TooManyBuildings) {
        if (current >= max) {
          return Error.TooManyBuildings;
        }
      }

      totalAmount = 0;
      if (!isPresent) {
        // The outputs type, totalAmount and shortageAmount from this call decide the payment
        // branch below. When isPresent is true they stay Materia, 0 and 0.
        result = HasEnoughResourceInternal(fieldObjectId, 1, out type, out totalAmount, out shortageAmount);
      }

      uint cost;
      Map.MapObject alchemist;
      // Types that need no alchemist can be built even when every alchemist is busy.
      if (IsAlchemistRequiredToConstruct(fieldObjectId) && !HasFreeAlchemistInternal(out cost, out alchemist)) {
        return Error.NoAlchemistAvailable;
      }

      if (dryRun) {
        return result;
      }

      // map.Add sets the new object's end_time. An alchemist is only allocated when that end time
      // is in the future.
      mapObject = map.Add(mapObjectId, fieldObjectId, grid, now);
      if (IsAlchemistRequiredToConstruct(fieldObjectId) && mapObject.end_time > now) {
        alchemistHouse = AllocateAlchemist(mapObject);
      }

      if (!isPresent) {
        // With a shortage, the missing materia or orb is paid through PayCrystalForShortage.
        // Otherwise the full price comes out of the balance. Crystal costs are always taken in
        // full.
        switch (type) {
          case MasterFieldObjectLevelUpgrade.Type.Materia:
            if (shortageAmount > 0) {
              PayCrystalForShortage(Materia, (int)shortageAmount);
            }
            else {
              player.materia.Subtract(totalAmount);
            }
            break;
          case MasterFieldObjectLevelUpgrade.Type.Orb:
            if (shortageAmount > 0) {
              PayCrystalForShortage(Orb, (int)shortageAmount);
            }
            else {
              player.orb.Subtract(totalAmount);
            }
            break;
          case MasterFieldObjectLevelUpgrade.Type.Crystal:
            player.crystal.Subtract(totalAmount);
            break;
          default:
            throw new InvalidOperationException("unsupported type " + type);
        }
      }
      // An instant build stays as Map.Add made it (Idle): no alchemist will complete it.
      if (mapObject.end_time > now) {
        mapObject.SetState(Map.MapObject.State.Building);
        buildingEngine.SetState(mapObject.id, SusanooPlugin.State.Building);
      }
      return Error.NoError;
    }


    /// <summary>
    /// Converts the level-1 cost of an object, whatever its resource type, into crystals through
    /// RequiredCrystalForResource.
    /// </summary>
    uint GetValueInCrystal(uint fieldObjectId) {
      uint levelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId, (ushort)1);//必ずLv1
      MasterFieldObjectLevelUpgrade.Element master = MasterFieldObjectLevelUpgrade.Get(levelId);
      if (master == null) {
        throw new ArgumentException("Could not find master for fieldObjectId " + fieldObjectId);
      }
      return RequiredCrystalForResource(master.ResourceType, master.ResourceQuantity);
    }

    /// <summary>
    /// Sums the materia cost of each trap at its current level, and throws if any trap is priced in
    /// another resource, so amountType always ends as Materia. An empty list gives a total of 0 and
    /// no shortage. When isCrystalPayment is true, a materia shortage is allowed and the difference
    /// is taken from crystals.
    /// </summary>
    public Error RestoreTrapInternal(bool dryrun, List<Map.MapObject> traps, bool isCrystalPayment, out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType) {
      shortageAmount = 0;
      totalAmount = 0;
      amountType = MasterFieldObjectLevelUpgrade.Type.Materia;
      foreach (Map.MapObject trap in traps) {
        uint fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(trap.master_field_object_id, trap.field_object_level);
        MasterFieldObjectLevelUpgrade.Element masterUpgrade = MasterFieldObjectLevelUpgrade.Get(fieldObjectLevelId);
        if (masterUpgrade == null) {
          throw new ArgumentException("Trap is not registerd in Master Field Object Level Upgrade " + fieldObjectLevelId);
        }
        if (masterUpgrade.ResourceType != MasterFieldObjectLevelUpgrade.Type.Materia) {
          throw new ArgumentException("Resource type for trap is not Materia");
        }
        totalAmount += masterUpgrade.ResourceQuantity;
        amountType = masterUpgrade.ResourceType;
      }
      // Example: restoring traps costing 300 and 500 with 600 materia held returns
      // NotEnoughMateria with a shortage of 200, unless isCrystalPayment is set.
      if (totalAmount > GetPlayerMateria() && !isCrystalPayment) {
        shortageAmount = totalAmount - (uint)GetPlayerMateria();
        return Error.NotEnoughMateria;
      }
      if (dryrun) {
        return Error.NoError;
      }
      var command = new PlayerFieldObjectTrapRestore();
      // The traps lose their devastated flag and their ids are collected only when the command is
      // sent, not at this call.
      command.onSend = () => {
        List<ulong> idList = new List<ulong>();
        foreach (Map.MapObject trap in traps) {
          trap.SetDevastated(false);
          idList.Add(trap.field_layout_id);
        }
        command.request.field_layout_id_list = idList.ToArray();
      };
      // The shortfall is paid in crystals. Example: a total of 800 with 500 materia held spends
      // all 500 materia and MateriaToCrystal(300) crystals.
      if (totalAmount > player.materia.Value) {
        int cashAmout = (int)Converter.MateriaToCrystal(totalAmount - player.materia.Value);
        player.materia.Subtract(player.materia.Value);
        player.crystal.Subtract(cashAmout);
      }
      else {
        player.materia.Subtract(totalAmount);
      }
      command.UpdateAfter();
      SusanooCommunicationEngine.GetInstance().AddCommand(command);
      return Error.NoError;
    }

    /// <summary>
    /// Chooses the upgrade record whose CancelReturn amount is refunded. A lord square that is
    /// upgrading uses the lord's next level under the lord's id, and one that is repairing uses the
    /// lord's current level. Any other object uses its own level, plus one when it is Upgrading.
    /// Example: an object at level 3 that is Upgrading reads the level-4 record.
    /// </summary>
    void GetResourceCancelReturnAmountAndType(Map.MapObject obj, out MasterFieldObjectLevelUpgrade.Type type, out long cancelReturnAmount) {
      ushort level;
      uint fieldObjectLevelId;
      if (obj.IsLordSquare() && obj.state == Map.MapObject.State.UnitUpgrading) {
        // === Upgrading
        Player.Lord lord = player.GetLord(obj.lord_master_field_object_id);
        level = (ushort)(lord.field_object_level + 1);
        fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(obj.lord_master_field_object_id, level);
      }
      else if (obj.IsLordSquare() && obj.state == Map.MapObject.State.Repairing) {
        Player.Lord lord = player.GetLord(obj.lord_master_field_object_id);
        level = (ushort)(lord.field_object_level);
        fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(obj.lord_master_field_object_id, level);
      }
      else {
        level = obj.field_object_level;
        if (obj.state == Map.MapObject.State.Upgrading) {
          level++;
        }
        fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(obj.master_field_object_id, level);
      }
      MasterFieldObjectLevelUpgrade.Element info = MasterFieldObjectLevelUpgrade.Get(fieldObjectLevelId);
      if (info == null) {
        throw new InvalidOperationException("No master upgrade found. FieldObjectlevelid: " + fieldObjectLevelId + " Id: " + obj.id);
      }
      cancelReturnAmount = info.CancelReturn();
      type = info.ResourceType;
    }

    /// <summary>
    /// A public form of the private overload that also returns the cost's quantity and resource
    /// type from the upgrade record.
    /// </summary>
    public Error CanUpgradeLord(Map.MapObject square, out uint shortageAmount, out uint totalAmount, out MasterFieldObjectLevelUpgrade.Type amountType) {
      MasterFieldObjectLevelUpgrade.Element masterUpgrade;
      Error result = CanUpgradeLord(square, out shortageAmount, out masterUpgrade);
      totalAmount = masterUpgrade.ResourceQuantity;
      amountType = masterUpgrade.ResourceType;
      return result;
    }

    /// <summary>
    /// Accepts NotEnoughOrb as a valid state and covers the shortage with crystals. Any other
    /// validation error throws. Example: a cost of 1000 orbs with 600 held gives a shortage of 400,
    /// so OrbToCrystal(400) crystals are spent and 600 orbs are subtracted.
    /// </summary>
    public void UpgradeLord(Map.MapObject square) {
      uint shortageOrb;
      MasterFieldObjectLevelUpgrade.Element masterUpgrade;
      Error result = CanUpgradeLord(square, out shortageOrb, out masterUpgrade);
      if (result != Error.NoError && result != Error.NotEnoughOrb) {
        throw new InvalidOperationException("Failed to validate lord purchase due to " + result);
      }
      long now = GetServerTime();
      PlayerFieldLordUpgrade command = new PlayerFieldLordUpgrade();
      command.request.master_field_object_id = square.lord_master_field_object_id;
      command.request.event_time = now;
      if (result == Error.NotEnoughOrb) {
        long shortageCrystal = Converter.OrbToCrystal((uint)shortageOrb);
        // This check happens before either balance is changed, so a failure here leaves both
        // currencies untouched.
        if (shortageCrystal > player.crystal.Value) {
          throw new InvalidOperationException("insufficient crystal. required " + shortageCrystal);
        }
        player.crystal.Subtract(shortageCrystal);
      }
      player.orb.Subtract(masterUpgrade.ResourceQuantity - shortageOrb);
      command.UpdateAfter();

      square.SetEndTime(now + masterUpgrade.TimeToComplete);
      // The state is set before SetMasterToLord, so the lord's master record is switched to its
      // upgrading value of 1.
      square.SetState(Map.MapObject.State.UnitUpgrading);
      SetMasterToLord(square);
      SusanooCommunicationEngine.GetInstance().AddCommand(command);

      LocalPushNotification.Schedule(now + masterUpgrade.TimeToComplete, MasterText.GetText(70000006), square.field_layout_id);
    }

    /// <summary>
    /// Undoing the upgrade refunds through Refund, resets the timer and state, and cancels the
    /// notification. A square that is not in UnitUpgrading state is ignored without error.
    /// </summary>
    void CancelLordUpgrade(Map.MapObject square) {
      if (square == null) {
        throw new ArgumentException("Lord square must not be null");
      }
      if (square.state != Map.MapObject.State.UnitUpgrading) {
        return;
      }
      if (square.master_field_object_id == 0) {
        throw new ArgumentException("Lord is not attached");
      }
      PlayerFieldLordUpgradeCancel command = new PlayerFieldLordUpgradeCancel();
      command.request.master_field_object_id = square.lord_master_field_object_id;
      command.request.event_time = GetServerTime();
      Refund(square);
      command.UpdateAfter();
      SusanooCommunicationEngine.GetInstance().AddCommand(command);
      square.SetEndTime(0);
      square.SetState(Map.MapObject.State.Idle);
      LocalPushNotification.Cancel(square.field_layout_id);
    }

    /// <summary>
    /// Finishes the lord upgrade at once for crystals priced from the remaining time. The lord's
    /// level is raised locally and the square returns to Idle. A square that is not upgrading only
    /// logs a warning.
    /// </summary>
    void FinishLordUpgradeNow(Map.MapObject square) {
      if (square == null) {
        throw new ArgumentException("Lord square must not be null");
      }
      if (square.state != Map.MapObject.State.UnitUpgrading) {
        ErrorEngine.LogWarning("Lord is not being upgraded. Doing nothing");
        return;
      }
      if (square.master_field_object_id == 0) {
        throw new ArgumentException("Lord is not attached");
      }
      Player.Lord lord = player.GetLord(square.lord_master_field_object_id);
      if (lord == null) {
        throw new InvalidOperationException("Lord object not found in user data");
      }
      long now = GetServerTime();
      PlayerFieldLordUpgradeShorten command = new PlayerFieldLordUpgradeShorten();
      command.request.master_field_object_id = square.lord_master_field_object_id;
      // The crystal cost is taken from end_time minus the current server time, so it is computed
      // before end_time is reset below.
      player.crystal.Subtract(Converter.TimeToCrystal(square.end_time - now));
      command.request.event_time = now;
      command.UpdateAfter();
      SusanooCommunicationEngine.GetInstance().AddCommand(command);

      lord.UpgradeLevel();
      square.SetEndTime(0);
      square.SetState(Map.MapObject.State.Idle);
      LocalPushNotification.Cancel(square.field_layout_id);
    }

    /// <summary>
    /// Refreshes the master record of each lord that sits on a lord square, using each square's
    /// current state.
    /// </summary>
    public void SetMasterToLords() {
      List<Map.MapObject> squares = map.GetLordSquareList();
      foreach (Map.MapObject square in squares) {
        SetMasterToLord(square);
      }
    }

    public void SetMasterToLord(Map.MapObject square) {
      Player.Lord lord = player.GetLord(square.lord_master_field_object_id);
      if (lord != null) {
        // Passes 1 while the square's lord is upgrading and 0 otherwise. A square with no matching
        // lord is skipped.
        ushort upgrade = square.state == Map.MapObject.State.UnitUpgrading ? (ushort)1 : (ushort)0;
        lord.SetMaster(upgrade);
      }
    }


    /// <summary>
    /// Only LORD-type ids are accepted. As in UpgradeLord, an orb shortage is paid in crystals, and
    /// any other validation error throws. The lord is added locally after its command has been
    /// queued.
    /// </summary>
    public void PurchaseLord(uint fieldObjectId) {
      MasterFieldObject.Element info = MasterFieldObject.Get(fieldObjectId);
      if (info == null || info.Type != MasterFieldObject.ObjectType.LORD) {
        throw new InvalidOperationException("Invalid id. id = " + fieldObjectId);
      }
      uint shortageOrb;
      uint price;
      Error result = CanPurchaseLord(fieldObjectId, out shortageOrb, out price);
      if (result != Error.NoError && result != Error.NotEnoughOrb) {
        throw new InvalidOperationException("Failed to validate lord purchase due to " + result);
      }
      PlayerFieldLordAdd command = new PlayerFieldLordAdd();
      command.request.master_field_object_id = fieldObjectId;
      if (result == Error.NotEnoughOrb) {
        long shortageCrystal = Converter.OrbToCrystal((uint)shortageOrb);
        if (shortageCrystal > player.crystal.Value) {
          throw new InvalidOperationException("insufficient crystal. required " + shortageCrystal);
        }
        player.crystal.Subtract(shortageCrystal);
      }
      // The orbs actually held are spent, and the crystals above cover the rest. Example: a price
      // of 800 with a shortage of 300 subtracts 500 orbs.
      player.orb.Subtract((uint)price - shortageOrb);
      command.UpdateAfter();

      SusanooCommunicationEngine.GetInstance().AddCommand(command);

      player.AddLord(fieldObjectId);
    }

    public int GetLordCount() {
      return player.lord.Count;
    }

    /// <summary>
    /// Builds one dictionary per owned lord for the UI and wraps it in LordData. The list is sorted
    /// in ascending display order. A lord missing any of its master rows throws.
    /// </summary>
    public ListEx<LordData> GetLordData() {
      ListEx<LordData> lordData = new ListEx<LordData>();
      foreach (Player.Lord lord in player.lord) {
        MasterFieldObject.Element lordObject = MasterFieldObject.Get(lord.master_field_object_id);
        MasterFieldObjectLevel.Element lordLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(lord.master_field_object_id, lord.field_object_level);
        if (lordLevel == null) {
          throw new InvalidOperationException("invalid lord id " + lord.master_field_object_id + " level " + lord.field_object_level);
        }
        MasterFieldLordLevel.Element lordRune = MasterFieldLordLevel.Get(lordLevel.Id);
        if (lordObject == null || lordRune == null) {
          throw new InvalidOperationException("invalid lord id " + lord.master_field_object_id);
        }
        Dictionary<string, object> d = new Dictionary<string, object>();
        d["fieldObjectId"] = lord.master_field_object_id;
        d["name"] = lordObject.NameLwf;
        d["jName"] = MasterText.GetText(lordObject.Name);
        d["numLv"] = (int)lord.field_object_level;
        d["isNew"] = lord.new_lord;
        d["numEnableRune"] = (int)lordRune.RuneSlotNum;
        // Three rune slots default to 0, and attached runes overwrite them in order. A lord with
        // more than three attached entries also gets equipRune4 and later keys.
        d["equipRune1"] = 0UL;
        d["equipRune2"] = 0UL;
        d["equipRune3"] = 0UL;
        for (int i = 0; i < lord.rune_attached.Count; ++i) {
          d["equipRune" + (i + 1)] = lord.rune_attached[i];
        }
        d["displayOrder"] = MasterFieldLord.Get(lord.master_field_object_id).DisplayOrder;
        LordData data = new LordData(d);
        lordData.Add(data);
      }
      lordData.Sort((LordData a, LordData b) =>
          a.getDisplayOrder().CompareTo(b.getDisplayOrder()));
      return lordData;
    }

    /// <summary>
    /// Puts a rune in one slot and swaps out any rune already there. A rune equipped on any lord is
    /// rejected.
    /// </summary>
    public void EquipRune(uint masterLordId, int equipNum, ulong playerRuneId) {
      Player.Lord lord = player.GetLord(masterLordId);
      if (lord == null) {
        throw new ArgumentException("Invalid id " + masterLordId);
      }
      Player.Rune rune = player.GetRune(playerRuneId);
      if (rune == null) {
        throw new ArgumentException("invalid id " + playerRuneId);
      }
      if (player.IsRuneEquipped(playerRuneId)) {
        throw new ArgumentException("invalid id " + playerRuneId);
      }
      // Pads the slot list with empty entries up to the target index. Example: with 1 slot and
      // equipNum 2, two zeros are added to make 3 slots.
      while (lord.rune_attached.Count <= equipNum) {
        lord.rune_attached.Add(0);
      }
      ulong previous = lord.rune_attached[equipNum];
      lord.rune_attached[equipNum] = (uint)playerRuneId;
      PlayerFieldRuneSet command = new PlayerFieldRuneSet();
      command.request.master_field_object_id = masterLordId;
      command.request.position = (byte)equipNum;
      command.rune = rune;
      // The replaced rune id is sent as unset_player_rune_id so the server detaches it in the same
      // request. An empty slot sends no unset.
      if (previous != 0) {
        command.request.unset_player_rune_id = previous;
      }
      command.onSend = () => {
      };
      SusanooCommunicationEngine.GetInstance().AddCommand(command);
    }

    public void DisarmRune(uint masterLordId, int equipNum) {
      Player.Lord lord = player.GetLord(masterLordId);
      if (lord == null) {
        throw new ArgumentException("Invalid id " + masterLordId);
      }
      // Disarming an empty slot throws.
      if (lord.rune_attached[equipNum] == 0) {
        throw new ArgumentException("invalid position " + equipNum);
      }
      ulong previous = lord.rune_attached[equipNum];
      lord.rune_attached[equipNum] = 0;
      PlayerFieldRuneUnset command = new PlayerFieldRuneUnset();
      command.request.player_rune_id = previous;
      command.onSend = () => {
      };
      SusanooCommunicationEngine.GetInstance().AddCommand(command);
    }

    public void MarkLordAsRead(uint masterLordId) {
      Player.Lord lord = player.GetLord(masterLordId);
      if (lord == null) {
        throw new ArgumentException("invalid id " + masterLordId);
      }
      // An already-read lord sends no command, so repeated calls are cheap.
      if (!lord.new_lord) {
        return;
      }
      lord.SetIsNew(false);
      PlayerFieldLordRead command = new PlayerFieldLordRead();
      command.request.master_field_object_id = masterLordId;
      SusanooCommunicationEngine.GetInstance().AddCommand(command);
    }


    public int GetNumberOfNewLord() {
      int newNum = 0;
      foreach (Player.Lord lord in player.lord) {
        if (lord.IsNew()) {
          newNum++;
        }
      }
      return newNum;
    }

    /// <summary>
    /// Returns the number of rune slots for the lord's current level. GetLordLevel throws for a
    /// lord the player does not own.
    /// </summary>
    public int GetRuneEquipFieldNumber(uint masterLordId) {
      MasterFieldObject.Element lordObject = MasterFieldObject.Get(masterLordId);
      MasterFieldObjectLevel.Element lordLevel = MasterFieldObjectLevel.GetByFieldObjectIdAndLevel(masterLordId, (ushort)GetLordLevel(masterLordId));
      if (lordLevel == null) {
        throw new InvalidOperationException("invalid lord id " + masterLordId + " level " + GetLordLevel(masterLordId));
      }
      MasterFieldLordLevel.Element lordRune = MasterFieldLordLevel.Get(lordLevel.Id);
      if (lordObject == null || lordRune == null) {
        throw new InvalidOperationException("invalid lord id " + masterLordId);
      }
      return lordRune.RuneSlotNum;
    }

    public int GetLordLevel(uint masterLordId) {
      Player.Lord lord = player.GetLord(masterLordId);
      if (lord == null) {
        throw new ArgumentException("Invalid id " + masterLordId);
      }
      return lord.field_object_level;
    }

    /// <summary>
    /// Returns the highest level in master data that IsUnlocked currently allows, starting at 1. An
    /// empty level list gives 1. Example: levels 1 to 5 with 1 to 3 unlocked give 3.
    /// </summary>
    public ushort GetLordLevelMax(uint masterFieldObjectId) {
      List<MasterFieldObjectLevel.Element> list = MasterFieldObjectLevel.GetList(masterFieldObjectId);
      ushort maxLevel = 1;
      uint dummy;
      foreach (MasterFieldObjectLevel.Element element in list) {
        if (maxLevel < element.FieldObjectLevel &&
            IsUnlocked(masterFieldObjectId, element.FieldObjectLevel, out dummy) == Error.NoError) {
          maxLevel = element.FieldObjectLevel;
        }
      }
      return maxLevel;
    }

    /// <summary>
    /// The checks run in this order: unlock, ownership, the level-1 upgrade record, then an
    /// orb-only price. A non-orb price throws. The price is returned even on NotEnoughOrb. Example:
    /// a price of 800 with 500 orbs held gives a shortage of 300.
    /// </summary>
    public Error CanPurchaseLord(uint fieldObjectId, out uint shortage, out uint price) {
      shortage = 0;
      price = 0;
      Error error = IsUnlocked(fieldObjectId);
      if (error != Error.NoError) {
        return error;
      }
      if (player.IsLordAlreadyPurchased(fieldObjectId)) {
        return Error.LordAlreadyOwned;
      }
      uint levelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId, 1);
      MasterFieldObjectLevelUpgrade.Element master = MasterFieldObjectLevelUpgrade.Get(levelId);
      if (master == null) {
        throw new ArgumentException("no master upgrade for " + fieldObjectId);
      }
      if (master.ResourceType != MasterFieldObjectLevelUpgrade.Type.Orb) {
        throw new ApplicationException("unexpected resource type " + master.ResourceType);
      }
      price = master.ResourceQuantity;
      if (player.orb.Value < master.ResourceQuantity) {
        shortage = master.ResourceQuantity - (uint)player.orb.Value;
        return Error.NotEnoughOrb;
      }
      return Error.NoError;
    }
  }//public class Data
}
