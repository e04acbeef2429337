// Stand-in for the Unity project's scenes "loading", "meta" and "tutorial" (only the objects the scripts bind or find,
// placed so the gaze reaches its targets) and for the prefabs the views load from Resources.
using System;
using System.Collections.Generic;
using App.Data;
using App.Views;
using UnityEngine;
using UnityEngine.UI;
using static UnityStub.StandIns;
using Text = UnityEngine.UI.Text;

namespace UnityStub
{
	public static class GameScenes
	{
		const int IgnoreRaycast = 2, Targets = 8;
		static readonly Type Txt = typeof(Text), Img = typeof(Image), Raw = typeof(RawImage);

		internal static void RegisterResources()
		{
			Assets.Resource("ColorSet", ColorSetPrefab);
			Assets.Resource("ColorsConfig", ColorsConfigPrefab);
			Assets.Resource("Fx/FXHit", () => FxPrefab("FXHit"));
			Assets.Resource("Fx/FXHitRed", () => FxPrefab("FXHitRed"));
			Assets.Resource("DestinyButtons/pulsar", PulsarPrefab);
		}

		// A gaze target: a box collider of that size on the Gaze layer.
		static GameObject Gazed(GameObject go, float size)
		{
			go.layer = Gaze;
			go.AddComponent<BoxCollider>().size = Vector3.one * size;
			return go;
		}

		static void Cube(string name, float x, float y, float z, float size, string material)
		{
			var go = Primitive(name, PrimitiveType.Cube, x, y, z);
			go.layer = Gaze;
			go.transform.localScale = Vector3.one * size;
			go.GetComponent<MeshRenderer>().sharedMaterial = Mat(material);
		}

