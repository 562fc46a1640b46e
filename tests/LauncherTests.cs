/*
 * Drives the launcher scene from start to finish. Each test edits a copy of the repository's stub
 * setting, serves it from a local PatchServer, builds the scene against that address and steps the
 * player loop with Frames.Until until the expected popup or button appears. The constructor points
 * the game download at the same server and captures console output, where the "OpenURL" lines that
 * the tests check appear. Edits to the setting must come before Serve, which writes it out only
 * when called. An installed client is a shell script that records its arguments, so a launch can
 * be checked through a file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Launcher;
using MyFileTools;
using MyResourceTools;
using MySceneManagerTools;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The launcher's jobs, driven through the scene that the start builds.</summary>
public class LauncherTests : IDisposable
{
	/// <summary>
	/// A shell script that writes each argument on its own line to a file named after itself plus
	/// ".args". L8 reads that file to see what the launcher passed.
	/// </summary>
	private const string CLIENT = "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\n";
	private readonly PatchServer server = new PatchServer();
	/// <summary>
	/// Loaded once per test instance from the repository's stub patch data, so each test can change
	/// its own copy before it is served.
	/// </summary>
	private readonly JObject setting = JObject.Parse(File.ReadAllText(Path.Combine(PatchServer.Repository, "stubs/patch-server/www/patch/window/app_game/setting.txt")));
	private readonly StringWriter output = new StringWriter();
	private readonly TextWriter console = Console.Out;
	private LauncherSceneManager scene;

	public LauncherTests()
	{
		// Points the game client download at this test's server, so an install fetches the
		// game_client.zip written there.
		this.setting["installation"]["game_application"]["download_external"] = this.server.address + "/game_client.zip";
		// Captures everything written to the console; L3 and L4 look for the "OpenURL" lines in
		// it.
		Console.SetOut(this.output);
	}

	public void Dispose()
	{
		Console.SetOut(this.console);
		this.server.Dispose();
	}

	private void Serve()
	{
		// Serializes the setting as it stands now, so any edit made after this call is not served.
		this.server.Write("patch/window/app_game/setting.txt", Encoding.UTF8.GetBytes(this.setting.ToString()));
		this.server.Start();
	}

	private void Start()
	{
		this.Serve();
		// Building the scene starts its checks against the server, which is why the server is
		// started first. L6 builds without serving, so nothing listens and the scene shows a
		// network error.
		this.scene = LauncherScene.Build(this.server.address);
	}

	private static void InstallClient(string version)
	{
		FileManager.Write("Data/game_client/setting.txt", Encoding.UTF8.GetBytes(version));
		FileManager.Write("Data/game_client/ChibiPlanet.exe", Encoding.UTF8.GetBytes(CLIENT));
		// Octal 755 (493) gives rwxr-xr-x, so the launcher can run the script as a program.
		File.SetUnixFileMode("Data/game_client/ChibiPlanet.exe", (UnixFileMode)Convert.ToInt32("755", 8));
	}

	private static void Quits()
	{
		// The condition itself calls PlayerLoop.Update, and the wait ends once a call returns
		// false, which the tests take to mean the launcher has quit.
		Frames.Until(() => !PlayerLoop.Update());
	}

	private bool Dark()
	{
		// Holds while a popup is shown (L3 to L6) and no longer after L6 recovers.
		return this.scene.background.color.r == 64;
	}

	[Fact]
	public void L1StartPicksTheSavedSettingAmongTheUniqueModesOfAtLeast640x480()
	{
		// Saves 1280x720 and full screen, with lines separated by CRLF as Play writes them in L8.
		FileManager.Write("Data/setting.txt", Encoding.UTF8.GetBytes(CommandLineArgs.Create(CommandLineArgs.Type.SCREEN_SIZE, "1280x720") + "\r\n" + CommandLineArgs.Create(CommandLineArgs.Type.FULL_SCREEN, "true")));
		this.Start();
		PlayerLoop.Update();
		Assert.Equal(new[] { "800 x 600", "1280 x 720", "1920 x 1080" }, this.scene.screenResolutionDropdown.options.ConvertAll((UnityEngine.UI.Dropdown.OptionData option) => option.text));
		// Index 1 is "1280 x 720" in the list above, so the saved size is the one selected.
		Assert.Equal(1, this.scene.screenResolutionDropdown.value);
		Assert.True(this.scene.fullScreenToggle.isOn);
		Assert.Equal("Launcher " + LauncherScene.VERSION, this.scene.gameVersionText.text);

		File.Delete("Data/setting.txt");
		// The scene is rebuilt without the saved file, against the server that is still running.
		this.scene = LauncherScene.Build(this.server.address);
		PlayerLoop.Update();
		// With no saved setting, index 2 (the last option, "1920 x 1080") is selected and full
		// screen is off.
		Assert.Equal(2, this.scene.screenResolutionDropdown.value);
		Assert.False(this.scene.fullScreenToggle.isOn);
	}

	[Fact]
	public void L2AnAllowedGameClientShowsPlayAndTheSettings()
	{
		// Version 1.0.0 passes the stub setting's check, so no install runs and the bar shows
		// completion.
		InstallClient("1.0.0");
		this.Start();
		Frames.Until(() => this.scene.playGameButton.activeSelf);
		Assert.True(this.scene.gameSettingPopup.activeSelf);
		Assert.EndsWith("( 100.00% )", this.scene.progressBarText.text);
		Assert.Equal(1f, this.scene.progressBarFill.localScale.x);
	}

	[Fact]
	public void L3MaintenanceShowsItsPopupContactOpensTheFanpageAndCloseQuits()
	{
		this.setting["maintenance"]["login_status"] = false;
		this.Start();
		Frames.Until(() => this.scene.serverGameMaintainPopup.activeSelf);
		Assert.True(this.Dark());
		this.scene.OnClickPopupServerGameMaintainButtonContact();
		Assert.Contains("OpenURL https://fanpage.example", this.output.ToString());
		this.scene.OnClickPopupServerGameMaintainButtonClose();
		Quits();
		Assert.False(this.scene.playGameButton.activeSelf);
	}

	[Fact]
	public void L4ALauncherVersionNotAllowedShowsItsPopupDownloadOpensTheURLAndCloseQuits()
	{
		// Allows only 0.9.0, which the test expects to exclude LauncherScene.VERSION.
		this.setting["installation"]["launcher_application"]["allow_version"] = new JArray("0.9.0");
		this.Start();
		Frames.Until(() => this.scene.clientLauncherVersionOlderPopup.activeSelf);
		Assert.True(this.Dark());
		this.scene.OnClickPopupClientLauncherVersionOlderButtonDownload();
		Assert.Contains("OpenURL https://launcher.example/download", this.output.ToString());
		this.scene.OnClickPopupClientLauncherVersionOlderButtonClose();
		Quits();
	}

	[Fact]
	public void L5AGameClientNotAllowedIsInstalledAndTheNextStartIsUpToDate()
	{
		this.server.Write("game_client.zip", PatchServer.Zip(("ChibiPlanet.exe", CLIENT)));
		InstallClient("0.9.0");
		FileManager.Write("Data/game_client/old.dll", new byte[1]);
		FileManager.Write("Data/game_client/keep.otl", new byte[1]);
		this.Start();

		// Under the test host the process is named "dotnet", and other dotnet processes run.
		Frames.Until(() => this.scene.clientLauncherRunningPopup.activeSelf);
		Assert.True(this.Dark());

		// The install, through the call that branch makes with the scene's own handlers.
		List<float> progress = new List<float>();
		// The filter returns false only for ".otl" files. The asserts below show that files the
		// filter rejects survive the install (keep.otl) and files it accepts are removed
		// (old.dll). The scene's completion handler is bound by name through reflection.
		CheckUpdateManager.CheckGameClientUpdate(this.server.address + "/game_client.zip", this.scene,
			(string file) => { return !Path.HasExtension(file) || Path.GetExtension(file) != ".otl"; },
			(Action)Delegate.CreateDelegate(typeof(Action), this.scene, "OnLoadGameClientComplete"), null,
			(string message, float count, float total) => progress.Add(count / total), null);
		Frames.Until(() => this.scene.playGameButton.activeSelf);
		// Progress is reported as count / total three times, giving 0, 1 and 1.
		Assert.Equal(new[] { 0f, 1f, 1f }, progress);
		Assert.Equal("1.0.0", File.ReadAllText("Data/game_client/setting.txt"));
		Assert.False(File.Exists("Data/game_client/old.dll"));
		Assert.True(File.Exists("Data/game_client/keep.otl"));
		Assert.True(File.GetUnixFileMode("Data/game_client/ChibiPlanet.exe").HasFlag(UnixFileMode.UserExecute));

		this.scene.OnClickPopupClientLauncherRunningButtonClose();
		Quits();
		// A fresh start against the same server finds 1.0.0 installed and reaches Play without the
		// running popup.
		this.scene = LauncherScene.Build(this.server.address);
		Frames.Until(() => this.scene.playGameButton.activeSelf);
		Assert.False(this.scene.clientLauncherRunningPopup.activeSelf);
	}

	[Fact]
	public void L6ANetworkErrorRetriesByItselfAfterTheCountdownAndAgainRetriesAtOnce()
	{
		InstallClient("1.0.0");
		this.scene = LauncherScene.Build(this.server.address);
		Frames.Until(() => this.scene.networkErrorPopup.activeSelf);
		Assert.True(this.Dark());
		PlayerLoop.Update();
		// After one frame the countdown shows 5 seconds.
		Assert.Equal("Again ( 5 )", this.scene.buttonAgainText.text);
		// The popup closes by itself when the countdown runs out. It shows again because the retry
		// still finds no server.
		Frames.Until(() => !this.scene.networkErrorPopup.activeSelf, 7);
		Frames.Until(() => this.scene.networkErrorPopup.activeSelf);

		this.Serve();
		// Once the server runs, Again retries at once and the label loses its count.
		this.scene.OnClickPopupNetworkErrorButtonAgain(true);
		Assert.Equal("Again", this.scene.buttonAgainText.text);
		Frames.Until(() => this.scene.playGameButton.activeSelf, 3);
		Assert.False(this.Dark());
	}

	[Fact]
	public void L6AnAnswerThatIsNoJSONIsANetworkErrorToo()
	{
		// The server answers with success, but the body is HTML instead of JSON.
		this.server.Write("patch/window/app_game/setting.txt", Encoding.UTF8.GetBytes(PatchServer.ERROR_PAGE));
		this.server.Start();
		this.scene = LauncherScene.Build(this.server.address);
		Frames.Until(() => this.scene.networkErrorPopup.activeSelf);
	}

	[Fact]
	public void L7TheSettingsButtonClosesAndOpensTheSettings()
	{
		InstallClient("1.0.0");
		this.Start();
		Frames.Until(() => this.scene.gameSettingPopup.activeSelf);
		this.scene.OnClickGameSettingButton();
		Assert.False(this.scene.gameSettingPopup.activeSelf);
		this.scene.OnClickGameSettingButton();
		Assert.True(this.scene.gameSettingPopup.activeSelf);
	}

	[Fact]
	public void L8PlaySavesTheSettingStartsTheGameClientWithItAndQuits()
	{
		InstallClient("1.0.0");
		this.Start();
		Frames.Until(() => this.scene.playGameButton.activeSelf);
		// Index 0 is "800 x 600", as listed in L1.
		this.scene.screenResolutionDropdown.value = 0;
		this.scene.fullScreenToggle.isOn = true;
		this.scene.OnClickPlayGameButton();
		Quits();
		Assert.Equal("SCREEN_SIZE=800x600\r\nFULL_SCREEN=true", File.ReadAllText("Data/setting.txt"));
		// The client runs as a separate process, so the test waits first for its file to exist and
		// then for its full contents.
		Frames.Until(() => File.Exists("Data/game_client/ChibiPlanet.exe.args"));
		// The two saved lines arrive as two arguments, which the script writes back separated by
		// LF.
		Frames.Until(() => File.ReadAllText("Data/game_client/ChibiPlanet.exe.args") == "SCREEN_SIZE=800x600\nFULL_SCREEN=true\n");
	}

	[Fact]
	public void L9ALauncherAloneUnderANameWithoutSpacesInstallsTheGameClient()
	{
		this.server.Write("game_client.zip", PatchServer.Zip(("ChibiPlanet.exe", CLIENT)));
		this.Serve();
		// The link gives the built "Game Launcher" binary a name with no spaces, and the launcher
		// is started through that name.
		File.CreateSymbolicLink("Launcher", Path.Combine(AppContext.BaseDirectory, "Game Launcher"));
		ProcessStartInfo start = new ProcessStartInfo(Path.GetFullPath("Launcher")) { RedirectStandardInput = true, RedirectStandardOutput = true };
		// Tells the launcher which server to use, in place of the address that the other tests
		// pass to LauncherScene.Build.
		start.Environment["PATCH_SERVER"] = this.server.address;
		using (Process launcher = Process.Start(start))
		{
			// Reads stdout as it arrives, so the child does not block on a full pipe.
			launcher.BeginOutputReadLine();
			try
			{
				Frames.Until(() => File.Exists("Data/game_client/setting.txt") && File.ReadAllText("Data/game_client/setting.txt") == "1.0.0");
			}
			finally
			{
				// Kills the launcher in a finally block, so it does not outlive the test even when
				// the wait times out.
				launcher.Kill();
			}
		}
	}
}
