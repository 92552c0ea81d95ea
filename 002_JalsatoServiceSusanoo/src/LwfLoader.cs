/*
 * Creates a new GameObject for one LWF animation, optionally attaches it under an existing named
 * object, picks the renderer type and hands the asset path, the callback and the shared LWF camera
 * to the component's Init.
 */
using System;
using UnityEngine;
using LWF;

/// <summary>
/// LWFファイルエンタリーを読み込むクラス.
/// </summary>
public class LwfLoader
{
    /// <summary>
    /// LWFファイルを読み込む.
    /// </summary>
    /// <param name="linkage">リンケージ名.</param>
    /// <param name="name">ゲームオブジェクト名.</param>
    /// <param name="callback">読み込み完了後処理.</param>
    /// <param name="parentName">親ゲームオブジェクト名.</param>
    /// <param name="useCombinedMeshRenderer">読み込みタイプ.</param>
    public static void Load(string linkage,
                            string name,
                            Action<LWF.LWF> callback,
                            string parentName = null,
                            bool useCombinedMeshRenderer = false)
    {
        // When linkage and name differ, the object name records both, so name "ok" with linkage
        // "btn" becomes "ok(btn)".
        if (linkage != name)
        {
            name = name + "(" + linkage + ")";
        }
        GameObject parent = new GameObject(name);
        // If parentName is given but no object has that name, the new object stays at the scene
        // root without an error.
        if (parentName != null)
        {
            GameObject existObj = GameObject.Find(parentName);
            if (existObj != null)
            {
                parent.transform.parent = existObj.transform;
            }
        }
        LWFTypeScriptCompatibleObject obj = parent.AddComponent<LWFTypeScriptCompatibleObject>();

        if (useCombinedMeshRenderer)
        {
            obj.UseCombinedMeshRenderer();
        }
        else
        {
            obj.UseDrawMeshRenderer();
        }

        obj.Init("Susanoo/ui/" + linkage,
                 callback,
                 0f,
                 1f,
                 0,
                 LWFCamera.SharedInstance().gameObject.camera);
    }
}
