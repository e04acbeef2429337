// Stand-in for the Unity project's scene "racing" and its racing prefabs: the "__map__" object (RacingController +
// TrackGenerator with their prefab references), the event-picture screen with its flight markers, the player anchor, and
// blank neuron templates that keep only the structure the racing code reads (names, LOD twin, meshes, Pulsar, triggers).
using System.Collections.Generic;
using App.Data;
using R4;
using UnityEngine;
using static UnityStub.StandIns;

namespace UnityStub
{
	public static class RacingScene
	{
		const int ActiveNodes = 28, PassiveNodes = 12;

		// A tetrahedron of about 2 units: every neuron, passive or target, is one.
		static Mesh Blob()
		{
			var m = new Mesh { name = "neuron" };
			m.vertices = new[] { new Vector3(0, 2, 0), new Vector3(-1.7f, -1, -1), new Vector3(1.7f, -1, -1), new Vector3(0, -1, 2) };
			m.triangles = new[] { 0, 2, 1, 0, 1, 3, 0, 3, 2, 1, 2, 3 };
			return m;
		}

		// One segment of neurons along +Z (0..100) around the track line, 10..30 units sideways. Targets are named
		// "race_<radius>_active_<nn>" (radius is the 2nd '_' part); the LOD twin has the same names and places.
		static GameObject Neurons(string name, Mesh mesh, Material mat, bool pulsar)
		{
			var root = Assets.Prefab(name);
			if (pulsar)
				AddPulsar(root);
			for (int i = 0; i < ActiveNodes + PassiveNodes; i++)
			{
				float a = i * 2.4f, r = 10 + i % 5 * 5;
				var node = N(root, i < ActiveNodes ? "race_" + (4 + i % 3 * 2) + "_active_" + i.ToString("00") : "cell_" + i.ToString("00"),
					Mathf.Cos(a) * r, Mathf.Sin(a) * r, 2 + i * 2.4f);
				node.AddComponent<MeshFilter>().sharedMesh = mesh;
				Renderer(node, mat);
			}
			return root;
		}

		// Child 0 "path" of a flight prefab: a mesh whose vertices are the flight's points.
		static void FlightPath(GameObject prefab, string mesh, Vector3[] points)
		{
			N(prefab, "path", 0, 0, 0).AddComponent<MeshFilter>().sharedMesh = new Mesh { name = mesh, vertices = points };
		}

		// A trigger plane across the flight path, "FXTrigger" or "EnvTrigger".
		static void Trigger(GameObject env, string name, float z)
		{
			var go = N(env, name, 0, 0, z);
			var box = go.AddComponent<BoxCollider>();
			box.size = new Vector3(200, 200, 1);
			box.isTrigger = true;
			go.AddComponent<ColliderScript>();
		}

		internal static void Racing()
		{
			// The persistent Player is put back here (origin, facing +Z) after each load of this scene.
			PlayerAnchor();
			// The light the lighting presets tint (ColorSet takes the first Light found).
			N(null, "Directional Light", 0, 10, 0).AddComponent<Light>();

			// The event picture 120 units ahead; a child named after a start texture is where the first-stage flight ends.
			var screen = N(null, "EventScreen", 0, 2, 120);
			Renderer(screen, Mat("event_screen"));
			screen.AddComponent<TextureZoneMarkers>();
			var events = new[] { "family1", "career1", "art1", "travel1", "school1", "lost1", "4_art_core2" };
			for (int i = 0; i < events.Length; i++)
				N(screen, events[i] + "_start", (i % 4 - 1.5f) * 12, i < 4 ? 6 : -6, 0);

			var map = N(null, "__map__", 0, 0, 0);
			var pipe = map.AddComponent<TrackGenerator>();
			pipe.AssignedMaterial = Mat("track");
			// The path meshes here are authored along +Z, as is the world: mirroring z would send the flight away from the marker.
			pipe.Flipzy = false;
			// The in-track cut scene: child 0 holds its path, 120 units along +Z swinging 15 units aside and back.
			var cut = Assets.Prefab("cutscene_track");
			var cutPoints = new Vector3[13];
			for (int i = 0; i < cutPoints.Length; i++)
				cutPoints[i] = new Vector3(Mathf.Sin(i * Mathf.PI / 12) * 15, 0, i * 10);
			FlightPath(cut, "cutscene_path", cutPoints);
			Renderer(N(cut, "tunnel", 0, 0, 60), Mat("cutscene"));
			pipe.CutsceneTracks.Add(cut);

			var rc = map.AddComponent<RacingController>();
			// Races without the fly-in start 50 units before the first playable segment, 20 before the ready trigger (-30).
			rc.PlayerStartDistance = -50;
			// The chain shot flies at this many units a second (the linked neuron is at most ChainRadius 60 away).
			rc.ChainShotSpeed = 40;
			var neuron = Mat("neuron");
			rc.ActiveNeuronMaterial1 = Mat("neuron_active");
			rc.ActiveNeuronMaterial1.SetColor("_PulseColor", Color.white);
			rc.BaseNeuronMaterial = neuron;
			rc.GrelkaNeuronMaterial = Mat("neuron_grelka");
			rc.GrelkaNeuronMaterial.SetColor("_PulseColor", Color.gray);
			rc.PassiveMaterials = new List<Material> { Mat("passive_a"), Mat("passive_b") };
			var mesh = Blob();
			rc.NeuronListSpecial.Add(Neurons("neurons", mesh, neuron, true));
			rc.NeuronListSpecialLOD.Add(Neurons("neuronsLOD", mesh, neuron, false));
			rc.NeuronEnvListSpecial.Add(Prefab("env"));
			rc.EndTrackObject = Prefab("end_track");
			rc.ChainNeuronFX = Prefab("chain_fx", typeof(ParticleSystem));
			rc.GrelkaNeuronFX = Prefab("grelka_fx", typeof(ParticleSystem));
			rc.ChainShotFX = Prefab("chain_shot", typeof(TrailRenderer));
			rc.ChainShotFX.GetComponent<TrailRenderer>().sharedMaterial = Mat("chain_shot");
			rc.PassivePulsar = Prefab("passive_pulsar", typeof(Pulsar));

			// Flight into the picture: the path after the marker, 60 units on along +Z, is child 0 of the pre-segment.
			rc.PreSegmentCutsceneObj = Assets.Prefab("pre_segment");
			var points = new Vector3[7];
			for (int i = 0; i < points.Length; i++)
				points[i] = new Vector3(0, 0, i * 10);
			FlightPath(rc.PreSegmentCutsceneObj, "pre_segment_path", points);
			rc.PreSegmentCutsceneScreenObj = Prefab("pre_screen");
			rc.PreSegmentCutsceneScreenObj.transform.position = new Vector3(0, 0, 120);
			Renderer(rc.PreSegmentCutsceneScreenObj, Mat("pre_screen"));
			rc.FXTriggerObj = Prefab("flight_fx", typeof(LookAt));
			rc.FlightSphere = Prefab("flight_sphere");
			Renderer(rc.FlightSphere, Mat("flight_sphere")).sharedMaterial.SetColor("_Color", Color.white);
			rc.FlightSphere.AddComponent<FadeSphereController>();
			rc.FlightEnv = Assets.Prefab("flight_env");
			Trigger(rc.FlightEnv, "FXTrigger", 40);
			Trigger(rc.FlightEnv, "EnvTrigger", 100);

			// Debug start (RacingStateController with no stages): RacingTest drives "__map__".
			N(null, "RacingTest", 0, 0, 0).AddComponent<RacingTest>().Emotions = new List<Emotion> { Emotion.Joy, Emotion.Fear };
		}
	}
}
