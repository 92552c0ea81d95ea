/*
 * Builds a textured quad from the loading image when the scene starts and attaches it to the
 * shared LWF camera. The quad is scaled to the camera's stage height, centred on the origin, and
 * drawn with the Splash shader.
 */
using Jalsato.Ville;
using UnityEngine;

#pragma warning disable 219

public class Splash : MonoBehaviour {
	void Start () {
		LWFCamera camera = LWFCamera.SharedInstance ();
		
		Texture2D texture = (Texture2D)Resources.Load("Splash/loading");
		Vector3[] vertices = new Vector3[4];
		Vector2[] uv = new Vector2[4];
		int[] triangles = new int[6];
		
		// 頂点定義
		float width = texture.width;
		float height = texture.height;
		
		// Matches the image height to the stage height and keeps the aspect ratio: a
		// 512-pixel-high texture on a 960 stage gives scale 1.875.
		float scale = ((float)camera.stageHeight / height);
		
		height *= scale;
		width *= scale;
		
		float left = -width / 2.0f;
		float right = width / 2.0f;
		float top = -height / 2.0f;
		float bottom = height / 2.0f;
		// Two vertices share each side, right or left, giving corners 0 and 1 on the right and 2
		// and 3 on the left for the two triangles below.
		vertices[0] = new Vector3 (right, top, 0.0f);
		vertices[1] = new Vector3 (right, bottom, 0.0f);
		vertices[2] = new Vector3 (left, top, 0.0f);
		vertices[3] = new Vector3 (left, bottom, 0.0f);
		
		// s and l work out to 1/(2w) and 1 - 1/(2w) for the scaled width w, so the UVs sit half a
		// scaled pixel inside each edge: w = 100 gives 0.005 and 0.995, and the height terms
		// follow the same rule.
		float u = 2 * width;
		float s = 1f / u;
		float l = s + (width * 2f - 2) / u;
		float v = 2 * height;
		float t = 1f / v;
		float b = t + (height * 2f - 2) / v;
		
		// UV座標定義
		uv [0] = new Vector2 (l, t);
		uv [1] = new Vector2 (l, b);
		uv [2] = new Vector2 (s, t);
		uv [3] = new Vector2 (s, b);
		
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 2;
		triangles[3] = 2;
		triangles[4] = 1;
		triangles[5] = 3;
		
		Mesh mesh = new Mesh ();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateBounds ();
		
		MeshFilter filter = gameObject.AddComponent<MeshFilter> ();
		filter.sharedMesh = mesh;
		Material material = new Material (Shader.Find ("Splash"));
		material.mainTexture = texture;
		material.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		
		MeshRenderer renderer = gameObject.AddComponent<MeshRenderer> ();
		renderer.sharedMaterial = material;
		
		renderer.castShadows = false;
		renderer.receiveShadows = false;
		
		Transform transform = gameObject.transform;
		transform.parent = camera.transform;
		// Parented to the camera at a large local z, so the quad follows the camera and sits far
		// along its forward axis.
		transform.localPosition = new Vector3(0, 0, 60000);
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}
}
