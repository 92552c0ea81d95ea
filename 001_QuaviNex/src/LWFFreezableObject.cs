/*
 * Adds mesh freezing to the cached LWF object. When the LWF allows freezing and the combined
 * renderer is in use, UpdateLWF reuses the last captured mesh once the LWF reports it can freeze.
 * Press or release input unfreezes first, and Destroy releases the kept mesh.
 */
using UnityEngine;
using LWF;
using LWF.Format;
using LWF.UnityRenderer;

public class LWFFreezableObject : LWFCachedObject {

    private Mesh frozenMesh = null;

    public virtual void Destroy()
    {
        if (frozenMesh != null)
        {
            GameObject.Destroy(frozenMesh);
            frozenMesh = null;
        }
    }

    public override void UpdateLWF(float tick, int pointX = int.MinValue, int pointY = int.MinValue,
                     bool press = false, bool release = false)
    {
        // Uses the normal update when there is no LWF, freezing is not allowed or the combined
        // renderer is off, because the cast below needs a CombinedMeshRenderer factory.
        if (lwf == null || !lwf.FreezeAllowed || !useCombinedMeshRenderer)
        {
            base.UpdateLWF(tick, pointX, pointY, press, release);
            return;
        }

        LWF.CombinedMeshRenderer.Factory factory = (LWF.CombinedMeshRenderer.Factory)lwf.rendererFactory;

        if (press || release)
        {
            lwf.Unfreeze();
        }

        // While frozen, the saved mesh is put back and the LWF is neither stepped nor updated.
        if (lwf.CanFreeze() && frozenMesh != null)
        {
            factory.meshFilter.sharedMesh = frozenMesh;
            return;
        }

        lwf.StepFreeze();
        base.UpdateLWF(tick, pointX, pointY, press, release);
        // Keeps this update's mesh so a later frozen frame can reuse it.
        frozenMesh = factory.meshFilter.sharedMesh;
    }
}
