/*
 * Runs the launcher scene: it restores the saved screen size and full-screen choice, fetches a
 * JSON manifest from the update server, checks maintenance, the launcher's own version and the
 * installed game client's version, downloads the client when needed, and then waits for the player
 * to start it. Control runs Start → LoadGameSettingFile → OnStartScene → CheckUpdateAppGame, then
 * moves through callbacks handed to CheckUpdateManager and ends in CheckGameClientComplete. A
 * network failure opens a popup that stores the failed step in checkUpdateAction, and Update
 * retries that step after a countdown. The play button saves the settings file, launches the
 * client with the same settings as quoted command-line arguments, and quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MyFileTools;
using MyResourceTools;
using Process = System.Diagnostics.Process;

namespace MySceneManagerTools
{
    public class LauncherSceneManager : MonoBehaviour
    {
        /// <summary>
        /// Consecutive failures that still get an automatic retry; from the sixteenth failure on,
        /// only the button retries.
        /// </summary>
        private const int TRY_AGAIN_ATTEMPT = 15;
        /// <summary>
        /// Seconds between a network error popup opening and its automatic retry.
        /// </summary>
        private const float TRY_AGAIN_DELAY = 5.0f;

        [Header("Application Setting")]
        public string gameSettingFile = "setting.txt";
        /// <summary>
        /// Executable started from ResourceManager.CLIENT_DIRECTORY inside
        /// DirectoryConstant.DATA_PATH.
        /// </summary>
        public string gameClientEXE = "ChibiPlanet.exe";

        [Header("Network Setting")]
        public ContentPath platformWindow = new ContentPath { serverIP = "https://patch-server.example", appGamePath = "patch/window/app_game", patchDataPath = "patch/window/patch_data" };

        [Header("UI Reference")]
        public Image background;
        public Text gameVersionText;
        public Text progressBarText;
        public Text buttonAgainText;
        public RectTransform progressBarFill;
        public GameObject playGameButton;
        public Toggle fullScreenToggle;
        public Dropdown screenResolutionDropdown;

        [Header("Popup Reference")]
        public GameObject serverGameMaintainPopup;
        public GameObject clientLauncherVersionOlderPopup;
        public GameObject clientLauncherRunningPopup;
        public GameObject networkErrorPopup;
        public GameObject gameSettingPopup;

        /// <summary>
        /// Link opened by the maintenance and launcher-version popups; whichever of them opened
        /// last sets it.
        /// </summary>
        private string contactGameURL;
        /// <summary>
        /// Client version and download source taken from the manifest when the installed client
        /// must be replaced; the version is written to game_client/setting.txt only after the
        /// download succeeds.
        /// </summary>
        private string actualGameClientVersion;
        private string actualGameClientURL;
        /// <summary>
        /// Step that failed, stored by PopupNetworkError and rerun with PlatformPath by the
        /// try-again button or the countdown.
        /// </summary>
        private Action<ContentPath> checkUpdateAction;
        /// <summary>
        /// Countdown state: isPopupError turns on per-frame updates, popupErrorDelay is the
        /// Time.time at which the retry fires, and popupErrorAttempt counts automatic tries since
        /// the last manual press.
        /// </summary>
        private bool isPopupError;
        private float popupErrorDelay;
        private int popupErrorAttempt;
        /// <summary>
        /// Original label of the try-again button, kept so the countdown suffix can be removed
        /// again.
        /// </summary>
        private string buttonAgainMessage;

        [Serializable]
        public class ContentPath
        {
            public string serverIP;
            public string appGamePath;
            public string patchDataPath;
        }

        /// <summary>
        /// Set in OnStartScene before the first update check, so every retry callback reads an
        /// assigned value.
        /// </summary>
        public static ContentPath PlatformPath { get; private set; }
        /// <summary>
        /// Searches for the GameObject named "Scene Manager" on every access and returns null when
        /// it is absent or lacks this component.
        /// </summary>
        public static LauncherSceneManager Instance { get { GameObject gameObject = GameObject.Find("Scene Manager"); return gameObject == null ? null : gameObject.GetComponent<LauncherSceneManager>(); } }

        public void OnClickGameSettingButton()
        {
            this.gameSettingPopup.SetActive(!this.gameSettingPopup.activeSelf);
        }

        public void OnClickPlayGameButton()
        {
            // The button is shown only by CheckGameClientComplete, so this guard ignores presses
            // before the client is verified.
            if (this.playGameButton.activeSelf)
            {
                this.SaveGameSettingFile();
            }
        }

        private void LoadGameSettingFile()
        {
            List<string> resolutionList = new List<string>();
            // Each resolution becomes a "W x H" label; sizes under 640x480 are dropped, and
            // repeats (the same size at several refresh rates) are kept once.
            for (int index = 0; index < Screen.resolutions.Length; index++)
            {
                int width = Screen.resolutions[index].width;
                int height = Screen.resolutions[index].height;
                string resolution = width + " x " + height;
                if (width >= 640 && height >= 480 && !resolutionList.Exists((string target) => { return target == resolution; }))
                {
                    resolutionList.Add(resolution);
                }
            }
            this.screenResolutionDropdown.ClearOptions();
            this.screenResolutionDropdown.AddOptions(resolutionList);
            resolutionList.Clear();
            // Defaults are windowed mode and the last listed size; they stay in place when no
            // settings file exists or it lacks a value.
            this.fullScreenToggle.isOn = false;
            this.screenResolutionDropdown.value = this.screenResolutionDropdown.options.Count - 1;

            //  Load Setting File
            if (File.Exists(DirectoryConstant.DATA_PATH + "/" + this.gameSettingFile))
            {
                this.StartCoroutine(FileManager.Read(DirectoryConstant.DATA_PATH + "/" + this.gameSettingFile,
                    delegate (byte[] buffer)
                    {
                        // Carriage returns are removed before splitting on newlines, which matches
                        // the "\r\n" join in SaveGameSettingFile.
                        string[] arguments = Encoding.UTF8.GetString(buffer).Replace("\r", string.Empty).Split('\n');
                        string screenResolution = CommandLineArgs.Get(CommandLineArgs.Type.SCREEN_SIZE, arguments);
                        string fullScreen = CommandLineArgs.Get(CommandLineArgs.Type.FULL_SCREEN, arguments);
                        if (screenResolution != null)
                        {
                            for (int index = 0; index < this.screenResolutionDropdown.options.Count; index++)
                            {
                                // Labels are compared with spaces removed, so "1920 x 1080"
                                // matches a saved "1920x1080"; a saved size that is no longer
                                // offered leaves the default selection.
                                if (this.screenResolutionDropdown.options[index].text.Replace(" ", string.Empty) != screenResolution) continue;
                                this.screenResolutionDropdown.value = index;
                                break;
                            }
                        }
                        if (fullScreen != null)
                        {
                            // Any value other than exactly "true" turns full screen off.
                            this.fullScreenToggle.isOn = fullScreen == "true";
                        }
                        // The update check starts only after the saved settings are applied, in
                        // either branch.
                        this.OnStartScene();
                    },
                    null
                ));
            }
            else
            {
                this.OnStartScene();
            }
        }

        private void SaveGameSettingFile()
        {
            // The saved size is the selected label without spaces, e.g. "1280 x 720" becomes
            // "1280x720", the form LoadGameSettingFile compares against.
            string screenResolution = this.screenResolutionDropdown.options[this.screenResolutionDropdown.value].text.Replace(" ", string.Empty);
            string fullScreen = this.fullScreenToggle.isOn ? "true" : "false";
            string[] arguments = new string[]
            {
                CommandLineArgs.Create(CommandLineArgs.Type.SCREEN_SIZE, screenResolution),
                CommandLineArgs.Create(CommandLineArgs.Type.FULL_SCREEN, fullScreen)
            };
            // The client is launched only from the write's completion callback, so the file on
            // disk already holds these arguments.
            this.StartCoroutine(FileManager.Write(DirectoryConstant.DATA_PATH + "/" + this.gameSettingFile, Encoding.UTF8.GetBytes(string.Join("\r\n", arguments)),
                delegate (byte[] buffer)
                {
                    this.RunGameClientProcess(arguments);
                },
                null
            ));
        }

        void Start()
        {
            this.LoadGameSettingFile();
        }

        void OnStartScene()
        {
            LauncherSceneManager.PlatformPath = this.platformWindow;

            this.gameVersionText.text = "Launcher " + Application.version;
            this.CheckUpdateAppGame(LauncherSceneManager.PlatformPath);
        }

        void Update()
        {
            // Runs every frame but does nothing unless a network error countdown is active.
            this.UpdateTryAgainCount(this.buttonAgainText, Time.time);
        }

        /// <summary>
        /// Final step of a successful check: it shows the play button and the settings popup and
        /// leaves the launch to the player.
        /// </summary>
        private void CheckGameClientComplete()
        {
            if (!this.playGameButton.activeSelf)
            {
                this.playGameButton.SetActive(true);
            }
            if (!this.gameSettingPopup.activeSelf)
            {
                this.gameSettingPopup.SetActive(true);
            }
        }

        private void RunGameClientProcess(string[] arguments)
        {
            string pathProcessEXE = Path.Combine(DirectoryConstant.DATA_PATH, ResourceManager.CLIENT_DIRECTORY);
            if (pathProcessEXE == null) return;
            pathProcessEXE = Path.Combine(pathProcessEXE, this.gameClientEXE);
            // A missing client executable makes the play button do nothing beyond saving the
            // settings.
            if (!File.Exists(pathProcessEXE)) return;

            // The launch is deferred one frame through WaitForSeconds(0).
            this.WaitForSeconds(0, delegate ()
            {
                // When either lookup returns a value, it is passed on to the client as one extra
                // FACEBOOK_DATA argument placed after the two settings arguments.
                string parameters = CommandLineArgs.Get("chibiplanet:") ?? CommandLineArgs.Get(CommandLineArgs.Type.FACEBOOK_DATA);
                if (parameters != null)
                {
                    string[] newArguments = new string[arguments.Length + 1];
                    Array.Copy(arguments, 0, newArguments, 0, arguments.Length);
                    newArguments[arguments.Length] = CommandLineArgs.Create(CommandLineArgs.Type.FACEBOOK_DATA, parameters);
                    arguments = newArguments;
                }
                // Disposing the Process object only releases the launcher's handle; the started
                // client keeps running.
                using (Process runProcess = new Process())
                {
                    runProcess.StartInfo.FileName = pathProcessEXE;
                    runProcess.StartInfo.Arguments = string.Join(" ", Array.ConvertAll(arguments, LauncherSceneManager.QuoteArgument));
                    runProcess.Start();
                }
                // Quitting is deferred one more frame after the client starts.
                this.WaitForSeconds(0, delegate ()
                {
                    Application.Quit();
                }
                );
            }
            );
        }

        /// <summary>
        /// Quotes one argument so the Windows command-line parser reads it back unchanged.
        /// Backslashes stay literal unless they come before a quote or the closing quote, where
        /// they are doubled. Example: say "hi" becomes "say \"hi\"", and C:\my dir\ becomes "C:\my
        /// dir\\".
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            // Arguments without whitespace or quotes pass through unchanged; an empty argument
            // falls through and becomes "".
            if (argument.Length > 0 && argument.IndexOfAny(new char[] { ' ', '\t', '\n', '\v', '"' }) < 0) return argument;
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char character in argument)
            {
                if (character == '\\')
                {
                    // Backslashes are counted instead of copied, because how many to emit depends
                    // on the next character.
                    backslashes++;
                    continue;
                }
                // Before a quote, every pending backslash is doubled and one more escapes the
                // quote; before any other character, each is copied once.
                builder.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(character);
            }
            // Trailing backslashes are doubled so that the closing quote is not escaped.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private void CheckUpdateAppGame(ContentPath platform)
        {
            // The callbacks below receive the parsed manifest, a failure with its code and flags,
            // or download progress.
            CheckUpdateManager.CheckAppGameUpdate(
                serverIP: platform.serverIP, appGamePath: platform.appGamePath,
                appGameName: ResourceManager.VERSION_FILE, appGameExtension: ResourceManager.VERSION_EXTENSION,
                iterator: this,
                onLoadAppGameComplete: this.OnLoadAppGameComplete, onLoadAppGameFail: this.OnLoadAppGameFail, onLoadAppGameProgress: this.OnLoadAppGameProgress
            );
        }

        private void OnLoadAppGameComplete(Newtonsoft.Json.Linq.JToken jsonAppGame)
        {
            this.StartCoroutine(FileManager.Read(DirectoryConstant.DATA_PATH + "/game_client/setting.txt",
                delegate (byte[] buffer)
                {
                    bool loginStatus = jsonAppGame["maintenance"]["login_status"].Value<bool>();
                    Newtonsoft.Json.Linq.JArray arrayAllowClientVersion = jsonAppGame["maintenance"]["allow_version"].Value<Newtonsoft.Json.Linq.JArray>();
                    string currentClientLauncherVersion = Application.version;
                    Newtonsoft.Json.Linq.JArray allowClientLauncherVersionArray = jsonAppGame["installation"]["launcher_application"]["allow_version"].Value<Newtonsoft.Json.Linq.JArray>();
                    string[] allowClientLauncherVersion = new string[allowClientLauncherVersionArray.Count];
                    for (int index = 0; index < allowClientLauncherVersion.Length; index++)
                    {
                        allowClientLauncherVersion[index] = allowClientLauncherVersionArray[index].Value<string>();
                    }
                    string[][] listAllowClientVersion = new string[arrayAllowClientVersion.Count][];
                    for (int index = 0; index < listAllowClientVersion.Length; index++)
                    {
                        // Each allow_version entry is stripped of spaces and split on ':', and
                        // only its first part is compared with the installed version, e.g. "1.2.0
                        // : 1.1.0" matches an installed "1.2.0".
                        listAllowClientVersion[index] = arrayAllowClientVersion[index].Value<string>().Replace(" ", string.Empty).Split(':');
                    }
                    // An empty or absent game_client/setting.txt gives a null version, which
                    // forces a client download below.
                    string currentGameClientVersion = (buffer != null && buffer.Length > 0) ? Encoding.UTF8.GetString(buffer) : null;
                    string[] currentGameClientAllow = Array.Find(listAllowClientVersion, (string[] target) => { return target.Length > 0 && target[0] == currentGameClientVersion; } );
                    // Checks run in order (maintenance, then the launcher's own version, then the
                    // installed client version), and the first one that fails decides the outcome.
                    if (!loginStatus)
                    {
                        this.PopupServerGameMaintain(jsonAppGame["information"]["fanpage_url"].Value<string>());
                    }
                    else if (currentClientLauncherVersion == null || !Array.Exists(allowClientLauncherVersion, (string target) => { return target == currentClientLauncherVersion; }))
                    {
                        this.PopupClientLauncherVersionOlder(jsonAppGame["installation"]["launcher_application"]["download_url"].Value<string>());
                    }
                    else if (currentGameClientVersion == null || currentGameClientAllow == null)
                    {
                        // The new version is held here until the download finishes, then written
                        // by OnLoadGameClientComplete.
                        this.actualGameClientVersion = jsonAppGame["installation"]["game_application"]["download_version"].Value<string>();
                        this.actualGameClientURL = jsonAppGame["installation"]["game_application"]["download_external"].Value<string>();
                        this.CheckUpdateGameClient(LauncherSceneManager.PlatformPath);
                    }
                    else
                    {
                        this.CheckGameClientComplete();
                    }
                },
                null
            ));
        }

        private void OnLoadAppGameFail(long code, string message, bool isNetworkError, bool isHttpError)
        {
            // The retry target is CheckUpdateAppGame, so a retry restarts the whole manifest
            // check.
            this.PopupNetworkError(this.CheckUpdateAppGame, code, message, isNetworkError, isHttpError);
        }

        private void OnLoadAppGameProgress(string message, float count, float total)
        {
            this.UpdateProgressBar(message, count, total);
        }

        /// <summary>
        /// platform is unused here; the parameter lets this method serve as an
        /// Action&lt;ContentPath&gt; retry target, and the download uses actualGameClientURL taken
        /// from the manifest.
        /// </summary>
        private void CheckUpdateGameClient(ContentPath platform)
        {
            string processName = Process.GetCurrentProcess().ProcessName;
            // The launcher counts processes under its own name and, when that name has spaces,
            // the same name without them. More than one running copy blocks the update, because
            // two launchers could write the same game_client folder at once.
            int processAmount = Process.GetProcessesByName(processName).Length + (processName.Contains(' ') ? Process.GetProcessesByName(processName.Replace(" ", string.Empty)).Length : 0);
            if (processAmount - 1 > 0)
            {
                this.PopupClientLauncherRunning();
            }
            else
            {
                // The filter returns true for a file with no extension or with any extension other
                // than ResourceManager.ENCRYPT_EXTENSION; Path.GetExtension includes the dot, and
                // the comparison is case-sensitive.
                CheckUpdateManager.CheckGameClientUpdate(
                    gameClientURL: this.actualGameClientURL,
                    iterator: this,
                    onUselessFileFilter: (string file) => { return !Path.HasExtension(file) || Path.GetExtension(file) != ResourceManager.ENCRYPT_EXTENSION; },
                    onLoadGameClientComplete: this.OnLoadGameClientComplete, onLoadGameClientFail: this.OnLoadGameClientFail, onLoadGameClientProgress: this.OnLoadGameClientProgress, onReloadGameClientFromWebProgress: this.OnReloadGameClientFromWebProgress
                );
            }
        }

        private void OnLoadGameClientComplete()
        {
            // Recording the downloaded version lets the next launch pass the version check without
            // downloading again.
            this.StartCoroutine(FileManager.Write(DirectoryConstant.DATA_PATH + "/game_client/setting.txt", Encoding.UTF8.GetBytes(this.actualGameClientVersion),
                delegate (byte[] buffer)
                {
                    this.CheckGameClientComplete();
                },
                null
            ));
        }

        private void OnLoadGameClientFail(long code, string message, bool isNetworkError, bool isHttpError)
        {
            // The retry target is CheckUpdateGameClient, which counts running launchers again
            // before downloading.
            this.PopupNetworkError(this.CheckUpdateGameClient, code, message, isNetworkError, isHttpError);
        }

        private void OnLoadGameClientProgress(string message, float count, float total)
        {
            this.UpdateProgressBar(message, count, total);
        }

        private void OnReloadGameClientFromWebProgress(string message, float count, float total)
        {
            this.UpdateProgressBar(message, count, total);
        }

        private void PopupServerGameMaintain(string contactGameURL)
        {
            this.contactGameURL = contactGameURL;
            // Each blocking popup dims the background to dark gray, and its close handler restores
            // white.
            this.background.color = new Color32(64, 64, 64, 255);
            this.serverGameMaintainPopup.SetActive(true);
        }

        public void OnClickPopupServerGameMaintainButtonContact()
        {
            if (!string.IsNullOrEmpty(this.contactGameURL))
            {
                Application.OpenURL(this.contactGameURL);
            }
        }

        /// <summary>
        /// Closing this popup quits the launcher one frame later, as the other close handlers do.
        /// </summary>
        public void OnClickPopupServerGameMaintainButtonClose()
        {
            this.serverGameMaintainPopup.SetActive(false);
            this.background.color = new Color32(255, 255, 255, 255);

            this.WaitForSeconds(0, delegate ()
            {
                Application.Quit();
            }
            );
        }

        private void PopupClientLauncherVersionOlder(string contactGameURL)
        {
            this.contactGameURL = contactGameURL;
            this.background.color = new Color32(64, 64, 64, 255);
            this.clientLauncherVersionOlderPopup.SetActive(true);
        }

        public void OnClickPopupClientLauncherVersionOlderButtonDownload()
        {
            if (!string.IsNullOrEmpty(this.contactGameURL))
            {
                Application.OpenURL(this.contactGameURL);
            }
        }

        public void OnClickPopupClientLauncherVersionOlderButtonClose()
        {
            this.clientLauncherVersionOlderPopup.SetActive(false);
            this.background.color = new Color32(255, 255, 255, 255);

            this.WaitForSeconds(0, delegate ()
            {
                Application.Quit();
            }
            );
        }

        private void PopupClientLauncherRunning()
        {
            this.background.color = new Color32(64, 64, 64, 255);
            this.clientLauncherRunningPopup.SetActive(true);
        }

        public void OnClickPopupClientLauncherRunningButtonClose()
        {
            this.clientLauncherRunningPopup.SetActive(false);
            this.background.color = new Color32(255, 255, 255, 255);

            this.WaitForSeconds(0, delegate ()
            {
                Application.Quit();
            }
            );
        }

        private void PopupNetworkError(Action<ContentPath> checkUpdateAction, long code, string message, bool isNetworkError, bool isHttpError)
        {
            // The countdown starts before the popup shows; after fifteen consecutive automatic
            // tries it no longer starts, and only the button retries.
            this.StartTryAgainCount(this.buttonAgainText, Time.time);

            this.checkUpdateAction = checkUpdateAction;
            this.background.color = new Color32(64, 64, 64, 255);
            this.networkErrorPopup.SetActive(true);
        }

        public void OnClickPopupNetworkErrorButtonAgain(bool manual)
        {
            // This runs before the null check, so the countdown stops and the label is restored
            // even when no step is stored.
            this.ResetTryAgainCount(this.buttonAgainText, manual);
            if (this.checkUpdateAction == null) return;
            this.networkErrorPopup.SetActive(false);
            this.background.color = new Color32(255, 255, 255, 255);
            this.checkUpdateAction(LauncherSceneManager.PlatformPath);
        }

        public void OnClickPopupNetworkErrorButtonClose(bool manual)
        {
            this.ResetTryAgainCount(this.buttonAgainText, manual);
            this.networkErrorPopup.SetActive(false);
            this.background.color = new Color32(255, 255, 255, 255);

            this.WaitForSeconds(0, delegate ()
            {
                Application.Quit();
            }
            );
        }

        private void StartTryAgainCount(Text gui, float time)
        {
            // Pre-increment: the first failure makes the count 1, and the sixteenth exceeds
            // TRY_AGAIN_ATTEMPT, which leaves isPopupError false.
            if ((++this.popupErrorAttempt) > TRY_AGAIN_ATTEMPT) return;
            this.buttonAgainMessage = gui.text;
            this.popupErrorDelay = time + TRY_AGAIN_DELAY;
            this.isPopupError = true;
        }

        private void ResetTryAgainCount(Text gui, bool manual)
        { 
            this.isPopupError = false;
            this.popupErrorDelay = 0;
            gui.text = this.buttonAgainMessage;
            // Only a press by the player refills the automatic retry budget; automatic retries
            // keep counting.
            if (manual)
            {
                this.popupErrorAttempt = 0;
            }
        }

        private void UpdateTryAgainCount(Text gui, float time)
        {
            if (!this.isPopupError) return;
            // Example: a popup at Time.time 10 sets popupErrorDelay to 15; at 11.2 the label gets
            // " ( 4 )" (the ceiling of 3.8), and once time passes 15 the retry fires.
            if (time > this.popupErrorDelay)
            {
                this.OnClickPopupNetworkErrorButtonAgain(false);
            }
            else
            {
                gui.text = this.buttonAgainMessage + " ( " + Mathf.CeilToInt(this.popupErrorDelay - time) + " )";
            }
        }

        private void UpdateProgressBar(string message, float count, float total)
        {
            // The percentage is truncated to two decimals: count 1 and total 3 give
            // floor(3333.3)/100 = 33.33%. message itself forms the start of the format string,
            // ahead of the appended placeholder.
            this.progressBarText.text = string.Format(message + " ( {0:0.00}% )", Mathf.Floor(100.0f * 100.0f * count / total) / 100);
            // The fill width is the fraction count/total on the x scale, with the other axes kept
            // at 1.
            this.progressBarFill.localScale = new Vector3(count / total, 1, 1);
        }

        /// <summary>
        /// The callback runs on this component's coroutine, so it stops if this GameObject is
        /// deactivated or destroyed before the delay ends.
        /// </summary>
        private void WaitForSeconds(float seconds, Action callback)
        {
            this.StartCoroutine(this.OnWaitForSeconds(seconds, callback));
        }

        private IEnumerator OnWaitForSeconds(float seconds, Action callback)
        {
            if (seconds > 0)
            {
                yield return new WaitForSeconds(seconds);
            }
            else
            {
                // A zero or negative delay still waits one frame before the callback.
                yield return null;
            }
            callback();
        }
    }
}
