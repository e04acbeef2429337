// Stand-in for the Unity project's scenes "loading", "meta" and "tutorial" (only the objects the scripts bind or find,
// placed so the gaze reaches its targets) and for the prefabs the views load from Resources.
using System;
using System.Collections.Generic;
using App.Data;
using App.Views;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace UnityStub
{
	public static class GameScenes
	{
		const int IgnoreRaycast = 2, Targets = 8, Gaze = 10;
		static readonly Type Txt = typeof(Text), Img = typeof(Image), Raw = typeof(RawImage);

		public static void Register()
		{
			Scenes.Register("loading", Loading);
			Scenes.Register("meta", Meta);
			Assets.Resource("ColorSet", ColorSetPrefab);
			Assets.Resource("ColorsConfig", ColorsConfigPrefab);
			Assets.Resource("Fx/FXHit", () => FxPrefab("FXHit"));
			Assets.Resource("Fx/FXHitRed", () => FxPrefab("FXHitRed"));
			Assets.Resource("DestinyButtons/pulsar", PulsarPrefab);
		}

		public static void RegisterLate()
		{
			Scenes.Register("tutorial", Tutorial);
		}

		static GameObject N(Transform parent, string name, float x, float y, float z, params Type[] components)
		{
			var go = new GameObject(name, components);
			if (parent != null)
				go.transform.SetParent(parent, false);
			go.transform.localPosition = new Vector3(x, y, z);
			return go;
		}

		// A UI element: a RectTransform object with the given components.
		static Transform U(Transform parent, string name, float x, float y, float z, params Type[] components)
		{
			var types = new List<Type> { typeof(RectTransform) };
			types.AddRange(components);
			return N(parent, name, x, y, z, types.ToArray()).transform;
		}

		// A gaze target: a box collider of that size on the Gaze layer.
		static Transform Gazed(Transform t, float size)
		{
			t.gameObject.layer = Gaze;
			t.gameObject.AddComponent<BoxCollider>().size = Vector3.one * size;
			return t;
		}

		static Material Mat(string name)
		{
			return new Material(Shader.Find("Standard")) { name = name };
		}

		static MeshRenderer Renderer(GameObject go, string material)
		{
			var mr = go.AddComponent<MeshRenderer>();
			mr.sharedMaterial = Mat(material);
			return mr;
		}

		static void Cube(string name, float x, float y, float z, float size, string material)
		{
			var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
			go.name = name;
			go.layer = Gaze;
			go.transform.position = new Vector3(x, y, z);
			go.transform.localScale = Vector3.one * size;
			go.GetComponent<MeshRenderer>().sharedMaterial = Mat(material);
		}

		// After each load the persistent Player is placed at this scene's origin (Controller attaches the anchors).
		static void PlayerAnchor()
		{
			N(null, "PlayerAnchor", 0, 0, 0).AddComponent<Unity.Components.Scene.SceneAnchor>().Target = "Player";
		}

		// The reticle needs its renderer and the children "progress" and "brush" before its Awake runs.
		static void Reticle(Transform parent)
		{
			var r = N(parent, "Reticle", 0, 0, 1);
			Renderer(r, "reticle");
			Renderer(N(r.transform, "progress", 0, 0, 0), "reticle_progress");
			Renderer(N(r.transform, "brush", 0, 0, 0), "reticle_brush");
			r.AddComponent<Reticle>();
		}

		static void Loading()
		{
			var player = N(null, "Player", 0, 0, 0, typeof(SphereCollider));
			player.layer = IgnoreRaycast;
			var p = player.transform;
			var head = N(p, "CenterEyeAnchor", 0, 0, 0, typeof(Camera)).transform;
			head.gameObject.AddComponent<AimWatcher>().Mask = 1 << 0 | 1 << Targets | 1 << Gaze;
			N(head, "LeftEyeAnchor", -0.032f, 0, 0, typeof(Camera));
			N(head, "RightEyeAnchor", 0.032f, 0, 0, typeof(Camera));
			Reticle(head);
			var helmet = Renderer(N(head, "HelmetGeo", 0, 0, 0), "helmet");
			helmet.enabled = false; // shown after the first black screen (View.FirstBlackScreenObjects)
			U(head, "HelmetUI", 0, 0, 1, typeof(Canvas));
			var subtitles = U(U(head, "CameraUI", 0, 0, 1, typeof(Canvas)), "SubtitlesView", 0, -0.3f, 0);
			U(subtitles, "SubtitlesText", 0, 0, 0, Txt);

			var hand = N(N(p, "HandControllerAnchor", 0.25f, -0.5f, 0.2f).transform, "Hand", 0, 0, 0.1f).transform;
			Reticle(hand);
			N(N(hand, "TouchPoint", 0, 0, 1).transform, "Brush", 0, 0, 0, typeof(TrailRenderer));
			Renderer(N(hand, "Ray", 0, 0, 0), "ray");
			Renderer(N(p, "Brain", 0, 1.5f, 6), "brain");

			// The world UI hangs off the player so it survives scene loads; distances are metres from the head.
			var ui = U(p, "ScreenUI", 0, 0, 0, typeof(Canvas));
			ui.GetComponent<Canvas>().enabled = false;
			foreach (var name in new[] { "Overtip", "TextOvertip", "ImageOvertip" })
			{
				var o = U(ui, name, 0, 0, 2);
				U(o, "Text", 0, 0, 0, Txt);
				U(o, "Image", 0, 0.2f, 0, Img);
			}
			var trophy = U(ui, "TrophyOvertip", 0, 0, 2);
			foreach (var name in new[] { "Good", "Bad", "Vacant" })
				U(trophy, name, 0, 0, 0, Img);

			U(ui, "MainMenu", 0, 0, 4);
			U(ui, "OptionsMenu", 0, 0, 4);
			U(ui, "DestinySelectionScreen", 0, 0, 4);
			U(ui, "ImportantMessage", 0, 3, 8, Txt);

			var meta = U(ui, "MetaGameScreen", 0, 0, 0);
			var item = U(U(meta, "History", 0, 0, 0), "HistoryItem", 0, -1.5f, 4, Raw);
			U(item, "Counter", 0, 0.4f, 0, Txt);
			U(item, "Text", 0, -0.4f, 0, Txt);
			U(meta, "MetaCounter", 0, 4, 9, Txt);
			U(meta, "KeyMomentDesc", 0, -2, 9, Txt);
			var brief = U(meta, "RacingBriefSceen", 0, 2.5f, 4);
			var top = U(brief, "TopBlock", 0, 1, 0);
			U(top, "DestinyText", 0, 0, 0, Txt);
			U(top, "DestinyTextBack", 0, 0, 0.01f, Txt);
			U(top, "Trophy", 1, 0, 0, Img, typeof(Animator));
			U(brief, "Back", 0, 0, 0.1f);
			foreach (var block in new[] { "LeftBlock", "CenterBlock", "RightBlock" })
			{
				var b = U(brief, block, block == "LeftBlock" ? -2 : block == "RightBlock" ? 2 : 0, 0, 0);
				Gazed(U(b, "EmotionIcon", 0, 0, 0, Img), 0.5f);
				U(b, "EmotionText", 0, -0.4f, 0, Txt);
				U(b, "DestinyText", 0, -0.7f, 0, Txt);
				U(b, "EventPreviewPicture", 0, 1.2f, 0, Raw);
			}

			var racing = U(ui, "RacingEmotions", 0, -0.8f, 2.5f);
			foreach (var side in new[] { "RacingEmotionsLeft", "RacingEmotionsRight" })
			{
				var v = U(racing, side, side.EndsWith("Left") ? -0.8f : 0.8f, 0, 0);
				var end = U(v, "EndRacingButton", 0, -0.35f, 0);
				U(end, "Text", 0, 0.15f, 0, Txt);
				Gazed(U(end, "Button", 0, 0, 0), 0.3f);
				var w = U(v, "EmotionWidget", 0, 0.2f, 0);
				U(w, "Fx", 0, 0, 0.01f, Img);
				Gazed(U(w, "Emotion", 0, 0, 0, Img), 0.3f);
				U(w, "EventPreviewPicture", 0, 0.8f, 0, Raw);
				U(w, "EmotionText", 0, -0.2f, 0, Txt);
				U(w, "DestinyText", 0, 0.2f, 0, Txt);
				U(v, "DisableOverlay", 0, 0, -0.01f);
				foreach (var t in new[] { "D", "S", "N" })
				{
					var g = U(v, t, t == "D" ? -0.25f : t == "S" ? 0 : 0.25f, 0.5f, 0);
					U(g, "Text", 0, 0, 0, Txt);
					U(g, "Check", 0, 0, 0, Img);
				}
			}
			var progress = U(racing, "RacingProgress", -0.5f, 1.8f, 0.5f, Img);
			((RectTransform)progress).sizeDelta = new Vector2(1, 0.05f);
			U(progress, "Text", 0, 0.1f, 0, Txt);
			U(progress, "CriticalPointImage", 0, 0, 0, Img);
			U(U(racing, "Dropper", 1, 1.8f, 0.5f), "Text", 0, 0, 0, Txt);

			var pause = U(ui, "PauseMenu", 0, 0, 3);
			Gazed(U(pause, "ResumeButton", -0.8f, 0, 0), 0.5f);
			Gazed(U(pause, "RestartButton", 0, 0, 0), 0.5f);
			Gazed(U(pause, "ExitButton", 0.8f, 0, 0), 0.5f);

			var program = N(null, "Program", 0, 0, 0);
			var view = program.AddComponent<View>();
			view.ViewRoots = new[] { ui.gameObject };
			view.FirstBlackScreenObjects = new[] { helmet };
			view.Sound3DPrototype = Assets.Prefab("Sound3D");
			view.Sound3DPrototype.AddComponent<AudioSource>();
			program.AddComponent<Program>();
			N(null, "IAPUtil", 0, 0, 0);
		}

		// The bottom menu row 5 m ahead just below eye level; the destiny cubes higher and farther, so sight lines don't cross.
		static void Meta()
		{
			PlayerAnchor();
			for (int i = 1; i <= 5; i++)
				Cube("menu0" + i, (i - 3) * 1.2f, -0.6f, 5, 0.5f, "menu");
			for (int i = 1; i <= 8; i++)
				Cube("destinty0" + i, (i - 4.5f) * 1.4f, 1.5f, 8, 0.7f, "destiny");
			var screen = N(N(null, "MovieScreenHolder", 0, 5, 14).transform, "MovieScreen", 0, 0, 0);
			screen.transform.localScale = new Vector3(8, 4.5f, 1);
			Renderer(screen, "movie");
			// A wall to the left the hand controller draws on while the gaze rests on it.
			Gazed(N(null, "BrushCanvas", -6, 1, 3).transform, 2).gameObject.AddComponent<AimBrushCanvas>();
		}

		// The cut scene's timeline: the proxy's Animator raises the ANIMATOR_* events over 24 s.
		static void Tutorial()
		{
			PlayerAnchor();
			N(null, "geo1", 0, 0, 10, typeof(Animator));
			N(null, "yellow01", 3, 1, 8);
			N(null, "blue03", -3, 1, 8);
			N(null, "green02", -3, -1, 8);
			N(null, "red03", 3, -1, 8);
			var clip = new AnimationClip();
			var events = new[] { "1 ANIMATOR_OnStart", "4 ANIMATOR_OnZoomStart", "7 ANIMATOR_OnMediatorStart Serotonin",
				"10 ANIMATOR_OnMediatorStart Dopamine", "13 ANIMATOR_OnMediatorStart Noradrenaline",
				"16 ANIMATOR_OnMediatorStart Dropper", "19 ANIMATOR_OnMediatorsEnd", "21 ANIMATOR_Play #geo1.Zoom", "24 ANIMATOR_OnEnd" };
			foreach (var e in events)
			{
				var a = e.Split(' ');
				clip.AddEvent(new AnimationEvent { time = float.Parse(a[0]), functionName = a[1], stringParameter = a.Length > 2 ? a[2] : null });
			}
			var proxy = N(null, "TutorialCutSceneProxy", 0, 0, 0);
			proxy.AddComponent<Animator>().Clip = clip;
			proxy.AddComponent<TutorialCutSceneProxy>();
		}

		// Presets 1..4 carry the transmitter names (SceneFlash.BackAndForth); the rest are the names EnvironmentView asks for.
		static UnityEngine.Object ColorSetPrefab()
		{
			var go = Assets.Prefab("ColorSet");
			var set = go.AddComponent<ColorSet>();
			var names = new[] { "Default", "Serotonin", "Dopamine", "Noradrenaline", "Dropper", "art1", "art2", "art3", "art4", "art5",
				"cutscene1", "cutscene2", "cutscene3", "cutscene4", "cutscene5", "menu_default", "destiny_default", "event",
				"vacant_emotion", "epic_emotion", "common_emotion", "game_over", "epic_win", "common_win", "attention", "usual_win",
				"awesome_win" };
			set.Presets = new List<ColorSet.Preset>();
			for (int i = 0; i < names.Length; i++)
			{
				float a = 2 * Mathf.PI * i / names.Length;
				var c = new Color(0.5f + 0.5f * Mathf.Sin(a), 0.5f + 0.5f * Mathf.Sin(a + 2.1f), 0.5f + 0.5f * Mathf.Sin(a + 4.2f));
				set.Presets.Add(new ColorSet.Preset { Name = names[i], AmbientColor = Dim(c, 0.4f), FogColor = Dim(c, 0.6f),
					BgColor = Dim(c, 0.2f), LightColor = c, BaseDiffColor1 = Dim(c, 0.5f), BaseDiffColor2 = Dim(c, 0.3f),
					ActiveDiffColor1 = c, ActiveDiffColor2 = Dim(c, 0.7f) });
			}
			return go;
		}

		static Color Dim(Color c, float k)
		{
			return new Color(c.r * k, c.g * k, c.b * k);
		}

		static UnityEngine.Object ColorsConfigPrefab()
		{
			var go = Assets.Prefab("ColorsConfig");
			var cfg = go.AddComponent<ColorsViewConfig>();
			cfg.TransmitterColors = new List<ColorsViewConfig.TransmitterColorPair>();
			var colors = new Dictionary<Transmitter, Color> { { Transmitter.Serotonin, Color.yellow },
				{ Transmitter.Dopamine, Color.blue }, { Transmitter.Noradrenaline, Color.green }, { Transmitter.Dropper, Color.red } };
			foreach (var pair in colors)
				cfg.TransmitterColors.Add(new ColorsViewConfig.TransmitterColorPair { Transmitter = pair.Key, Color = pair.Value });
			cfg.TrophyGoodColor = new Color(1, 0.8f, 0.2f);
			cfg.TrophyBadColor = new Color(0.6f, 0.2f, 0.8f);
			cfg.TrophyVacantColor = Color.gray;
			cfg.TrophyNoneColor = new Color(0.2f, 0.2f, 0.2f);
			return go;
		}

		static UnityEngine.Object FxPrefab(string name)
		{
			var go = Assets.Prefab(name);
			go.AddComponent<ParticleSystem>();
			go.AddComponent<ParticleDestroyer>();
			return go;
		}

		static UnityEngine.Object PulsarPrefab()
		{
			var go = Assets.Prefab("pulsar");
			var pulsar = go.AddComponent<Pulsar>();
			pulsar.MinDelay = 0.5f;
			pulsar.MaxDelay = 2;
			pulsar.MinSpeed = 0.5f;
			pulsar.MaxSpeed = 1.5f;
			return go;
		}
	}
}
