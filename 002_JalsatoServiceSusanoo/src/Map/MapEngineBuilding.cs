/*
 * Runs the non-battle building map. It builds the plain field object classes, keeps a Territory
 * overlay and manages one floating OK/Cancel panel. Each Update refreshes the objects, then
 * reparents the panel onto the building that the plugin marks with a floating-button state,
 * enabling OK only when that state allows placement. When no building qualifies, the panel is
 * hidden.
 */
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	public class MapEngineBuilding : MapEngine
	{
		private LWFFieldOkCancel okCancel;
		private Territory territories;
		private bool isVisit;

		public MapEngineBuilding(int maxNumObjects, SusanooPlugin.MapObject[] mapObject, int mapObjectSize, bool visit) : base(maxNumObjects, 0)
		{
			MapRootObject.Instance.IsBattle = false;
			
			isVisit = visit;

			territories = new Territory();
			territories.Init();
			
			UpdateObjects(ref mapObject, mapObjectSize);

			// The panel is created without a parent; only Update attaches it to a building.
			GameObject obj = new GameObject("LWFFieldOkCancel");
			okCancel = obj.AddComponent<LWFFieldOkCancel>();
			okCancel.Initialize();
		}
		
		public void Update(SusanooPlugin.MapObject[] mapObject, int mapObjectSize)
		{
			FieldObject floatingButtonObject = null;
			bool enableOk = false;

			UpdateObjects(ref mapObject, mapObjectSize);

			// FieldObjects is indexed with the same i as mapObject, so the two must stay aligned.
			// The loop stops at the first active object in a floating-button state even if it is
			// not a building, and in that case the panel is hidden.
			for (int i = 0; i < mapObjectSize; ++i) {
				if (mapObject[i].id < 0) {
					// not active Object
					continue;
				}
				
				SusanooPlugin.State state = mapObject[i].state;
				if (state == SusanooPlugin.State.FloatingButtonCanPlace
					|| state == SusanooPlugin.State.FloatingButtonCannotPlace) {
					if (FieldObjects[i].IsBuilding()) {
						enableOk = (state == SusanooPlugin.State.FloatingButtonCanPlace);
						floatingButtonObject = FieldObjects[i];
					}
					break;
				}
			}
			
			if (floatingButtonObject == null) {
				if (okCancel != null) {
					okCancel.gameObject.SetActive(false);
				}
			}
			else {
				GameObject gameObject = floatingButtonObject.GetGameObject();

				if (gameObject != null) {
					if (okCancel != null) {
						// Reparenting and resetting the offset and scale happen only when the
						// panel moves to another object, so later frames on the same building
						// leave its transform alone.
						if (okCancel.transform.parent != gameObject.transform) {
							okCancel.transform.parent = gameObject.transform;
							okCancel.transform.localPosition = new Vector3(0.0f,0.0f,-80.0f);
							okCancel.transform.localScale = new Vector3(0.01f,0.01f,1.0f);
						}
						okCancel.gameObject.SetActive(true);
						okCancel.Enable = enableOk;
					}
				}
				else if (okCancel != null) {
					okCancel.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Uses the same type mapping as the battle map but with the building-mode classes. A visit
		/// gets TrapVisit instead of Trap, lords are plain Character objects, and pooled soldiers
		/// have isBattle cleared.
		/// </summary>
		protected override FieldObject GetFieldObject(MasterFieldObject.ObjectType type, MasterFieldObject.Attribute attribute, ref SusanooPlugin.MapObject obj)
		{
			FieldObject  fieldObject;
			switch (type)
			{
			case MasterFieldObject.ObjectType.TOMB_OBJECT:
				fieldObject = new Tomb();
				break;
			case MasterFieldObject.ObjectType.TREASURE_OBJECT:
				fieldObject = new TreasureBox();
				break;
			case MasterFieldObject.ObjectType.FENCE_FACILITY:
				fieldObject = new Fence();
				break;
			case MasterFieldObject.ObjectType.GENERAL_FACILITY:
			case MasterFieldObject.ObjectType.UNION_FLAG:
				fieldObject = new GeneralFacility();
				break;
			case MasterFieldObject.ObjectType.RESOURCE_FACILITY:
				fieldObject = new ResourceFacility();
				break;
			case MasterFieldObject.ObjectType.TRAP:
				if (isVisit) {
					fieldObject = new TrapVisit();
				} else {
					fieldObject = new Trap();	
				}
				break;
			case MasterFieldObject.ObjectType.NATURE_OBJECT:
			case MasterFieldObject.ObjectType.DECORATION_OBJECT:
			case MasterFieldObject.ObjectType.UNION_GATE:
				fieldObject = new NatureObject();
				break;
			case MasterFieldObject.ObjectType.ARTILLERY:
				fieldObject = new Artillery();
				break;
			case MasterFieldObject.ObjectType.SOLDIER:
				fieldObject = ReleaseSoldierPool(type, ref obj);
				((Soldier)fieldObject).isBattle = false;
				break;
			case MasterFieldObject.ObjectType.LORD:
				fieldObject = new Character();
				break;
			case MasterFieldObject.ObjectType.WORKER:
			case MasterFieldObject.ObjectType.ALCHEMIST:
				fieldObject = new Villager();
				break;
			default:
				fieldObject = null;
				break;
			}
			return fieldObject;
		}

		public void UpdateTerritory()
		{
			// Rebuilds the territory mesh on demand; it does nothing after Destroy.
			if (territories != null)
			{
				territories.ChangeMesh();
			}
		}

		public override void Destroy()
		{
			if (territories != null)
			{
				territories.Destroy();
			}
			territories = null;

			if (okCancel != null) {
				okCancel.Destroy();
			}
			okCancel = null;

			base.Destroy();
		}
		
		public void SetCallbacksForFloatingOkCancel(System.Action ok, System.Action cancel)
		{
			// Passing null clears a callback, which is how ClearCallbacksForFloatingOkCancel
			// works. Every panel call here does nothing once Destroy has nulled okCancel.
			if (okCancel != null) {
				okCancel.OkCallback = ok;
				okCancel.CancelCallback = cancel;
			}
		}

		public void SetOkArrow(bool enable)
		{
			if (okCancel == null) {
				return ;
			}
			if (enable) {
				okCancel.ShowOKArrow();
			} else {
				okCancel.HideOKArrow();
			}
		}

		public void SetCancelArrow(bool enable)
		{
			if (okCancel == null) {
				return ;
			}
			if (enable) {
				okCancel.ShowCancelArrow();
			} else {
				okCancel.HideCancelArrow();
			}
		}
		
		public void ClearCallbacksForFloatingOkCancel()
		{
			this.SetCallbacksForFloatingOkCancel(null, null);
		}

		protected override void CheckChildren(FieldObject garbage)
		{
			GameObject garbageObject = garbage.GetGameObject();
			// If the object being removed is the panel's current parent, the panel is hidden and
			// detached first, because Unity destroys children along with a destroyed parent
			// GameObject.
			if (okCancel != null && garbageObject != null && okCancel.gameObject.transform.parent == garbageObject.transform) {
				okCancel.gameObject.SetActive(false);
				okCancel.gameObject.transform.parent = null;
			}
		}
	}
}
