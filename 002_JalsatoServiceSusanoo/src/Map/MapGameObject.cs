/*
 * Wraps one UI-style LWF effect placed on the map. The constructor resolves its two mesh source
 * triples from MapEngine.effectMeshSourcesPathTable, Init creates the GameObject under the map
 * root and hands the info to LwfEffectForUI, and Play, Stop and Destroy forward to that component
 * once it exists.
 */
using UnityEngine;
using Jalsato.Ville;
using System.Collections.Generic;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	public class MapGameObject
	{
		private MapGameObject.Info info;
		private LwfEffectForUI lwf;

		/// <summary>
		/// Reads MapEngine.effectMeshSourcesPathTable, so MapEngine.InitCommonInfo must have run,
		/// and prefabName must be a key there with all six fields.
		/// </summary>
		public MapGameObject(uint fieldObjectId, float x, float y, string prefabName)
		{
			info = new MapGameObject.Info();
			info.fieldObjectId = fieldObjectId;
			info.gridOriginX = x;
			info.gridOriginY = y;
			string arc = MapEngine.effectMeshSourcesPathTable[prefabName][MapEngine.EffectMeshSourcesInfo.ARC].ToString();
			string texutre = MapEngine.effectMeshSourcesPathTable[prefabName][MapEngine.EffectMeshSourcesInfo.TEXTURE].ToString();
			string mesh = MapEngine.effectMeshSourcesPathTable[prefabName][MapEngine.EffectMeshSourcesInfo.MESH].ToString();

			string addArc     = MapEngine.effectMeshSourcesPathTable[prefabName][MapEngine.EffectMeshSourcesInfo.ADD_ARC].ToString();
			string addTexture = MapEngine.effectMeshSourcesPathTable[prefabName][MapEngine.EffectMeshSourcesInfo.ADD_TEXTURE].ToString();
			string addMesh    = MapEngine.effectMeshSourcesPathTable[prefabName][MapEngine.EffectMeshSourcesInfo.ADD_MESH].ToString();

			List<MeshSource> tmpMeshSource = new List<MeshSource>();
			tmpMeshSource.Add(new MeshSource(arc, texutre, mesh));
			// The base source goes first and the add_ source second.
			tmpMeshSource.Add(new MeshSource(addArc, addTexture, addMesh));
			info.source = tmpMeshSource;
		}

		/// <summary>
		/// Play, Stop and Destroy have no effect until this runs. info is passed to the component
		/// by ref.
		/// </summary>
		public void Init(MapEffectForUI.Mode mode, string gameObjectName = "MapGameObject")
		{
			var obj = new GameObject(gameObjectName);
			obj.transform.parent = MapRootObject.Instance.gameObject.transform;
			obj.transform.localRotation = Camera.main.gameObject.transform.rotation;
			lwf = obj.AddComponent<LwfEffectForUI>();
			lwf.Init(ref info);
			lwf.SetPlayMode(mode);
		}

		public void Play()
		{
			// These calls do nothing before Init or once the component is gone.
			if (lwf != null && lwf.gameObject != null)
			{
				lwf.Appear();
			}
		}

		public void Stop()
		{
			if (lwf != null && lwf.gameObject != null)
			{
				lwf.Disappear();
			}
		}

		public void Destroy()
		{
			if (lwf != null && lwf.gameObject != null)
			{
				lwf.Destroy();
			}
		}

		public struct Info
		{
			public uint fieldObjectId;
			public float gridOriginX;
			public float gridOriginY;
			public List<MeshSource> source;
		}
	}
}
