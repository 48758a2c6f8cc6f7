/*
 * Smoothly moves a camera toward the position, pitch, yaw and field of view that the party
 * manager's pose data gives for the current position type, and hands lighting parameters to the
 * scene before culling. Setters mostly change only targets and smoothing times. Update advances
 * the current values each frame with SmoothDamp, using battle delta time, and writes them to
 * m_camTrans. Forcing a position type snaps the current values to their targets and zeroes every
 * velocity. While the cut flag is set, Update returns early so something else can drive the
 * camera; clearing the flag resyncs the stored position from this component's transform.
 */
using UnityEngine;

public class SubCamera : MonoBehaviour
{
	/// <summary>
	/// Default smoothing times in seconds, passed to SmoothDamp; a smaller value converges faster.
	/// </summary>
	const float POS_SMOOTH_TIME = 0.750f;
	const float PITCH_SMOOTH_TIME = 0.8f;
	const float YAW_SMOOTH_TIME = 0.5f;
	const float FOV_SMOOTH_TIME = 0.5f;

	/// <summary>
	/// The transform that Update and the forced SetPosType write to. It is assigned only by
	/// SetParameter, and while it is null those writes are skipped.
	/// </summary>
	Transform m_camTrans;

	Vector3		m_charaLightDir = Vector3.forward;
	Vector3		m_objLightDir	= Vector3.forward;
	float		m_fixedLightTime = 12.0f;
	float		m_lightScale = 1.0f;
	
	bool		m_updateLight = false;

	/// <summary>
	/// Index into the pose data arrays CamPos, CamPitch and Fov; ePosType.length bounds the cycle
	/// in ChangeCameraType.
	/// </summary>
	ePosType	m_posType = ePosType.eRight;
	Vector3		m_currentPos = Vector3.zero;
	float		m_currentPitch;
	float		m_currentYaw;
	/// <summary>
	/// SmoothDamp velocity state, one per channel, carried across frames; it is zeroed on a forced
	/// position change, and the FOV velocity also by SetFov and SetFovFromType.
	/// </summary>
	Vector3		m_posSpd = Vector3.zero;
	float		m_pitchSpd;
	float		m_yawSpd;
	float		m_fovSpd;
	float		m_posSmoothTime		= POS_SMOOTH_TIME;
	float		m_pitchSmoothTime	= PITCH_SMOOTH_TIME;
	float		m_targetPitch;
	float		m_yawSmoothTime = YAW_SMOOTH_TIME;
	float		m_targetYaw;
	float		m_targetFov = 30;
	float		m_fovSmoothTime = FOV_SMOOTH_TIME;

    /// <summary>
    /// Smoothing time for SetTargetFov and SetTargetYaw; m_endSmoothTime is used instead by
    /// SetFovFromType() and SetYaw when returning to the pose data values.
    /// </summary>
    [SerializeField]
    float m_smoothTime = 0.5f;
    [SerializeField]
    float m_endSmoothTime = 0.4f;

    bool cutPositionUpdate;

	#region Interface



    /// <summary>
    /// Gates the lighting push in OnPreCull.
    /// </summary>
    public void StartUpdate() { m_updateLight = true; }
    public void StopUpdate() { m_updateLight = false; }

    public void SetCutPosFlag(bool flag)
    {
        cutPositionUpdate = flag;

        if (!flag)
        {
            // On release, smoothing restarts from where the transform was left, not from the value
            // stored before the cut began.
            m_currentPos = transform.localPosition;
        }
        m_yawSmoothTime = YAW_SMOOTH_TIME;
        m_fovSmoothTime = FOV_SMOOTH_TIME;
    }

	// 描画パラメータを設定します
	public void SetParameter( float time, float lightScale, Transform trans)
	{
		// Hours are kept in 0..24, so 30 becomes 24 and -2 becomes 0.
		m_fixedLightTime = Mathf.Clamp(time, 0, 24);
		m_lightScale = lightScale;
		
		// 保存All時にnullで上書きされるのを防ぐため自動アクセスはしません
		if (trans != null)
		{
			m_camTrans = trans;
		}
	}

