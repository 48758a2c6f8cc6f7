/*
 * Builds a partial sphere mesh for the sea and turns it each frame to face the camera. The LOD
 * level fixes how many degrees the patch spans. At LOW it also blends the environment's wave scale
 * over 0.75 seconds whenever the environment reports a new value, switching the sea shader mode on
 * for the blend and off after it. Start needs a GameObject at /CamJoint/CamJoint and builds the
 * mesh once.
 */
using System;
using UnityEngine;

public class SeaSphere : MonoBehaviour
{
	public enum SeaSphereLOD
	{
		LOW,
		MID,
		HIGH
	}

	private enum WaveScaleState
	{
		None,
		Changing
	}

	public SeaSphere.SeaSphereLOD m_lodLevel;

	public int m_hNum;

	public int m_vNum;

	/// <summary>
	/// None while idle, Changing during a blend; a new target is picked up only from None.
	/// </summary>
	private SeaSphere.WaveScaleState m_waveScaleState;

	private float m_waveScaleTimer;

	/// <summary>
	/// Current is the blended value; source and target bound the running blend.
	/// </summary>
	private float m_currentWaveScale = 2f;

	private float m_sourceWaveScale = 2f;

	private float m_targetWaveScale = 2f;

	public float m_radius = 100f;

	private Transform m_camTrans;

	private Transform m_transform;

	private void Start()
	{
		switch (this.m_lodLevel)
		{
		case SeaSphere.SeaSphereLOD.LOW:
		{
		}
			break;
		case SeaSphere.SeaSphereLOD.MID:
		{
		}
			break;
		case SeaSphere.SeaSphereLOD.HIGH:
		{
		}
			break;
		}
		GameObject camJoint = GameObject.Find("/CamJoint/CamJoint");
		this.m_camTrans = camJoint.transform;
		this.m_transform = base.transform;
		this.CreateSeaSphereMesh();
	}

	private void Update()
	{
		if (SingletonMonoBehaviour<Environment>.instance.IsValid())
		{
			bool skipBlend = this.m_lodLevel != SeaSphere.SeaSphereLOD.LOW || !SingletonMonoBehaviour<Environment>.instance.IsValid();
			if (!skipBlend)
			{
				float currentWaveScale = SingletonMonoBehaviour<Environment>.instance.GetCurrentWaveScale();
				// A changed environment value starts a blend from the current scale; one arriving
				// mid-blend waits until the blend ends.
				if (this.m_targetWaveScale != currentWaveScale && this.m_waveScaleState == SeaSphere.WaveScaleState.None)
				{
					this.m_waveScaleState = SeaSphere.WaveScaleState.Changing;
					this.m_waveScaleTimer = 0f;
					this.m_sourceWaveScale = this.m_currentWaveScale;
					this.m_targetWaveScale = currentWaveScale;
					SingletonMonoBehaviour<Environment>.instance.SwitchSeaShaderMode(true);
				}
				float ratio = 0f;
				SeaSphere.WaveScaleState waveScaleState = this.m_waveScaleState;
				if (waveScaleState != SeaSphere.WaveScaleState.None)
				{
					if (waveScaleState == SeaSphere.WaveScaleState.Changing)
					{
						this.m_waveScaleTimer += Time.deltaTime;
						// Example: 0.3 s into a blend gives ratio 0.4, so current = source + 0.4 ×
						// (target - source).
						float elapsedRatio = this.m_waveScaleTimer / 0.75f;
						if (elapsedRatio >= 1f)
						{
							this.m_sourceWaveScale = (this.m_currentWaveScale = this.m_targetWaveScale);
							this.m_waveScaleState = SeaSphere.WaveScaleState.None;
							SingletonMonoBehaviour<Environment>.instance.SwitchSeaShaderMode(false);
						}
						else
						{
							ratio = elapsedRatio;
							this.m_currentWaveScale = Mathf.Lerp(this.m_sourceWaveScale, this.m_targetWaveScale, ratio);
						}
					}
				}
				// ratio stays 0 when idle, so the environment receives source == target with no
				// interpolation.
				SingletonMonoBehaviour<Environment>.instance.SetWaveScale(this.m_sourceWaveScale, this.m_targetWaveScale, ratio);
			}
		}
	}

