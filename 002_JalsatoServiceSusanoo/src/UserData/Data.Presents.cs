/*
 * Wraps the player object's state and server calls for several game screens: age and purchase
 * queries, the present box, paying for field object upgrades, and personal and union league
 * rankings. The platform queries follow one pattern: a GGL method starts a request, a Phase getter
 * is polled, and then a Status getter gives the code and error. The present box is a cache in
 * player.present. GetPresentList fills it, the Receive methods apply presents locally and remove
 * them, and SendPresentReceiveApi then reports the received ids to the server. Ranking methods
 * queue commands on SusanooCommunicationEngine and hand their results to callbacks, reusing the
 * cached borders and the stored displayed league ids between calls.
 */
using Jalsato.Service.Susanoo.ServerAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuaviNex;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.UserData
{
    public partial class Data
    {
        /// <summary>
        /// Returns the age group as stored, and splits the birthday string into parts. For example,
        /// "2001-04-09" gives 2001, 4 and 9. An empty or malformed birthday leaves all three parts
        /// at 0, so 0 means unknown rather than a real date.
        /// </summary>
        public void GetAge(out int group, out int year, out int month, out int day)
        {
            group = player.ageGroup;

            string birthday = player.ageBirthday;
            year = month = day = 0;
            DateTime date;
            // The exact format and invariant culture make the parse independent of the device
            // locale; any other layout fails the parse and leaves the zeros set just above.
            if (!String.IsNullOrEmpty(birthday) &&
                DateTime.TryParseExact(
                    birthday, "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out date))
            {
                year = date.Year;
                month = date.Month;
                day = date.Day;
            }
        }

        /// <summary>
        /// Only starts the request on the player object. Poll GetGGLVerifyAgePhase and then read
        /// GetGGLVerifyAgeStatus for the outcome.
        /// </summary>
        public void GGLVerifyAge()
        {
            player.GGLVerifyAge();
        }

        public int GetGGLVerifyAgePhase()
        {
            return player.gglVerifyAgePhase;
        }

        /// <summary>
        /// Returns the code and error last stored by the verify-age request. Read them once the
        /// phase shows the request has finished.
        /// </summary>
        public void GetGGLVerifyAgeStatus(out int code, out string error)
        {
            code = player.gglVerifyAgeCode;
            error = player.gglVerifyAgeError;
        }

        /// <summary>
        /// Forwards the minor flag and birth date to the player object. Progress is read back
        /// through GetGGLRegisterAgePhase and GetGGLRegisterAgeStatus.
        /// </summary>
        public void GGLRegisterAge(bool isMinor, int year, int month, int day)
        {
            player.GGLRegisterAge(isMinor, year, month, day);
        }

        public int GetGGLRegisterAgePhase()
        {
            return player.gglRegisterAgePhase;
        }

        public void GetGGLRegisterAgeStatus(out int code, out string error)
        {
            code = player.gglRegisterAgeCode;
            error = player.gglRegisterAgeError;
        }

        /// <summary>
        /// Returns the crystal figures last stored on the player object. Call GGLQueryBalance and
        /// wait on its phase to get current values.
        /// </summary>
        public void GetBalance(out int total, out int charge, out int free, out int chargeEx, out int freeEx)
        {
            total = player.crystalTotal;
            charge = player.crystalCharge;
            free = player.crystalFree;
            chargeEx = player.crystalChargeEx;
            freeEx = player.crystalFreeEx;
        }

        /// <summary>
        /// The default of -1 is passed on unchanged to the player object's query.
        /// </summary>
        public void GGLQueryBalance(int days = -1)
        {
            player.GGLQueryBalance(days);
        }

        public int GetGGLQueryBalancePhase()
        {
            return player.gglQueryBalancePhase;
        }

        public void GetGGLQueryBalanceStatus(out int code, out string error)
        {
            code = player.gglQueryBalanceCode;
            error = player.gglQueryBalanceError;
        }

        /// <summary>
        /// Returns the player object's current product list reference; it is only as fresh as the
        /// last GGLQueryProductList that completed.
        /// </summary>
        public void GetProductList(out ProductList productList)
        {
            productList = player.productList;
        }

        public void GGLQueryProductList()
        {
            player.GGLQueryProductList();
        }

        public int GetGGLQueryProductListPhase()
        {
            return player.gglQueryProductListPhase;
        }


        public void GetGGLQueryProductListStatus(out int code, out string error)
        {
            code = player.gglQueryProductListCode;
            error = player.gglQueryProductListError;
        }

        /// <summary>
        /// Returns the transaction history last stored by GGLQueryTransactionHistory.
        /// </summary>
        public void GetTransactionHistory(out TransactionHistory transactionHistory)
        {
            transactionHistory = player.transactionHistory;
        }

        public void GGLQueryTransactionHistory()
        {
            player.GGLQueryTransactionHistory();
        }

        public int GetGGLQueryTransactionHistoryPhase()
        {
            return player.gglQueryTransactionHistoryPhase;
        }

        public void GetGGLQueryTransactionHistoryStatus(out int code, out string error)
        {
            code = player.gglQueryTransactionHistoryCode;
            error = player.gglQueryTransactionHistoryError;
        }

        /// <summary>
        /// Clears the cache first, so HasPresentDataCache reports false until the response arrives.
        /// The request asks for at most 100 presents as of the current server time. The callback
        /// replaces player.present and the more-present flag before it calls onReceive.
        /// </summary>
        public void GetPresentList(Action onReceive)
        {
            ClearPresentDataCache();

            var command = new PresentboxList();
            command.request.limit = 100;
            command.request.event_time = GetServerTime();
            command.onReceive = (payload) =>
            {
                JsonData json = JsonMapper.ToObject(payload);
                player.hasMorePresent = (bool)json["more_present"];
                player.present = Player.Present.Load(json["presents"]);
                onReceive();
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }

        /// <summary>
        /// Builds display rows from the cached presents, stopping at 100 entries to match the
        /// request limit in GetPresentList. Two flags are passed inverted: an unchecked present is
        /// passed as true, and a present with no limit is passed as true.
        /// </summary>
        public ListEx<PresentData> GetPresentListFromCache()
        {
            ListEx<PresentData> presentListCache = new ListEx<PresentData>();
            for (int i = 0; i < player.present.Count; ++i)
            {
                // Guards against a cache longer than 100, for example after a load that returned
                // more entries.
                if (i >= 100)
                {
                    break;
                }
                Player.Present present = player.present[i];
                int openDateYear, openDateMonth, openDateDay;
                present.GetOpenDate(out openDateYear, out openDateMonth, out openDateDay);

                presentListCache.Add(new PresentData(
                    System.Convert.ToUInt32(present.player_present_id),
                    present.GetTypeText(),
                    !present.is_checked,
                    present.GetNameText(),
                    present.GetJNameText(),
                    present.quantity,
                    present.GetExpText(),
                    openDateYear,
                    openDateMonth,
                    openDateDay,
                    !present.HasLimit(),
                    present.GetNumLimitMinute()
                ));
            }

            return presentListCache;
        }

        /// <summary>
        /// With no cache loaded, this reports false no matter what the last response said.
        /// </summary>
        public bool HasMorePresent()
        {
            if (player.present == null)
            {
                return false;
            }
            return player.hasMorePresent;
        }

        public bool HasPresentDataCache()
        {
            return (player.present != null) && (player.present.Count > 0);
        }

        /// <summary>
        /// Setting the cache to null makes HasMorePresent and HasPresentDataCache return false
        /// until GetPresentList refills it.
        /// </summary>
        public void ClearPresentDataCache()
        {
            player.present = null;
        }

        /// <summary>
        /// Adds a field object from present if it can be and removes the present.
        /// </summary>
        /// <param name="mapObjectId">Added object's map id</param>
        /// <param name="grid">Added object's grid</param>
        /// <exception cref="InvalidOperationException">When the present cannot be received</exception>
        /// <exception cref="InvalidOperationException">When the object cannot be additionally placed</exception>
        public void ReceiveFieldPresent(int mapObjectId, uint presentId, Grid grid)
        {
            // Only decoration presents come through here; ReceivePresentInternal does nothing for
            // decorations, so they are placed on the field by this method instead.
            Player.Present present = player.GetPresentById(presentId);
            if (present == null)
            {
                throw new InvalidOperationException("present does not exist");
            }
            if (present.type != Player.Present.Type.Decoration)
            {
                throw new InvalidOperationException("present type is not decoration");
            }

            // The object is placed before the present is removed. If AddFieldObjectInternal
            // throws, RemovePresent is never reached and the present stays in the list.
            AddFieldObjectInternal(mapObjectId, present.master_item_id, grid, presentId);
            player.RemovePresent(presentId);
        }
        
        /// <summary>
        /// Receive a present and remove it from the list if the present can be 
        /// received.
        /// If it cannot be received, the reason is added to presentNames.
        /// </summary>
        /// <param name="presentNames">Messages for presents that could not be received.</param>
        /// <returns>True if the present has been sent for receiving.</returns>
        public bool ReceivePresent(uint presentId, out List<string> presentNames)
        {
            // The same server time is used both as the request's event time and for the expiry
            // check, so the client and the request agree on what counts as expired.
            var command = new PresentboxGet();
            long now = GetServerTime();
            command.request.event_time = now;
            List<ulong> presentIds = new List<ulong>();
            presentNames = new List<string>();
            // Throws if the id is not in the cache. Otherwise the present is applied locally when
            // receivable, a message is added for any failure, and an expired present is dropped
            // from the cache.
            TryReceiveAndPrepareCommand(presentId, now, ref presentIds, ref presentNames);

            // Nothing is sent when the present was not accepted for the command. Examples are a
            // full inventory, an owned decoration, or an expired crystal.
            if (presentIds.Count > 0)
            {
                SendPresentReceiveApi(command, presentIds);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Receive all presents and remove from the list.
        /// Presents that cannot be received, except expired ones, are left in the list.
        /// </summary>
        /// <param name="presentNames">Messages for presents that could not be received.</param>
        /// <returns>List of presents which could not be received.</returns>
        public ListEx<PresentData> ReceiveAllPresent(out List<string> presentNames, out bool canReceiveCrystal)
        {
            var command = new PresentboxGet();
            long now = GetServerTime();
            command.request.event_time = now;
            List<ulong> presentIds = new List<ulong>();
            presentNames = new List<string>();
            // When the crystal presents in the box add up to more than 100000, every crystal
            // present is skipped below, and no message is produced for those skipped presents.
            canReceiveCrystal = !IsAllCrystalQuantityExceedsLimit();

            // Iterates over a copy, because TryReceiveAndPrepareCommand and SendPresentReceiveApi
            // both remove entries from player.present during the pass.
            foreach (var present in player.present.ToArray())
            {
                if (!canReceiveCrystal && present.type == Player.Present.Type.Crystal)
                {
                    continue;
                }

                TryReceiveAndPrepareCommand(present.player_present_id, now, ref presentIds, ref presentNames);
            }

            if (presentIds.Count > 0)
            {
                SendPresentReceiveApi(command, presentIds);
            }
            // The returned rows are whatever remains in the cache: presents that failed for a
            // reason other than expiry, skipped crystals, and decorations still awaiting
            // placement.
            return GetPresentListFromCache();
        }

        /// <summary>
        /// Sums quantities across all crystal presents. For example, 60000 and 50000 give 110000,
        /// which is over the limit; a total of exactly 100000 is not.
        /// </summary>
        private bool IsAllCrystalQuantityExceedsLimit()
        {
            int crystalQuantity = 0;
            foreach (Player.Present present in player.present)
            {
                if (present.type == Player.Present.Type.Crystal)
                {
                    crystalQuantity += present.quantity;
                }
            }
            return crystalQuantity > 100000;
        }

        /// <summary>
        /// Runs the steps for one present in a fixed order: apply it locally, collect a message,
        /// decide whether the id goes into the request, then drop it if it has expired. An unknown
        /// id throws before anything changes.
        /// </summary>
        private void TryReceiveAndPrepareCommand(ulong presentId, long now, ref List<ulong> presentIds, ref List<string> presentNames)
        {
            Player.Present present = player.GetPresentById(presentId);
            if (present == null)
            {
                throw new InvalidOperationException("No Present data");
            }

            // For a receivable present, the resources are already added to the player here, before
            // the server request is queued.
            ReceiveError receiveErrorCode = ReceivePresentInternal(present, now);

            string stringToBeToasted = GetStringToBeToasted(present, receiveErrorCode);
            if (stringToBeToasted != null)
            {
                presentNames.Add(stringToBeToasted);
            }
            if (ShouldIncludeInCommand(receiveErrorCode, present))
            {
                presentIds.Add(presentId);
            }
            if (receiveErrorCode == ReceiveError.Expired)
            {
                player.RemovePresent(presentId);
            }
        }

        /// <summary>
        /// Three cases send an id to the server: a receivable present other than a decoration, an
        /// expired decoration, and an expired union flag colour. All other results, including
        /// expired materia, orb, crystal or rune, are not sent. Receivable decorations are left for
        /// ReceiveFieldPresent.
        /// </summary>
        private bool ShouldIncludeInCommand(ReceiveError errorCode, Player.Present present)
        {
            return (errorCode == ReceiveError.NoError && present.type != Player.Present.Type.Decoration)
                || (errorCode == ReceiveError.Expired && present.type == Player.Present.Type.Decoration)
                || (errorCode == ReceiveError.Expired && present.type == Player.Present.Type.UnionFlagColor);
        }

        /// <summary>
        /// Returns null when there is nothing to report. For each failure code, it fetches a master
        /// text and replaces #{Item} with the present's name. An unmatched code throws, and the
        /// message includes the present's type.
        /// </summary>
        private string GetStringToBeToasted(Player.Present present, ReceiveError errorCode)
        {
            switch (errorCode)
            {
                case ReceiveError.NoError:
                    return null;

                case ReceiveError.OverCapacity:
                    return MasterText.GetText(16000001u).Replace("#{Item}", present.GetJNameText());

                case ReceiveError.AlreadyOwned:
                    return MasterText.GetText(16000002u).Replace("#{Item}", present.GetJNameText());

                case ReceiveError.Expired:
                    return MasterText.GetText(16000003u).Replace("#{Item}", present.GetJNameText());

                case ReceiveError.CrystalTransactionLimit:
                    return MasterText.GetText(16000004u).Replace("#{Item}", present.GetJNameText());
                
                default:
                    throw new InvalidOperationException("No matching type " + present.type);
            }
        }
        
        private void SendPresentReceiveApi(PresentboxGet command, List<ulong> presentIds)
        {
            // UpdateAfter is called on the command before any ids are added to it.
            command.UpdateAfter();
            foreach (ulong presentId in presentIds)
            {
                // Each id is added to the request and removed from the local cache right away, so
                // the box updates before the server replies.
                command.Add(presentId);
                player.RemovePresent(presentId);
            }
            command.onReceive = (json) => {

                JsonData jsonData = JsonMapper.ToObject(json);

                // The response pairs each rune present with the server ids for the runes it
                // created. The local runes made in ReceivePresentInternal are found by present id
                // and position j, matching the index passed to Rune.Build, and are then given
                // their server ids.
                if (jsonData["rune_info"] != null)
                {
                    for (int i = 0; i < jsonData["rune_info"].Count; ++i)
                    {
                        JsonData runeInfoJson = jsonData["rune_info"][i];

                        ulong presentId = (ulong)runeInfoJson["player_present_id"];

                        for (int j = 0; j < runeInfoJson["player_rune_ids"].Count; ++j)
                        {
                            Player.Rune rune = player.GetRuneByPresentIdAndIndex(presentId, j);
                            if (rune == null)
                            {
                                // Throws when the response lists more rune ids than were built
                                // locally for that present.
                                throw new InvalidOperationException("rune cannot be found");
                            }
                            rune.player_rune_id = (ulong)runeInfoJson["player_rune_ids"][j];
                        }
                    }
                }
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(command);
        }

        private ReceiveError ReceivePresentInternal(Player.Present present, long now)
        {
            // Returns without changing the player when the check fails, so a failed present leaves
            // every resource untouched.
            ReceiveError errorCode = CanReceivePresent(present, now);
            if (errorCode != ReceiveError.NoError)
            {
                return errorCode;
            }

            switch (present.type)
            {
                case Player.Present.Type.Materia:
                    AddPlayerMateria(present.quantity);
                    break;

                case Player.Present.Type.Orb:
                    AddPlayerOrb(present.quantity);
                    break;

                case Player.Present.Type.Crystal:
                    AddPlayerCrystal(present.quantity);
                    break;

                // Decorations add nothing here; they are placed through ReceiveFieldPresent.
                case Player.Present.Type.Decoration:
                    break;

                case Player.Present.Type.UnionFlagColor:
                    player.AddUnionFlag(present.master_item_id);
                    break;

                // One rune is built per unit of quantity, each tagged with the present id and its
                // index i. For example, quantity 3 gives runes 0, 1 and 2, which the server
                // response later matches by index.
                case Player.Present.Type.Rune:
                    for (int i = 0; i < present.quantity; ++i)
                    {
                        Player.Rune playerRune = Player.Rune.Build(present.master_item_id, present.player_present_id, i);
                        player.rune.Add(playerRune);
                        // The tip dialog request is repeated for every rune built.
                        player.tutorial.OpenTipDialog(Tutorial.Dialog.GetFirstRune);
                    }
                    break;

                case Player.Present.Type.Ticket:
                    throw new NotImplementedException("Not implemented");

                default:
                    throw new InvalidOperationException("No matching type");
            }

            return ReceiveError.NoError;
        }
        /// <param name="now">Current timestamp</param>
        /// <returns>Either Expired, OverCapacity, AlreadyOwned, CrystalTransactionLimit, or NoError if receivable</returns>
        private ReceiveError CanReceivePresent(Player.Present present, long now)
        {
            // Expiry is checked before any type rule, so an expired present is always reported as
            // Expired even if it would also be over capacity or already owned.
            if (present.HasExpired(now))
            {
                return ReceiveError.Expired;
            }

            switch (present.type)
            {
                case Player.Present.Type.Materia:
                    if (!CanAddPlayerMateria(present.quantity))
                    {
                        return ReceiveError.OverCapacity;
                    }
                    break;

                case Player.Present.Type.Orb:
                    if (!CanAddPlayerOrb(present.quantity))
                    {
                        return ReceiveError.OverCapacity;
                    }
                    break;

                case Player.Present.Type.Crystal:
                    // Cannot be received if over the limit. (100000 is the limit)
                    if (present.quantity > 100000)
                    {
                        return ReceiveError.CrystalTransactionLimit;
                    }
                    // Returns at once, so a crystal present of 100000 or less is receivable
                    // regardless of the player's current crystal count.
                    return ReceiveError.NoError;

                case Player.Present.Type.Decoration:
                    if (player.IsStatueAlreadyPurchased(present.master_item_id))
                    {
                        return ReceiveError.AlreadyOwned;
                    }
                    break;

                case Player.Present.Type.UnionFlagColor:
                    if (player.IsUnionFlagAlreadyPurchased(present.master_item_id))
                    {
                        return ReceiveError.AlreadyOwned;
                    }
                    break;

                // Runes have no capacity check and are always receivable once unexpired.
                case Player.Present.Type.Rune:
                    break;

                case Player.Present.Type.Ticket:
                    throw new NotImplementedException("Not implemented");
                
                default:
                    throw new InvalidOperationException("No matching type");
            }

            return ReceiveError.NoError;
        }

        /// <summary>
        /// Returns true when the object is a decoration
        /// </summary>
        public bool IsDecoration(uint presentId)
        {
            // An unknown present id gives false instead of an exception.
            Player.Present present = player.GetPresentById(presentId);

            if(present == null)
            {
                return false;
            }
            return present.IsDecoration();
        }

        public uint GetMasterItemId(uint presentId)
        {
            // Returns 0 for an unknown present id, so 0 doubles as the not-found value.
            Player.Present present = player.GetPresentById(presentId);

            if (present == null)
            {
                return 0;
            }

            return present.GetMasterItemId();
        }

        /// <summary>
        /// Scales the master resource quantity by a percentage factor, 100 by default. For example,
        /// 333 at a factor of 150 gives 333 * 150 / 100, which is 499 after integer division.
        /// Throws when the level id has no master entry.
        /// </summary>
        private int GetPrice(MasterFieldObjectLevelUpgrade.Element masterUpgrade)
        {
            MasterFieldObjectLevel.Element master = MasterFieldObjectLevel.Get(masterUpgrade.MasterFieldObjectLevelId);
            if (master == null)
            {
                throw new ArgumentException("invalid id " + masterUpgrade.MasterFieldObjectLevelId);
            }

            int factor = 100;

            // Alchemist House
            if (master.MasterFieldObjectId == 109000)
            {
                // The factor is looked up for the house count plus one, which is the number the
                // player will own after this upgrade.
                factor = MasterExchange.GetAlchemistHousePriceFactor(alchemistHouseList.Count + 1);
            }

            return (int)masterUpgrade.ResourceQuantity * factor / 100;
        }

        /// <summary>
        /// Takes the upgrade price from the matching resource. For materia or orb, any shortfall is
        /// converted to crystal and taken from the crystal balance. Throws before changing any
        /// balance when the crystal balance cannot cover what is needed.
        /// </summary>
        private void Pay(MasterFieldObjectLevelUpgrade.Element masterUpgrade)
        {
            long price = GetPrice(masterUpgrade);

            switch (masterUpgrade.ResourceType)
            {
                case MasterFieldObjectLevelUpgrade.Type.Materia:
                    if(price > player.materia.Value)
                    {
                        // Only the missing part is converted. For example, a price of 500 with 200
                        // materia converts 300, and the materia balance is then set to 0.
                        long crystalAmountReceived = Converter.MateriaToCrystal(price - player.materia.Value);
                        if (crystalAmountReceived > player.crystal.Value)
                        {
                            throw new InvalidOperationException("crystal shortge");
                        }
                        player.crystal.Subtract(crystalAmountReceived);
                        player.materia.Set(0);
                    }
                    else
                    {
                        player.materia.Subtract(price);
                    }
                    break;

                case MasterFieldObjectLevelUpgrade.Type.Orb:
                    if (price > player.orb.Value)
                    {
                        // Same rule as materia: the orb shortfall is converted and charged in
                        // crystal, and the orb balance is emptied.
                        long crystalAmountOrbNeeded = Converter.OrbToCrystal(price - player.orb.Value);
                        if (crystalAmountOrbNeeded > player.crystal.Value)
                        {
                            throw new InvalidOperationException("crystal shortge");
                        }
                        player.crystal.Subtract(crystalAmountOrbNeeded);
                        player.orb.Set(0);
                    }
                    else
                    {
                        player.orb.Subtract(price);
                    }
                    break;

                case MasterFieldObjectLevelUpgrade.Type.Crystal:
                    if (price > player.crystal.Value)
                    {
                        throw new InvalidOperationException("crystal shortge");
                    }
                    player.crystal.Subtract(price);
                    break;

                default:
                    throw new InvalidOperationException("unsupported resource type " + masterUpgrade.ResourceType);
            }
        }

        /// <summary>
        /// Calls onReceive directly when the borders are already cached, and otherwise after the
        /// ranking status response arrives, so callers must handle either timing. Once borders is
        /// non-null it is reused for every league and is never fetched again here.
        /// </summary>
        private void GetBorderInformation(uint unionLeagueId, Action<int, int> onReceive)
        {
            int upgradeBorder;
            int downgradeBorder;

            if (borders != null)
            {
                GetBorderInformationFromCache(unionLeagueId, out upgradeBorder, out downgradeBorder);
                onReceive(upgradeBorder, downgradeBorder);
            }
            else
            {
                RankingUnionStatus status = new RankingUnionStatus();
                status.onReceive = (payload) =>
                {
                    // The list is replaced as a whole from current.borders in the response.
                    borders = new List<Borders>();
                    JsonData json = JsonMapper.ToObject(payload);
                    for (int i = 0; i < json["current"]["borders"].Count; ++i)
                    {
                        JsonData bordersJson = json["current"]["borders"][i];
                        Borders border = Borders.Load(bordersJson);
                        borders.Add(border);
                    }

                    GetBorderInformationFromCache(unionLeagueId, out upgradeBorder, out downgradeBorder);
                    onReceive(upgradeBorder, downgradeBorder);
                };

                SusanooCommunicationEngine.GetInstance().AddCommand(status);
            }
        }

        /// <summary>
        /// When no entry matches the league, both borders stay at Int32.MaxValue. Against those
        /// values any rank counts as above the upgrade line, and no rank counts as below the
        /// downgrade line.
        /// </summary>
        private void GetBorderInformationFromCache(uint unionLeagueId, out int upgradeBorder, out int downgradeBorder)
        {
            upgradeBorder = Int32.MaxValue;
            downgradeBorder = Int32.MaxValue;
            foreach (Borders border in borders)
            {
                if (border.masterUnionLeagueId == unionLeagueId)
                {
                    upgradeBorder = border.borderUpgradeUnionRank;
                    downgradeBorder = border.borderDowngradeUnionRank;
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the current league assigned to player
        /// </summary>
        public uint GetCurrentLeague()
        {
            return player.personal_league_id;
        }

        /// <summary>
        /// Throws when either league id has no master entry. The direction comes from the lower
        /// trophy bounds: for example, a current value of 1200 against a last value of 800 gives
        /// 400, which is Up. Equal bounds mean Stay.
        /// </summary>
        public bool HasChangedLeague(out LeagueUpDownData leagueUpDownData)
        {
            MasterPersonalLeague.Element current = MasterPersonalLeague.Get(player.personal_league_id);
            if (current == null)
            {
                throw new InvalidOperationException("invalid id " + player.personal_league_id);
            }

            MasterPersonalLeague.Element last = MasterPersonalLeague.Get(player.last_personal_league_id);
            if (last == null)
            {
                throw new InvalidOperationException("invalid id " + player.last_personal_league_id);
            }

            LeagueUpDownData.LeagueChangeState changeStatus = LeagueUpDownData.LeagueChangeState.Stay;
            int numTrophy = (int)current.LowerTrophy - (int)last.LowerTrophy;
            if (numTrophy < 0)
            {
                changeStatus = LeagueUpDownData.LeagueChangeState.Down;
            }
            else if (numTrophy > 0)
            {
                changeStatus = LeagueUpDownData.LeagueChangeState.Up;
            }

            string currLeagueSubIndex;
            // Leagues with SubLeagueNum 0 use the plain name. Otherwise the number is appended, so
            // sub league 2 becomes the name followed by "2".
            if (current.SubLeagueNum == 0)
            {
                currLeagueSubIndex = current.NameLwf;
            }
            else
            {
                currLeagueSubIndex = current.NameLwf + current.SubLeagueNum.ToString();
            }

            leagueUpDownData = new LeagueUpDownData(last.NameLwf, current.NameLwf, currLeagueSubIndex, changeStatus);

            // The comparison is taken before ResetLastPersonalLeague runs, so the result reflects
            // the ids as they were on entry.
            bool hasChanges = player.personal_league_id != player.last_personal_league_id;
            player.ResetLastPersonalLeague();
            return hasChanges;
        }

        /// <summary>
        /// Builds one row per personal league in ascending lower-trophy order. firstLeagueNum is
        /// the 1-based position of the player's league in that order, or 1 if it is not found. The
        /// return value is whatever the player object reports for IsLeaguechanged.
        /// </summary>
        public bool GetRankingData(out ListEx<LeagueData> leagueDataArr, out int firstLeagueNum, out bool isSelfRanking, out bool hasUnionRole)
        {
            firstLeagueNum = 1;
            isSelfRanking = false;
            hasUnionRole = false;

            leagueDataArr = new ListEx<LeagueData>();

            int leagueNum = 1;
            List<MasterPersonalLeague.Element> personalLeaguelist = MasterPersonalLeague.GetListSortedByLowerTrophy();
            foreach (MasterPersonalLeague.Element personalLeague in personalLeaguelist)
            {
                // A league id of 0 means the player has no league, so no row is marked current.
                bool isCurrentLeague = player.personal_league_id != 0 && personalLeague.Id == player.personal_league_id;
                LeagueData leagueData = new LeagueData(
                    personalLeague.Id, personalLeague.NameLwf, MasterText.GetText(personalLeague.Name),     // Name
                    (int)personalLeague.LowerTrophy,                                                        // Lower trophy
                    (int)personalLeague.UpperTrophy,                                                        // Upper trophy
                    (int)personalLeague.BonusOrb,                                                           // Orb bonus
                    (int)personalLeague.BonusMateria,                                                       // Materia bonus
                    isCurrentLeague,                                                                        // Is current league
                    personalLeague.Id == 1 ? true : false                                                   // Is the league NONE
                    );

                leagueDataArr.Add(leagueData);
                if (player.personal_league_id == personalLeague.Id)
                {
                    firstLeagueNum = leagueNum;
                }
                ++leagueNum;
            }

            if (player.personal_league_id != 0)
            {
                isSelfRanking = true;
            }

            if (PlayerHasJoinedUnion())
            {
                hasUnionRole = player.union.HasUnionRole();
            }

            return player.IsLeaguechanged();
        }

        /// <summary>
        /// onReceive runs once for each entry in the response's ranking array, and selfRanking
        /// holds the rank of the last entry. Throws inside the callback when the player's league id
        /// has no master entry.
        /// </summary>
        public void GetMyLeague(Action<MyLeagueData> onReceive)
        {
            RankingPersonalPlayerGet play = new RankingPersonalPlayerGet();
            play.onReceive = (payload) =>
            {
                JsonData json = JsonMapper.ToObject(payload);
                for (int i = 0; i < json["ranking"].Count; i++)
                {
                    JsonData rankingJson = json["ranking"][i];
                    DataRanking range = DataRanking.Load(rankingJson);

                    MasterPersonalLeague.Element personalLeague = MasterPersonalLeague.Get(player.personal_league_id);
                    if (personalLeague == null)
                    {
                        throw new ArgumentException("invalid id " + player.personal_league_id);
                    }

                    selfRanking = range.rank;

                    MyLeagueData myLeagueData = new MyLeagueData(
                        personalLeague.NameLwf, range.rank, range.differenceNum, range.isNewRankIn, range.playerName,
                        range.flagName, range.unionName, range.attackNum, range.defenceNum, range.trophy 
                    );
                    onReceive(myLeagueData);
                }
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(play);
        }

        /// <summary>
        /// Stores the league id so that later paging and self-centered calls reuse it; this must be
        /// called before either of those.
        /// </summary>
        public void GetRankingList(uint leagueId, int buttonIndex, Action<RankRefreshData> onReceive)
        {
            displayingLeagueId = leagueId;
            GetRankingListInternal(leagueId, buttonIndex, false, onReceive);
        }

        public void GetRankingPagingList(int buttonIndex, Action<RankRefreshData> onReceive)
        {
            GetRankingListInternal(displayingLeagueId, buttonIndex, false, onReceive);
        }

        public void GetSelfCenteredRankingList(int buttonIndex, Action<RankRefreshData> onReceive)
        {
            GetRankingListInternal(displayingLeagueId, buttonIndex, true, onReceive);
        }

        /// <summary>
        /// Requests up to 50 players, with buttonIndex passed straight through as the offset.
        /// selfRankIndex is the player's index within the returned page, and it stays 0 when the
        /// player is not on that page.
        /// </summary>
        private void GetRankingListInternal(uint leagueId, int buttonIndex, bool isSelfCentered, Action<RankRefreshData> onReceive)
        {
            int selfRankIndex = 0;
            RankingPersonalRangeGet range = new RankingPersonalRangeGet();
            range.request.offset = buttonIndex;                         // Offset of the list of people to be displayed.
            range.request.limit = 50;                                   // Number of people to be displayed at one time.
            range.request.master_personal_league_id = leagueId;         // League ID to be displayed
            range.request.is_center = isSelfCentered;                   // Flag to indiciate if the ranking listing should be centered in oneself.
            range.onReceive = (payload) =>
            {
                JsonData json = JsonMapper.ToObject(payload);
                ListEx<RankData> rankList = new ListEx<RankData>();
                for (int i = 0; i < json["ranking"].Count; i++)
                {
                    JsonData rankingJson = json["ranking"][i];
                    DataRanking ranking = DataRanking.Load(rankingJson);
                    // With no union, isSameUnion is false for every row.
                    bool isSameUnion = (player.union != null) && (player.union.id == ranking.unionId);
                    bool isSelf = ranking.playerId == player.player_id;

                    RankData rankData = new RankData(
                        ranking.playerId, ranking.unionId, ranking.rank, ranking.differenceNum, ranking.isNewRankIn, ranking.playerName, 
                        ranking.flagName, ranking.unionName, ranking.attackNum, ranking.defenceNum, ranking.trophy, 
                        ranking.DoesBelongToUnion(), isSameUnion, isSelf
                    );
                    rankList.Add(rankData);

                    if (ranking.playerId == GetPlayerId())
                    {
                        selfRankIndex = i;
                    }
                }

                // ranking_count is the server's total, not the page size, and is what the list
                // uses for paging.
                int cntRank = (int)json["ranking_count"];
                bool isSameLeague = player.personal_league_id == leagueId;
                RankRefreshData refreshData = new RankRefreshData(rankList, cntRank, buttonIndex, isSameLeague,
                    isSelfCentered, selfRankIndex);
                onReceive(refreshData);
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(range);
        }

        /// <summary>
        /// Builds one row per union league in id order, plus a summary row for the league with the
        /// largest id, which carries up to three rewards. Returns true only when the player is in a
        /// union whose league changed and the season is not collecting results.
        /// </summary>
        public bool GetUnionRankingData(out ListEx<UnionLeagueData> unionLeagueDataArr, out TopUnionLeagueData topUnionData, out int firstLeagueNum, out bool isUnionLeader)
        {
            unionLeagueDataArr = new ListEx<UnionLeagueData>();
            topUnionData = null;
            // Until a matching union league is found, the position defaults to the default
            // league's id cast to int.
            firstLeagueNum = (int)GetDefaultUnionLeague();
            isUnionLeader = false;

            if (PlayerHasJoinedUnion())
            {
                isUnionLeader = (player.union.role == Jalsato.Service.Susanoo.ServerAPI.Union.Member.Role.Leader);
            }

            MasterUnionLeague.Element largestIdLeague = null;

            int leagueNum = 1;
            List<MasterUnionLeague.Element> unionLeaguelist = MasterUnionLeague.GetListSortedById();
            foreach (MasterUnionLeague.Element unionLeague in unionLeaguelist)
            {
                bool isSameLeagueAsPlayerJoinedUnion = PlayerHasJoinedUnion() && (player.union.masterUnionLeagueId == unionLeague.Id);

                UnionLeagueData unionLeagueData = new UnionLeagueData(
                    unionLeague.Id, unionLeague.NameLwf, MasterText.GetText(unionLeague.Name), // Name
                    0,0,                                // Lower trophy and Upper trophy. Not used.
                    (int)unionLeague.BonusOrb,          // Orb bonus
                    (int)unionLeague.BonusMateria,      // Materia bonus
                    (int)(conf.current_season.closed_at - GetServerTime()), // Remaining days
                    isSameLeagueAsPlayerJoinedUnion, // Is current league
                    unionLeague.IsLowestLeague()                            // Is lowest league (None)
                );
                unionLeagueDataArr.Add(unionLeagueData);

                if (player.union != null && player.union.masterUnionLeagueId == unionLeague.Id)
                {
                    firstLeagueNum = leagueNum;
                }
                ++leagueNum;

                if (largestIdLeague == null)
                {
                    largestIdLeague = unionLeague;
                }
                
                // Uses >= so that, among equal ids, the later entry wins.
                if(unionLeague.Id >= largestIdLeague.Id)
                {
                    largestIdLeague = unionLeague;
                }
            }

            ListEx<TopUnionLeagueData.UnionBonus> unionBonus = new ListEx<TopUnionLeagueData.UnionBonus>();
            List<MasterUnionLeagueReward.Element> bonusList = GetRewardsById(largestIdLeague.Id);

            // Always yields exactly three slots, padded with null. For example, two rewards give
            // the two rewards followed by null.
            for (int i = 0; i < 3; ++i)
            {
                if (bonusList.Count > i)
                {
                    MasterUnionLeagueReward.Element bonus = bonusList[i];
                    TopUnionLeagueData.UnionBonus unionBonusData = new TopUnionLeagueData.UnionBonus(
                        bonus.IsRune(),     // isRune
                        bonus.GetName(),    // name
                        bonus.GetQuantity() // numItem
                    );
                    unionBonus.Add(unionBonusData);
                }
                else
                {
                    unionBonus.Add(null);
                }
            }

            // Compares against the default union league id, not the largest-id league shown in
            // this summary.
            bool isSameLeagueAsPlayerJoinedUnionTop = PlayerHasJoinedUnion() && (player.union.masterUnionLeagueId == GetDefaultUnionLeague());           // Is current league
            bool isLowestLeague = (largestIdLeague.Id == 1);    // Is lowest league (None)
            topUnionData = new TopUnionLeagueData(largestIdLeague.Id, largestIdLeague.NameLwf, MasterText.GetText(largestIdLeague.Name), // Name
                0, 0,                                               // Lower trophy and Upper trophy. Not used.
                (int)largestIdLeague.BonusOrb,                      // Orb bonus
                (int)largestIdLeague.BonusMateria,                  // Materia bonus
                (int)(conf.current_season.closed_at - GetServerTime()), // Remaining days
                isSameLeagueAsPlayerJoinedUnionTop,                 // Is current league
                isLowestLeague,                                     // Is lowest league (None)
                unionBonus                                          // List of union bonus. 3 items. null if no bonus.                
                );

            if (!PlayerHasJoinedUnion())
            {
                return false;
            }

            // Union result information
            return player.union.HasChangedLeague() && !conf.current_season.IsCollectingResult();
        }

        /// <summary>
        /// Reports null right away when the player has no union; otherwise the borders are loaded
        /// first, then the ranking is requested.
        /// </summary>
        public void GetMyUnionLeague(Action<MyUnionLeagueData> onReceive)
        {
            if (!PlayerHasJoinedUnion())
            {
                onReceive(null);
                return;
            }

            GetBorderInformation(player.union.masterUnionLeagueId, (upgradeBorder, downgradeBorder) =>
            {
                GetMyUnionLeagueInternal(upgradeBorder, downgradeBorder, onReceive);
            });
        }

        /// <summary>
        /// Throws when the union's league id has no master entry. The request is for the current
        /// season.
        /// </summary>
        private void GetMyUnionLeagueInternal(int upgradeBorder, int downgradeBorder, Action<MyUnionLeagueData> onReceive)
        { 
            MasterUnionLeague.Element master = MasterUnionLeague.Get(player.union.masterUnionLeagueId);
            if (master == null)
            {
                throw new ArgumentException("invalid id " + player.union.masterUnionLeagueId);
            }

            RankingUnionUnionGet rank = new RankingUnionUnionGet();
            rank.request.season_id = GetSeasonId();
            rank.onReceive = (payload) =>
            {
                JsonData json = JsonMapper.ToObject(payload);
                // An empty ranking reports null; the loop below then runs zero times, so no
                // further callback follows.
                if (json["ranking"].Count == 0)
                {
                    onReceive(null);
                }
                for (int i = 0; i < json["ranking"].Count; ++i)
                {
                    JsonData rankingJson = json["ranking"][i];
                    DataUnionRanking unionRanking = DataUnionRanking.Load(rankingJson);


                    bool isUpLine = false;
                    bool isDownLine = false;

                    // The highest league has no promotion line and the lowest has no relegation
                    // line. For example, with an upgrade border of 4 and a downgrade border of 20,
                    // rank 3 is on the up line and rank 21 is on the down line.
                    if (!master.IsHighestLeague() && unionRanking.rank < upgradeBorder)
                    {
                        isUpLine = true;
                    }
                    if (!master.IsLowestLeague() && unionRanking.rank > downgradeBorder)
                    {
                        isDownLine = true;
                    }
                    unionRanking.SetAdditionalInformation(player.union.masterUnionLeagueId, isUpLine, isDownLine);
                    // Overwrites the union's stored league id with the one in the response, so
                    // later calls use the server's value.
                    player.union.masterUnionLeagueId = unionRanking.leagueId;

                    MyUnionLeagueData myUnionLeagueData = new MyUnionLeagueData(
                        master.NameLwf, unionRanking.rank, unionRanking.differenceNum, unionRanking.isNewRankIn, 
                        unionRanking.leaderName, unionRanking.flagName, player.union.name, unionRanking.memberNum, 
                        unionRanking.memberMax, unionRanking.trophy, unionRanking.isUpLine, unionRanking.isDownLine
                    );
                    onReceive(myUnionLeagueData);
                }
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(rank);
        }

        /// <summary>
        /// Stores the league id before the border lookup, so paging calls made before the callback
        /// fires already see the new league. Each page holds 50 unions.
        /// </summary>
        public void GetUnionRankingList(uint unionLeagueId, int buttonIndex, Action<UnionRankRefreshData> onReceive)
        {
            displayingUnionLeagueId = unionLeagueId;
            GetBorderInformation(unionLeagueId, (upgradeBorder, downgradeBorder) =>
            {
                GetUnionRankingListInternal(unionLeagueId, buttonIndex, upgradeBorder, downgradeBorder, 50, false, onReceive);
            });
        }

        /// <summary>
        /// Goes back through GetUnionRankingList with the stored id, so the stored id is written
        /// again and the borders come from the cache.
        /// </summary>
        public void GetUnionRankingPagingList(int buttonIndex, Action<UnionRankRefreshData> onReceive)
        {
            GetUnionRankingList(displayingUnionLeagueId, buttonIndex, onReceive);
        }

        /// <summary>
        /// Uses the stored league id without updating it, and asks for a page centered on the
        /// player's union.
        /// </summary>
        public void GetSelfCenteredUnionRankingList(int buttonIndex, Action<UnionRankRefreshData> onReceive)
        {
            GetBorderInformation(displayingUnionLeagueId, (upgradeBorder, downgradeBorder) =>
            {
                GetUnionRankingListInternal(displayingUnionLeagueId, buttonIndex, upgradeBorder, downgradeBorder, 50, true, onReceive);
            });
        }
    }
}
