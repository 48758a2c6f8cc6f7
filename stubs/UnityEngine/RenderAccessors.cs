// Stand-in for the Unity engine: Unity 4's shortcut properties to a GameObject's render, camera and physics parts
// (go.renderer, component.camera, component.collider...), answering GetComponent of that kind.
namespace UnityEngine
{
	public static class RenderAccessors
	{
		extension( Component component )
		{
			public Renderer renderer { get { return component.GetComponent<Renderer>(); } }
			public Camera camera { get { return component.GetComponent<Camera>(); } }
			public Collider collider { get { return component.GetComponent<Collider>(); } }
			public Light light { get { return component.GetComponent<Light>(); } }
			public ParticleSystem particleSystem { get { return component.GetComponent<ParticleSystem>(); } }
		}

		extension( GameObject gameObject )
		{
			public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }
			public Camera camera { get { return gameObject.GetComponent<Camera>(); } }
			public Collider collider { get { return gameObject.GetComponent<Collider>(); } }
			public Light light { get { return gameObject.GetComponent<Light>(); } }
			public ParticleSystem particleSystem { get { return gameObject.GetComponent<ParticleSystem>(); } }
		}
	}
}
