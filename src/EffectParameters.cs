/*
 * Holds SSAO settings editable in the inspector and copies them once, at startup, onto the
 * SSAOEffectCustom on the object named ScreenEffect. Changes made later are not pushed.
 */
using UnityEngine;

public class EffectParameters : MonoBehaviour
{
	private SSAOEffectCustom ssao;
	public bool m_SSAOGroup;
	
	public float m_Radius = 0.3f;
	public float m_MinZ = 0.1f;
	public float m_OcclusionIntensity = 4.0f;
	public float m_OcclusionAttenuation = 0.5f;
	public float m_Blur = 2.0f;
	public int   m_DownSampling = 1;

	void CopyParameters() {
		// If ScreenEffect has no SSAOEffectCustom, ssao stays null and nothing is copied.
		if (ssao != null ) {
			ssao.Radius = m_Radius;
			ssao.MinZ = m_MinZ;
			ssao.Intensity = m_OcclusionIntensity;
			ssao.Attenuation = m_OcclusionAttenuation;
			ssao.BlurDist = m_Blur;
			ssao.DownSampling = m_DownSampling;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		GameObject screenEffect = GameObject.Find( "ScreenEffect" );
		if( screenEffect == null ){
			return;
		}
		ssao = screenEffect.GetComponent<SSAOEffectCustom>();
		CopyParameters();
	}
}