	private void CreateSeaSphereMesh()
	{
		Mesh mesh = new Mesh();
		mesh.name = "SeaSphere";
		mesh.MarkDynamic();
		int hNum = this.m_hNum;
		int vNum = this.m_vNum;
		// Example: hNum 4 and vNum 3 give 5 columns of 3 vertices (15) and 4 × 2 quads of 6
		// indices (48). vNum must be at least 2, since vStep divides by vNum - 1.
		int vertexCount = vNum * (hNum + 1);
		int indexCount = (vNum - 1) * 6 * hNum;
		Vector3[] vertices = new Vector3[vertexCount];
		int[] indices = new int[indexCount];
		float hArc = 0f;
		float vArc = 0f;
		switch (this.m_lodLevel)
		{
		case SeaSphere.SeaSphereLOD.LOW:
		{
			hArc = 145f;
			vArc = 150f;
		}
			break;
		case SeaSphere.SeaSphereLOD.MID:
		{
			hArc = 90f;
			vArc = 90f;
		}
			break;
		case SeaSphere.SeaSphereLOD.HIGH:
		{
			hArc = 45f;
			vArc = 45f;
		}
			break;
		}
		float radius = this.m_radius;
		float hStep = hArc / (float)hNum;
		float vStep = vArc / (float)(vNum - 1);
		// Start angles centre each arc: LOW spans -72.5 to 72.5 degrees about up and 15 to 165
		// degrees about right, so the patch centres on the local forward axis, which LookAt points
		// at the camera.
		float hStart = (180f - hArc) * 0.5f - 90f;
		float vStart = (180f - vArc) * 0.5f;
		int vertexIndex = 0;
		for (int i = 0; i < hNum + 1; i++)
		{
			float hAngle = hStep * (float)i + hStart;
			Quaternion hRotation = Quaternion.AngleAxis(hAngle, Vector3.up);
			for (int j = 0; j < vNum; j++)
			{
				float vAngle = vStep * (float)j + vStart;
				Quaternion vRotation = Quaternion.AngleAxis(vAngle, Vector3.right);
				Vector3 direction = hRotation * vRotation * Vector3.up;
				vertices[vertexIndex] = direction * radius;
				vertexIndex++;
			}
		}
		int indexPos = 0;
		for (int k = 0; k < hNum; k++)
		{
			for (int l = 0; l < vNum - 1; l++)
			{
				// Vertex k*vNum+l is row l of column k; each quad joins it with the next row and
				// the same rows of column k+1.
				int vertex = k * vNum + l;
				indices[indexPos] = vertex;
				indices[indexPos + 2] = vertex + vNum;
				indices[indexPos + 1] = vertex + 1;
				indices[indexPos + 3] = vertex + vNum;
				indices[indexPos + 5] = vertex + vNum + 1;
				indices[indexPos + 4] = vertex + 1;
				indexPos += 6;
			}
		}
		mesh.vertices = vertices;
		mesh.triangles = indices;
		mesh.Optimize();
		// Passing true discards the CPU copy, so the mesh cannot be read or edited afterwards.
		mesh.UploadMeshData(true);
		MeshFilter meshFilter = base.GetComponent<MeshFilter>();
		// The previous mesh is destroyed before replacement so repeated builds do not leave old
		// meshes behind.
		if (meshFilter.mesh != null)
		{
			UnityEngine.Object.Destroy(meshFilter.mesh);
		}
		meshFilter.mesh = mesh;
	}

	private void LateUpdate()
	{
		// Scale index 0 or 1 makes this at least 3, so the sphere faces CamJoint; larger indices
		// make it face the main camera.
		if (4 - SingletonMonoBehaviour<earthUI>.instance.GetCameraDorryMapScaleIndex() >= 3)
		{
			if (this.m_camTrans != null)
			{
				this.m_transform.LookAt(this.m_camTrans.position);
			}
		}
		else
		{
			if (Camera.main != null)
			{
				this.m_transform.LookAt(Camera.main.transform.position);
			}
		}
	}
}
