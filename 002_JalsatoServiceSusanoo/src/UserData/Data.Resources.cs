/*
 * Part of the Data class covering union league rankings and rewards, the player's materia, orb and
 * crystal balances and how they are spread over map buildings, resource collection from one
 * building, and rune listing and repair. Ranking and league-bonus queries run asynchronously: they
 * build a request, queue it on SusanooCommunicationEngine, and hand the result to the caller's
 * callback only when the response arrives. Changes to materia or orb trigger
 * RedistributeResources, which zeroes the stored amount on the matching buildings and refills them
 * from the player's total. Rune repair goes through CanStartRuneRepair first. StartRuneRepair then
 * pays in orb, or in crystal for any shortfall, starts the blacksmith, schedules a local
 * notification and queues the server command.
 */
using System;
using System.Collections.Generic;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;

using Jalsato.Service.Susanoo;
using Jalsato.Ville;

using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo.UserData {
public partial class Data {
    /// <summary>
    /// ユニオンランキングリスト取得
    /// </summary>
    /// <param name="unionLeagueId"></param>
    /// <param name="buttonIndex"></param>
    /// <param name="upgradeBorder"></param>
    /// <param name="downgradeBorder"></param>
    /// <param name="limit"></param>
    /// <param name="isSelfCentered"></param>
    /// <param name="onReceive"></param>
    private void GetUnionRankingListInternal(uint unionLeagueId, int buttonIndex, int upgradeBorder, int downgradeBorder, int limit, bool isSelfCentered, System.Action<UnionRankRefreshData> onReceive) {
        // Index of the player's own union within the returned page, not its rank. It stays 0 when
        // the union is not in the page, so 0 can also mean "not found".
        int selfRankIndex = 0;

        //ランキング取得コマンド
        RankingUnionRangeGet rankingUnionRangeGet = new RankingUnionRangeGet();
		// offset receives buttonIndex unchanged. With is_center set, the request asks for a page
		// around the player's own union instead.
		rankingUnionRangeGet.request.season_id = this.GetSeasonId();
        rankingUnionRangeGet.request.offset = buttonIndex;
        rankingUnionRangeGet.request.limit = limit;
        rankingUnionRangeGet.request.master_union_league_id = unionLeagueId;
        rankingUnionRangeGet.request.is_center = isSelfCentered;
        // Runs later, when the server responds. Everything inside, including the throws below,
        // happens after GetUnionRankingListInternal has returned.
        rankingUnionRangeGet.onReceive = delegate(string payload) {
            //再作成用
            JsonData jsonData = JsonMapper.ToObject(payload);
            ListEx<RankUnionData> rankUnionDataArr = new ListEx<RankUnionData>();
            // Builds one RankUnionData per element of the "ranking" array, keeping the server's
            // order.
            for (int i = 0; i < jsonData["ranking"].Count; i++) {
                JsonData rankingJsonData = jsonData["ranking"][i];
                DataUnionRanking dataUnionRanking = DataUnionRanking.Load(rankingJsonData);

                bool isUpgrade = false;
                bool isDowngrade = false;
                bool isMine = false;
                // Both border tests are strict. With upgradeBorder 4, ranks 1 to 3 are flagged for
                // upgrade. With downgradeBorder 10, ranks 11 and above are flagged for downgrade.
                // Borders of 0 and int.MaxValue flag no positive rank at all.
                if(dataUnionRanking.rank < upgradeBorder) {
                    isUpgrade = true;
                }
                if(dataUnionRanking.rank > downgradeBorder) {
                    isDowngrade = true;
                }

                //表示用の値セット
                dataUnionRanking.SetAdditionalInformation(unionLeagueId, isUpgrade, isDowngrade);

                // Matches the entry to the player's union by id. If several entries matched, the
                // last one would set selfRankIndex.
                if(this.PlayerHasJoinedUnion() && this.player.union != null && this.player.union.id == dataUnionRanking.unionId) {
                    selfRankIndex = i;
                    isMine = true;
                }

                // The display flags computed above go into dataUnionRanking through
                // SetAdditionalInformation. RankUnionData only receives isMine directly.
                RankUnionData _rankUnionData = new RankUnionData(
                    dataUnionRanking.unionId,
					dataUnionRanking.rank, 
                    dataUnionRanking.differenceNum, 
                    dataUnionRanking.isDismissed,
                    dataUnionRanking.isNewRankIn,
                    dataUnionRanking.leaderName,
                    dataUnionRanking.flagName, 
                    dataUnionRanking.unionName, 
                    dataUnionRanking.memberNum,
                    dataUnionRanking.memberMax,
                    dataUnionRanking.trophy,
                    isMine);
                rankUnionDataArr.Add(_rankUnionData);
            }

            //総数
            int total = (int)jsonData["ranking_count"];

            bool isMyLeague = false;
            if (player.union != null)
            {
                 // True only when the queried league is the one the player's union currently
                 // belongs to.
                 isMyLeague = player.union.masterUnionLeagueId == unionLeagueId ? true : false;
            }
            
            // The league lookup happens after the entries are built, so an unknown id throws
            // inside the response handler and onReceive is never called.
            MasterUnionLeague.Element unionLegaueElement = MasterUnionLeague.Get(unionLeagueId);
            if(unionLegaueElement == null) {
                throw new System.ArgumentException("invalid id " + unionLeagueId);
            }
            //最上位リーグじゃなければ、ボーダーセット
            int upgradeRate = System.Int32.MaxValue;
            // Int32.MaxValue serves as the "no border" value. In the highest league no upgrade
            // border is drawn, and the same applies to the downgrade border in the lowest league.
            if(!unionLegaueElement.IsHighestLeague()) {
                upgradeRate = upgradeBorder;
            }

            //最下位リーグじゃなければボーダーセット
            int downgradeRate = System.Int32.MaxValue;
            if(!unionLegaueElement.IsLowestLeague()) {
                downgradeRate = downgradeBorder;
            }

            // Bundles the page, the borders, the total and the paging and self-position inputs so
            // the caller can redraw the list.
            UnionRankRefreshData unionRankRefreshData =
                new UnionRankRefreshData(this.conf.current_season.IsCollectingResult(), rankUnionDataArr, upgradeRate, downgradeRate, total, buttonIndex, isMyLeague, isSelfCentered, selfRankIndex);
            
                
            onReceive(unionRankRefreshData);
        };
        
        // Only queues the request. The result reaches the caller through onReceive once the queued
        // command gets its response.
        SusanooCommunicationEngine.GetInstance().AddCommand(rankingUnionRangeGet);
    }

    /// <summary>
    /// ユニオンリーグ昇格結果を見せるか
    /// </summary>
    public bool ShouldShowUnionChangeResult() {
        // The && stops the union from being read when the player has not joined one.
        return this.PlayerHasJoinedUnion() && this.player.union.HasChangedLeague();
    }

    /// <summary>
    /// ユニオンリーグ昇格決定戦の情報取得
    /// </summary>
    public void GetUnionChangeDecision(System.Action<string, string, ListEx<UnionLeagueDecision.UnionDecisionData>> onReceive) {
        // Throws synchronously, before any request is queued.
        if(!PlayerHasJoinedUnion()) {
            throw new System.InvalidOperationException("does not belong to union");
        }

        // Offset 0, limit 3 and no centering fetch the top three unions of the player's current
        // league. Borders of 0 and int.MaxValue keep every upgrade and downgrade flag false.
        this.GetUnionRankingListInternal(this.player.union.masterUnionLeagueId, 0, 0, int.MaxValue, 3, false, delegate(UnionRankRefreshData data) {
            ListEx<UnionLeagueDecision.UnionDecisionData> unionDecisionDataArr = new ListEx<UnionLeagueDecision.UnionDecisionData>();
            
            ListEx<RankUnionData> rankUnionDataArr = data.RankUnionDataArr;
            // Only the name, leader and flag of each returned union are kept, in server order.
            foreach (RankUnionData rankUnionData in rankUnionDataArr) {
                UnionLeagueDecision.UnionDecisionData unionDecisionData = new UnionLeagueDecision.UnionDecisionData(rankUnionData.UnionName, rankUnionData.LeaderName, rankUnionData.FlagName);
                unionDecisionDataArr.Add(unionDecisionData);
            }
            // The league title is read when the response arrives, not when the request was made.
            string title = MasterText.GetText(this.player.union.masterCurrent.Name);
			string titleIconNameLwf = this.player.union.masterCurrent.NameLwf;
            onReceive(title, titleIconNameLwf, unionDecisionDataArr);
        });
    }

	/// <summary>
	/// 現在所属中のユニオンリーグ取得
	/// </summary>
	public uint GetCurrentUnionLeague() {
		// Throws instead of returning a default, so callers must check membership first.
		if(!PlayerHasJoinedUnion()) {
			throw new System.InvalidOperationException("does not belong to union");
		}

		return this.player.union.masterUnionLeagueId;
	}

    /// <summary>
    /// デフォルトのユニオンリーグ取得
    /// </summary>
    private uint GetDefaultUnionLeague() {
        // Returns top_master_union_league_id of the current season.
        return this.conf.current_season.top_master_union_league_id;
    }

    /// <summary>
    /// ユニオンリーグチェック、最下位リーグのチェック
    /// </summary>
    /// <param name="onReceive"></param>
    public void GetUnionLeagueBonus(System.Action<bool, UnionLeagueBonusData> onReceive) {
        // The membership check runs before the query because the callback reads this.player.union.
        if(!PlayerHasJoinedUnion()) {
            throw new System.InvalidOperationException("does not belong to union");
        }

        //最下位リーグ判定
        this.GetMyUnionLeagueInternal(0, int.MaxValue, delegate(MyUnionLeagueData myRankData) {
            // The lookup is keyed on the current league id. The reward branch below runs only when
            // IsHighestLeague is true for it.
            MasterUnionLeague.Element masterData = MasterUnionLeague.Get(this.player.union.masterCurrent.Id);
            string rewardName = null;
            string rewardType = null;
            int rewardValue = 0;
            
            //最下位リーグなら結果ボタンと報酬情報取得
            if(masterData.IsHighestLeague()) {
                //リーグリワードリスト取得
                List<MasterUnionLeagueReward.Element> league_rewards = this.GetRewardsById(this.player.union.masterCurrent.Id);

                //1位達成報酬：ここだけ通貨が違うので判定して入れる
                MasterUnionLeagueReward.Element masterda = league_rewards[0];
                // Only the first of the exactly three filtered rewards is shown. A rune reward
                // fills rewardName alone; crystal, materia and orb fill rewardType alone. Any
                // other type leaves both null, but the quantity is still set.
                if(masterda.PresentType == MasterUnionLeagueReward.PresentType.Rune) {
                    //ルーン
                    MasterFieldLordRune.Element runeData = MasterFieldLordRune.Get(masterda.PresentMasterItemId);
                    if(runeData == null) {
                        throw new System.ArgumentException("invalid id " + masterda.PresentMasterItemId);
                    }

                    rewardName = MasterText.GetText(runeData.Name);
                }
                else{
                    //モノ系
                    switch(masterda.PresentType) {
                    case MasterUnionLeagueReward.PresentType.Crystal:
                        rewardType = "crystal";
                        break;
                    case MasterUnionLeagueReward.PresentType.Materia:
                        rewardType = "materia";
                        break;
                    case MasterUnionLeagueReward.PresentType.Orb:
                        rewardType = "orb";
                        break;
                    }
                }


                // The quantity is taken for every present type, including runes.
                rewardValue = masterda.GetQuantity();
            }

            //返却
            onReceive(masterData.IsHighestLeague(), new UnionLeagueBonusData(myRankData.RankNum, rewardName, rewardType, rewardValue));
        });
    }

    /// <summary>
    /// リーグ情報取得
    /// </summary>
    /// <param name="leagueUpDownData"></param>
    public void GetUnionLeagueChangeData(out LeagueUpDownData leagueUpDownData) {
        // An out parameter must be assigned before the method can exit by throwing.
        leagueUpDownData = null;

        if (!this.PlayerHasJoinedUnion())
        {
            throw new System.InvalidOperationException("does not belong to union");
        }
        
        LeagueUpDownData.LeagueChangeState leagueChangeState = LeagueUpDownData.LeagueChangeState.Stay;
        // League ids are compared numerically, so a larger id counts as Up. For example, last 5
        // and current 6 gives Up, and equal ids give Stay.
        if (this.player.union.masterUnionLeagueId > this.player.union.lastMasterUnionLeagueId)
        {
            leagueChangeState = LeagueUpDownData.LeagueChangeState.Up;
        } else if (this.player.union.masterUnionLeagueId < this.player.union.lastMasterUnionLeagueId)
        {
            leagueChangeState = LeagueUpDownData.LeagueChangeState.Down;
        }
		string classRankInfo;
		// With SubLeagueNum 0 only NameLwf is used. Otherwise the number is appended as text, so
		// NameLwf "x" with SubLeagueNum 2 gives "x2".
		if (this.player.union.masterCurrent.SubLeagueNum == 0) {
			classRankInfo = this.player.union.masterCurrent.NameLwf;
		}else{
			classRankInfo = this.player.union.masterCurrent.NameLwf + this.player.union.masterCurrent.SubLeagueNum.ToString();
		}
        leagueUpDownData = new LeagueUpDownData(this.player.union.masterLast.NameLwf, this.player.union.masterCurrent.NameLwf, classRankInfo, leagueChangeState);
        
    }

    /// <summary>
    /// リーグ報酬リスト取得
    /// </summary>
    /// <param name="masterUnionLeagueId"></param>
    private List<MasterUnionLeagueReward.Element> GetRewardsById(uint masterUnionLeagueId) {
        // The list is filtered in place below before it is returned.
        List<MasterUnionLeagueReward.Element> masterArr = MasterUnionLeagueReward.GetRewardsById(masterUnionLeagueId);
        
        //決まったシーズンの報酬だけ返す為整合性取り
        for (int i = masterArr.Count - 1; i >= 0; i--) {
            // Keeps only rewards whose SeasonOpenedAt..SeasonClosedAt range includes the current
            // season id, with both ends inclusive. Walking backwards means a removal does not
            // shift entries that have not been checked yet.
            if (this.conf.current_season.id < masterArr[i].SeasonOpenedAt || this.conf.current_season.id > masterArr[i].SeasonClosedAt) {
                masterArr.Remove(masterArr[i]);
            }
        }
        // Callers index into the result, so anything other than exactly three rewards for the
        // season throws.
        if (masterArr.Count != 3) {
            throw new System.InvalidOperationException("flash expect reawrd to be 3");
        }
        return masterArr;
    }

    /// <summary>
    /// チュートリアル時にマテリアを設定する
    /// </summary>
    /// <param name="materia"></param>
    public void SetTutorialMateria(int materia)
    {
        // Overwrites the materia balance directly through player.SetMateria.
        this.player.SetMateria(materia);
    }

    /// <summary>
    /// クリスタルで足りないマテリアを穴埋め
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="shortage"></param>
    private void PayCrystalForShortage(IResource resource, int shortage) {
        // Converts the shortfall into crystal using the rate for the resource type. An unknown
        // type throws before any balance changes.
        long requiredCrystal = 0;
        if(resource is Materia) {
            requiredCrystal = Converter.MateriaToCrystal(shortage);
        }
        else if(resource is Orb) {
            requiredCrystal = Converter.OrbToCrystal(shortage);
        }
        else {
            throw new System.ArgumentException("unknown resource " + resource);
        }
        
        //不足クリスタルが足りない場合
        if(requiredCrystal > this.player.crystal.Value) {
            // Throws before anything is deducted, so a failed check leaves all balances untouched.
            throw new System.InvalidOperationException("not enough crystal. required " + requiredCrystal);
        }

        // The shortfall is computed against the whole balance, so the resource is emptied and
        // crystal covers the rest. Both steps happen together.
        resource.Set(0);
        this.player.crystal.Subtract(requiredCrystal);
    }

    /// <summary>
    /// The parameters are unused. Any materia change redistributes the whole balance across the
    /// buildings.
    /// </summary>
    private void OnMateriaChange(Materia materia, long increase, long limit) {
        this.RedistributeResources(MasterFieldObjectLevelUpgrade.Type.Materia);
    }

    /// <summary>
    /// Same as OnOrbChange's materia counterpart: the whole orb balance is redistributed.
    /// </summary>
    private void OnOrbChange(Orb orb, long increase, long limit) {
        this.RedistributeResources(MasterFieldObjectLevelUpgrade.Type.Orb);
    }

    /// <summary>
    /// The player.materia, player.orb and player.crystal accessors below pass straight through to
    /// the resource objects.
    /// </summary>
    public long GetPlayerMateria() {
        return player.materia.Value;
    }
    public void SetPlayerMateria(long materia) {
        player.materia.Set(materia);
    }
    public long AddPlayerMateria(long materia) {
        return player.materia.Add(materia);
    }
	public bool CanAddPlayerMateria(long materia)
	{
		// Compares free space with the amount. With max 1000 and current 900, adding 100 is
		// allowed but 101 is not.
		return GetPlayerMaxMateria() - GetPlayerMateria() >= materia;
	}
	
    public long GetPlayerOrb() {
        return player.orb.Value;
    }
    public void SetPlayerOrb(long orb) {
        player.orb.Set(orb);
    }
    public long AddPlayerOrb(long orb) {
        return player.orb.Add(orb);
    }
	public bool CanAddPlayerOrb(long orb)
	{
		return GetPlayerMaxOrb() - GetPlayerOrb() >= orb;
	}

    public long GetPlayerCrystal() {
        return player.crystal.Value;
    }
    public void SetPlayerCrystal(long crystal) {
        player.crystal.Set(crystal);
    }
    public long AddPlayerCrystal(long crystal) {
        return player.crystal.Add(crystal);
    }

    /// <summary>
    /// Capacity is not stored: it is summed over the map on every call.
    /// </summary>
    public long GetPlayerMaxMateria() {
        return map.CountSumMateria();
    }

    public long GetPlayerMaxOrb() {
        return map.CountSumOrb();
    }

    /// <summary>
    /// Yields the stored amount and capacity of one map object, or zeros when the id is not found.
    /// If the lookup fails after that, only a warning is logged.
    /// </summary>
    public void GetMateriaInfo(int mapObjectId, out uint materia, out uint maxMateria) {
        materia = 0;
        maxMateria = 0;

        var o = this.map.FindById(mapObjectId);
        if(o == null) {
            return;
        }
        if(!this.TryGetResourceInfo(o, o.field_object_level, (byte)MasterFieldObjectLevelUpgrade.Type.Materia, out materia, out maxMateria)) {
            ErrorEngine.LogWarning("cannot get resource info: field_object_id = " + o.master_field_object_id + ",level = " + o.field_object_level);
        }

        // For the object with master id 103000, while it is being built or upgraded, the reported
        // amount is replaced by the value held on the object itself.
        if(o.master_field_object_id == 103000u) {
            if(o.state == Map.MapObject.State.Building 
            || o.state == Map.MapObject.State.Upgrading) {
                materia = o.materia;
            }
        }
    }

    /// <summary>
    /// マテリア採掘　マッピングオブジェクトより値を取得
    /// </summary>
    /// <param name="mapObjectId"></param>
    public void GetMateriaInfo(int mapObjectId, out uint currentMax, out uint nextMax, out uint lvMax) {
        // Yields the materia capacity at the current level, the next level and the maximum level.
        // All three stay 0 when the object is missing.
        currentMax = 0;
        nextMax = 0;
        lvMax = 0;
        var o = this.map.FindById(mapObjectId);
        if(o == null) {
            ErrorEngine.LogWarning("mapObject does not exist: id=" + mapObjectId);
            return;
        }
        int nextEvelMax;
        int maxLevel;
        
        //今のレベルに対して上限値を出す。
        this.GetNextAndMaxLevel(o.master_field_object_id, o.field_object_level, out nextEvelMax, out maxLevel);

        //現在上限値
        currentMax = this.GetCapacity(o, o.field_object_level, (int)MasterFieldObjectLevelUpgrade.Type.Materia);
        //次の上限値
        nextMax = this.GetCapacity(o, (ushort)nextEvelMax, (int)MasterFieldObjectLevelUpgrade.Type.Materia);
        //最終上限値
        lvMax = this.GetCapacity(o, (ushort)maxLevel, (int)MasterFieldObjectLevelUpgrade.Type.Materia);
    }

    /// <summary>
    /// The orb counterpart of the two-output GetMateriaInfo, without the special case for objects
    /// being built.
    /// </summary>
    public void GetOrbInfo(int mapObjectId, out uint orb, out uint maxOrb) {
        orb = 0;
        maxOrb = 0;

        var o = this.map.FindById(mapObjectId);
        if(o == null) {
            return;
        }
        if(!this.TryGetResourceInfo(o, o.field_object_level, (byte)MasterFieldObjectLevelUpgrade.Type.Orb, out orb, out maxOrb)) {
            ErrorEngine.LogWarning("cannot get resource info: field_object_id = " + o.master_field_object_id+ ",level = " + o.field_object_level);
        }
    }

    /// <summary>
    /// オーブ採掘　マッピングオブジェクトより値を取得
    /// </summary>
    /// <param name="mapObjectId"></param>
    public void GetOrbInfo(int mapObjectId, out uint currentMax, out uint nextMax, out uint lvMax) {
        // The orb counterpart of the three-level GetMateriaInfo, with the same zero result for a
        // missing object.
        currentMax = 0;
        nextMax = 0;
        lvMax = 0;
        var o = this.map.FindById(mapObjectId);
        if(o == null) {
            ErrorEngine.LogWarning("mapObject does not exist: id=" + mapObjectId);
            return;
        }
        int nextEvelMax;
        int maxLevel;
        
        //今のレベルに対して上限値を出す。
        this.GetNextAndMaxLevel(o.master_field_object_id, o.field_object_level, out nextEvelMax, out maxLevel);

        //現在上限値
        currentMax = this.GetCapacity(o, o.field_object_level, (int)MasterFieldObjectLevelUpgrade.Type.Orb);
        //次の上限値
        nextMax = this.GetCapacity(o, (ushort)nextEvelMax, (int)MasterFieldObjectLevelUpgrade.Type.Orb);
        //最終上限値
        lvMax = this.GetCapacity(o, (ushort)maxLevel, (int)MasterFieldObjectLevelUpgrade.Type.Orb);
    }

		/// <summary>
		/// Shows the balloon only for an existing object that is not being built or upgraded and
		/// not devastated, once server time is more than 30 units past last_update_time.
		/// </summary>
		public bool AppearBalloon(int mapObjectId) {
			Map.MapObject mapObject = this.FindById(mapObjectId); 
			if (mapObject == null){
				return false;
			}
			
			if(mapObject.IsBuilding() || mapObject.IsUpgrading()){
				return false;
			}
			
			if(mapObject.devastated){
				return false;
			}
			
			long currentTimeMillis = this.GetServerTime();
			if(currentTimeMillis > mapObject.last_update_time + 30L){
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// A missing object leaves both values at 0, so this also returns true for an unknown id.
		/// </summary>
		public bool IsMateriaMineFull(int mapObjectId) {
			uint currentMateria=0;
			uint maxMateria=0;
			this.GetMateriaInfo(mapObjectId, out currentMateria, out maxMateria);
			return currentMateria == maxMateria;
		}
		
		public bool IsMateriaStorageFull() {
			// Reports IsFull on the player's Materia resource.
			return this.Materia.IsFull ;
		}
		
		public bool IsTappedFullMateriaMine(int mapObjectId) {
			// The set is created lazily here and in TappedFullMateriaMine, so it can be null until
			// one of them runs.
			if(this.tappedFullMateriaMineList == null) {
				this.tappedFullMateriaMineList = new HashSet<int>();
			}

			// reset resource balloon
			if(!this.IsMateriaStorageFull()) {
				// Taps are remembered only while storage stays full. As soon as storage has room,
				// every remembered tap is forgotten.
				this.tappedFullMateriaMineList.Clear();
			}

			// tapped check
			return this.tappedFullMateriaMineList.Contains(mapObjectId);
		}
		
		public void TappedFullMateriaMine(int mapObjectId) {
			if(this.tappedFullMateriaMineList == null) {
				this.tappedFullMateriaMineList = new HashSet<int>();
			}
			// Adding an id twice has no effect, since the set keeps each id once.
			this.tappedFullMateriaMineList.Add(mapObjectId);
		}

		/// <summary>
		/// マテリア取得処理
		/// </summary>
		/// <param name="mapObject"></param>
		public uint GetMateriaFromResourceBuilding(Map.MapObject mapObject) {
			// Collection is refused and 0 returned while the building is under construction or
			// upgrading.
			if(mapObject.IsBuilding() || mapObject.IsUpgrading()) {
				ErrorEngine.LogWarning("attempt to collect materia although it is in illegal state. " + mapObject);
				return 0;
			}

			// One server time is used both for the amount calculation and for the event time sent
			// to the server.
			long now = this.GetServerTime();
			return this.GetMateriaFromResourceBuilding(mapObject, now);
		}

		private uint GetMateriaFromResourceBuilding(Map.MapObject mapObject, long now) {
			MasterFieldObject.Element masterFieldObject = MasterFieldObject.Get(mapObject.master_field_object_id);
			// Only the object with master id 103000 can be collected here. Any other id, or
			// missing master data, throws.
			if(masterFieldObject == null || masterFieldObject.Id != 103000u) {
				throw new System.ArgumentException("Invalid mapObject field object id =" + mapObject.master_field_object_id);
			}

			PlayerFieldResourceMateriaCollect command = new PlayerFieldResourceMateriaCollect();
			command.request.event_time = now;
			command.request.last_update_time = mapObject.last_update_time;
			// field_layout_id is read when the command is sent, not when it is queued.
			command.onSend = () => {
				command.request.field_layout_id = mapObject.field_layout_id; 
			};

			uint currentMateria;
			uint maxMateria;
			// The bool result is ignored. The outputs stay as TryGetResourceInfo leaves them.
			this.TryGetResourceInfo(mapObject, mapObject.field_object_level, (byte)MasterFieldObjectLevelUpgrade.Type.Materia, now, out currentMateria, out maxMateria);

			// オーバーフロー指定する場合を考え、いったん最大量を入れる
			uint materia = currentMateria;

			//計算上の最大量を規定の最大量が上回ってる場合は
			if(this.GetPlayerMaxMateria() <= this.GetPlayerMateria() + currentMateria) {
				// The part above the player's capacity is not counted as collected. With max 1000,
				// balance 900 and 150 stored, the overflow is 50 and 100 is returned.
				long overFlowMateria = this.GetPlayerMateria() + currentMateria - this.GetPlayerMaxMateria();
				materia -= (uint)overFlowMateria;
			}

			// The full stored amount is passed to AddPlayerMateria, and its result becomes the
			// building's new stored value.
			long result = this.AddPlayerMateria(currentMateria);
			//数値の計算集計後、最大量を超えて無ければ、０になる
			mapObject.SetMateria(System.Convert.ToUInt32(result));
			//時間更新は変わらない
			mapObject.SetLastUpdateTime(now);

			// UpdateAfter runs before the command is queued.
			command.UpdateAfter();
			SusanooCommunicationEngine.GetInstance().AddCommand(command);

			// Returns the amount that fit under the cap, not the amount passed to
			// AddPlayerMateria.
			return materia;
		}

		private void SetMapObjectResource(Map.MapObject o, MasterFieldObjectLevelUpgrade.Type type, long resources) {
			// Types other than materia and orb are ignored.
			switch(type) {
			case MasterFieldObjectLevelUpgrade.Type.Materia:
				o.SetMateria((uint)resources);
				break;
			case MasterFieldObjectLevelUpgrade.Type.Orb:
				o.SetOrb((uint)resources);
				break;
			default: break;
			}
		}

		/// <summary>
		/// 最大キャパシティ分割り振り処理
		/// </summary>
		/// <param name="type"></param>
		private void RedistributeResources(MasterFieldObjectLevelUpgrade.Type type) {
			// プレイヤーの資源を取得
			long remainResource = 0;
			// Only materia and orb can be redistributed. Any other type throws.
			switch(type) {
			case MasterFieldObjectLevelUpgrade.Type.Materia:
				remainResource = this.GetPlayerMateria();
				break;
			case MasterFieldObjectLevelUpgrade.Type.Orb:
				remainResource = this.GetPlayerOrb();
				break;
			default:
				throw new System.ArgumentException("Type must be materia or orb");
			}
			// With nothing to distribute the method returns early, and the buildings' stored
			// values are left as they were.
			if(remainResource <= 0) {
				return;
			}

			// マテリアを保存できる採掘場の資源を初期化（分配は採掘場にする)
			List<Tuple<Map.MapObject, long>> resourceBuildingMapObjectZeroValueList = new List<Tuple<Map.MapObject, long>>();

			// ダイヤモンドを保存できる採掘場の資源を初期化
			Map.MapObject diamondMineMapObject = null;
			long diamondMineCapacity = 0;

			// Selects which buildings share the resource: id 101000 for materia and 102000 for
			// orb.
			uint masterFieldObjectId = type == MasterFieldObjectLevelUpgrade.Type.Materia ? 101000u : 102000u;

			// 値の初期化
			foreach(Map.MapObject mapObject in this.map.objects) {
				// Each matching building is recorded with its capacity from the info call and then
				// zeroed. The call runs before the zeroing, so it reads the building's existing
				// state.
				if(mapObject.master_field_object_id == masterFieldObjectId) {
					uint currentMax;
					uint capacity;
					if(type == MasterFieldObjectLevelUpgrade.Type.Materia) {
						this.GetMateriaInfo(mapObject.id, out currentMax, out capacity);
					} else {
						this.GetOrbInfo(mapObject.id, out currentMax, out capacity);
					}
					resourceBuildingMapObjectZeroValueList.Add(new Tuple<Map.MapObject, long>(mapObject, capacity));
					this.SetMapObjectResource(mapObject, type, 0);
				} else if(mapObject.master_field_object_id == 100000u) {
					// Only one object with id 100000 is kept. If there are several, the last one
					// in map order is used.
					diamondMineMapObject = mapObject;
					uint currentMax;
					uint capacity;
					if(type == MasterFieldObjectLevelUpgrade.Type.Materia) {
						this.GetMateriaInfo(mapObject.id, out currentMax, out capacity);
					} else {
						this.GetOrbInfo(mapObject.id, out currentMax, out capacity);
					}
					this.SetMapObjectResource(mapObject, type, 0);
					diamondMineCapacity = capacity;
				}
			}

			// 採掘場が一つもない時マテリア/ダイヤモンドを採掘場に入る
			if(remainResource <= diamondMineCapacity) {
				// The object with id 100000 is filled first, up to its capacity. Only the excess
				// moves on to the other buildings.
				this.SetMapObjectResource(diamondMineMapObject, type, remainResource);
				remainResource = 0;
			} else {
				this.SetMapObjectResource(diamondMineMapObject, type, diamondMineCapacity);
				remainResource -= diamondMineCapacity;
			}

			// マテリアを使い切ったら終わる
			if(remainResource <= 0 || resourceBuildingMapObjectZeroValueList.Count == 0) {
				// Stops when the resource is used up or there are no buildings to share it.
				return;
			}

			// 採掘場きけんど高い順に並び替える
			resourceBuildingMapObjectZeroValueList.Sort((Tuple<Map.MapObject, long> a, Tuple<Map.MapObject, long> b) => {
				// Sorts by level descending, then by field_layout_id descending among equal
				// levels.
				if(a.Item1.field_object_level == b.Item1.field_object_level) {
					return b.Item1.field_layout_id.CompareTo(a.Item1.field_layout_id);
				}
				return b.Item1.field_object_level.CompareTo(a.Item1.field_object_level);
			});

			// 採掘場それぞれに配る
			long resourcePerMineInt = remainResource / resourceBuildingMapObjectZeroValueList.Count;
			// Spreads the rest evenly, with the remainder going to the end of the sorted list. For
			// 10 over 3 buildings, the base is 3 and remain is 2, so index 2 gets 4 while indexes
			// 0 and 1 get 3.
			long remain = resourceBuildingMapObjectZeroValueList.Count - (remainResource % resourceBuildingMapObjectZeroValueList.Count);

			// capacity以下に切り捨てる
			for(int i = resourceBuildingMapObjectZeroValueList.Count - 1; i >= 0; i--) {
				Map.MapObject mapObject = resourceBuildingMapObjectZeroValueList[i].Item1;
				long capacity = resourceBuildingMapObjectZeroValueList[i].Item2;

				// Indexes at or past remain get one extra unit. Walking backwards lets RemoveAt
				// drop a building without disturbing indexes still to be visited.
				long divResource = (resourcePerMineInt + (i < remain ? 0 : 1));
				// A share equal to capacity also takes the else branch, so that building counts as
				// full and is removed.
				if(divResource < capacity) {
					this.SetMapObjectResource(mapObject, type, divResource);
					remainResource -= divResource;
				} else {
					this.SetMapObjectResource(mapObject, type, capacity);
					remainResource -= capacity;
					resourceBuildingMapObjectZeroValueList.RemoveAt(i);
				}
			}

			// Only buildings that are still below capacity remain in the list for the second pass.
			if(remainResource <= 0 || resourceBuildingMapObjectZeroValueList.Count == 0) {
				return;
			}

			// capacity+1以下の間で限界まで入れる
			for(int j = resourceBuildingMapObjectZeroValueList.Count - 1; j >= 0; j--) {
				// The second pass tops up the remaining buildings from the end of the list, so
				// units left over by capped buildings fill the lowest-sorted ones first.
				Map.MapObject mapObject = resourceBuildingMapObjectZeroValueList[j].Item1;
				long capacity = resourceBuildingMapObjectZeroValueList[j].Item2;

				// Reads the amount this building received in the first pass.
				long resources = type == MasterFieldObjectLevelUpgrade.Type.Materia ? mapObject.materia : mapObject.orb;
				if(resources + remainResource <= capacity) {
					this.SetMapObjectResource(mapObject, type, resources + remainResource);
					remainResource = 0;
					break;
				} else {
					// This building is filled to capacity, and only the gap it took is subtracted
					// before the next one.
					remainResource -= capacity - resources;
					this.SetMapObjectResource(mapObject, type, capacity);
				}
			}
		}

	/// <summary>
	/// レビューダイアログを表示するか
	/// </summary>
	public bool ShouldShowReviewDialog(out string reviewMessage) {
		// A one-shot flag: the first call clears conf.review, so later calls return false until it
		// is set again.
		bool currentIsShow = this.conf.review;
		reviewMessage = null;
		if (currentIsShow) {
			this.conf.review = false;
			// The message text comes from the master text table.
			reviewMessage = MasterText.GetText(110000001u);
		}
		return currentIsShow;
	}

	/// <summary>
	/// ルーン情報初期化
	/// </summary>
	public void InitRune() {
		// Does nothing when the player has no rune list.
		if (this.player.rune == null) {
			return;
		}
		
		foreach (Map.Blacksmith obj in this.map.GetBlacksmithList()) {
			foreach (Player.Rune pRune in this.player.rune) {
				// Links each blacksmith to the player rune whose id equals its playerRuneId. A
				// blacksmith with no match keeps whatever rune it already held.
				if (obj.playerRuneId == pRune.player_rune_id) {
					obj.rune = pRune;
					break;
				}
			}
		}
	}

	/// <summary>
	/// ルーンの修理状態確認
	/// </summary>
	/// <param name="now"></param>
	private void UpdateRune(long now) {
		foreach (Map.Blacksmith obj in this.map.GetBlacksmithList()) {
			// Each blacksmith whose Update reports true causes one repair-complete event for its
			// layout id.
			if (obj.Update(now)) {
				this.SendCompleteEvent(PlayerFieldComplete.EventType.RuneReparationComplete, obj.field_layout_id);
			}
		}
	}

	/// <summary>
	/// ルーン一覧取得
	/// </summary>
	public ListEx<RuneData> GetRuneData() {
		// Entries are numbered from 1 in player.rune order, and the list is empty when there are
		// no runes.
		ListEx<RuneData> arrayList = new ListEx<RuneData>();
		if (this.player.rune != null) {
			for (int i = 0; i < this.player.rune.Count; i++) {
				Player.Rune rune = this.player.rune[i];
				arrayList.Add(this.MakeRuneData(rune.master_rune_id, rune, i+1));
			}
		}
		return arrayList;
	}

	/// <summary>
	/// Master data gives the defaults. A player rune, when given, overrides the count, repair cost
	/// and status flags. With no player rune, the preview used for treasure lists, the repair,
	/// equip, new and favorite flags all stay false.
	/// </summary>
	private RuneData MakeRuneData(uint masterFieldLordRuneId, Player.Rune playerRune = null, int listIndex = 0) {

		MasterFieldLordRune.Element masterFieldLordRune = MasterFieldLordRune.Get(masterFieldLordRuneId);
		if (masterFieldLordRune == null) {
			throw new System.InvalidOperationException("No MasterFieldLordRune found "+ masterFieldLordRuneId);
		}
		
		List<MasterFieldLordRuneEffect.Element> masterFieldLordRuneEffectList = new List<MasterFieldLordRuneEffect.Element>();
		// Up to three effects are taken in slot order. Missing ones are skipped, so the effect
		// list can be shorter than three.
		MasterFieldLordRuneEffect.Element effect1 = MasterFieldLordRuneEffect.Get(masterFieldLordRune.Effect1);
		if(effect1 != null) {
			masterFieldLordRuneEffectList.Add(effect1);
		}
		MasterFieldLordRuneEffect.Element effect2 = MasterFieldLordRuneEffect.Get(masterFieldLordRune.Effect2);
		if(effect2 != null) {
			masterFieldLordRuneEffectList.Add(effect2);
		}
		MasterFieldLordRuneEffect.Element effect3 = MasterFieldLordRuneEffect.Get(masterFieldLordRune.Effect3);
		if(effect3 != null) {
			masterFieldLordRuneEffectList.Add(effect3);
		}


		ListEx<RuneEffectData> runeEffectDataArr = new ListEx<RuneEffectData>();
		for (int i = 0; i < masterFieldLordRuneEffectList.Count; i++) {
			MasterFieldLordRuneEffect.Element masterFieldLordRuneEffect = masterFieldLordRuneEffectList[i];
            MasterFieldLordRuneEffectTarget.Element masterRunEffectTarget = MasterFieldLordRuneEffectTarget.Get(masterFieldLordRuneEffect.TargetId);

            // Each effect becomes two display rows: the target's icon and text, then the effect's
            // own icon and text.
            RuneEffectData runeEffectData = new RuneEffectData(
                //1行目のアイコン名
                masterRunEffectTarget.Icon,
                //2行目のアイコン名
                masterFieldLordRuneEffect.Icon,
                //1行目の説明文
                MasterText.GetText(masterRunEffectTarget.Description),
                //2行目の説明文
                MasterText.GetText(masterFieldLordRuneEffect.Description),
                //％かの判定
                !masterFieldLordRuneEffect.ShouldAffectPoint(),
				//時間系はウェイト率に
                masterFieldLordRuneEffect.GetParameterToShow());
			runeEffectDataArr.Add(runeEffectData);
		}
		
		// The lookup runs even when playerRune is null, and isRepairing stays false when no
		// blacksmith holds the rune.
		Map.Blacksmith blacksmith = this.map.FindBlacksmith(playerRune);
		bool isRepairing = false;
		if (blacksmith != null) {
			isRepairing = blacksmith.IsRepairing();
		}

		string lordName = string.Empty;
		if(playerRune != null) {
			// The first lord that has the rune equipped supplies the name.
			foreach(Player.Lord lord in this.player.lord) {
				if(lord.CheckEquipedRune(playerRune.player_rune_id)) {	//装備中判定
					MasterFieldObject.Element masterFieldObject = MasterFieldObject.Get(lord.master_field_object_id);
					lordName = masterFieldObject.NameLwf;
					break;
				}
			}
		}

		int numHaving = masterFieldLordRune.UsageCount;
		int costRepair = masterFieldLordRune.RepairPrice;
		bool isEnoughRepair = false;
		bool isEquipment = false;
		bool isNew = false;
		bool isRepairingShown = false;
		bool isFavorited = false;
		if(playerRune != null) {
			int required;
			int shortage;
			// Only the error code is used here. Repair counts as affordable only when orb covers
			// the cost and no repair is already running.
			Error repairError = this.CanRuneRepair(playerRune, out required, out shortage);
			costRepair = playerRune.RepairCost;
			numHaving = playerRune.quantity;
			isEnoughRepair = !isRepairing && repairError == Error.NoError;
			isEquipment = this.player.IsRuneEquipped(playerRune.player_rune_id);
			isNew = playerRune.new_rune;
			isRepairingShown = isRepairing;
			isFavorited = playerRune.favorite;
		}

		return new RuneData(
			playerRune,
			listIndex,
			lordName,
			masterFieldLordRune.Icon,
			MasterText.GetText(masterFieldLordRune.Name),
			System.Convert.ToInt32(masterFieldLordRune.Rarity),
			System.Convert.ToInt32(masterFieldLordRune.Rarity),
			MasterFieldLordRune.GetRarityIconName(masterFieldLordRune.Rarity),
			numHaving,
			masterFieldLordRune.UsageCount,
			masterFieldLordRune.SellPrice,
			"orb",
			costRepair,
			System.Convert.ToInt32(masterFieldLordRune.RepairTime),
			"orb",
			isEnoughRepair,
			isEquipment,
			isNew,
			isRepairingShown,
			isFavorited,
			MasterText.GetText(masterFieldLordRune.Description),
			runeEffectDataArr);
		
	}


	
	/// <summary>
	/// 修理状況
	/// </summary>
	/// <param name="playerRune"></param>
	/// <param name="required"></param>
	/// <param name="shortage">magnification orb</param>
	public Error CanRuneRepair(Player.Rune playerRune, out int required, out int shortage) {
		// For example, a cost of 500 with 320 orb gives shortage 180 and NotEnoughOrb. With enough
		// orb, shortage is 0.
		required = playerRune.RepairCost;

		if (required > this.player.orb.Value) {
			shortage = (int)(required - this.player.orb.Value);
			return Error.NotEnoughOrb;
		}

		shortage = 0;
		return Error.NoError;
	}

	private ListEx<TreasureRuneData> MakeTreasureRuneDataList(TreasureQueue treasureQueue) {
		ListEx<TreasureRuneData> dataList = new ListEx<TreasureRuneData>();
		// Produces one entry per contained prize id, numbered from 1.
		for (int i = 0; i < treasureQueue.ContainedIdList.Count; i++) {
			uint prizeId = treasureQueue.ContainedIdList[i];
			// This local named map hides the map field inside the loop. MakeRuneData still uses
			// this.map.
			Dictionary<string, object> map = new Dictionary<string, object>();

			// boxの背景ランクをいれる
			map["boxType"] = treasureQueue.box_rarity;
			MasterTreasurePrize.Element masterTreasurePrize = MasterTreasurePrize.Get(prizeId);
			// No player rune is passed, so each prize shows master-data values only.
			map["runeData"] = this.MakeRuneData(masterTreasurePrize.MasterFieldLordRuneId, null, i+1);
			// ProbabilityBox is divided by 100, so 250 becomes 2.5.
			map["numOdds"] = masterTreasurePrize.ProbabilityBox / 100f;
			map["isSettled"] = treasureQueue.IsOpenedPrize(prizeId) ;
			// Marks the entry whose id equals stock_prize_id.
			map["isPrize"] = prizeId == treasureQueue.stock_prize_id ;

			dataList.Add(new TreasureRuneData(map));
		}
		return dataList;
	}
	

	
	/// <summary>
	/// ルーンの残り修理時間を取得
	/// </summary>
	/// <param name="runeData"></param>
	public int GetRuneRemainRepairTime(RuneData runeData) {
		long now = GetServerTime();

		// Finds the blacksmith holding this rune. When none holds it, no repair is running and 0
		// is returned.
		var lord = this.map.FindBlacksmith(runeData.getRune());
		if(lord == null) {
			// ルーンを修復していない
			return 0;
		}

		// The difference between end_time and now, clamped so a finished repair reads 0.
		int remain = (int)(lord.end_time - now);
		if (remain < 0) {
			remain = 0;
		}

		return remain;
	}
	
	/// <summary>
	/// ルーンを修復開始できるかどうかとエラー
	/// </summary>
	public Error CanStartRuneRepair(RuneData runeData, out int required, out int shortage) {
		// A null map object means any available blacksmith may be chosen.
		return this.CanStartRuneRepair((Map.MapObject)null, runeData, out @required, out @shortage);
	}

	public Error CanStartRuneRepair(Map.MapObject mapObject, RuneData runeData, out int required, out int shortage) {
		Map.Blacksmith b;
		return this.CanStartRuneRepair(mapObject, runeData, out @required, out @shortage, out b);
	}

	/// <summary>
	/// Checks run in a fixed order: an already repaired rune gives NotRequired, then a blacksmith
	/// is chosen, a busy one gives IllegalState, and only then is orb checked. A given map object
	/// that is not a Blacksmith throws.
	/// </summary>
	private Error CanStartRuneRepair(Map.MapObject mapObject, RuneData runeData, out int required, out int shortage, out Map.Blacksmith blacksmith) {
		required = 0;
		shortage = 0;
		blacksmith = null;
		
		// ルーン修復不要
		Player.Rune rune = runeData.getRune();
		if (rune.IsRepaired()) {
			return Error.NotRequired;
		}
		if(mapObject == null) {
			// 鍛冶屋を確保
			blacksmith = this.map.FindAvailableBlacksmith();
			if (blacksmith == null) {
				return Error.NoBlacksmithAvailable;
			}
		} else {
            blacksmith = mapObject as Map.Blacksmith;
            if(blacksmith == null) {
                throw new System.ArgumentException("not a blacksmith. " + mapObject);
            }
		}
        
		// ルーンを確保
		if (blacksmith.IsRepairing()) {
			return Error.IllegalState;
		}
		
		// ルーン修復処理
		return CanRuneRepair(rune, out @required, out @shortage);
	}
	
	/// <summary>
	/// ルーン修復
	/// </summary>
	public Error StartRuneRepair(RuneData runeData) {
		return this.StartRuneRepair((Map.MapObject)null, runeData);
	}

	public Error StartRuneRepair(Map.MapObject mapObject, RuneData runeData) {
		Map.Blacksmith blacksmith;
		int required;
		int shortage;
		Error error = this.CanStartRuneRepair(mapObject, runeData, out @required, out @shortage, out blacksmith);
		// NotEnoughOrb does not stop the repair, because the shortfall is paid in crystal.
		// PayCrystalForShortage throws when crystal is short too.
		if(error != Error.NoError && error != Error.NotEnoughOrb) {
			return error;
		}
		
		long now = this.GetServerTime();
		
		PlayerFieldRuneRepair command = new PlayerFieldRuneRepair();
		command.request.event_time = now;

		// オーブ（鉱石）支払い
		if(shortage > 0) {
			// オーブが足りない場合はクリスタルを支払う
			this.PayCrystalForShortage(this.Orb, shortage);
		} else {
			// With enough orb the full cost is deducted. In the other branch all orb is zeroed and
			// the shortage is converted to crystal.
			this.player.orb.Subtract(required);
		}
		
		// サーバ送信前の処理
		runeData.setIsEnoughRepair(true);
		// The RuneData shown in the UI is updated before the request is queued.
		runeData.setNumRepair(required);
		runeData.setIsRepair(true);
		
		// ルーン修復開始
		Player.Rune rune = runeData.getRune();
		// The repair ends at now plus RepairTime. A notification is scheduled only when that time
		// is positive.
		blacksmith.Repair(rune, now + rune.RepairTime);
		if(rune.RepairTime > 0) {
			LocalPushNotification.Schedule(now + rune.RepairTime, MasterText.GetText(70000007u), blacksmith.field_layout_id, false);
		}
		
		command.UpdateAfter();
		// The layout and rune ids are read when the command is sent, after UpdateAfter has already
		// run.
		command.onSend = () =>  {
			command.request.field_layout_id = blacksmith.field_layout_id;
			command.request.player_rune_id = rune.player_rune_id;
		};

		SusanooCommunicationEngine.GetInstance().AddCommand(command);
		
		// Returns NoError in the crystal-paid case too, since the repair has started by this
		// point.
		return Error.NoError;
	}
}
}
