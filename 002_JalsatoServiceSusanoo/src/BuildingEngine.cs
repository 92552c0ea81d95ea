using System;
using UnityEngine;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Map;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// The plugin in building mode: the home village (or a visited one). The constructor hands
	/// the player field JSON (its "map" and "conf") to the plugin, so object ids can be looked up
	/// by position at once; Init then builds the map from the plugin's object buffer, and Update
	/// steps the plugin and brings the map up to date every frame. The buffer is indexed by map
	/// object id (unused slots have id -1).
	/// </summary>
	public class BuildingEngine : SusanooPlugin
	{
		private readonly MapObject[] buffer = new MapObject[MAX_OBJECTS_BUILDING];
		private readonly bool visit;
		private readonly ulong playerId;
		private MapEngineBuilding mapEngine;

		public MapEffectForUI mapEffectPlayer { get; private set; }

		public BuildingEngine(string fieldJson, bool visit)
		{
			this.visit = visit;
			for (int i = 0; i < buffer.Length; i++) {
				buffer[i] = new MapObject(-1, 0, State.Idle, 0, Animation.Idle, 0, 0, 0u, 0, Vector3.zero, Vector3.zero, -1, 0, 0, 0ul, 0ul, 0ul);
			}
			playerId = AnimalMain.Instance.UserData != null ? AnimalMain.Instance.UserData.GetPlayerId() : AnimalMain.Instance.UserId;
			int result = base.Init(fieldJson, buffer.Length, ref buffer[0], playerId);
			if (result < 0) {
				ErrorEngine.LogError("[BuildingEngine] SU_Init failed: " + result);
			}
			mapEffectPlayer = new MapEffectForUI();
		}

		/// <summary>Slots of the buffer in use (the highest id + 1).</summary>
		private int NumObjects
		{
			get
			{
				Status status = new Status();
				GetStatus(ref status);
				return System.Math.Min(System.Math.Max(status.numObjects, 0), buffer.Length);
			}
		}

		/// <summary>Builds the map from the objects the plugin holds now.</summary>
		public void Init()
		{
			if (mapEngine == null) {
				mapEngine = new MapEngineBuilding(MAX_OBJECTS_BUILDING, buffer, NumObjects, visit);
			}
		}

		public override void Update()
		{
			base.Update();
			if (mapEngine != null) {
				mapEngine.Update(buffer, NumObjects);
			}
		}

		public new void Destroy()
		{
			if (mapEffectPlayer != null) {
				mapEffectPlayer.Destroy();
				mapEffectPlayer = null;
			}
			if (mapEngine != null) {
				mapEngine.Destroy();
				mapEngine = null;
			}
			base.Destroy();
		}

		public bool WasInitializedAllFieldObjects()
		{
			return mapEngine != null && mapEngine.WasInitializedAllFieldObjects();
		}

		/// <summary>Places a new object of level 1 at a cell; returns its id (negative on failure).</summary>
		public int AddStaticObject(uint fieldObjectId, int x, int y)
		{
			Vector3 position = new Vector3(x, y, 0);
			return AddObject(playerId, Team.Defense, fieldObjectId, 1, ref position);
		}

		public Vector3 GetPosition(int id)
		{
			if (id < 0 || id >= buffer.Length) {
				return Vector3.zero;
			}
			return buffer[id].position;
		}

		/// <summary>
		/// Moves an object to the cell containing (x, y); the result is (int)Data.Error.NoError
		/// when it may stay there.
		/// </summary>
		public int MoveObjectToPos(int id, float x, float y)
		{
			Vector3 position = new Vector3(Mathf.CeilToInt(x), Mathf.CeilToInt(y), 0);
			return MoveObject(id, ref position);
		}

		/// <summary>Like GetIdByPosition, but units (soldiers, lords, villagers) cannot be tapped.</summary>
		public int GetTappableIdByPosition(ref Vector3 position)
		{
			int id = GetIdByPosition(ref position);
			if (id < 0 || id >= buffer.Length) {
				return -1;
			}
			switch (MasterFieldObject.GetObjectTypeById(buffer[id].fieldObjectId)) {
			case MasterFieldObject.ObjectType.SOLDIER:
			case MasterFieldObject.ObjectType.LORD:
			case MasterFieldObject.ObjectType.WORKER:
			case MasterFieldObject.ObjectType.ALCHEMIST:
				return -1;
			}
			return id;
		}

		/// <summary>Flashes the territory overlay (after an object was placed or moved).</summary>
		public void ShowTerritory()
		{
			if (mapEngine != null) {
				mapEngine.UpdateTerritory();
			}
		}

		public void SetCallbacksForFloatingOkCancel(Action ok, Action cancel)
		{
			if (mapEngine != null) {
				mapEngine.SetCallbacksForFloatingOkCancel(ok, cancel);
			}
		}

		public void ClearCallbacksForFloatingOkCancel()
		{
			if (mapEngine != null) {
				mapEngine.ClearCallbacksForFloatingOkCancel();
			}
		}

		public void SetTutorialOkArrow(bool enable)
		{
			if (mapEngine != null) {
				mapEngine.SetOkArrow(enable);
			}
		}

		public void SetTutorialCancelArrow(bool enable)
		{
			if (mapEngine != null) {
				mapEngine.SetCancelArrow(enable);
			}
		}

		public void ShowTutorialArrow(int mapObjectId)
		{
			if (mapEngine != null) {
				mapEngine.PutTutorialArrow(mapObjectId);
			}
		}

		public void HideTutorialArrow()
		{
			if (mapEngine != null) {
				mapEngine.DeleteTutorialArrow();
			}
		}
	}
}
