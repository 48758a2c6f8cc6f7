/*
 * Scales, tilts and billboards a unit's model from the main camera's distance and pitch, and fades
 * out a cloned avatar body when it switches between billboard and model rotation. Setup must run
 * first to cache the transform, map and camera, and ChangeTransport picks the scale table; Update
 * does nothing until that table is set. Each frame Update blends the table's thresholds and z
 * offset by camera pitch, picks a scale band and applies one of two rotations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class dispScale : MonoBehaviour
{
	public GameObject m_objCamera;
	public float m_distance;
	private objMap map;

	public float m_objPercentage;
	public float m_objRadius;

	private GameObject m_fadeModel;

	public entityObjScale m_scale;

	private bool m_hideFadeModel;

	private bool m_isBBFade;

	private CacheThis m_this = new CacheThis();
	/// <summary>
	/// Compared against each frame's z offset; ChangeTransport and Reset set it to infinity so the
	/// next Update reapplies the offset.
	/// </summary>
	private float m_preZOffset = float.Epsilon;

	private Quaternion m_bbRotation = Quaternion.identity;
	private Quaternion m_rotation = Quaternion.identity;

	private bool m_isBB = true;


	public string m_vehicleDBId = dbVehicle.walkVehicleId;
	/// <summary>
	/// Camera pitch in degrees at and above which alpha is 0 and the H variants of the distance
	/// thresholds apply.
	/// </summary>
	[SerializeField]
	float		camMax	=	68.0f;



	// フェードアウトの時間
	private float m_fadeTime = 1.0f;

	// フェードアウト補完ように貯めておく時間（指定の時間経過後に完全にアルファを設定させる用）
	private float m_fadeTimer = 1.0f;

	/// <summary>
	/// 初期設定.
	/// </summary>
	public void Setup( objMap map )
	{
		m_this.Initialize(this.gameObject);
		this.map = map;
		this.m_objCamera = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.gameObject;
	}

	public void ChangeTransport( string vehicleDBId )
	{
		m_vehicleDBId = vehicleDBId;
		m_preZOffset = float.PositiveInfinity;
		SetParameter();
	}

	// リセット
	public void Reset() {
		m_preZOffset = float.PositiveInfinity;
	}

	private void SetParameter()
	{
		entityVehicle vehicle = SingletonMonoBehaviour<dbVehicle>.instance.Get(m_vehicleDBId);
		if(null == vehicle) {
			return;
		}
		// Transports other than HUMAN, HORSE and BOAT, or an unknown vehicle id, leave m_scale as
		// it was.
		switch(vehicle.transport) {
		case eTRANSPORT.HUMAN:
			{
				m_scale = SingletonMonoBehaviour<dbObjScale>.instance.Get("avatar_walk");
			}
			break;
		case eTRANSPORT.HORSE:
			{
				m_scale = SingletonMonoBehaviour<dbObjScale>.instance.Get("avatar_horse");
			}
			break;
		case eTRANSPORT.BOAT:
			{
				m_scale = SingletonMonoBehaviour<dbObjScale>.instance.Get("avatar_ship");
			}
			break;
		}
	}

	public void Update()
	{
		if(null == m_scale) {
			return;
		}
		
		bool preBB = m_isBB;

		m_distance = Vector3.Distance(this.m_objCamera.transform.position, this.transform.position);

		// 登録角度
		float anglePitch  = m_scale.anglePitch;

		// アングルによるサイズ補正値
		float angleDisMin = m_scale.angleDisMin;
		float angleDisMax = m_scale.angleDisMax;

		// 距離によるサイズ補正値
		float disMin = m_scale.disMin;
		float disMax = m_scale.disMax;

		float disCutin = m_scale.disCutin;
		float disCutoff = m_scale.disCutoff;

		float disMinH = m_scale.disMinH;
		float disMaxH = m_scale.disMaxH;
		float disCutoffH = m_scale.disCutoffH;

		float zoffsetMin = m_scale.zoffsetMin;
		float zoffsetMax = m_scale.zoffsetMax;

		// Clamps the growth limits so they never pass the cut-off distance.
		if(disMax>disCutoff)
		{
			disMax=disCutoff;
		}

		if(disMaxH>disCutoffH)
		{
			disMaxH=disCutoffH;
		}


		Transform transformMyUnit	=	m_this.transform ;
		Transform transformCamera	=	m_objCamera.transform;

		float cameraZpos = transformCamera.localPosition.z;
		float distanceTemp =  m_distance; 
		float cameraZposTemp =  cameraZpos; 
		float cameraLocalPitch = 0.0f;
		// With the default camMax of 68, forcing 90 here means FieldMission always takes the fully
		// top-down branch below.
		if( SingletonMonoBehaviour<Switcher>.instance.nowMode == Switcher.Mode.FieldMission ) {
			cameraLocalPitch = 90.0f ;
		} else {
			cameraLocalPitch = transformCamera.parent.localEulerAngles.x ;
		}
		float zoffset = zoffsetMax;

		float axis_px = 0.0f;
		Vector3 axisPitch_tmp = Vector3.zero;

		{
			// ビルボード値を求める

			// 自分からカメラへの方向
			// この場合自分＝姿勢を変えたいやつって意味です
			Vector3 dir_me_to_cam = transformCamera.position - transformMyUnit.position;
			dir_me_to_cam.Normalize();

			// 親の上方向
			// ローカル（アバターの子）だと大きさを求めらてないので親を採用
			Vector3 adirUp		=	transformMyUnit.parent.TransformDirection( Vector3.up );
			
			// 親姿勢に対するworldToLocalMatrix
			Matrix4x4 parent_to_local_mat	=	m_this.transform.parent.worldToLocalMatrix		;

			// カメラの上方向
			Vector3 dir_cam_to_up =	SingletonMonoBehaviour<objMng>.instance.m_dirCamToUp;
			dir_cam_to_up		  =	parent_to_local_mat.MultiplyVector( dir_cam_to_up ) ;
			dir_cam_to_up.y		  =	0.0f;
			dir_cam_to_up.Normalize();

			// カメラ前方と、逆カメラ上方向の角度
			// 値は0〜180の絶対値
			float radian = Mathf.Acos( Vector3.Dot( Vector3.forward, -dir_cam_to_up ) );
			float degree = radian*Mathf.Rad2Deg;

			// 向きをちゃんと出すために t を求める
			Vector3 crossy = Vector3.Normalize(Vector3.Cross(Vector3.forward, -dir_cam_to_up));
			// Acos alone gives 0-180 degrees; the sign of the cross product's y decides whether
			// the yaw turns the other way, giving a signed angle.
			if( crossy.y < float.Epsilon )	 { degree =-degree;}//	正:0-180、負0には行かず、-1-180に行く






			// 親上方向と、自分からカメラへの方向の角度
			float axis_a_to_me_to_cam_radian = Mathf.Acos( Vector3.Dot( adirUp, dir_me_to_cam) );
			float axis_a_to_me_to_cam_degree = axis_a_to_me_to_cam_radian * Mathf.Rad2Deg;

			// 向きをちゃんと出すために t を求める
			Vector3 an_axis = Vector3.Normalize(Vector3.Cross(adirUp, dir_me_to_cam));
			an_axis = parent_to_local_mat.MultiplyVector(an_axis);
			an_axis.Normalize();


			// 親方向基準軸ビルボード
			Vector3 axisPitch = SingletonMonoBehaviour<objMng>.instance.m_axisPitch	;
			axisPitch = parent_to_local_mat.MultiplyVector( axisPitch );
			axisPitch.Normalize();
			// Billboard rotation: tilt from the parent's up toward the camera, then the table
			// pitch, then the signed yaw about local up.
			m_bbRotation = Quaternion.AngleAxis(axis_a_to_me_to_cam_degree, an_axis) * Quaternion.AngleAxis (anglePitch, axisPitch) * Quaternion.AngleAxis(degree, Vector3.up);


			// カメラ軸基準ビルボード
			dir_me_to_cam = -Vector3.forward;
			adirUp	      = m_this.transform.parent.TransformDirection( Vector3.up );
			adirUp        = transformCamera.worldToLocalMatrix.MultiplyVector( adirUp );

			// カメラから見たy軸方向を求めて、それに対する自分の角度を求める
			Vector3 adirUpY = adirUp;
			adirUpY.x       = 0.0f;
			adirUpY.Normalize();

			// pitch軸向けのベクトルを求める
			Vector3 adirUpP = adirUp;
			adirUpP.y       = 0.0f;
			adirUpP.Normalize();

			axis_px             = Mathf.Acos( Vector3.Dot( dir_me_to_cam, adirUp  ) ) * Mathf.Rad2Deg;
			float axis_px_pitch = Mathf.Acos( Vector3.Dot( dir_me_to_cam, adirUpP ) ) * Mathf.Rad2Deg;
			float axis_px_yaw   = Mathf.Acos( Vector3.Dot( dir_me_to_cam, adirUpY ) ) * Mathf.Rad2Deg;
			// Acos of a dot product gives NaN when a normalized vector was zero-length or the dot
			// falls outside -1..1; such angles are treated as 0.
			if(float.IsNaN(axis_px))
			{
				axis_px=0.0f;
			}
			if(float.IsNaN(axis_px_pitch))
			{
				axis_px_pitch=0.0f;
			}
			if(float.IsNaN(axis_px_yaw))
			{
				axis_px_yaw=0.0f;
			}

			axisPitch_tmp = transformCamera.TransformDirection(Vector3.right);
			axisPitch_tmp = parent_to_local_mat.MultiplyVector(axisPitch_tmp);

		}

		float alpha = 1.0f;
		
		if		( cameraLocalPitch  < 0.0f )
		{
			//	ビルボードしない
			alpha		=	1.0f ;
		}
		else if	( cameraLocalPitch < camMax )
		{
			// Example with camMax 68: pitch 34 gives alpha 0.5, so zoffset sits midway between min
			// and max and cameraZposTemp is halfway from the camera's local z to the true
			// distance.
			alpha=1.0f-( cameraLocalPitch/camMax );
			zoffset=zoffsetMin+(zoffsetMax-zoffsetMin)*alpha;
			cameraZposTemp = cameraZpos+(distanceTemp-cameraZpos)*( 1.0f-alpha );

			// 視点がある場所ではアングルのスケール補正値を最低値と一致させておく
			{
				disMin=disMin  +(disMinH-disMin)*( 1.0f-alpha );
				disMax=disMax  +(disMaxH-disMax)*( 1.0f-alpha );
				disCutoff=disCutoff+(disCutoffH-disCutoff)*( 1.0f-alpha );
			}
		}
		else
		{
			alpha=0.0f;
			zoffset=zoffsetMin;
			cameraZposTemp=distanceTemp;

			disMin=disMinH;
			disMax=disMaxH;
			disCutoff=disCutoffH;
		}
		if(axis_px < 90.0f)
		{
			if( cameraZposTemp < angleDisMin )	{
				anglePitch=0.0f;
			} else if( cameraZposTemp < angleDisMax ) {
				// Pitch grows linearly across the band: with angleDisMin 100 and angleDisMax 200,
				// a value of 150 halves the table pitch.
				anglePitch*=( cameraZposTemp-angleDisMin)/(angleDisMax-angleDisMin);
			}

			// The tilt shrinks to nothing as the camera's view of the parent's up axis nears 90
			// degrees and as alpha nears 0.
			float t = anglePitch * (90.0f-axis_px)/90.0f * alpha;
			m_rotation = Quaternion.AngleAxis(t, axisPitch_tmp) * Quaternion.AngleAxis(map.rot.y, Vector3.up);
		} else {
			m_rotation = Quaternion.AngleAxis(map.rot.y, Vector3.up);
		}

		// Below disCutin only m_objPercentage is zeroed and the scale is kept; at or past
		// disCutoff the scale is also left unchanged.
		if		( cameraZposTemp < disCutin )	
		{
			m_objPercentage = 0.0f;
		}
		else if	( cameraZposTemp < disMin	)
		{
			transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
		}
		else if	( cameraZposTemp < disMax	)
		{
			// Example: disMin 10, disMax 20, distance 15 gives 1 + (2 - 1) * 0.5 = 1.5, so scale
			// rises linearly from 1 to disMax/disMin.
			float	cameraZposMed	=	1.0f + ( ( disMax / disMin ) - 1.0f) * ( cameraZposTemp - disMin ) / (disMax - disMin);
			transform.localScale = new Vector3( cameraZposMed, cameraZposMed, cameraZposMed );
		}
		else if( cameraZposTemp < disCutoff	)
		{
			float cameraZposMed = 1.0f + ( ( disMax / disMin ) - 1.0f ) ;
			transform.localScale = new Vector3(cameraZposMed,cameraZposMed,cameraZposMed);
		}

		{
			// Beyond 800 units the billboard rotation replaces the pitched map-yaw rotation.
			m_isBB = cameraZposTemp > 800f;
		}

		Quaternion quat = (m_isBB)? m_bbRotation : m_rotation;
		if(!MathUtil.IsNaN(quat)) {
			this.transform.localRotation = quat;
		}
		if (m_preZOffset != zoffset) {
			m_preZOffset = zoffset;
			GraphicsUtil.SetZOffset(gameObject, zoffset);
		}
		if(!m_hideFadeModel) {
			// Entering billboard mode fades out a clone posed as the model; leaving it fades out a
			// clone posed as the billboard.
			if(m_isBB != preBB) {
				if(m_isBB) {
					FadeOutModel();
				} else {
					FadeOutBBModel();
				}
			}
			UpdateFadeModel();
		}
	}

	/// <summary>
	/// Makes the clone once from avatar 0's body under the same parent, or none if that body is
	/// missing. Root renderers lose shadows and use queue 3000, the transparent range, so alpha can
	/// fade; direct children named like weapons are hidden.
	/// </summary>
	private void CreateFadeModel()
	{
		if(null != m_fadeModel) {
			return;
		}
		AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(0);
		GameObject go = avatar.GetBodyObject();
		if(null == go) {
			return;
		}
		m_fadeModel = UnityEngine.Object.Instantiate(go) as GameObject;
		m_fadeModel.name = "fadeModel";
		m_fadeModel.transform.parent = this.m_this.transform.parent;
		GraphicsUtil.ResetTransform(m_fadeModel.transform);
		Renderer[] renderers = m_fadeModel.GetComponents<Renderer>();
		foreach(Renderer renderer in renderers) {
			renderer.castShadows = false;
			foreach(Material material in renderer.materials) {
				material.renderQueue = 3000;
			}
		}
		GraphicsUtil.SetZOffset(m_fadeModel, 7.0f);
		for(int i=0; i<m_fadeModel.transform.childCount; ++i) {
			Transform child = m_fadeModel.transform.GetChild(i);
			if(null != child) {
				if(child.name.Contains("n_wep_") ||
					child.name.StartsWith("wep")) {
					child.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>BB解除&amp;モデル化&amp;フェードアウト</summary>
	private void FadeOutModel()
	{
		CreateFadeModel();
		if(null == m_fadeModel) {
			return;
		}
		m_isBBFade = false;
		m_fadeTimer = 0.0f;
	}

	/// <summary>モデル解除&amp;BB化&amp;フェードアウト</summary>
	private void FadeOutBBModel()
	{
		CreateFadeModel();
		if(null == m_fadeModel) {
			return;
		}
		m_isBBFade = true;
		m_fadeTimer = 0.0f;
	}

	private bool IsNan(Quaternion val)
	{
		return float.IsNaN(val.x) || float.IsNaN(val.y) || float.IsNaN(val.z) || float.IsNaN(val.w);
	}

	// フェード用モデルの姿勢とアルファを更新する
	private void UpdateFadeModel()
	{
		if(m_hideFadeModel) {
			return;
		}
		// Runs only while a fade is in progress; FadeOutModel and FadeOutBBModel start one by
		// zeroing the timer.
		if(m_fadeTimer >= m_fadeTime) {
			return;
		}

		if(null == m_fadeModel) {
			return;
		}
		m_fadeTimer += Time.deltaTime;
		// Example: with m_fadeTime 1 and 0.25 s elapsed, t is 0.25 and the clone's alpha 0.75; at
		// t 1 the clone is deactivated.
		float t = m_fadeTimer / m_fadeTime;
		if(t >= 1.0f) {
			t = 1.0f;
		}

		// Copies the unit's current pose, then swaps in the rotation of the mode being left.
		m_fadeModel.transform.localPosition = m_this.transform.localPosition;
		m_fadeModel.transform.localRotation = m_this.transform.localRotation;
		m_fadeModel.transform.localScale = m_this.transform.localScale;

		if(m_isBBFade) {
			if(!IsNan(m_bbRotation)) {
				m_fadeModel.transform.localRotation = m_bbRotation;
			}
		} else {
			if(!IsNan(m_rotation)) {
				m_fadeModel.transform.localRotation = m_rotation;
			}
		}
		m_fadeModel.SetActive(t < 1.0f);
		GraphicsUtil.SetObjectAlpha(m_fadeModel, 1.0f-t);
	}

	/// <summary>
	/// Hiding stops fades from starting or advancing; the timer is zeroed, so after showing again
	/// an existing clone replays a full fade.
	/// </summary>
	public void SetActiveFadeModel(bool active)
	{
		m_hideFadeModel = !active;
		m_fadeTimer = 0;
		if(null != m_fadeModel) {
			m_fadeModel.SetActive(active);
		}
	}

	/// <summary>
	/// Caches the objUnit component of the object given to Initialize.
	/// </summary>
	public class CacheThis : NCache.ObjCache
	{
		public objUnit unit { get; private set; }

		protected override void FindCache(GameObject go)
		{
			unit = go.GetComponent<objUnit>();
		}
	}

	public class CacheObjThis : NCache.ObjCache
	{
		public Renderer[] renderers { get; private set; }
		public Material[] materials { get; private set; }

		/// <summary>
		/// Collects every renderer in the hierarchy and all their material instances; materials
		/// stays unset when none are found.
		/// </summary>
		protected override void FindCache(GameObject go)
		{
			renderers = go.GetComponentsInChildren<Renderer>();
			if(null != renderers) {
				List<Material> list = new List<Material>();
				foreach(Renderer renderer in renderers) {
					list.AddRange(renderer.materials);
				}
				if(list.Count > 0) {
					materials = list.ToArray();
				}
			}
		}
	}
}
