// Stand-in for UnityEngine's rendering and animation: renderers, materials, textures, sprites, the Animator and UI images.
// Nothing is drawn; objects keep their fields, and the Animator plays states and their curves over time.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader in this stub, unlike Unity, which returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Shader shader;
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            colors = new Dictionary<string, Color>(source.colors);
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.white;
        public void SetColor(string property, Color value) => colors[property] = value;
        /// <summary>
        /// The value is dropped in this stub, unlike Unity, which stores it on the material.
        /// </summary>
        public void SetFloat(string property, float value) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
        public Material material
        {
            // This stub returns the shared material itself, unlike Unity, which gives the renderer
            // its own copy.
            get => sharedMaterial ?? (sharedMaterial = new Material(Shader.Find("Standard")));
            set => sharedMaterial = value;
        }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    }

    public class SkinnedMeshRenderer : Renderer { }
    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;
    }

    public class RuntimeAnimatorController : Object { }

    // Plays one state a layer; a state's curves (from the asset bundle) drive float parameters by its normalized time.
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        [SerializeField] internal Dictionary<string, Dictionary<string, AnimationCurve>> curves = new Dictionary<string, Dictionary<string, AnimationCurve>>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly List<string> layers = new List<string> { "Base Layer" };
        readonly Dictionary<int, (string state, float time, float length)> playing = new Dictionary<int, (string, float, float)>();

        public int GetLayerIndex(string layerName)
        {
            // An unknown layer name is added and given an index in this stub, unlike Unity, which
            // returns -1.
            if (!layers.Contains(layerName)) layers.Add(layerName);
            return layers.IndexOf(layerName);
        }

        /// <summary>
        /// This stub ignores normalizedTime and always starts at zero, unlike Unity.
        /// </summary>
        public void Play(string stateName, int layer = 0, float normalizedTime = 0f) => PlayFor(stateName, layer, 1f);
        public void Play(int stateNameHash, int layer = 0, float normalizedTime = 0f) => PlayFor(stateNameHash.ToString(), layer, 1f);

        // Plays a state so that it lasts the given time.
        public void PlayFor(string stateName, int layer, float length) => playing[layer] = (stateName, 0f, length > 0 ? length : 1f);

        public float GetFloat(string name)
        {
            foreach (var p in playing.Values)
                if (p.state != null && curves.TryGetValue(p.state, out var stateCurves) && stateCurves.TryGetValue(name, out AnimationCurve curve))
                    return curve.Evaluate(p.time / p.length);
            return floats.TryGetValue(name, out float v) ? v : 0f;
        }
        public void SetFloat(string name, float value) => floats[name] = value;
        /// <summary>
        /// This stub does nothing here, unlike Unity, which advances the Animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }

        void FixedUpdate()
        {
            foreach (int layer in playing.Keys.ToList())
            {
                var p = playing[layer];
                playing[layer] = (p.state, p.time + Time.fixedDeltaTime * speed, p.length);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}
