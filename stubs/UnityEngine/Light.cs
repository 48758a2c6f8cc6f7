// Stand-in for the Unity engine: lights and scene render settings (Light, RenderSettings, Skybox, Projector, Flare).
// They hold their values; nothing is lit or drawn.
namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3,
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2,
	}

	public enum LightRenderMode
	{
		Auto = 0,
		ForcePixel = 1,
		ForceVertex = 2,
	}

	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3,
	}

	public sealed class Flare : Object
	{
	}

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; } = LightShadows.None;
		public float shadowStrength { get; set; } = 1f;
		public float shadowBias { get; set; } = 0.05f;
		public float shadowSoftness { get; set; } = 4f;
		public float shadowSoftnessFade { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
		public LightRenderMode renderMode { get; set; }
		public Flare flare { get; set; }
		public Texture cookie { get; set; }
	}

	public sealed class RenderSettings : Object
	{
		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color fogColor { get; set; } = new Color( 0.5f, 0.5f, 0.5f, 1f );
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Color ambientLight { get; set; } = new Color( 0.2f, 0.2f, 0.2f, 1f );
		public static float haloStrength { get; set; } = 0.5f;
		public static float flareStrength { get; set; } = 1f;
		public static Material skybox { get; set; }
	}

	public sealed class Skybox : Behaviour
	{
		public Material material { get; set; }
	}

	public sealed class Projector : Behaviour
	{
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public float fieldOfView { get; set; } = 60f;
		public float aspectRatio { get; set; } = 1f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 10f;
		// Unity 4's spelling of orthographicSize.
		public float orthoGraphicSize { get { return orthographicSize; } set { orthographicSize = value; } }
		public int ignoreLayers { get; set; }
		public Material material { get; set; }
	}
}
