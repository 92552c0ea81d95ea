/*
 * Holds a camera position, defaulting to the origin, and an orthographic size, defaulting to 6.
 */
using UnityEngine;

namespace Jalsato.Ville
{
    public class CameraData
    {
        public Vector3 Position = new Vector3();
        public float OrthographicSize = 6;
    }
}