		internal static void Loading()
		{
			var player = N(null, "Player", 0, 0, 0, typeof(SphereCollider));
			player.layer = IgnoreRaycast;
			var head = N(player, "CenterEyeAnchor", 0, 0, 0, typeof(Camera));
			head.AddComponent<AimWatcher>().Mask = 1 << 0 | 1 << Targets | 1 << Gaze;
			N(head, "LeftEyeAnchor", -0.032f, 0, 0, typeof(Camera));
			N(head, "RightEyeAnchor", 0.032f, 0, 0, typeof(Camera));
			AddReticle(head);
			var helmet = Renderer(N(head, "HelmetGeo", 0, 0, 0), Mat("helmet"));
			helmet.enabled = false; // shown after the first black screen (View.FirstBlackScreenObjects)
			Ui(head, "HelmetUI", 0, 0, 1, typeof(Canvas));
			var subtitles = Ui(Ui(head, "CameraUI", 0, 0, 1, typeof(Canvas)), "SubtitlesView", 0, -0.3f, 0);
			Ui(subtitles, "SubtitlesText", 0, 0, 0, Txt);

			var hand = N(N(player, "HandControllerAnchor", 0.25f, -0.5f, 0.2f), "Hand", 0, 0, 0.1f);
			AddReticle(hand);
			N(N(hand, "TouchPoint", 0, 0, 1), "Brush", 0, 0, 0, typeof(TrailRenderer));
			Renderer(N(hand, "Ray", 0, 0, 0), Mat("ray"));
			Renderer(N(player, "Brain", 0, 1.5f, 6), Mat("brain"));

			// The world UI hangs off the player so it survives scene loads; distances are metres from the head.
			var ui = Ui(player, "ScreenUI", 0, 0, 0, typeof(Canvas));
			ui.GetComponent<Canvas>().enabled = false;
			foreach (var name in new[] { "Overtip", "TextOvertip", "ImageOvertip" })
			{
				var o = Ui(ui, name, 0, 0, 2);
				Ui(o, "Text", 0, 0, 0, Txt);
				Ui(o, "Image", 0, 0.2f, 0, Img);
			}
			var trophy = Ui(ui, "TrophyOvertip", 0, 0, 2);
			foreach (var name in new[] { "Good", "Bad", "Vacant" })
				Ui(trophy, name, 0, 0, 0, Img);

			Ui(ui, "MainMenu", 0, 0, 4);
			Ui(ui, "OptionsMenu", 0, 0, 4);
			Ui(ui, "DestinySelectionScreen", 0, 0, 4);
			Ui(ui, "ImportantMessage", 0, 3, 8, Txt);

			var meta = Ui(ui, "MetaGameScreen", 0, 0, 0);
			var item = Ui(Ui(meta, "History", 0, 0, 0), "HistoryItem", 0, -1.5f, 4, Raw);
			Ui(item, "Counter", 0, 0.4f, 0, Txt);
			Ui(item, "Text", 0, -0.4f, 0, Txt);
			Ui(meta, "MetaCounter", 0, 4, 9, Txt);
			Ui(meta, "KeyMomentDesc", 0, -2, 9, Txt);
			var brief = Ui(meta, "RacingBriefSceen", 0, 2.5f, 4);
			var top = Ui(brief, "TopBlock", 0, 1, 0);
			Ui(top, "DestinyText", 0, 0, 0, Txt);
			Ui(top, "DestinyTextBack", 0, 0, 0.01f, Txt);
			Ui(top, "Trophy", 1, 0, 0, Img, typeof(Animator));
			Ui(brief, "Back", 0, 0, 0.1f);
			foreach (var block in new[] { "LeftBlock", "CenterBlock", "RightBlock" })
			{
				var b = Ui(brief, block, block == "LeftBlock" ? -2 : block == "RightBlock" ? 2 : 0, 0, 0);
				Gazed(Ui(b, "EmotionIcon", 0, 0, 0, Img), 0.5f);
				Ui(b, "EmotionText", 0, -0.4f, 0, Txt);
				Ui(b, "DestinyText", 0, -0.7f, 0, Txt);
				Ui(b, "EventPreviewPicture", 0, 1.2f, 0, Raw);
			}

			var racing = Ui(ui, "RacingEmotions", 0, -0.8f, 2.5f);
			foreach (var side in new[] { "RacingEmotionsLeft", "RacingEmotionsRight" })
			{
				var v = Ui(racing, side, side.EndsWith("Left") ? -0.8f : 0.8f, 0, 0);
				var end = Ui(v, "EndRacingButton", 0, -0.35f, 0);
				Ui(end, "Text", 0, 0.15f, 0, Txt);
				Gazed(Ui(end, "Button", 0, 0, 0), 0.3f);
				var w = Ui(v, "EmotionWidget", 0, 0.2f, 0);
				Ui(w, "Fx", 0, 0, 0.01f, Img);
				Gazed(Ui(w, "Emotion", 0, 0, 0, Img), 0.3f);
				Ui(w, "EventPreviewPicture", 0, 0.8f, 0, Raw);
				Ui(w, "EmotionText", 0, -0.2f, 0, Txt);
				Ui(w, "DestinyText", 0, 0.2f, 0, Txt);
				Ui(v, "DisableOverlay", 0, 0, -0.01f);
				foreach (var t in new[] { "D", "S", "N" })
				{
					var g = Ui(v, t, t == "D" ? -0.25f : t == "S" ? 0 : 0.25f, 0.5f, 0);
					Ui(g, "Text", 0, 0, 0, Txt);
					Ui(g, "Check", 0, 0, 0, Img);
				}
			}
			var progress = Ui(racing, "RacingProgress", -0.5f, 1.8f, 0.5f, Img);
			progress.GetComponent<RectTransform>().sizeDelta = new Vector2(1, 0.05f);
			Ui(progress, "Text", 0, 0.1f, 0, Txt);
			Ui(progress, "CriticalPointImage", 0, 0, 0, Img);
			Ui(Ui(racing, "Dropper", 1, 1.8f, 0.5f), "Text", 0, 0, 0, Txt);

			var pause = Ui(ui, "PauseMenu", 0, 0, 3);
			Gazed(Ui(pause, "ResumeButton", -0.8f, 0, 0), 0.5f);
			Gazed(Ui(pause, "RestartButton", 0, 0, 0), 0.5f);
			Gazed(Ui(pause, "ExitButton", 0.8f, 0, 0), 0.5f);

			var program = N(null, "Program", 0, 0, 0);
			program.AddComponent<View>().FirstBlackScreenObjects = new[] { helmet };
			program.AddComponent<Program>();
			N(null, "IAPUtil", 0, 0, 0);
		}

		// The bottom menu row 5 m ahead just below eye level; the destiny cubes higher and farther, so sight lines don't cross.
		internal static void Meta()
		{
			PlayerAnchor();
			for (int i = 1; i <= 5; i++)
				Cube("menu0" + i, (i - 3) * 1.2f, -0.6f, 5, 0.5f, "menu");
			for (int i = 1; i <= 8; i++)
				Cube("destinty0" + i, (i - 4.5f) * 1.4f, 1.5f, 8, 0.7f, "destiny");
			var screen = N(N(null, "MovieScreenHolder", 0, 5, 14), "MovieScreen", 0, 0, 0);
			screen.transform.localScale = new Vector3(8, 4.5f, 1);
			Renderer(screen, Mat("movie"));
			// A wall to the left the hand controller draws on while the gaze rests on it.
			Gazed(N(null, "BrushCanvas", -6, 1, 3), 2).AddComponent<AimBrushCanvas>();
		}

		// The cut scene's timeline: the proxy's Animator raises the ANIMATOR_* events over 24 s.
		internal static void Tutorial()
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
			// The Animator here is handed the clip directly through Clip, unlike Unity's Animator,
			// which has no Clip property and plays clips through a RuntimeAnimatorController.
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
			return Prefab(name, typeof(ParticleSystem), typeof(ParticleDestroyer));
		}

		static UnityEngine.Object PulsarPrefab()
		{
			var go = Assets.Prefab("pulsar");
			AddPulsar(go);
			return go;
		}
	}
}
