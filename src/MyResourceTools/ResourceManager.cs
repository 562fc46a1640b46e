/*
 * Loads resource data by path and gives it to callers either as decoded bytes or as a Unity
 * AssetBundle. It tries three sources in order: an in-memory dictionary from CheckUpdateManager,
 * an encrypted file under the data path, and then a TextAsset in Resources. Asynchronous requests
 * go through LoadBundle, which keeps one BundleLoader per path in a shared static ManifestData, so
 * requests for a path already loading join that load. An asset bundle first waits for the
 * dependency manifest and then for its direct dependencies. Reading and decoding run on a worker
 * thread, while results are applied and listeners are called from a main-thread coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using MyEncryptTools;
using MyFileTools;
using MySceneManagerTools;
using UnityEngine;

namespace MyResourceTools
{
	public class ResourceManager
	{
		public const string ASSET_RESOURCE_PATH = "Assets/Resources";

		public const string ROOT_DATA_PATH = "Data";

		public const string ROOT_BUILD_PATH = "patch_data";

		public const string ICON_FILE = "icon";

		public const string VERSION_FILE = "setting";

		public const string PATCHER_FILE = "chibi_planet";

		/// <summary>
		/// Path passed to LoadByteArray to fetch the bundle that holds the AssetBundleManifest used
		/// for dependency lookups.
		/// </summary>
		public const string MANIFEST_FILE = "patch_data";

		public const string CLIENT_DIRECTORY = "game_client";

		/// <summary>
		/// Name of the AssetBundleManifest asset inside the bundle loaded from MANIFEST_FILE.
		/// </summary>
		public const string MANIFEST_ASSET = "assetbundlemanifest";

		public const string IGNORE_EXTENSION = ".manifest";

		/// <summary>
		/// Appended by GetResourceFilePath; files in the project Resources fallback are looked up
		/// without it.
		/// </summary>
		public const string ENCRYPT_EXTENSION = ".otl";

		public const string IMAGE_EXTENSION = ".png";

		public const string VERSION_EXTENSION = ".txt";

		public const string LOG_EXTENSION = ".txt";

		/// <summary>
		/// Holds either an AssetBundle or a byte array, chosen by the constructor used. Accessors
		/// for the other form return null; for example, GetAssetBundle on byte data gives null
		/// rather than throwing.
		/// </summary>
		public struct BundleData
		{
			private readonly bool isAssetBundle;
			private readonly AssetBundle assetbundle;
			private readonly byte[] bytearray;

			public BundleData(AssetBundle assetbundle)
			{
				this.isAssetBundle = true;
				this.assetbundle = assetbundle;
				this.bytearray = null;
			}

			public BundleData(byte[] bytearray)
			{
				this.isAssetBundle = false;
				this.assetbundle = null;
				this.bytearray = bytearray;
			}

			public bool CheckAssetBundle()
			{
				return this.isAssetBundle;
			}

			public byte[] GetByteArray()
			{
				return this.bytearray;
			}

			public UnityEngine.Object GetAssetBundle(string name)
			{
				return (this.assetbundle == null) ? null : this.assetbundle.LoadAsset(name);
			}

			public T GetAssetBundle<T>(string name) where T : UnityEngine.Object
			{
				return (this.assetbundle == null) ? null : this.assetbundle.LoadAsset<T>(name);
			}

			public UnityEngine.Object[] GetAssetBundle()
			{
				return (this.assetbundle == null) ? null : this.assetbundle.LoadAllAssets();
			}

			public T[] GetAssetBundle<T>() where T : UnityEngine.Object
			{
				return (this.assetbundle == null) ? null : this.assetbundle.LoadAllAssets<T>();
			}

			public string GetTextUTF8()
			{
				return (this.bytearray == null) ? null : Encoding.UTF8.GetString(this.bytearray);
			}

			public string GetTextASCII()
			{
				return (this.bytearray == null) ? null : Encoding.ASCII.GetString(this.bytearray);
			}

			/// <summary>
			/// Gives null only when there are no bytes; text that is not valid JSON makes
			/// JToken.Parse throw.
			/// </summary>
			public JToken GetJsonUTF8()
			{
				return (this.bytearray == null) ? null : JToken.Parse(Encoding.UTF8.GetString(this.bytearray));
			}

			public JToken GetJsonASCII()
			{
				return (this.bytearray == null) ? null : JToken.Parse(Encoding.ASCII.GetString(this.bytearray));
			}
		}

		public delegate void LoadCompleteEvent(ResourceManager.BundleData bundle);

		private delegate void LoadManifestEvent();

		/// <summary>
		/// Shared load state for every asynchronous request. It is created on the first LoadBundle
		/// call and holds the worker, the per-path loaders and the dependency manifest.
		/// </summary>
		private class ManifestData
		{
			/// <summary>
			/// True while the manifest bytes are being fetched, so later asset-bundle requests only
			/// register a retry listener instead of starting a second fetch.
			/// </summary>
			public bool loading;

			public readonly ResourceManager.LoadResourceThread thread;

			public readonly Dictionary<string, ResourceManager.BundleLoader> loaders;

			/// <summary>
			/// Stays null until the manifest asset is found; CheckManifestLoaded tests it to decide
			/// whether asset-bundle loads must wait.
			/// </summary>
			public AssetBundleManifest dependencies;

			public ManifestData()
			{
				this.loading = false;
				// The worker's completion loop runs as a coroutine on
				// LauncherSceneManager.Instance, so completions run on the main thread once per
				// frame.
				this.thread = new ResourceManager.LoadResourceThread(delegate(IEnumerator routine)
				{
					LauncherSceneManager.Instance.StartCoroutine(routine);
				});
				this.loaders = new Dictionary<string, ResourceManager.BundleLoader>();
				this.dependencies = null;
			}

			private event ResourceManager.LoadManifestEvent OnLoadManifestEvent;

			public void Add(ResourceManager.LoadManifestEvent listener)
			{
				if (listener == null)
				{
					return;
				}
				// Removing before adding keeps one listener from being registered twice, so it
				// fires once per dispatch.
				this.OnLoadManifestEvent -= listener;
				this.OnLoadManifestEvent += listener;
			}

			public void Remove(ResourceManager.LoadManifestEvent listener)
			{
				if (listener == null)
				{
					return;
				}
				this.OnLoadManifestEvent -= listener;
			}

			public void Dispatch()
			{
				if (this.OnLoadManifestEvent == null)
				{
					return;
				}
				// The event is cleared before it is invoked, so listeners are one-shot, and any
				// listener added during the call waits for the next dispatch.
				ResourceManager.LoadManifestEvent onLoadManifestEvent = this.OnLoadManifestEvent;
				this.OnLoadManifestEvent = null;
				onLoadManifestEvent();
			}
		}

		/// <summary>
		/// Load state for one path: whether a load is in flight, the resulting bundle, and the
		/// listeners waiting for it.
		/// </summary>
		private class BundleLoader
		{
			public bool loading;

			public readonly string path;

			/// <summary>
			/// Tells this loader apart from a later one for the same path. LoadResourceData
			/// compares it so a load finishing after FreeMemory has replaced the entry does not
			/// touch the new loader.
			/// </summary>
			public readonly uint uid;

			public AssetBundle assetbundle;

			public BundleLoader(string path)
			{
				this.loading = false;
				this.path = path;
				this.uid = ResourceManager.GenerateUID.Get();
				this.assetbundle = null;
			}

			private event ResourceManager.LoadCompleteEvent OnLoadCompleteEvent;

			/// <summary>
			/// Drops waiting listeners and unloads the bundle together with every asset loaded from
			/// it, then lets the loader start a new load.
			/// </summary>
			public void Clear()
			{
				if (this.OnLoadCompleteEvent != null)
				{
					this.OnLoadCompleteEvent = null;
				}
				if (this.assetbundle != null)
				{
					this.assetbundle.Unload(true);
				}
				this.assetbundle = null;
				this.loading = false;
			}

			public void Add(ResourceManager.LoadCompleteEvent listener)
			{
				if (listener == null)
				{
					return;
				}
				this.OnLoadCompleteEvent -= listener;
				this.OnLoadCompleteEvent += listener;
			}

			public void Remove(ResourceManager.LoadCompleteEvent listener)
			{
				if (listener == null)
				{
					return;
				}
				this.OnLoadCompleteEvent -= listener;
			}

			public void Dispatch(AssetBundle assetbundle)
			{
				if (this.OnLoadCompleteEvent == null)
				{
					return;
				}
				// Same one-shot pattern as ManifestData.Dispatch; listeners get the bundle wrapped
				// in a BundleData.
				ResourceManager.BundleData bundle = new ResourceManager.BundleData(assetbundle);
				ResourceManager.LoadCompleteEvent onLoadCompleteEvent = this.OnLoadCompleteEvent;
				this.OnLoadCompleteEvent = null;
				onLoadCompleteEvent(bundle);
			}

			public void Dispatch(byte[] bytearray)
			{
				if (this.OnLoadCompleteEvent == null)
				{
					return;
				}
				ResourceManager.BundleData bundle = new ResourceManager.BundleData(bytearray);
				ResourceManager.LoadCompleteEvent onLoadCompleteEvent = this.OnLoadCompleteEvent;
				this.OnLoadCompleteEvent = null;
				onLoadCompleteEvent(bundle);
			}
		}

		/// <summary>
		/// Runs work items on one background thread at a time. Extra requests queue until the
		/// running thread drains them, and each item's completion is handed to a coroutine that
		/// runs it on the main thread.
		/// </summary>
		private class LoadResourceThread
		{
			private class Method
			{
				public readonly Action process;

				public readonly Action complete;

				public Method(Action process, Action complete)
				{
					this.process = process;
					this.complete = complete;
				}
			}

			private class Loader
			{
				public System.Threading.Thread thread;

				public Loader()
				{
					this.thread = null;
				}
			}

			private bool running;

			private readonly ResourceManager.LoadResourceThread.Loader loader;

			private readonly Queue<ResourceManager.LoadResourceThread.Method> methods;

			private readonly Queue<Action> callbacks;

			/// <summary>
			/// The supplied starter begins the Update loop right away, so completions are polled
			/// from construction until Destroy.
			/// </summary>
			public LoadResourceThread(Action<IEnumerator> iteration)
			{
				this.running = true;
				this.loader = new ResourceManager.LoadResourceThread.Loader();
				this.methods = new Queue<ResourceManager.LoadResourceThread.Method>();
				this.callbacks = new Queue<Action>();
				iteration(this.Update());
			}

			/// <summary>
			/// Ends the Update loop at its next step and drops queued work and pending completions;
			/// a process already running on the worker still runs to its end.
			/// </summary>
			public void Destroy()
			{
				this.running = false;
				lock (this.methods)
				{
					this.methods.Clear();
				}
				lock (this.callbacks)
				{
					this.callbacks.Clear();
				}
			}

			public void Add(Action process, Action complete)
			{
				this.CreateThread(process, complete);
			}

			private IEnumerator Update()
			{
				while (this.running)
				{
					this.CallbackThread();
					yield return null;
				}
			}

			/// <summary>
			/// Starts a thread only when none is active; otherwise the work is queued for the
			/// active thread. The check and the enqueue share the loader lock, and Start runs after
			/// the lock is released.
			/// </summary>
			private void CreateThread(Action process, Action complete)
			{
				System.Threading.Thread thread = null;
				lock (this.loader)
				{
					if (this.loader.thread == null)
					{
						thread = (this.loader.thread = new System.Threading.Thread(delegate()
						{
							this.StartThread(process, complete);
						}));
					}
					if (thread == null)
					{
						lock (this.methods)
						{
							this.methods.Enqueue(new ResourceManager.LoadResourceThread.Method(process, complete));
						}
						return;
					}
				}
				thread.Start();
			}

			/// <summary>
			/// Runs on the worker: process runs here, while complete is queued for the main thread.
			/// The thread then takes the next queued item by calling itself, so a single thread
			/// handles a whole burst of requests.
			/// </summary>
			private void StartThread(Action process, Action complete)
			{
				if (process != null)
				{
					process();
				}
				if (complete != null)
				{
					lock (this.callbacks)
					{
						this.callbacks.Enqueue(complete);
					}
				}
				ResourceManager.LoadResourceThread.Method method = null;
				// The queue is checked and loader.thread cleared under the lock that CreateThread
				// holds while it checks loader.thread and queues, so a request is never queued just
				// as the worker exits and then left to wait.
				lock (this.loader)
				{
					lock (this.methods)
					{
						if (this.methods.Count > 0)
						{
							method = this.methods.Dequeue();
						}
					}
					if (method == null)
					{
						this.loader.thread = null;
						return;
					}
				}
				this.StartThread(method.process, method.complete);
			}

			/// <summary>
			/// The callbacks are copied and cleared under the lock and run after it is released. A
			/// callback that queues more work therefore cannot block on this lock, and anything it
			/// queues runs on a later frame.
			/// </summary>
			private void CallbackThread()
			{
				Action[] array = null;
				lock (this.callbacks)
				{
					if (this.callbacks.Count > 0)
					{
						array = this.callbacks.ToArray();
						this.callbacks.Clear();
					}
				}
				if (array != null)
				{
					for (int i = 0; i < array.Length; i++)
					{
						array[i]();
					}
				}
			}
		}

		private static class WaitForSecond
		{
			public static void Start(float seconds, MonoBehaviour iteration, Action callback)
			{
				iteration.StartCoroutine(ResourceManager.WaitForSecond.Update(seconds, callback));
			}

			/// <summary>
			/// A delay of zero or less still waits one frame, so a callback is never invoked inside
			/// the call that scheduled it.
			/// </summary>
			private static IEnumerator Update(float seconds, Action callback)
			{
				if (seconds > 0f)
				{
					yield return new WaitForSeconds(seconds);
				}
				else
				{
					yield return null;
				}
				callback();
			}
		}

		private static class GenerateUID
		{
			private static uint UID_COUNT;

			/// <summary>
			/// Returns the current count and then increments it, wrapping after uint.MaxValue: a
			/// call that returns uint.MaxValue leaves the next call returning 0.
			/// </summary>
			public static uint Get()
			{
				uint result = ResourceManager.GenerateUID.UID_COUNT;
				ResourceManager.GenerateUID.UID_COUNT = ((ResourceManager.GenerateUID.UID_COUNT >= uint.MaxValue) ? 0u : (ResourceManager.GenerateUID.UID_COUNT + 1u));
				return result;
			}
		}

		/// <summary>
		/// Null until the first asynchronous load; FreeMemory does nothing while it is null.
		/// </summary>
		private static ResourceManager.ManifestData manifest = null;

		private static ResourceManager.LoadCompleteEvent OnLoadCompleteEvent;

		/// <summary>
		/// Keys are collected first because removing entries while enumerating a Dictionary's keys
		/// throws. Clear unloads each matching bundle and drops its listeners. A load still in
		/// flight for a removed path later fails the lookup in LoadResourceData and only clears its
		/// loader.
		/// </summary>
		public static void FreeMemory(Predicate<string> predicate)
		{
			if (ResourceManager.manifest == null || predicate == null)
			{
				return;
			}
			Queue<string> queue = new Queue<string>();
			foreach (string current in ResourceManager.manifest.loaders.Keys)
			{
				if (predicate(current))
				{
					queue.Enqueue(current);
				}
			}
			while (queue.Count > 0)
			{
				string key = queue.Dequeue();
				ResourceManager.BundleLoader bundleLoader = ResourceManager.manifest.loaders[key];
				ResourceManager.manifest.loaders.Remove(key);
				bundleLoader.Clear();
			}
			queue.Clear();
		}

		/// <summary>
		/// Runs entirely on the calling thread and bypasses the loader cache; a path found in no
		/// source gives a BundleData with null bytes.
		/// </summary>
		public static ResourceManager.BundleData LoadByteArray(string path)
		{
			return new ResourceManager.BundleData(ResourceManager.LoadResourceData(path));
		}

		public static void LoadByteArray(string path, MonoBehaviour iterator, ResourceManager.LoadCompleteEvent listener)
		{
			ResourceManager.LoadBundle(false, path, iterator, listener);
		}

		public static void LoadAssetBundle(string path, MonoBehaviour iterator, ResourceManager.LoadCompleteEvent listener)
		{
			ResourceManager.LoadBundle(true, path, iterator, listener);
		}

		/// <summary>
		/// A cached bundle is delivered one frame later. A path already loading only gains the
		/// listener. Otherwise the loader is marked loading and the manifest and dependency chain
		/// starts.
		/// </summary>
		private static void LoadBundle(bool isAssetBundle, string path, MonoBehaviour iterator, ResourceManager.LoadCompleteEvent listener)
		{
			if (ResourceManager.manifest == null)
			{
				ResourceManager.manifest = new ResourceManager.ManifestData();
			}
			ResourceManager.BundleLoader bundleLoader = null;
			if (!ResourceManager.manifest.loaders.TryGetValue(path, out bundleLoader))
			{
				bundleLoader = new ResourceManager.BundleLoader(path);
				ResourceManager.manifest.loaders[path] = bundleLoader;
			}
			if (bundleLoader.assetbundle == null)
			{
				bundleLoader.Add(listener);
				if (bundleLoader.loading)
				{
					return;
				}
				bundleLoader.loading = true;
				// Byte-array loaders are removed once they dispatch, so each byte request reads
				// the source again; only asset bundles that load successfully stay cached.
				ResourceManager.CheckManifestLoaded(isAssetBundle, bundleLoader, iterator);
			}
			else
			{
				ResourceManager.WaitForSecond.Start(0f, iterator, delegate
				{
					listener(new ResourceManager.BundleData(bundleLoader.assetbundle));
				});
			}
		}

		/// <summary>
		/// Byte requests go straight to reading. An asset-bundle request with no manifest yet
		/// registers itself to run again after the manifest dispatch, and the first such request
		/// also starts the manifest fetch.
		/// </summary>
		private static void CheckManifestLoaded(bool isAssetBundle, ResourceManager.BundleLoader loader, MonoBehaviour iterator)
		{
			if (isAssetBundle)
			{
				if (ResourceManager.manifest.dependencies == null)
				{
					ResourceManager.manifest.Add(delegate
					{
						ResourceManager.CheckManifestLoaded(isAssetBundle, loader, iterator);
					});
					if (ResourceManager.manifest.loading)
					{
						return;
					}
					ResourceManager.manifest.loading = true;
					// The manifest is fetched through the byte-array path and then turned into an
					// AssetBundle in memory. A failed step leaves dependencies null, but loading
					// is still reset and waiting requests are re-run.
					ResourceManager.LoadByteArray(ResourceManager.MANIFEST_FILE, iterator, delegate(ResourceManager.BundleData bundle)
					{
						byte[] byteArray = bundle.GetByteArray();
						AssetBundle assetBundle = (byteArray == null) ? null : AssetBundle.LoadFromMemory(byteArray);
						ResourceManager.manifest.dependencies = ((assetBundle == null) ? null : assetBundle.LoadAsset<AssetBundleManifest>(ResourceManager.MANIFEST_ASSET));
						ResourceManager.manifest.loading = false;
						ResourceManager.manifest.Dispatch();
					});
				}
				else
				{
					ResourceManager.CheckDependencyLoaded(isAssetBundle, loader, iterator);
				}
			}
			else
			{
				ResourceManager.LoadResourceData(isAssetBundle, loader, iterator);
			}
		}

		/// <summary>
		/// Each direct dependency goes through LoadAssetBundle, and so through the same manifest
		/// and dependency steps. The captured counter starts this bundle's own read once every
		/// dependency has reported. For example, with three dependencies the callbacks raise loaded
		/// to 1, 2 and 3, and the read starts at 3. A dependency that fails still reports, with a
		/// null bundle, so it counts too.
		/// </summary>
		private static void CheckDependencyLoaded(bool isAssetBundle, ResourceManager.BundleLoader loader, MonoBehaviour iterator)
		{
			string[] directDependencies = ResourceManager.manifest.dependencies.GetDirectDependencies(loader.path);
			int loaded = 0;
			int total = (directDependencies == null) ? 0 : directDependencies.Length;
			if (total > 0)
			{
				for (int i = 0; i < total; i++)
				{
					ResourceManager.LoadAssetBundle(directDependencies[i], iterator, delegate(ResourceManager.BundleData bundle)
					{
						if (++loaded == total)
						{
							ResourceManager.LoadResourceData(isAssetBundle, loader, iterator);
						}
					});
				}
				return;
			}
			ResourceManager.LoadResourceData(isAssetBundle, loader, iterator);
		}

		/// <summary>
		/// The memory and file sources are read on the worker. The Resources fallback, bundle
		/// creation and dispatch run in the completion on the main thread, where Resources.Load and
		/// AssetBundle.LoadFromMemory may be called.
		/// </summary>
		private static void LoadResourceData(bool isAssetBundle, ResourceManager.BundleLoader loader, MonoBehaviour iterator)
		{
			byte[] bytearray = null;
			string loadFromMemoryPath = ResourceManager.GetResourceMemoryPath(loader.path);
			string loadFromFilePath = ResourceManager.GetResourceFilePath(loader.path);
			string loadFromProjectPath = ResourceManager.GetResourceProjectPath(loader.path);
			// The dictionary is fetched here on the calling thread, before the work is queued, and
			// the worker reads only that captured reference.
			Dictionary<string, byte[]> assetbundle = CheckUpdateManager.GetAssetBundleData();
			Action onLoadResourceDataProcess = delegate
			{
				if (assetbundle != null)
				{
					bytearray = ResourceManager.LoadResourceFromMemory(loadFromMemoryPath, assetbundle);
				}
				if (bytearray == null)
				{
					bytearray = ResourceManager.LoadResourceFromFile(loadFromFilePath);
				}
			};
			Action onLoadResourceDataComplete = delegate
			{
				if (bytearray == null)
				{
					bytearray = ResourceManager.LoadResourceFromProject(loadFromProjectPath);
				}
				ResourceManager.BundleLoader bundleLoader = null;
				// If the entry is gone or belongs to a newer loader, the result is dropped and
				// this loader is only cleared.
				if (ResourceManager.manifest.loaders.TryGetValue(loader.path, out bundleLoader) && loader.uid == bundleLoader.uid)
				{
					if (isAssetBundle)
					{
						loader.assetbundle = ((bytearray == null) ? null : AssetBundle.LoadFromMemory(bytearray));
						loader.loading = false;
						// A failed bundle is removed from the cache before dispatch, so listeners
						// get a null bundle and the next request for the path starts a fresh load.
						if (loader.assetbundle == null)
						{
							ResourceManager.manifest.loaders.Remove(loader.path);
							loader.Dispatch(loader.assetbundle);
							loader.Clear();
						}
						else
						{
							loader.Dispatch(loader.assetbundle);
						}
					}
					else
					{
						loader.loading = false;
						ResourceManager.manifest.loaders.Remove(loader.path);
						loader.Dispatch(bytearray);
						loader.Clear();
					}
				}
				else
				{
					loader.Clear();
				}
			};
			// Queuing waits one frame, so work is never added to the thread inside the call that
			// requested it.
			ResourceManager.WaitForSecond.Start(0f, iterator, delegate
			{
				ResourceManager.manifest.thread.Add(onLoadResourceDataProcess, onLoadResourceDataComplete);
			});
		}

		/// <summary>
		/// Same source order as the asynchronous version, but every read, including Resources.Load,
		/// runs on the caller's thread.
		/// </summary>
		private static byte[] LoadResourceData(string path)
		{
			byte[] array = null;
			string loadFromMemoryPath = ResourceManager.GetResourceMemoryPath(path);
			string loadFromFilePath = ResourceManager.GetResourceFilePath(path);
			string loadFromProjectPath = ResourceManager.GetResourceProjectPath(path);
			Dictionary<string, byte[]> assetbundle = CheckUpdateManager.GetAssetBundleData();
			if (assetbundle != null)
			{
				array = ResourceManager.LoadResourceFromMemory(loadFromMemoryPath, assetbundle);
			}
			if (array == null)
			{
				array = ResourceManager.LoadResourceFromFile(loadFromFilePath);
			}
			if (array == null)
			{
				array = ResourceManager.LoadResourceFromProject(loadFromProjectPath);
			}
			return array;
		}

		/// <summary>
		/// Keys are the plain path, as GetResourceMemoryPath returns it unchanged; stored bytes are
		/// only decoded, never unpacked first.
		/// </summary>
		private static byte[] LoadResourceFromMemory(string path, Dictionary<string, byte[]> assetbundle)
		{
			byte[] result = null;
			byte[] data = null;
			if (assetbundle.TryGetValue(path, out data))
			{
				result = EncryptManager.Decode(data);
			}
			return result;
		}

		/// <summary>
		/// Reads the whole file and then unpacks and decodes it. A missing or empty file gives
		/// null, so the caller falls through to the next source.
		/// </summary>
		private static byte[] LoadResourceFromFile(string path)
		{
			byte[] result = null;
			byte[] data = null;
			if (File.Exists(path))
			{
				using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
				{
					if (fileStream.Length > 0L)
					{
						data = new byte[fileStream.Length];
						fileStream.Read(data, 0, data.Length);
					}
					fileStream.Close();
				}
			}
			if (data != null)
			{
				result = EncryptManager.Decode(CheckUpdateManager.UnpackAssetBundleData(data));
			}
			return result;
		}

		private static byte[] LoadResourceFromProject(string path)
		{
			byte[] result = null;
			byte[] data = null;
			// Resources.Load takes a path relative to a Resources folder without an extension, and
			// returns null when no TextAsset exists there.
			TextAsset textAsset = Resources.Load<TextAsset>(path);
			if (textAsset != null)
			{
				data = textAsset.bytes;
			}
			if (data != null)
			{
				result = EncryptManager.Decode(CheckUpdateManager.UnpackAssetBundleData(data));
			}
			return result;
		}

		private static string GetResourceMemoryPath(string path)
		{
			return path;
		}

		private static string GetResourceFilePath(string path)
		{
			// For example, "ui/main" becomes DATA_PATH + "/patch_data/ui/main.otl"; the folder
			// name is the same value as ROOT_BUILD_PATH.
			return DirectoryConstant.DATA_PATH + "/patch_data/" + path + ResourceManager.ENCRYPT_EXTENSION;
		}

		private static string GetResourceProjectPath(string path)
		{
			// For example, "ui/main" becomes "Data/patch_data/ui/main", with no extension, as
			// Resources.Load expects.
			return "Data/patch_data/" + path;
		}
	}
}
