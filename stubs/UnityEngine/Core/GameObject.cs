// Stand-in for the Unity engine's GameObject, Component, Behaviour and MonoBehaviour: components, activation, messages, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStub;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_Persistent, m_Asset;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            AddComponentRaw(typeof(Transform));
            World.Objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.m_Parent) if (!t.gameObject.m_ActiveSelf) return false;
                return !m_Dead;
            }
        }
        internal bool IsAsset { get { return transform.root.gameObject.m_Asset; } }
        internal bool ActiveInScene { get { return activeInHierarchy && !IsAsset; } }

        public void SetActive(bool value) { World.SetActive(this, value); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return World.AddComponent(this, componentType); }

        internal Component AddComponentRaw(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) && m_Components.Count > 0)
            {
                var old = transform;
                if (type.IsInstanceOfType(old)) return old;
                var rt = (Transform)Activator.CreateInstance(type, true);
                rt.m_GameObject = this;
                rt.m_Parent = old.m_Parent; rt.m_Children = old.m_Children;
                rt.m_LocalPosition = old.m_LocalPosition; rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
                foreach (var ch in rt.m_Children) ch.m_Parent = rt;
                if (rt.m_Parent != null) rt.m_Parent.m_Children[rt.m_Parent.m_Children.IndexOf(old)] = rt;
                m_Components[0] = rt;
                old.m_Dead = true;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            World.Register(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Dead && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return m_Components.Where(c => !c.m_Dead && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }
        void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(GetComponents(type));
            foreach (var child in transform.m_Children) child.gameObject.CollectInChildren(type, includeInactive, list);
        }

        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour && !c.m_Dead) received |= World.Send(c, methodName, value, true);
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            var segs = parts.Where((p, i) => !(rooted && i == 0)).ToArray();
            foreach (var go in World.Objects)
            {
                if (!go.ActiveInScene || go.name != segs[segs.Length - 1]) continue;
                var t = go.transform;
                int i = segs.Length - 2;
                for (; i >= 0 && t.m_Parent != null && t.m_Parent.gameObject.name == segs[i]; i--) t = t.m_Parent;
                if (i < 0 && (!rooted || t.m_Parent == null)) return go;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The mesh is a new, empty Mesh with only the primitive's name. In Unity it would hold
            // the built-in shape's geometry.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            // Every type except Sphere gets a BoxCollider here. In Unity, Capsule and Cylinder get
            // a CapsuleCollider, and Plane and Quad get a MeshCollider.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_Pending;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true, m_Live, m_Started;
        internal System.Reflection.MethodInfo[] m_Loop;

        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled != value) { m_Enabled = value; World.EnabledChanged(this); } }
        }
        public bool isActiveAndEnabled { get { return m_Live; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopAllCoroutines() { Coroutines.StopAll(this); }
    }
}
