// Stand-in for the Unity engine's Object: identity, destroyed-equals-null, deferred Destroy, deep-clone Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityStub;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceID = ++s_NextId;
        internal bool m_Dead;
        string m_Name = "";

        public string name
        {
            get { var c = this as Component; return c != null ? c.gameObject.name : m_Name; }
            set { var c = this as Component; if (c != null) c.gameObject.name = value; else m_Name = value; }
        }

        public int GetInstanceID() { return m_InstanceID; }
        internal Object CloneRaw() { var o = (Object)MemberwiseClone(); o.m_InstanceID = ++s_NextId; return o; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { return (other == null || other is Object) && Compare(this, other as Object); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // A destroyed object equals null, as in Unity.
        static bool Compare(Object a, Object b)
        {
            if ((object)a == null) return (object)b == null || b.m_Dead;
            if ((object)b == null) return a.m_Dead;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) { return Compare(a, b); }
        public static bool operator !=(Object a, Object b) { return !Compare(a, b); }
        public static implicit operator bool(Object o) { return (object)o != null && !o.m_Dead; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj) World.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_Persistent = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return World.FindObjects(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return World.FindObjects(typeof(T)).Cast<T>().ToArray(); }
    }
}

namespace UnityStub
{
    using UnityEngine;
    using Object = UnityEngine.Object;

    // Instantiate: clones a GameObject hierarchy (or a component's whole object) with field values, remapping inner references.
    static class Cloner
    {
        public static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);
            var map = new Dictionary<Object, Object>();
            World.BeginBuild();
            GameObject root;
            try
            {
                root = CloneTree(srcGo, map);
                if (parent != null) root.transform.SetParent(parent, false);
                else { root.transform.position = srcGo.transform.position; root.transform.rotation = srcGo.transform.rotation; }
                foreach (var pair in map.ToList())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, false);
                root.name = srcGo.name + "(Clone)";
            }
            finally { World.EndBuild(); }
            return original is GameObject ? root : map[original];
        }

        static Object CloneAsset(Object original)
        {
            // Every field is copied here, whether serialized or not. Unity's Instantiate of a
            // non-GameObject object carries over only its serialized data.
            var copy = original.CloneRaw();
            CopyFields(original, copy, new Dictionary<Object, Object>(), true);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.layer = src.layer;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            var st = src.transform;
            if (st is RectTransform) go.AddComponentRaw(typeof(RectTransform));
            var t = go.transform;
            CopyFields(st, t, map, true, typeof(Transform));
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            map[st] = t;
            foreach (var c in src.m_Components)
                if (!(c is Transform)) map[c] = World.AddPending(go.AddComponentRaw(c.GetType()));
            foreach (Transform child in st)
                CloneTree(child.gameObject, map).transform.SetParent(t, false);
            return go;
        }

        static bool IsEngine(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

        // Copies the fields declared below the engine's own base classes (all fields for engine types, serialized ones otherwise).
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all, Type stopAt = null)
        {
            if (src is Behaviour) ((Behaviour)dst).m_Enabled = ((Behaviour)src).m_Enabled;
            for (var type = src.GetType(); type != null && type != stopAt && type != typeof(Component) && type != typeof(Behaviour)
                 && type != typeof(MonoBehaviour) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                bool every = all || IsEngine(type);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || !every && !IsSerialized(f)) continue;
                    object v;
                    if (TryCopy(f.GetValue(src), f.FieldType, map, every, out v)) f.SetValue(dst, v);
                }
            }
        }

        static bool IsSerialized(FieldInfo f) { return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)); }

        static bool TryCopy(object v, Type declared, Dictionary<Object, Object> map, bool all, out object result)
        {
            result = v;
            if (typeof(Object).IsAssignableFrom(declared))
            {
                Object mapped;
                if (v != null && map.TryGetValue((Object)v, out mapped)) result = mapped;
                return true;
            }
            if (declared.IsPrimitive || declared.IsEnum || declared == typeof(string) || declared == typeof(decimal)) return true;
            if (declared.IsArray)
            {
                if (v == null) return true;
                var a = (Array)v;
                var copy = Array.CreateInstance(declared.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e; if (TryCopy(a.GetValue(i), declared.GetElementType(), map, all, out e)) copy.SetValue(e, i); }
                result = copy;
                return true;
            }
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (v == null) return true;
                var elem = declared.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(declared);
                foreach (var e in (IList)v) { object ce; copy.Add(TryCopy(e, elem, map, all, out ce) ? ce : null); }
                result = copy;
                return true;
            }
            if (declared.IsValueType) return all || IsEngine(declared) || declared.IsSerializable;
            if (declared.IsSerializable && !declared.IsAbstract && !typeof(Delegate).IsAssignableFrom(declared) && !(declared.Namespace ?? "").StartsWith("System"))
            {
                // A null field stays null, and a field holding a subclass instance keeps the same
                // shared object. Unity's serialization would instead create a fresh instance of
                // the declared type in both cases.
                if (v == null || v.GetType() != declared) return true;
                var copy = Activator.CreateInstance(declared, true);
                CopyFields(v, copy, map, all || IsEngine(declared));
                result = copy;
                return true;
            }
            return all;
        }
    }
}
