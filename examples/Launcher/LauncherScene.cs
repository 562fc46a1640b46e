using MySceneManagerTools;
using UnityEngine;
using UnityEngine.UI;

namespace Launcher
{
	/// <summary>
	/// The launcher scene, built in code: the engine would load it from the scene file. Inspector
	/// fields keep the code's defaults, but for the patch server's address.
	/// </summary>
	public static class LauncherScene
	{
		public const string VERSION = "1.0.0";

		public static LauncherSceneManager Build(string serverIP)
		{
			PlayerLoop.Reset();
			Application.version = VERSION;
			// A stand-in display: one mode under 640 x 480, and 1280 x 720 at two refresh rates.
			Screen.resolutions = new Resolution[]
			{
				new Resolution { width = 320, height = 240, refreshRate = 60 },
				new Resolution { width = 800, height = 600, refreshRate = 60 },
				new Resolution { width = 1280, height = 720, refreshRate = 60 },
				new Resolution { width = 1280, height = 720, refreshRate = 75 },
				new Resolution { width = 1920, height = 1080, refreshRate = 60 }
			};
			LauncherSceneManager scene = new GameObject("Scene Manager").AddComponent<LauncherSceneManager>();
			scene.platformWindow.serverIP = serverIP;
			scene.background = new GameObject("Background").AddComponent<Image>();
			scene.gameVersionText = new GameObject("Game Version").AddComponent<Text>();
			scene.progressBarText = new GameObject("Progress Bar").AddComponent<Text>();
			scene.buttonAgainText = new GameObject("Again").AddComponent<Text>();
			scene.buttonAgainText.text = "Again";
			scene.progressBarFill = new GameObject("Progress Bar Fill").AddComponent<RectTransform>();
			scene.fullScreenToggle = new GameObject("Full Screen").AddComponent<Toggle>();
			scene.screenResolutionDropdown = new GameObject("Screen Resolution").AddComponent<Dropdown>();
			scene.playGameButton = Hidden("Play");
			scene.serverGameMaintainPopup = Hidden("Server Maintenance");
			scene.clientLauncherVersionOlderPopup = Hidden("Launcher Version Older");
			scene.clientLauncherRunningPopup = Hidden("Launcher Running");
			scene.networkErrorPopup = Hidden("Network Error");
			scene.gameSettingPopup = Hidden("Settings");
			return scene;
		}

		private static GameObject Hidden(string name)
		{
			GameObject gameObject = new GameObject(name);
			gameObject.SetActive(false);
			return gameObject;
		}
	}
}
