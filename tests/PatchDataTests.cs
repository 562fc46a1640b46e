/*
 * Exercises the patch-data check and resource loading against a local PatchServer. Serve writes a
 * patch list, plus a packed .otl for each entry that has a text. Check runs the program's check
 * and waits for either callback, and the tests then inspect Data/patch_data and
 * CheckUpdateManager's in-memory data. All tests share one scene, built by the first constructor
 * that runs, because loads are scheduled on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MyEncryptTools;
using MyFileTools;
using MyResourceTools;
using MySceneManagerTools;
using Xunit;

/// <summary>The patch-data library's jobs, through CheckUpdateManager and ResourceManager as the example joins them.</summary>
public class PatchDataTests : IDisposable
{
	// ResourceManager's loads run on the scene it first found, as in the engine: one scene for all.
	private static LauncherSceneManager scene;
	/// <summary>
	/// A new server, and with it a new working directory, for each test, so each one starts with an
	/// empty Data folder.
	/// </summary>
	private readonly PatchServer server = new PatchServer();

	public PatchDataTests()
	{
		if (scene == null)
		{
			scene = PatchData.Program.Build();
		}
	}

	public void Dispose()
	{
		this.server.Dispose();
	}

	private static byte[] Otl(long timestamp, string text)
	{
		// The packed form that the server serves and the check stores. P1 compares fetched files
		// to it byte for byte.
		return CheckUpdateManager.PackAssetBundleData(EncryptManager.Decode(Encoding.UTF8.GetBytes(text)), BitConverter.GetBytes(timestamp));
	}

	private static string Text(byte[] unpacked)
	{
		// Reverses the encoding that Otl applies before packing, so asserts can compare plain
		// text.
		return Encoding.UTF8.GetString(EncryptManager.Decode(unpacked));
	}

	/// <summary>Serves a patch list of the files, and the .otl files that have a text.</summary>
	private void Serve(params (string key, long timestamp, string text)[] files)
	{
		List<byte> list = new List<byte>();
		foreach ((string key, long timestamp, string text) in files)
		{
			// Each entry is one byte for the key's UTF-8 length, an 8-byte timestamp and the key
			// itself. ("readme", 1) takes 1 + 8 + 6 = 15 bytes. The byte cast keeps only the low 8
			// bits, so keys must stay under 256 bytes.
			list.Add((byte)Encoding.UTF8.GetByteCount(key));
			list.AddRange(BitConverter.GetBytes(timestamp));
			list.AddRange(Encoding.UTF8.GetBytes(key));
			// A null text lists the key without serving a file, so the check must find a matching
			// local file, or its fetch fails.
			if (text != null)
			{
				this.server.Write("patch/window/patch_data/" + key + ".otl", Otl(timestamp, text));
			}
		}
		this.server.Write("patch/window/patch_data/chibi_planet.otl", EncryptManager.Decode(list.ToArray()));
	}

	private bool Check()
	{
		// Stays null until one of the callbacks runs, so the wait below covers both outcomes.
		bool? complete = null;
		PatchData.Program.CheckPatchData(this.server.address, scene, () => complete = true, (long code, string message, bool isNetworkError, bool isHttpError) => complete = false);
		Frames.Until(() => complete != null);
		return complete.Value;
	}

	private static string[] LoadAssetBundle(string path)
	{
		ResourceManager.BundleData? bundle = null;
		ResourceManager.LoadAssetBundle(path, scene, (ResourceManager.BundleData data) => bundle = data);
		Frames.Until(() => bundle != null);
		UnityEngine.Object[] assets = bundle.Value.GetAssetBundle();
		// A null array stays null, which P3 expects after FreeMemory.
		return assets == null ? null : Array.ConvertAll(assets, (UnityEngine.Object asset) => asset.name);
	}

	[Fact]
	public void P1TheCheckDeletesWhatTheListDropsKeepsWhatMatchesAndFetchesTheRest()
	{
		FileManager.Write("Data/patch_data/stale.otl", Otl(1, "stale"));
		FileManager.Write("Data/patch_data/ui/title.otl", Otl(2, "kept title"));
		// The local ui/title has the listed timestamp 2, so it is kept and not fetched (none is
		// served). stale is not listed, so it is deleted.
		this.Serve(("readme", 1, "readme"), ("ui/title", 2, null));
		this.server.Start();

		Assert.True(this.Check());
		Assert.False(File.Exists("Data/patch_data/stale.otl"));
		Assert.Equal(Otl(1, "readme"), File.ReadAllBytes("Data/patch_data/readme.otl"));
		Assert.Equal("readme", Text(CheckUpdateManager.GetAssetBundleData()["readme"]));
		Assert.Equal("kept title", Text(CheckUpdateManager.GetAssetBundleData()["ui/title"]));
		Assert.True(CheckUpdateManager.SkipLoadPatchData());

		// A timestamp that changed is fetched again, and a fetch that fails is an error.
		this.Serve(("readme", 1, "readme"), ("ui/title", 3, null));
		Assert.False(this.Check());

		// So is an answer that is no patch list, such as an error page.
		this.server.Write("patch/window/patch_data/chibi_planet.otl", Encoding.UTF8.GetBytes(PatchServer.ERROR_PAGE));
		Assert.False(this.Check());
	}

	[Fact]
	public void P2LoadByteArrayLooksInMemoryThenInThePatchFolderThenInTheBuiltInData()
	{
		this.Serve(("memory", 1, "from memory"));
		this.server.Start();
		Assert.True(this.Check());
		// These files exist under the same keys at lower priority, so a wrong lookup order would
		// return their texts.
		FileManager.Write("Data/patch_data/memory.otl", Otl(1, "not this file"));
		FileManager.Write("Data/patch_data/file.otl", Otl(1, "from file"));
		FileManager.Write("Assets/Resources/Data/patch_data/file.bytes", Otl(1, "not this built-in data"));
		FileManager.Write("Assets/Resources/Data/patch_data/builtin.bytes", Otl(1, "built in"));
		Dictionary<string, string> expected = new Dictionary<string, string> { { "memory", "from memory" }, { "file", "from file" }, { "builtin", "built in" }, { "nowhere", null } };

		Dictionary<string, string> blocking = new Dictionary<string, string>();
		Dictionary<string, string> listener = new Dictionary<string, string>();
		foreach (string path in expected.Keys)
		{
			blocking[path] = ResourceManager.LoadByteArray(path).GetTextUTF8();
			// Each iteration's lambda captures its own path, so every listener fills its own key.
			ResourceManager.LoadByteArray(path, scene, (ResourceManager.BundleData data) => listener[path] = data.GetTextUTF8());
		}
		Assert.Equal(expected, blocking);
		Frames.Until(() => listener.Count == expected.Count);
		Assert.Equal(expected, listener);
	}

	[Fact]
	public void P3LoadAssetBundleLoadsItsDependencyCachesAndFreeMemoryDropsTheCache()
	{
		// The patch_data entry holds a manifest saying that characters depends on materials.
		this.Serve(("patch_data", 1, "{\"assetbundlemanifest\": \"{\\\"characters\\\": [\\\"materials\\\"]}\"}"), ("characters", 1, "{\"hero\": \"A hero.\"}"), ("materials", 1, "{\"skin\": \"A skin.\"}"));
		this.server.Start();
		Assert.True(this.Check());
		Assert.Equal(new[] { "hero" }, LoadAssetBundle("characters"));

		// With the patch data gone, what was loaded comes from the cache: the dependency too.
		CheckUpdateManager.GetAssetBundleData().Clear();
		Directory.Delete("Data/patch_data", true);
		// materials was never loaded directly, so this proves it was cached as the dependency of
		// characters.
		Assert.Equal(new[] { "skin" }, LoadAssetBundle("materials"));
		Assert.Equal(new[] { "hero" }, LoadAssetBundle("characters"));
		// Drops only characters from the cache, so materials still loads below.
		ResourceManager.FreeMemory((string path) => path == "characters");
		Assert.Null(LoadAssetBundle("characters"));
		Assert.Equal(new[] { "skin" }, LoadAssetBundle("materials"));
	}
}
