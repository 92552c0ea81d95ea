/*
 * Handles rune and reward actions for the player: finishing or cancelling rune repairs at a
 * blacksmith, the treasure box lottery, selling and favoriting runes, serial and invitation codes,
 * social sharing, and Google Play Games achievements. Most actions come in pairs. A Can method
 * computes cost, shortage or leftover and an Error without changing anything. The matching action
 * method calls it, updates player and map state locally at once, and then queues a command on
 * SusanooCommunicationEngine. Request fields that need layout ids or rune ids are filled in onSend
 * callbacks. The serial-code methods share isSendingCode, cachedCodeData, cachedCodeDataSuccess
 * and campaignType, so a send must be followed by reading its result before another send is
 * allowed.
 */
using System;
using System.Collections.Generic;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Social;

namespace Jalsato.Service.Susanoo.UserData {
    public partial class Data
    {
        /// <summary>
        /// 鍛冶屋の修理を即時完了するのに必要なクリスタルの数を求める。
        /// 足りなければ不足数を求め、NotEnoughCrystal を返す。
        /// </summary>
        public Error CanFinishRuneRepairNow(
            RuneData runeData, 
            out int required, 
            out int shortage
        )    
        {
            // Both outputs start at zero, so a caller sees 0 for each on the IllegalState path as
            // well.
            required = 0;
            shortage = 0;

            // If no blacksmith holds this rune, the rune is not under repair; this is reported as
            // IllegalState with both outputs left at zero.
            Map.Blacksmith blacksmith = map.FindBlacksmith(runeData.getRune());
            if (blacksmith == null) {
                return Error.IllegalState;
            }
            
            long now = GetServerTime();
            Player.Rune rune = runeData.getRune();
            // Remaining repair time in server-time units. Converter.TimeToCrystal turns it into a
            // crystal price, and Convert.ToInt32 throws OverflowException if that price does not
            // fit in an int.
            long delta = blacksmith.end_time - now;

            required = Convert.ToInt32(Converter.TimeToCrystal(delta));
            // Example: required 30 with 20 crystals gives shortage 10 and NotEnoughCrystal; with
            // 30 or more crystals the result is NoError and shortage stays 0.
            if (required > player.crystal.Value)
            {
                //不足を計測
                shortage = required - (int)player.crystal.Value;
                return Error.NotEnoughCrystal;
            }
            return Error.NoError;
        }

        /// <summary>
        /// 修理しなおす時は、最大まで短縮して修理（クリスタル消費）
        /// </summary>
        public Error FinishRuneRepairNow(RuneData runeData){
            int required, shortage;
            // The price is recomputed at the current server time. Any result other than NoError,
            // including NotEnoughCrystal, throws instead of returning, so callers are expected to
            // check CanFinishRuneRepairNow first.
            Error error = CanFinishRuneRepairNow(runeData, out required, out shortage);
            if (error != Error.NoError) {
                throw new InvalidOperationException("cannot finish now" + error);
            }
            Player.Rune rune = runeData.getRune();
            Map.Blacksmith blacksmith = map.FindBlacksmith(rune);
            if (blacksmith == null) {
                throw new InvalidOperationException("no black smith");
            }

            long now = GetServerTime();
            // The repair is completed locally before the server command is queued; the server
            // receives the event time captured just above.
            blacksmith.FinishRepair();
 
			PlayerFieldRuneRepairShorten finishCommand =  new PlayerFieldRuneRepairShorten();
			finishCommand.request.event_time = now;
			// The layout id is read when the command is actually sent, not when it is created.
			finishCommand.onSend = delegate() {
				finishCommand.request.field_layout_id = blacksmith.field_layout_id;
			};
            
			// Crystals are deducted locally by exactly the amount computed in
			// CanFinishRuneRepairNow.
			player.crystal.Subtract(required);
			finishCommand.UpdateAfter(); // サーバー通信した場合はUI更新
			SusanooCommunicationEngine.GetInstance().AddCommand(finishCommand);
            // Once repair finishes, the rune's whole quantity becomes usable again and its repair
            // flag is cleared for the UI.
            runeData.setNumUsable(rune.quantity);
            runeData.setIsRepair(false);
			
			// The local push notification for this blacksmith's layout id is cancelled because the
			// repair no longer ends at its scheduled time.
			LocalPushNotification.Cancel(blacksmith.field_layout_id);
            return Error.NoError;
		}
        
        public Error CanCancelRuneRepair(RuneData runeData, out int refund, out int leftOver)
        {
            refund = 0;
            leftOver = 0;

            Player.Rune rune = runeData.getRune();

            Map.Blacksmith blacksmith = map.FindBlacksmith(rune);
            if (blacksmith == null) {
                return Error.IllegalState;
            }

            // The refund is derived from the rune's RepairCost. It is computed before the storage
            // check, so the refund output is filled even when NotEnoughStorage is returned.
            refund = Converter.RuneRepairCancelToRefund(rune.RepairCost);

            //枠チェック
            if (player.orb.Value + refund > player.orb.Limit)
            {
                // Measured against orb.Limit: Value 500 plus refund 700 with Limit 1000 gives leftOver 200.
                leftOver = (int)(player.orb.Value + refund - player.orb.Limit); //有り余る分
                
                return Error.NotEnoughStorage;
            }
            
            // NoError means the whole refund fits under orb.Limit and leftOver stays 0.
            return Error.NoError; //鍛冶屋を売却し、元に戻す処理に移る
        }
        
