/*
 * Implements the shop, shield, rune case and soldier training parts of the partial Data class. It
 * combines master tables (MasterShop, MasterFieldObjectLevel and its Upgrade and Unlock tables)
 * with the player's state to build view data for the UI and to carry out purchases. The shield and
 * rune case purchases share one flow: check eligibility, build a server request stamped with the
 * server time, change crystals and levels locally, then queue the request on the
 * SusanooCommunicationEngine singleton. GetShopData builds its result once into the shopData field
 * and afterwards only refreshes the alchemist house and rune case prices. Soldier production and
 * cancellation adjust player materia against a Barrack resolved through EnsureBarrack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo.UserData
{
    /// <summary>
    /// プレイヤーデータやマスタデータを扱うクラス.
    /// </summary>
    public partial class Data
    {
        /// <summary>ルーンケースのフィールドオブジェクト ID.</summary>
        private const uint RuneCaseFieldObjectId = 900800u;

        /// <summary>錬金術の家のフィールドオブジェクト ID.</summary>
        private const uint AlchemistHouseFieldObjectId = 109000u;

        //
        // ショップ機能.
        //

        /// <summary>宝石を消費して購入.</summary>
        /// <param name="fieldObjectId">フィールドオブジェクト ID.</param>
        /// <returns>エラーコード.</returns>
        public Error PurchaseShield(uint fieldObjectId)
        {
            // CanPurchaseShield gates the whole purchase. Any result other than NoError is
            // returned unchanged, and nothing is deducted or sent. The out duration it fills is
            // not used further here.
            uint unlockDuration;
            var isUnlocked = CanPurchaseShield(fieldObjectId, out unlockDuration);
            if (isUnlocked != Error.NoError)
            {
                return isUnlocked;
            }

            // The level-1 record of the field object carries the shield's price. A missing upgrade
            // row or a non-crystal resource type throws instead of returning an Error.
            var targetId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId, 1);
            var upgrade = MasterFieldObjectLevelUpgrade.Get(targetId);
            if (upgrade == null)
            {
                throw new ArgumentException("no master upgrade for " + targetId);
            }

            if (upgrade.ResourceType != MasterFieldObjectLevelUpgrade.Type.Crystal)
            {
                throw new InvalidOperationException("unexpected resource type " + upgrade.ResourceType);
            }

            /* サーバにシールド購入のリクエストを送信します. */
            var eventTime = this.GetServerTime();

            // A constant chooses the RTS variant. Both variants are typed as
            // PlayerProfileShieldAdd, so the fields below are filled the same way.
            PlayerProfileShieldAdd request;
            if (SusanooConstants.USE_RTS_CONNECTION == true)
            {
                request = new RtsPlayerProfileShieldAdd();
            }
            else
            {
                request = new PlayerProfileShieldAdd();
            }
            // eventTime is reused for the request and for the local AddShield call, so both carry
            // the same start time.
            request.request.field_object_id = fieldObjectId;
            request.request.event_time = eventTime;

            /* シールドを購入するための宝石を消費し、ローカルにシールドを増やす. */
            this.player.SetCrystal(this.GetPlayerCrystal() - upgrade.ResourceQuantity);

            /* シールドの持続時間を計算する. */
            long totalUnlockTime;
            // The crystal has already been deducted locally at this point. totalUnlockTime is an
            // absolute end time. It comes from a fresh GetServerTime reading, not from eventTime,
            // plus the Shield-type unlock requirements.
            CalcShieldPurchaseTime(fieldObjectId, out totalUnlockTime);
            this.player.shield.AddShield(fieldObjectId, eventTime, totalUnlockTime);

            // UpdateAfter runs only after the local crystal and shield changes, and the request is
            // queued last. The method reports NoError without waiting for any server reply.
            request.UpdateAfter();
            SusanooCommunicationEngine.GetInstance().AddCommand(request);

            return Error.NoError;
        }

        /// <summary>
        /// シールドの購入時間を計算する.
        /// </summary>
        /// <param name="fieldObjectId">フィールドオブジェクトID.</param>
        /// <param name="unlockTime">解除時間.</param>
        private void CalcShieldPurchaseTime(uint fieldObjectId, out long unlockTime)
        {
            /* シールドの持続時間を計算する. */
            unlockTime = GetServerTime();

            // unlockTime starts at the current server time, and each Shield-type unlock row of the
            // level-1 record adds its Required value. Example: server time 1000 with one Shield
            // row requiring 3600 gives 4600. Rows of other types are skipped; with no Shield rows
            // the result is just the server time.
            var targetId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId, 1);
            var masters = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(targetId);
            // A null list for the level-1 id throws. An empty list is accepted and leaves the time
            // at the server time.
            if (masters == null)
            {
                throw new ArgumentException("no master(MasterFieldObjectLevelUnlock) id : " + targetId);
            }

            foreach (MasterFieldObjectLevelUnlock.Element element in masters)
            {
                /* 現在持続時間がシールド以外の場合は、計算しない. */
                if (element.Type != MasterFieldObjectLevelUnlock.RequiredType.Shield)
                {
                    continue;
                }
                unlockTime += element.Required;
            }
        }

        /// <summary>
        /// ショップのプレイヤーデータを返す.
        /// </summary>
        /// <returns>ショップのプレイヤーデータ.</returns>
        public ShopPlayerData GetShopPlayerData()
        {
            // Builds, for each of the six category keys, a map from field object id to its
            // ShopPlayerItem. Every key exists even when its category ends up empty.
            Dictionary<string, Dictionary<uint, ShopPlayerItem>> ShopItemInfo = new Dictionary<string, Dictionary<uint, ShopPlayerItem>>();
            Dictionary<uint, ShopPlayerItem> treasure = new Dictionary<uint, ShopPlayerItem>();
            Dictionary<uint, ShopPlayerItem> resource = new Dictionary<uint, ShopPlayerItem>();
            Dictionary<uint, ShopPlayerItem> army = new Dictionary<uint, ShopPlayerItem>();
            Dictionary<uint, ShopPlayerItem> defense = new Dictionary<uint, ShopPlayerItem>();
            Dictionary<uint, ShopPlayerItem> lord = new Dictionary<uint, ShopPlayerItem>();
            Dictionary<uint, ShopPlayerItem> others = new Dictionary<uint, ShopPlayerItem>();
            ShopItemInfo["TREASURE"] = treasure;
            ShopItemInfo["RESOURCE"] = resource;
            ShopItemInfo["ARMY"] = army;
            ShopItemInfo["DEFENSE"] = defense;
            ShopItemInfo["LORD"] = lord;
            ShopItemInfo["OTHERS"] = others;
            // Walks every MasterShop entry, computing its state and building counts before filing
            // it by category.
            IEnumerator<MasterShop.Element> shopListIterator = MasterShop.All.GetEnumerator();
            while (shopListIterator.MoveNext() == true)
            {

                int maxBuildNum;
                int buildNum;
                // maxBuildNum and buildNum stay 0 unless the object has a
                // MasterFieldObjectNumAvailable entry and the state check got past its early
                // returns.
                ShopPlayerItem.ItemState state = this.GetShopPlayerItemState(shopListIterator.Current.MasterFieldObjectId, out maxBuildNum, out buildNum);


                ShopPlayerItem item = new ShopPlayerItem(Convert.ToUInt32(shopListIterator.Current.MasterFieldObjectId), state, Convert.ToUInt32(buildNum), Convert.ToUInt32(maxBuildNum));

                // Categories 0 to 4 map to treasure, lord, army, resource and defense. Categories
                // 5 through 8 all land in OTHERS, and any other value is dropped silently. The
                // inner maps are keyed by id, so a repeated id within a category keeps only its
                // last entry.
                if (shopListIterator.Current.Category == 0)
                {
                    treasure[shopListIterator.Current.MasterFieldObjectId] = item;
                }
                else if (shopListIterator.Current.Category == 1)
                {
                    lord[shopListIterator.Current.MasterFieldObjectId] = item;
                }
                else if (shopListIterator.Current.Category == 2)
                {
                    army[shopListIterator.Current.MasterFieldObjectId] = item;
                }
                else if (shopListIterator.Current.Category == 3)
                {
                    resource[shopListIterator.Current.MasterFieldObjectId] = item;
                }
                else if (shopListIterator.Current.Category == 4)
                {
                    defense[shopListIterator.Current.MasterFieldObjectId] = item;
                }
                else if (shopListIterator.Current.Category == 5)
                {
                    others[shopListIterator.Current.MasterFieldObjectId] = item;
                }
                else if (shopListIterator.Current.Category == 6)
                {
                    others[shopListIterator.Current.MasterFieldObjectId] = item;
                }
                else if (shopListIterator.Current.Category == 7)
                {
                    others[shopListIterator.Current.MasterFieldObjectId] = item;
                }
                else if (shopListIterator.Current.Category == 8)
                {
                    others[shopListIterator.Current.MasterFieldObjectId] = item;
                }
            }
            // Pairs the item maps with the player's level, palace level and currency totals,
            // converted to the constructor's unsigned types. Convert.ToUInt64 and Convert.ToUInt32
            // throw OverflowException for a negative value.
            ShopPlayerData shopPlayerData = new ShopPlayerData(GetPlayerLevel(), map.GetPalaceLevel(), Convert.ToUInt64(GetPlayerOrb()), Convert.ToUInt64(GetPlayerMateria()), Convert.ToUInt32(GetPlayerCrystal()), GetPlayerTrophy(), ShopItemInfo);
            return shopPlayerData;
        }

        /// <summary>
        /// 建物のショップでの状態を取得.
        /// </summary>
        /// <param name="fieldObjectId">建物ID.</param>
        /// <returns>建物のショップでの状態.</returns>
        public ShopPlayerItem.ItemState GetShopPlayerItemState(uint fieldObjectId)
        {
            // Overload that discards the building counts.
            int maxBuildNum;
            int buildNum;
            return GetShopPlayerItemState(fieldObjectId, out maxBuildNum, out buildNum);
        }

        /// <summary>
        /// 建物のショップでの状態を取得.
        /// </summary>
        /// <param name="fieldObjectId">建物ID.</param>
        /// <param name="maxBuildNum">最大建設可能数.</param>
        /// <param name="buildNum">現在の建設数.</param>
        /// <returns>建物のショップでの状態.</returns>
        public ShopPlayerItem.ItemState GetShopPlayerItemState(uint fieldObjectId, out int maxBuildNum, out int buildNum)
        {
            // The state starts as Locked. The unlock errors listed below return it immediately,
            // before any ownership or count check runs.
            ShopPlayerItem.ItemState state = ShopPlayerItem.ItemState.Locked;
            Error isUnlocked = Error.UnknownError;
            maxBuildNum = 0;
            buildNum = 0;

            uint remainTime = 0;
            // Only the level-1 unlock conditions are checked here.
            isUnlocked = IsUnlocked(fieldObjectId, (ushort)1, out remainTime);
            switch (isUnlocked)
            {
                // NoError and any error not listed fall through to the ownership and count checks.
                // If they pass those checks, only NoError becomes CanPurchase; every other error
                // still ends as Locked.
                case Error.NoError:
                    break;
                case Error.NotEnoughPalaceLevel:
                case Error.NotEnoughTrainingCenterLevel:
                case Error.NotEnoughLordLevel:
                case Error.NotEnoughPlayerLevel:
                case Error.NotEnoughTimePassedSinceLastPurchase:
                case Error.LordNotReleased:
                case Error.LordAlreadyOwned:
                    return state;
                default:
                    break;
            }
            // Ownership outranks availability: an already purchased lord, or the rune case at its
            // maximum level, reports Purchased.
            if (this.player.IsLordAlreadyPurchased(fieldObjectId))
            {
                return ShopPlayerItem.ItemState.Purchased;
            }
            if (fieldObjectId == RuneCaseFieldObjectId && this.player.IsRuneCaseMaximumLevel())
            {
                return ShopPlayerItem.ItemState.Purchased;
            }

            // 建物数の表示を行わないものも存在する
            if (MasterFieldObjectNumAvailable.IsDefined(fieldObjectId))
            {
                // Example: with a maximum of 3 and 3 built, the result is Purchased; with 2 built,
                // the unlock result decides. When counts are reported to the caller, they are the
                // ones returned here.
                CountMaxAndCurrentNumberOfBuildings(fieldObjectId, out maxBuildNum, out buildNum);
                if (buildNum >= maxBuildNum) // フィールドリミット
                {
                    return ShopPlayerItem.ItemState.Purchased;
                }
            }

            // 購入可能判定
            if (isUnlocked == Error.NoError)
            {
                return ShopPlayerItem.ItemState.CanPurchase;
            }

            // Reached only for unlock errors outside the early-return list that also pass the
            // ownership and count checks.
            return state;
        }



        /// <summary>シールドかどうか.</summary>
        /// <param name="fieldObjectId">調べるオブジェクト.</param>
        /// <returns>true：シールド　false：シールドではない.</returns>
        public bool IsShield(uint fieldObjectId)
        {
            // Delegates to the shop master table, which decides which ids count as shields.
            return MasterShop.IsShield(fieldObjectId);
        }

        /// <summary>ルーンの上限はあるか.</summary>
        /// <param name="fieldObjectId">調べるオブジェクト.</param>
        /// <returns>true：ある　false：ない.</returns>
        public bool IsRuneLimit(uint fieldObjectId)
        {
            // Only the rune case id has a rune limit; every other id reports false.
            if (fieldObjectId == RuneCaseFieldObjectId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// オブジェクトの掘削時間取得.
        /// </summary>
        /// <param name="fieldObjectId">オブジェクトID.</param>
        /// <returns>掘削時間[秒].</returns>
        public uint GetShopShieldMasterAvalableTime(uint fieldObjectId)
        {
            var masterFieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(fieldObjectId, 1);
            var unlocks = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(masterFieldObjectLevelId);
            // With no unlock rows found for the level-1 record, the time reported is 0.
            if (unlocks == null)
            {
                return 0;
            }

            uint masterTime = 0;
            foreach (MasterFieldObjectLevelUnlock.Element element in unlocks)
            {
                masterTime = element.Required;
            }
            return masterTime;
        }




        /// <summary>施設の使用可能状態</summary>
        /// <param name="fieldObjectId">施設のIDオブジェクト.</param>
        /// <param name="availableTime">使用可能になる残りの猶予時間.</param>
        /// <returns>true:使用可能、false::使用不能.</returns>
        public bool GetShopShieldAvalableState(uint fieldObjectId, out long availableTime)
        {
            // Reuses the level-1 unlock check, and only NoError counts as available.
            uint remainTime = 0;
            Error isAvalable = IsUnlocked(fieldObjectId, (ushort)1, out remainTime);
            bool state = isAvalable == Error.NoError;
            availableTime = 0;
            // Shield解放の猶予時間が出ているだけ
            if (isAvalable == Error.NotEnoughTimePassedSinceLastPurchase)
            {
                // availableTime is filled only for the purchase cool-down error. Any other error
                // returns false with availableTime 0.
                availableTime = remainTime;
            }
            return state;
        }

        /// <summary>
        /// ショップ Shield データの取得.
        /// Shield の元になるデータを取得.
        /// </summary>
        /// <param name="fieldObjectId">オブジェクトID.</param>
        public int GetShopShieldItem(uint fieldObjectId, out ShopShieldItem item)
        {
            // item stays null when -1 is returned for a non-shield id; a return of 0 means item
            // was built.
            item = null;

            if (MasterShop.IsShield(fieldObjectId) == false)
            {
                return -1;
            }
            uint remainTime = 0;
            Error isUnlocked = IsUnlocked(fieldObjectId, (ushort)1, out remainTime);
            // isNext is true only when the level-1 unlock check passes. unlockRemainTime is
            // nonzero only during the purchase cool-down, the same rule GetShopShieldAvalableState
            // uses.
            bool isNext = isUnlocked == Error.NoError;
            long unlockRemainTime = 0;
            if (isUnlocked == Error.NotEnoughTimePassedSinceLastPurchase)
            {
                unlockRemainTime = remainTime;
            }
            // The shield duration shown comes from the MasterShield table. It is separate from the
            // unlock rows that CalcShieldPurchaseTime adds up.
            long time = MasterShield.GetTimeByFieldObjectId(fieldObjectId);

            item = new ShopShieldItem(fieldObjectId, isNext, unlockRemainTime, time);
            return 0;
        }

        /// <summary>
        /// ショップ Shield データの取得.
        /// </summary>
        public ShopShieldData GetShopShieldData()
        {
            // Keys are the field object ids cast to int. Dictionary.Add throws if the shield list
            // contains the same id twice.
            Dictionary<int, ShopShieldItem> shieldDictionary = new Dictionary<int, ShopShieldItem>();
            ShopShieldItem item;
            foreach (MasterShop.Element shop in MasterShop.GetShieldList())
            {
                // Entries that GetShopShieldItem rejects as non-shields are skipped.
                if (this.GetShopShieldItem(shop.MasterFieldObjectId, out item) != 0)
                {
                    continue;
                }
                shieldDictionary.Add((int)shop.MasterFieldObjectId, item);
            }
            return new ShopShieldData(shieldDictionary);
        }

        /// <summary>new表示がついているか.</summary>
        /// <param name="fieldObjectId">調べるオブジェクト.</param>
        /// <returns>true：着いている　false：着いていない.</returns>
        public bool IsNewItem(uint fieldObjectId)
        {
            // A missing new-item list means nothing is new. Otherwise this is a linear scan over
            // the player's new ids.
            if (this.player.new_item == null)
            {
                return false;
            }
            foreach (uint id in this.player.new_item)
            {
                if (fieldObjectId == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// new item checked.
        /// </summary>
        /// <param name="fieldObjectId">field object id.</param>
        private void CheckedNewItem(uint fieldObjectId)
        {
            // Clears the flag locally only; unlike CheckedNewItems, it queues no server request.
            if (this.player.IsNewItem(fieldObjectId))
            {
                this.player.RemoveItemFromNewItem(fieldObjectId);
            }
        }

        /// <summary>new表示のついているものをチェックされた状態にする</summary>
        /// <param name="items">チェックするオブジェクトリスト.</param>
        public void CheckedNewItems(ListEx<ItemData> items)
        {
            // Clears each item's new flag locally and collects only the ids that were actually
            // new. A repeated call for the same items therefore collects nothing.
            List<uint> idList = new List<uint>();
            for (int i = 0; i < items.Length; i++)
            {
                uint id = items[i].getId();
                if (this.player.IsNewItem(id))
                {
                    this.player.RemoveItemFromNewItem(id);
                    idList.Add(id);
                }
            }
            // When none of the items were new, nothing is sent. Otherwise one PlayerShopRead
            // request carries all collected ids, stamped with the current server time.
            if (idList.Count <= 0)
            {
                return;
            }
            PlayerShopRead request = new PlayerShopRead();
            var eventTime = this.GetServerTime();

            request.request.event_time = eventTime;
            foreach (uint id in idList)
            {
                request.Add(id);
            }

            SusanooCommunicationEngine.GetInstance().AddCommand(request);
        }

        /// <summary>
        /// alchemist_house を更新.
        /// </summary>
        /// <param name="shopData">shopData.</param>
        private void RefreshAlchemistHouseData(ref ShopData shopData)
        {
            // 建設にかかる資源の取得.
            uint targetId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(AlchemistHouseFieldObjectId, 1);
            // The alchemist price comes from the level-1 upgrade record through GetPrice. It is
            // recomputed each time GetShopData returns.
            MasterFieldObjectLevelUpgrade.Element element = MasterFieldObjectLevelUpgrade.Get(targetId);
            int price = this.GetPrice(element);

            shopData.SetAlchemistPrice(price);
        }

        /// <summary>
        /// runecase を更新.
        /// </summary>
        /// <param name="shopData">shopData.</param>
        private void RefreshRuneCaseData(ref ShopData shopData)
        {
            // 購入にかかる資源の取得.
            int preScribeNum = 0;
            int price = 0;
            // Fills the count and crystal cost of the next rune case expansion from
            // GetRuneCaseInfo.
            GetRuneCaseInfo(out preScribeNum, out price);

            shopData.SetRuneCasePriceAndInfo(preScribeNum, price);
        }

        /// <summary>
        /// ショップデータの取得.
        /// </summary>
        /// <returns>ショップデータ.</returns>
        public ShopData GetShopData()
        {
            // shopData acts as a cache. Once it is built, later calls skip the master scan and
            // only refresh the alchemist house price and the rune case info. Every other value in
            // the cached lists, such as unlock_type, keeps what the first build stored.
            if (shopData != null)
            {
                RefreshAlchemistHouseData(ref shopData);
                RefreshRuneCaseData(ref shopData);
                return shopData;
            }

            // Nine category lists plus others. others is assembled from four of the category lists
            // after the loop.
            ListEx<object> resource = new ListEx<object>();
            ListEx<object> treasure = new ListEx<object>();
            ListEx<object> army = new ListEx<object>();
            ListEx<object> defenses = new ListEx<object>();
            ListEx<object> lord = new ListEx<object>();
            ListEx<object> otherItems = new ListEx<object>();
            ListEx<object> others = new ListEx<object>();
            ListEx<object> alchemist = new ListEx<object>();
            ListEx<object> shield = new ListEx<object>();
            ListEx<object> runecase = new ListEx<object>();

            // Each entry is described by its level-1 record: id, payment type, price, icon,
            // category, localized name and description, and build time.
            ushort initialLevel = 1;
            foreach (MasterShop.Element element in MasterShop.GetShopList())
            {
                uint masterFieldObjectLevelId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(element.MasterFieldObjectId, initialLevel);
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["id"] = element.MasterFieldObjectId;

                MasterFieldObjectLevelUpgrade.Element upgrade = MasterFieldObjectLevelUpgrade.Get(masterFieldObjectLevelId);
                // A shop entry without a level-1 upgrade row throws. shopData is assigned only at
                // the end, so a failed build leaves the cache empty.
                if (upgrade == null)
                {
                    throw new InvalidOperationException("Invalid id " + masterFieldObjectLevelId);
                }
                // TypePayment is indexed by the numeric resource type, so its order has to line up
                // with the MasterFieldObjectLevelUpgrade.Type values.
                item["type"] = TypePayment[(int)upgrade.ResourceType];
                item["price"] = Convert.ToInt32(upgrade.ResourceQuantity);
                item["label"] = element.Icon;
                item["category"] = Convert.ToInt32(element.Category);
                item["name"] = MasterText.GetText(MasterFieldObject.GetNameById(element.MasterFieldObjectId));
                item["time"] = Convert.ToInt32(MasterFieldObjectLevelUpgrade.GetTimeToCompleteByFieldObjectLevelId(masterFieldObjectLevelId));
                item["info"] = MasterText.GetText(MasterFieldObject.GetDescriptionById(element.MasterFieldObjectId));

                // 空で作成しておく
                item["unlock_type"] = 0;
                // Zero in both fields means no pending unlock condition. They are overwritten only
                // when that condition is unmet.
                item["unlock_value"] = 0;
                List<MasterFieldObjectLevelUnlock.Element> elements = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(masterFieldObjectLevelId);
                uint unlockRemainTime;

                // 1つしかない前提
                foreach (MasterFieldObjectLevelUnlock.Element unlockElement in elements)
                {
                    // The break means only the first unlock row is examined. If that row is met,
                    // or there are no rows, the zero defaults stay.
                    Error isUnlocked = IsUnlocked(element.MasterFieldObjectId, unlockElement, out unlockRemainTime);
                    if (isUnlocked != Error.NoError)
                    {
                        item["unlock_type"] = Convert.ToInt32(unlockElement.Type);
                        item["unlock_value"] = Convert.ToInt32(unlockElement.Required);
                    }
                    break;
                }

                // Unlike GetShopPlayerData, categories 5 to 8 each get their own list. An unknown
                // category is logged and left out of every list.
                switch (element.Category)
                {
                    case 0: // "TREASURE"
                        treasure.Add(item);
                        break;
                    case 1: // "LORD"
                        lord.Add(item);
                        break;
                    case 2: // "ARMY"
                        army.Add(item);
                        break;
                    case 3: // "RESOURCE"
                        resource.Add(item);
                        break;
                    case 4: // "DEFENSE"
                        defenses.Add(item);
                        break;
                    case 5: // "OTHERS"
                        otherItems.Add(item);
                        break;
                    case 6: // "ALCHEMIST_HOUSE"
                        alchemist.Add(item);
                        break;
                    case 7: // "SHIELD"
                        shield.Add(item);
                        break;
                    case 8: // "RUNECASE"
                        runecase.Add(item);
                        break;
                    default:
                        ErrorEngine.LogWarning("unknown category " + element.Category);
                        break;
                }
            }
            // others holds the alchemist, shield and rune case entries first, then the category 5
            // items. The same item dictionaries also appear under their own keys, so a change to
            // one is visible through both.
            others.AddRange(alchemist);
            others.AddRange(shield);
            others.AddRange(runecase);
            others.AddRange(otherItems);

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["resource"] = resource;
            data["treasure"] = treasure;
            data["army"] = army;
            data["defenses"] = defenses;
            data["lord"] = lord;
            data["others"] = others;
            data["alchemist"] = alchemist;
            data["shield"] = shield;
            data["runecase"] = runecase;
            // The field is stored before the refresh calls, so they act on the cached instance
            // that later calls return.
            shopData = new ShopData(data);
            RefreshAlchemistHouseData(ref shopData);
            RefreshRuneCaseData(ref shopData);

            return shopData;
        }

        /// <summary>
        /// 建物を拡張できるのか.
        /// </summary>
        /// <param name="fieldObjectId">建物ID.</param>
        /// <param name="shortageAmount">不足資源.</param>
        /// <param name="type">拡張する建物の料金資源タイプ</param>
        /// <returns>エラーID.</returns>
        public Error CanConstructBuilding(uint fieldObjectId, out uint shortageAmount, out MasterFieldObjectLevelUpgrade.Type type)
        {
            // ConstructInternal receives a new Grid, the value 0 and the flags true and false. Its
            // map object, alchemist house and actual cost outputs are discarded; only the error,
            // shortage and resource type reach the caller.
            uint actualCost;
            Error err = Error.NoError;
            Map.MapObject atk;
            Map.AlchemistHouse alc;
            var grid = new Grid();
            var time = this.GetServerTime();
            err = ConstructInternal(fieldObjectId, 0, grid, true, false, time, out shortageAmount, out actualCost, out type, out atk, out alc);
            return err;
        }

        public void SetNewByPalaceLevelUp(ushort oldLevel)
        {
            // An item becomes new when MasterFieldObjectNumAvailable reports that its available
            // count rises between oldLevel and oldLevel + 1. Each such id is added to the player's
            // new-item list. The ushort cast wraps nextLevel to 0 when oldLevel is 65535.
            ushort nextLevel = (ushort)(oldLevel + 1);

            // 宮殿レベルアップにより開放された建物を取得し、
            // NEW 表示 DB へ登録する.
            foreach (var element in MasterShop.All)
            {
                if (MasterFieldObjectNumAvailable.IsNumberIncreasedByLevelUp(element.MasterFieldObjectId, nextLevel, oldLevel) == false)
                {
                    continue;
                }
                this.player.AddNewItem(element.MasterFieldObjectId);
            }
        }


        public bool CanPurchaseAlchemistHouse(int numAlchemistHouse)
        {
            // The count must be strictly below the maximum. With a maximum of 3, a count of 2
            // returns true and 3 returns false.
            int maxNum = MasterFieldObjectNumAvailable.GetMaximumAvailableNum(AlchemistHouseFieldObjectId);
            if (numAlchemistHouse < maxNum)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// new 件数を返す.
        /// </summary>
        /// <returns>new 件数</returns>
        public int GetShopNewNum()
        {
            // Counts the new-item list, returning 0 when the player has none.
            if (this.player.new_item == null)
            {
                return 0;
            }
            return this.player.new_item.Count;
        }

        /// <summary>
        /// 次の runecase 増築の情報を取得.
        /// </summary>
        /// <param name="num">runecaseの個数.</param>
        /// <param name="cost">料金.</param>
        public void GetRuneCaseInfo(out int num, out int cost)
        {
            // The target level is one above the current expansion level, clamped to the maximum.
            // Example: max 5 and runeExpandLevel 2 gives 3; at 5 it stays 5. At the cap, the
            // reported count and cost are therefore those of the last level.
            ushort maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(RuneCaseFieldObjectId);
            ushort upgradeLevel = player.runeExpandLevel >= maxLevel ? maxLevel : (ushort)((ushort)player.runeExpandLevel + 1);
            uint id = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(RuneCaseFieldObjectId, upgradeLevel);
            num = MasterExchange.GetRuneExpandNum(id);
            MasterFieldObjectLevelUpgrade.Element elementUpgrade = MasterFieldObjectLevelUpgrade.Get(id);
            cost = (int)elementUpgrade.ResourceQuantity;
        }

        /// <summary>Runeが拡張可能か</summary>
        /// <param name="shortageCrystalAmount">不足分.</param>
        /// <returns>Error状態</returns>
        public Error CanPurchaseRuneCase(out int shortageCrystalAmount)
        {
            // Discards the total cost; PurchaseRuneCase uses the internal version to get it.
            int unused;
            return CanPurchaseRuneCaseInternal(out shortageCrystalAmount, out unused);
        }

        /// <summary>Rune拡張可能ならばまだ余裕.</summary>
        /// <param name="shortageAmount">不足.</param>
        /// <param name="totalAmount">かかる料金.</param>
        /// <returns>Error状態</returns>
        private Error CanPurchaseRuneCaseInternal(out int shortageAmount, out int totalAmount)
        {
            shortageAmount = 0;
            totalAmount = 0;
        
            // 余裕が残っているか.
            if (this.player.IsRuneCaseMaximumLevel())
            {
                // The maximum-level check runs before any cost lookup, so at the cap
                // shortageAmount and totalAmount both stay 0.
                return Error.MaximumLevelReached;
            }

            int preScribeNum;
            GetRuneCaseInfo(out preScribeNum, out totalAmount);

            if (this.GetPlayerCrystal() < totalAmount)
            {
                // Example: a cost of 100 with 30 crystals gives a shortage of 70 and
                // NotEnoughCrystal. totalAmount is still reported as 100.
                shortageAmount = ((int)totalAmount) - (int)this.GetPlayerCrystal();
                return Error.NotEnoughCrystal;
            }

            return Error.NoError;
        }

        /// <summary>
        /// runecase の拡張購入.
        /// </summary>
        public void PurchaseRuneCase()
        {
            int totalCost;
            int shortage;
            // Repeats the CanPurchaseRuneCase check. Unlike PurchaseShield, a failure throws
            // instead of returning an Error, so calling this without a passing check can throw.
            Error errorId = CanPurchaseRuneCaseInternal(out shortage, out totalCost);
            if (errorId != Error.NoError)
            {
                throw new InvalidOperationException("Cannot purchase more RuneCases." + errorId);
            }

            ushort expandLevel = (ushort)(this.player.runeExpandLevel + 1);

            // サーバにパケットを送る.
            PlayerFieldRuneExpand request = new PlayerFieldRuneExpand();
            request.request.master_field_object_level_id = RuneCaseFieldObjectId + expandLevel;
            request.request.event_time = this.GetServerTime();

            // Crystal is taken locally before the request is queued. runeExpandLevel is raised
            // only after queuing, so the next GetRuneCaseInfo call reports the level after this
            // one.
            this.player.SetCrystal(this.GetPlayerCrystal() - totalCost);

            request.UpdateAfter();
            SusanooCommunicationEngine.GetInstance().AddCommand(request);

            // 拡張数の変更.
            this.player.runeExpandLevel = expandLevel;
        }

        //
        // 訓練所・錬金術 共通関数
        //

        //
        //
        #region 訓練所ランクで解放されるユニットのID一覧情報

        /// <summary>
        /// 訓練所ランクで解放されるユニットのID一覧情報を取得.
        /// </summary>
        /// <param name="mapObject">MapObject.</param>
        /// <returns>訓練所ランクで解放されるユニットのID一覧情報配列.</returns>
        public ListEx<BuildingDetailUnitData> GetBarrackUnlockUnitsInfo(Map.MapObject mapObject)
        {
            // Collects the soldiers whose unlock condition is the barrack reaching its next level.
            // Example: a barrack at level 2 matches rows of type BarrackLevel with Required 3.
            ListEx<BuildingDetailUnitData> ret = new ListEx<BuildingDetailUnitData>();
            ushort nextLevel = (ushort)(mapObject.field_object_level + 1);

            // 全ユニットを検索.
            foreach (MasterFieldObject.Element element in MasterFieldObject.GetPlayerSoldierList())
            {
                ushort maxLevel = MasterFieldObjectLevel.GetFieldObjectMaxLevel(element.Id);
                ushort initiallLevel = 1; // 初期レベル 0 の object は存在しない.
                for (ushort field_object_level = initiallLevel; field_object_level < maxLevel; field_object_level++)
                {
                    // Each soldier level from 1 up to, but not including, its max level is
                    // checked. Every checked level must have exactly one unlock row, or the method
                    // throws. A soldier adds several entries if more than one of its levels
                    // unlocks at the same barrack level.
                    uint targetId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(element.Id, field_object_level);
                    List<MasterFieldObjectLevelUnlock.Element> unlocks = MasterFieldObjectLevelUnlock.GetByFieldObjectLevelId(targetId);
                    if (unlocks == null)
                    {
                        ErrorEngine.LogWarning("failed to get master_field_object_level_unlock: " +
                            "field_object_id = " + mapObject.master_field_object_id + " " +
                            "level = " + mapObject.field_object_level);
                    }

                    if (unlocks.Count != 1)
                    {
                        throw new InvalidOperationException("unexpected # of unlock conditions. " + unlocks.Count);
                    }

                    MasterFieldObjectLevelUnlock.Element unlock = unlocks[0];
                    if (unlock.Required == nextLevel && unlock.Type == MasterFieldObjectLevelUnlock.RequiredType.BarrackLevel)
                    {
                        // Each match adds one entry with count and unit both 1, tagged with the
                        // barrack's master field object id.
                        int count = 1;
                        int unit = 1;
                        ret.Add(new BuildingDetailUnitData(element.NameLwf, count, unit, mapObject.master_field_object_id, true));
                    }
                }
            }
            return ret;
        }

        #endregion

        #region ソルジャーを強化通信用インターフェース

        //
        /// <summary>
        /// ソルジャーを強化情報取得.
        /// </summary>
        /// <returns>ソルジャー強化情報一覧.</returns>
        /// <param name="soldierLevelupDataList">ソルジャー強化情報一覧.</param>
        /// <param name="lvUpData">強化情報.</param>
        public bool GetSoldierLevelUp(out ListEx<SoldierLevelupData> soldierLevelupDataList, out LevelupData lvUpData)
        {
            lvUpData = null;

            // An id of 0 means no unit is upgrading. The return value reports whether an upgrade
            // is in progress.
            uint upgradingUnitId = 0;
            if (player.unit_upgrade_info != null)
            {
                upgradingUnitId = player.unit_upgrade_info.master_field_object_id;
            }
            soldierLevelupDataList = new ListEx<SoldierLevelupData>();
            foreach (Player.Unit unit in player.player_unit)
            {
                int nextLevel;
                int maxLevel;
                // isFull compares the unit's current level with the max level from
                // GetNextAndMaxLevel.
                GetNextAndMaxLevel(unit.master_field_object_id, unit.field_object_level, out nextLevel, out maxLevel);

                bool isFull = (unit.field_object_level == maxLevel);

                bool hasEnoughResource = false;

                MasterFieldObjectLevelUpgrade.Type type;
                uint actualCost;
                uint requiredResource;
                // Cost and type are read for nextLevel even when the unit is already full. Every
                // soldier upgrade has to be paid in materia; any other type throws and aborts the
                // whole list.
                if (HasEnoughResourceInternal(unit.master_field_object_id, nextLevel, out type, out actualCost, out requiredResource) == Error.NoError)
                {
                    hasEnoughResource = true;
                }
                if (type != MasterFieldObjectLevelUpgrade.Type.Materia)
                {
                    throw new ArgumentException("unsupported type " + type);
                }

                uint remainingTime;
                // isUnlocked and remainingTime come from the unlock conditions of nextLevel.
                bool isUnlocked = IsUnlocked(unit.master_field_object_id, (ushort)nextLevel, out remainingTime) == Error.NoError;

                MasterFieldObject.Element soldier = MasterFieldObject.Get(unit.master_field_object_id);

                // Only the unit being upgraded sets lvUpData, with the remaining time until its
                // end_time. The crystal needed to finish early is discarded here.
                if (unit.master_field_object_id == upgradingUnitId)
                {
                    long timeToComplete;
                    uint requiredCrystal; // unused.
                    uint requiredTime;
                    HasEnoughCrystalToBuyTime(player.unit_upgrade_info.end_time, out requiredCrystal, out requiredTime, out timeToComplete);
                    lvUpData = new LevelupData(
                        soldier.NameLwf, MasterText.GetText(MasterFieldObject.GetNameById(soldier.Id)),
                        unit.field_object_level, nextLevel, maxLevel,
                        (int)timeToComplete
                        );
                }

                SoldierLevelupData data = new SoldierLevelupData(
                    soldier.NameLwf, (int)actualCost,
                    isFull, hasEnoughResource,
                    unit.field_object_level,
                    isUnlocked, (int)remainingTime, "materia"
                    );
                soldierLevelupDataList.Add(data);
            }

            // True whenever an upgrade is recorded. lvUpData stays null if the upgrading id
            // matches none of the player's units.
            return upgradingUnitId != 0;
        }

        /// <summary>
        /// 現在強化中のソルジャーのIDを取得.
        /// </summary>
        /// <returns>現在強化中のソルジャーのID.</returns>
        public uint GetSoldierUpgrading()
        {
            // Returns 0 when no upgrade is in progress, the same convention GetSoldierLevelUp
            // uses.
            if (this.player.unit_upgrade_info == null)
            {
                return 0;
            }
            return this.player.unit_upgrade_info.master_field_object_id;
        }

        /// <summary>
        /// 訓練所待機.
        /// </summary>
        /// <returns>true：待機中 false：いない.</returns>
        public bool IsTrainingCenterIdle()
        {
            // Idle means no unit upgrade is recorded; soldier production queues are not
            // considered.
            return this.player.unit_upgrade_info == null;
        }

        /// <summary>
        /// 生産中のソルジャーのIDを取得.
        /// </summary>
        /// <param name="mapObjectId">訓練所のMapObjectId.</param>
        /// <returns>現在強化中のソルジャーのID.</returns>
        public uint GetSoldierProducing(int mapObjectId)
        {
            // Returns NextSoldier of the barrack for the map object found by id, resolved through
            // EnsureBarrack.
            Map.MapObject m = map.FindById(mapObjectId);
            Map.Barrack barrack = EnsureBarrack(m);
            return barrack.NextSoldier;
        }

        /// <summary>
        /// ソルジャー強化画面の情報.
        /// </summary>
        /// <param name="fieldObjectId">マスターフィールドオブジェクトId.</param>
        /// <param name="isUpgradingSoldier">ソルジャーは強化中か</param>
        /// <returns>ソルジャー強化情報.</returns>
        public SoldierLevelupDetailData GetSoldierLvUpDetailInfo(uint fieldObjectId, out bool isUpgradingSoldier)
        {
            bool constructing = (this.player.unit_upgrade_info != null);
            // constructing means some unit is upgrading, and isUpgradingSoldier means that unit is
            // this one. While any upgrade runs, the flag passed to the detail data is false and a
            // MasterText message is supplied; otherwise an empty string is passed.
            isUpgradingSoldier = constructing && fieldObjectId == this.player.unit_upgrade_info.master_field_object_id;

            // The unit must be owned by the player and have a master record; otherwise this throws
            // ArgumentException.
            Player.Unit player_unit = player.player_unit.Find(u => u.master_field_object_id == fieldObjectId);
            if (player_unit == null)
            {
                throw new ArgumentException("no unit info for " + fieldObjectId);
            }

            MasterFieldObject.Element masterFieldObject
                = MasterFieldObject.Get(player_unit.master_field_object_id);
            if (masterFieldObject == null)
            {
                throw new ArgumentException("no master field object for " + player_unit.master_field_object_id);
            }

            int nextLevel;
            int maxLevel;
            GetNextAndMaxLevel(player_unit.master_field_object_id, player_unit.field_object_level, out nextLevel, out maxLevel);

            int attackCc;
            int hitPoint;
            int rank;
            // Stats are read three times, giving the values at the current, next and max levels.
            GetSoldierData(player_unit.master_field_object_id, player_unit.field_object_level, out hitPoint, out attackCc, out rank);

            int nextAttack;
            int nextHitpoint;
            int nextRank;
            GetSoldierData(player_unit.master_field_object_id, nextLevel, out nextHitpoint, out nextAttack, out nextRank);

            int maxAttack;
            int maxHitpoint;
            int maxRank;
            GetSoldierData(player_unit.master_field_object_id, maxLevel, out maxHitpoint, out maxAttack, out maxRank);

            uint requiredCrystal = 0;
            long requiredSecond = 0;
            bool hasEnoughResource = false;
            uint unusedValue;
            string resourceType;
            // For the unit being upgraded, the cost is the crystal needed to finish now and the
            // time is what remains. Otherwise the cost is the materia for nextLevel, and the time
            // is that level's full upgrade duration. Both costs are stored in requiredCrystal.
            if (isUpgradingSoldier)
            {
                hasEnoughResource = HasEnoughCrystalToBuyTime(player.unit_upgrade_info.end_time, out requiredCrystal, out unusedValue, out requiredSecond);
                resourceType = "crystal";
            }
            else
            {
                MasterFieldObjectLevelUpgrade.Type unused;
                if (HasEnoughResourceInternal(player_unit.master_field_object_id, nextLevel, out unused, out requiredCrystal, out unusedValue) == Error.NoError)
                {
                    hasEnoughResource = true;
                }
                resourceType = "materia";

                uint resourceId = MasterFieldObjectLevel.GetIdByFieldObjectIdAndLevel(player_unit.master_field_object_id, (ushort)nextLevel);
                requiredSecond = MasterFieldObjectLevelUpgrade.GetTimeToCompleteByFieldObjectLevelId(resourceId);
            }

            SoldierLevelupDetailData data = new SoldierLevelupDetailData(
                masterFieldObject.NameLwf, player_unit.field_object_level,
                nextLevel, maxLevel, (int)requiredSecond,
                hitPoint, attackCc, rank,
                nextHitpoint, nextAttack, nextRank,
                maxHitpoint, maxAttack, maxRank,
                (int)requiredCrystal, hasEnoughResource, resourceType,
                !constructing,
                !constructing ? string.Empty : MasterText.GetText(11000035),
                3);
            return data;
        }

        /// <summary>
        /// 強化中であれば、強化更新情報を取得.
        /// </summary>
        /// <param name="timeToComplete">残りの時間.</param>
        /// <param name="requiredCrystal">必要なクリスタル.</param>
        /// <param name="hasEnoughResource">資源が足りているか.</param>
        public void GetSoldierLvUpRefreshData(out int timeToComplete, out uint requiredCrystal, out bool hasEnoughResource)
        {
            // With no upgrade in progress, a warning is logged and the method returns zeros with
            // hasEnoughResource true.
            if (player.unit_upgrade_info == null)
            {
                ErrorEngine.LogWarning("called although level up has been completed already");
                timeToComplete = 0;
                requiredCrystal = 0;
                hasEnoughResource = true;
                return;
            }

            long timeToComplete_;
            uint unused;
            // The remaining time is narrowed from long to int for the caller.
            hasEnoughResource = HasEnoughCrystalToBuyTime(player.unit_upgrade_info.end_time, out requiredCrystal, out unused, out timeToComplete_);
            timeToComplete = (int)timeToComplete_;
        }

        /// <summary>
        /// fieldObjectId のユニットレベルが上げられるか.
        /// </summary>
        /// <param name="fieldObjectId">マスターフィールドオブジェクトID.</param>
        /// <param name="shortageAmount">足りないマテリアの量.</param>
        /// <param name="totalAmount">レベルを上げるのに必要なマテリアの量.</param>
        /// <returns>エラーID.</returns>
        public Error CanLevelupSoldier(uint fieldObjectId, out uint shortageAmount, out uint totalAmount)
        {
            // CanLevelupSoldier and LevelupSoldier share LevelupSoldierInternal: this call passes
            // true and reports the amounts, while LevelupSoldier passes false and discards them.
            return LevelupSoldierInternal(fieldObjectId, true, out shortageAmount, out totalAmount);
        }

        /// <summary>
        /// fieldObjectId のユニットレベルを上げる.
        /// </summary>
        /// <param name="fieldObjectId">マスターフィールドオブジェクトID.</param>
        /// <returns>エラーID.</returns>
        public Error LevelupSoldier(uint fieldObjectId)
        {
            uint unused;
            uint unused2;
            return LevelupSoldierInternal(fieldObjectId, false, out unused, out unused2);
        }

        /// <summary>
        /// ソルジャーlvupの即時完了が可能か.
        /// </summary>
        /// <param name="shortageAmount">不足量.</param>
        /// <returns>Error状態</returns>
        public Error CanFinishSoldierLevelupNow(out uint shortageAmount)
        {
            // Same pairing as the soldier level-up methods. This passes true and returns the
            // shortage; FinishSoldierLevelupNow passes false and ignores both the result and the
            // shortage.
            return FinishSoldierLevelUpNowInternal(true, out shortageAmount);
        }

        /// <summary>
        /// ソルジャーLVup即時完了.
        /// </summary>
        public void FinishSoldierLevelupNow()
        {
            uint unused;
            FinishSoldierLevelUpNowInternal(false, out unused);
        }

        /// <summary>
        /// ソルジャー生産だデータを読み込む.
        /// </summary>
        /// <param name="mapObject">アドレスのマップオブジェクト.</param>
        /// <param name="soldierInfo">ソルジャー情報.</param>
        public void SyncSoldier(Map.MapObject mapObject, Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo)
        {
            // Builds a string with every barrack on the map in brackets. It sends that string with
            // a snapshot of this barrack at the current server time, then calls
            // SetSoldierReadyNotification.
            Map.Barrack barrack = EnsureBarrack(mapObject);

            StringBuilder str = new StringBuilder();
            foreach (Map.Barrack b in map.GetBarrackList())
            {
                str.Append("[" + b.ToString() + "]");
            }

            SendSoldierSnapShot(this.GetServerTime(), barrack, soldierInfo, str.ToString());
            SetSoldierReadyNotification();
        }


        /// <summary>
        /// 生産情報をサーバに通知する.
        /// </summary>
        /// <param name="mapObject">アドレスのマップオブジェクト.</param>
        /// <param name="fieldObjectId">建物ID.</param>
        /// <param name="soldierInfo">ソルジャー情報.</param>
        /// <returns>エラーID.</returns>
        public Error ProduceSoldier(Map.MapObject mapObject, uint fieldObjectId, Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo)
        {
            Map.Barrack barrack = EnsureBarrack(mapObject);
            // The soldierInfo indexer throws KeyNotFoundException when fieldObjectId is missing.
            // The full cost must be covered: with 50 materia and a cost of 80, NotEnoughMateria is
            // returned and nothing is queued.
            uint requiredCost = soldierInfo[fieldObjectId].RequiredMateria;
            if (requiredCost > player.materia.Value)
            {
                return Error.NotEnoughMateria;
            }

            // Materia is deducted before the soldier is queued at the current server time. No
            // server request is sent here.
            player.materia.Subtract(requiredCost);
            barrack.Enqueue(fieldObjectId, GetServerTime());
            return Error.NoError;
        }

        /// <summary>
        /// 生産をキャンセルする.
        /// </summary>
        /// <param name="mapObject">アドレスのマップオブジェクト.</param>
        /// <param name="fieldObjectId">建物ID.</param>
        /// <param name="soldierInfo">ソルジャー情報.</param>
        public void CancelProducingSoldier(Map.MapObject mapObject, uint fieldObjectId, Dictionary<uint, MasterFieldSoldierConstructionLevel.Element> soldierInfo)
        {
            Map.Barrack barrack = EnsureBarrack(mapObject);
            // Materia is refunded only when Cancel reports success. The amount comes from
            // soldierInfo, the same way ProduceSoldier looks up the cost it deducts.
            if (barrack.Cancel(fieldObjectId, this.GetServerTime()))
            {
                uint requiredCost = soldierInfo[fieldObjectId].RequiredMateria;
                player.materia.Add(requiredCost);
            }
        }

        /// <summary>
        /// キューイングしたソルジャーを全キャンセルする.
        /// </summary>
        /// <param name="barrack">バラックの情報.</param>
        private void RefundSoldier(Map.Barrack barrack)
        {
            uint soldierId;
            // Drains the queue until TryDequeue fails, refunding each soldier's materia. The cost
            // comes from the unit's own construction level record, not from a passed-in table, and
            // each dequeue is stamped with a fresh server time.
            while (barrack.TryDequeue(this.GetServerTime(), out soldierId))
            {
                Player.Unit unit = player.FindPlayerSoldier(soldierId);
                uint cost = unit.masterConstructionLevel.RequiredMateria;
                player.materia.Add(cost);
            }
        }

        #endregion
    }
}
