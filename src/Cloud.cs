/*
 * Builds and animates a cloud layer of small quads around the planet. CreateCloud waits for a
 * planet entity. DecidePosition then scatters groups of particles at random, and CreateCloudMesh
 * turns them into quads whose four vertices share one position. Update rebuilds when
 * RECREATE_CLOUDS is raised and the per-group setting changed. It hides the layer when there are
 * no particles, when the camera ratio is 0.5 or more, or when DispSwitch is off. Otherwise it
 * spins the object, grows the particle size with distance and blends the colours by time of day.
 */
using UnityEngine;

public class Cloud : MonoBehaviour {
	public readonly float BaseHeight = 108; 		//基準点:位置
	public readonly float AddHeight = 8; 	 	 	//基準点:ブレ
	public readonly float VerticalRange = 8; 		//粒子高さ
    public Color ShadeColor = new Color(10.0f / 0xff, 25.0f / 0xff, 60.0f / 0xff, 1);

	public static bool		RECREATE_CLOUDS;

	private readonly float 	SphereRotSpeed = 0.4f;
	private readonly float	PtclWidth = 13f;
	private readonly float	PtclHeight = 9f;
	private readonly float	PtclWidthFar = 26f;
	private readonly float	PtclHeightFar = 18f;
	private const float		HorizontalRange = 8f;
	private const int	 	GroupNum = 200;
	private int 			PtclPerGroup = 3;
	private int				CloudNum = 0;
	private Vector3[]		m_pos = null;

	private Renderer		m_ren;
	private Transform		m_transform;
	private int				m_widthId;
	private int				m_heightId;
	public static bool		DispSwitch	= true;
    private int				m_lightColorId;
    private int				m_shadeColorId;

	void Start () {		
		CreateCloud();
		m_ren = GetComponent<Renderer>();
		m_transform = transform;
		
		// id
		m_widthId		= 	Shader.PropertyToID("_Width");
		m_heightId		= 	Shader.PropertyToID("_Height");
		
		m_lightColorId		= 	Shader.PropertyToID("_LightColor");
		m_shadeColorId		= 	Shader.PropertyToID("_ShadeColor");
	}
	
	private void CreateCloud() {
		if(SingletonMonoBehaviour<Scene>.instance.m_planetEntity == null) {
			return;
		}
		DecidePosition();
		CreateCloudMesh();
	}
	
	private float Distance(float d) {
		return d * SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius_rate;
	}
	
	void Update () {
		if(RECREATE_CLOUDS) {
			RECREATE_CLOUDS = false;
			// Only a change in the per-group setting triggers a rebuild; a raised flag alone just
			// gets cleared.
			if(PtclPerGroup != GraphicsUtil.ptclCloudPerGroup) {
				CreateCloud();				
			}			
		}
		float dist = SingletonMonoBehaviour<Scene>.instance.GetCameraDistanceRatio();
		if(PtclPerGroup == 0 || dist >= 0.5f || DispSwitch == false) {
			m_ren.enabled = false;
			return;
		}
		m_ren.enabled = true;
		float timeParam = SingletonMonoBehaviour<Scene>.instance.GetTimeParam();
		m_transform.Rotate(0, -SphereRotSpeed * Time.deltaTime, 0);
				
		float wThreshold = 0.75f;	// 大きくする境界
		float zThreshold = 0.2f;	// 遠くに行くのを初めて考慮する境界
		// Maps a camera ratio of 0.2 → 0 and 0.75 → 1; at 0.475 the rate is 0.5, so the width
		// becomes 19.5 before scaling by the planet radius.
		float rate = Mathf.Clamp01((dist - zThreshold) / (wThreshold - zThreshold));
		
		float width = Mathf.Lerp(PtclWidth, PtclWidthFar, rate);
		float height = Mathf.Lerp(PtclHeight, PtclHeightFar, rate);
		m_ren.material.SetFloat(m_widthId,  Distance(width));
		m_ren.material.SetFloat(m_heightId, Distance(height));
		
		// Peaks at 1 when timeParam is 0.5 and reaches 0 at 0 or 1; at 0.25 it is 0.5, an even mix
		// of the two colours.
		float shadeRate = 1 - Mathf.Abs((timeParam - 0.5f) * 2); 	// １でSnadeRate100％
		m_ren.material.SetColor(m_lightColorId, Color.white * (1 - shadeRate) + ShadeColor * shadeRate);
		m_ren.material.SetColor(m_shadeColorId, Color.white * shadeRate + ShadeColor * (1 - shadeRate));
	}

