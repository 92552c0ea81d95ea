/*
 * Data methods for the world map screens, reading player.world and the master tables.
 * GetWorldStageInfo assembles a field's stage panel, including its prizes sorted by priority. The
 * Should...ClearEffectBeShown methods find a map, area or field whose clear effect is pending, and
 * the Displayed... methods mark it shown; the area and field versions also queue a server command.
 * MarkAs...Opened records newly reached entries the same way. IsAreaUnlocked and UnlockAreaByOrb
 * check area unlock conditions and pay for orb unlocks.
 */
using System;
using Jalsato.Service.Susanoo.Ui;
using Jalsato.Service.Susanoo.ServerAPI;

namespace Jalsato.Service.Susanoo.UserData {
	public partial class Data {

		/// <summary>
		/// Throws ArgumentException for a field missing from MasterWorldField, and GetPrizeDetail
		/// throws for one with no treasure entry. Darklord detail is evaluated at the current
		/// server time.
		/// </summary>
		public ShowStageData GetWorldStageInfo(uint areaId, uint fieldId) {
			MasterWorldField.Element master = MasterWorldField.Get (fieldId);
			if (master == null) {
				throw new ArgumentException ("invalid id " + fieldId);
			}
			uint maxStage;
			uint clearedLevel;
			player.world.GetFieldResource (fieldId, out maxStage, out clearedLevel);
			bool hasDarklord;
			string darklordGuideline;
			player.world.GetDarklordInfo (fieldId, out hasDarklord, out darklordGuideline);
			ShowStageData t = new ShowStageData (
				areaId, 
				fieldId, 
				master.Position, 
				MasterText.GetText (master.Name), 
				player.world.GetFieldDamage (fieldId),
				player.world.GetFieldDamageLevel (fieldId), 
				clearedLevel, 
				maxStage, 
				hasDarklord, 
				player.world.GetDarklordDetail (fieldId, GetServerTime ()),
				GetPrizeDetail (fieldId)
			);
			return t;
		}

