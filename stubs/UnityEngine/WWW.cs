// Stand-in for the Unity engine: WWW, a real HTTP GET of its URL run in the background, which a
// coroutine can yield on until it is done; Caching; and AssetBundle, whose scene loads through the
// host's scene builders by name (Application.LoadLevelAsync), the bundle itself holding the bytes.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IPending
	{
		static readonly HttpClient client = new HttpClient();

		byte[] data = new byte[0];
		string failure;
		volatile bool done;

		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			Task.Run(Fetch);
		}

		async Task Fetch()
		{
			try
			{
				using (HttpResponseMessage response = await client.GetAsync(url))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					if (response.IsSuccessStatusCode)
						data = body;
					else
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? failure : null; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
	}

	public static class Caching
	{
		// Nothing is cached here.
		public static bool CleanCache() { return true; }
	}

	public class AssetBundle : Object
	{
		// Empty data makes no bundle, as Unity gives none for data it cannot read.
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundle bundle = binary != null && binary.Length > 0 ? new AssetBundle() : null;
			if (bundle == null)
				Debug.LogError("Can't load AssetBundle from memory: no data");
			return new AssetBundleCreateRequest { assetBundle = bundle, done = true };
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
}
