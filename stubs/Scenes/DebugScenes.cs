// Stand-in for the Unity project's debug and sample scenes: each holds only the objects its script finds by name and
// the inspector values it needs. "racingtest" is the racing scene opened on its own in the editor.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using App.Controllers;
using App.Data;
using GraphTest;
using UnityEngine;
using UnityEngine.UI;
using static UnityStub.StandIns;
using Text = UnityEngine.UI.Text;

namespace UnityStub
{
	public static class DebugScenes
	{
		public static void Register()
		{
			Scenes.Register("debugstarter", DebugStarterScene);
			Scenes.Register("debugloader", () => N(null, "DebugLoader", 0, 0, 0).AddComponent<DebugLoader>());
			Scenes.Register("assistantdebug", AssistantDebugScene);
			Scenes.Register("racingtest", RacingTestScene);
			Scenes.Register("nnreal", NNRealScene);
			Scenes.Register("nnrealtext", NNRealTextScene);
			Scenes.Register("nnetwork", NNetworkScene);
			Scenes.Register("graphtest", GraphTestScene);
			Scenes.Register("spherecanvas", SphereCanvasScene);
			Scenes.Register("wwisetest", () => N(null, "WwiseTest", 0, 0, 0).AddComponent<WwiseTest>());
			Scenes.Register("helpers", HelpersScene);
			Scenes.Register("editortools", EditorToolsScene);
		}

		static GameObject Head()
		{
			return N(null, "Head", 0, 0, 0, typeof(Camera));
		}

		// The player rig a scene needs to be aimed at (head camera with the gaze ray and the reticle; VRSwitcher gives the
		// reticle its head scale), the anchor it is put on, and one gaze target.
		static void DebugStarterScene()
		{
			var head = N(N(null, "Player", 0, 0, 0), "CenterEyeAnchor", 0, 0, 0, typeof(Camera));
			head.AddComponent<AimWatcher>().Mask = 1 << Gaze;
			AddReticle(head);
			N(null, "VRSwitcher", 0, 0, 0, typeof(VRSwitcher));
			PlayerAnchor(-2);
			var cube = Primitive("cube", PrimitiveType.Cube, 0, 0, 5);
			cube.layer = Gaze;
			cube.AddComponent<AimTarget>();
			N(null, "DebugStarter", 0, 0, 0, typeof(DebugStarter));
		}

		static void AssistantDebugScene()
		{
			Ui(Ui(null, "SubtitlesView", 0, 0, 1), "SubtitlesText", 0, 0, 0, typeof(Text));
			N(null, "Brain", 0, 1.5f, 6);
			N(null, "AssistantDebug", 0, 0, 0, typeof(AssistantDebug));
		}

		// The racing scene started on its own: DebugLoader brings "loading", and the editor's Play enters the Racing state
		// with no stages played, which is the debug race of RacingTest.
		static void RacingTestScene()
		{
			RacingScene.Racing();
			N(null, "DebugLoader", 0, 0, 0, typeof(DebugLoader), typeof(RacingStatePlay));
		}

		// The editor's Play on this scene: once the Program has faded out of Loading, this scene is taken as loaded for the
		// Racing state instead of the main menu's, so the state is entered and the picture fades in.
		class RacingStatePlay : MonoBehaviour
		{
			void Update()
			{
				var controller = Program.Instance != null ? Program.Instance.GetComponent<Controller>() : null;
				if (controller == null || !controller.IsInited || !Program.Instance.GetComponent<App.Views.View>().IsFaded())
					return;
				controller.StopAllCoroutines();
				typeof(Controller).GetField("_nowLoadingState", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, ScenarioState.Racing);
				controller.StartCoroutine((IEnumerator)typeof(Controller).GetMethod("OnLevelWasLoaded", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(controller, new object[] { 0 }));
				Destroy(this);
			}
		}

		// Learns OR of two inputs (Values[0] is the bias 1); the camera is for the weight labels.
		static void NNRealScene()
		{
			Head().transform.position = new Vector3(20, 0, -60);
			Primitive("neuron", PrimitiveType.Sphere, 0, 0, 100);
			var nn = N(null, "NeuralNetworkReal", 0, 0, 0).AddComponent<NNReal.NeuralNetworkReal>();
			nn.Layers = new List<int> { 2, 2, 1 };
			nn.Weights = new Vector2(-1, 1);
			nn.Alpha = 1;
			nn.EnoughError = 0.35f;
			nn.Epochs = 200;
			nn.TrainSamples = new List<NNReal.NeuralNetworkReal.Sample>();
			foreach (var s in new[] { new[] { 1, 0, 0, 0f }, new[] { 1, 0, 1, 1f }, new[] { 1, 1, 0, 1f }, new[] { 1, 1, 1, 1f } })
				nn.TrainSamples.Add(new NNReal.NeuralNetworkReal.Sample { Values = new[] { s[0], s[1], s[2] }, Results = new[] { s[3] } });
			nn.TestSamples = nn.TrainSamples.GetRange(1, 2);
		}

		static void NNRealTextScene()
		{
			var nn = N(null, "NeuralNetworkRealText", 0, 0, 0).AddComponent<NNRealText.NeuralNetworkRealText>();
			nn.Layers = new List<int> { 2, 4, 1 };
			nn.Weights = new Vector2(-1, 1);
			nn.Alpha = 2;
			nn.EnoughError = 0.015f;
			nn.Epochs = 1000;
		}

