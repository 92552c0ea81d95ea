/*
 * Shows the shadow frame for one field object. Init stores the object name, registers the "shadow"
 * mesh source under an empty key and calls SetFreeze; once loaded, OnLoad plays the sequence
 * "_root@:" plus that name from frame 0. Appear and Disappear toggle the game object only when its
 * active state differs.
 */
using UnityEngine;
using Jalsato.Ville;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Map
{
    public class MeshShadow : MeshOrnament
    {

        #region variables

        private string fieldObjectName;
        /// <summary>
        /// Built on each read from fieldObjectName, so Init must set the name before OnLoad uses
        /// it.
        /// </summary>
        private string sequenceName
        {
            get
            {
                return "_root@:" + fieldObjectName;
            }
        }

        #endregion

        #region init frame

        public MeshShadow() : base() {}

        public void Init(string fieldObjName)
        {
            fieldObjectName = fieldObjName;

            string restName = "shadow";
            string arcPath = MapEngine.meshSourcesPathTable[restName]["arc"].ToString();
            string texPath = MapEngine.meshSourcesPathTable[restName]["texture"].ToString();
            string meshPath = MapEngine.meshSourcesPathTable[restName]["mesh"].ToString();
            meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>
            {
                {string.Empty, new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)}}
            };
            // SetFreeze is applied in Init, before the meshes have loaded.
            SetNonAnimationUpdateMode();
        }

        protected override void OnLoad()
        {
            // The base load handling runs first, then this object's sequence is started with no
            // mesh name.
            base.OnLoad();
            // Play Animation
            PlaySequence(sequenceName, 0, null);
        }

        #endregion

        #region set update mode

        public void SetNonAnimationUpdateMode()
        {
            SetFreeze();
        }

        #endregion

        #region Appear / Disappear

        public void Appear()
        {
            if(!gameObject.activeSelf)
                gameObject.SetActive(true);
        }

        public void Disappear()
        {
            if(gameObject.activeSelf)
                gameObject.SetActive(false);
        }

        #endregion
    }
}
