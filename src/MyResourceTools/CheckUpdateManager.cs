/*
 * Checks for and fetches game updates from a web server using Unity coroutines: an app version
 * document parsed as JSON, a packed game client unpacked into the client directory, and a set of
 * patch files kept under DATA_PATH/patch_data. Every request goes through LoadContentFromWeb,
 * which runs a UnityWebRequest on the caller's MonoBehaviour and reports back through one
 * success/error callback, so results arrive on later frames. For patch data, a decoded manifest of
 * key/timestamp pairs drives the flow: stale local files are deleted, and local files whose
 * leading 8-byte timestamp matches are read in place. The rest are downloaded, and the collected
 * dictionary becomes the static assetbundle only if every download succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MyEncryptTools;
using MyFileTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace MyResourceTools {
	public class CheckUpdateManager {
		/// <summary>
		/// Parts of a request address, joined by GetURL with '/' between ip, path and file and the
		/// extension appended directly.
		/// </summary>
		private struct RequestURL {
			public readonly string ip;

			public readonly string path;

			public readonly string file;

			public readonly string extension;

			public RequestURL(string ip, string path, string file, string extension) {
				this.ip = ip;
				this.path = path;
				this.file = file;
				this.extension = extension;
			}

			/// <summary>
			/// Example: ("host", "p", "f", ".ext") gives "host/p/f.ext"; the extension must carry
			/// its own leading dot if one is wanted.
			/// </summary>
			public string GetURL() {
				return ip + "/" + path + "/" + file + extension;
			}
		}

		private struct RequestSuccess {
			public readonly byte[] bytes;

			public RequestSuccess(byte[] bytes) {
				this.bytes = bytes;
			}
		}

		/// <summary>
		/// Failure details copied from the finished UnityWebRequest; on success LoadContentFromWeb
		/// fills it with code -1, a null message and both flags false.
		/// </summary>
		private struct RequestError {
			public readonly long code;

			public readonly string message;

			public readonly bool isNetworkError;

			public readonly bool isHttpError;

			public RequestError(long code, string message, bool isNetworkError, bool isHttpError) {
				this.code = code;
				this.message = message;
				this.isNetworkError = isNetworkError;
				this.isHttpError = isHttpError;
			}
		}

		/// <summary>
		/// One manifest entry: key is the file path relative to patch_data without the extension,
		/// and timestamp is compared with the first 8 bytes of the stored file.
		/// </summary>
		private struct ResourceData {
			public readonly string key;

			public readonly long timestamp;

			public ResourceData(string key, long timestamp) {
				this.key = key;
				this.timestamp = timestamp;
			}
		}

		/// <summary>
		/// Shared progress of the patch download pass: count is the index of the last download
		/// started (-1 before any), loaded counts finished requests and success counts files
		/// written.
		/// </summary>
		private class StackLoadingData {
			public int count;

			public int loaded;

			public int success;

			public StackLoadingData() {
				Reset(-1, 0, 0);
			}

			public void Reset(int count, int loaded, int success) {
				this.count = count;
				this.loaded = loaded;
				this.success = success;
			}
		}

		/// <summary>
		/// Runs a callback later on the given MonoBehaviour; a zero or negative delay waits exactly
		/// one frame instead of none.
		/// </summary>
		private static class WaitForSecond {
			public static void Start(float seconds, MonoBehaviour iteration, Action callback) {
				iteration.StartCoroutine(Update(seconds, callback));
			}

			private static IEnumerator Update(float seconds, Action callback) {
				if (seconds > 0f) {
					yield return new WaitForSeconds(seconds);
				} else {
					yield return null;
				}
				callback();
			}
		}

		/// <summary>
		/// Upper bound on how many manifest entries are scheduled in the first burst of the local
		/// check pass.
		/// </summary>
		private const int CHECK_BUNDLE_LIMIT = 150;

		/// <summary>
		/// Upper bound on patch downloads running at once; the launch loop starts indices 0 to 14.
		/// </summary>
		private const int LOAD_PATCH_DATA_LIMIT = 15;

		private const string CHECK_UPDATE_APP_GAME_TEXT = "กำลังตรวจสอบ เวอร์ชันตัวเกม";

		private const string CHECK_UPDATE_PATCH_DATA_TEXT = "กำลังตรวจสอบ เวอร์ชันแพตช์";

		private const string INSTALL_GAME_CLIENT_TEXT = "กำลังติดตั้ง ตัวเกมล่าสุด";

		private const string DOWNLOAD_GAME_CLIENT_TEXT = "กำลังดาวน์โหลด ตัวเกมล่าสุด";

		private const string DOWNLOAD_PATCH_DATA_TEXT = "กำลังดาวน์โหลด แพตช์ล่าสุด";

		/// <summary>
		/// Set only by LoadPatchDataComplete, so it stays null until a patch pass fully succeeds.
		/// </summary>
		private static Dictionary<string, byte[]> assetbundle = null;

		/// <summary>
		/// Reports progress 0 of 1, fetches the app document, and on success reports 1 of 1 before
		/// parsing the bytes as UTF-8 JSON.
		/// </summary>
		public static void CheckAppGameUpdate(string serverIP, string appGamePath, string appGameName, string appGameExtension, MonoBehaviour iterator, Action<JToken> onLoadAppGameComplete, Action<long, string, bool, bool> onLoadAppGameFail, Action<string, float, float> onLoadAppGameProgress) {
			if (onLoadAppGameProgress != null) {
				onLoadAppGameProgress(CHECK_UPDATE_APP_GAME_TEXT, 0f, 1f);
			}
			LoadContentFromWeb(new RequestURL(serverIP, appGamePath, appGameName, appGameExtension).GetURL(), iterator, delegate(string loadRequestURL, bool isLoadSuccess, RequestSuccess loadSuccessData, RequestError loadErrorData) {
				if (isLoadSuccess) {
					if (onLoadAppGameProgress != null) {
						onLoadAppGameProgress(CHECK_UPDATE_APP_GAME_TEXT, 1f, 1f);
					}
					string json = Encoding.UTF8.GetString(loadSuccessData.bytes);
					JToken jsonAppGame = null;
					try {
						jsonAppGame = ((json != null) ? JToken.Parse(json) : null);
					} catch (JsonReaderException) {
					}
					// Malformed JSON is reported as a failure with code 0, a null message and both
					// error flags true, which lets callers tell it apart from a real HTTP or
					// network error.
					if (jsonAppGame == null) {
						LoadAppGameFail(0L, null, true, true, onLoadAppGameFail);
					} else {
						LoadAppGameComplete(jsonAppGame, onLoadAppGameComplete);
					}
				} else {
					LoadAppGameFail(loadErrorData.code, loadErrorData.message, loadErrorData.isNetworkError, loadErrorData.isHttpError, onLoadAppGameFail);
				}
			}, null);
		}

		private static void LoadAppGameComplete(JToken jsonAppGame, Action<JToken> onLoadAppGameComplete) {
			if (onLoadAppGameComplete != null) {
				onLoadAppGameComplete(jsonAppGame);
			}
		}

		private static void LoadAppGameFail(long code, string message, bool isNetworkError, bool isHttpError, Action<long, string, bool, bool> onLoadAppGameFail) {
			if (onLoadAppGameFail != null) {
				onLoadAppGameFail(code, message, isNetworkError, isHttpError);
			}
		}

		/// <summary>
		/// Downloads the packed client from a full URL with per-frame download progress, then
		/// installs it into DATA_PATH/CLIENT_DIRECTORY.
		/// </summary>
		public static void CheckGameClientUpdate(string gameClientURL, MonoBehaviour iterator, Predicate<string> onUselessFileFilter, Action onLoadGameClientComplete, Action<long, string, bool, bool> onLoadGameClientFail, Action<string, float, float> onLoadGameClientProgress, Action<string, float, float> onReloadGameClientFromWebProgress) {
			if (onLoadGameClientProgress != null) {
				onLoadGameClientProgress(INSTALL_GAME_CLIENT_TEXT, 0f, 1f);
			}
			LoadContentFromWeb(gameClientURL, iterator, delegate(string loadRequestURL, bool isLoadSuccess, RequestSuccess loadSuccessData, RequestError loadErrorData) {
				if (isLoadSuccess) {
					// Before unpacking, every file in the client tree for which
					// onUselessFileFilter returns true is deleted; if the directory is missing it
					// is created instead.
					string clientPath = Path.Combine(DirectoryConstant.DATA_PATH, ResourceManager.CLIENT_DIRECTORY);
					if (Directory.Exists(clientPath)) {
						string[] files = Directory.GetFiles(clientPath, "*", SearchOption.AllDirectories);
						foreach (string path in files) {
							if (onUselessFileFilter(path)) {
								File.Delete(path);
							}
						}
					} else {
						Directory.CreateDirectory(clientPath);
					}
					Action<int, int> onProgress = delegate(int count, int total) {
						if (onLoadGameClientProgress != null) {
							onLoadGameClientProgress(INSTALL_GAME_CLIENT_TEXT, count, total);
						}
					};
					Action<byte[]> onComplete = delegate {
						if (onLoadGameClientProgress != null) {
							onLoadGameClientProgress(INSTALL_GAME_CLIENT_TEXT, 1f, 1f);
						}
						LoadGameClientComplete(onLoadGameClientComplete);
					};
					// Unpacking runs as its own coroutine, so completion is reported only through
					// onComplete, which sends progress 1 of 1 and then the complete callback.
					iterator.StartCoroutine(FileManager.Unpacking(iterator, clientPath, loadSuccessData.bytes, onComplete, onProgress));
				} else {
					LoadGameClientFail(loadErrorData.code, loadErrorData.message, loadErrorData.isNetworkError, loadErrorData.isHttpError, onLoadGameClientFail);
				}
			}, delegate(float download, float upload) {
				if (onReloadGameClientFromWebProgress != null) {
					onReloadGameClientFromWebProgress(DOWNLOAD_GAME_CLIENT_TEXT, download, 1f);
				}
			});
		}

		private static void LoadGameClientComplete(Action onLoadGameClientComplete) {
			if (onLoadGameClientComplete != null) {
				onLoadGameClientComplete();
			}
		}

		private static void LoadGameClientFail(long code, string message, bool isNetworkError, bool isHttpError, Action<long, string, bool, bool> onLoadGameClientFail) {
			if (onLoadGameClientFail != null) {
				onLoadGameClientFail(code, message, isNetworkError, isHttpError);
			}
		}

		/// <summary>
		/// Fetches the patch manifest, decodes it with EncryptManager.Decode, and parses it into
		/// entries; a truncated manifest makes BitConverter or Encoding throw an ArgumentException
		/// subtype, which is reported as a failure with code 0.
		/// </summary>
		public static void CheckPatchDataUpdate(string serverIP, string patchDataPath, string patchDataName, string patchDataExtension, MonoBehaviour iterator, Action onLoadPatchDataComplete, Action<long, string, bool, bool> onLoadPatchDataFail, Action<string, float, float> onLoadPatchDataProgress, Action<string, float, float> onReloadPatchDataFromWebProgress) {
			if (onLoadPatchDataProgress != null) {
				onLoadPatchDataProgress(CHECK_UPDATE_PATCH_DATA_TEXT, 0f, 1f);
			}
			LoadContentFromWeb(new RequestURL(serverIP, patchDataPath, patchDataName, patchDataExtension).GetURL(), iterator, delegate(string loadRequestURL, bool isLoadSuccess, RequestSuccess loadSuccessData, RequestError loadErrorData) {
				if (isLoadSuccess) {
					byte[] decoded = EncryptManager.Decode(loadSuccessData.bytes);
					ResourceData[] patcher;
					try {
						patcher = GetEncryptPatcher(decoded);
					} catch (ArgumentException) {
						LoadPatchDataFail(null, 0L, null, true, true, onLoadPatchDataFail);
						return;
					}
					// Old files are removed before the check pass, so only files named in the new
					// manifest remain on disk.
					DeleteResourceUseless(patcher);
					Dictionary<string, byte[]> bundles = new Dictionary<string, byte[]>();
					List<ResourceData> loaders = new List<ResourceData>();
					// Each entry is checked on its own frame through startQueue; when an entry's
					// check finishes, it starts the next unstarted index, so the burst size stays
					// constant until the indices run out.
					if (patcher.Length > 0) {
						int current = 0;
						int complete = 0;
						int total = patcher.Length;
						Action<ResourceData>[] queues = new Action<ResourceData>[total];
						Action<int> startQueue = null;
						for (int i = 0; i < queues.Length; i++) {
							// All queue slots hold the same logic; the slot index only picks which
							// manifest entry is passed in.
							queues[i] = delegate(ResourceData resource) {
								CheckAssetBundleUpdate(resource, bundles, loaders);
								// The captured complete counter decides the end: the check that
								// brings it to total hands the list of entries needing download to
								// ReloadPatchDataFromWeb.
								if (++complete < total) {
									if (onLoadPatchDataProgress != null) {
										onLoadPatchDataProgress(CHECK_UPDATE_PATCH_DATA_TEXT, complete, total);
									}
									if (current >= total) {
										return;
									}
									startQueue(current++);
								} else {
									if (onLoadPatchDataProgress != null) {
										onLoadPatchDataProgress(CHECK_UPDATE_PATCH_DATA_TEXT, 1f, 1f);
									}
									ResourceData[] pendingLoaders = ((loaders.Count <= 0) ? new ResourceData[0] : loaders.ToArray());
									loaders.Clear();
									ReloadPatchDataFromWeb(serverIP, patchDataPath, bundles, pendingLoaders, iterator, onLoadPatchDataComplete, onLoadPatchDataFail, onLoadPatchDataProgress, onReloadPatchDataFromWebProgress);
								}
							};
						}
						// Deferring each check by one frame keeps many file reads from running
						// inside a single frame.
						startQueue = delegate(int index) {
							WaitForSecond.Start(0f, iterator, delegate {
								queues[index](patcher[index]);
							});
						};
						// Starts up to 150 checks; with 40 entries it returns after starting all
						// 40, and with 200 it starts 150 and the rest are chained from
						// completions.
						while (current < CHECK_BUNDLE_LIMIT) {
							if (onLoadPatchDataProgress != null) {
								onLoadPatchDataProgress(CHECK_UPDATE_PATCH_DATA_TEXT, complete, total);
							}
							if (current >= total) {
								return;
							}
							startQueue(current++);
						}
					} else {
						// An empty manifest skips the check pass and goes straight to the download
						// step with no entries, which completes at once.
						if (onLoadPatchDataProgress != null) {
							onLoadPatchDataProgress(CHECK_UPDATE_PATCH_DATA_TEXT, 1f, 1f);
						}
						ResourceData[] pendingLoaders = ((loaders.Count <= 0) ? new ResourceData[0] : loaders.ToArray());
						loaders.Clear();
						ReloadPatchDataFromWeb(serverIP, patchDataPath, bundles, pendingLoaders, iterator, onLoadPatchDataComplete, onLoadPatchDataFail, onLoadPatchDataProgress, onReloadPatchDataFromWebProgress);
					}
				} else {
					LoadPatchDataFail(null, loadErrorData.code, loadErrorData.message, loadErrorData.isNetworkError, loadErrorData.isHttpError, onLoadPatchDataFail);
				}
			}, null);
		}

		/// <summary>
		/// Launches the first downloads sharing one StackLoadingData; with 3 entries it starts
		/// indices 0, 1 and 2, then makes one more call with count 3 that starts nothing.
		/// </summary>
		private static void ReloadPatchDataFromWeb(string serverIP, string patchDataPath, Dictionary<string, byte[]> assetbundle, ResourceData[] loaders, MonoBehaviour iterator, Action onLoadPatchDataComplete, Action<long, string, bool, bool> onLoadPatchDataFail, Action<string, float, float> onLoadPatchDataProgress, Action<string, float, float> onReloadPatchDataFromWebProgress) {
			StackLoadingData stack = new StackLoadingData();
			// Stops once count reaches 14, so at most 15 requests are started here; with no
			// entries the single call at count 0 goes straight to completion.
			while (stack.count < loaders.Length && stack.count + 1 < LOAD_PATCH_DATA_LIMIT) {
				stack.Reset(stack.count + 1, stack.loaded, stack.success);
				ReloadPatchDataFromWeb(stack, serverIP, patchDataPath, assetbundle, loaders, iterator, onLoadPatchDataComplete, onLoadPatchDataFail, onLoadPatchDataProgress, onReloadPatchDataFromWebProgress);
			}
		}

		/// <summary>
		/// Each call starts the download at stack.count, and each finished download advances the
		/// shared count and calls back in, so a finished slot picks up the next unstarted entry.
		/// </summary>
		private static void ReloadPatchDataFromWeb(StackLoadingData stack, string serverIP, string patchDataPath, Dictionary<string, byte[]> assetbundle, ResourceData[] loaders, MonoBehaviour iterator, Action onLoadPatchDataComplete, Action<long, string, bool, bool> onLoadPatchDataFail, Action<string, float, float> onLoadPatchDataProgress, Action<string, float, float> onReloadPatchDataFromWebProgress) {
			// Sends the initial 0-of-N download progress only from the very first call.
			if (stack.count == 0 && loaders.Length > 0 && onReloadPatchDataFromWebProgress != null) {
				onReloadPatchDataFromWebProgress(DOWNLOAD_PATCH_DATA_TEXT, stack.success, loaders.Length);
			}
			if (stack.count < loaders.Length) {
				// The key is read now, before the shared count changes, so each callback writes
				// the file it requested.
				string patchDataFile = loaders[stack.count].key;
				LoadContentFromWeb(new RequestURL(serverIP, patchDataPath, patchDataFile, ResourceManager.ENCRYPT_EXTENSION).GetURL(), iterator, delegate(string loadRequestURL, bool isLoadSuccess, RequestSuccess loadSuccessData, RequestError loadErrorData) {
					string rootPath = DirectoryConstant.DATA_PATH + "/patch_data";
					string filePath = rootPath + "/" + patchDataFile + ResourceManager.ENCRYPT_EXTENSION;
					// A key whose resolved path leaves patch_data is never written and counts as a
					// failed download.
					bool isStored = isLoadSuccess && IsPathInsideFolder(rootPath, filePath);
					if (isStored) {
						if (onReloadPatchDataFromWebProgress != null) {
							onReloadPatchDataFromWebProgress(DOWNLOAD_PATCH_DATA_TEXT, stack.success + 1, loaders.Length);
						}
						string folderPath = filePath.Substring(0, filePath.LastIndexOf('/'));
						if (!Directory.Exists(folderPath)) {
							Directory.CreateDirectory(folderPath);
						}
						byte[] bytes = FileManager.Write(filePath, loadSuccessData.bytes);
						// The dictionary key is the path relative to patch_data with backslashes
						// turned to '/' and the extension removed, the same form
						// CheckAssetBundleUpdate uses.
						string key = filePath.Replace('\\', '/').Substring(rootPath.Length + 1);
						key = key.Substring(0, key.Length - ResourceManager.ENCRYPT_EXTENSION.Length);
						assetbundle[key] = UnpackAssetBundleData(bytes);
					}
					// Count stops advancing at loaders.Length, so later callbacks only bump loaded
					// and success until every request has reported.
					stack.Reset((stack.count < loaders.Length) ? (stack.count + 1) : stack.count, stack.loaded + 1, isStored ? (stack.success + 1) : stack.success);
					ReloadPatchDataFromWeb(stack, serverIP, patchDataPath, assetbundle, loaders, iterator, onLoadPatchDataComplete, onLoadPatchDataFail, onLoadPatchDataProgress, onReloadPatchDataFromWebProgress);
				}, null);
			} else if (stack.loaded >= loaders.Length) {
				if (stack.success < loaders.Length) {
					LoadPatchDataFail(assetbundle, 0L, null, true, true, onLoadPatchDataFail);
				} else {
					LoadPatchDataComplete(assetbundle, onLoadPatchDataComplete);
				}
			}
		}

		/// <summary>
		/// Publishes the collected dictionary as the static store before notifying the caller.
		/// </summary>
		private static void LoadPatchDataComplete(Dictionary<string, byte[]> assetbundle, Action onLoadPatchDataComplete) {
			CheckUpdateManager.assetbundle = assetbundle;
			if (onLoadPatchDataComplete != null) {
				onLoadPatchDataComplete();
			}
		}

		/// <summary>
		/// Clears any partly collected data so a failed pass leaves nothing usable in that
		/// dictionary.
		/// </summary>
		private static void LoadPatchDataFail(Dictionary<string, byte[]> assetbundle, long code, string message, bool isNetworkError, bool isHttpError, Action<long, string, bool, bool> onLoadPatchDataFail) {
			if (assetbundle != null) {
				assetbundle.Clear();
			}
			if (onLoadPatchDataFail != null) {
				onLoadPatchDataFail(code, message, isNetworkError, isHttpError);
			}
		}

		/// <summary>
		/// Uses the local file when its first 8 bytes, read as an Int64 in machine byte order,
		/// equal the manifest timestamp; missing, short, mismatched or out-of-folder files are
		/// queued for download.
		/// </summary>
		private static void CheckAssetBundleUpdate(ResourceData resource, Dictionary<string, byte[]> assetbundle, List<ResourceData> loaders) {
			string path = DirectoryConstant.DATA_PATH + "/patch_data";
			string filePath = path + "/" + resource.key + ResourceManager.ENCRYPT_EXTENSION;
			if (!IsPathInsideFolder(path, filePath)) {
				loaders.Add(resource);
				return;
			}
			byte[] data = FileManager.Read(filePath);
			if (data != null && data.Length >= 8 && BitConverter.ToInt64(data, 0) == resource.timestamp) {
				string key = filePath.Replace('\\', '/').Substring(path.Length + 1);
				key = key.Substring(0, key.Length - ResourceManager.ENCRYPT_EXTENSION.Length);
				assetbundle[key] = UnpackAssetBundleData(data);
			} else {
				loaders.Add(resource);
			}
		}

		/// <summary>
		/// Compares full paths ordinally, so relative segments in a key are resolved before the
		/// containment test.
		/// </summary>
		private static bool IsPathInsideFolder(string folderPath, string filePath) {
			// The trailing separator stops sibling folders matching: "/d/patch_data/" accepts
			// "/d/patch_data/ui/x" but rejects "/d/patch_data_old/x".
			string folder = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(filePath).StartsWith(folder, StringComparison.Ordinal);
		}

		/// <summary>
		/// The manifest is a sequence of records: 1 byte key length, an 8-byte Int64 timestamp,
		/// then that many UTF-8 key bytes; key "ab" takes 1 + 8 + 2 = 11 bytes.
		/// </summary>
		private static ResourceData[] GetEncryptPatcher(byte[] buffer) {
			int offset = 0;
			int length = buffer.Length;
			byte keyLengthSize = 1;
			byte timestampSize = 8;
			List<ResourceData> list = new List<ResourceData>();
			// An empty buffer yields an empty array; a record cut short throws instead of being
			// skipped.
			while (offset < length) {
				byte keyLength = buffer[offset];
				long timestamp = BitConverter.ToInt64(buffer, offset += keyLengthSize);
				string key = Encoding.UTF8.GetString(buffer, offset += timestampSize, keyLength);
				list.Add(new ResourceData(key, timestamp));
				offset += keyLength;
			}
			ResourceData[] result = ((list.Count <= 0) ? new ResourceData[0] : list.ToArray());
			list.Clear();
			return result;
		}

		/// <summary>
		/// Only files ending with ENCRYPT_EXTENSION are considered, so other files in patch_data
		/// are left alone.
		/// </summary>
		private static void DeleteResourceUseless(ResourceData[] patcher) {
			string root = DirectoryConstant.DATA_PATH + "/patch_data";
			DeleteResourceUseless(root, root, patcher, (string path) => path.EndsWith(ResourceManager.ENCRYPT_EXTENSION));
		}

		private static void DeleteResourceUseless(string root, string source, ResourceData[] patcher, Predicate<string> filter) {
			if (!Directory.Exists(source)) {
				return;
			}
			string[] files = Directory.GetFiles(source);
			string[] directories = Directory.GetDirectories(source);
			files = Array.FindAll(files, filter);
			for (int i = 0; i < files.Length; i++) {
				string key = files[i].Replace('\\', '/').Substring(root.Length + 1);
				key = key.Substring(0, key.Length - ResourceManager.ENCRYPT_EXTENSION.Length);
				// Each candidate is matched by a linear scan of the manifest, so the cost grows
				// with files times entries.
				if (!Array.Exists(patcher, (ResourceData target) => target.key == key)) {
					File.Delete(files[i]);
				}
			}
			// Recurses into subfolders with the same root, so nested keys such as "ui/main" are
			// built from the root path.
			for (int j = 0; j < directories.Length; j++) {
				DeleteResourceUseless(root, directories[j].Replace('\\', '/'), patcher, filter);
			}
		}

		private static void LoadContentFromWeb(string url, MonoBehaviour iterator, Action<string, bool, RequestSuccess, RequestError> callback, Action<float, float> progress) {
			iterator.StartCoroutine(LoadContentFromWeb(url, callback, progress));
		}

		/// <summary>
		/// With a progress callback the request is polled every frame until done or failed,
		/// reporting progress each time; without one, the coroutine simply waits on the operation.
		/// </summary>
		private static IEnumerator LoadContentFromWeb(string url, Action<string, bool, RequestSuccess, RequestError> callback, Action<float, float> progress) {
			bool isWebRequestComplete;
			RequestSuccess success;
			RequestError error;
			using (UnityWebRequest uwr = UnityWebRequest.Get(url)) {
				UnityWebRequestAsyncOperation operation = null;
				if (progress != null) {
					operation = uwr.SendWebRequest();
					progress(operation.webRequest.downloadProgress, operation.webRequest.uploadProgress);
					do {
						yield return null;
						progress(operation.webRequest.downloadProgress, operation.webRequest.uploadProgress);
					}
					while (!operation.webRequest.isDone && !operation.webRequest.isNetworkError && !operation.webRequest.isHttpError);
				} else {
					yield return operation = uwr.SendWebRequest();
				}
				// Success means neither a network nor an HTTP error; the body bytes are taken
				// before the request is disposed at the end of the using block.
				isWebRequestComplete = !operation.webRequest.isNetworkError && !operation.webRequest.isHttpError;
				if (isWebRequestComplete) {
					success = new RequestSuccess(operation.webRequest.downloadHandler.data);
					error = new RequestError(-1L, null, false, false);
				} else {
					error = new RequestError(operation.webRequest.responseCode, operation.webRequest.error, operation.webRequest.isNetworkError, operation.webRequest.isHttpError);
					success = new RequestSuccess(null);
				}
			}
			if (callback != null) {
				callback(url, isWebRequestComplete, success, error);
			}
		}

		/// <summary>
		/// Prepends the first 8 bytes of timebytes to the buffer, so a 100-byte buffer becomes 108
		/// bytes; timebytes must hold at least 8 bytes.
		/// </summary>
		public static byte[] PackAssetBundleData(byte[] buffer, byte[] timebytes) {
			byte timestampSize = 8;
			int length = buffer.Length;
			byte[] data = new byte[length + timestampSize];
			Array.Copy(timebytes, 0, data, 0, timestampSize);
			Array.Copy(buffer, 0, data, timestampSize, length);
			return data;
		}

		/// <summary>
		/// Drops the 8-byte timestamp prefix written by PackAssetBundleData; a buffer shorter than
		/// 8 bytes makes the array size negative and throws.
		/// </summary>
		public static byte[] UnpackAssetBundleData(byte[] buffer) {
			byte timestampSize = 8;
			int length = buffer.Length;
			byte[] data = new byte[length - timestampSize];
			Array.Copy(buffer, timestampSize, data, 0, data.Length);
			return data;
		}

		public static Dictionary<string, byte[]> GetAssetBundleData() {
			return assetbundle;
		}

		/// <summary>
		/// True when patch data is already loaded in this process or a patch_data folder exists on
		/// disk, even if that folder is empty or out of date.
		/// </summary>
		public static bool SkipLoadPatchData() {
			return assetbundle != null || Directory.Exists(DirectoryConstant.DATA_PATH + "/patch_data");
		}
	}
}
