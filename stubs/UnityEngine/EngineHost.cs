// Stand-in for the Unity player's main loop: EngineHost is what the host (Player, tests) calls to run frames.
// Also the coroutine machinery (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame) and the
// MonoBehaviour messages (Awake, OnEnable, Start, Update, FixedUpdate, OnDisable, OnDestroy, OnApplicationPause),
// found by reflection on public and private methods, like Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string methodName;
        internal bool done;
        internal object waitFor;
        internal int resumeFrame;
        internal float resumeTime;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Forgets every GameObject, MonoBehaviour and coroutine; reloads PlayerPrefs; Time restarts.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            Time.Restart();
            Input.Clear();
            Microphone.Reset();
            PlayerPrefs.Reload();
        }

        /// <summary>One frame: Time advances, Start of new behaviours, Update, coroutines step, FixedUpdate, one-frame input cleared.</summary>
        public static void Frame()
        {
            // Unlike Unity, which runs FixedUpdate on a fixed timestep before Update (zero or
            // several times a frame), this loop sends FixedUpdate exactly once per frame, after
            // Update and the coroutine step.
            Time.NextFrame();
            Input.BeginFrame();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                if (IsReady(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled) Send(mb, "FixedUpdate");
            Input.EndFrame();
        }

        /// <summary>Input.GetKeyUp(key) is true during the next Frame() only.</summary>
        public static void KeyUp(KeyCode key) { Input.Press(key); }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour, as Unity does when the app goes to/from background.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.isActiveAndEnabled) Send(mb, "OnApplicationPause", paused);
        }

        internal static void AddBehaviour(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy && !mb.enabledSent)
            {
                mb.enabledSent = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.enabledSent) return;
            mb.enabledSent = false;
            Send(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (enabled) Wake(mb); else Disable(mb);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (GameObject g in WithChildren(go))
            {
                if (g != go && !g.activeSelf) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (active) Wake(mb);
                    else
                    {
                        Disable(mb);
                        foreach (Coroutine co in coroutines)
                            if (ReferenceEquals(co.owner, mb)) co.done = true;
                    }
                }
            }
        }

        private static List<GameObject> WithChildren(GameObject go)
        {
            List<GameObject> list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform t in list[i].transform.children) list.Add(t.gameObject);
            return list;
        }

        /// <summary>
        /// Unity delays the actual destruction until after the current Update loop; here the
        /// object, its components and its children are marked destroyed and unregistered at once,
        /// with OnDisable and OnDestroy sent during the call.
        /// </summary>
        internal static void DestroyObject(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in WithChildren(go))
                {
                    foreach (Component c in g.components.ToArray()) DestroyComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.SetParent(null);
            }
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                if (mb.awoken) Send(mb, "OnDestroy");
                behaviours.Remove(mb);
                foreach (Coroutine co in coroutines)
                    if (ReferenceEquals(co.owner, mb)) co.done = true;
            }
            c.destroyed = true;
        }

        // ---- messages ----

        private static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMessage(mb.GetType(), message, args.Length);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                LogException(mb.GetType().Name + "." + message, e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            if (messageCache.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == message && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            messageCache[(type, message)] = found;
            return found;
        }

        internal static void LogException(string where, Exception e)
        {
            // Exceptions from messages and coroutines go to standard error here, not to Unity's
            // log through Debug.
            Console.Error.WriteLine("Exception in " + where + ": " + e);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { routine = routine, owner = owner, methodName = MethodNameOf(routine) };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c) { c.done = true; }

        // the compiler names an iterator's class "<Method>d__N"
        private static string MethodNameOf(IEnumerator routine)
        {
            string n = routine.GetType().Name;
            int open = n.IndexOf('<'), close = n.IndexOf('>');
            return open >= 0 && close > open ? n.Substring(open + 1, close - open - 1) : n;
        }

        private static bool IsReady(Coroutine c)
        {
            object w = c.waitFor;
            if (w is Coroutine inner) return inner.done;
            if (w is WWW www) return www.isDone;
            if (w is AsyncOperation op) return op.isDone;
            if (w is WaitForSeconds) return Time.time >= c.resumeTime;
            // WaitForEndOfFrame, null and any other yielded value all resume on the next Frame()
            // here, whereas Unity resumes a WaitForEndOfFrame at the end of the same frame.
            return Time.frameCount >= c.resumeFrame;
        }

        // like Unity, a coroutine waiting for this one goes on at once
        private static void Finish(Coroutine c)
        {
            c.done = true;
            foreach (Coroutine waiting in coroutines.ToArray())
                if (!waiting.done && ReferenceEquals(waiting.waitFor, c)) Advance(waiting);
        }

        private static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    Finish(c);
                    return;
                }
            }
            catch (Exception e)
            {
                LogException("coroutine " + c.owner.GetType().Name + "." + c.methodName, e);
                Finish(c);
                return;
            }
            object y = c.routine.Current;
            if (y is IEnumerator nested) y = StartCoroutine(c.owner, nested);
            c.waitFor = y;
            c.resumeFrame = Time.frameCount + 1;
            if (y is WaitForSeconds ws) c.resumeTime = Time.time + ws.seconds;
        }
    }
}
