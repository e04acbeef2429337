// Stand-in for the Unity project's scenes and prefabs: registers each scene and resource stand-in with the engine stand-in,
// and holds the object builders the scene stand-ins share.
using System;
using System.Linq;
using UnityEngine;

namespace UnityStub
{
	public static partial class StandIns
	{
		internal const int Gaze = 10;

		// Build indices follow the order of registration.
		public static void Register()
		{
			Scenes.Register("loading", GameScenes.Loading);
			Scenes.Register("meta", GameScenes.Meta);
			Scenes.Register("racing", RacingScene.Racing);
			Scenes.Register("tutorial", GameScenes.Tutorial);
			GameScenes.RegisterResources();
			DebugScenes.Register();
		}

		// An object at that local position under parent (a root object when parent is null).
		internal static GameObject N(GameObject parent, string name, float x, float y, float z, params Type[] components)
		{
			var go = new GameObject(name, components);
			if (parent != null)
				go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = new Vector3(x, y, z);
			return go;
		}

		// A UI element: the same with a RectTransform.
		internal static GameObject Ui(GameObject parent, string name, float x, float y, float z, params Type[] components)
		{
			return N(parent, name, x, y, z, components.Prepend(typeof(RectTransform)).ToArray());
		}

		internal static GameObject Primitive(string name, PrimitiveType type, float x, float y, float z)
		{
			var go = GameObject.CreatePrimitive(type);
			go.name = name;
			go.transform.position = new Vector3(x, y, z);
			return go;
		}

		internal static GameObject Prefab(string name, params Type[] components)
		{
			var go = Assets.Prefab(name);
			foreach (var t in components)
				go.AddComponent(t);
			return go;
		}

		internal static Material Mat(string name)
		{
			return new Material(Shader.Find("Standard")) { name = name };
		}

		internal static MeshRenderer Renderer(GameObject go, Material material)
		{
			var mr = go.AddComponent<MeshRenderer>();
			mr.sharedMaterial = material;
			return mr;
		}

		// After each load of the scene the persistent Player is placed here (Controller attaches the anchors).
		internal static void PlayerAnchor(float z = 0)
		{
			N(null, "PlayerAnchor", 0, 0, z).AddComponent<Unity.Components.Scene.SceneAnchor>().Target = "Player";
		}

		// The reticle needs its renderer and the children "progress" and "brush" before its Awake runs.
		internal static void AddReticle(GameObject parent)
		{
			var r = N(parent, "Reticle", 0, 0, 1);
			Renderer(r, Mat("reticle"));
			Renderer(N(r, "progress", 0, 0, 0), Mat("reticle_progress"));
			Renderer(N(r, "brush", 0, 0, 0), Mat("reticle_brush"));
			r.AddComponent<Reticle>();
		}

		internal static void AddPulsar(GameObject go)
		{
			var p = go.AddComponent<Pulsar>();
			p.MinDelay = 0.5f;
			p.MaxDelay = 2;
			p.MinSpeed = 0.5f;
			p.MaxSpeed = 1.5f;
		}
	}
}