        /// <summary>
        /// Overload for callers that only need the leftover amount; the refund is computed and
        /// discarded.
        /// </summary>
        public Error CanCancelRuneRepair(RuneData runeData, out int leftOver)
        {
            int refund;
            return CanCancelRuneRepair(runeData,out refund, out leftOver);
        }
    
        public Error CancelRuneRepair(RuneData runeData)
        {
            int refund, leftOver;  //有り余った分を求める
            // NotEnoughStorage does not stop the cancellation here: the repair is still cancelled,
            // and only the part of the refund that fits under the limit is credited.
            Error error = CanCancelRuneRepair(runeData, out refund, out leftOver);
            if (error != Error.NoError && error != Error.NotEnoughStorage) {
                return error;
            }
            
            Player.Rune rune = runeData.getRune();
            Map.Blacksmith blacksmith = map.FindBlacksmith(rune);
            // No null check is needed because CanCancelRuneRepair returns IllegalState, which
            // exits above, whenever no blacksmith is found.
            blacksmith.CancelRepair();
           
            // ui
            runeData.setIsRepair(false);
            LocalPushNotification.Cancel(blacksmith.field_layout_id);
            long now = GetServerTime();
			
			// サーバ
			PlayerFieldRuneRepairCancel cancelCommand =  new PlayerFieldRuneRepairCancel();
			cancelCommand.request.event_time = now;
			cancelCommand.onSend = delegate() {
				cancelCommand.request.field_layout_id = blacksmith.field_layout_id;
			};
			
			// Adding refund minus leftOver fills the orbs at most up to Limit. Example: Value 900,
			// refund 300, Limit 1000 gives leftOver 200, so 100 is added and the extra 200 is
			// dropped.
			player.orb.Add(refund - leftOver);
			cancelCommand.UpdateAfter();
			SusanooCommunicationEngine.GetInstance().AddCommand(cancelCommand);
			return Error.NoError;
        }
	    
        /// <summary>
        /// Returns the repairing blacksmith as a MapObject, or null when the rune is not being
        /// repaired.
        /// </summary>
        public Map.MapObject FindBlacksmith(RuneData runeData){
            Player.Rune rune = runeData.getRune();
            Map.Blacksmith mapObject = map.FindBlacksmith(rune);
            return mapObject;
        }

