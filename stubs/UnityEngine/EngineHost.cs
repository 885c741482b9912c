// Stand-in for the Unity engine: the player loop, messages and coroutines, driven by a host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.AI;
using UnityEngine.Profiling;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static Dictionary<string, int> layers = new Dictionary<string, int>();
        internal static HashSet<string> keys = new HashSet<string>(), pending = new HashSet<string>();
        internal static bool playing;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string warnedLog;

        // Clears the whole engine state so that a new scene can be built.
        public static void Reset()
        {
            foreach (var g in objects)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            objects.Clear();
            routines.Clear();
            layers.Clear();
            keys.Clear();
            pending.Clear();
            playing = false;
            Time.Reset();
            Screen.width = 1920;
            Screen.height = 1080;
            Profiler.enabled = Profiler.enableBinaryLog = false;
            Profiler.logFile = warnedLog = null;
            RenderTexture.active = null;
            QualitySettings.shadows = ShadowQuality.All;
        }

        // Scene load: Awake and OnEnable for every active scene object, in creation order.
        public static void LoadScene()
        {
            playing = true;
            foreach (var g in objects.ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && !b.awoken && g.activeInHierarchy) Wake(b);
        }

        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            keys.Clear();
            keys.UnionWith(pending);
            pending.Clear();
            for (bool any = true; any;)
            {
                any = false;
                foreach (var b in Behaviours())
                    if (b.awoken && !b.started && b.enabled && b.gameObject.activeInHierarchy)
                    {
                        b.started = any = true;
                        Send(b, "Start");
                    }
            }
            // Only Start and Update reach behaviours each frame, whereas Unity also sends
            // FixedUpdate and LateUpdate.
            foreach (var b in Behaviours())
                if (b.started && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
            foreach (var c in routines.ToArray())
                if (!c.done && c.Ready()) c.Step();
            foreach (var g in objects.ToArray())
                foreach (var c in g.components)
                    if (c is NavMeshAgent a && a.enabled && g.activeInHierarchy) a.Move();
            foreach (var c in routines.FindAll(r => r.wait is WaitForEndOfFrame))
                if (!c.done && c.wait is WaitForEndOfFrame) c.Step();
            routines.RemoveAll(r => r.done);
            if (Profiler.enabled && Profiler.enableBinaryLog && !string.IsNullOrEmpty(Profiler.logFile))
            {
                try
                {
                    File.AppendAllText(Profiler.logFile, "frame " + Time.frameCount + " time " + Time.time + " deltaTime " + Time.deltaTime + "\n");
                }
                catch (IOException e)
                {
                    if (warnedLog != Profiler.logFile) Debug.LogWarning(e.Message);
                    warnedLog = Profiler.logFile;
                }
            }
            keys.Clear();
        }

        public static void Quit()
        {
            // Only OnApplicationQuit is sent. Unity then also sends OnDisable and OnDestroy as the
            // scene is torn down.
            foreach (var b in Behaviours())
                if (b.gameObject.InScene) Send(b, "OnApplicationQuit");
        }

        // The object and everything under it leave the scene: no messages, not found.
        public static void MakePrefab(GameObject go) { go.prefab = true; }

        public static void DeclareLayer(string name, int index) { layers[name] = index; }

        // Keys held and pressed in the next frame only.
        public static void SetKeys(IEnumerable<string> names)
        {
            foreach (var n in names) pending.Add(n.ToLowerInvariant());
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in objects)
                foreach (var c in g.components)
                    if (c is MonoBehaviour m) list.Add(m);
            return list;
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        // Sends OnEnable (with a first Awake) or OnDisable through the active part of the hierarchy.
        internal static void Activate(GameObject g, bool on)
        {
            foreach (var c in g.components.ToArray())
            {
                if (!(c is Behaviour b)) continue;
                if (on)
                {
                    if (g.activeInHierarchy) Wake(b);
                }
                else
                {
                    if (b.awoken && b.enabled) Send(b, "OnDisable");
                    b.Off();
                    Stop(b, true);
                }
            }
            foreach (var t in g.transform.children.ToArray())
                if (t.gameObject.activeSelf) Activate(t.gameObject, on);
        }

        internal static void Stop(Behaviour owner, bool invokes)
        {
            foreach (var c in routines)
                if (ReferenceEquals(c.owner, owner) && (invokes || !c.invoke)) c.done = true;
        }

        // The parameterless method of that name on the most derived class that declares one.
        internal static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            return m;
        }

        // Calls a message; an exception is logged and the loop goes on.
        internal static void Send(Behaviour b, string name)
        {
            var m = Method(b.GetType(), name);
            if (m == null) return;
            try
            {
                // Any message that returns an IEnumerator starts a coroutine here. Unity does so
                // for Start but not for Awake or Update.
                if (m.Invoke(b, null) is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This is always true, so a coroutine that yields an operation resumes in the next frame.
        /// A Unity operation reports isDone only when its work has finished.
        /// </summary>
        public virtual bool isDone { get { return true; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, invoke;
        internal object wait;
        internal int frame;
        internal double until;

        // Resumes no earlier than the frame after the yield.
        internal bool Ready()
        {
            if (Time.frameCount <= frame) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.t + 1e-5 >= until;
                case WaitForSecondsRealtime _: return Time.realtime + 1e-5 >= until;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                case WaitForEndOfFrame _: return false;
                default: return true;
            }
        }

        // Runs to the next yield; a yielded IEnumerator runs nested until it ends.
        internal void Step()
        {
            try
            {
                while (!done)
                {
                    var top = stack.Peek();
                    bool more = top.MoveNext();
                    if (done) return;
                    if (!more)
                    {
                        stack.Pop();
                        if (stack.Count == 0) done = true;
                        continue;
                    }
                    wait = top.Current;
                    if (wait is IEnumerator e) { stack.Push(e); continue; }
                    frame = Time.frameCount;
                    if (wait is WaitForSeconds w) until = Time.t + w.seconds;
                    if (wait is WaitForSecondsRealtime r) until = Time.realtime + r.seconds;
                    return;
                }
            }
            catch (Exception e)
            {
                done = true;
                EngineHost.LogException(e);
            }
        }
    }
}
