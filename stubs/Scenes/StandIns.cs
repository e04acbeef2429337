// Stand-in for the Unity project's scenes and prefabs: registers each scene and resource stand-in with the engine stand-in.
namespace UnityStub
{
	public static partial class StandIns
	{
		public static void Register()
		{
			GameScenes.Register();
			RacingScene.Register();
			GameScenes.RegisterLate();
			DebugScenes.Register();
		}
	}
}