        /// <summary>
        /// Throws for an unknown rune id. For a known id it scans each lord's rune_attached list
        /// and returns the first lord holding it, or null if no lord has it equipped.
        /// </summary>
        public Player.Lord GetLordDataByEquipRuneId(ulong playerRuneId) {
            Player.Rune equipRune = player.GetRune(playerRuneId);
            if (equipRune == null) {
                throw new ArgumentException("invalid id " + playerRuneId);	
            }
            foreach( Player.Lord lord in player.lord) {
                if (lord.rune_attached != null) {
                    foreach(ulong id in lord.rune_attached) {
                        if(id == playerRuneId) {
                            return lord;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Repeated calls are harmless: only the first call for a new rune clears the flag and
        /// queues the read command; later calls return early.
        /// </summary>
        public void MarkRuneAsRead(ulong playerRuneId) {
            Player.Rune rune = player.GetRune(playerRuneId);
            if (rune == null) {
                throw new ArgumentException("invalid id " + playerRuneId);	
            }
            if (!rune.new_rune) { return; }
            rune.new_rune = false;
            
            PlayerFieldRuneRead command = new PlayerFieldRuneRead();
            command.request.player_rune_id = playerRuneId;
            SusanooCommunicationEngine.GetInstance ().AddCommand (command);
        }

        public int GetNumberOfNewRune() {
            int count = 0;
            // Counts runes whose IsNew() is true; this is a plain scan of the whole list on every
            // call.
            foreach (Player.Rune rune in player.rune) {
                if (rune.IsNew()) {
                    ++count;
                }
            }
            return count;
        }

        public int GetRemainTreasureBox() {
            // Number of boxes still waiting in the treasure queue.
            return player.treasureQueue.Count;
        }
        
        /// <summary>
        /// 今回いけるかどうかを、orb の有無で判定する
        /// </summary>
        public bool CanLotteryOrb() {
            // An empty queue returns false before Peek is reached; otherwise the head box decides
            // whether orbs may be used.
            var remains = player.treasureQueue.Count;
            if (remains == 0) {
                return false;
            }
            var treasureQueue = player.treasureQueue.Peek();
            return treasureQueue.CanUseOrb;
        }

       /// <summary>
        /// 相場を求める
        /// </summary>
        private int GetTreasureLotteryCost(IResource resource, out int shortage)
        {
            shortage = 0;
            // Only Orb and Crystal are supported; any other IResource throws.
            if (resource is Orb == false && resource is Crystal == false) {
                throw new InvalidOperationException("unsupported resource. " + resource);
            }
            var isCrystal = resource is Crystal;
            // The master field object id depends on the currency. The price level is the head
            // box's OpenedCount, so the same box's price can change as that count changes.
            uint fieldObjectId = isCrystal ? 162000U : 910000U;
            int count = player.treasureQueue.Peek().OpenedCount;
            uint fieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId, (ushort)count);
            MasterFieldObjectLevelUpgrade.Element element = MasterFieldObjectLevelUpgrade.Get(fieldObjectLevelId);
            if (element == null) {
                throw new InvalidOperationException("no master upgrade for " + fieldObjectLevelId);
            }
            // The master row's resource type must match the requested currency; a mismatch throws
            // instead of charging in the wrong currency.
            if ((isCrystal  && element.ResourceType != MasterFieldObjectLevelUpgrade.Type.Crystal )
            ||	(!isCrystal && element.ResourceType != MasterFieldObjectLevelUpgrade.Type.Orb     )
            ){
                throw new InvalidOperationException("unexpected resource type. " + element); 
            }

            //不足あり
            if (resource.Value < element.ResourceQuantity) {
                shortage = Convert.ToInt32(element.ResourceQuantity - resource.Value);
            }
            return Convert.ToInt32(element.ResourceQuantity);
        }
        
        public int GetTreasureLotteryCostByOrb(out int shortage) {
            // Price of the next lottery paid in orbs, plus any orb shortage.
            return GetTreasureLotteryCost(player.orb, out shortage);
        }
        
        public int GetTreasureLotteryCostByCrystal(out int shortage)
        {
            // Price of the next lottery paid in crystals, plus any crystal shortage.
            return GetTreasureLotteryCost(player.crystal, out shortage);
        }

        /// <summary>
        /// 最初の一回目。 まだ開けていない状態から始まる
        /// </summary>
        public void FirstTreasureLottery(Action<bool, TreasureQueue.BoxType,ListEx<TreasureRuneData>> func)
        {
            // Reads the head box without removing it and calls the callback synchronously with its
            // opened flag, its rarity and the rune data built from it.
            TreasureQueue treasureQueue = player.treasureQueue.Peek();
            func(IsTreasureBoxOpened(), treasureQueue.box_rarity, MakeTreasureRuneDataList(treasureQueue));
        }
        
        /// <summary>
        /// 開けた（けど逆確前）
        /// </summary>
        private bool IsTreasureBoxOpened()
        {
            // Reads the head box, so the treasure queue must not be empty.
            return player.treasureQueue.Peek().IsOpened;
        }

        /// <summary>
        /// ボックスを開ける。
        /// 不正防止のためサーバーに伝える必要がある。
        /// つまり通信が発生する。
        /// </summary>
        public void OpenTreasureBox()
        {
            // Only queues the open command for the head box; no local queue state is changed here.
            TreasureQueue treasureQueue = player.treasureQueue.Peek();
            PlayerTreasureOpen command = new PlayerTreasureOpen();
            command.request.treasure_queue_id = treasureQueue.id;
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }

        /// <summary>
        /// ゲンナイ箱から報酬を受け取る。通信あり
        /// </summary>
        public void GetTreasure()
        {
            // The head box is removed, and its prize rune is added to the player's runes at once,
            // before the server replies.
            TreasureQueue treasureQueue = player.treasureQueue.Dequeue();
            MasterTreasurePrize.Element element = MasterTreasurePrize.Get(treasureQueue.stock_prize_id);

            // The rune's master id comes from the box's stock prize entry in MasterTreasurePrize.
            Player.Rune obtained = Player.Rune.Build(element.MasterFieldLordRuneId, 0UL, 0);
            player.rune.Add(obtained);
 
            PlayerTreasureClose command = new PlayerTreasureClose();
            command.request.treasure_queue_id = treasureQueue.id;
            command.request.event_time = GetServerTime();

            // When the reply arrives, the server's player_rune_id is written into the rune added
            // above; until then the rune keeps the id value that Build gave it.
            command.onReceive = delegate(string json) {
                if (obtained != null) {
                    var response = command.ToObject(json);
                    ulong playerRuneId = response.player_rune_id;
                    obtained.player_rune_id = playerRuneId;
                }
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }

        /// <summary>
        /// 通常の抽選。通信待ち無し
        /// </summary>
        public void NextTreasureLottery(Action<TreasureQueue.BoxType,ListEx<TreasureRuneData>> func)
        {
            // Same as FirstTreasureLottery but without the opened flag; it runs synchronously with
            // no communication.
            TreasureQueue treasureQueue = player.treasureQueue.Peek();
            func(treasureQueue.box_rarity, MakeTreasureRuneDataList(treasureQueue));
        }

        /// <summary>
        /// リトライ。orb か crystal の指示が客から入る
        /// </summary>
        private void RetryTreasureLottery(IResource resource, Action<TreasureQueue.BoxType, ListEx<TreasureRuneData>> func)
        {
            int shortage;
            // The price is recomputed here. The shortage output is not used; the explicit
            // comparison below rejects a payment that is too small.
            int cost = GetTreasureLotteryCost(resource, out shortage);
            if (cost > resource.Value) {
                throw new InvalidOperationException("insufficient resource: " + resource);
            }
            // The head box is removed and the currency charged before the server answers.
            TreasureQueue treasureQueue = player.treasureQueue.Dequeue();
            PlayerTreasureRelottery command = new PlayerTreasureRelottery();
            command.request.treasure_queue_id = treasureQueue.id;
            command.request.is_crystal = resource is Crystal;
            resource.Subtract(cost);
            command.UpdateAfter();
            command.onReceive = delegate(string json) {
                // The server's JSON replaces the whole treasure queue, and the new head is passed
                // to func. So func runs only after the reply, unlike in NextTreasureLottery.
                player.treasureQueue = TreasureQueue.Load(json);
                TreasureQueue treasureQueue2 = player.treasureQueue.Peek();
                func(treasureQueue2.box_rarity, MakeTreasureRuneDataList(treasureQueue2));
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }
        
        /// <summary>
        /// orbを使ってやり直す。
        /// 回数制限あり。
        /// </summary>
        public void RetryTreasureLotteryWithOrb(Action<TreasureQueue.BoxType, ListEx<TreasureRuneData>> func)
        {
            // Orb retries are limited per box. The counter on the head entry is decremented before
            // RetryTreasureLottery removes that entry from the queue.
            TreasureQueue treasureQueue = player.treasureQueue.Peek();
            if (treasureQueue.available_orb_relottery_count == 0) {
                throw new InvalidOperationException("cannot retry with orb. " + treasureQueue);
            }
            --treasureQueue.available_orb_relottery_count;
            RetryTreasureLottery(player.orb, func);
        }
        
        /// <summary>
        /// クリスタルを使ってやり直す。
        /// 回数制限なし
        /// </summary>
        public void RetryTreasureLotteryWithCrystal(Action<TreasureQueue.BoxType, ListEx<TreasureRuneData>> func)
        {
            // Crystal retries have no counter check; only the price check in RetryTreasureLottery
            // applies.
            RetryTreasureLottery(player.crystal, func);
        }
     
        public Error CanSellRune(ListEx<RuneData> runeList, out int price, out int leftOver) 
        {
            price = 0;
            leftOver = 0;

            // 売却のための確認メッセージを表示するために最初に金額をまとめて取る
            foreach (RuneData data in runeList) {
                Player.Rune rune = data.getRune();
                price += rune.SellPrice;

                if (rune.favorite) {
                    return Error.FavoriteRune; // 「お気に入りに登録されているので、売却する事ができません」
                }
                if (player.IsRuneEquipped(rune.player_rune_id)) {
                    return Error.RuneAttached; // 「装着中なので売却できません」
                }
                if (map.FindBlacksmith(rune) != null) {
                    return Error.IllegalState; // 修理中なので売却できません。
                }                
            }

            // leftOver is the part of the total price above orb.Limit. Unlike in
            // CanCancelRuneRepair, going over the limit is not an error here.
            if (player.orb.Value + price > player.orb.Limit) {
                leftOver = (int)(player.orb.Value + price - player.orb.Limit);
            }
            
            return Error.NoError;
        }
        
        /// <summary>
        /// 売却ボタン。 敵ルーンまで
        /// </summary>
        public Error SellRune(ListEx<RuneData> runeList)
        {
            int srcPrice, srcLeftOver;
            Error error = CanSellRune(runeList, out srcPrice, out srcLeftOver);

            if (error != Error.NoError) {
                return error;
            }
            int price = srcPrice;
            uint leftOver = (uint)srcLeftOver;
            // Example: Value 950, Limit 1000 and price 120 give leftOver 70, so the credited price
            // becomes 50 and the orbs end exactly at Limit.
            if (leftOver > 0) {
                price = (int)(player.orb.Limit - player.orb.Value);
            }

            // Runes are removed from the player's list; a rune that is missing is only logged and
            // selling continues.
            foreach(RuneData data in runeList){		
                //然る後に売る
                if (!player.rune.Remove(data.getRune())) {
                    ErrorEngine.LogWarning("no rune in the player list. " + data.getRune());
                }
            }

            // -------------- サーバーと通信 ---------------
            long now = GetServerTime();
			PlayerFieldRuneSell sellCommand = new PlayerFieldRuneSell();
			sellCommand.request.event_time = now;
            // Orbs are credited locally before the command is queued.
            player.orb.Add(price);
            sellCommand.UpdateAfter(); // サーバー通信した場合はUI更新
			// The ids are collected from runeList when the command is sent, so the caller's list
			// must still hold the sold runes at that time. The removal above edits player.rune,
			// not runeList.
			sellCommand.onSend = delegate() {
                ulong[] playerRuneIds = new ulong[runeList.Count];
                for (int index = 0 ; index < runeList.Count ; index++) {
                    RuneData data = runeList[index];
                    playerRuneIds[index] = data.getRune().player_rune_id;
                }
                sellCommand.request.player_rune_ids = playerRuneIds;
            };
			SusanooCommunicationEngine.GetInstance().AddCommand(sellCommand);
            return Error.NoError;
        }

        /// <summary>
        /// お気に入りの 登録・解除
        /// </summary>
        public void SetFavoriteRune(RuneData runeData, bool isFavorite)
        {
            // The local flag and the UI data change at once; the command sent to the server
            // depends on whether the rune is being set or unset as a favorite.
            Player.Rune rune = runeData.getRune();
            rune.favorite = isFavorite;
            runeData.setIsFavorite(isFavorite);

            var command = isFavorite ? new PlayerFieldRuneFavoriteSet() : new PlayerFieldRuneFavoriteUnset();
            command.onSend = delegate() {
                command.request.player_rune_ids = new ulong[]{rune.player_rune_id};
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }

        public int GetRuneLimitNum(bool isNextLevel=false) {
            // Passes isNextLevel through to the player's capacity lookup.
            return player.GetMaximumNumberOfRunes(isNextLevel);
        }
         /// <summary>
         /// 該当ルーンの取得
         /// 0 の場合は 先頭のルーンを取得する
         /// </summary>
        public Error GetPlayerRune(ulong playerRuneId, out ListEx<RuneData> runeList, out RuneData runeOnDisplay) {
            
            // runeList is always assigned, even when RuneIsEmpty is returned.
            runeList = GetRuneData();
            runeOnDisplay = null;
			
            if(runeList.Count == 0){
                return Error.RuneIsEmpty;
            }

            // 指定された playerRune を探す
            foreach (RuneData data in runeList) {
                if (data.PlayerRune != null && data.PlayerRune.player_rune_id == playerRuneId) {
                    runeOnDisplay = data;
                }
            }
            // 0 が指定された場合は、先頭のルーンを ViewPager 表示させる
            if(playerRuneId == 0) {
                 runeOnDisplay = runeList[0];
            }
			
            // A nonzero id that is not in the list throws instead of returning an Error.
            if(runeOnDisplay == null) {
                throw new InvalidOperationException("Not found rune");
            }
            return Error.NoError;
        }
        
        /// <summary>
        /// 配属されているルーン。
        /// 売却の処理で使う。
        /// </summary>
        public bool AnyRuneUsed()
        {
            // Returns true as soon as any rune has Used above zero.
            foreach( Player.Rune rune in player.rune) {
                if(rune.Used > 0){
                    return true;
                }
            }
            return false;
        }

        public bool HasMoreRuneThanCapacity() {
            // Compares the rune count with the current level's capacity, not the next level's.
            return player.rune.Count > player.GetMaximumNumberOfRunes(false);
        }

        public bool CanExpandRuneCapacity() {
            // True when the master allows more of field object 108000 than the number of
            // blacksmiths placed, or when its master max level is above runeExpandLevel.
            int blacksmithNum = map.GetAllBlacksmithList().Count;
            int availableNum = MasterFieldObjectNumAvailable.GetMaximumAvailableNum(108000);
            int maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(108000);
            return availableNum > blacksmithNum || maxLevel > player.runeExpandLevel;
        }

        public void GetInvitationCampaignData(out string invitationCode, out string bannerName) {
            invitationCode = player.campaign.invite.invite_code;
            bannerName = player.campaign.invite.banner_2;
        }

        public void SendSerialCode(string preffix, string code, Action onReceive) {
            // Serial codes carry a prefix; invitation codes go through the same path with a null
            // prefix.
            SendSerialCodeInternal(CampaignType.SerialCode, preffix, code, onReceive);
        }

        public void SendInvitationCode(string code, Action onReceive) {
            SendSerialCodeInternal(CampaignType.Invite, null, code, onReceive);
        }

        /// <summary>
        /// Only one code may be in flight or waiting to be read. A pending cachedCodeData blocks
        /// new sends until GetSerialCodeResult or GetInvitationCodeResult consumes it.
        /// </summary>
        public void SendSerialCodeInternal(CampaignType type, string preffix, string code, Action onReceive) {
            if (isSendingCode || cachedCodeData != null) { // prevent two codes been sent at the same time.
                throw new InvalidOperationException("Cannot send two serial codes at the same time");
            }
            // Null inputs become empty strings, and both values are lower-cased before sending, so
            // mixed-case input is sent in lower case.
            if (preffix == null) { 
                preffix = string.Empty; 
            }
            if (code == null) {
                code = string.Empty;
            }
            preffix = preffix.ToLower();
            code = code.ToLower();

            // The sending flag is cleared in each callback or on local rejection. Resetting the
            // success flag keeps a previous success from being reported for this request.
            isSendingCode = true;
            cachedCodeDataSuccess = false;

            switch (type) {
            case CampaignType.SerialCode:
                // The recorded campaignType decides which Get...Result method will accept the
                // cached result.
                campaignType = CampaignType.SerialCode;
                CampaignSerialcodeSet cmd = new CampaignSerialcodeSet();
                cmd.request.prefix_code = preffix;
                cmd.request.serialcode = code;
                // The callback clears the sending flag, builds the message data from the response,
                // and only then calls the caller's onReceive.
                cmd.onReceive = delegate(string json) {
                    isSendingCode = false; // receive serial code.               
           
                    //FLY-3150 20131211 回答受け取り時に文言の登録も兼ねる（結果が無い場合は serial code の時点で空文字が入ったままであらぶる可能性あり）
                    cachedCodeData = ProcessSerialCodeResponse(cmd.ToObject(json));
                    onReceive(); // Callback from service
                };
                SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
                break;
            case CampaignType.Invite:
                campaignType = CampaignType.Invite;
                //FLY-3150 20131211 発行する前にチェックを行い、文言を登録する（結果の確認無し。通信が走らないようにreceiveを呼んで抜ける）
                    bool needSendInviteCode = true;

                //状態 checkCampaign.lua -> hajime.lua -> campaign_invite.lua DataManager.playerFieldInviteCheck(m)
                //・入力コードが８文字ではない場合
                if (code.Length != 8) {
                    // 招待コードじゃない
                    cachedCodeData = new SerialCodeData(
                            MasterText.GetText(81000010),
                            MasterText.GetText(81901010)  
                    );  
                    needSendInviteCode = false;
                }
                //・２回目以降の場合
                if (player.campaign.invite.accepted_invite_code != null) {
                    // 他の招待コードが入力された場合
                    cachedCodeData = new SerialCodeData(
                            MasterText.GetText(81000010),
                            MasterText.GetText(81901011) 
                    );  
                    needSendInviteCode = false;
                }

                // On local rejection the sending flag is cleared and onReceive runs synchronously
                // before the method returns. cachedCodeData holds the message for
                // GetInvitationCodeResult, and success stays false.
                if (needSendInviteCode == false) {
                    isSendingCode = false;
                    onReceive();
                    break;
                }
                CampaignInviteSet campaignInviteSet = new CampaignInviteSet();
                campaignInviteSet.request.invite_code = code;
                campaignInviteSet.onReceive = delegate(string json) {
                    isSendingCode = false; // receive serial code.

                    //FLY-3150 20131211 回答受け取り時に文言の登録も兼ねる（結果が無い場合は serial code の時点で空文字が入ったままであらぶる可能性あり）
                    cachedCodeData = ProcessInviteResponse(code, campaignInviteSet.ToObject(json));
                    onReceive(); // Callback from service
                };
                SusanooCommunicationEngine.GetInstance().AddCommand(campaignInviteSet);
                break;
            }
            
        }
          
        //FLY-3150 20131211 結果受け取り、文言をマスター上から検索し登録（通信後クリア）
        private SerialCodeData ProcessSerialCodeResponse(CampaignSerialcodeSet.Response response)
        {
            if (response == null) {
                throw new InvalidOperationException("Cannot process a null response");
            }
            //シリアルコード処理に成功した場合の文言指定
            cachedCodeDataSuccess = response.result != null && response.result.Length > 0;
            if(cachedCodeDataSuccess) {
                return new SerialCodeData(
                        MasterText.GetText(80000001),
                        MasterText.GetText(80000002)
                ); 
            } else {
                return new SerialCodeData(
                        MasterText.GetText(80000010),
                        MasterText.GetText(80000000 + (uint)response.code)
                );
            }
        }
        private SerialCodeData ProcessInviteResponse(string code,CampaignInviteSet.Response response)
        {
            if (response == null) {
                throw new InvalidOperationException("Cannot process a null response");
            }
            //招待コードの場合はここでコードを保存しておく
            cachedCodeDataSuccess = response.result != null && response.result.Length > 0;
            if(cachedCodeDataSuccess) {

                //招待コード処理に成功した場合の文言指定
                player.campaign.invite.SetAcceptedInviteCode(code);
                return new SerialCodeData(
                        MasterText.GetText(81000001),
                        MasterText.GetText(81000002)
                ); 
            } else {
                return new SerialCodeData(
                        MasterText.GetText(81000010),
                        MasterText.GetText(81000000 + (uint)response.code)
                );
            }
        }
        
        /// <summary>
        /// Throws when nothing is pending or when the pending result belongs to an invitation.
        /// Reading clears cachedCodeData, so each result can be read only once and the next send is
        /// unblocked.
        /// </summary>
        public bool GetSerialCodeResult(out SerialCodeData serialCodeData) {
            if (cachedCodeData == null || campaignType != CampaignType.SerialCode) {
                throw new InvalidOperationException("No serial code");
            }
            serialCodeData = cachedCodeData;
            cachedCodeData = null;
            return cachedCodeDataSuccess;
        }

        /// <summary>
        /// The invitation counterpart: it throws for a pending serial-code result and clears the
        /// cache the same way.
        /// </summary>
        public bool GetInvitationCodeResult(out SerialCodeData serialCodeData) {
            if (cachedCodeData == null || campaignType != CampaignType.Invite) {
                throw new InvalidOperationException("Not invitation code");
            }
            serialCodeData = cachedCodeData;
            cachedCodeData = null;
            return cachedCodeDataSuccess;
        }
        
        public void GoToAppStore() {
            // Opens the store page through SharingService.
            SharingService.OpenStore("https://itunes.apple.com/app/idYOUR_APP_ID");
        }
        
        public bool CanShareTwitter() {
            return SharingService.CanShare( Jalsato.Social.Service.Twitter );
        }
        
        public void ShareTwitter(string message) {
            SharingService.Share( Jalsato.Social.Service.Twitter, message );
        }
        
        public bool CanShareFacebook() {
            // Facebook availability comes from the login state, not from SharingService.
            return IsFacebookLoggedIn();
        }
        
        public void ShareFacebook(string message) {
            // Does nothing when the user is not logged in to Facebook.
            if (IsFacebookLoggedIn()) {
                FacebookFeed(message);
            }
        }
        
        public bool CanShareLine() {
            // LINE availability and sharing go through SharingService, as for Twitter.
            return SharingService.CanShare( Jalsato.Social.Service.Line );
        }
        
        public void ShareLine(string message) {
            SharingService.Share( Jalsato.Social.Service.Line, message );
        }
        
        public bool CanShareGooglePlus()
        {
            // Google+ availability is checked through SharingService the same way as the other
            // services.
            return SharingService.CanShare( Jalsato.Social.Service.GooglePlus );
        }

        public void ShareGooglePlus(string message) {
            SharingService.Share( Jalsato.Social.Service.GooglePlus, message );
        }

        public void CopyToClipboard(string text) {
            // Passes the text straight to SharingService.
            SharingService.CopyToClipboard(text);
        }

        /// <summary>
        /// Maps a league name to a rank from 1 to 6. An unknown name gives 0, which unlocks none of
        /// the league achievements.
        /// </summary>
        private int GetLeagueValue(string leagueName) {
            switch (leagueName) {
                case "preSelection": return 1;
                case "selection": return 2;
                case "highSelection": return 3;
                case "elite": return 4;
                case "preMessiah": return 5;
                case "grandMessiah": return 6;
            }
            return 0;
        }

        public void UpdateAchievementsLeague() {
            // All Google Play Games reporting is skipped when no user is authenticated.
            if (!UnityEngine.Social.localUser.authenticated) {
                return;
            }

            //Personal League
            var PersonalLeague = MasterPersonalLeague.Get(player.personal_league_id);
            // A missing master entry counts as rank 0.
            int PersonalLeagueValue = PersonalLeague == null ? 0 : GetLeagueValue(PersonalLeague.NameLwf);
            // Each achievement unlocks when the rank reaches its threshold; for example, rank 4
            // reports tiers 1 to 4 and skips 5 and 6.
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PERSONAL_LEAGUE_1", PersonalLeagueValue, 1);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PERSONAL_LEAGUE_2", PersonalLeagueValue, 2);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PERSONAL_LEAGUE_3", PersonalLeagueValue, 3);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PERSONAL_LEAGUE_4", PersonalLeagueValue, 4);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PERSONAL_LEAGUE_5", PersonalLeagueValue, 5);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PERSONAL_LEAGUE_6", PersonalLeagueValue, 6);

            //Union League
            if (player.union == null) {
                //新規登録の時はunionは存在しないがunionのトロフィーは登録しない
                return;
            }

            // The union league rank is computed like the personal one; a missing master entry
            // counts as 0.
            var unionLeague = MasterBase<uint, MasterUnionLeague, MasterUnionLeague.Element>.Get(player.union.masterUnionLeagueId);
            int MasterUnionLeagueValue = unionLeague == null ? 0 : GetLeagueValue(unionLeague.NameLwf);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_UNION_LEAGUE_1", MasterUnionLeagueValue, 1);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_UNION_LEAGUE_2", MasterUnionLeagueValue, 2);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_UNION_LEAGUE_3", MasterUnionLeagueValue, 3);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_UNION_LEAGUE_4", MasterUnionLeagueValue, 4);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_UNION_LEAGUE_5", MasterUnionLeagueValue, 5);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_UNION_LEAGUE_6", MasterUnionLeagueValue, 6);
        }

        public void UpdateAchievementsMap() {
            if (!UnityEngine.Social.localUser.authenticated) {
                return;
            }
            // Each map id is checked separately; the no-threshold form of UnlockAchievement
            // reports without any condition.
            if (player.world.IsMapCleared(30000)) {
                UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_MAP_30000");
            }
            if (player.world.IsMapCleared(30001)) {
                UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_MAP_30001");
            }
        }

        public void UpdateAchievementsPalaceLevel(int? objId = null) {
            if (!UnityEngine.Social.localUser.authenticated) {
                return;
            }
        	// With no objId, the palace achievements are always evaluated. With an objId, the
        	// method returns early unless that object is found and its master_field_object_id is
        	// 100000.
        	bool achievement = false;
			if (objId != null) {
				achievement = true;
                Map.MapObject obj = FindById((int)objId);
                if (obj != null && obj.master_field_object_id == 100000) {
					achievement = false;
                }
			}
            if (achievement) {
                return;
            }
            // Example: palace level 6 unlocks the level 3 and 5 achievements.
            int palaceLevel = map.GetPalaceLevel();
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PALACE_LEVEL_3", palaceLevel, 3);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PALACE_LEVEL_5", palaceLevel, 5);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PALACE_LEVEL_7", palaceLevel, 7);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_PALACE_LEVEL_9", palaceLevel, 9);
        }

