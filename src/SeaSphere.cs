using System;
using UnityEngine;

/// <summary>
/// Sea surface built as a partial sphere of radius m_radius. It is turned to face the camera every
/// frame, and wave scale changes are blended over 0.75 seconds.
/// </summary>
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

	private SeaSphere.WaveScaleState m_waveScaleState;

	private float m_waveScaleTimer;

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
		GameObject gameObject = GameObject.Find("/CamJoint/CamJoint");
		this.m_camTrans = gameObject.transform;
		this.m_transform = base.transform;
		this.CreateSeaSphereMesh();
	}

	private void Update()
	{
		bool flag = !SingletonMonoBehaviour<Environment>.instance.IsValid();
		if (!flag)
		{
			// Wave scale blending runs only at LOW level of detail.
			bool flag2 = this.m_lodLevel != SeaSphere.SeaSphereLOD.LOW || !SingletonMonoBehaviour<Environment>.instance.IsValid();
			if (!flag2)
			{
				float currentWaveScale = SingletonMonoBehaviour<Environment>.instance.GetCurrentWaveScale();
				// A new target is taken only when idle. A change that arrives mid-blend waits
				// until the current blend finishes.
				bool flag3 = this.m_targetWaveScale != currentWaveScale && this.m_waveScaleState == SeaSphere.WaveScaleState.None;
				if (flag3)
				{
					this.m_waveScaleState = SeaSphere.WaveScaleState.Changing;
					this.m_waveScaleTimer = 0f;
					this.m_sourceWaveScale = this.m_currentWaveScale;
					this.m_targetWaveScale = currentWaveScale;
					SingletonMonoBehaviour<Environment>.instance.SwitchSeaShaderMode(true);
				}
				float d = 0f;
				SeaSphere.WaveScaleState waveScaleState = this.m_waveScaleState;
				if (waveScaleState != SeaSphere.WaveScaleState.None)
				{
					if (waveScaleState == SeaSphere.WaveScaleState.Changing)
					{
						this.m_waveScaleTimer += Time.deltaTime;
						// The blend lasts 0.75 seconds. When it completes, source and current both
						// snap to the target and the sea shader mode is switched back off.
						float num = this.m_waveScaleTimer / 0.75f;
						bool flag4 = num >= 1f;
						if (flag4)
						{
							this.m_sourceWaveScale = (this.m_currentWaveScale = this.m_targetWaveScale);
							this.m_waveScaleState = SeaSphere.WaveScaleState.None;
							SingletonMonoBehaviour<Environment>.instance.SwitchSeaShaderMode(false);
						}
						else
						{
							d = num;
							this.m_currentWaveScale = Mathf.Lerp(this.m_sourceWaveScale, this.m_targetWaveScale, d);
						}
					}
				}
				// d stays 0 when idle, so the environment receives source == target with no
				// interpolation.
				SingletonMonoBehaviour<Environment>.instance.SetWaveScale(this.m_sourceWaveScale, this.m_targetWaveScale, d);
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
		// The grid has hNum + 1 columns of vNum vertices each, and vNum must be at least 2 because
		// of the vNum - 1 divisor. For hNum = 4 and vNum = 3: 15 vertices and 2 * 6 * 4 = 48
		// indices.
		int num = vNum * (hNum + 1);
		int num2 = (vNum - 1) * 6 * hNum;
		Vector3[] array = new Vector3[num];
		int[] array2 = new int[num2];
		float num3 = 0f;
		float num4 = 0f;
		switch (this.m_lodLevel)
		{
		case SeaSphere.SeaSphereLOD.LOW:
		{
			num3 = 145f;
			num4 = 150f;
		}
			break;
		case SeaSphere.SeaSphereLOD.MID:
		{
			num3 = 90f;
			num4 = 90f;
		}
			break;
		case SeaSphere.SeaSphereLOD.HIGH:
		{
			num3 = 45f;
			num4 = 45f;
		}
			break;
		}
		float radius = this.m_radius;
		float d = num3 / (float)hNum;
		float d2 = num4 / (float)(vNum - 1);
		// The horizontal arc is centered on zero. At LOW, 145 degrees gives a start of (180 - 145)
		// / 2 - 90 = -72.5, so the arc runs to +72.5. The vertical arc starts at (180 - 150) / 2 =
		// 15 degrees from up.
		float num5 = (180f - num3) * 0.5f - 90f;
		float num6 = (180f - num4) * 0.5f;
		int num7 = 0;
		for (int i = 0; i < hNum + 1; i++)
		{
			float angle = d * (float)i + num5;
			Quaternion quaternion = Quaternion.AngleAxis(angle, Vector3.up);
			for (int j = 0; j < vNum; j++)
			{
				float angle2 = d2 * (float)j + num6;
				Quaternion quaternion2 = Quaternion.AngleAxis(angle2, Vector3.right);
				Vector3 vector = quaternion * quaternion2 * Vector3.up;
				array[num7] = vector * radius;
				num7++;
			}
		}
		int num8 = 0;
		for (int k = 0; k < hNum; k++)
		{
			for (int l = 0; l < vNum - 1; l++)
			{
				// Vertices are stored column by column, so index k * vNum + l is column k, row l.
				// Each quad is split into two triangles, with the winding order set by the index
				// slots.
				int num9 = k * vNum + l;
				array2[num8] = num9;
				array2[num8 + 2] = num9 + vNum;
				array2[num8 + 1] = num9 + 1;
				array2[num8 + 3] = num9 + vNum;
				array2[num8 + 5] = num9 + vNum + 1;
				array2[num8 + 4] = num9 + 1;
				num8 += 6;
			}
		}
		mesh.vertices = array;
		mesh.triangles = array2;
		mesh.Optimize();
		// Passing true frees the CPU-side copy of the mesh, so its vertices cannot be read back
		// afterwards.
		mesh.UploadMeshData(true);
		MeshFilter component = base.GetComponent<MeshFilter>();
		bool flag = component.mesh != null;
		if (flag)
		{
			// Destroying the old mesh avoids leaking a Mesh each time this method runs.
			UnityEngine.Object.Destroy(component.mesh);
		}
		component.mesh = mesh;
	}

	private void LateUpdate()
	{
		// When the map scale index is 1 or less, the sphere faces the camera joint found in Start.
		// Otherwise it faces the main camera.
		bool flag = 4 - SingletonMonoBehaviour<earthUI>.instance.GetCameraDorryMapScaleIndex() >= 3;
		if (flag)
		{
			bool flag2 = this.m_camTrans != null;
			if (flag2)
			{
				this.m_transform.LookAt(this.m_camTrans.position);
			}
		}
		else
		{
			bool flag3 = Camera.main != null;
			if (flag3)
			{
				this.m_transform.LookAt(Camera.main.transform.position);
			}
		}
	}
}
