// Stand-in for the Unity engine's Renderer, MeshRenderer and TrailRenderer: material slots, flags and bounds (empty while off); nothing is drawn.
namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material _material;
        bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool useLightProbes = true;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage = Rendering.ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial { get { return _material; } set { _material = value; } }

        // The first get gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (_material != null && _material.instanceOwner != this)
                {
                    Material copy = new Material(_material);
                    copy.name = _material.name + " (Instance)";
                    copy.instanceOwner = this;
                    _material = copy;
                }
                return _material;
            }
            set { _material = value; }
        }

        public Bounds bounds
        {
            get
            {
                // A renderer switched off, or on an inactive object, has empty bounds at the origin.
                if (!_enabled || !gameObject.activeInHierarchy)
                    return new Bounds();
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 lo = local.min, hi = local.max;
                Bounds world = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth = 1f;
        public float endWidth = 1f;

        public void Clear() { }
    }
}
