/*
 * Builds the data for the union create, join and my-union screens from master text and flag tables
 * and the player's union record. It also sends union requests (recommend, search, member list,
 * set, member role, kick, invite) by adding commands to the communication engine's queue, and
 * answers callers through callbacks once the JSON reply arrives. Most replies write back into
 * player.union, so local union state changes only after the server answers; the member count in
 * KickUnionMember is the exception. UpdatePlayerUnion applies a pushed union change and leaves a
 * message that GetUnionUpdateMessage returns until ResetUnionUpdateMessage clears it. Helpers near
 * the top decide the next step for produce queues against gate capacity.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalsato.Service.Susanoo.ServerAPI;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo.UserData
{
	public partial class Data
	{
		public Tutorial Tutorial {
			get { return player.tutorial; }
		}

		/// <summary>
		/// Chooses the next step from the remaining capacity, the cheapest queued unit cost and
		/// whether a dequeue succeeded. The checks run in order and the first match wins.
		/// </summary>
		private VirtualQueueOperation GetNextOperation(int availableCapacity, int cheapestCost, bool canDequeue)
		{
			// No room at all means nothing more can be produced now, whatever the queues hold.
			if (availableCapacity == 0) {
				return VirtualQueueOperation.ShouldRegisterLocalPush;
			}
			// Example: capacity 3, cheapest 5, no dequeue gives ShouldRegisterLocalPush. Capacity
			// 7 with the same cost gives ShouldCancelLocalPush instead.
			if (availableCapacity < cheapestCost && !canDequeue) {
				return VirtualQueueOperation.ShouldRegisterLocalPush;
			}
			if (availableCapacity > cheapestCost && !canDequeue) {
				return VirtualQueueOperation.ShouldCancelLocalPush;
			}
			
			// Also reached when capacity equals the cheapest cost with no dequeue, and whenever
			// canDequeue is true and capacity is nonzero.
			return VirtualQueueOperation.CanGoFurther;
		}
		
		/// <summary>
		/// Sums GetExpectedCapacity(time) over every gate on the map. With no gates the result is
		/// 0.
		/// </summary>
		private int GetExpectedGateCapacity(long time)
		{
			int expectedGateCapacity = 0;
			foreach (Map.Gate gate in map.GetGateList()) {
				expectedGateCapacity += gate.GetExpectedCapacity(time);
			}
			return expectedGateCapacity;
		}
		
		/// <summary>
		/// Pops the first queue entry whose cost fits the capacity, after ordering the queues by
		/// earliest finish time. It reports the popped cost, the finish time used as the entry key,
		/// and the lowest head cost seen, which GetNextOperation can compare against capacity.
		/// </summary>
		private bool TryDequeueProduceQueue(int availableCapacity, List<Player.ProduceQueue> queues,
			out int dequeuedUnitCost, out int cheapestUnitCostInQueues, out long first_finish_time)
		{
			first_finish_time = 0;
			dequeuedUnitCost = 0;
			// Starts at int.MaxValue so the first non-empty queue head always becomes the minimum.
			cheapestUnitCostInQueues = int.MaxValue;
			
			if (IsQueueEmpty(queues)) {
				// curエリアのキュー予約が全て空だから、キャンセルしていい	
				cheapestUnitCostInQueues = 0;
				return false;
			}
			
			// Sorts the caller's list in place. Ties on first_finish_time are broken by
			// virtual_field_layout_id, so the visiting order is deterministic.
			queues.Sort(delegate(Player.ProduceQueue a, Player.ProduceQueue b) {
				int c = a.first_finish_time.CompareTo(b.first_finish_time);
				return (c != 0) ? c : a.virtual_field_layout_id.CompareTo(b.virtual_field_layout_id);
			});
			
			// The minimum only covers queues visited before a match. Example: capacity 5 with
			// sorted heads 8 then 3 gives cheapest 8, then 3, and pops the 3-cost entry.
			foreach (Player.ProduceQueue q in queues) {
				if (q.IsEmpty) continue;
				// キューの中で一番コストが低いもの
				cheapestUnitCostInQueues = q.PeekValue < cheapestUnitCostInQueues? q.PeekValue : cheapestUnitCostInQueues;
				if (q.PeekValue <= availableCapacity) {
					dequeuedUnitCost = q.PeekValue;
					first_finish_time = q.first_finish_time; // まだ誰にも配られてないまっさらなEntry Idがキューの最初に返却されるため、first_finish_timeがEntry ID代わりになる
					q.Pop(q.first_finish_time);	// メソッドを分けて違う値を返した方が綺麗だけど、細かいことは気にしない
					return true;
				}
			}
			
			// Here cheapestUnitCostInQueues holds the lowest head cost across all non-empty
			// queues.
			return false; // 残りの容量にキューが収まらない
		}
		
		/// <summary>
		/// すべてのキューが空かどうかのみを判定する
		/// </summary>
		private bool IsQueueEmpty(List<Player.ProduceQueue> queues)
		{
			foreach (Player.ProduceQueue queue in queues) {
				if (!queue.IsEmpty) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Delegates directly to the player record.
		/// </summary>
		public ListEx<Jalsato.Service.Susanoo.Ui.BuildingDetailUnitData> GetUnionFlagUnitsInfo()
		{
			return player.GetUnionUnitInfo();
		}

		public bool PlayerHasJoinedUnion()
		{
			// A union with an id of 0 or below counts as not joined, the same as having no union.
			return player.union != null && player.union.id > 0;
		}

		public int GetPlayerRole()
		{
			// Reads player.union without a null check. Callers should confirm membership with
			// PlayerHasJoinedUnion first.
			return (int)player.union.role;
		}

		/// <summary>
		/// A master flag with ResourceQuantity 0 is shown as locked. The purchased state comes from
		/// the player's own record.
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.UnionCreate.UnionFlag GetUnionCreateUnionFlag(uint masterUnionFlagId)
		{
			MasterUnionFlag.Element masterFlag = MasterUnionFlag.Get(masterUnionFlagId);
			bool isLocked = (masterFlag.ResourceQuantity == 0);
			bool isPurchased = player.IsUnionFlagAlreadyPurchased(masterUnionFlagId);
			bool isDebug = false;
			return new Jalsato.Service.Susanoo.Ui.UnionCreate.UnionFlag(masterUnionFlagId, masterFlag.NameLwf, isDebug, isLocked, isPurchased);
		}
		
		/// <summary>
		/// The label text id is the base id plus the enum value. Example: base 19000100 and value 2
		/// read text 19000102.
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.UnionCreate.Info GetUnionCreateInfo(int idx, uint textId, bool isNum = false, bool isLessThan = false)
		{
			return new Jalsato.Service.Susanoo.Ui.UnionCreate.Info(idx, MasterText.GetText(textId + (uint)idx), isNum, isLessThan, false);
		}
		
		/// <summary>
		/// Value 0 takes its label from the text table. Every other value shows the trophy count
		/// from MasterExchange as its label.
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.UnionCreate.Info GetUnionCreateInfoForRequiredTrophy(int idx, uint textId, bool isNum = false, bool isLessThan = false)
		{
			if (idx == 0) {
				//無制限だけテキストマスタ依存
				return new Jalsato.Service.Susanoo.Ui.UnionCreate.Info(idx, MasterText.GetText(textId + (uint)idx), isNum, isLessThan, false);
			} else {
				return new Jalsato.Service.Susanoo.Ui.UnionCreate.Info(idx, MasterExchange.GetTrophyNumber(idx).ToString(), isNum, isLessThan, false);
			}
		}

		/// <summary>
		/// Maps a server union into a join-list row. The qualify label uses the 19000000 text
		/// range, and 50 is passed beside the member count, matching the bound used in
		/// IsPlayerAbleToRequestJoinUnion.
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.UnionJoin.Union GetUnionJoinUnion(ServerAPI.Union union)
		{
			string unionQualifyText = MasterText.GetText(19000000 + (uint)union.qualify);
			return new Jalsato.Service.Susanoo.Ui.UnionJoin.Union(union.union_id, MasterUnionFlag.GetNameLwfById(union.master_field_object_id),
				union.union_name, unionQualifyText, union.union_members, 50, union.union_trophy);
		}
		
		/// <summary>
		/// Keeps the master list order. Flags of type Present are offered only once the player has
		/// purchased them.
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.UnionCreate.UnionFlag[] GetUnionCreateUnionFlagArray()
		{
			List<MasterUnionFlag.Element> masters = MasterUnionFlag.GetUnionFlagList();
			List<Jalsato.Service.Susanoo.Ui.UnionCreate.UnionFlag> flags = new List<Jalsato.Service.Susanoo.Ui.UnionCreate.UnionFlag>();
			for (int i = 0; i < masters.Count; i++) {
				MasterUnionFlag.Element master = masters[i];
				if (master.FlagType == MasterUnionFlag.FlagType.Present
					&& !player.IsUnionFlagAlreadyPurchased(master.Id)) {
					continue;
				}

				flags.Add(GetUnionCreateUnionFlag(master.Id));
			}
			return flags.ToArray();
		}
		
		/// <summary>
		/// Builds one Info per enum value in Enum.GetValues order, which is sorted by underlying
		/// value. For QualifyType in search mode, the value at index 2 is left out.
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.UnionCreate.Info[] GetUnionCreateInfoArray<T>(uint textId, bool forSearch) where T : struct, IConvertible
		{
			T[] values = (T[])Enum.GetValues(typeof(T));
			List<Jalsato.Service.Susanoo.Ui.UnionCreate.Info> infoes = new List<Jalsato.Service.Susanoo.Ui.UnionCreate.Info>();
			for (int i = 0; i < values.Length; i++) {
				// The skip tests the array position, not the enum value.
				if (typeof(T) == typeof(ServerAPI.Union.QualifyType) && i == 2 && forSearch) {
					continue;
				}
				T t = values[i];
				if (typeof(T) == typeof(ServerAPI.Union.RequiredTrophy)) {
					// RequiredTrophy entries are labeled with trophy counts; every other enum is
					// labeled from the text table.
					infoes.Add(GetUnionCreateInfoForRequiredTrophy(System.Convert.ToInt32(t), textId));
				} else {
					infoes.Add(GetUnionCreateInfo(System.Convert.ToInt32(t), textId));
				}
			}
			
			return infoes.ToArray();
		}
		
		/// <summary>
		/// Unlike GetUnionCreateInfoArray, this drops the QualifyType entry at index 2 in every
		/// case, not only when searching.
		/// </summary>
		public T[] GetUnionStatusList<T>() where T : struct, IConvertible
		{
			T[] values = (T[])Enum.GetValues(typeof(T));
			List<T> list = new List<T>();
			for (int i = 0; i < values.Length; i++) {
				if (typeof(T) == typeof(ServerAPI.Union.QualifyType) && i == 2) {
					continue;
				}
				list.Add(values[i]);
			}
			
			return list.ToArray();
		}

		public Jalsato.Service.Susanoo.Ui.UnionCreate.Data GetUnionCreateInitData()
		{
			// The default name and description come from texts 19000401 and 19000402. Each option
			// list uses its own text range: qualify 19000000, style 19000100, talk 19000200,
			// trophy 19000300.
			return new Jalsato.Service.Susanoo.Ui.UnionCreate.Data(MasterText.GetText(19000401),
				MasterText.GetText(19000402),
				GetUnionCreateInfoArray<ServerAPI.Union.QualifyType>(19000000, false),
				GetUnionCreateInfoArray<ServerAPI.Union.StyleType>(19000100, false),
				GetUnionCreateInfoArray<ServerAPI.Union.TalkType>(19000200, false),
				GetUnionCreateInfoArray<ServerAPI.Union.RequiredTrophy>(19000300, false),
				GetUnionCreateUnionFlagArray());
		}
		
		public Jalsato.Service.Susanoo.Ui.UnionJoin.Data GetUnionJoinInitData(Jalsato.Service.Susanoo.Ui.UnionJoin.Union[] unionList)
		{
			// Uses search mode, so the qualify options omit the entry at index 2, as in the filter
			// lists.
			return new Jalsato.Service.Susanoo.Ui.UnionJoin.Data(GetUnionCreateInfoArray<ServerAPI.Union.QualifyType>(19000000, true),
				GetUnionCreateInfoArray<ServerAPI.Union.StyleType>(19000100, true),
				GetUnionCreateInfoArray<ServerAPI.Union.TalkType>(19000200, true),
				GetUnionCreateInfoArray<ServerAPI.Union.RequiredTrophy>(19000300, true),
			                               unionList
			                              );
		}
		
		/// <summary>
		/// Sends the filter arrays to the server and returns nothing directly. The callback runs
		/// when the reply arrives and receives an empty array if the reply has no recommend_unions.
		/// </summary>
		public void GetRecommendedUnionList(ServerAPI.Union.QualifyType[] qualification , ServerAPI.Union.RequiredTrophy[] trophy , ServerAPI.Union.TalkType[] talk , ServerAPI.Union.StyleType[] style, System.Action<Jalsato.Service.Susanoo.Ui.UnionJoin.Union[]> onReceiveUnionList)
		{
			var cmd = new UnionRecommend();
			cmd.request.qualify = qualification;
			cmd.request.required_trophy = trophy;
			cmd.request.talk = talk;
			cmd.request.style = style;
			
			cmd.onReceive = (json) =>{
				cmd.response = cmd.ToObject(json);
				
				var startUnions = cmd.response.recommend_unions;
				
				Jalsato.Service.Susanoo.Ui.UnionJoin.Union[] userDataUnions = new Jalsato.Service.Susanoo.Ui.UnionJoin.Union[startUnions == null ? 0 : startUnions.Length];
				
				for(int i = 0 ; i < userDataUnions.Length ; i++) {
					userDataUnions[i] = GetUnionJoinUnion(startUnions[i]);
				}
				
				onReceiveUnionList(userDataUnions);
				
			};			
			// The request runs only once the command is queued. It must be queued after onReceive
			// is set, because the handler is read from the command.
			var engine = SusanooCommunicationEngine.GetInstance();
			engine.AddCommand(cmd);
		}
		
		/// <summary>
		/// The callback gets either zero or one union, depending on whether the search found the
		/// id.
		/// </summary>
		public void GetUnionListByUnionId(ulong unionId, System.Action<Jalsato.Service.Susanoo.Ui.UnionJoin.Union[]> onReceiveUnionList)
		{
			var cmd = new UnionSearch();
			cmd.request.union_id = unionId;						
			
			cmd.onReceive = (json) =>{
				
				cmd.response = cmd.ToObject(json);
				var union = cmd.response.union;
				
				if(union == null) {
					onReceiveUnionList(new Jalsato.Service.Susanoo.Ui.UnionJoin.Union[0]);
					return;
				}
				
				onReceiveUnionList(new Jalsato.Service.Susanoo.Ui.UnionJoin.Union[] { GetUnionJoinUnion(union) });
				
			};
			
			var engine = SusanooCommunicationEngine.GetInstance();
			engine.AddCommand(cmd);
		}
		
		/// <summary>
		/// Built from the locally stored union record with no server call. It returns null when the
		/// player is not in a union.
		/// </summary>
		public Jalsato.Service.Susanoo.Ui.MyUnion.UnionInfo GetUnionInfo()
		{
			if(!PlayerHasJoinedUnion()) return null;
			
			int trophies = player.union.trophiesNum;
			return new Jalsato.Service.Susanoo.Ui.MyUnion.UnionInfo(player.union.id, player.union.masterUnionFlagId,
				MasterUnionFlag.GetNameLwfById(player.union.masterUnionFlagId),
				player.union.name, MasterExchange.GetTrophyNumber((int)player.union.requiredTrophy),
				trophies, MasterText.GetText(19000000 + (uint)player.union.qualify),
                MasterText.GetText(19000200 + (uint)player.union.talk), MasterText.GetText(19000100 + (uint)player.union.style),
				player.union.message);
		}
		
		/// <summary>
		/// On a miss, the callback receives (null, null, 0, false). On a hit, it receives the info,
		/// the four raw option values, the member count and whether the player may request to join.
		/// </summary>
		public void GetUnionInfoByUnionId(ulong unionId, System.Action<Jalsato.Service.Susanoo.Ui.MyUnion.UnionInfo, ListEx<int>, int, bool> onReceiveUnionInfo)
		{
			var cmd = new UnionSearch();
			cmd.request.union_id = unionId;						
			
			cmd.onReceive = (json) =>{		
				
				cmd.response = cmd.ToObject(json);
				var union = cmd.response.union;
				
				if(union == null) {
					onReceiveUnionInfo(null, null, 0, false);
					return;
				}
				
				int trophies = union.union_trophy;
				var unionInfo = new Jalsato.Service.Susanoo.Ui.MyUnion.UnionInfo(union.union_id, union.master_field_object_id, MasterUnionFlag.GetNameLwfById(union.master_field_object_id),
					union.union_name, MasterExchange.GetTrophyNumber((int)union.required_trophy),
					trophies, MasterText.GetText(19000000 + (uint)union.qualify), MasterText.GetText(19000200 + (uint)union.talk),
					MasterText.GetText(19000100 + (uint)union.style), union.message);
				
				// The order is qualify, style, talk, required trophy, the same order
				// GetUnionStatusList(UInt64) uses.
				var unionStatusList = new ListEx<int>();
				unionStatusList.Add((int)union.qualify);
				unionStatusList.Add((int)union.style);
				unionStatusList.Add((int)union.talk);
				unionStatusList.Add((int)union.required_trophy);
				
				int memberConut = union.union_members;
				
				var isPlayerAbleToRequestJoinUnion = IsPlayerAbleToRequestJoinUnion(union);
				
				onReceiveUnionInfo(unionInfo, unionStatusList, memberConut, isPlayerAbleToRequestJoinUnion);
			};
			
			var engine = SusanooCommunicationEngine.GetInstance();
			engine.AddCommand(cmd);
			
		}
		
		/// <summary>
		/// Joining is allowed only when the union has fewer than 50 members, is not Close, and asks
		/// for no more trophies than the player has. The map must also hold no field object 164000.
		/// </summary>
		private bool IsPlayerAbleToRequestJoinUnion(ServerAPI.Union union)
		{
			var destroyedUnionFlag = map.GetListByFieldObjectId(164000);
			
			// Finding more than one such object is treated as an invalid state and throws.
			if(destroyedUnionFlag.Count > 1) {
				throw new InvalidOperationException("DestroyedUnionFlag should be single");
			}
			
			bool notDestroyed;
			if(destroyedUnionFlag.Count == 1) {
				notDestroyed = false;
			} else {
				notDestroyed = true;
			}
			
			return (union.union_members < 50
					&& union.qualify != ServerAPI.Union.QualifyType.Close
					&& MasterExchange.GetTrophyNumber((int)union.required_trophy) <= player.trophy
			       		&& notDestroyed);
		}
		
		/// <summary>
		/// Fetches the member list and ranks it. Each member's rank is one plus the index of the
		/// first member in the current run of equal trophy counts.
		/// </summary>
		public void GetUnionMembersByUnionId(ulong unionId, System.Action<Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo[]> onReceiveMemberList)
		{
			var cmd = new UnionMemberList();
			cmd.request.union_id = unionId;			
			
			cmd.onReceive = (json) =>{
				
				cmd.response = cmd.ToObject(json);
				
				if(cmd.response.code == 0) {//success
				
					// A successful reply with no members throws inside the reply handler, and the
					// callback is not called.
					if(cmd.response.members == null || cmd.response.members.Length < 1) {
						throw new InvalidOperationException("Members of union "+unionId+" cannot be empty or null");	
					}
				
					var infoList = new List<Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo>();
				
					int prevTrophy = 0;
				
					int prevRank = 0;
					for (int i = 0; i < cmd.response.members.Length; i++) {
					
						var member = cmd.response.members[i];
						// Copies this player's role from the server, so role changes made by
						// others are picked up locally.
						if(member.player_id == GetPlayerId() && player.union != null) {
							//this part is for checking if this player's role has changed
							player.union.role = member.role;
						}
						// Example: trophies 300, 300, 200 give ranks 1, 1, 3. A member is ranked
						// against the previous member only, so the ranks assume the list arrives
						// in trophy order.
						if (prevTrophy != member.trophy) {
								prevRank = i;
						}
						infoList.Add(new Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo(member.player_id, prevRank + 1, MasterUnionLeague.GetNameLwfById(member.league_id),
							(int)member.role, member.name, (member.player_id == player.player_id), member.trophy));
					
						prevTrophy = member.trophy;
					}
				
					onReceiveMemberList(infoList.ToArray());
					
				} else {//其他エラー
					// Any nonzero response code is passed to the callback as null.
					onReceiveMemberList(null);
				}
				
			};
			
			var engine = SusanooCommunicationEngine.GetInstance();
			engine.AddCommand(cmd);			
		}
		
		/// <summary>
		/// Copies only the name and explanation from the current union. The option and flag lists
		/// are rebuilt exactly as in GetUnionCreateInitData.
		/// </summary>
		public Jalsato.Service.Susanoo.Ui.UnionCreate.Data ConvertMyUnionDataToUnionCreateData(Jalsato.Service.Susanoo.Ui.MyUnion.UnionInfo myUnionData)
		{
			var tmpData = new Jalsato.Service.Susanoo.Ui.UnionCreate.Data(myUnionData.name, myUnionData.explanation,
				GetUnionCreateInfoArray<ServerAPI.Union.QualifyType>(19000000, false),
				GetUnionCreateInfoArray<ServerAPI.Union.StyleType>(19000100, false),
				GetUnionCreateInfoArray<ServerAPI.Union.TalkType>(19000200, false),
				GetUnionCreateInfoArray<ServerAPI.Union.RequiredTrophy>(19000300, false),
				GetUnionCreateUnionFlagArray());

			return tmpData;
		}
		
		public void GetUnionMembers(System.Action<Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo[]> onReceiveMemberList)
		{
			// Throws instead of calling back, so callers must check membership first.
			if(!PlayerHasJoinedUnion()) {
				throw new InvalidOperationException("No union joined");
			}
			
			GetUnionMembersByUnionId(player.union.id, onReceiveMemberList);
			
		}
		
                /// <summary>
                /// The values are read from player.union, the locally stored union record, so that
                /// record must not be null.
                /// </summary>
                public ListEx<int> GetUnionStatusList(UInt64 unionId)
                {
			var unionStatusList = new ListEx<int>();
			unionStatusList.Add((int)player.union.qualify);
			unionStatusList.Add((int)player.union.style);
			unionStatusList.Add((int)player.union.talk);
			unionStatusList.Add((int)player.union.requiredTrophy);

			return unionStatusList;
                }
		
		public string GetUnionUpdateMessage()
		{
			return unionUpdateMessage;
		}
		
		/// <summary>
		/// Clears the stored message so GetUnionUpdateMessage does not return it a second time.
		/// </summary>
		public void ResetUnionUpdateMessage()
		{
			unionUpdateMessage = null;
		}
		
		/// <summary>
		/// Applies a pushed union change. An id of 0 means the player left or was removed. The same
		/// id as the current union means only the role changed. Any other id means a new union,
		/// whose details are fetched before player.union is replaced.
		/// </summary>
		private void UpdatePlayerUnion(Ville.LitJson.JsonData unionUpdate)
		{
			// Returns early only when both keys are null. If just one is null, the casts below run
			// on a missing value.
			if(unionUpdate == null || (unionUpdate["union_id"] == null && unionUpdate["role"] == null)) return;	
			
			var unionId = (UInt64)unionUpdate["union_id"];
			var newRole = (ServerAPI.Union.Member.Role)(int)unionUpdate["role"];
			
			if(unionId == 0) {
				player.union = null;
				unionUpdateMessage = MasterText.GetText(100000001);
				return;
			} else if(PlayerHasJoinedUnion() && unionId == player.union.id){
				player.union.role = newRole;
				unionUpdateMessage = MasterText.GetText(100000002);
				return;
			} else {
				// The join message is set only after the search reply arrives, so
				// GetUnionUpdateMessage returns null until then.
				var cmd = new UnionSearch();
				cmd.request.union_id = unionId;			
			
				cmd.onReceive = (json) =>{
				
					cmd.response = cmd.ToObject(json);
					var union = cmd.response.union;
					
					player.union = new Player.Union(
					 union.union_id,
					 newRole,
					 union.union_name,
					 union.message,
					 union.master_field_object_id,
					 union.master_union_league_id,
					 1,
					 union.union_trophy,
					 union.union_members,
					 union.required_trophy,
					 union.talk,
					 union.style,
					 union.qualify,
					 0);

					 SendFoxLtvFirstUnion();
				
					unionUpdateMessage = MasterText.GetText(100000003);
					return;
				};
			
				var engine = SusanooCommunicationEngine.GetInstance();
				engine.AddCommand(cmd);
			}
		}
		
		/// <summary>
		/// Strips newlines and turns null into an empty string. Through ref, the caller's variables
		/// also get these normalized strings. The name (over 14 characters) is checked first, so a
		/// too-long description is reported only once the name passes.
		/// </summary>
		private bool ValidateLength(ref string unionName, ref string unionDescription, out string error)
		{
			unionName = unionName ?? string.Empty;
			unionName = unionName.Replace ("\n", string.Empty);
			
			if(unionName.Length > 14) {
				error = MasterText.GetText(100000004);
				return false;
			}
			
			unionDescription = unionDescription ?? string.Empty;
			unionDescription = unionDescription.Replace ("\n", string.Empty);
			
			if(unionDescription.Length > 66) {
				error = MasterText.GetText(100000005);
				return false;
			}
			
			error = null;
			return true;
		}
		
		/// <summary>
		/// Validation runs in order: length check, then word moderation, then the UnionSet request.
		/// The callback receives false and an error text when any stage fails.
		/// </summary>
		public void UpdateUnionInfo(string unionName, uint unionFlagId, string unionMessage, ServerAPI.Union.QualifyType unionQualify,
			ServerAPI.Union.StyleType unionStyle, ServerAPI.Union.TalkType unionTalk, ServerAPI.Union.RequiredTrophy unionRequiredTrophy,
			System.Action<bool, string> onCompletion) //(bool result, string error)
		{
			string error;
			bool success = ValidateLength(ref unionName, ref unionMessage, out error);
			
			if(!success) {
				onCompletion(false, error);
				return;
			}
			
			Moderation.Instance.ValidateWords(unionName, unionMessage, (bool isValid, string errorMessage) =>{
				if(isValid) {
			
					// Membership is checked only after moderation replies, so leaving a union in
					// the meantime throws here.
					if(!PlayerHasJoinedUnion()) throw new InvalidOperationException("No joined union");
					
					var cmd = new UnionSet();
					cmd.request.union_name = unionName;
					cmd.request.master_field_object_id = unionFlagId;
					cmd.request.message = unionMessage;
					cmd.request.qualify = unionQualify;
					cmd.request.required_trophy = unionRequiredTrophy;
					cmd.request.talk = unionTalk;
					cmd.request.style = unionStyle;
					
					// The union id is read when the command is sent, so it uses the union the
					// player belongs to at that moment.
					cmd.onSend = () => {
						cmd.request.union_id = player.union.id;	
					};
					
					cmd.onReceive = (json) =>{
						
						cmd.response = cmd.ToObject(json);
					
						// The local union record is updated only on success. Otherwise the error
						// text id is 100000000 plus the response code.
						if(cmd.response.code == 0) {
							player.union.name = unionName;
							player.union.message = unionMessage;
							player.union.masterUnionFlagId = unionFlagId;
							player.union.qualify = unionQualify;
							player.union.requiredTrophy = unionRequiredTrophy;
							player.union.talk = unionTalk;
							player.union.style = unionStyle;
							onCompletion(true, null);
						} else {
							onCompletion(false, MasterText.GetText(100000000 + cmd.response.code));
						}
					};
					
					var engine = SusanooCommunicationEngine.GetInstance();
					engine.AddCommand(cmd);
					
				} else {
					onCompletion(false, errorMessage);
				}
			});
		}
		
		/// <summary>
		/// Sends a role change, then reloads the member list and patches the target's role into it.
		/// When the leader hands over Leader, the player is demoted to Elder locally and the last
		/// callback argument is true.
		/// </summary>
		public void UpdateUnionMemberRole(ulong targetPlayerId, ServerAPI.Union.Member.Role newRole, System.Action<bool, string, Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo[], bool> onCompletion)
		//args -> (bool result, string error,  ?newMemberList? , bool isLeaderDemotion)
		{
			bool shouldDemotionToElder = false;
			var cmd = new UnionMemberSet();
			cmd.onSend = () => {
				cmd.request.union_id = player.union.id;	
			};
			
			cmd.onReceive = (json) =>{
				
				cmd.response = cmd.ToObject(json);
				
				if(cmd.response.code == 0) {
					if(newRole == ServerAPI.Union.Member.Role.Leader
						&& player.union.role == ServerAPI.Union.Member.Role.Leader) {
						
						shouldDemotionToElder = true;
						player.union.role = ServerAPI.Union.Member.Role.Elder;
						
					}
					
					// A second request follows the successful role change. If that member list
					// load fails, success is still reported, with a null list.
					GetUnionMembersByUnionId(player.union.id, (playerInfoArray) => {
						if (playerInfoArray != null) {
							playerInfoArray = UpdateUnionMemberRole(targetPlayerId, newRole, playerInfoArray);
						}
						onCompletion(true, null, playerInfoArray, shouldDemotionToElder);
						
					});
					
				} else {
					onCompletion(false, MasterText.GetText(100000000 + cmd.response.code), null, shouldDemotionToElder);
				}
			};
			
			// These request fields are set after the handlers and before the command is queued;
			// only onSend fills the union id later.
			cmd.request.target_player_id = targetPlayerId;
			cmd.request.new_role = newRole;
			var engine = SusanooCommunicationEngine.GetInstance();
			engine.AddCommand(cmd);
		}
		
		/// <summary>
		/// Sets the target's memberType to 2, 1 or 0 for Leader, Elder or Member. When the new role
		/// is Leader, the current player's entry becomes 1. The changes are made on the entries of
		/// the passed array, and other roles leave the entry as it is.
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo[] UpdateUnionMemberRole(ulong targetPlayerId, ServerAPI.Union.Member.Role newRole, Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo[] playerInfoArray)
		{
			var modifiedPlayerInfoArray = new ListEx<Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo>();
			var loopLength = playerInfoArray.Length;
			for (var i = 0; i < loopLength; i++) {
				if (playerInfoArray[i].id == targetPlayerId) {
					switch (newRole) {
						case ServerAPI.Union.Member.Role.Leader:
							playerInfoArray[i].memberType = 2;
							break;
						case ServerAPI.Union.Member.Role.Elder:
							playerInfoArray[i].memberType = 1;
							break;
						case ServerAPI.Union.Member.Role.Member:
							playerInfoArray[i].memberType = 0;
							break;
						default:
							break;
					}
				} else if (playerInfoArray[i].id == player.player_id && newRole == ServerAPI.Union.Member.Role.Leader) {
					playerInfoArray[i].memberType = 1;
				}

				modifiedPlayerInfoArray.Add(playerInfoArray[i]);
			}
			return modifiedPlayerInfoArray.ToArray();
		}
		
		/// <summary>
		/// Members without Elder or Leader rights cause an exception before anything is sent. A
		/// null comment becomes empty so moderation can check it.
		/// </summary>
		public void KickUnionMember(ulong targetPlayerId, string comment, System.Action<bool, string, Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo[]> onCompletion)
		{
			if(comment == null) comment = string.Empty;
			if(player.union.role == ServerAPI.Union.Member.Role.Member) {
				throw new InvalidOperationException("Not enough rights. Player must be Elder or Leader");
			}

			Moderation.Instance.ValidateWord(comment, (bool isValid, string errorMessage) =>{
				if(isValid) {
					// The local member count drops as soon as the comment passes moderation,
					// before the server replies.
					player.union.membersNum--;
					// Kicking works only over the RTS connection. Without it, the callback
					// receives false and "Need RTS".
					if (SusanooConstants.USE_RTS_CONNECTION) {
						var cmd = new ServerAPI.RtsUnionMemberKick();
						cmd.onSend = () => {
							cmd.request.union_id = player.union.id;
						};
						
						cmd.onReceiveUnionMemberKick = (response) =>{
							if (response.code == 0) {
								GetUnionMembersByUnionId(player.union.id, (unionPlayerInfoList) => {
									if (unionPlayerInfoList != null) {
										unionPlayerInfoList = RemoveKickedUnionMember(targetPlayerId, unionPlayerInfoList);
									}
									onCompletion(true, null, unionPlayerInfoList);
								});
								
							} else {
								onCompletion(false, MasterText.GetText(100000000 + response.code), null);
							}
						};
						
						cmd.request.target_player_id = targetPlayerId;
						cmd.request.comment = comment;
						var engine = SusanooCommunicationEngine.GetInstance();
						engine.AddCommand(cmd);
					} else {
						onCompletion(false, "Need RTS", null);
					}
				} else {
					onCompletion(false, errorMessage, null);
				}
			});
			
			
			
		}
		
		/// <summary>
		/// Removes the kicked player and lowers the rank by one for every later entry whose rank
		/// differs from the kicked player's. Example: ranks 1, 2, 2, 4 with the first 2 kicked give
		/// 1, 2, 3. With no match, the list is returned unchanged.
		/// </summary>
		private Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo[] RemoveKickedUnionMember(UInt64 kickedTargetPlayerId, Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo[] playerInfoArray)
		{
			var modifiedPlayerInfoArray = new ListEx<Jalsato.Service.Susanoo.Ui.MyUnion.PlayerInfo>();
			var loopLength = playerInfoArray.Length;
			var kickedPlayerRank = -1;
			
			for(var i = 0; i < loopLength; i++ ) {
				if (playerInfoArray[i].id == kickedTargetPlayerId) {
					kickedPlayerRank = playerInfoArray[i].rank;
				}
				else {
					if(kickedPlayerRank != -1 && kickedPlayerRank != playerInfoArray[i].rank) {
						playerInfoArray[i].rank--;
					}
					modifiedPlayerInfoArray.Add(playerInfoArray[i]);
				}
			}
			return modifiedPlayerInfoArray.ToArray();
		}
		
		/// <summary>
		/// Without a union, the callback receives false and text 18000302 right away. Otherwise the
		/// reply is parsed as a union notification result, and its Invite text is passed on with
		/// the success flag.
		/// </summary>
		public void InviteToUnion(ulong playerId, System.Action<bool, string> onReceive)
		{
			if(!PlayerHasJoinedUnion()) {
				onReceive(false, MasterText.GetText(18000302));
				return;
			}
			
			var cmd = new UnionInvite();
			cmd.request.target_player_id = playerId;
			cmd.request.union_id = player.union.id;
			
			cmd.onReceive = (json) =>{
				
				var response = Ville.LitJson.JsonMapper.ToObject(json);
				var result = Player.UnionNotificationResult.Load(response);
				
				onReceive(result.success,
					result.GetTextToPost(Player.UnionNotificationResult.Type.Invite, string.Empty, string.Empty, ServerAPI.Union.Member.ApprovalType.Approved) );
			};
			
			SusanooCommunicationEngine.GetInstance().AddCommand(cmd);
		}
		
	}
}
