/*
 * Maps transmitters to HDR colours set in the Inspector and holds fixed trophy colours. Lookups
 * build a dictionary from the list on first use.
 */
using System;
using System.Collections.Generic;
using App.Data;
using UnityEngine;

public class ColorsViewConfig : MonoBehaviour
{
    [Serializable]
    public class TransmitterColorPair
    {
        public Transmitter Transmitter;
        /// <summary>
        /// The HDR picker lets the colour go brighter than 1, up to brightness 8.
        /// </summary>
        [ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
        public Color Color;
    }
    public List<TransmitterColorPair> TransmitterColors;

    public Color TrophyGoodColor;
    public Color TrophyBadColor;
    public Color TrophyVacantColor;
    public Color TrophyNoneColor;

    private Dictionary<Transmitter, TransmitterColorPair> _pairsByTransmitter = new Dictionary<Transmitter, TransmitterColorPair>();

    public Color GetTransmitterColor(Transmitter trans)
    {
        TryInit();
        TransmitterColorPair pair = null;
        // A transmitter with no entry gets cyan.
        if (_pairsByTransmitter.TryGetValue(trans, out pair))
            return pair.Color;
        return Color.cyan;
    }

    private void TryInit()
    {
        // Built only while empty, so an empty list is re-scanned on each lookup; for duplicate
        // transmitters the first entry wins.
        if (_pairsByTransmitter.Count != 0)
            return;
        foreach (var item in TransmitterColors)
            _pairsByTransmitter.TryAdd(item.Transmitter, item);
    }
}
