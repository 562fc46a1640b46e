// The launcher's start: does the host's part that Unity does for the launcher scene. It builds
// the scene, stands in for the renderer (the screen is printed as text whenever it changes) and
// for the event system (lines on standard input click the buttons that show), and runs the player loop until
// Application.Quit(). The process's own arguments stay its own, for CommandLineArgs.Get.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using MySceneManagerTools;
using UnityEngine;

namespace Launcher
{
	public static class Program
	{
		public static void Main()
		{
			LauncherSceneManager scene = LauncherScene.Build(Environment.GetEnvironmentVariable("PATCH_SERVER") ?? "http://127.0.0.1:8000");
			new GameObject("Event System").AddComponent<EventSystem>().scene = scene;
			new GameObject("Renderer").AddComponent<ScreenRenderer>().scene = scene;
			PlayerLoop.Run();
		}
	}

	/// <summary>
	/// Input stand-in. A line names a public OnClick... method of LauncherSceneManager (with or
	/// without "OnClick") and clicks its button; "resolution N" picks option N and
	/// "fullscreen on" or "off" sets the toggle. Lines are read off the main thread and applied in
	/// the next frame.
	/// </summary>
	public class EventSystem : MonoBehaviour
	{
		public LauncherSceneManager scene;
		private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

		private void Start()
		{
			new Thread(delegate ()
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					this.lines.Enqueue(line.Trim());
				}
			}) { IsBackground = true }.Start();
		}

		private void Update()
		{
			string line;
			while (this.lines.TryDequeue(out line))
			{
				string[] words = line.Split(' ');
				int index;
				string name = line.StartsWith("OnClick") ? line : "OnClick" + line;
				MethodInfo method = typeof(LauncherSceneManager).GetMethod(name);
				// A popup's buttons can be clicked only while it shows: OnClickPopupNetworkErrorButtonAgain
				// is on networkErrorPopup.
				int button = name.IndexOf("Button");
				FieldInfo popup = name.StartsWith("OnClickPopup") && button > 13 ? typeof(LauncherSceneManager).GetField(char.ToLower(name[12]) + name.Substring(13, button - 13) + "Popup") : null;
				if (words.Length == 2 && words[0] == "resolution" && int.TryParse(words[1], out index))
				{
					this.scene.screenResolutionDropdown.value = index;
				}
				else if (words.Length == 2 && words[0] == "fullscreen")
				{
					this.scene.fullScreenToggle.isOn = words[1] == "on";
				}
				else if (popup != null && !((GameObject)popup.GetValue(this.scene)).activeSelf)
				{
					Console.WriteLine("not shown: " + popup.Name);
				}
				else if (method != null)
				{
					// A click is manual.
					method.Invoke(this.scene, method.GetParameters().Length == 1 ? new object[] { true } : null);
				}
				else
				{
					Console.WriteLine("no such button: " + line);
				}
			}
		}
	}

	/// <summary>Renderer stand-in: prints what the screen shows whenever it changes.</summary>
	public class ScreenRenderer : MonoBehaviour
	{
		public LauncherSceneManager scene;
		private string shown;

		private void Update()
		{
			LauncherSceneManager scene = this.scene;
			Color32 color = scene.background.color;
			StringBuilder screen = new StringBuilder();
			screen.AppendLine("---");
			screen.AppendLine(scene.gameVersionText.text + " | " + scene.progressBarText.text + " [fill " + scene.progressBarFill.localScale.x.ToString("0.00") + "] | background " + color.r + "," + color.g + "," + color.b);
			foreach (GameObject popup in new GameObject[] { scene.serverGameMaintainPopup, scene.clientLauncherVersionOlderPopup, scene.clientLauncherRunningPopup, scene.networkErrorPopup })
			{
				if (popup.activeSelf)
				{
					screen.AppendLine("popup " + popup.name + (popup == scene.networkErrorPopup ? ": [" + scene.buttonAgainText.text + "] [Close]" : ""));
				}
			}
			if (scene.playGameButton.activeSelf)
			{
				screen.AppendLine("[Play]");
			}
			if (scene.gameSettingPopup.activeSelf)
			{
				List<string> options = new List<string>();
				for (int index = 0; index < scene.screenResolutionDropdown.options.Count; index++)
				{
					string option = index + ": " + scene.screenResolutionDropdown.options[index].text;
					options.Add(index == scene.screenResolutionDropdown.value ? "(" + option + ")" : option);
				}
				screen.AppendLine("settings: " + string.Join(" | ", options) + " ; full screen " + (scene.fullScreenToggle.isOn ? "on" : "off"));
			}
			if (screen.ToString() != this.shown)
			{
				this.shown = screen.ToString();
				Console.Write(this.shown);
			}
		}
	}
}
