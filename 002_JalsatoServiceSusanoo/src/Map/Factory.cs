/*
 * Creates a new GameObject holding component T under a parent, placed at the parent's origin with
 * unit scale.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
	public class Factory<T> where T : MonoBehaviour
	{
		public static T Create(string name, GameObject parent)
		{
			T t;
			GameObject gameObject = new GameObject(name);
			t = gameObject.AddComponent<T>();
			gameObject.transform.parent = parent.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			// The main camera's world rotation is used as the local rotation, so a camera tagged
			// MainCamera must exist.
			gameObject.transform.localRotation = Camera.main.gameObject.transform.rotation;
			return t;
		}
	}
}
