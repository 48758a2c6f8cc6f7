/*
 * Feeds a scattering material on a band-shaped sphere mesh and hides it when it is not wanted.
 * Start builds a unit-radius mesh and scales the object to 110. Each Update first tries to push
 * the scattering constants; this happens once, after the scene reports a planet entity. It then
 * hides the renderer when the camera distance ratio is at or below 0.125 or the static DispSwitch
 * is off. Otherwise it turns the object toward the reverse of the camera's forward vector and
 * passes that direction to the shader as the light position.
 */
using UnityEngine;

public class Atmosphere : MonoBehaviour {

	public float m_hdrExposure = 0.008f;
	public Vector3 m_waveLength = new Vector3(0.65f, 0.57f, 0.475f);
	public float m_ESun = 200f;				
	public float m_kr = 0.0025f;			
	public float m_km = 0.001f;				
	public float m_g = -0.99f;
	
	public float m_innerRadius = 90.0f;		
	public float m_outerRadius = 97.5f;	
	public float m_scaleDepth = 0.25f;	
	private const float m_outerScaleFactor = 1.025f;

	private Material 	m_mat;
	private Renderer	m_ren;
	private Transform	m_transform;

	/// <summary>
	/// Static, so one switch covers every instance; the nested ResetableUtil puts it back to true
	/// at scene start and end.
	/// </summary>
	public static bool	DispSwitch	= true;

	/// <summary>
	/// Cleared inside UpdateMaterial, so the scattering constants reach the material only once per
	/// component.
	/// </summary>
	private bool		m_update = true;

	void Start () {
		m_ren = GetComponent<Renderer>();
		m_mat = m_ren.sharedMaterial;
		CreateOuterSphereMesh();

		float scale = 110f;
		m_transform = GetComponent<Transform>();
		m_transform.localScale = new Vector3(scale, scale, scale);
	}

	void Update() {
		Camera currentCam = Camera.main;
		if (currentCam == null) {
			return;
		}
		UpdateMaterial();

		// カメラからの距離比が小さかったら
		if (SingletonMonoBehaviour<Scene>.instance.GetCameraDistanceRatio() <= 0.125f || DispSwitch == false) {
			m_ren.enabled = false;
			return;
		}
		m_ren.enabled = true;


		Vector3 lightPos = -currentCam.transform.forward;	// 必ず太陽が正面から当たるように
		// LookAt with a point aims local +z at the world position -forward, which orients the band
		// around the view axis.
		m_transform.LookAt(lightPos);
		m_mat.SetVector("v3LightPos", lightPos);			// ライト位置
		m_mat.SetVector("v3Translate", -m_transform.localPosition);
	}

	private void UpdateMaterial() {		

		if (m_update == false) {
			return;
		}
		if (SingletonMonoBehaviour<Scene>.instance.IsPlanetEntityExist() == false) {
			return;
		}		

		// Cleared only after the planet check passes, so calls made before a planet exists keep
		// retrying.
		m_update = false;

		float planetRadiusRate = SingletonMonoBehaviour<Scene>.instance.GetPlanetRadiusRate();
		float innerRadius = m_innerRadius * planetRadiusRate;
		float outerRadius = m_outerRadius * planetRadiusRate;
		// Reciprocal fourth power per channel; red 0.65 gives 0.65^4 ≈ 0.1785, so about 5.60.
		Vector3 wavelength4 = new Vector3(1.0f / Mathf.Pow(m_waveLength.x, 4), 1.0f / Mathf.Pow(m_waveLength.y, 4), 1.0f / Mathf.Pow(m_waveLength.z, 4));
		// With a radius rate of 1 this is 1 / (97.5 - 90) ≈ 0.1333, which makes
		// fScaleOverScaleDepth 0.1333 / 0.25 ≈ 0.533.
		float scale = 1.0f / (outerRadius - innerRadius);
		
		// 大気上の点が原点に対してなす角度により散乱率が決まる
		m_mat.SetVector("v3InvWavelength", wavelength4);
		// 計算用
		m_mat.SetFloat("fOuterRadius", outerRadius);				// 外球半径
		m_mat.SetFloat("fOuterRadius2", outerRadius * outerRadius);	// 外球半径2乗
		m_mat.SetFloat("fInnerRadius", innerRadius);				// 内球半径
		m_mat.SetFloat("fInnerRadius2", innerRadius * innerRadius);	// 内球半径2乗
		
		m_mat.SetFloat("fKrESun", m_kr * m_ESun);		// fKr * fESun
		m_mat.SetFloat("fKmESun", m_km * m_ESun);		// fKm * fESun
		m_mat.SetFloat("fKr4PI", m_kr * 4.0f * Mathf.PI);	// fKr * 4 * PI
		m_mat.SetFloat("fKm4PI", m_km * 4.0f * Mathf.PI);	// fKm * 4 * PI
		
		m_mat.SetFloat("fScale", scale);						// 1 / (外球半径 - 内球半径)
		m_mat.SetFloat("fScaleDepth", m_scaleDepth);			// 大気の厚みのレート
		m_mat.SetFloat("fScaleOverScaleDepth", scale / m_scaleDepth);	// 大気の厚み比率 / (外球半径 - 内球半径)
		
		m_mat.SetFloat("fHdrExposure", m_hdrExposure);
		m_mat.SetFloat("g", m_g);
		m_mat.SetFloat("g2", m_g * m_g);		
	}
	
