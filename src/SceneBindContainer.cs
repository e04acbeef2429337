using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using Unity.Components.Scene;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// SceneBindAttribute provides searching of object in scene at time
/// ActiveComponent is created or inited
/// When object for specified path is not found, then the field is skipped
/// When component for specified type is not found and CreateIfNotExist is set, then new one is created
/// 
/// Usage:
/// class MyObject : ActiveComponent
/// {
///     [SceneBind("path/to/object")]
///     private ClassInProject _objectByPath; //search in hierarchy by path. When component not found, then do not create
///
///     [SceneBind(false)]
///     private ClassInProject _objectByType; //search in hierarchy by type. When not found, then do not create
///     
/// }
/// 
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class SceneBindAttribute : Attribute
{
    public string Path { get; private set; }
    public bool CreateIfNotExist { get; private set; }
    public bool ForceToGlobalSearch { get; private set; }
    public Type Type { get; private set; }

    public SceneBindAttribute(Type type)
    {
        Type = type;
    }

    public SceneBindAttribute()
    {
        CreateIfNotExist = true;
    }

    public SceneBindAttribute(bool createIfNotExist)
    {
        CreateIfNotExist = createIfNotExist;
    }

    public SceneBindAttribute(string path)
    {
        Path = path;
    }

    public SceneBindAttribute(string path, bool createIfNotExist)
    {
        Path = path;
        CreateIfNotExist = createIfNotExist;
    }

    public SceneBindAttribute(string path, bool createIfNotExist, bool forceToGlobalSearch)
    {
        Path = path;
        CreateIfNotExist = createIfNotExist;
        ForceToGlobalSearch = forceToGlobalSearch;
    }
}

public class SceneBindContainer
{
    public SceneBindContainer()
    {
        BindObjects(this);
    }

    public static SceneBindAttribute[] GetAttributes(FieldInfo info)
    {
        return info.GetCustomAttributes(typeof(SceneBindAttribute), true) as SceneBindAttribute[];
    }

    //We have three cases
    //Attribute specifies type and (maybe) path: then get/find/create by path and type
    //Attribute specifies only type: find or create by that type
    //Attribute specifies only path: get by this path, if path not specified, try to get by file type
    public static List<UnityEngine.Object> BindObjects(object o)
    {
        return BindObjects(o, null);
    }

    public static List<UnityEngine.Object> BindObjects(object o, Transform bindingBase)
    {
        if (o == null)
        {
            return null;
        }

        Type type = o.GetType();

        var boundObjects = new List<UnityEngine.Object>();
        //Iterate all fields
        FieldInfo[] fi = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (FieldInfo info in fi)
        {
            foreach (SceneBindAttribute a in GetAttributes(info))
            {
                UnityEngine.Object obj;
                var currType = a.Type ?? info.FieldType;
                if (!string.IsNullOrEmpty(a.Path)) //If path is specified
                {
                    Transform t;
                    if (bindingBase == null || a.ForceToGlobalSearch)
                    {
                        t = Scene.GetObject(a.Path, typeof(Transform)) as Transform;
                    }
                    else
                    {
                        t = Scene.GetChild(bindingBase, a.Path, typeof(Transform)) as Transform;
                    }
                    if (t == null)
                    {
                        continue;
                    }
                    GameObject go = t.gameObject;
                    if (a.CreateIfNotExist) //If path specified, but not found, create one
                    {
                        obj = Scene.GetOrCreate(go, currType);
                    }
                    else
                    {
                        obj = Scene.Get(go, currType);
                    }
                }
                else //If path is not specified
                {
                    //If no path specified, use already specified or type from filed
                    if (a.CreateIfNotExist)
                    {
                        obj = Scene.FindOrCreate(currType, bindingBase);
                    }
                    else
                    {
                        obj = Scene.Find(currType, bindingBase);
                    }
                }
                info.SetValue(o, obj);

                UnityEngine.Object unityO = info.GetValue(o) as UnityEngine.Object;
                if (unityO != null)
                {
                    boundObjects.Add(unityO);
                }
                else
                {
                    Log.Warning("unable to bind '{0}', not found", a.Path);
                }
            }
        }
        return boundObjects;
    }
}
