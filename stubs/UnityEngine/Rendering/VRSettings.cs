// Stand-in for the Unity engine's UnityEngine.VR.VRSettings: no headset here, VR is off.
namespace UnityEngine.VR
{
    public static class VRSettings
    {
        public static bool showDeviceView = true;
    }
}