        public void UpdateLeaderboardAndTrophies() {
            if (!UnityEngine.Social.localUser.authenticated) {
                return;
            }
            // The trophy count is reported as the leaderboard score and checked against
            // thresholds; for example, 1200 unlocks the 500 and 1000 achievements.
            ushort trophy = GetPlayerTrophy();
            
            UnityEngine.Social.ReportScore(
                trophy,
                "YOUR_GPGS_LEADERBOARD_TROPHY",
                delegate(bool success) {
                    ErrorEngine.Log("GPGS Report Score: " + (success ? "Success" : "Error"));
                }
            );

            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_TROPHY_500", trophy, 500);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_TROPHY_1000", trophy, 1000);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_TROPHY_1500", trophy, 1500);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_TROPHY_2000", trophy, 2000);
            UnlockAchievement("YOUR_GPGS_ACHIEVEMENT_TROPHY_2500", trophy, 2500);
        }

        /// <summary>
        /// Reports only when both value and threshold are given and value reaches threshold, or
        /// when both are null; if just one is given, nothing is reported. Progress 100 marks the
        /// achievement as fully complete.
        /// </summary>
        private void UnlockAchievement(string achId, int? value = null, int? threshold = null) {
            if (
                (value != null && threshold != null && value >= threshold) || 
                (value == null && threshold == null)
            ) {
                UnityEngine.Social.ReportProgress(
                    achId, 
                    100f, 
                    delegate(bool success) {
                        ErrorEngine.Log("GPGS Unlock Achievement (" + achId + "): " + (success ? "succeed!" : "failed!"));
                    }
                );
            }
        }
        
        /// <summary>
        /// Casts Social.Active to PlayGamesPlatform to open its leaderboard UI for the trophy
        /// board.
        /// </summary>
        private void OpenGPGSLeaderboard() {
            (UnityEngine.Social.Active as GooglePlayGames.PlayGamesPlatform).ShowLeaderboardUI("YOUR_GPGS_LEADERBOARD_TROPHY");
        }
        
        /// <summary>
        /// Uses the same cast to open the achievements UI.
        /// </summary>
        private void OpenGPGSAchievements() {
            (UnityEngine.Social.Active as GooglePlayGames.PlayGamesPlatform).ShowAchievementsUI();
        }

        public void OpenGooglePlayGameServices(
            bool showAchievements=false
        ) {
            // An authenticated user gets the requested UI at once. Otherwise one authentication
            // attempt starts, and gpgsAuthenticating ignores further calls until its callback
            // runs.
            if (UnityEngine.Social.localUser.authenticated) {
                if (showAchievements) {
                    OpenGPGSAchievements();
                }
                else {
                    OpenGPGSLeaderboard();
                }
            } else if (!gpgsAuthenticating) {
                gpgsAuthenticating = true;
                UnityEngine.Social.localUser.Authenticate(delegate(bool success) {
                    ErrorEngine.Log("GPGS Authenticatication: " + (success ? "succeed!" : "failed!"));
                    gpgsAuthenticating = false;
                    if (success) {
                        // PlayerPrefs records the outcome of the attempt: 1 after success, 2 after
                        // failure.
                        UnityEngine.PlayerPrefs.SetInt("GooglePlayFirstAuthenticateTried", 1);
                        if (showAchievements) {
                            OpenGPGSAchievements();
                        }
                        else {
                            OpenGPGSLeaderboard();
                        }
                    } else {
                        UnityEngine.PlayerPrefs.SetInt("GooglePlayFirstAuthenticateTried", 2);
                    }
                });
            }
        }
        
        /// <summary>
        /// 盾の購入可否をチェックする。
        /// </summary>
        public Error CanPurchaseShield(uint fieldObjectId, out uint shortageAmount) 
        {
            shortageAmount = 0;
            // A non-shield id is logged and reported to the user as UnknownError.
            if (!MasterShop.IsShield(fieldObjectId)) {
                ErrorEngine.LogError("Try to check if shield can be purchased for non-shield item: field_object_id = " + fieldObjectId); // ユーザに対してはUnknown
                return Error.UnknownError;
            }
            Error error;
            // The unlock check runs before the resource check. shortageAmount comes from whichever
            // check ran last, so a passing unlock check's value is overwritten by the resource
            // check.
            if (Error.NoError != (error = IsUnlocked(fieldObjectId, 1, out shortageAmount))) {
                return error;
            }
            if (Error.NoError != (error = HasEnoughResourceToPurchase(fieldObjectId, out shortageAmount))) {
                return error;
            }
            return Error.NoError;
        }
    }
}
