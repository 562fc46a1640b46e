// Stand-in for the Unity engine (UnityEngine): not the engine, only the members that the scripts
// call and a player loop that runs them on one main thread, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled { get; set; } = true;

        internal bool started;

        // As in the engine, the routine runs at once up to its first yield.
        public void StartCoroutine(IEnumerator routine)
        {
            PlayerLoop.StartCoroutine(routine);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            PlayerLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            this.components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)this.components.Find((Component component) => component is T);
        }

        public void SetActive(bool value)
        {
            this.activeSelf = value;
        }

        public static GameObject Find(string name)
        {
            return PlayerLoop.objects.Find((GameObject target) => target.activeSelf && target.name == name);
        }
    }

    /// <summary>
    /// The host's player loop: Start once before the first Update, Update every frame, then the
    /// coroutines whose wait is over. Time.time is the time at the start of the frame.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        private static Stopwatch clock = Stopwatch.StartNew();
        internal static float time;
        internal static bool quit;

        /// <summary>Drops every object and coroutine and starts the clock again, as loading a new scene.</summary>
        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            clock = Stopwatch.StartNew();
            time = 0f;
            quit = false;
        }

        /// <summary>Runs frames until Application.Quit().</summary>
        public static void Run()
        {
            while (Update())
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>Runs one frame; false once Application.Quit() was called.</summary>
        public static bool Update()
        {
            time = (float)clock.Elapsed.TotalSeconds;
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject gameObject in objects.ToArray())
            {
                foreach (Component component in gameObject.components)
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && behaviour.enabled && gameObject.activeSelf)
                    {
                        behaviours.Add(behaviour);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.FindAll((MonoBehaviour target) => !target.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            foreach (IEnumerator routine in coroutines.ToArray())
            {
                if (!Waiting(routine.Current) && !Advance(routine))
                {
                    coroutines.Remove(routine);
                }
            }
            return !quit;
        }

        internal static void StartCoroutine(IEnumerator routine)
        {
            if (Advance(routine))
            {
                coroutines.Add(routine);
            }
        }

        private static bool Waiting(object current)
        {
            WaitForSeconds seconds = current as WaitForSeconds;
            UnityWebRequestAsyncOperation operation = current as UnityWebRequestAsyncOperation;
            return (seconds != null && time < seconds.until) || (operation != null && !operation.webRequest.isDone);
        }

        // An exception ends its coroutine and is logged, as the engine does; the loop goes on.
        private static bool Advance(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                return false;
            }
        }

        private static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                Console.Error.WriteLine(exception.InnerException);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class WaitForSeconds
    {
        internal readonly float until;

        public WaitForSeconds(float seconds)
        {
            this.until = Time.time + seconds;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    /// <summary>The display's modes are the host's: the start sets them.</summary>
    public static class Screen
    {
        public static Resolution[] resolutions { get; set; } = new Resolution[0];
    }

    public static class Application
    {
        /// <summary>The host sets the version it runs.</summary>
        public static string version { get; set; }

        public static void Quit()
        {
            PlayerLoop.quit = true;
        }

        /// <summary>Stands in for the browser: prints the URL.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class Time
    {
        public static float time { get { return PlayerLoop.time; } }
    }

    public static class Mathf
    {
        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static float Floor(float f)
        {
            return (float)Math.Floor(f);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class RectTransform : Component
    {
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; private set; }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            this.bytes = bytes;
        }
    }

    /// <summary>
    /// The engine's bundle format can't be had here: a bundle of this stand-in is a UTF-8 JSON
    /// object of asset name to text.
    /// </summary>
    public class AssetBundle : Object
    {
        private Dictionary<string, string> assets;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                Dictionary<string, string> assets = JsonSerializer.Deserialize<Dictionary<string, string>>(binary);
                return assets == null ? null : new AssetBundle { assets = assets };
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public Object LoadAsset(string name)
        {
            return this.LoadAsset<Object>(name);
        }

        /// <summary>An AssetBundleManifest is read from the asset's text; any other asset is a TextAsset.</summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            string text;
            if (this.assets == null || !this.assets.TryGetValue(name, out text))
            {
                return null;
            }
            if (typeof(T) == typeof(AssetBundleManifest))
            {
                return (T)(Object)new AssetBundleManifest(JsonSerializer.Deserialize<Dictionary<string, string[]>>(text));
            }
            return new TextAsset(name, Encoding.UTF8.GetBytes(text)) as T;
        }

        public Object[] LoadAllAssets()
        {
            return this.LoadAllAssets<Object>();
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (string name in this.assets.Keys)
            {
                T asset = this.LoadAsset<T>(name);
                if (asset != null)
                {
                    list.Add(asset);
                }
            }
            return list.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            this.assets = null;
        }
    }

    /// <summary>Read from a JSON object of bundle name to its direct dependencies.</summary>
    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, string[]> dependencies;

        internal AssetBundleManifest(Dictionary<string, string[]> dependencies)
        {
            this.dependencies = dependencies;
        }

        public string[] GetDirectDependencies(string assetBundleName)
        {
            string[] result;
            return this.dependencies.TryGetValue(assetBundleName, out result) ? result : new string[0];
        }
    }

    /// <summary>Built-in data: Assets/Resources/&lt;path&gt;.bytes under the working directory, as a TextAsset.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine("Assets", "Resources", path + ".bytes");
            return File.Exists(file) ? new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file)) as T : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // Only there for the scripts' using directive.
    public static class SceneManager
    {
    }
}
