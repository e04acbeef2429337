// Stand-in for the Unity engine's ParticleSystem and LODGroup: the settings the code writes, and a particle system that lives for its duration.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        const float Duration = 1f;
        float _radius = 1f;
        float _playTime = -1f;

        public Color startColor = Color.white;

        public struct ShapeModule
        {
            ParticleSystem _system;

            internal ShapeModule(ParticleSystem system) { _system = system; }

            public float radius { get { return _system._radius; } set { _system._radius = value; } }
        }

        public ShapeModule shape { get { return new ShapeModule(this); } }

        // Alive until its duration has passed (scaled time) since it was first looked at.
        public bool IsAlive()
        {
            if (_playTime < 0f) _playTime = Time.time;
            return Time.time - _playTime < Duration;
        }
    }

    public enum LODFadeMode { None, CrossFade, SpeedTree }

    public class LODGroup : Component
    {
        public bool animateCrossFading;
        public LODFadeMode fadeMode = LODFadeMode.None;
        public Vector3 localReferencePoint;
        public float size = 1f;
    }
}
