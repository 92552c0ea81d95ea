using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Tappable balloon over a building (materia to collect, rune ...). It carries the id of the
	/// map object it belongs to; a tap on its collider selects that object.
	/// </summary>
	public class MeshBalloon : MeshSimpleOrnament
	{
		private int mapObjectId = -1;

		public int MapObjectId
		{
			get { return mapObjectId; }
		}

		public void SetMapObjectId(int id)
		{
			mapObjectId = id;
		}

		/// <summary>
		/// Casts a ray from the current touch (or the mouse) through the map camera; true with
		/// the map object id when it hits a balloon.
		/// </summary>
		public static bool GetMapObjectIdOfTappedBalloon(out int id)
		{
			id = -1;
			Camera camera = Camera.main;
			if (camera == null) {
				return false;
			}
			Vector3 screen = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
			RaycastHit hit;
			if (!Physics.Raycast(camera.ScreenPointToRay(screen), out hit) || hit.collider == null) {
				return false;
			}
			MeshBalloon balloon = hit.collider.gameObject.GetComponent<MeshBalloon>();
			if (balloon == null || balloon.mapObjectId < 0) {
				return false;
			}
			id = balloon.mapObjectId;
			return true;
		}
	}
}
