/*
 * Static setup and teardown for LWF in Unity. It registers a system font renderer and
 * Resources-based data and texture loaders, loads a bitmap font from an archive, and creates
 * WebView objects. It also unloads all caches and reads Mono GC memory sizes through native calls.
 */
using UnityEngine;
using LWF;
using LWF.Format;
using LWF.Unity.Miscellaneous;
using LWF.UnityRenderer;
using SystemFont;

public class UnityLWF
{
	/// <summary>
	/// Calls the function exported by the Mono runtime library, so it works only where "mono"
	/// exports it.
	/// </summary>
	[System.Runtime.InteropServices.DllImport ("mono", EntryPoint = "mono_gc_get_used_size")]
	private static extern long mono_gc_get_used_size();

	[System.Runtime.InteropServices.DllImport ("mono", EntryPoint = "mono_gc_get_heap_size")]
	private static extern long mono_gc_get_heap_size();

	public static void InitializeLWF()
	{
        ISystemFontRenderer.SetConstructor(() => new SystemFont.Renderer());

        // Each loader logs and returns null when Resources.Load finds no asset of the expected
        // type.
        LWFObject.SetLoader(delegate (string name)
        {
            TextAsset o = Resources.Load(name) as TextAsset;
            if(o == null)
            {
                Debug.LogError(string.Format("[LWFObject] Data Resources.Load ERROR: {0}", name));
                return null;
            }
            return o.bytes;
        }, delegate(string name)
        {
            Texture2D o = Resources.Load(name) as Texture2D;
            if(o == null)
            {
                Debug.LogError(string.Format("[LWFObject] Texture Resources.Load ERROR: {0}", name));
                return null;
            }
            return o;
        });
	}

	public static void InitializeBitmapFont( string path)
	{
		path += ".arc";
		// The font loaders are set only inside this callback, once the archive is available.
		ArchiveCache.SharedInstance().Load (path, delegate(int id, Archive arc) {
			if (arc == null) {
				Debug.LogError("[InitBitmapFont] Load ERROR: " + path);
				return;
			}

			byte[] data = arc.Get("font.bytes");
			if(data == null)
			{
				Debug.LogError("[InitBitmapFont] Load Font ERROR: " + path);
				return;
			}
		
			NativeTexture.Container container;
			NativeTexture.Loader.Load(arc.Get("font_texture.gl"), isLinear: false, container: out container);

            // These loaders ignore the requested name and always return this archive's font data
            // and texture; the unloader does nothing, so the texture is not destroyed through it.
            LWFObject.SetBitmapFontLoader(delegate(string name) {
                return data;
            }, delegate(string name) {
                return container.texture2D;
            },
            delegate(Texture2D texture)
            {
            });

            // Loads the font through the loaders set just above; they ignore the name, so the
            // argument does not change what is loaded.
            BitmapFont.ResourceCache.SharedInstance().LoadData(string.Empty);
            BitmapFont.ResourceCache.SharedInstance().LoadTexture(string.Empty);

			// The archive is released only after the font data and texture have been taken from
			// it.
			ArchiveCache.SharedInstance().Unload(id);
		});
	}

	public static WebView NewWebView(string url, bool visible = true)
	{
		GameObject go = new GameObject("WebView");
		WebView webView = go.AddComponent<WebView>();
		webView.LoadURL(url);
		webView.SetVisibility(visible);

		return webView;
	}

    public static void Destroy()
    {
        ResourceCache.SharedInstance().UnloadAll();
        BitmapFont.ResourceCache.SharedInstance().UnloadAll();

        // The archive cache is cleared after both resource caches are unloaded.
        ArchiveCache.SharedInstance().Clobber();
    } 

    public static int GetGCUsedSize()
    {
        // The cast to int keeps only the low 32 bits, so sizes above int.MaxValue (about 2 GiB)
        // come out wrong.
        return (int)mono_gc_get_used_size();
    }

    public static int GetGCHeapSize()
    {
        return (int)mono_gc_get_heap_size();
    }
}
