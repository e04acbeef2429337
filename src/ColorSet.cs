/*
 * Holds named color presets and applies one to render settings, the first Light found, extra
 * cameras, and shared and private materials. Lerp blends two presets. Start copies each extra
 * material so Restore can later write the original values back. Start must run before NameToIndex
 * can find any names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorSet : MonoBehaviour
{
	[Serializable]
	public class Preset
	{
		public string Name;
		public Color AmbientColor;
		public Color FogColor;
		public Color BgColor;
		public Color LightColor;
		public Color BaseDiffColor1;
		public Color BaseDiffColor2;
		public Color ActiveDiffColor1;
		public Color ActiveDiffColor2;
		public float FadeSeconds = 1.0f;
		public float FadeMaxLerp = 1.0f;
	}

	private const string DIFF_COLOR_1 = "_DiffColor";
	private const string DIFF_COLOR_2 = "_DiffColor2";

	public Camera[] AdditionalCameras;
	public List<Preset> Presets;
	/// <summary>
	/// Index into Presets used when PresetToScene gets no preset.
	/// </summary>
	public int PresetEntry;

	private List<Material> _privateMats;
	public float TrasmitterHold = 0.03f;
	public float DropperHold = 1f;
	public float FirstEmoCollectHold = 2f;
	public float SecondEmoCollectHold = 2f;

	public List<Material> AdditionalMats = new List<Material>();
	/// <summary>
	/// Keyed by the backup copy, with the live material as the value. Restore copies each key's
	/// properties onto its value.
	/// </summary>
	public Dictionary<Material, Material> AdditionalMatsBak = new Dictionary<Material, Material>();

	Dictionary<string, int> _presetsByName = new Dictionary<string, int>();

	public void SetPrivateMats(List<Material> mats)
	{
		_privateMats = mats;
	}

	public void Start()
	{
		Log.Debug("backuping materials in color set");
		foreach (var mat in AdditionalMats)
		{
			if (mat != null)
			{
				// The copy is made before any preset changes the material, so it keeps the
				// starting values.
				var bak = new Material(mat);
				AdditionalMatsBak.Add(bak, mat);
			}
		}

		for (int i = 0; i < Presets.Count; i++)
		{
			// A repeated preset name makes Add throw.
			_presetsByName.Add(Presets[i].Name, i);
		}
	}

	public void Restore()
	{
		Log.Debug("restoring materials from backup in color set");
		foreach (var item in AdditionalMatsBak)
		{
			item.Value.CopyPropertiesFromMaterial(item.Key);
		}
	}

	/// <summary>
	/// Returns -1 for unknown names, including any lookup before Start has run.
	/// </summary>
	public int NameToIndex(string name)
	{
		int index;
		if (_presetsByName.TryGetValue(name, out index))
		{
			return index;
		}

		return -1;
	}

	/// <summary>
	/// The weight is capped by the target preset's FadeMaxLerp. Example: FadeMaxLerp 0.5 and w 0.8
	/// give 0.5, so each color ends halfway. Only the colors are blended; the result keeps the
	/// default Name, FadeSeconds and FadeMaxLerp. Either index out of range logs an error and
	/// returns null.
	/// </summary>
	public Preset Lerp(int a, int b, float w)
	{
		if (a >= 0 && a < Presets.Count && b >= 0 && b < Presets.Count)
		{
			var res = new Preset();
			var ap = Presets[a];
			var bp = Presets[b];
			w = Mathf.Min(bp.FadeMaxLerp, w);
			res.AmbientColor = Color.Lerp(ap.AmbientColor, bp.AmbientColor, w);
			res.FogColor = Color.Lerp(ap.FogColor, bp.FogColor, w);
			res.BgColor = Color.Lerp(ap.BgColor, bp.BgColor, w);
			res.LightColor = Color.Lerp(ap.LightColor, bp.LightColor, w);
			res.BaseDiffColor1 = Color.Lerp(ap.BaseDiffColor1, bp.BaseDiffColor1, w);
			res.BaseDiffColor2 = Color.Lerp(ap.BaseDiffColor2, bp.BaseDiffColor2, w);
			res.ActiveDiffColor1 = Color.Lerp(ap.ActiveDiffColor1, bp.ActiveDiffColor1, w);
			res.ActiveDiffColor2 = Color.Lerp(ap.ActiveDiffColor2, bp.ActiveDiffColor2, w);
			return res;
		}
		else
		{
			Log.Error("Lerping between incorrect presets");
		}
		return null;
	}

	public void PresetToScene(Preset preset = null)
	{
		// With no preset passed and PresetEntry out of range, nothing is changed.
		if (preset == null && (PresetEntry < 0 || PresetEntry >= Presets.Count)) return;
		Preset entry = preset == null ? Presets[PresetEntry] : preset;

		// ambient & fog
		RenderSettings.ambientLight = entry.AmbientColor;
		RenderSettings.fogColor = entry.FogColor;
		// Only the first Light found gets the color.
		var light = FindObjectOfType<Light>();
		if (light != null) light.color = entry.LightColor;

		// bg
		foreach (var cam in AdditionalCameras)
		{
			if (cam) cam.backgroundColor = entry.BgColor;
		}

		// additional mats
		foreach (var mat in AdditionalMats)
		{
			// The material color slots get the Active diffuse colors; the Base colors are not
			// applied here.
			if (mat)
			{
				mat.SetColor(DIFF_COLOR_1, entry.ActiveDiffColor1);
				mat.SetColor(DIFF_COLOR_2, entry.ActiveDiffColor2);
			}
		}

		// own mats
		if (_privateMats != null)
		{
			foreach (var mat in _privateMats)
			{
				if (mat)
				{
					mat.SetColor(DIFF_COLOR_1, entry.ActiveDiffColor1);
					mat.SetColor(DIFF_COLOR_2, entry.ActiveDiffColor2);
				}
			}
		}
	}
}
