// Stand-in for Unity's player loop, time, input and scene loading. The host (the example or a test)
// registers its scene builders in Engine.scenes and runs one Engine.Frame call a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float since;
        }

        internal class Invoke
        {
            public MonoBehaviour owner;
            public string method;
            public float next;
            public float rate;
        }

        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly List<Invoke> invokes = new List<Invoke>();
        internal static readonly List<(GameObject target, float time)> doomed = new List<(GameObject, float)>();
        internal static string sceneToLoad;

        // An asset outside the scene: it gets no Awake, Start or Update, and no Find returns it.
        public static GameObject Prefab(string name)
        {
            return new GameObject(name, true);
        }

        public static void Frame(float deltaTime, params KeyCode[] keys)
        {
            Time.frameCount++;
            // Unity clamps deltaTime to Time.maximumDeltaTime; here a long pause between frames
            // arrives whole.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.keys = keys;
            foreach (MonoBehaviour behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Live())
            {
                Call(behaviour, "Update");
            }
            foreach (Routine routine in routines.ToArray().Where(r => r.frame < Time.frameCount && Ready(r)))
            {
                Step(routine);
            }
            foreach (Invoke invoke in invokes.ToArray().Where(i => Time.time >= i.next))
            {
                if (invokes.Contains(invoke))
                {
                    invoke.next += invoke.rate;
                    Call(invoke.owner, invoke.method);
                }
            }
            foreach (MonoBehaviour behaviour in Live())
            {
                Call(behaviour, "LateUpdate");
            }
            foreach (Camera camera in Object.FindObjectsOfType<Camera>())
            {
                RenderTexture image = new RenderTexture();
                foreach (Component effect in camera.gameObject.components.ToArray())
                {
                    RenderTexture next = new RenderTexture();
                    if (Call(effect, "OnRenderImage", image, next))
                    {
                        image = next;
                    }
                }
                camera.activeTexture = image;
            }
            foreach (var death in doomed.ToArray().Where(d => Time.time >= d.time))
            {
                doomed.Remove(death);
                Kill(death.target);
            }
            if (sceneToLoad != null)
            {
                SceneManager.activeScene.name = sceneToLoad;
                sceneToLoad = null;
                foreach (GameObject obj in objects.ToArray())
                {
                    Kill(obj);
                }
                if (scenes.TryGetValue(SceneManager.activeScene.name, out Action build))
                {
                    build();
                }
            }
        }

        private static IEnumerable<MonoBehaviour> Live()
        {
            // Checks only the object's own active flag; Unity also skips disabled behaviours and
            // behaviours under an inactive parent.
            return Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.gameObject.activeSelf);
        }

        // Lifecycle and message methods are found by name, private ones included, as the engine does.
        internal static bool Call(Component target, string method, params object[] args)
        {
            MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            info?.Invoke(target, info.GetParameters().Length == 0 ? null : args);
            return info != null;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Step(routine);
        }

        private static void Step(Routine routine)
        {
            routine.frame = Time.frameCount;
            routine.since = Time.time;
            if (!routine.body.MoveNext())
            {
                routines.Remove(routine);
            }
        }

        private static bool Ready(Routine routine)
        {
            switch (routine.body.Current)
            {
                case WaitForSeconds wait:
                    return Time.time - routine.since >= wait.seconds;
                case WaitUntil until:
                    return until.predicate();
                default:
                    return true;
            }
        }

        // Destroys a scene object and its children; harmless on one already destroyed.
        private static void Kill(GameObject obj)
        {
            if (!objects.Remove(obj))
            {
                return;
            }
            routines.RemoveAll(r => r.owner.gameObject == obj);
            invokes.RemoveAll(i => i.owner.gameObject == obj);
            foreach (Component component in obj.components)
            {
                Call(component, "OnDestroy");
            }
            foreach (Transform child in obj.transform.children.ToArray())
            {
                Kill(child.gameObject);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        Return,
        Space,
        LeftArrow,
        RightArrow
    }

    // The frame's keys count as held and as pressed in that frame.
    public static class Input
    {
        internal static KeyCode[] keys = new KeyCode[0];

        public static bool anyKeyDown => keys.Length > 0;

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return GetKey(key);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    // A loaded scene replaces the current one at the end of the frame.
    public static class SceneManager
    {
        internal static Scene activeScene;

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }

        public static void LoadSceneAsync(string sceneName)
        {
            // Unity's LoadSceneAsync returns an AsyncOperation and loads over several frames; here
            // it returns nothing and swaps at the end of the frame like LoadScene.
            LoadScene(sceneName);
        }
    }
}
