// Stand-in for the Unity engine's UnityEngine.Assertions (the namespace is imported; no assertion is called).
namespace UnityEngine.Assertions
{
}
