// Stand-in for the Unity engine: Camera. It holds its settings and does the real projection math
// (world <-> viewport <-> screen) from its transform; Render draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Projection and view matrices are computed on each read until a custom matrix is set. They
	/// come from the field of view or orthographic size, the clip planes, the aspect (the pixel
	/// rectangle's, unless set) and the transform. Viewport and screen conversions chain through
	/// these matrices and pixelRect.
	/// </summary>
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	[Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2,
	}

	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2,
	}

	public class Camera : Behaviour
	{
		private Rect m_rect = new Rect( 0f, 0f, 1f, 1f );
		private float m_aspect = -1f;
		private bool m_customProjection;
		private Matrix4x4 m_projection;
		private bool m_customWorldToCamera;
		private Matrix4x4 m_worldToCamera;
		private RenderBuffer m_colorBuffer;
		private RenderBuffer m_depthBuffer;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color( 0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f );
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public bool hdr { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public float[] layerCullDistances { get; set; } = new float[32];
		public bool layerCullSpherical { get; set; }

		// The enabled camera tagged "MainCamera", or null.
		public static Camera main
		{
			get
			{
				foreach( Camera cam in Object.FindObjectsOfType<Camera>() ) {
					if( cam.enabled && cam.CompareTag( "MainCamera" ) ) {
						return cam;
					}
				}
				return null;
			}
		}

		// The camera rendering now: nothing renders here.
		public static Camera current { get { return null; } }

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach( Camera cam in Object.FindObjectsOfType<Camera>() ) {
					if( cam.enabled ) {
						list.Add( cam );
					}
				}
				return list.ToArray();
			}
		}

		public static int allCamerasCount { get { return allCameras.Length; } }

		// The viewport rectangle, in fractions of the target.
		public Rect rect
		{
			get { return m_rect; }
			set { m_rect = value; }
		}

		private int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		private int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Rect pixelRect
		{
			get
			{
				float w = TargetWidth;
				float h = TargetHeight;
				return new Rect( m_rect.x * w, m_rect.y * h, m_rect.width * w, m_rect.height * h );
			}
			set
			{
				float w = TargetWidth;
				float h = TargetHeight;
				if( w > 0f && h > 0f ) {
					m_rect = new Rect( value.x / w, value.y / h, value.width / w, value.height / h );
				}
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		public float aspect
		{
			get
			{
				if( m_aspect > 0f ) {
					return m_aspect;
				}
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_aspect = value; }
		}

		public void ResetAspect() { m_aspect = -1f; }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if( m_customProjection ) {
					return m_projection;
				}
				if( orthographic ) {
					float h = orthographicSize;
					float w = h * aspect;
					return Matrix4x4.Ortho( -w, w, -h, h, nearClipPlane, farClipPlane );
				}
				return Matrix4x4.Perspective( fieldOfView, aspect, nearClipPlane, farClipPlane );
			}
			set
			{
				m_projection = value;
				m_customProjection = true;
			}
		}

		public void ResetProjectionMatrix() { m_customProjection = false; }

		// Camera space looks down -z, as OpenGL's does.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				if( m_customWorldToCamera ) {
					return m_worldToCamera;
				}
				Transform t = transform;
				Matrix4x4 view = t != null ? Matrix4x4.TRS( t.position, t.rotation, Vector3.one ).inverse : Matrix4x4.identity;
				return Matrix4x4.Scale( new Vector3( 1f, 1f, -1f ) ) * view;
			}
			set
			{
				m_worldToCamera = value;
				m_customWorldToCamera = true;
			}
		}

		public void ResetWorldToCameraMatrix() { m_customWorldToCamera = false; }

		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		// z of the answer is the distance in front of the camera, in world units.
		public Vector3 WorldToViewportPoint( Vector3 position )
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint( position );
			Vector4 clip = projectionMatrix * new Vector4( view.x, view.y, view.z, 1f );
			if( clip.w == 0f ) {
				return new Vector3( 0.5f, 0.5f, -view.z );
			}
			return new Vector3( ( clip.x / clip.w + 1f ) * 0.5f, ( clip.y / clip.w + 1f ) * 0.5f, -view.z );
		}

		public Vector3 ViewportToScreenPoint( Vector3 position )
		{
			Rect r = pixelRect;
			return new Vector3( r.x + position.x * r.width, r.y + position.y * r.height, position.z );
		}

		public Vector3 ScreenToViewportPoint( Vector3 position )
		{
			Rect r = pixelRect;
			return new Vector3( r.width != 0f ? ( position.x - r.x ) / r.width : 0f, r.height != 0f ? ( position.y - r.y ) / r.height : 0f, position.z );
		}

		public Vector3 WorldToScreenPoint( Vector3 position )
		{
			return ViewportToScreenPoint( WorldToViewportPoint( position ) );
		}

		// The camera-space points on the near and far planes under a viewport point.
		private void ViewportRay( Vector3 position, out Vector3 nearView, out Vector3 farView )
		{
			Matrix4x4 inv = projectionMatrix.inverse;
			float nx = position.x * 2f - 1f;
			float ny = position.y * 2f - 1f;
			nearView = inv.MultiplyPoint( new Vector3( nx, ny, -1f ) );
			farView = inv.MultiplyPoint( new Vector3( nx, ny, 1f ) );
		}

		public Vector3 ViewportToWorldPoint( Vector3 position )
		{
			Vector3 nearView;
			Vector3 farView;
			ViewportRay( position, out nearView, out farView );
			// the point on that line that lies position.z in front of the camera
			float dn = -nearView.z;
			float df = -farView.z;
			Vector3 view;
			if( Mathf.Approximately( df, dn ) ) {
				view = nearView;
			}
			else {
				view = Vector3.LerpUnclamped( nearView, farView, ( position.z - dn ) / ( df - dn ) );
			}
			return worldToCameraMatrix.inverse.MultiplyPoint( view );
		}

		public Vector3 ScreenToWorldPoint( Vector3 position )
		{
			return ViewportToWorldPoint( ScreenToViewportPoint( position ) );
		}

		// From the near plane, away from the camera.
		public Ray ViewportPointToRay( Vector3 position )
		{
			Vector3 nearView;
			Vector3 farView;
			ViewportRay( position, out nearView, out farView );
			Matrix4x4 toWorld = worldToCameraMatrix.inverse;
			Vector3 origin = toWorld.MultiplyPoint( nearView );
			Vector3 far = toWorld.MultiplyPoint( farView );
			return new Ray( origin, far - origin );
		}

		public Ray ScreenPointToRay( Vector3 position )
		{
			return ViewportPointToRay( ScreenToViewportPoint( position ) );
		}

		public void Render()
		{
		}

		public void RenderWithShader( Shader shader, string replacementTag )
		{
		}

		public void SetReplacementShader( Shader shader, string replacementTag )
		{
		}

		public void ResetReplacementShader()
		{
		}

		/// <summary>
		/// Always returns false and renders nothing; Unity renders the six faces and returns true
		/// on success.
		/// </summary>
		public bool RenderToCubemap( Cubemap cubemap ) { return false; }

		/// <summary>
		/// The buffers are kept, but nothing reads them, whereas Unity makes the camera render into
		/// them.
		/// </summary>
		public void SetTargetBuffers( RenderBuffer colorBuffer, RenderBuffer depthBuffer )
		{
			m_colorBuffer = colorBuffer;
			m_depthBuffer = depthBuffer;
		}

		/// <summary>
		/// Copies the settings, the custom matrices, the position and the rotation, but not the
		/// game object's layer, which Unity also copies.
		/// </summary>
		public void CopyFrom( Camera other )
		{
			if( other == null ) {
				return;
			}
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			depth = other.depth;
			cullingMask = other.cullingMask;
			eventMask = other.eventMask;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture;
			depthTextureMode = other.depthTextureMode;
			renderingPath = other.renderingPath;
			hdr = other.hdr;
			useOcclusionCulling = other.useOcclusionCulling;
			layerCullDistances = (float[])other.layerCullDistances.Clone();
			layerCullSpherical = other.layerCullSpherical;
			m_rect = other.m_rect;
			m_aspect = other.m_aspect;
			m_customProjection = other.m_customProjection;
			m_projection = other.m_projection;
			m_customWorldToCamera = other.m_customWorldToCamera;
			m_worldToCamera = other.m_worldToCamera;
			Transform t = transform;
			Transform ot = other.transform;
			if( t != null && ot != null ) {
				t.position = ot.position;
				t.rotation = ot.rotation;
			}
		}
	}
}
