// The patch-data library's example: does the part of a game script that calls CheckUpdateManager
// and ResourceManager, and the host's part. Run it in this folder: the built-in resources are
// under Assets/Resources, and Data/ is made here.
using System;
using System.Collections.Generic;
using MyResourceTools;
using MySceneManagerTools;
using UnityEngine;

namespace PatchData
{
	public static class Program
	{
		/// <summary>
		/// ResourceManager runs its loads on LauncherSceneManager.Instance: the "Scene Manager",
		/// here with its behaviour disabled, so the player loop doesn't start the launcher.
		/// </summary>
		public static LauncherSceneManager Build()
		{
			PlayerLoop.Reset();
			LauncherSceneManager scene = new GameObject("Scene Manager").AddComponent<LauncherSceneManager>();
			scene.enabled = false;
			return scene;
		}

		public static void CheckPatchData(string serverIP, LauncherSceneManager scene, Action complete, Action<long, string, bool, bool> fail)
		{
			Action<string, float, float> progress = (string message, float count, float total) => Console.WriteLine(message + " " + count + "/" + total);
			CheckUpdateManager.CheckPatchDataUpdate(serverIP, scene.platformWindow.patchDataPath, ResourceManager.PATCHER_FILE, ResourceManager.ENCRYPT_EXTENSION, scene, complete, fail, progress, progress);
		}

		/// <summary>Arguments: the paths to load as bytes, and "--bundle NAME" for the asset bundle to load.</summary>
		public static void Main(string[] args)
		{
			List<string> paths = new List<string>(args);
			int bundle = paths.IndexOf("--bundle");
			string bundleName = bundle >= 0 && bundle + 1 < paths.Count ? paths[bundle + 1] : null;
			if (bundle >= 0)
			{
				paths.RemoveRange(bundle, Math.Min(2, paths.Count - bundle));
			}
			LauncherSceneManager scene = Build();
			CheckPatchData(Environment.GetEnvironmentVariable("PATCH_SERVER") ?? "http://127.0.0.1:8000", scene, delegate ()
			{
				Console.WriteLine("patch data loaded: " + string.Join(", ", CheckUpdateManager.GetAssetBundleData().Keys));
				foreach (string path in paths)
				{
					Console.WriteLine(path + " (blocking): " + (ResourceManager.LoadByteArray(path).GetTextUTF8() ?? "not found"));
				}
				LoadWithListener(paths, 0, scene, bundleName);
			}, delegate (long code, string message, bool isNetworkError, bool isHttpError)
			{
				Console.WriteLine("patch data failed: " + code + " " + message + (isNetworkError ? " (network error)" : "") + (isHttpError ? " (HTTP error)" : ""));
				Application.Quit();
			});
			PlayerLoop.Run();
		}

		private static void LoadWithListener(List<string> paths, int index, LauncherSceneManager scene, string bundleName)
		{
			if (index < paths.Count)
			{
				ResourceManager.LoadByteArray(paths[index], scene, delegate (ResourceManager.BundleData data)
				{
					Console.WriteLine(paths[index] + " (listener): " + (data.GetTextUTF8() ?? "not found"));
					LoadWithListener(paths, index + 1, scene, bundleName);
				});
			}
			else if (bundleName != null)
			{
				ResourceManager.LoadAssetBundle(bundleName, scene, delegate (ResourceManager.BundleData data)
				{
					UnityEngine.Object[] assets = data.GetAssetBundle();
					List<string> names = new List<string>();
					foreach (UnityEngine.Object asset in assets ?? new UnityEngine.Object[0])
					{
						names.Add(asset.name);
					}
					Console.WriteLine(bundleName + " (asset bundle): " + (assets == null ? "not found" : string.Join(", ", names)));
					ResourceManager.FreeMemory((string path) => true);
					Application.Quit();
				});
			}
			else
			{
				Application.Quit();
			}
		}
	}
}