		// s, d and n fire every 2 s; a takes the stronger of s and d, b of d and n; "out" sums what a and b bring.
		static void NNetworkScene()
		{
			Head().transform.position = new Vector3(0, 0, -10);
			var canvas = Ui(null, "Canvas", 0, 0, 0, typeof(Canvas));
			Ui(canvas, "TextProt", 0, 0, 0, typeof(Text));
			Ui(canvas, "Result", 0, 0, 0, typeof(Text));
			var trail = N(Primitive("mediator", PrimitiveType.Sphere, 0, 0, 50), "trail", 0, 0, 0).AddComponent<TrailRenderer>();
			trail.sharedMaterial = Mat("trail");
			var s = Neuron("s", -4, 2, Transmitter.Serotonin, 5);
			var d = Neuron("d", -4, 0, Transmitter.Dopamine, 4);
			var n = Neuron("n", -4, -2, Transmitter.Noradrenaline, 3);
			var a = Neuron("a", 0, 1, Transmitter.Serotonin, 0, s, d);
			var b = Neuron("b", 0, -1, Transmitter.Serotonin, 0, d, n);
			var net = N(null, "NNetwork", 0, 0, 0).AddComponent<NNetwork>();
			net.Start = new List<NNeuron> { s, d, n };
			net.Result = Neuron("out", 4, 0, Transmitter.Serotonin, 0, a, b);
		}

		static NNeuron Neuron(string name, float x, float y, Transmitter type, float power, params NNeuron[] input)
		{
			var n = Primitive(name, PrimitiveType.Sphere, x, y, 0).AddComponent<NNeuron>();
			n.Type = type;
			n.PersistentPower = power;
			n.Input = new List<NNeuron>(input);
			return n;
		}

		// The nodes named in Resources/Connections/graph.json.
		static void GraphTestScene()
		{
			for (int i = 1; i <= 6; i++)
				Primitive("n" + i, PrimitiveType.Sphere, i * 2, i % 2, 10);
			var graph = N(null, "graph", 0, 0, 0).AddComponent<ConnectionsGraph>();
			graph.NodeActivator = "n1";
			graph.NodeActivators = new string[0];
			graph.OneNeuronTime = 0.5f;
			graph.ActivatorStartTimeout = 3;
		}

		static void SphereCanvasScene()
		{
			var head = Head();
			Ui(head, "HelmetUI", 0, 0, 2, typeof(Canvas));
			Ui(null, "OgranelleOvertip", 0, 0, 2, typeof(Text)).GetComponent<Text>().text = "overtip";
			var test = N(null, "SphereCanvasTest", 0, 0, 0).AddComponent<SphereCanvasTest>();
			test.Objects = new[] { Primitive("left", PrimitiveType.Cube, -5, 0, 5).transform, Primitive("up", PrimitiveType.Cube, 0, 6, 6).transform };
		}

		static void HelpersScene()
		{
			var head = Head();
			var canvas = Ui(null, "Canvas", 0, 0, 2, typeof(Canvas));
			var widget = Ui(canvas, "InfoWidget", 0, 0, 0).AddComponent<InfoWidgetView>();
			widget.Text = Ui(widget.gameObject, "Label", 0, 0.2f, 0, typeof(Text)).GetComponent<Text>();
			widget.Text.text = "Scanning";
			widget.FormattedText = Ui(widget.gameObject, "Counters", 0, 0, 0, typeof(Text)).GetComponent<Text>();
			widget.FormattedText.text = "{0}% of {1}";
			widget.Image = Ui(widget.gameObject, "Icon", 0, -0.2f, 0, typeof(Image), typeof(Animator)).GetComponent<Image>();
			widget.FirstValue = 50;
			widget.SecondValue = 86000;
			widget.CharLength = 0.05f;
			widget.CountersFillingTime = 1;
			Ui(canvas, "StartLabel", 0, -0.5f, 0, typeof(Text), typeof(LocalizedText)).GetComponent<Text>().text = "btn_Start";

			var rotation = N(null, "Keyhole", 0, 0, 3).AddComponent<DelayedRotation>();
			rotation.RotationInitiator = head.transform;
			rotation.LLMarker = N(null, "LL", -2, -1, 5).transform;
			rotation.RTMarker = N(null, "RT", 2, 1, 5).transform;
			N(null, "right", 10, 0, 3);

			N(null, "LookAt", 3, 0, 4).AddComponent<LookAt>().LookAtThis = head;
			var waves = N(null, "CreepWaves", 0, 0, 0).AddComponent<CreepWavesController>();
			waves.Creeps = new[] { Prefab("creep") };
			waves.Timeout = 5;
			waves.Speed = 30;
			// The scene's serialized spline.
			typeof(CreepWavesController).GetField("_spline", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(waves,
				new Utils.Splines.Spline { Points = { new Vector3(-30, 0, 40), new Vector3(0, 10, 50), new Vector3(30, 0, 40) } });
		}

		static void EditorToolsScene()
		{
			var lods = N(null, "LODs", 0, 0, 0, typeof(LODGroup), typeof(R4.LODMaker));
			var group = lods.GetComponent<LODGroup>();
			group.animateCrossFading = true;
			group.fadeMode = LODFadeMode.SpeedTree;
			group.localReferencePoint = new Vector3(0, 1, 0);
			group.size = 12;
			N(lods, "lod_a", 0, 0, 0);
			N(lods, "lod_b", 0, 0, 0, typeof(LODGroup));

			var colliders = N(null, "Colliders", 0, 0, 0).AddComponent<ColliderProvider>();
			colliders.RadiusMul = 1.5f;
			N(colliders.gameObject, "race_4_active_01", 0, 0, 0);
			N(colliders.gameObject, "a_2_b", 0, 0, 0);
			N(colliders.gameObject, "cell_01", 0, 0, 0);
		}
	}
}
