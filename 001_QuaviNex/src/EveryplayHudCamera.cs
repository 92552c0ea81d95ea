using UnityEngine;

/// <summary>
/// Everyplayハンドリングスクリプト
/// </summary>
public class EveryplayHudCamera : MonoBehaviour {
	
	/// <summary>
	/// レンダリング前処理
	/// </summary>
	void OnPreRender() {
		// This runs each frame just before this camera renders, so the snapshot is taken at that
		// point.
		Everyplay.SnapshotRenderbuffer();
	}
}
