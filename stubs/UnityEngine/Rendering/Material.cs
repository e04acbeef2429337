// Stand-in for the Unity engine's Material and Shader: a named bag of shader properties (colours, floats, vectors, textures).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Shader.Find here never returns null, unlike Unity's, which gives null for a shader name it
    /// cannot find.
    /// </summary>
    public class Shader : Object
    {
        // No shader assets here: every name resolves to a shader of that name.
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        Dictionary<string, float> _floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        internal Renderer instanceOwner;

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { _colors[name] = value; }
        public Color GetColor(string name) { Color c; _colors.TryGetValue(name, out c); return c; }
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { float f; _floats.TryGetValue(name, out f); return f; }
        public void SetVector(string name, Vector4 value) { _vectors[name] = value; }
        public void SetTexture(string name, Texture value) { _textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; _textures.TryGetValue(name, out t); return t; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            _colors = new Dictionary<string, Color>(mat._colors);
            _floats = new Dictionary<string, float>(mat._floats);
            _vectors = new Dictionary<string, Vector4>(mat._vectors);
            _textures = new Dictionary<string, Texture>(mat._textures);
        }
    }
}
