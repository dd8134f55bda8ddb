// Stand-in for the Unity player loop and UnityEngine.SceneManagement: scenes are builders that the
// host registers by name, and each frame calls Start, steps coroutines and tweens, then carries out
// the destroys and the scene load asked for during the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Builds a scene's objects in code; registered by the host per scene name.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        internal static readonly List<DG.Tweening.Tweener> tweens = new List<DG.Tweening.Tweener>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly HashSet<GameObject> doomed = new HashSet<GameObject>();
        static string pendingScene;
        internal static string activeScene = "";
        internal static double scaledClock, realClock;

        /// <summary>Runs one frame of the given real length.</summary>
        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            scaledClock += Time.deltaTime;
            realClock += seconds;
            CallStart();
            foreach (Routine routine in routines.ToList())
                if (!routine.stopped && routine.Ready && (!routine.owner || !routine.owner.gameObject.activeInHierarchy || !routine.Step()))
                    routine.stopped = true;
            routines.RemoveAll(r => r.stopped);
            foreach (DG.Tweening.Tweener tween in tweens.ToList())
                if (!tween.Advance(Time.deltaTime, seconds))
                    tweens.Remove(tween);
            foreach (GameObject g in doomed.SelectMany(d => d.Descendants()).ToList())
            {
                g.destroyed = true;
                objects.Remove(g);
            }
            foreach (GameObject g in doomed)
                g.transform.SetParent(null);
            doomed.Clear();
            if (pendingScene != null)
                BuildScene();
            CallStart();
        }

        /// <summary>Lets the given real seconds pass in frames of a thirtieth of a second.</summary>
        public static void Run(float seconds)
        {
            for (float left = seconds; left > 1e-4f; left -= 1 / 30f)
                Frame(Math.Min(left, 1 / 30f));
        }

        internal static void Destroy(GameObject g) => doomed.Add(g);

        internal static void LoadScene(string name)
        {
            if (Scenes.ContainsKey(name))
                pendingScene = name;
            else
                Debug.Log("Scene '" + name + "' couldn't be loaded: it is not registered.");
        }

        // Loading replaces every object; static fields are left as they are.
        static void BuildScene()
        {
            foreach (GameObject g in objects)
                g.destroyed = true;
            objects.Clear();
            unstarted.Clear();
            routines.Clear();
            tweens.Clear();
            activeScene = pendingScene;
            pendingScene = null;
            Scenes[activeScene]();
        }

        static void CallStart()
        {
            foreach (MonoBehaviour behaviour in unstarted.Where(b => b.gameObject.activeInHierarchy).ToList())
            {
                unstarted.Remove(behaviour);
                behaviour.GetType().GetMethod("Start", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                    ?.Invoke(behaviour, null);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            if (routine.Step())
                routines.Add(routine);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Routine routine in routines.Where(r => r.owner == owner))
                routine.stopped = true;
        }

        sealed class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator body;
            internal bool stopped, realtime;
            double until = double.MinValue;

            internal bool Ready => (realtime ? realClock : scaledClock) >= until - 1e-6;

            // Advances to the next yield and reads its wait; false once the routine is finished.
            internal bool Step()
            {
                if (!body.MoveNext())
                    return false;
                realtime = body.Current is WaitForSecondsRealtime;
                until = body.Current is WaitForSeconds w ? scaledClock + w.seconds
                      : body.Current is WaitForSecondsRealtime r ? realClock + r.seconds
                      : double.MinValue;
                return true;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() => Engine.objects.Where(g => g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        /// <summary>The load happens at the end of the current frame.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
