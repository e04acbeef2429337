// The host: plays the engine's part for the game. It starts the engine stand-in on the scene "loading",
// runs frames and takes typed commands from standard input, one a line (see README.md).
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using App.Models;
using App.Views;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStub;

namespace Host
{
	/// <summary>
	/// Turns standard-input commands into engine actions. Two pieces of state carry between
	/// commands: the object the head keeps facing, and the numbering that the last `targets`
	/// listing gave.
	/// </summary>
	public static class HostMain
	{
		/// <summary>
		/// Each frame, Step turns the main camera towards this object. `look` sets it, and Start
		/// clears it because it belongs to the previous scene.
		/// </summary>
		static Transform _lookAt;
		/// <summary>
		/// `look #n` reads this list with a 1-based number, so `targets` must have run in the
		/// current scene to fill it.
		/// </summary>
		static AimTarget[] _targets = new AimTarget[0];

		public static int Main(string[] args)
		{
			var scene = "loading";
			// Flags are read in pairs, such as `--scene menu --seed 7`. Unknown flags are skipped,
			// and a trailing flag with no value is ignored.
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--data") Engine.DataPath = System.IO.Path.GetFullPath(args[i + 1]);
				else if (args[i] == "--scene") scene = args[i + 1];
				else if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[i + 1]));
				else if (args[i] == "--gamepad") InputState.JoystickNames = new[] { args[i + 1] };
			}
			Start(scene);
			string line;
			// The loop ends at end of input, or once a command or script has asked the engine to
			// quit.
			while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and `#` lines are neither echoed nor run.
				if (line.Length == 0 || line.StartsWith("#")) continue;
				// Each command is echoed before its output, so a transcript pairs every input with
				// its result.
				Console.WriteLine("> " + line);
				try
				{
					Console.Write(Execute(line));
				}
				catch (Exception e)
				{
					// A failing command only prints its message after `!`, and the next line is
					// still read.
					Console.WriteLine("! " + e.Message);
				}
			}
			return 0;
		}

		/// <summary>
		/// Runs one command line; returns what `show` and `targets` print.
		/// </summary>
		public static string Execute(string line)
		{
			// The first word is the command and the rest, trimmed, is its argument. For example,
			// `press Start game` gives `press` and `Start game`.
			var cmd = line.Split(' ')[0];
			var arg = line.Substring(cmd.Length).Trim();
			switch (cmd)
			{
				case "look":
					// `#2` picks the second target from the last `targets` listing. Any other
					// argument is an active object's name, and Find throws if there is none.
					var go = arg.StartsWith("#") ? _targets[int.Parse(arg.Substring(1)) - 1].gameObject : Find(arg);
					_lookAt = go.transform;
					// A second and a frame, so a default 1 s dwell completes while looking.
					Step(1f + Engine.FrameTime);
					break;
				// Invariant culture makes `0.5` parse the same under every system locale.
				case "wait": Step(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
				// Key names are matched without regard to case. Each input command then runs one
				// frame so that scripts see the input.
				case "key": InputState.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); Step(0); break;
				case "tap": GvrViewer.Instance.Tap(); InputState.MouseDown(0); Step(0); break;
				case "press": Gui.Press(arg); Step(0); break;
				case "click": InputState.Click(GameObject.Find(arg)); Step(0); break;
				case "hand": Hand(arg); Step(0); break;
				// `menu`, `list`, `show` and `targets` return text and run no frame of their own.
				case "menu": return Menu(arg);
				case "list": return List(Find(arg));
				case "show": return Show();
				case "targets": return Targets();
				case "scene": Start(arg); break;
				case "quit": Application.Quit(); break;
				default: throw new ArgumentException("unknown command " + cmd);
			}
			return "";
		}

		/// <summary>
		/// Starts the engine on that scene and runs its first frame.
		/// </summary>
		public static void Start(string scene)
		{
			// Start runs one frame, so the new scene's objects exist before the next command.
			_lookAt = null;
			Engine.Start(scene);
			Step(0);
		}

		// Runs frames for that many seconds (at least one), keeping the head turned to the looked-at object.
		static void Step(float seconds)
		{
			// Counted in frames: a relaunch (Relauncher) starts the engine's clock again from 0.
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / Engine.FrameTime - 1e-4));
			// The 1e-4 keeps float error from adding a frame. With a 0.02 s frame, 1.02 s gives 51
			// frames rather than 52. The loop also stops early once the engine is asked to quit.
			for (int i = 0; i < frames && !Engine.QuitRequested; i++)
			{
				// The camera is looked up again every frame, because a frame may load a scene that
				// replaces it.
				var head = Camera.main;
				if (_lookAt != null && head != null)
					head.transform.rotation = Quaternion.LookRotation(_lookAt.position - head.transform.position);
				Engine.Frame();
			}
		}

		static void Hand(string arg)
		{
			var a = arg.Split(' ');
			// `turn 10 90` sets pitch 10 and yaw 90. An unknown subcommand changes nothing.
			switch (a[0])
			{
				case "connect": GvrController.State = GvrConnectionState.Connected; break;
				case "disconnect": GvrController.State = GvrConnectionState.Disconnected; break;
				case "turn": GvrController.Orientation = Quaternion.Euler(float.Parse(a[1]), float.Parse(a[2]), 0); break;
				case "touch": GvrController.IsTouching = a[1] == "on"; break;
				case "click": GvrController.Click(); break;
				case "app": GvrController.App(); break;
			}
		}

		static GameObject Find(string name)
		{
			// GameObject.Find sees only active objects, so an object that is switched off is
			// reported as missing.
			var go = GameObject.Find(name);
			if (go == null) throw new ArgumentException("no active object " + name);
			return go;
		}

		// Runs an item of a component's inspector menu ([ContextMenu]) on that object, as the editor does.
		static string Menu(string arg)
		{
			var go = Find(arg.Split(' ')[0]);
			// The object's name is the first word and the item is everything after it. For
			// example, `menu Board Reset all` runs the item `Reset all` on Board.
			var item = arg.Substring(go.name.Length).Trim();
			var ran = false;
			// Every method with that menu label, on every behaviour of the object, is run.
			foreach (var c in go.GetComponents<MonoBehaviour>())
				foreach (var m in c.GetType().GetMethods().Where(m => m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item)))
				{
					m.Invoke(c, null);
					ran = true;
				}
			if (!ran) throw new ArgumentException("no menu item " + item);
			// The object's children are listed afterwards, so the effect of the item shows at
			// once.
			return List(go);
		}

		// The object's children: position and each component's public settings.
		static string List(GameObject go)
		{
			var o = new StringBuilder();
			// Only direct children are listed, one line each.
			foreach (Transform child in go.transform)
			{
				o.Append("  " + child.name + " at " + child.position + ":");
				foreach (var c in child.gameObject.GetComponents<Component>().Where(c => !(c is Transform)))
				{
					o.Append(" " + c.GetType().Name);
					// The type chain is walked up to the engine base classes. This prints the
					// public fields and properties the game itself declares, starting with the
					// most derived type.
					for (var t = c.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
						foreach (var m in t.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
							if (m is FieldInfo || m is PropertyInfo)
								o.Append(" " + m.Name + "=" + (m is FieldInfo f ? f.GetValue(c) : ((PropertyInfo)m).GetValue(c)));
				}
				o.AppendLine();
			}
			return o.ToString();
		}

		static object Static(string name)
		{
			// Reads the model and view that ActiveComponent shares. Before the game's start sets
			// them, they read as null.
			return typeof(ActiveComponent).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		static string Show()
		{
			var o = new StringBuilder();
			var model = Static("_model") as Model;
			o.AppendLine("scene: " + SceneManager.GetActiveScene().name + (model != null ? ", state: " + model.State : "")
				+ (Time.timeScale == 0 ? ", paused" : ""));
			o.AppendLine("  lighting: ambient " + RenderSettings.ambientLight + ", fog " + RenderSettings.fogColor);
			var view = Static("_view") as View;
			if (view != null)
				o.AppendLine("  view: " + (view.IsFaded() ? "faded" : "clear") + (view.IsFadeInProgress ? ", fading" : "")
					+ ", cursor " + (Cursor.visible ? "on" : "off") + ", device view " + (UnityEngine.VR.VRSettings.showDeviceView ? "on" : "off"));
			var reticle = Camera.main != null ? Camera.main.GetComponentInChildren<Reticle>() : null;
			if (reticle != null)
				o.AppendLine(string.Format("  reticle: at {0:0.00} m, progress {1:0.00}", reticle.transform.localPosition.z, reticle.Progress));
			if (GvrController.State == GvrConnectionState.Connected)
				o.AppendLine("  hand: strokes " + UnityEngine.Object.FindObjectsOfType<TrailRenderer>().Count(t => t.transform.parent == null));
			foreach (var t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)))
				o.AppendLine("  text " + t.name + ": " + t.text.Replace("\n", " | "));
			var target = typeof(OvertipView).GetField("_target", BindingFlags.NonPublic | BindingFlags.Instance);
			// Only image overtips whose private target is set are listed.
			foreach (var v in UnityEngine.Object.FindObjectsOfType<OvertipView>().Where(v => v.name.StartsWith("ImageOvertip") && target.GetValue(v) != null))
				o.AppendLine("  image overtip over " + ((Transform)target.GetValue(v)).name);
			var type = typeof(BottomMenuButtonView).GetField("_type", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (var b in UnityEngine.Object.FindObjectsOfType<BottomMenuButtonView>().OrderBy(b => b.name))
			{
				var btn = (BottomMenuButton)type.GetValue(b);
				// Slots of type None are not listed.
				if (btn != BottomMenuButton.None)
					o.AppendLine("  menu " + b.name + ": " + View.GetButtonText(btn) + " (" + btn + ")");
			}
			foreach (var l in Gui.LastLabels)
				o.AppendLine("  gui " + l);
			return o.ToString();
		}

		static string Targets()
		{
			var o = new StringBuilder();
			// The numbering is rebuilt from the enabled targets sorted by name, so it stays the
			// same while that set is unchanged.
			_targets = UnityEngine.Object.FindObjectsOfType<AimTarget>().Where(t => t.enabled).OrderBy(t => t.name).ToArray();
			for (int i = 0; i < _targets.Length; i++)
			{
				var t = _targets[i];
				var node = t.GetComponent<R4.RacingNode>();
				// A line looks like `#1 target Gate (0.0, 1.0, 5.0) dwell 1s`, with the racing
				// node's type and transmitter added when the target has a node.
				o.AppendLine("  #" + (i + 1) + " target " + t.name + " " + t.transform.position + " dwell " + t.ActivationDuration + "s"
					+ (node != null ? " " + node.Type + " " + node.Transmitter : ""));
			}
			return o.ToString();
		}
	}
}
