using UnityEngine;
using System.Collections.Generic;
using R4;

namespace R4
{
	public class RacingNode : ActiveComponent
	{
		public enum SpecialType
		{
			Simple,
			Chain,
			Funky,
			Grelka
		}

		public SpecialType Type;
		#region Proximity

		/// <summary>
		/// Link to transmitter
		/// </summary>
        public App.Data.Transmitter Transmitter;
		/// <summary>
		/// Color of object sensored by transmitter.
		/// </summary>
        public Color TransmitterColor = Color.white;
		/// <summary>
		/// Collection of neuron names which are proximity objects for node.
		/// </summary>
        public List<string> ProximityNeurons = new List<string>();
		/// <summary>
		/// Collection of game objects which are reacting on node state.
		/// </summary>
        public List<GameObject> ProximityObjects = new List<GameObject>();
		/// <summary>
		/// Collection of objects related to node, but cannot be proxied by transmitter.
		/// </summary>
        public List<GameObject> SharedObjects = new List<GameObject>();

        /// <summary>
        /// Получить радиус препятствия.
        /// Имя объекта должно иметь следующий слег: race_20_..., где race - тип объекта, 20 - радиус.
        /// Важно, что тип объекта ничем не отделяется от значения радиуса, кроме них не должно быть других символов.
        /// </summary>
        /// <returns>Радиус препятствия.</returns>
        public float GetRadius()
        {
            // "race_20_a" splits into ["race","20","a"] and gives 20.
            string[] parts = name.Split(new char[]{'_'});
            // At least three parts are needed, so "race_20" or a name without underscores gives 0.
            if (parts.Length > 2)
            {
                // Parsing uses the current culture and throws on a non-numeric second part.
                return float.Parse(parts[1]);
            }
            return 0f;
        }
		#endregion
	}
}
