// Stand-in for the Unity engine: lights, cameras, renderers, materials, particles, animators,
// textures and UI, holding their values without drawing anything.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1;
        public Color color = Color.white;
    }

    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    public class Camera : Behaviour
    {
        public Rect pixelRect = new Rect(0, 0, Screen.width, Screen.height);
        public DepthTextureMode depthTextureMode;

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var g in EngineHost.objects)
                    if (g.activeInHierarchy && g.tag == "MainCamera")
                        foreach (var c in g.components)
                            if (c is Camera cam && cam.enabled) return cam;
                return null;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];
        public Color emissiveColor;
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        /// <summary>
        /// Shader.Find here gives a new shader for any name, where Unity returns null when no
        /// shader of that name is loaded.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0; }
    }

    public class ParticleSystem : Component
    {
        public MinMaxCurve rateOverTime;

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }

            public override string ToString() { return constant.ToString(); }
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public byte[] bytes;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The rect, pivot and pixelsPerUnit are ignored here, while Unity cuts the sprite from
            // that rect of the texture with that pivot and scale.
            return new Sprite { texture = texture };
        }
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        public static ShadowQuality shadows = ShadowQuality.All;
    }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    // Records what the scripts set: every trigger in order, the triggers still set, the floats.
    public class Animator : Behaviour
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public List<string> triggersSet = new List<string>();
        public HashSet<string> activeTriggers = new HashSet<string>();
        public Dictionary<string, float> floats = new Dictionary<string, float>();

        /// <summary>
        /// A trigger stays in activeTriggers until ResetTrigger, since no state machine runs here,
        /// whereas in Unity a transition that uses a trigger also resets it.
        /// </summary>
        public void SetTrigger(string name) { triggersSet.Add(name); activeTriggers.Add(name); }
        public void ResetTrigger(string name) { activeTriggers.Remove(name); }
        public void SetFloat(string name, float value) { floats[name] = value; }

        internal override void Copied()
        {
            activeTriggers = new HashSet<string>(activeTriggers);
            floats = new Dictionary<string, float>(floats);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}
