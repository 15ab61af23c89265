// Stand-in of the Unity engine for running the game's scripts without the engine.
// Engine is not an engine API: it is the stand-in's own handle for the host and the tests
// (frames, input, scene builders, the list of objects, pause and quit, the output sink).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Facebook")]

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            internal readonly MonoBehaviour owner;
            internal readonly string methodName;
            internal readonly float rate;
            internal double due;
            internal bool cancelled;

            internal Invocation(MonoBehaviour owner, string methodName, double due, float rate)
            {
                this.owner = owner;
                this.methodName = methodName;
                this.due = due;
                this.rate = rate;
            }
        }

        const double Epsilon = 1e-6;
        const int Seed = 12345;

        // Every object not yet destroyed, prefabs included, in creation order.
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object target, double due)> destroys = new List<(Object, double)>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static long frame;
        internal static string sceneName = "";
        internal static string pendingScene;
        static bool inEndOfFrame;

        // Lets the Facebook stand-in clear its state with the world.
        internal static event Action Cleared;

        /// <summary>
        /// Game time here is the frame count at a fixed 60 frames a second, so WaitForSeconds,
        /// Invoke and delayed Destroy land on whole frames; in Unity they follow Time.time, which
        /// moves by each frame's real length.
        /// </summary>
        internal static double Now => frame / 60.0;

        // Where every printed line goes: logs, sounds, animations, analytics, URLs, Java calls.
        public static Action<string> Print = Console.WriteLine;

        public static bool HasQuit { get; private set; }

        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            builders.Clear();
            frame = 0;
            sceneName = "";
            pendingScene = null;
            inEndOfFrame = false;
            Input.Clear();
            Random.InitState(Seed);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            HasQuit = false;
            Cleared?.Invoke();
        }

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        // A blank object kept out of the scene, as the engine keeps prefab assets.
        public static GameObject Prefab(string name) => new GameObject(name) { isPrefab = true };

        // The touches of the next frame (cleared after it).
        public static void SetTouches(params Touch[] touches)
        {
            Input.touches.Clear();
            Input.touches.AddRange(touches);
        }

        // A key released during the next frame.
        public static void KeyUp(KeyCode key) => Input.keysUp.Add(key);

        // The scene's live objects, kept ones included, in creation order.
        public static List<GameObject> Objects() => objects.FindAll(go => !go.InPrefab);

        public static void Pause(bool paused)
        {
            foreach (var b in Behaviours())
                if (b.awoken && !b.destroyed) Send(b, "OnApplicationPause", paused);
        }

        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (var b in Behaviours())
                if (b.awoken && !b.destroyed) Send(b, "OnApplicationQuit");
        }

        public static void Run(float seconds)
        {
            long frames = (long)Math.Round(seconds * 60.0);
            for (long i = 0; i < frames; i++) Frame();
        }

        public static void Frame()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.Live) AwakeObject(go);

            for (int pass = 0; pass < 10; pass++)
            {
                var starting = Behaviours().FindAll(b => b.awoken && !b.started && b.Runs);
                if (starting.Count == 0) break;
                foreach (var b in starting)
                {
                    if (b.started || !b.Runs) continue;
                    b.started = true;
                    Send(b, "Start");
                }
            }

            foreach (var b in Behaviours())
                if (b.started && b.Runs) Send(b, "Update");

            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!OwnerRuns(c)) c.done = true;
                else if (c.wait == Coroutine.Wait.NextFrame && c.readyFrame <= frame) Step(c);
                else if (c.wait == Coroutine.Wait.Seconds && c.readyFrame <= frame && Now >= c.until - Epsilon) Step(c);
            }

            foreach (var i in invokes.ToArray())
            {
                if (!Object.Alive(i.owner)) { i.cancelled = true; continue; }
                if (Now < i.due - Epsilon) continue;
                if (i.rate > 0f) i.due += i.rate; else i.cancelled = true;
                Send(i.owner, i.methodName);
            }
            invokes.RemoveAll(i => i.cancelled);

            // End of the frame.
            inEndOfFrame = true;
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.wait != Coroutine.Wait.EndOfFrame || c.readyFrame > frame) continue;
                if (!OwnerRuns(c)) c.done = true; else Step(c);
            }

            foreach (var d in destroys.ToArray())
            {
                if (d.due > Now + Epsilon) continue;
                destroys.Remove(d);
                DestroyNow(d.target);
            }

            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
            inEndOfFrame = false;

            coroutines.RemoveAll(c => c.done);
            Input.Clear();
            frame++;
        }

        static void LoadSceneNow(string name)
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parentTransform is null && !go.isPrefab && !go.kept) DestroyNow(go);
            sceneName = name;
            if (builders.TryGetValue(name, out var build))
            {
                try { build(); }
                catch (Exception e) { Report("scene " + name, e); }
            }
            else Print("[scene] no scene named " + name + ": an empty scene is loaded");
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects)
                if (!go.InPrefab)
                    foreach (var c in go.components)
                        if (c is MonoBehaviour b && !b.destroyed) list.Add(b);
            return list;
        }

        internal static void DestroyNow(Object target)
        {
            if (!Object.Alive(target)) return;
            if (target is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components) c.destroyed = true;
                go.transform.Link(null);
                objects.Remove(go);
            }
            else if (target is Component c)
            {
                // Unity refuses to destroy a Transform and logs an error; here the request is
                // dropped without any message.
                if (c is Transform) return;
                c.gameObject.components.Remove(c);
            }
            target.destroyed = true;
        }

        // Awake for the not yet awoken behaviours of an object newly active in the scene, then its children.
        internal static void AwakeTree(GameObject go)
        {
            if (go.destroyed || !go.Live) return;
            AwakeObject(go);
            foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        static void AwakeObject(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b && !b.awoken && !b.destroyed && go.Live) Awake(b);
        }

        internal static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
        }

        internal static void StopCoroutinesIn(GameObject go)
        {
            foreach (var c in coroutines)
                if (!c.done && IsInside(c.owner.gameObject, go)) c.done = true;
        }

        static bool IsInside(GameObject go, GameObject ancestor)
        {
            for (var t = go.transform; t is not null; t = t.parentTransform)
                if (ReferenceEquals(t.gameObject, ancestor)) return true;
            return false;
        }

        static bool OwnerRuns(Coroutine c) => !c.owner.destroyed && c.owner.gameObject.activeInHierarchy;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Print("[log] Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        // Runs the coroutine up to its next yield and notes what it waits for.
        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Report(c.owner.GetType().Name + " coroutine", e); more = false; }
            if (!more)
            {
                c.done = true;
                foreach (var w in coroutines.ToArray())
                    if (!w.done && w.wait == Coroutine.Wait.Coroutine && w.waitFor == c && OwnerRuns(w)) Step(w);
                return;
            }
            c.readyFrame = frame + 1;
            switch (c.routine.Current)
            {
                case WaitForEndOfFrame _:
                    c.wait = Coroutine.Wait.EndOfFrame;
                    c.readyFrame = inEndOfFrame ? frame + 1 : frame;
                    break;
                case WaitForSeconds w:
                    c.wait = Coroutine.Wait.Seconds;
                    c.until = Now + w.seconds;
                    break;
                case Coroutine other when !other.done:
                    c.wait = Coroutine.Wait.Coroutine;
                    c.waitFor = other;
                    break;
                default:
                    c.wait = Coroutine.Wait.NextFrame;
                    break;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            if (methods.TryGetValue((type, name, parameterCount), out var found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameterCount) { found = m; break; }
                if (found != null) break;
            }
            methods[(type, name, parameterCount)] = found;
            return found;
        }

        // Calls a message method (Awake, Start, Update, ...) if the behaviour's class has one.
        static void Send(MonoBehaviour b, string name, params object[] args)
        {
            var m = FindMethod(b.GetType(), name, args.Length);
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Report(b.GetType().Name + "." + name, e.InnerException); }
        }

        // An exception in a script is printed and the frame goes on, as in the engine.
        static void Report(string where, Exception e)
        {
            // Only the first line of the stack trace is printed, while Unity's log shows the whole
            // trace.
            string at = e.StackTrace?.Split('\n')[0].Trim() ?? "";
            Print("[exception] " + where + ": " + e.GetType().Name + ": " + e.Message + " " + at);
        }
    }
}
