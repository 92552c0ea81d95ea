using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Downloads images (profile pictures, banners) one at a time, each under the key of the LWF
	/// image slot it is for ("linkage:id"). totalDownloads counts finished requests, failed ones
	/// included, so callers can wait for the number they asked for.
	/// </summary>
	public class ImgDownloader : MonoBehaviour
	{
		private class Request
		{
			public string key;
			public string url;
			public bool useCache;
		}

		private static ImgDownloader instance;

		public int totalDownloads;

		private Queue<Request> queue = new Queue<Request>();
		private Dictionary<string, byte[]> imagesByUrl = new Dictionary<string, byte[]>();
		private Dictionary<string, byte[]> imagesByKey = new Dictionary<string, byte[]>();
		private bool downloading;

		public static ImgDownloader SharedInstance()
		{
			if (instance == null) {
				instance = new GameObject("ImgDownloader").AddComponent<ImgDownloader>();
			}
			return instance;
		}

		/// <summary>
		/// With useCache, an image already fetched from the same url is reused without a download.
		/// </summary>
		public void DownloadImage(string key, string url, bool useCache = true)
		{
			queue.Enqueue(new Request { key = key, url = url, useCache = useCache });
			if (!downloading) {
				StartCoroutine(download());
			}
		}

		/// <summary>
		/// Drops the requests not yet started and the images held for the LWF slots.
		/// </summary>
		public void ClearQueue()
		{
			queue.Clear();
			imagesByKey.Clear();
		}

		private IEnumerator download()
		{
			downloading = true;
			while (queue.Count > 0) {
				Request request = queue.Dequeue();
				byte[] image;
				if (!(request.useCache && imagesByUrl.TryGetValue(request.url, out image))) {
					WWW www = new WWW(request.url);
					yield return www;
					image = string.IsNullOrEmpty(www.error) ? www.bytes : null;
					www.Dispose();
					if (image == null) {
						ErrorEngine.LogWarning("[ImgDownloader] failed: " + request.url);
					} else {
						imagesByUrl[request.url] = image;
					}
				}
				if (image != null) {
					imagesByKey[request.key] = image;
				}
				totalDownloads++;
			}
			downloading = false;
		}
	}
}
