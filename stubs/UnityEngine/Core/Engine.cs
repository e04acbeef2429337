// Stand-in for the Unity engine's player loop: object registry, lifecycle messages, coroutines, scene loading, frame order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStub
{
    public static class Engine
    {
        public static float FrameTime = 1f / 60f;
        public static string DataPath = Path.GetFullPath("userdata");
        public static bool DebugBuild = true;
        public static bool QuitRequested { get; internal set; }
        static float s_FixedAccum;

        public static void Start(string sceneName)
        {
            World.Reset();
            Time.Reset();
            InputState.Reset();
            Gui.Reset();
            Scenes.s_List.Clear();
            Assets.Reset();
            PlayerPrefs.Reset();
            QuitRequested = false;
            s_FixedAccum = 0f;
            StandIns.Register();
            World.LoadNow(sceneName, LoadSceneMode.Single, false);
        }

        public static void Frame()
        {
            // Each frame advances time by the fixed FrameTime, whatever real time has passed. In
            // Unity, deltaTime measures the actual length of the frame.
            Time.Advance(FrameTime);
            InputState.BeginFrame();
            World.ProcessLoads();
            World.StartPhase();
            s_FixedAccum += Time.deltaTime;
            // Fixed steps run until the accumulated time is used up, with no cap on how many run
            // in one frame. Unity limits this catch-up through Time.maximumDeltaTime. The small
            // tolerance lets an accumulator that falls just short of the step through float
            // rounding still run that step.
            while (Time.fixedDeltaTime > 0f && s_FixedAccum >= Time.fixedDeltaTime - 1e-6f)
            {
                s_FixedAccum -= Time.fixedDeltaTime;
                Time.BeginFixed();
                World.SendAll(World.FixedUpdate);
                Physics.Step();
                Time.EndFixed();
            }
            World.StartPhase();
            InputState.SendClicks();
            World.SendAll(World.Update);
            Coroutines.ResumeFrame();
            World.SendAll(World.LateUpdate);
            Gui.BeginPass();
            World.SendAll(World.OnGUI);
            Gui.EndPass();
            Coroutines.ResumeEndOfFrame();
            World.ProcessDestroys();
        }
    }

    public static class Scenes
    {
        internal static readonly List<KeyValuePair<string, Action>> s_List = new List<KeyValuePair<string, Action>>();
        public static void Register(string name, Action build) { s_List.Add(new KeyValuePair<string, Action>(name, build)); }
        internal static int IndexOf(string name) { return s_List.FindIndex(p => p.Key == name); }
    }

    public static class Assets
    {
        static readonly Dictionary<string, Func<UnityEngine.Object>> s_Makers = new Dictionary<string, Func<UnityEngine.Object>>();
        static readonly Dictionary<string, UnityEngine.Object> s_Made = new Dictionary<string, UnityEngine.Object>();

        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.m_Asset = true;
            return go;
        }
        public static void Resource(string path, Func<UnityEngine.Object> make) { s_Makers[path] = make; s_Made.Remove(path); }

        internal static bool TryGet(string path, out UnityEngine.Object obj)
        {
            Func<UnityEngine.Object> make;
            if (s_Made.TryGetValue(path, out obj)) return true;
            if (!s_Makers.TryGetValue(path, out make)) return false;
            s_Made[path] = obj = make();
            return true;
        }
        internal static void Cache(string path, UnityEngine.Object obj) { s_Made[path] = obj; }
        internal static void Reset() { s_Makers.Clear(); s_Made.Clear(); }
    }

    static class World
    {
        internal const int Update = 0, LateUpdate = 1, FixedUpdate = 2, OnGUI = 3, Start = 4;
        static readonly string[] s_LoopNames = { "Update", "LateUpdate", "FixedUpdate", "OnGUI", "Start" };

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static LoadedScene Active;
        static int s_BuildDepth;
        static readonly List<Component> s_Pending = new List<Component>();
        static readonly List<KeyValuePair<UnityEngine.Object, float>> s_Destroys = new List<KeyValuePair<UnityEngine.Object, float>>();
        static readonly List<KeyValuePair<string, LoadSceneMode>> s_Loads = new List<KeyValuePair<string, LoadSceneMode>>();
        static readonly Dictionary<Tuple<Type, string, bool>, MethodInfo> s_Methods = new Dictionary<Tuple<Type, string, bool>, MethodInfo>();
        static readonly Dictionary<Type, MethodInfo[]> s_Loops = new Dictionary<Type, MethodInfo[]>();

        internal static void Reset()
        {
            foreach (var go in Objects) { go.m_Dead = true; foreach (var c in go.m_Components) c.m_Dead = true; }
            Objects.Clear(); Behaviours.Clear(); Colliders.Clear(); s_Pending.Clear(); s_Destroys.Clear(); s_Loads.Clear();
            s_BuildDepth = 0;
            Active = new LoadedScene();
            Coroutines.Reset();
            Physics.Reset();
        }

        internal static void Register(Component c)
        {
            var b = c as Behaviour;
            if (b != null)
            {
                MethodInfo[] loop;
                if (!s_Loops.TryGetValue(b.GetType(), out loop))
                    s_Loops[b.GetType()] = loop = s_LoopNames.Select(n => Method(b.GetType(), n, false)).ToArray();
                b.m_Loop = loop;
                Behaviours.Add(b);
            }
            if (c is Collider) Colliders.Add((Collider)c);
        }

        // ---- messages ----
        static MethodInfo Method(Type type, string name, bool hasArg)
        {
            var key = Tuple.Create(type, name, hasArg);
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.ContainsGenericParameters) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 && found == null) found = m;
                    else if (n == 1 && hasArg) { found = m; break; }
                }
            return s_Methods[key] = found;
        }

        internal static bool Send(Component c, string name, object arg = null, bool hasArg = false)
        {
            var m = Method(c.GetType(), name, hasArg);
            if (m == null) return false;
            Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            return true;
        }

        static void Invoke(Component c, MethodInfo m, object[] args)
        {
            object r;
            try { r = m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            catch (ArgumentException e) { Debug.LogException(e); return; }
            var routine = r as IEnumerator;
            var mb = c as MonoBehaviour;
            // Here any message that returns an IEnumerator is run as a coroutine, Update included.
            // Unity does this only for Start and certain event messages, and reports an error for
            // Update written as a coroutine.
            if (routine != null && mb != null && !mb.m_Dead && mb.gameObject.activeInHierarchy) Coroutines.Start(mb, routine);
        }

        internal static void SendAll(int loop)
        {
            int n = Behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = Behaviours[i];
                if (b.m_Loop[loop] != null && b.m_Live && b.m_Started && !b.m_Dead) Invoke(b, b.m_Loop[loop], null);
            }
        }

        internal static void SendToObject(GameObject go, string name, object arg, bool hasArg)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour && c.m_Awoken && !c.m_Dead) Send(c, name, arg, hasArg);
        }

        internal static void StartPhase()
        {
            for (int i = 0; i < Behaviours.Count; i++)
            {
                var b = Behaviours[i];
                if (!b.m_Live || b.m_Started || b.m_Dead) continue;
                b.m_Started = true;
                if (b.m_Loop[Start] != null) Invoke(b, b.m_Loop[Start], null);
            }
        }

        // ---- lifecycle ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1 })
                {
                    var add = req != null && req.IsAbstract ? (typeof(Collider).IsAssignableFrom(req) ? typeof(BoxCollider) : null) : req;
                    if (add != null && go.GetComponent(req) == null) go.AddComponent(add);
                }
            var c = go.AddComponentRaw(type);
            if (c is Transform) return c;
            if (s_BuildDepth > 0) AddPending(c);
            else if (go.ActiveInScene) Wake(c);
            return c;
        }

        static void Wake(Component c)
        {
            if (!c.m_Awoken) { c.m_Awoken = true; Send(c, "Awake"); }
            var b = c as Behaviour;
            if (b != null && b.m_Enabled && !b.m_Live && !b.m_Dead && b.gameObject.activeInHierarchy) { b.m_Live = true; Send(b, "OnEnable"); }
        }

        static void Disable(Component c)
        {
            var b = c as Behaviour;
            if (b != null && b.m_Live) { b.m_Live = false; Send(b, "OnDisable"); }
        }

        internal static Component AddPending(Component c) { c.m_Pending = true; s_Pending.Add(c); return c; }
        internal static void BeginBuild() { s_BuildDepth++; }
        internal static void EndBuild()
        {
            if (--s_BuildDepth > 0) return;
            var list = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var c in list) c.m_Pending = false;
            foreach (var c in list)
                if (!c.m_Dead && c.gameObject.ActiveInScene) Wake(c);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_Dead || !b.m_Awoken || b.m_Pending) return;
            if (!b.m_Enabled) Disable(b);
            else if (b.gameObject.ActiveInScene) Wake(b);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_ActiveSelf == value) return;
            bool was = go.activeInHierarchy;
            go.m_ActiveSelf = value;
            if (was != go.activeInHierarchy) Propagate(go, value);
        }

        internal static void Propagate(GameObject go, bool activate)
        {
            if (!go.IsAsset) Walk(go, activate);
        }

        static void Walk(GameObject go, bool activate)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Dead || c.m_Pending) continue;
                if (activate) { if (!go.activeInHierarchy) return; Wake(c); continue; }
                Disable(c);
                if (c is MonoBehaviour) Coroutines.StopAll((MonoBehaviour)c);
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && !child.m_Dead) Walk(child.gameObject, activate);
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(UnityEngine.Object o, float time) { s_Destroys.Add(new KeyValuePair<UnityEngine.Object, float>(o, time)); }

        internal static void ProcessDestroys()
        {
            List<KeyValuePair<UnityEngine.Object, float>> due;
            while ((due = s_Destroys.Where(d => d.Value <= Time.time).ToList()).Count > 0)
            {
                s_Destroys.RemoveAll(d => d.Value <= Time.time);
                foreach (var d in due) DestroyNow(d.Key);
            }
            Objects.RemoveAll(o => o.m_Dead);
            Behaviours.RemoveAll(o => o.m_Dead);
            Colliders.RemoveAll(o => o.m_Dead);
        }

        internal static void DestroyNow(UnityEngine.Object o)
        {
            if (o.m_Dead) return;
            var go = o as GameObject;
            var comp = o as Component;
            if (go != null)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                // An asset is marked dead here without OnDisable or OnDestroy being sent and
                // without any error. Unity refuses to Destroy an asset unless DestroyImmediate is
                // told to allow it.
                if (!go.IsAsset)
                {
                    foreach (var g in all)
                        foreach (var c in g.m_Components.ToArray()) Disable(c);
                    foreach (var g in all)
                        foreach (var c in g.m_Components.ToArray())
                            if (c.m_Awoken && !c.m_Dead) Send(c, "OnDestroy");
                }
                var t = go.transform;
                if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
                foreach (var g in all) { g.m_Dead = true; foreach (var c in g.m_Components) Kill(c); }
            }
            else if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
                Disable(comp);
                if (comp.m_Awoken) Send(comp, "OnDestroy");
                comp.gameObject.m_Components.Remove(comp);
                Kill(comp);
            }
            else o.m_Dead = true;
        }

        static void Kill(Component c)
        {
            c.m_Dead = true;
            var b = c as Behaviour;
            if (b != null) b.m_Live = false;
            if (c is MonoBehaviour) Coroutines.StopAll((MonoBehaviour)c);
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.m_Children) Collect(child.gameObject, all);
        }

        // ---- queries ----
        internal static IEnumerable<UnityEngine.Object> FindObjects(Type type)
        {
            foreach (var go in Objects.ToArray())
            {
                if (!go.ActiveInScene) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Dead && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<Behaviour> LiveBehaviours()
        {
            return Behaviours.ToArray().Where(b => !b.m_Dead && b.m_Awoken && b.gameObject.activeInHierarchy);
        }

        // ---- scenes ----
        static int SceneIndex(string name)
        {
            int index = Scenes.IndexOf(name);
            if (index < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return index;
        }

        internal static void RequestLoad(string name, LoadSceneMode mode)
        {
            if (SceneIndex(name) >= 0) s_Loads.Add(new KeyValuePair<string, LoadSceneMode>(name, mode));
        }

        internal static void ProcessLoads()
        {
            var loads = s_Loads.ToArray();
            s_Loads.Clear();
            foreach (var l in loads) LoadNow(l.Key, l.Value, true);
        }

        internal static void LoadNow(string name, LoadSceneMode mode, bool notify)
        {
            int index = SceneIndex(name);
            if (index < 0) return;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Objects.ToArray())
                    if (!go.m_Dead && go.transform.m_Parent == null && !go.m_Asset && !go.m_Persistent) DestroyNow(go);
                Active = new LoadedScene(name, index);
            }
            BeginBuild();
            try { Scenes.s_List[index].Value(); }
            finally { EndBuild(); }
            if (mode == LoadSceneMode.Single && notify)
                foreach (var b in LiveBehaviours())
                    if (b is MonoBehaviour) Send(b, "OnLevelWasLoaded", index, true);
        }
    }

    static class Coroutines
    {
        static List<Coroutine> s_Frame = new List<Coroutine>(), s_End = new List<Coroutine>();

        internal static void Reset() { s_Frame.Clear(); s_End.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner };
            co.m_Stack.Push(routine);
            owner.m_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (var co in mb.m_Coroutines) co.m_Stopped = true;
            mb.m_Coroutines.Clear();
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Stopped)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Stopped) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator) { co.m_Stack.Push((IEnumerator)y); continue; }
                var other = y as Coroutine;
                if (other != null) { if (other.m_Done) continue; other.m_Waiters.Add(co); return; }
                co.m_Frame = Time.frameCount;
                if (y is WaitForEndOfFrame) { s_End.Add(co); return; }
                var w = y as WaitForSeconds;
                co.m_Until = w != null ? Time.time + w.m_Seconds : float.NegativeInfinity;
                s_Frame.Add(co);
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Owner.m_Coroutines.Remove(co);
            var waiters = co.m_Waiters.ToArray();
            co.m_Waiters.Clear();
            foreach (var w in waiters) if (!w.m_Stopped) Step(w);
        }

        internal static void ResumeFrame()
        {
            var list = s_Frame;
            s_Frame = new List<Coroutine>();
            foreach (var co in list)
            {
                if (co.m_Stopped) continue;
                if (co.m_Frame >= Time.frameCount || Time.time < co.m_Until) s_Frame.Add(co);
                else Step(co);
            }
        }

        internal static void ResumeEndOfFrame()
        {
            var list = s_End;
            s_End = new List<Coroutine>();
            foreach (var co in list) if (!co.m_Stopped) Step(co);
        }
    }
}
