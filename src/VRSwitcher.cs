using UnityEngine;

/// <summary>
/// The VR mode chosen in the config (Config.VrMode), the head scale, and recentring of the
/// headset.
/// </summary>
public class VRSwitcher : ActiveComponent
{
	public enum VRMode
	{
		Off,
		On
	}

	public static VRSwitcher Instance { get; private set; }

	/// <summary>
	/// World size of the head; distances of the reticle scale with it.
	/// </summary>
	public float HeadScale = 1f;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Off when no static data is loaded (a scene started on its own).
	/// </summary>
	public static bool IsVR()
	{
		return _staticData != null && _staticData.Config.VrMode == VRMode.On;
	}

	public static bool IsVRModeEnabled()
	{
		return IsVR();
	}

	public static void Recenter()
	{
		GvrViewer.Instance.Recenter();
	}
}