	private void DecidePosition() {
		PtclPerGroup = GraphicsUtil.ptclCloudPerGroup;
		if(PtclPerGroup == 0) {
			CloudNum = 0;
			m_pos = null;			
			return;
		}

		if(m_pos != null) {
			return;
		}
		
		// With the default of 3 particles per group this is 200 × 3 = 600 positions.
		CloudNum = GroupNum * PtclPerGroup;
		m_pos = new Vector3[CloudNum];

		int p = 0;
		
		float vRange	= 	VerticalRange;
		float hRange	=	HorizontalRange;
		float angle 	=	360f / PtclPerGroup;
		for(int i=0; i < GroupNum; i++) {
			Vector3 V = Vector3.up;
			Vector3 H = Vector3.right;
			Vector3 Z = Vector3.forward;
			
			// A tilt of 10 to 170 degrees from up keeps groups away from the poles, which keeps
			// the cross product below from being zero.
			float v = Random.Range(10, 170f);
			float h = Random.Range(0, 360f);
			Vector3 g = Quaternion.Euler(0, h, 0) * Quaternion.Euler(v, 0, 0) * V;
			g.Normalize();
			V = g;
			H = Vector3.Cross(Vector3.up, V).normalized;
			Z = Vector3.Cross(V, H).normalized;
			
			Vector3 bg = g * BaseHeight;
			
			float ra = 0;
			for(int j=0;j<PtclPerGroup;j++) {
				float pdelta = Random.Range(0, vRange);
				// Particles are spaced 360 / PtclPerGroup degrees apart around the group centre.
				// Each sits 2.8 to 8 units out and 0 to 8 units along V, above the group base at
				// height 108.
				Vector3 rd = Quaternion.AngleAxis(ra, V) * Z;
				rd *= Random.Range(hRange * 0.35f, hRange);
				g = pdelta * V + rd;
				m_pos[p] = g + bg;
				ra += angle;
				p++;
			}
		}
	}
	
	private void CreateCloudMesh() {
		MeshFilter mf = GetComponent<MeshFilter>();
		if(PtclPerGroup == 0) {
			if(mf.mesh != null) {
				mf.mesh.Clear();
				mf.mesh = null;
			}
			return;
		}

		if(m_pos == null) {
			return;
		}
		
		Mesh mesh = new Mesh();
		mesh.name = "CloudMesh";
		mesh.MarkDynamic();
		
		int vertexNum = CloudNum * 4;
		int indexNum = CloudNum * 6;

		Vector3[] vertices	= new Vector3[vertexNum];
		Vector3[] normals	= new Vector3[vertexNum];
		int[] indices		= new int[indexNum];

		int nowV = 0;
		int nowI = 0;

		// The stride depends on the setting: 3 uses every position, while 2 uses every second one,
		// giving 200 quads. Array entries left unused stay zero.
		int d = 4 - PtclPerGroup;
		for(int i=0;i<CloudNum;i += d) {
			CreateCloudMeshSub(m_pos[i], 4.5f, vertices, normals, indices, nowV, nowI);
			nowV += 4;
			nowI += 6;
		}
		
		mesh.vertices  = vertices;
		mesh.normals = normals;
		mesh.triangles = indices;
		mesh.Optimize();
		mesh.UploadMeshData(true);

		if (mf.mesh != null) {
			mf.mesh.Clear();
		}
        Bounds bounds;
		bounds = new Bounds();
		bounds.center = Vector3.zero;
		// Replaces the bounds computed from the vertex positions with a cube of side 100 ×
		// radius_rate at the origin, which culling then uses.
		float s = (100f) * SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius_rate;
		bounds.size = new Vector3(s,s,s);
		mesh.bounds = bounds;

		mf.mesh = mesh;
	}
	
	private void CreateCloudMeshSub(Vector3 pos, float h, Vector3[] vertices, Vector3[] normals, int[] indices, int vi, int ii) {
		float rand = Random.Range(-Mathf.PI, Mathf.PI);
		// The normals hold corner signs (±1, ±1) and one random value in [-π, π] shared by the
		// quad, not surface directions.
		normals[vi + 0]	=	new Vector3(1, -1, rand); 
		normals[vi + 1]	=	new Vector3(1, 1, rand);
		normals[vi + 2]	=	new Vector3(-1, -1, rand);
		normals[vi + 3]	=	new Vector3(-1, 1, rand);
		
		vertices[vi + 0] = vertices[vi + 1] = vertices[vi + 2] = vertices[vi + 3] = pos;

		// Two triangles, (0,1,2) and (2,1,3), cover the quad's four corners.
		indices[ii + 0] = vi + 0;
		indices[ii + 1] = vi + 1;
		indices[ii + 2] = vi + 2;
		indices[ii + 3] = vi + 2;
		indices[ii + 4] = vi + 1;
		indices[ii + 5] = vi + 3;
	}
	
	
	//------------------------------------------------
	//
	//
	//------------------------------------------------
	public class ResetableUtil :Resetable {
		public override void OnStartScene_Impl() {	
			Cloud.DispSwitch		= true;
			Cloud.RECREATE_CLOUDS	= false;
		}

		public override void OnEndScene_Impl() {	
			Cloud.DispSwitch		= true;
			Cloud.RECREATE_CLOUDS	= false;
		}
	}
}
