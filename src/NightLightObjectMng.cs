/*
 * Collects night-light points through `AddInst` and turns them into one mesh of quads. Each quad
 * stores only corner offsets in its vertices, while its world position goes into the tangent
 * channel. A call to `UpdateMeshRequest` makes the next `Update` append quads only for points
 * added since the last build. After `AfterSetupAllTerrainObjects`, the mesh is optimized and
 * uploaded and the local reference is dropped, so later rebuilds return early. Each frame the
 * renderer is shown only when the camera distance ratio exceeds a threshold and `DispSwitch` is
 * on.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 夜景オブジェクト
/// </summary>
public class NightLightObjectMng : SingletonMonoBehaviour<NightLightObjectMng>
{
  /// <summary>
  /// When false, this static flag forces the renderer off whatever the camera distance.
  /// `ResetableUtil` sets it back to true at scene start and scene end.
  /// </summary>
  public static bool DispSwitch = true;
  //--------------------------------
  const int MaxCount = 4096;
  /// <summary>
  /// Points in [m_createdCount, m_instCount) are waiting to be added to the mesh; those below
  /// m_createdCount are already in it.
  /// </summary>
  private int m_instCount;
  private int m_createdCount;
  private bool m_dirty;      // 地形データが更新されたらTrue!!
  private bool m_endSetup;
  //--------------------------------
  private Vector3[] m_pos = new Vector3[MaxCount];
  private float[] m_size = new float[MaxCount];
  /// <summary>
  /// Running total of vertices already in the mesh, so that new triangle indices point past the
  /// existing quads.
  /// </summary>
  private int m_vertices_index = 0;
  //--------------------------------
  private List<Vector3> m_vertices = new List<Vector3>();
  private List<Vector4> m_world_pos = new List<Vector4>();
  private List<Vector2> m_uv = new List<Vector2>();
  private List<int> m_indices = new List<int>();
  //--------------------------------
  private Mesh mesh;
  private readonly float foEnd = 0.1f;
  //--------------------------------
  void Start()
  {
    mesh = new Mesh();
    mesh.name = "NightLightMesh";//MeshFilterの名前です
  }
  void Update()
  {
    if (m_dirty)
    {
      m_dirty = false;
      this.CreateMesh();
    }
    // Finalization waits until no rebuild is pending in this frame. After `mesh` is set to null,
    // `CreateMesh` returns at once, so points added later are never shown.
    if (this.m_endSetup && !this.m_dirty)
    {
      this.m_endSetup = false;
      MeshFilter mf = this.gameObject.GetComponent<MeshFilter>();
      mf.mesh.Optimize();
      mf.mesh.UploadMeshData(true);
      mesh = null;
    }
    //---------------------
    Renderer ren = this.gameObject.renderer;
    // With `foEnd` = 0.1, a distance ratio of 0.1 or less hides the lights; the `DispSwitch` check
    // that follows can only hide them further.
    ren.enabled = SingletonMonoBehaviour<Scene>.instance.GetCameraDistanceRatio() > foEnd;
    if (!DispSwitch)
    {
      ren.enabled = false;
    }
  }
  /// <summary>
  /// Add
  /// </summary>
  public void AddInst(Vector3 pos, float size)
  {
    // Scaling moves each point 0.5% farther from the origin; for example, (0, 100, 0) becomes (0,
    // 100.5, 0).
    this.m_pos[this.m_instCount] = pos * 1.005f;
    this.m_size[this.m_instCount] = size;
    m_instCount++;
  }
  public void UpdateMeshRequest()
  {
    this.m_dirty = true;
  }
  public void AfterSetupAllTerrainObjects()
  {
    this.m_endSetup = true;
  }
  /// <summary>
  /// CreateMesh
  /// </summary>
  private void CreateMesh()
  {
    if (this.mesh == null)
    {
      return;
    }
    //-----------------
    int createNum = this.m_instCount - this.m_createdCount;
    int vNum = createNum;
    int verticeMax = vNum * 4;
    int indicesMax = vNum * 6;
    //-----------------
    Vector3[] vertices = new Vector3[verticeMax];
    Vector4[] world_pos = new Vector4[verticeMax];
    Vector2[] uv = new Vector2[verticeMax];
    int[] indices = new int[indicesMax];
    int vi = 0;
    int ii = 0;
    //-----------------
    int total_vi = this.m_vertices_index;
    for (int i = this.m_createdCount; i < this.m_instCount; ++i)
    {
      this.CreateMeshSub(this.m_pos[i], this.m_size[i], vertices, world_pos, uv, indices, vi, ii, total_vi);
      vi += 4;
      ii += 6;
    }
    //-----------------
    this.m_vertices.AddRange(vertices);
    this.m_world_pos.AddRange(world_pos);
    this.m_uv.AddRange(uv);
    this.m_indices.AddRange(indices);
    //-----------------
    mesh.Clear();
    mesh.vertices = this.m_vertices.ToArray();
    mesh.tangents = this.m_world_pos.ToArray();
    mesh.uv = this.m_uv.ToArray();
    mesh.triangles = this.m_indices.ToArray();
    Bounds bs = new Bounds();
    bs.center = Vector3.zero;

		// Bounds are a fixed cube around the origin scaled by the planet radius rate, not computed
		// from the vertices, which only hold local offsets.
		float size = 100f * SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius_rate;
		bs.size = new Vector3(size, size, size);
    mesh.bounds = bs;
    //-----------------
    MeshFilter mesh_ = this.gameObject.GetComponent<MeshFilter>();
    mesh_.mesh = this.mesh;
    //-----------------
    this.m_vertices_index += vi;
    this.m_createdCount = this.m_instCount;;
  }
  private void CreateMeshSub(Vector3 pos, float size, Vector3[] vertices, Vector4[] world_pos, Vector2[] uv, int[] indices, int vi, int ii, int total_vi)
  {
    // The corners are ±size offsets around zero; the position for the quad travels separately in
    // `world_pos`.
    var upper = Vector3.up * size;
    var right = Vector3.right * size;
    vertices[vi] = -upper + right;
    vertices[vi + 1] = upper + right;
    vertices[vi + 2] = -upper - right;
    vertices[vi + 3] = upper - right;
    
    Vector4 pos_temp = (Vector4)pos;
    // The integer overload of `Random.Range` excludes its maximum, so w is a whole number from 0
    // to 9.
    pos_temp.w = UnityEngine.Random.Range(0, 10);
    world_pos[vi] = world_pos[vi + 1] = world_pos[vi + 2] = world_pos[vi + 3] = pos_temp;
    
    uv[vi] = new Vector2(1f, 1f);
    uv[vi + 1] = new Vector2(1f, 0f);
    uv[vi + 2] = new Vector2(0f, 1f);
    uv[vi + 3] = new Vector2(0f, 0f);
    
    //------------------------------
    indices[ii] = total_vi + vi;
    indices[ii + 1] = total_vi + vi + 1;
    indices[ii + 2] = total_vi + vi + 2;
    indices[ii + 3] = total_vi + vi + 2;
    indices[ii + 4] = total_vi + vi + 1;
    indices[ii + 5] = total_vi + vi + 3;
  }
  //--------------------------------------------------------------
  //--------------------------------------------------------------
  public class ResetableUtil : Resetable
  {
    public override void OnStartScene_Impl()  { NightLightObjectMng.DispSwitch = true; }
    public override void OnEndScene_Impl()    { NightLightObjectMng.DispSwitch = true; }
  }
}
