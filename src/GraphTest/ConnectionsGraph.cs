/*
 * Builds a pulse network at start. It reads a JSON resource named after Name or the game object,
 * finds each listed scene object, and adds a Node to it. Listed activator objects also get a
 * NodeActivator. Each node is then linked to its outgoing nodes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.Components.Scene;
using UnityEngine;

namespace GraphTest
{
	public class ConnectionsGraph : MonoBehaviour
	{
		public string Name;
		public string NodeActivator;
		public string[] NodeActivators;
		public float OneNeuronTime = 1f;
		public float ActivatorStartTimeout = 1f;

		private class Connection
		{
			public string Node;
			public List<string> Out;
		}

		private class Graph
		{
			public List<Connection> Nodes;
		}

		private void Start()
		{
			String name = gameObject.name;
			if(!String.IsNullOrEmpty(Name)) {
				name = Name;
			}
			// Name, when set, takes precedence over the object name.
			var text = Resources.Load<TextAsset>("Connections/" + name).text;
			var graph = JsonConvert.DeserializeObject<Graph>(text, GlobalSettings.SerializerSettings);
			Log.Debug("nodes on {0} found {1}", name, graph.Nodes.Count);
			// Collects the single and array activator names into one set, so duplicates count
			// once.
			HashSet<String> activatorNames = new HashSet<string>();
			activatorNames.Add(NodeActivator);
			foreach (var nodeActivator in NodeActivators) {
				activatorNames.Add(nodeActivator);
			}
			foreach (var n in graph.Nodes)
			{
				var go = GameObject.Find(n.Node);
				var node = Scene.GetOrCreate<Node>(go);
				node.OneNeuronTime = OneNeuronTime;
				if ( activatorNames.Contains(n.Node)) {
					var na = Scene.GetOrCreate<NodeActivator>(go);
					na.StartTimeout = ActivatorStartTimeout;
				}
				// Targets get a Node even if they are not listed themselves. A node listed twice
				// has its links appended twice.
				foreach ( var outS in n.Out ) {
					var toNode = Scene.GetOrCreate<Node>(GameObject.Find(outS));
					node.Out.Add(toNode);
				}
			}
		}
	}
}