	// 外球用メッシュ
	private void CreateOuterSphereMesh() {

		// メッシュ作成
		Mesh mesh = new Mesh();
		mesh.name = "PlanetEdge";
		mesh.MarkDynamic();

		// 16 latitude steps give 17 rings, each with 60 vertices: 1020 vertices and 60 × 6 × 16 =
		// 5760 indices.
		int OpenAngleV = 16;
		int OpenAngleH = 60;

		int vertexNum = OpenAngleH * (OpenAngleV + 1);
		int indexNum = OpenAngleH * 6 * OpenAngleV;	
		Vector3[] vertices	= new Vector3[vertexNum];
		int[] indices		= new int[indexNum];

		float radius = 1.0f;
		float intervalH = 360.0f / OpenAngleH;
		// Rings are 54 / 16 = 3.375 degrees apart, starting at -32, so the last ring sits at +22
		// degrees.
		float intervalV = 54.0f / OpenAngleV;
		float angleShift = -32.0f;

		int nowV = 0;
		for (int i = 0; i < OpenAngleV + 1; i++) {
			float angleV = intervalV * i + angleShift;
			Quaternion addAngleV = Quaternion.AngleAxis(angleV, -Vector3.right);
			for (int j = 0; j < OpenAngleH; j++) {
				float angleH = intervalH * j;
				Quaternion addAngleH = Quaternion.AngleAxis(angleH, Vector3.forward);
				// Tilts up about -x by the ring angle, then spins it about z, so every vertex lies
				// on the unit sphere.
				Vector3 position = addAngleH * addAngleV * Vector3.up;
				
				vertices[nowV] = position * radius;
				nowV++;
			}
		}
			
		// 球[latNum×lonNum]
		int nowI = 0;
		// The last column of each ring links back to column 0 of the same ring (index - 59),
		// closing the seam.
		int firstNum = OpenAngleH - 1;
		for (int i = 0; i < OpenAngleV; i++) {
			for (int j = 0; j < OpenAngleH; j++) {
				int index = i * OpenAngleH + j;
				// OpenAngleH枚目
				if (j < OpenAngleH - 1) {
					indices[nowI + 0] = index;
					indices[nowI + 1] = index + OpenAngleH;
					indices[nowI + 2] = index + 1;
					indices[nowI + 3] = index + OpenAngleH;
					indices[nowI + 4] = index + OpenAngleH + 1;
					indices[nowI + 5] = index + 1;
				}
				else {
					indices[nowI + 0] = index;
					indices[nowI + 1] = index + OpenAngleH;
					indices[nowI + 2] = index - firstNum;
					indices[nowI + 3] = index + OpenAngleH;
					indices[nowI + 4] = index + OpenAngleH - firstNum;
					indices[nowI + 5] = index - firstNum;				
				}
				nowI += 6;
			}
		}
		
		mesh.vertices  = vertices;
		mesh.triangles = indices;
		mesh.Optimize();
		// Passing true drops the CPU-side copy, so the mesh cannot be read or edited from script
		// afterward.
		mesh.UploadMeshData(true);

		// メッシュを割り当てる。
		MeshFilter mf = GetComponent<MeshFilter>();
		// Destroys the mesh already on the filter before assigning the new one, so earlier meshes
		// are not left behind.
		if (mf.mesh != null) {
			Destroy(mf.mesh);
		}
		mf.mesh = mesh;
	}

	//------------------------------------------------
	//
	//
	//------------------------------------------------
	public class ResetableUtil :Resetable {
		public override void OnStartScene_Impl() {
			DispSwitch = true;
		}

		public override void OnEndScene_Impl() {
			DispSwitch = true;
		}
	}
}
