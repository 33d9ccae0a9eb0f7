// Stand-in of the Unity engine, which runs only inside its own player: just the members that src/,
// the start and the tests call, doing the engine's own work (objects and components, the frame loop,
// coroutines, Invoke, PlayerPrefs and scene loading).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only null gives false here, while in Unity a destroyed object also tests false.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;

        // Copies a GameObject with its components and their field values into the active scene.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.SetActive(source.activeSelf);
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            foreach (Component component in source.components.Skip(1))
            {
                copy.Attach((Component)component.MemberwiseClone());
            }
            return copy as T;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        public Transform parent;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity also runs Awake on first activation and calls OnEnable
        /// or OnDisable, so a script added while its object was inactive never gets Awake in this
        /// stub.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                Engine.Call(behaviour, "Awake");
            }
            return component;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.Start(this, null, routine);
        public void StartCoroutine(string methodName) => Engine.Start(this, methodName, (IEnumerator)Engine.Call(this, methodName));
        public void StartCoroutine(string methodName, object value) => Engine.Start(this, methodName, (IEnumerator)Engine.Call(this, methodName, value));
        // Stops only the coroutines started on this script under that name.
        public void StopCoroutine(string methodName) => Engine.routines.RemoveAll(r => r.owner == this && r.name == methodName);
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.time + time));
        public static void print(object message) => Console.WriteLine(message);
    }

    // The player's loop: frames of a fixed simulated step, the build list, and scene loading.
    public static class Engine
    {
        public const float step = 1 / 60f;
        public static readonly List<(string name, Action make)> scenes = new List<(string name, Action make)>();
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour owner, string method, double at)>();
        internal static double time, fixedTime;
        internal static int frame;
        internal static string activeScene;
        static (int index, AsyncOperation operation)? pending;

        // The scene loaded next clears the objects, coroutines and Invokes.
        public static void Reset()
        {
            pending = null;
            time = fixedTime = 0;
            Time.timeScale = 1;
            Application.hasQuit = false;
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / step); i > 0 && !Application.hasQuit; i--)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            if (pending is var (index, operation))
            {
                pending = null;
                LoadNow(index);
                if (operation != null)
                {
                    operation.isDone = true;
                }
            }
            frame++;
            double delta = step * Time.timeScale;
            time += delta;
            foreach (MonoBehaviour behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            // FixedUpdate runs once per 0.02 s of scaled time, so never while timeScale is 0.
            for (fixedTime += delta; fixedTime >= 0.02; fixedTime -= 0.02)
            {
                Live().ForEach(b => Call(b, "FixedUpdate"));
            }
            Live().ForEach(b => Call(b, "Update"));
            foreach (var invoke in invokes.Where(i => i.at <= time).ToList())
            {
                invokes.Remove(invoke);
                Call(invoke.owner, invoke.method);
            }
            foreach (Routine routine in routines.ToList())
            {
                if (routines.Contains(routine) && routine.Ready())
                {
                    routine.Step();
                }
            }
        }

        static List<MonoBehaviour> Live() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        // As in the engine, a scene loads when the next frame begins.
        internal static void Load(int index, AsyncOperation operation) => pending = (index, operation);

        static void LoadNow(int index)
        {
            objects.Clear();
            routines.Clear();
            invokes.Clear();
            activeScene = scenes[index].name;
            scenes[index].make();
        }

        internal static object Call(MonoBehaviour behaviour, string method, params object[] args)
        {
            if (!behaviour.gameObject.activeInHierarchy)
            {
                return null;
            }
            try
            {
                return behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return null;
            }
        }

        // A coroutine runs at once up to its first yield.
        internal static void Start(MonoBehaviour owner, string name, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, name = name, body = body };
            routines.Add(routine);
            routine.Step();
        }
    }

    internal class Routine
    {
        public MonoBehaviour owner;
        public string name;
        public IEnumerator body;
        double wake;
        int stepped;

        // null or 0 goes on next frame, WaitForSeconds after that much scaled time, an AsyncOperation when done.
        public bool Ready() => owner.gameObject.activeInHierarchy && Engine.frame > stepped && Engine.time >= wake - 1e-9
            && !(body.Current is AsyncOperation operation && !operation.isDone);

        public void Step()
        {
            stepped = Engine.frame;
            if (!body.MoveNext())
            {
                Engine.routines.Remove(this);
            }
            else if (body.Current is WaitForSeconds wait)
            {
                wake = Engine.time + wait.seconds;
            }
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        public bool isDone;
    }

    public static class Time
    {
        public static float timeScale = 1;
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static bool hasQuit;
        /// <summary>
        /// Only prints, where Unity opens the address.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open URL " + url);
        /// <summary>
        /// Unity ends the player; here a flag is set that Engine.Run and the host's input loop
        /// check.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("quit");
            hasQuit = true;
        }
    }

    // Kept in a plain file beside the program, so that they last from one run to the next.
    public static class PlayerPrefs
    {
        static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, int> prefs;
        static Dictionary<string, int> Prefs => prefs ??= File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static int GetInt(string key) => Prefs.GetValueOrDefault(key);
        public static void SetInt(string key, int value)
        {
            Prefs[key] = value;
            File.WriteAllLines(path, Prefs.Select(p => p.Key + "=" + p.Value));
        }
        public static void DeleteAll()
        {
            Prefs.Clear();
            File.Delete(path);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
        /// <summary>
        /// The maximum is never returned here, while Unity's float Range includes it.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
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
        /// <summary>
        /// Prints floats in full, as in (2, 0, 10), unlike Unity, which prints a fixed number of
        /// decimals.
        /// </summary>
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspectorAttribute : Attribute { }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any camera on any object, even an inactive or disabled one, while Unity returns the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public int oneShots;
        public void PlayOneShot(AudioClip clip) => oneShots++;
    }

    public class AudioClip : Object { }

    public class Texture : Object { }

    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public void SetTexture(string propertyName, Texture value) => textures[propertyName] = value;
        public Texture GetTexture(string propertyName) => textures.GetValueOrDefault(propertyName);
    }
}
