// Stand-in for UnityEngine's rendering (a renderer, not rebuilt here): lights, line, trail and
// particle renderers, materials, shaders, textures, gradients and curves only hold the values the
// mod gives them so that its effect code runs; nothing is drawn.
namespace UnityEngine
{
    public enum LightType { Point }
    public enum LightShadows { None }
    public enum LineAlignment { View }
    public enum TextureFormat { RGBA32 = 4 }
    public enum ParticleSystemSimulationSpace { World }
    public enum ParticleSystemShapeType { Cone }
    public enum ParticleSystemRenderMode { Billboard }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range, intensity;
        public LightShadows shadows;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Find always gives a new shader here, while Unity gives null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Material : Object
    {
        public Color color;
        public Texture mainTexture;
        public int renderQueue;

        public Material(Shader shader) { }
        /// <summary>
        /// Always false in this stub, so any code guarded by it is skipped; Unity answers true when
        /// the material's shader has the property.
        /// </summary>
        public bool HasProperty(string name) => false;
        public void SetColor(string name, Color value) { }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public int positionCount;
        public float startWidth, endWidth;
        public Color startColor, endColor;
        public bool useWorldSpace;
        public void SetPosition(int index, Vector3 position) { }
    }

    public class TrailRenderer : Renderer
    {
        public float time, startWidth, endWidth, minVertexDistance;
        public Color startColor, endColor;
        public LineAlignment alignment;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
    }

    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time) { }
    }

    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time) { }
    }

    public class Gradient
    {
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { }
    }

    public class AnimationCurve
    {
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve();
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// In Unity each module is a handle whose setters change the particle system. Here they are
        /// plain struct fields, so values set on a local copy are lost.
        /// </summary>
        public MainModule main;
        public EmissionModule emission;
        public ShapeModule shape;
        public ColorOverLifetimeModule colorOverLifetime;
        public SizeOverLifetimeModule sizeOverLifetime;

        public struct MinMaxCurve
        {
            public MinMaxCurve(float min, float max) { }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        public struct MinMaxGradient
        {
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient();
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient();
        }

        public struct Burst
        {
            public Burst(float time, short count) { }
        }

        public struct MainModule
        {
            public float duration;
            public bool loop, playOnAwake;
            public MinMaxCurve startLifetime, startSpeed, startSize, gravityModifier;
            public MinMaxGradient startColor;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles;
        }

        public struct EmissionModule
        {
            public bool enabled;
            public MinMaxCurve rateOverTime;
            public void SetBursts(Burst[] bursts) { }
        }

        public struct ShapeModule
        {
            public bool enabled;
            public ParticleSystemShapeType shapeType;
            public float angle, radius;
        }

        public struct ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color;
        }

        public struct SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size;
        }
    }
}
