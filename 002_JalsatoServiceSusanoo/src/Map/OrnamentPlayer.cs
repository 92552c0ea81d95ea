/*
 * Base class for the ornament players. It keeps the owning GameObject, the field object's name and
 * size, and a list of every ornament a subclass creates. Destory hands each listed ornament to
 * FieldObject.GameObjectDestroy and then drops the list and the parent. PlayerDestory is a wrapper
 * that does nothing when the player is null.
 */
using UnityEngine;

namespace Jalsato.Service.Susanoo.Map
{
    public abstract class OrnamentPlayer
    {
        protected GameObject parent
        {
            get;
            private set;
        }
        protected string parentFieldObjectName
        {
            get;
            private set;
        }
        protected float parentFieldObjectSize
        {
            get;
            private set;
        }
        protected System.Collections.Generic.List<MeshOrnament> createOrnaments;
        public OrnamentPlayer(GameObject parent, string fieldObjectName, float parentSize)
        {
            this.parent = parent;
            parentFieldObjectName = fieldObjectName;
            parentFieldObjectSize = parentSize;
            createOrnaments = new System.Collections.Generic.List<MeshOrnament>();
        }
        public virtual void Destory()
        {
            if(createOrnaments != null) {
                foreach (MeshOrnament ornament in createOrnaments) {
                    FieldObject.GameObjectDestroy(ornament);
                }
                createOrnaments = null;
            }
            parent = null;
        }
        public static void PlayerDestory(OrnamentPlayer player)
        {
            if (player != null)
            {
                player.Destory();
            }
        }
        
        /// <summary>
        /// Destory sets the list to null, so this must run only before Destory; null entries and
        /// entries without a gameObject are skipped.
        /// </summary>
        public void DismissInvoker() {
            foreach (MeshOrnament ornament in createOrnaments) {
                if (ornament != null && ornament.gameObject != null) {
                    ornament.DismissInvoker();
                }
            }
        }
    }
}
