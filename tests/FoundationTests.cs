/*
 * Checks the groundwork the game code uses: SceneBind fields filled by SceneBindContainer, the
 * call order of WeakEvent, and the StaticData tables built from the data resource. Start points
 * the engine at a fresh data folder, clears the captured logs and starts it before any data is
 * loaded, so the warnings and errors it logs can be asserted. GlobalBound binds against the whole
 * scene, while LocalBound binds only under its own transform.
 */
using System;
using System.Collections.Generic;
using App.Data;
using Newtonsoft.Json;
using Unity.Components.Events;
using UnityEngine;
using UnityStub;
using Xunit;

/// <summary>
/// Issue 2: what every job rests on: scene binding, events and static data.
/// </summary>
public class FoundationTests
{
	public class Probe : MonoBehaviour
	{
	}

	public class Made : MonoBehaviour
	{
	}

	// Binds against the whole scene, as controllers do.
	public class GlobalBound : ActiveComponent
	{
		[SceneBind("Panel/Label")] public Probe ByPath;
		/// <summary>
		/// This path lies under an inactive root, so the scene-wide search leaves the field null.
		/// </summary>
		[SceneBind("Proto/Row/Label")] public Probe Inactive;
		/// <summary>
		/// The true flag lets a missing component be added to the object found at the path, so the
		/// Label gets a BoxCollider.
		/// </summary>
		[SceneBind("Panel/Label", true)] public BoxCollider CreatedOnPath;
		/// <summary>
		/// Without a path, the test expects the Made to be created on an object other than Global.
		/// </summary>
		[SceneBind] public Made CreatedByType;

		protected override void OnInit()
		{
			SceneBindContainer.BindObjects(this);
		}
	}

	// Binds under its own object, as views and overtip clones do.
	public class LocalBound : ActiveComponent
	{
		[SceneBind("Row/Label")] public Probe ByPath;
		/// <summary>
		/// false means the field is found by type under the transform and never created.
		/// </summary>
		[SceneBind(false)] public Probe ByType;
		[SceneBind] public Made CreatedByType;
		/// <summary>
		/// No child by this name exists, so the field stays null.
		/// </summary>
		[SceneBind("Row/Nope")] public Probe Missing;
		/// <summary>
		/// Row exists but has no BoxCollider, and false forbids adding one.
		/// </summary>
		[SceneBind("Row", false)] public BoxCollider NotCreated;

		protected override void OnInit()
		{
			// Passing the transform limits the search to this hierarchy, and the test shows that
			// inactive children are found there.
			SceneBindContainer.BindObjects(this, transform);
		}
	}

	static void Start()
	{
		Engine.DataPath = Play.NewDataFolder();
		Play.Logs.Clear();
		Engine.Start("loading");
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	[Fact]
	public void SceneBindFindsByPathAndTypeAndCreatesMissing()
	{
		Start();
		var label = Child(new GameObject("Panel"), "Label").AddComponent<Probe>();
		var proto = new GameObject("Proto");
		var row = Child(proto, "Row");
		var hidden = Child(row, "Label").AddComponent<Probe>();
		proto.SetActive(false);

		var global = new GameObject("Global").AddComponent<GlobalBound>();
		global.Init();
		Assert.Same(label, global.ByPath);
		Assert.Null(global.Inactive);
		Assert.Same(label.gameObject, global.CreatedOnPath.gameObject);
		Assert.NotSame(global.gameObject, global.CreatedByType.gameObject);

		// LocalBound is added to the inactive Proto, so its search reaches the hidden label that
		// the scene-wide search could not.
		var local = proto.AddComponent<LocalBound>();
		local.Init();
		Assert.Same(hidden, local.ByPath);
		Assert.Same(hidden, local.ByType);
		Assert.Same(proto, local.CreatedByType.gameObject);
		Assert.Null(local.Missing);
		Assert.Null(local.NotCreated);
		Assert.Null(row.GetComponent<BoxCollider>());
	}

	[Fact]
	public void WeakEventCallsInOrderOverASnapshot()
	{
		var calls = new List<string>();
		var ev = new WeakEvent<string>();
		Action<string> late = s => calls.Add("late " + s);
		Action<string> added = s => calls.Add("added " + s);
		ev.AddListener(s => calls.Add("first " + s));
		ev.AddListener(s => { calls.Add("second " + s); ev.RemoveListener(late); ev.AddListener(added); });
		ev.AddListener(late);

		// During "a" the second listener removes late and adds added. Still, late runs and added
		// does not, because Invoke goes over the listeners as they were when it began. "b" sees
		// the change.
		ev.Invoke("a");
		ev.Invoke("b");

		Assert.Equal(new[] { "first a", "second a", "late a", "first b", "second b", "added b" }, calls);
	}

	[Fact]
	public void StaticDataBuildsItsTablesFromTheShippedData()
	{
		Start();
		var data = Program.LoadStaticData();

		Assert.Equal("dlg_Enter1", data.GetAssistantAction(AssistantEvent.Enter).StartId);
		Assert.Null(data.GetAssistantAction(AssistantEvent.Custom));

		// INTRO is added as a dialog and clashes with an existing text id; ids match regardless of
		// case. The lookup keeps the plain text and logs the clash in lower case.
		data.Dialogs.Add(new Dialog { Id = "INTRO", en = "a dialog" });
		Text text;
		Assert.True(data.TryGetText("BTN_START", out text));
		Assert.Equal("Start", text.en);
		Assert.True(data.TryGetText("Intro", out text));
		Assert.IsNotType<Dialog>(text);
		Assert.Contains("Warning dialogs: collision intro", Play.Logs);
		Assert.True(data.TryGetText("DLG_ENTER1", out text));
		Assert.IsType<Dialog>(text);
		Assert.False(data.TryGetText("nothing", out text));
		Assert.Null(text);
	}

	[Fact]
	public void StaticDataRejectsASecondUpdateAndSkipsUnknownDestinies()
	{
		Start();
		var data = Program.LoadStaticData();
		// Calling UpdateDataFormat again on data that is already loaded throws.
		Assert.Throws<ArgumentException>(() => data.UpdateDataFormat());

		// Deserialized straight from the resource, so UpdateDataFormat has not yet built its
		// tables.
		var broken = JsonConvert.DeserializeObject<StaticData>(Resources.Load<TextAsset>("data").text, GlobalSettings.SerializerSettings);
		// An unknown destiny put first is logged and skipped, while the real destiny after it
		// still indexes the event.
		broken.Events[0].RollDestinies.Insert(0, "nowhere");
		broken.UpdateDataFormat();
		Assert.Contains("Error unknown destiny nowhere in event family1", Play.Logs);
		Assert.False(broken.EventsByDestinies.ContainsKey("nowhere"));
		Assert.Contains("family1", broken.EventsByDestinies[broken.Events[0].RollDestinies[1]]);
		// Skipping the bad entry leaves the other tables equal to those of the normally loaded
		// data.
		Assert.Equal(data.StagesById.Keys, broken.StagesById.Keys);
		Assert.Equal(data.RacingConfigsById.Keys, broken.RacingConfigsById.Keys);
		Assert.Equal("dlg_Enter1", broken.GetAssistantAction(AssistantEvent.Enter).StartId);
	}
}