	/// <summary>
	/// 引数の内容に置き換え位置を変更します
	/// </summary>
	public void SetPosType(ePosType type, float posSmoothTime = POS_SMOOTH_TIME, float pitchSmoothTime = PITCH_SMOOTH_TIME,
						   float fovSmooth = FOV_SMOOTH_TIME)
	{
		m_posType = type;
		m_posSmoothTime = posSmoothTime;
		m_pitchSmoothTime = pitchSmoothTime;
        m_fovSmoothTime = fovSmooth;
        // No position target is stored here; Update reads the type's position from pose data every
        // frame.
        SetFovFromType(type);

        m_targetPitch = GetPitchFromType(m_posType);
        m_targetYaw = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().camRotY;
	}
    /// <summary>
    /// 引数の内容に置き換え位置を変更します 
    /// </summary>
    public void SetPosType(ePosType type, bool isForce)
    {
        if (isForce)
        {
            m_posType = type;
            m_posSmoothTime = POS_SMOOTH_TIME;
            m_pitchSmoothTime = PITCH_SMOOTH_TIME;
            // Current values are set equal to the targets, so Update has nothing left to smooth.
            m_currentPos = GetPositionFromType(type);

            m_currentPitch = GetPitchFromType(type);
            m_targetPitch = m_currentPitch;
            m_currentYaw = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().camRotY;
            m_targetYaw = m_currentYaw;
            // spdを初期化
            m_posSpd = Vector3.zero;
            m_pitchSpd = 0;
            m_yawSpd = 0;
            m_fovSpd = 0;

            // localPositionを直接変更
            if (m_camTrans != null)
            {
                m_camTrans.localPosition = m_currentPos;
                m_camTrans.eulerAngles = new Vector3(m_currentPitch, SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().camRotY, 0);
            }
        }
        else
        {
            // The non-forced path smooths using the default times.
            SetPosType(type, POS_SMOOTH_TIME, PITCH_SMOOTH_TIME, FOV_SMOOTH_TIME);
        }
    }
    public ePosType GetPosType()
    {
        return m_posType;
    }

    public void SetFov(float fov)
    {
        m_targetFov = fov;
        Camera cam = GetComponent<Camera>();
        cam.fieldOfView = fov;
        m_fovSpd = 0;
        // The current FOV already equals the target, so the short smoothing time only affects
        // later SmoothDamp steps.
        m_fovSmoothTime = 0.01f;
    }
    public void SetTargetFov(float fov)
    {
        m_targetFov = fov;
        m_fovSmoothTime = m_smoothTime;
    }
    public void SetFovFromType()
    {
        SetFovFromType(m_posType);
        // Set after the call so the return to the type's FOV uses m_endSmoothTime.
        m_fovSmoothTime = m_endSmoothTime;
    }
    private void SetFovFromType(ePosType type)
    {
        m_targetFov = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().Fov[(int)type];
        m_fovSpd = 0;
    }

    private Vector3 GetPositionFromType(ePosType type)
    {
        return SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().CamPos[(int)type];
    }
    public Vector3 GetPosition()
    {
        return GetPositionFromType(m_posType);
    }
    private float GetPitchFromType(ePosType type)
    {
        return SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().CamPitch[(int)type];
    }
    public void SetTargetYaw(float yaw)
    {
        m_targetYaw = yaw;
        m_yawSmoothTime = m_smoothTime;
    }
    public void SetYaw()
    {
        m_targetYaw = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().camRotY;
        m_yawSmoothTime = m_endSmoothTime;
    }

    public void ChangeCameraType()
    {
        int next = (int)m_posType;
        // Wraps to the first type, e.g. with length 3, index 2 becomes (2+1)%3 = 0.
        next = (next + 1) % (int)ePosType.length;
        SetPosType((ePosType)next, false);
    }
    public ePosType GetCameraType()
    {
        return m_posType;
    }

    #endregion

    public void Update()
    {
        if (!SingletonMonoBehaviour<SubPartyMng>.IsInstance())
            return;

        if (cutPositionUpdate)
        {
            // Cut位置制御中なら処理を行わない
            return;
        }
        // With zero battle delta time the current values freeze, but they are still written to the
        // transform below.
        if (EarthUtil.GetBattleDeltaTime() > 0)
        {
            float delta = EarthUtil.GetBattleDeltaTime();
            m_currentPos = Vector3.SmoothDamp(m_currentPos, GetPositionFromType(m_posType),
                ref m_posSpd, m_posSmoothTime, Mathf.Infinity, delta);

            m_currentPitch = Mathf.SmoothDamp(m_currentPitch, m_targetPitch,
                ref m_pitchSpd, m_pitchSmoothTime, Mathf.Infinity, delta);

            m_currentYaw = Mathf.SmoothDamp(m_currentYaw, m_targetYaw, ref m_yawSpd, m_yawSmoothTime, Mathf.Infinity, delta);

            // Smoothing starts from the Camera's actual FOV, so a value written directly by SetFov
            // is the starting point.
            GetComponent<Camera>().fieldOfView = Mathf.SmoothDamp(GetComponent<Camera>().fieldOfView,
                m_targetFov, ref m_fovSpd, m_fovSmoothTime, Mathf.Infinity, delta);
        }
        if (m_camTrans)
        {
            m_camTrans.localPosition = m_currentPos;
            m_camTrans.eulerAngles = new Vector3(m_currentPitch, m_currentYaw, 0);
        }
	}

	public void OnPreCull()
	{
		// Lighting is pushed only between StartUpdate and StopUpdate.
		if (!m_updateLight) return;

		SingletonMonoBehaviour<Scene>.instance.UpdateSubLightingParameter(
			m_charaLightDir,
			m_objLightDir,
			m_fixedLightTime,
			m_lightScale
		);
	}
}
