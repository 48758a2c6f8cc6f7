// Stand-in for the Unity engine: Graphics, the immediate drawing calls. Nothing is drawn; a blit leaves its target as it was.
namespace UnityEngine
{
	public sealed class Graphics
	{
		public static RenderBuffer activeColorBuffer { get { return RenderTexture.active != null ? RenderTexture.active.colorBuffer : Display.main.colorBuffer; } }
		public static RenderBuffer activeDepthBuffer { get { return RenderTexture.active != null ? RenderTexture.active.depthBuffer : Display.main.depthBuffer; } }

		// Unity makes the destination the active render target.
		public static void Blit( Texture source, RenderTexture dest )
		{
			RenderTexture.active = dest;
		}

		public static void Blit( Texture source, RenderTexture dest, Material mat )
		{
			RenderTexture.active = dest;
		}

		public static void Blit( Texture source, RenderTexture dest, Material mat, int pass )
		{
			RenderTexture.active = dest;
		}

		public static void Blit( Texture source, Material mat )
		{
			RenderTexture.active = null;
		}

		public static void Blit( Texture source, Material mat, int pass )
		{
			RenderTexture.active = null;
		}

		public static void BlitMultiTap( Texture source, RenderTexture dest, Material mat, params Vector2[] offsets )
		{
			RenderTexture.active = dest;
		}

		public static void DrawMesh( Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer )
		{
		}

		public static void DrawMesh( Mesh mesh, Matrix4x4 matrix, Material material, int layer )
		{
		}

		public static void DrawMesh( Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera )
		{
		}

		public static void DrawMesh( Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex )
		{
		}

		public static void DrawMesh( Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties )
		{
		}

		public static void DrawMesh( Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows )
		{
		}

		public static void DrawMeshNow( Mesh mesh, Matrix4x4 matrix )
		{
		}

		public static void DrawTexture( Rect screenRect, Texture texture )
		{
		}

		public static void DrawTexture( Rect screenRect, Texture texture, Material mat )
		{
		}

		public static void SetRenderTarget( RenderTexture rt )
		{
			RenderTexture.active = rt;
		}

		public static void SetRenderTarget( RenderBuffer colorBuffer, RenderBuffer depthBuffer )
		{
			// Only the owner of the color buffer becomes active, and the depth buffer is ignored;
			// Unity binds the two buffers separately, even when they come from different textures.
			RenderTexture.active = colorBuffer.m_owner;
		}
	}
}
