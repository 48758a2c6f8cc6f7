/*
 * Builds one mesh of cloud quads for a group of cloud entries that share an area. `Initialize`
 * parents the object under the cloud root and picks a preset from the first entry's kind. `Setup`
 * then derives each cloud's size, alpha and lifted position, averages them into a center
 * direction, and packs everything into a mesh whose four vertices per cloud sit at the same point.
 * The per-cloud arrays are released once the mesh exists. After that, the manager calls
 * `CullCheck` every frame, and it enables the renderer only when the camera is on the cloud's side
 * of the planet and the group is set to display.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjCloud : MonoBehaviour
{
  public const float PtclWidth = 14.0f;
  public const float PtclHeight = 10.0f;
  //--------------------------------------------------------------
  //--------------------------------------------------------------
  private Vector3[] m_pos;
  private Vector2[] m_nw;
  private Renderer m_ren;
  private MeshFilter m_filter;
  private objUnit_cloud.CloudParam[] m_params;
  private List<ObjCloudMng.CloudData> m_dataList;
  private bool m_isCulling;
  private static Material m_material = null;
  private static Transform m_root = null;
  private bool m_cullOff = false;
  /// <summary>
  /// One row per `matIdx` from 0 to 3, each row selecting a quarter of the texture; row 0 covers u
  /// 0–0.5 and v 0.5–1.
  /// </summary>
  private static readonly Vector2[,] uvs = new Vector2[,]{
    {new Vector2(0.5f, 0.5f), new Vector2(0.5f, 1f), new Vector2(0f, 0.5f), new Vector2(0f, 1f)},
    {new Vector2(1f, 0.5f), new Vector2(1f, 1f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 1f)},
    {new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f), new Vector2(0f, 0f), new Vector2(0f, 0.5f)},
    {new Vector2(1f, 0f), new Vector2(1f, 0.5f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f)},
  };

  private int CloudNum = 4;
  private Vector3 m_center = Vector3.zero;
  private Vector3 m_normalizedCenter = Vector3.zero;

  /// <summary>
  /// Property IDs for `_CloudColor00`–`_CloudColor03` and `_CloudColor10`–`_CloudColor13`, computed
  /// once by the static constructor.
  /// </summary>
  static int[] color0Id;
  static int[] color1Id;

  static ObjCloud()
  {
    color0Id = new int[4];
    color1Id = new int[4];

    for ( int i = 0; i < 4; i++ )
    {
      color0Id[i] = Shader.PropertyToID( "_CloudColor0" + i.ToString() );
			color1Id[i] = Shader.PropertyToID( "_CloudColor1" + i.ToString() );
    }
  }

  public void CullOff()
  {
    m_cullOff = true;
  }
  
  /// <summary>
  /// The root transform is found by path on first use and cached; `ResetableUtil` clears the cache
  /// at scene end.
  /// </summary>
  Transform root { get { if ( !m_root ) { var o = GameObject.Find( "TerrainSystem/ObjCloudMng" ); if ( o != null ) { m_root = o.transform; } } return m_root; } }

  Material material
  {
    get
    {
      // One material, loaded once and shared by every cloud object; it is reset to null at scene
      // end so the next scene loads it again.
      if (m_material == null) { m_material = Resources.Load("Terrain/ShaderMaterial/ObjCloudMatALL") as Material;  }
      return m_material;
    }
  }

	float Distance(float d) {
		return d * SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius_rate;
	}

 	public void Initialize(List<ObjCloudMng.CloudData> dataList)
  {
    this.gameObject.transform.parent = root;
    m_dataList = dataList;
    // The whole group uses the preset chosen by its first entry's kind, so the list must not be
    // empty.
    var preset = SingletonMonoBehaviour<ObjCloudPresets>.instance.GetPreset(dataList[0].map.kind);
    Setup(preset);
  }

  public void Delete()
  {
    DeleteMesh();
    this.gameObject.transform.parent = null;
    Object.Destroy(this.gameObject);
  }

  public void Setup(objUnit_cloud.CloudPreset preset)
  {
    CloudNum = m_dataList.Count;
    m_params = new objUnit_cloud.CloudParam[CloudNum];
    // With no entries, setup ends here and no mesh is created.
    if (CloudNum <= 0) return;

    m_pos = new Vector3[CloudNum];
    m_nw = new Vector2[CloudNum];

    for (int i = 0; i < CloudNum; ++i)
    {
      //------------------------
      //高度で大きさを微調整
      float offsetAlpha = Mathf.Clamp((m_dataList[i].rot.x - (-200f)) / (200f + 200f) * 2.0f, 0f, 1f);
      float offsetSize = Mathf.Clamp((m_dataList[i].rot.z - (-200f)) / (200f + 200f) * 2f, 0f, 2f);
      // Every cloud starts from `preset.param[0]`, whatever the preset's other entries are.
      m_params[i] = preset.param[0];
      m_params[i].width = Distance(m_params[i].width * offsetSize);
      m_params[i].height = Distance(m_params[i].height * offsetSize);
      m_params[i].alpha = offsetAlpha;
      //------------------------
      m_nw[i] = m_dataList[i].nwh + (Vector3)m_params[i].offsetNWH;
      Vector3 mapXYZ = EarthUtil.NWH2XYZ(m_nw[i]);
      Vector3 normXYZ = mapXYZ.normalized;
      mapXYZ = normXYZ * (mapXYZ.magnitude + m_params[i].height * 1f);//高さを加算.
      m_pos[i] = mapXYZ;
    }

    // Both calls read `m_pos`, so the temporary arrays can be nulled only after them.
    CalcVolume();
    CreateCloudMesh();
    m_params = null;
    m_pos = null;
    m_nw = null;
  }

  void CalcVolume()
  {
    m_center = Vector3.zero;
    for (int i = 0; i < m_pos.Length; ++i)
    {
      m_center += m_pos[i];
    }
    
    // The average position gives the group's center; only its direction is kept for culling.
    m_center /= ((float)m_pos.Length);

    m_normalizedCenter = m_center.normalized;
  }

  public void CullCheck(float offset)
  {
    if (m_cullOff)
    {
      // A group with culling turned off is always shown, and its `isDisp` flag is not checked.
      if(m_ren != null) m_ren.enabled = true;
      return;
    }
    var cameraPos = AppTerrainUtil.camPos;
    float dot = Vector3.Dot(cameraPos.normalized, m_normalizedCenter);
    // The group is hidden when the camera direction and the center direction form a dot product at
    // or below the offset. With the manager's default of -0.5, that means more than 120 degrees
    // apart.
    m_isCulling = dot <= 0f + offset;
    if(m_ren != null)
    {
      m_ren.enabled = IsDisp() && !m_isCulling;
    }
  }

  bool IsDisp()
  {
    if (m_dataList == null) return false;

    // Visibility follows only the first entry's `isDisp` flag, though `SetActiveAreaID` sets it on
    // every entry of an area.
    return m_dataList[0].isDisp;
  }

  void UpdateMaterial()
  {
    Material mat = material;
    for ( int i = 0; i < color0Id.Length; ++i )
    {
      mat.SetColor( color0Id[i], SingletonMonoBehaviour<ObjCloudPresets>.instance.cloudColor0[i] );
      mat.SetColor( color1Id[i], SingletonMonoBehaviour<ObjCloudPresets>.instance.cloudColor1[i] );
    }
  }

  void CreateCloudMesh()
  {
    Mesh mesh = new Mesh();
    mesh.name = "ObjCloudMesh";//MeshFilterの名前

    int verticeMax = CloudNum * 4;
    int indicesMax = CloudNum * 6;

    Vector3[] vertices = new Vector3[verticeMax];
    Vector3[] normals = new Vector3[verticeMax];
    Color32[] colors = new Color32[verticeMax];
    Vector2[] uv = new Vector2[verticeMax];
    int[] indices = new int[indicesMax];
    for (int i = 0; i < CloudNum; i++)
    {
      CreateCloudMeshSub(m_pos[i], m_nw[i], vertices, normals, colors, uv, null, indices, i);
    }
    
    mesh.vertices = vertices;
    mesh.normals = normals;
    mesh.colors32 = colors;
    mesh.uv = uv;
    mesh.triangles = indices;
    mesh.Optimize();
    mesh.UploadMeshData(true);

    UpdateMaterial();

    if (m_ren == null)
    {
      m_ren = this.gameObject.GetComponent<MeshRenderer>();
    }

    m_ren.receiveShadows = false;
    m_ren.castShadows = false;
    m_ren.sharedMaterial = material;

    if (m_filter == null)
    {
      m_filter = this.gameObject.GetComponent<MeshFilter>();
    }
    Bounds bs = new Bounds();
    bs.center = Vector3.zero;

		float size = 500f * SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius_rate;
		bs.size = new Vector3(size, size, size);

    mesh.bounds = bs;
    m_filter.mesh = mesh;
  }

  private void CreateCloudMeshSub(Vector3 pos, Vector2 nw, Vector3[] vertices, Vector3[] normals, Color32[] colors, Vector2[] uv, Vector2[] uv1, int[] indices, int idx)
  {
    int vi = idx * 4;
    int ii = idx * 6;
    //------------------------------
    vertices[vi] = vertices[vi + 1] = vertices[vi + 2] = vertices[vi + 3] = pos;

    int areaIdx = 0;
    // The area index comes from the preset table's entry for this cloud's area id, or stays 0 when
    // none matches.
    var color = SingletonMonoBehaviour<ObjCloudPresets>.instance.areaColors.Find((areaColor) => { return areaColor.areaId == m_dataList[idx].map.areaid; });
    if (color != null)
    {
      areaIdx = color.index;
    }

    float h = m_params[idx].height;
    float w = m_params[idx].width;
    float a = (float)areaIdx;
    normals[vi] = new Vector3(w, -h, a);
    normals[vi + 1] = new Vector3(w, h, a);
    normals[vi + 2] = new Vector3(-w, -h, a);
    normals[vi + 3] = new Vector3(-w, h, a);
    
    int uvIdx = m_dataList[idx].matIdx;
    uv[vi] = uvs[uvIdx, 0];
    uv[vi + 1] = uvs[uvIdx, 1];
    uv[vi + 2] = uvs[uvIdx, 2];
    uv[vi + 3] = uvs[uvIdx, 3];

    // Color channels carry per-cloud values: r is random in 0–1, g is random in 0.1–1, b is Perlin
    // noise over the position scaled by `PtclHeight`, and alpha comes from `offsetAlpha`.
    float r = Random.Range(0f, 1f);
    float g = Random.Range(0.1f, 1f);
    float b = Mathf.PerlinNoise(nw.x / PtclHeight, nw.y / PtclHeight);
    Color col = new Color(r, g, b, m_params[idx].alpha);
    colors[vi] = colors[vi + 1] = colors[vi + 2] = colors[vi + 3] = col;
    
    // Uses the same two-triangle layout as the other quad builders, but indexed from 0 because
    // each group has its own mesh.
    indices[ii] = vi;
    indices[ii + 1] = vi + 1;
    indices[ii + 2] = vi + 2;
    indices[ii + 3] = vi + 2;
    indices[ii + 4] = vi + 1;
    indices[ii + 5] = vi + 3;
  }

  private void DeleteMesh()
  {
    if (m_ren != null) Object.Destroy(m_ren);
    if (m_filter != null)
    {
      m_filter.mesh.Clear();
      m_filter.mesh = null;
      Object.Destroy(m_filter);
    }
  }
  //--------------------------------------------------------------
  //--------------------------------------------------------------
  public class ResetableUtil : Resetable
  {
    public override void OnStartScene_Impl() { }
    /// <summary>
    /// Clears the cached material and root so that the next scene resolves them again.
    /// </summary>
    public override void OnEndScene_Impl() { ObjCloud.m_material = null; ObjCloud.m_root = null; }
  }

}
