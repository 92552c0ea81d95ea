// Stand-in for the Unity engine: the scene of live objects, the script life cycle and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Host;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitFor;
        private float resumeTime;
        private int stepFrame;
        private List<Coroutine> waiters;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            this.owner = owner;
            this.root = root;
            this.methodName = methodName;
            stack.Push(root);
            Scene.coroutines.Add(this);
        }

        internal bool Ready()
        {
            if (done || stepFrame == Time.frameCount)
            {
                return false;
            }
            WaitForSeconds seconds = waitFor as WaitForSeconds;
            if (seconds != null)
            {
                return Time.time >= resumeTime;
            }
            WWW www = waitFor as WWW;
            if (www != null)
            {
                return www.isDone;
            }
            Coroutine co = waitFor as Coroutine;
            if (co != null)
            {
                return co.done;
            }
            AsyncOperation op = waitFor as AsyncOperation;
            if (op != null)
            {
                return op.isDone;
            }
            return true;
        }

        internal void Step()
        {
            stepFrame = Time.frameCount;
            waitFor = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        ResumeWaiters();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    stack.Push(nested);
                    continue;
                }
                waitFor = current;
                Coroutine child = current as Coroutine;
                if (child != null && !child.done)
                {
                    if (child.waiters == null)
                    {
                        child.waiters = new List<Coroutine>();
                    }
                    child.waiters.Add(this);
                }
                WaitForSeconds seconds = current as WaitForSeconds;
                if (seconds != null)
                {
                    resumeTime = Time.time + seconds.seconds;
                }
                return;
            }
        }

        // A coroutine waiting on this one goes on in the same frame, as soon as this one has finished.
        private void ResumeWaiters()
        {
            if (waiters == null)
            {
                return;
            }
            foreach (Coroutine w in waiters)
            {
                if (!w.done && w.waitFor == this && !w.owner.destroyed)
                {
                    w.Step();
                }
            }
            waiters = null;
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    internal static class Lifecycle
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // A message method of that name (no argument, or one argument when a value is given), searched up to MonoBehaviour.
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            string key = value == null ? name : name + ":" + value.GetType().FullName;
            lock (cache)
            {
                Dictionary<string, MethodInfo> byName;
                if (!cache.TryGetValue(type, out byName))
                {
                    cache[type] = byName = new Dictionary<string, MethodInfo>();
                }
                MethodInfo found;
                if (byName.TryGetValue(key, out found))
                {
                    return found;
                }
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    MethodInfo none = null;
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition)
                        {
                            continue;
                        }
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType || ps[0].IsOptional : ps[0].ParameterType.IsInstanceOfType(value)))
                        {
                            found = m;
                            break;
                        }
                        if (ps.Length == 0)
                        {
                            none = m;
                        }
                    }
                    if (found == null)
                    {
                        found = none;
                    }
                }
                byName[key] = found;
                return found;
            }
        }

        internal static void Send(MonoBehaviour b, string name, params object[] args)
        {
            object value = args.Length == 0 ? null : args[0];
            MethodInfo m = FindMessage(b.GetType(), name, value);
            if (m == null)
            {
                return;
            }
            try
            {
                object ret = m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { value });
                IEnumerator routine = ret as IEnumerator;
                if (routine != null)
                {
                    b.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        internal static bool loadRequested;

        internal static void Add(GameObject go)
        {
            objects.Add(go);
        }

        internal static GameObject Find(string name)
        {
            // Only a leading '/' is stripped and names are compared whole against every object, so
            // "a/b" never finds child b of a here, unlike Unity, where a '/' in the name is
            // followed as a path down the hierarchy.
            string leaf = name.StartsWith("/") ? name.Substring(1) : name;
            foreach (GameObject go in objects)
            {
                if (!go.destroyed && go.name == leaf && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        internal static void Added(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && c.gameObject.activeInHierarchy)
            {
                Activate(b);
            }
        }

        private static void Activate(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Lifecycle.Send(b, "Awake");
            }
            if (b.enabled && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                Lifecycle.Send(b, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour b)
        {
            if (b.enabledCalled)
            {
                b.enabledCalled = false;
                Lifecycle.Send(b, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (active && b.gameObject.activeInHierarchy)
                {
                    Activate(b);
                }
                else if (!active)
                {
                    Deactivate(b);
                    b.StopAllCoroutines();
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour, bool enabled)
        {
            MonoBehaviour b = behaviour as MonoBehaviour;
            if (b == null || b.gameObject == null || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (enabled)
            {
                Activate(b);
            }
            else
            {
                Deactivate(b);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed || obj.destroyPending)
            {
                return;
            }
            obj.destroyPending = true;
            pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component each in go.components.ToArray())
                {
                    if (!(each is Transform))
                    {
                        DestroyNow(each);
                    }
                }
                go.transform.SetParent(null);
                go.transform.destroyed = true;
                go.destroyed = true;
                objects.RemoveAll(o => ReferenceEquals(o, go));
            }
            else if (c != null)
            {
                if (c is Transform)
                {
                    return;
                }
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null)
                {
                    Deactivate(b);
                    b.StopAllCoroutines();
                    if (b.awoken)
                    {
                        Lifecycle.Send(b, "OnDestroy");
                    }
                }
                c.destroyed = true;
                if (c.gameObject != null)
                {
                    c.gameObject.components.RemoveAll(o => ReferenceEquals(o, c));
                }
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
        }

        internal static void LoadLevelNow()
        {
            loadRequested = false;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad)
                {
                    DestroyNow(go);
                }
            }
            pendingDestroy.Clear();
            if (Player.SceneLoader != null)
            {
                Player.SceneLoader();
            }
        }

        internal static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components)
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null)
                    {
                        list.Add(b);
                    }
                }
            }
            return list;
        }

        internal static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        internal static void RunFrame()
        {
            // What the player's lines destroyed between frames is gone before this frame starts, as at a frame's end.
            ProcessDestroys();
            List<MonoBehaviour> list = Behaviours();
            foreach (MonoBehaviour b in list)
            {
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    Lifecycle.Send(b, "Start");
                }
            }
            // No FixedUpdate message is ever sent in this stub, unlike Unity, which calls
            // FixedUpdate on a fixed timestep.
            foreach (MonoBehaviour b in list)
            {
                if (b.started && Runs(b))
                {
                    Lifecycle.Send(b, "Update");
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed)
                {
                    coroutines.Remove(c);
                }
                else if (c.Ready())
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour b in list)
            {
                if (b.started && Runs(b))
                {
                    Lifecycle.Send(b, "LateUpdate");
                }
            }
            GUI.BeginPass();
            // OnGUI is sent once per frame here, unlike Unity, which calls it for each GUI event,
            // at least a layout and a repaint pass per frame.
            foreach (MonoBehaviour b in list)
            {
                if (b.started && Runs(b))
                {
                    GUI.owner = b.name;
                    Lifecycle.Send(b, "OnGUI");
                }
            }
            GUI.EndPass();
            ProcessDestroys();
            if (loadRequested)
            {
                LoadLevelNow();
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            loadRequested = false;
        }
    }
}