		/// <summary>
		/// Only the last map in the list is checked, and mapNum is its 1-based position, e.g. three
		/// maps give mapNum 3. Returns false with both outputs 0 when there are no maps.
		/// </summary>
		public bool ShouldMapClearEffectBeShown(out uint mapId, out int mapNum){
			mapId = 0;
			mapNum = 0;
			if (this.player.world.map == null) {
				return false;
			}
			int num = this.player.world.map.Count - 1;
			if (num < 0) {
				return false;
			}
			if (this.player.world.map [num].ShouldShowClearEffect ()) {
				mapId = this.player.world.map [num].id;
				mapNum = num + 1;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks only the last area of the last map, numbering it 1-based within that map as the
		/// map check does for maps.
		/// </summary>
		public bool ShouldAreaClearEffectBeShown(out uint areaId, out int areaNum){
			areaId = 0;
			areaNum = 0;
			if (this.player.world.map == null) {
				return false;
			}
			int num = this.player.world.map.Count - 1;
			if (num < 0) {
				return false;
			}
			if (this.player.world.map [num].area == null) {
				return false;
			}
			int num2 = this.player.world.map [num].area.Count - 1;
			if (num2 < 0) {
				return false;
			}
			if (this.player.world.map [num].area [num2].ShouldShowClearEffect ()) {
				areaId = this.player.world.map [num].area [num2].id;
				areaNum = num2 + 1;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first field in list order whose effect is pending, with fieldNum its 1-based
		/// position. An unknown area gives false.
		/// </summary>
		public bool ShouldFieldClearEffectBeShown(uint areaId, out uint fieldId, out int fieldNum){
			fieldId = 0;
			fieldNum = 0;
			Player.World.Map.Area areaData = this.player.world.GetAreaData (areaId);
			if (areaData == null || areaData.field == null) {
				return false;
			}
			for (int i = 0; i < areaData.field.Count; i++) {
				if (areaData.field [i].ShouldShowClearEffect ()) {
					fieldId = areaData.field [i].id;
					fieldNum = i + 1;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Local only: unlike the area and field versions, no server command is queued.
		/// </summary>
		public void DisplayedMapClearEffect(uint mapId){
			Player.World.Map mapData = this.player.world.GetMapData (mapId);
			if (mapData == null) {
				throw new ArgumentException ("Invalid value " + mapId);
			}
			mapData.DisplayedClearEffect ();
		}

		public void DisplayedAreaClearEffect(uint areaId){
			Player.World.Map.Area areaData = this.player.world.GetAreaData (areaId);
			if (areaData == null) {
				throw new ArgumentException ("Invalid value " + areaId);
			}
			areaData.DisplayedClearEffect ();
			PlayerWorldAreaDisplayed api = new PlayerWorldAreaDisplayed ();
			api.request.master_world_area_id = areaId;
			SusanooCommunicationEngine.GetInstance ().AddCommand (api);
		}

		public void DisplayedFieldClearEffect(uint fieldId){
			Player.World.Map.Area.Field fieldData = this.player.world.GetFieldData (fieldId);
			if (fieldData == null) {
				throw new ArgumentException ("Invalid value " + fieldId);
			}
			fieldData.DisplayedClearEffect ();
			PlayerWorldFieldDisplayed api = new PlayerWorldFieldDisplayed ();
			api.request.master_world_field_id = fieldId;
			SusanooCommunicationEngine.GetInstance ().AddCommand (api);
		}

		/// <summary>
		/// Prizes come from the field's treasure group in ascending Priority. i is each prize's
		/// 1-based rank, passed to MakeRuneData, and each entry records whether the player already
		/// holds that prize.
		/// </summary>
		private ListEx<StageRuneData> GetPrizeDetail(uint fieldId){
			ListEx<StageRuneData> stageRunes = new ListEx<StageRuneData> ();
			MasterWorldFieldTreasure.Element masterWorldFieldTreasure = MasterWorldFieldTreasure.Get (fieldId);
			if (masterWorldFieldTreasure == null) {
				throw new ArgumentException ("Invalid value " + fieldId);
			}
			ListEx<MasterTreasurePrize.Element> masterTreasurePrizes = MasterTreasurePrize.GetListByMasterTreasureGroupId (masterWorldFieldTreasure.MasterTreasureGroupId);
			masterTreasurePrizes.Sort ((a, b) => {
				return a.Priority - b.Priority;
			});
		
			int i =1;
			foreach (MasterTreasurePrize.Element masterTreasurePrize in masterTreasurePrizes) {
				RuneData runeData = MakeRuneData(masterTreasurePrize.MasterFieldLordRuneId,null, i);
				StageRuneData stageRuneData = new StageRuneData(runeData, masterTreasurePrize.Id, this.player.world.IsTreasureObtained(fieldId,masterTreasurePrize.Id));
				stageRunes.Add(stageRuneData);
				i++;
			}
			return stageRunes;
		}

		public ListEx<StageDarkLordData> GetDarkLordRecoveryRefreshData(uint fieldId){
			return this.player.world.GetDarklordDetail (fieldId, GetServerTime ());
		}

		/// <summary>
		/// A released lord id of 0 means no dialog. Otherwise ShowLordReleaseEffect is called
		/// before the master lookup, and TypeSpecific maps 1, 2 and 3 to wizard, warrior and
		/// guardian; any other value leaves lordType empty.
		/// </summary>
		public bool ShouldShowLordDialog(out string lordName,out string lordType){
			lordName = string.Empty;
			lordType = string.Empty;
			uint lordId = this.player.GetReleasedLordId ();
			if (lordId == 0) {
				return false;
			}
			this.player.ShowLordReleaseEffect ();
			MasterFieldObject.Element fieldObject = MasterFieldObject.Get (lordId);
			if (fieldObject == null) {
				throw new ArgumentException ("Invalid value " + lordId);
			}
			lordName = fieldObject.NameLwf;
			switch (fieldObject.TypeSpecific) {
			case 2:
				lordType = "warrior";
				break;
			case 3:
				lordType = "guardian";
				break;
			case 1:
				lordType = "wizard";
				break;
			}
			return true;
		}

		/// <summary>
		/// Local only, with no newness check or server command, unlike the area and field versions.
		/// </summary>
		public void MarkAsMapOpened(uint mapId){
			this.player.world.AddNewMap (mapId);
		}

		/// <summary>
		/// Repeat calls for an area that is no longer new return early, so the read command is
		/// queued only the first time.
		/// </summary>
		public void MarkAsAreaOpened(uint mapId, uint areaId){
			if (!this.player.world.IsAreaNew (areaId)) {
				return;
			}
			this.player.world.AddNewArea (mapId, areaId);
			PlayerWorldAreaRead api = new PlayerWorldAreaRead ();
			api.request.master_world_area_id = areaId;
			SusanooCommunicationEngine.GetInstance ().AddCommand (api);
		}

		public void MarkAsFieldOpened(uint areaId, uint fieldId){
			if (!this.player.world.IsFieldNew (fieldId)) {
				return;
			}
			this.player.world.AddNewField (areaId, fieldId);
			PlayerWorldFieldRead api = new PlayerWorldFieldRead ();
			api.request.master_world_field_id = fieldId;
			SusanooCommunicationEngine.GetInstance ().AddCommand (api);
		}

		/// <summary>
		/// If player.world already has the area, its own state answers and the outputs keep their
		/// defaults. Otherwise the master conditions decide and fill type, required and
		/// crystalRequired. An id unknown to both throws.
		/// </summary>
		public bool IsAreaUnlocked(uint areaId, out MasterWorldArea.AreaUnlockType type, out long required, out long crystalRequired) {
			type = MasterWorldArea.AreaUnlockType.NoCondition;
			required = 0;
			crystalRequired = 0;
			Player.World.Map.Area area = player.world.GetAreaData (areaId);
			if (area != null) {
				return area.IsUnlocked ();
			}
			MasterWorldArea.Element masterWorldArea = MasterWorldArea.Get (areaId);
			if (masterWorldArea == null) {
				throw new ArgumentException ("invalid id " + areaId );
			}
			return IsAreaUnlockedInternal (masterWorldArea, out type, out required, out crystalRequired);
		}

		/// <summary>
		/// Orb always reports locked, since paying is done by UnlockAreaByOrb. crystalRequired is
		/// the crystal cost of the missing orbs, e.g. required 500 with 300 held gives
		/// OrbToCrystal(200), and it stays 0 when enough are held. Recipe, LordLevel and Ticket
		/// throw NotImplementedException.
		/// </summary>
		private bool IsAreaUnlockedInternal(MasterWorldArea.Element master, out MasterWorldArea.AreaUnlockType type, out long required, out long crystalRequired) {
			type = master.UnlockType;
			required = master.UnlockRequired;
			crystalRequired = 0;
			switch (master.UnlockType) {
			case MasterWorldArea.AreaUnlockType.PalaceLevel:
				return map.GetPalaceLevel () >= required;
			case MasterWorldArea.AreaUnlockType.Recipe:
				throw new NotImplementedException ("not implemented yet");
			case MasterWorldArea.AreaUnlockType.LordLevel:
				throw new NotImplementedException ("not implemented yet");
			case MasterWorldArea.AreaUnlockType.Orb:
				long shortOrb = required - GetPlayerOrb ();
				if (shortOrb > 0) {
					crystalRequired = Converter.OrbToCrystal (shortOrb);
				}
				return false;
			case MasterWorldArea.AreaUnlockType.Ticket:
				throw new NotImplementedException ("not implemented yet");
			case MasterWorldArea.AreaUnlockType.NoCondition:
			default:
				return true;
			}
		}

		/// <summary>
		/// Only for Orb areas not yet unlocked. A shortage is paid through PayCrystalForShortage;
		/// otherwise the full price is taken from the orbs. The command is queued after
		/// UpdateAfter.
		/// </summary>
		public void UnlockAreaByOrb(uint areaId) {
			Player.World.Map.Area area = player.world.GetAreaData (areaId);
			if (area != null && area.IsUnlocked()) {
				throw new ArgumentException ("area is already unlocked");
			}
			MasterWorldArea.Element masterWorldArea = MasterWorldArea.Get (areaId);
			if (masterWorldArea == null || masterWorldArea.UnlockType != MasterWorldArea.AreaUnlockType.Orb) {
				throw new ArgumentException ("invalid id " + areaId );
			}
			PlayerWorldAreaUnlock api = new PlayerWorldAreaUnlock ();
			api.request.master_world_area_id = areaId;
			api.request.event_time = ServerTime.Instance.Now;
			// Convert.ToInt32 throws OverflowException when the difference lies outside the int
			// range.
			int shortOrb = Convert.ToInt32(masterWorldArea.UnlockRequired - GetPlayerOrb ());
			if (shortOrb > 0) {
				PayCrystalForShortage (Orb, shortOrb);
			} else {
				AddPlayerOrb (-(long)masterWorldArea.UnlockRequired);
			}
			api.UpdateAfter ();
			SusanooCommunicationEngine.GetInstance ().AddCommand (api);
			// このメソッドを直接呼び出した時に、地域が表示されるように
			player.world.AddNewMap (masterWorldArea.MasterWorldMapId);
			player.world.AddNewArea (masterWorldArea.MasterWorldMapId, areaId);
		}

		/// <summary>
		/// These checks are thin wrappers that pass straight through to player.world.
		/// </summary>
		public bool IsAreaCleared(uint areaId) {
			return player.world.IsAreaCleared (areaId);
		}

		public bool IsFieldCleared(uint fieldId) {
			return player.world.IsFieldCleared (fieldId);
		}

		public bool IsFieldUnlocked(uint fieldId) {
			return player.world.IsFieldUnlocked (fieldId);
		}

		public bool IsMultiArea(uint areaId) {
			return player.world.IsMultiArea(areaId);
		}

		public bool IsMultiField(uint fieldId) {
			return player.world.IsMultiField(fieldId);
		}
	}
}
