using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Components.Scene
{
    /// <summary>
    /// Lookups of objects and components in the loaded scenes, and creation of missing components.
    /// </summary>
    public static class Scene
    {
        public static T GetOrCreate<T>(GameObject go) where T : Component
        {
            return (T)GetOrCreate(go, typeof(T));
        }

        public static T Create<T>(GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }

        /// <summary>
        /// First live instance on an active object, or null.
        /// </summary>
        public static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        /// <summary>
        /// Component T on the object of that name (see FindByName), or null.
        /// </summary>
        public static T Find<T>(string name) where T : Component
        {
            var go = FindByName(name);
            return go != null ? go.GetComponent<T>() : null;
        }

        public static T[] FindAll<T>() where T : Object
        {
            return Object.FindObjectsOfType<T>();
        }

        /// <summary>
        /// Object of that name anywhere under the active root objects, inactive ones included, so
        /// an object switched off can be found to switch it on again.
        /// </summary>
        public static GameObject FindByName(string name)
        {
            foreach (var root in Object.FindObjectsOfType<Transform>())
            {
                if (root.parent != null)
                    continue;
                foreach (var t in root.gameObject.GetComponentsInChildren<Transform>(true))
                    if (t.name == name)
                        return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Component of the type on the active object with that name or slash path, or null.
        /// </summary>
        public static Object GetObject(string path, Type type)
        {
            var go = GameObject.Find(path);
            return go != null ? Get(go, type) : null;
        }

        /// <summary>
        /// Component of the type on the object at the path under root, inactive objects included.
        /// </summary>
        public static Object GetChild(Transform root, string path, Type type)
        {
            var t = root.Find(path);
            return t != null ? Get(t.gameObject, type) : null;
        }

        public static Object Get(GameObject go, Type type)
        {
            return go.GetComponent(type);
        }

        public static Object GetOrCreate(GameObject go, Type type)
        {
            var component = go.GetComponent(type);
            return component != null ? component : go.AddComponent(type);
        }

        /// <summary>
        /// Searches under root, or the whole scene when root is null. A missing component is added
        /// to root's object, or to a new object kept across scene loads when root is null.
        /// </summary>
        public static Object FindOrCreate(Type type, Transform root)
        {
            var found = Find(type, root);
            if (found != null)
                return found;
            if (root != null)
                return root.gameObject.AddComponent(type);
            var go = new GameObject(type.Name);
            Object.DontDestroyOnLoad(go);
            return go.AddComponent(type);
        }

        public static Object Find(Type type, Transform root)
        {
            if (root != null)
                return root.gameObject.GetComponentInChildren(type, true);
            return Object.FindObjectOfType(type);
        }
    }
}
