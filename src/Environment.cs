/*
 * Runs the planet scene's environment: the camera-distance-driven fog, sky, cloud and sea level of
 * detail, plus the sea shader animation and the global display toggles. SetupPlanet must run
 * first; it caches the planet's child objects, makes a private copy of the sea material and sets
 * m_bValid, and Update does nothing until that flag is set. Each frame Update switches fog, space
 * background and cloud on and off using distance thresholds scaled by the planet's radius rate,
 * then pushes sea and sun animation values. It also applies any static display flag that other
 * code has changed since the last frame.
 */
using UnityEngine;

public class Environment : SingletonMonoBehaviour<Environment> {
	/// <summary>
	/// Caches the scene lookup; the Find call repeats on each access for as long as the cached
	/// reference is null.
	/// </summary>
	GameObject TerrainSystem {
		get {
			if( _TerrainSystem == null ) {
				_TerrainSystem = GameObject.Find("TerrainSystem");
			}
			return _TerrainSystem;
		}
	}
	
	GameObject SeaSphere {
		get {
			if( _SeaSphere == null ) {
				_SeaSphere = GameObject.Find("Planet/gotanda/sea");
			}
			return _SeaSphere;
		}
	}
	
	GameObject RootObj {
		get {
			if( _RootObj == null ) {
				_RootObj = GameObject.Find("RootObj");
			}
			return _RootObj;
		}
	}
	
	public GameObject sky {
		get { return m_bgSky; }
	}

	/// <summary>
	/// Set only at the end of a SetupPlanet that completes; any early return there leaves it false,
	/// and Update then skips all work.
	/// </summary>
	bool	m_bValid;

	//=----------------------------------=
	// Planet
	//=----------------------------------=
	[HideInInspector]	public Transform	m_planetGotanda;
	Transform	m_planet;
	
	//=----------------------------------=
	// MainCam
	//=----------------------------------=
	Transform	m_camJoint2;
	Transform	m_camEye;
	/// <summary>
	/// Distance of the main camera from the world origin; every threshold in Update compares
	/// against it, scaled by m_planetRadiusRate.
	/// </summary>
	float		m_camDis;
	
	/// <summary>
	/// Hysteresis state for the space background: it is cleared below 160 times the radius rate and
	/// set again only above 165.
	/// </summary>
	bool		m_bgSpace;
	
	Transform	m_bgOuter;
	GameObject	m_bgSunFlare;
	GameObject	m_bgMoon;
	GameObject	m_bgSky;
	Material	m_bgMaterial;
	
	GameObject	m_bgSphereCloud;
	
	bool		m_fogDisp;
	Color		m_fogColor;
	
	/// <summary>
	/// Four independent scroll offsets; UpdateSeaParameter advances them and wraps each into the
	/// range 0 to 1.
	/// </summary>
	Vector4		m_waveOffset = new Vector4(0, 0.1f, 0.2f, 0.3f);
	float		m_waveScale = 0.025f;
	
	float		m_seaTimer = 0.0f;
	public float m_tideTime = 10.0f;
	public float m_tideScale = 0.0005f;
	public float m_sphereCloudRotY = 1.0f;
	
	//=----------------------------------=
	// Sea
	//=----------------------------------=
	GameObject	m_seaLow;
	GameObject	m_seaMid;
	GameObject	m_seaHigh;
	Material	m_seaMaterial;
	float		m_depthScaleFar;
	float		m_depthScaleNear;
	Color		m_seaSideColorFar;
	Color		m_seaSideColorNear;
	Color		m_rimColorFar;
	Color		m_rimColorNear;
	float		m_rimPowerFar;
	float		m_rimPowerNear;
	
	/// <summary>
	/// 1 means the planet view is shown, 0 means it is hidden; Change only acts when the requested
	/// value differs from this one.
	/// </summary>
	int			m_floor = 0;
	/// <summary>
	/// Current sea level of detail; -1 forces the next ChangeSea call to apply, because any real
	/// level then differs from it.
	/// </summary>
	int			m_lod = 0;
	
	EnvironmentData m_planetEnvData;
	float		m_planetRadiusRate;
	
	public float m_waveScrollSpeed = 0.5f;
	
	/// <summary>
	/// Global toggles that any code may flip; Update compares each one with its private copy below
	/// and applies only the flags that changed.
	/// </summary>
	public static bool DispSphereCloud = true;
	public static bool UseSSAO 		= false;
	public static bool UseObjShadow = false;
	public static bool DispTerrain  = true;
	public static bool DispBGSky 	= true;
	public static bool DispSeaSphere= true;
	public static bool DispObject  	= true;
	public static bool DispMonster  = true;
	public static bool DispText  	= true;
	public static bool DispMonsterShadow = true;
	
	public static bool MonsterAnim  = true;
	public static bool UseShadowLight = true;
	public static int ShadowResolution = 0;
	public static bool UseSkyBox = true;
	
	/// <summary>
	/// Last applied copies of the static toggles. They start equal to the static defaults, so
	/// nothing is applied until a static value changes.
	/// </summary>
	bool DispTerrainSub 		= true;
	bool DispSeaSphereSub		= true;
	bool DispObjectSub  		= true;
	bool DispObjectMonster  	= true;
	bool DispTextSub  			= true;
	bool DispMonsterShadowSub	= true;
	
	bool MonsterAnimSub    		= true;
	bool UseShadowLightSub		= true;
	int ShadowResolutionSub		= 0;
	bool UseSkyBoxSub			= true;
	
	GameObject	_TerrainSystem;
	GameObject	_SeaSphere;
	GameObject	_RootObj;
	
	public bool IsValid() {
		return m_bValid;
	}
	
	/// <summary>
	/// Binds the environment to a planet entity. It stops early if the camera, Outer, sunFlare,
	/// Moon or bgSky object is missing, which leaves the component invalid. The sea material steps
	/// must precede Change(1) and SetupSeaParameter, because both use the material copy and the sea
	/// meshes.
	/// </summary>
	public void SetupPlanet( entityPlanet entity ) {
		//=================================
		// MainCam
		//=================================	
		GameObject cam = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.gameObject;
		if( cam != null ) {
			m_camEye = cam.transform;
		} else {
			return;
		}
		if( m_camEye != null ) {
			m_camDis = Vector3.Magnitude( m_camEye.transform.position );
		}
		
		//=================================
		// Planet
		//=================================
		if( m_planetGotanda == null ) {
			m_planetGotanda = GameObject.Find( "/Planet/gotanda" ).transform;
		}

		// Only the id "gotanda" assigns m_planet here.
		switch (entity.id) {
		case "gotanda":
			m_planetGotanda.gameObject.SetActive(true);
			m_planet = m_planetGotanda;
			break;
		}
		
		//=================================
		// Space
		//=================================
		m_bgSpace = true;
		Transform outer = m_planet.FindChild( "Outer" );
		if( outer != null ) {
			m_bgOuter 		= outer.transform;
		} else {
			return;
		}
		
		if( m_bgOuter != null ) {
			Transform flare = m_bgOuter.FindChild( "sunFlare" );
			if( flare != null ) {
				m_bgSunFlare 	= flare.gameObject;
				if( Camera.main != null ) {
					m_bgSunFlare.transform.localPosition = Camera.main.transform.position;
				}
			} else {
				return;
			}
		}
		
		Transform moon = m_planet.FindChild( "Moon" );
		if( moon != null ) {
			m_bgMoon 		= moon.gameObject;
		} else {
			return;
		}
		
		GameObject sky = GameObject.Find( "bgSky" );
		if( sky != null ) {
			m_bgSky		= sky;
			m_bgMaterial= m_bgSky.renderer.material;
		} else {
			return;
		}
		
		Transform sphCloud = m_planet.FindChild( "SphereCloud" );
		if( sphCloud != null ) {
			m_bgSphereCloud 	= sphCloud.gameObject;
		}

		//=================================
		// Fog
		//=================================
		m_fogDisp 	= false;
		m_fogColor 	= RenderSettings.fogColor;
		
		//=================================
		// Sea
		//=================================
		Material seaMaterial = Resources.Load("Materials/sph_sea") as Material;
		if( seaMaterial != null ) {
			// A copy of the loaded material is used, so the per-frame SetFloat calls change this
			// instance and leave the asset untouched.
			m_seaMaterial = Instantiate(seaMaterial) as Material;
		}
		
		GameObject g_sea = m_planet.FindChild("sea").gameObject;
		if( g_sea != null ) {
			Transform seaChild = g_sea.transform.FindChild("sea_low");
			if( seaChild != null ) {
				m_seaLow = seaChild.gameObject;
			}

			seaChild = g_sea.transform.FindChild("sea_mid");
			if( seaChild != null ) {
				m_seaMid = seaChild.gameObject;
			}
			
			seaChild = g_sea.transform.FindChild("sea_high");
			if( seaChild != null ) {
				m_seaHigh = seaChild.gameObject;
			}
			
			// All three sea meshes share the one material copy, so each property set later reaches
			// whichever mesh is currently enabled.
			GameObject objLow = m_seaLow;
			Material  mat = m_seaMaterial;
			if( objLow != null && objLow.renderer ) {
				objLow.renderer.sharedMaterial = mat;
			}
			
			GameObject objHigh= m_seaHigh;
			Material  matHigh = m_seaMaterial;
			if( objHigh != null && objHigh.renderer ) {
				objHigh.renderer.sharedMaterial = matHigh;
			}
			
			GameObject objMid= m_seaMid;
			Material  matMid = m_seaMaterial;
			if( objMid != null && objMid.renderer ) {
				objMid.renderer.sharedMaterial = matMid;
			}
		}
		
		SwitchSeaShaderMode(false);
		
		//=================================
		// Variable
		//=================================
		m_floor = 0;
		m_lod 	= -1;
		Change( 1 );
		
		//=================================
		// Radius
		//=================================
		float ratio = entity.radius_rate; 
		m_planet.localScale = new Vector3( ratio, ratio, ratio );
		m_planetEnvData = m_planet.GetComponent<EnvironmentData>();
		m_planetRadiusRate = entity.radius_rate;
		
		SetupSeaParameter();
		
		m_bValid = true;
	}
	
	/// <summary>
	/// Picks the visible sea mesh and wave scale from the level: 0 to 2 show the low mesh (scale 2,
	/// 4 and 4), 3 shows the mid mesh (8) and 4 shows the high mesh (16). A level outside 0 to 4 is
	/// stored, but renderers and wave scale stay as they were.
	/// </summary>
	public void ChangeSea( int lod ) {
		if( m_lod != lod ) {
			
			m_lod = lod;
			
			switch( lod ) {
			case 	0:
				m_seaLow.renderer.enabled 	= true;
				m_seaMid.renderer.enabled 	= false;
				m_seaHigh.renderer.enabled 	= false;
				m_waveScale = 2.0f;
				break;
			case 	1:
				m_seaLow.renderer.enabled 	= true;
				m_seaMid.renderer.enabled 	= false;
				m_seaHigh.renderer.enabled 	= false;
				m_waveScale = 4.0f;
				break;
			case	2:
				m_seaLow.renderer.enabled 	= true;
				m_seaMid.renderer.enabled 	= false;
				m_seaHigh.renderer.enabled 	= false;
				m_waveScale = 4.0f;
				break;
			case 	3:
				m_seaLow.renderer.enabled 	= false;
				m_seaMid.renderer.enabled 	= true;
				m_seaHigh.renderer.enabled 	= false;
				m_waveScale = 8.0f;
				break;
			case	4:
				m_seaLow.renderer.enabled 	= false;
				m_seaMid.renderer.enabled 	= false;
				m_seaHigh.renderer.enabled 	= true;
				m_waveScale = 16.0f;
				break;
			}
		}
	}
	
	/// <summary>
	/// Floor 1 shows the sun flare, moon and sea meshes, restores the fog state and colour saved by
	/// Update, and picks a sea level from the camera map scale. Floor 0 hides them, turns fog off
	/// and resets m_lod so that a later switch back reapplies the sea level.
	/// </summary>
	public void Change( int floor ) {
		
		if( m_floor != floor ) {
			m_floor = floor;
			
			switch( floor ) {
			case 1:
				m_bgSunFlare.SetActive(true);
				m_bgMoon.SetActive(true);
				m_seaLow.SetActive(true);
				m_seaMid.SetActive(true);
				m_seaHigh.SetActive(true);
				RenderSettings.fog = m_fogDisp;
				RenderSettings.fogColor = m_fogColor;
				// The level is 4 minus the map scale index, so index 0 gives level 4, the high sea
				// mesh, and index 4 gives level 0.
				ChangeSea( 4-SingletonMonoBehaviour<earthUI>.instance.GetCameraDorryMapScaleIndex() );				
				break;
			case 0:
				m_bgSunFlare.SetActive(false);
				m_bgMoon.SetActive(false);
				RenderSettings.fog = false;
				RenderSettings.fogColor = new Color(0.0f,0.0f,0.0f,1.0f);
				m_lod = -1;
				m_seaLow.SetActive(false);
				m_seaMid.SetActive(false);
				m_seaHigh.SetActive(false);
				break;
			}
		}
	}
	
	public void Update() {
		
		if( !m_bValid ) {
			return ;
		}
		
		Camera cam = Camera.main;
		if( cam == null ) {
			return ;
		}
		
		m_camDis = Vector3.Magnitude( m_camEye.position );
		
		float distanceRate = SingletonMonoBehaviour<Scene>.instance.GetCameraDistanceRatio();
		
		float fogHeight = m_planetEnvData.FogHeight + m_planetEnvData.FogInRange;
		
		int floor = m_floor;
		switch( floor ) {
		case 1:
			//----------------------------------
			// ディスプレイ
			//----------------------------------
			if( m_fogDisp ) {
				// Fog turns on below 100 times the radius rate plus fogHeight and off above 103
				// times it plus fogHeight. For example, with rate 1 and fogHeight 5 it turns on
				// under 105 and off over 108; between those values the state does not change.
				if( m_camDis > 103f*m_planetRadiusRate + fogHeight ) {
					m_fogDisp = false;
					RenderSettings.fog = m_fogDisp;
				}
			} else {
				if( m_camDis < 100f*m_planetRadiusRate + fogHeight ) {
					m_fogDisp = true;
					RenderSettings.fog = m_fogDisp;
				}
			}
			
			//----------------------------------
			// グローバルフォグを指定
			//----------------------------------
			if( m_fogDisp ) {
				float fStart = m_planetEnvData.LinearFogStart;
				float fEnd = m_planetEnvData.LinearFogEnd;
				float fStart2= (fStart+cam.farClipPlane)*0.5f;
				float fEnd2	 = cam.farClipPlane;
				
				// camDis is the height above a surface of 100 times the radius rate. rate falls
				// from 1 at FogHeight to 0 at FogHeight plus FogInRange. With FogHeight 2,
				// FogInRange 4 and height 4, (4-2)/4 is 0.5, so rate is 0.5. The start lerp then
				// reaches fStart, since its factor of 2 clamps to 1, and the end distance sits
				// halfway between the far clip plane and fEnd.
				float camDis = m_camDis - 100.0f*m_planetRadiusRate;
				float rate = ( camDis-m_planetEnvData.FogHeight) / m_planetEnvData.FogInRange;
				rate = Mathf.Clamp01( 1.0f - rate );
				// The time colour is darkened by up to 75 percent as GetTimeParam rises; a value
				// of 1 leaves a quarter of its brightness.
				Color col = SingletonMonoBehaviour<Scene>.instance.GetCurrentTimeColor()*(1f-SingletonMonoBehaviour<Scene>.instance.GetTimeParam()*0.75f);
				RenderSettings.fogColor 	   = m_planetEnvData.FogColor*col;
				RenderSettings.fogDensity      = m_planetEnvData.FogDensity;
				RenderSettings.fogStartDistance= Mathf.Lerp( fStart2, fStart, rate*2.0f );
				RenderSettings.fogEndDistance  = Mathf.Lerp( fEnd2, fEnd, rate );
			}
		
			//----------------------------------
			// BGスペースの設定
			//----------------------------------
			if( m_bgSpace ) {
				if( m_camDis < 160f*m_planetRadiusRate) {
					m_bgSpace = false;
				}
			} else {
				if( m_camDis > 165f*m_planetRadiusRate) {
					m_bgSpace = true;
				}
			}
			
			// Below 130 times the radius rate, SSAO follows UseSSAO and the sphere cloud is
			// hidden. Above 135 times it, SSAO is off and the cloud follows DispSphereCloud and
			// rotates. Between 130 and 135 neither is touched.
			if( m_camDis < 130f*m_planetRadiusRate ) {
				GraphicsUtil.SetSSAOActive( UseSSAO );
				m_bgSphereCloud.SetActive( false );
			} else {
				if( m_camDis > 135f*m_planetRadiusRate ) {
					GraphicsUtil.SetSSAOActive( false );
					m_bgSphereCloud.SetActive( DispSphereCloud );
					if( m_bgSphereCloud.activeSelf ) {
						m_bgSphereCloud.transform.Rotate( -m_sphereCloudRotY*Time.deltaTime, 0, 0 );
					}
				}
			}
			
			//------------------------------
			// 空のBG
			//------------------------------
			float maxA 		= 0.3f;
			float minA 		= 0.1f;
			float fNightRate= SingletonMonoBehaviour<Scene>.instance.GetTimeParam();
			
			// Sky alpha is 1 at a distance ratio of 0.1 and falls linearly to 0 at 0.3, then is
			// scaled by 1 minus the square of the night value. For example, ratio 0.2 gives 0.5,
			// and night 0.5 turns that into 0.375.
			if( distanceRate < maxA ) {
				
				float setAlpha = 1.0f-(distanceRate-minA)/(maxA-minA);
				setAlpha *= 1.0f - fNightRate * fNightRate;
				
				m_bgSky.renderer.material.SetFloat( "_Alpha", setAlpha );
				// Near-zero alpha deactivates the sky instead of drawing it transparent; DispBGSky
				// can still hide it when it would be visible.
				m_bgSky.SetActive( setAlpha >= 0.001f );
				if( m_bgSky.activeSelf && !DispBGSky ) {
					m_bgSky.SetActive( false );
				}
			} else {
				m_bgSky.SetActive( false );
			}
			
			//====================================
			// SeaのLOD切り替え
			//====================================
			ChangeSea( 4-SingletonMonoBehaviour<earthUI>.instance.GetCameraDorryMapScaleIndex() );
			break;
		}
		
		// Sea and sun animation run on every valid frame, whichever floor is active.
		UpdateSeaParameter();
		UpdateSun();
		
		//----------------------------------
		// 地形システム
		//----------------------------------
		if( DispTerrainSub != DispTerrain ) {
			DispTerrainSub = DispTerrain;
			TerrainSystem.SetActive( DispTerrain );
		}

		//----------------------------------
		// 海球
		//----------------------------------
		if( DispSeaSphereSub != DispSeaSphere ) {
			DispSeaSphereSub = DispSeaSphere;
			SeaSphere.SetActive( DispSeaSphere );
		}

		//----------------------------------
		// オブジェクト全般
		//----------------------------------
		if( DispObjectSub != DispObject ) {
			DispObjectSub = DispObject;
			RootObj.SetActive( DispObject );
		}
		
		//----------------------------------
		// モンスターのシャドウ
		//----------------------------------
		if( DispMonsterShadowSub != DispMonsterShadow ) {
			DispMonsterShadowSub = DispMonsterShadow;
			
			// Scans every GameObject in the scene, and only on the frame the flag changes;
			// matching is by name substring.
			Object[] Objs = 
				FindObjectsOfType(typeof(GameObject));
			foreach (GameObject sceneObject in Objs)
			{
				if( sceneObject.name.Contains( "mesh_mon" ) ) {
					SkinnedMeshRenderer r = sceneObject.GetComponent<SkinnedMeshRenderer>();
					if( r ) {
						r.castShadows 	= DispMonsterShadow;
						r.receiveShadows= DispMonsterShadow;
					}
				}
			}
		}

		//----------------------------------
		// モンスターのアニメ
		//----------------------------------
		if( MonsterAnimSub != MonsterAnim ) {
			MonsterAnimSub = MonsterAnim;

			Object[] Objs = 
				FindObjectsOfType(typeof(GameObject));
			foreach (GameObject sceneObject in Objs)
			{
				if( sceneObject.name.Contains( "disp0" ) ) {
					Animator r = sceneObject.GetComponentInChildren<Animator>();
					if( r ) {
						r.enabled = MonsterAnim;
					}
				}
			}
		}
		
		//----------------------------------
		// 影用ライトの切り替え  camLight
		//----------------------------------
		if( UseShadowLightSub != UseShadowLight ) {
			UseShadowLightSub = UseShadowLight;
			
			GameObject camLight	= GameObject.Find("camLight");
			if( camLight ) {
				Light ls = camLight.GetComponent<Light>();
				if( ls ) {
					if( UseShadowLight ) {
						ls.shadows = LightShadows.Hard;
					} else {
						ls.shadows = LightShadows.None;
					}
				}
			}
		}
		
		//------------------------------------------------------------
		// シャドウの解像度を変更
		//------------------------------------------------------------
		if( ShadowResolutionSub != ShadowResolution ) {
			ShadowResolutionSub = ShadowResolution;
			
			// The value is used as a quality level index and switches the whole quality setting,
			// not only the shadow resolution.
			QualitySettings.SetQualityLevel( ShadowResolution, true );
		}

		//===============================
		// オブジェクトの表示/非表示
		//===============================
		if( DispObjectMonster != DispMonster ) {
			DispObjectMonster = DispMonster;
			
			Object[] Objs = 
				FindObjectsOfType(typeof(GameObject));
			foreach (GameObject sceneObject in Objs)
			{
				// The substring "mon" also matches the "mesh_mon" objects used for shadows, so
				// those are shown or hidden with the rest.
				if( sceneObject.name.Contains( "mon" ) || sceneObject.name.Contains( "enemy" ) ) {
					sceneObject.SetActive( DispMonster );
				}
			}
		}

		//===============================
		// テキストの表示/非表示
		//===============================
		if( DispTextSub != DispText ) {
			DispTextSub = DispText;
			
			Object[] Objs = 
				FindObjectsOfType(typeof(UILabel));
			foreach (UILabel label in Objs)
			{
				label.gameObject.SetActive( DispText );
			}
		}

		//===============================
		// スカイボックスを使うかどうか
		//===============================
		if( UseSkyBoxSub != UseSkyBox ) {
			UseSkyBoxSub = UseSkyBox;
			
			GameObject skyBoxCam = GameObject.Find("SkyBoxCam");
			if( skyBoxCam ) {
				Camera cam0 = skyBoxCam.GetComponent<Camera>();
				Skybox skb  = skyBoxCam.GetComponent<Skybox>();
				
				if( cam0 && skb ) {
					if( UseSkyBox ) {
						cam0.clearFlags 	= CameraClearFlags.Skybox;
						skb.enabled			= true;
					} else {
						cam0.clearFlags 	= CameraClearFlags.SolidColor;
						skb.enabled			= false;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Reads the near and far endpoints once from the material copy; UpdateSeaParameter blends
	/// between them every frame. It returns without reading if no material was loaded.
	/// </summary>
	private void SetupSeaParameter() {

		if( m_seaMaterial == null ) {
			return ;
		}
		
		m_depthScaleFar  	= m_seaMaterial.GetFloat( "_DepthScaleFar" );
		m_depthScaleNear 	= m_seaMaterial.GetFloat( "_DepthScaleNear" );
		m_seaSideColorFar	= m_seaMaterial.GetColor( "_SideColFar" );
		m_seaSideColorNear	= m_seaMaterial.GetColor( "_SideColNear" );
		m_rimColorFar		= m_seaMaterial.GetColor( "_RimColorFar" );
		m_rimColorNear  	= m_seaMaterial.GetColor( "_RimColorNear" );
		m_rimPowerFar   	= m_seaMaterial.GetFloat( "_RimPowerFar" );
		m_rimPowerNear  	= m_seaMaterial.GetFloat( "_RimPowerNear" );
	}
	
	/// <summary>
	/// true enables the simple variant and clears both UV scale keywords; false enables single UV
	/// scale and clears the simple one but leaves the multi keyword as it is.
	/// </summary>
	public void SetSimpleSeaShader( bool flag ) {
		if( m_seaMaterial == null ) {
			return ;
		}
		
		if( flag==true ) {
			m_seaMaterial.EnableKeyword("_USE_SIMPLE_");
			m_seaMaterial.DisableKeyword("_SINGLE_UVSCALE_");
			m_seaMaterial.DisableKeyword("_MULTI_UVSCALE_");
		} else {
			m_seaMaterial.EnableKeyword("_SINGLE_UVSCALE_");
			m_seaMaterial.DisableKeyword("_USE_SIMPLE_");
		}
	}
	
	private void UpdateSun() {
		if( m_bgOuter == null ) {
			return ;
		}
		
		// Both rotations are per-frame increments, so the sun turns continuously. The X term is 30
		// times the sine of a per-frame angle, which stays small at normal frame times.
		float rot   = Time.deltaTime*SingletonMonoBehaviour<Scene>.instance.m_sunRotSpeed;
		
		float xRotY = Mathf.Sin( Time.deltaTime*SingletonMonoBehaviour<Scene>.instance.m_sunXRotSpeed*0.1f);
		xRotY *= 30f;
		
		m_bgOuter.transform.Rotate( xRotY, rot, 0 );
	}
	
	/// <summary>
	/// Zoom is the camera dolly divided by 0.55 and clamped to 0 to 1, so a dolly of 0.275 gives
	/// 0.5, an even blend of the near and far sea values. Zoom 0 uses only the near values.
	/// </summary>
	private void UpdateSeaParameter() {
		
		float zoomMax = 0.55f;
		float zoom = SingletonMonoBehaviour<earthUI>.instance.nowCameraDolly01;
		zoom = Mathf.Clamp( zoom/zoomMax, 0.0f, 1.0f );
		
		float zoom2 = 1.0f-zoom;
		
		Vector4 vWaveSpeed = new Vector4( +3.93f, 0.026f, -1.035f, 0.102f );
		
		float depthScale, alphaOffset, rimPower, rimMax;
		Color seaSideColor, rimColor;
		
		depthScale	 = Mathf.Lerp( m_depthScaleNear, m_depthScaleFar, zoom );
		seaSideColor = m_seaSideColorNear*zoom2+m_seaSideColorFar*zoom;
		rimColor	 = m_rimColorNear*zoom2+m_rimColorFar*zoom;
		rimPower     = m_rimPowerNear*zoom2+m_rimPowerFar*zoom;
		rimMax		 = 1.0f;
		alphaOffset	 = 0.0f;
		
		float minThresHold = 0.025f;
		float maxThresHold = 0.1f;
		// Alpha offset ramps from 0 at a zoom of 0.025 to 1 at a zoom of 0.1.
		alphaOffset = Mathf.Clamp( (zoom-minThresHold)/(maxThresHold-minThresHold), 0, 1 );
		
		m_waveOffset += vWaveSpeed * Time.deltaTime * m_waveScrollSpeed * 0.01f;
		m_waveOffset.x = Mathf.Repeat( m_waveOffset.x, 1.0f );
		m_waveOffset.y = Mathf.Repeat( m_waveOffset.y, 1.0f );
		m_waveOffset.z = Mathf.Repeat( m_waveOffset.z, 1.0f );
		m_waveOffset.w = Mathf.Repeat( m_waveOffset.w, 1.0f );
		
		m_seaMaterial.SetVector( "_WaveOffset", m_waveOffset );
		m_seaMaterial.SetFloat( "_DepthScale", depthScale );
		m_seaMaterial.SetColor( "_SeaSideColor", seaSideColor );
		m_seaMaterial.SetColor( "_RimColor", rimColor );
		m_seaMaterial.SetFloat( "_RimPower", rimPower );
		m_seaMaterial.SetFloat( "_RimMax", rimMax );
		m_seaMaterial.SetFloat( "_AlphaOffset", alphaOffset );
		
		// The timer wraps by subtracting one tide period, which keeps the leftover time. The tide
		// factor swings by at most m_tideScale around 1, for example up to 1.0005 with the
		// defaults at zoom 0, and it fades to none at full zoom.
		m_seaTimer += Time.deltaTime;
		if( m_seaTimer >= m_tideTime ) {
			m_seaTimer -= m_tideTime;
		}
		
		float tTide = m_seaTimer/m_tideTime;
		float tScale = 1.0f+Mathf.Sin(tTide*Mathf.PI*2.0f)*m_tideScale*zoom2;
		m_seaMaterial.SetFloat( "_TideScale", tScale );
	}
	
	/// <summary>
	/// Returns world up when there is no sun flare, so callers always receive a direction.
	/// </summary>
	public Vector3 GetSunPosition() {
		if( m_bgSunFlare == null ) {
			return Vector3.up;
		}
		return m_bgSunFlare.transform.position;
	}
	
	public float GetCurrentWaveScale() {
		return m_waveScale;
	}
	
	public void SetWaveScale( float src, float dst, float ratio ) {
		if( m_seaMaterial == null ) {
			return ;
		}
		
		m_seaMaterial.SetFloat( "_WaveScale", src );
		m_seaMaterial.SetFloat( "_WaveScale2", dst );
		m_seaMaterial.SetFloat( "_WaveScaleRatio", ratio );
	}
	
	/// <summary>
	/// Enables exactly one of the two UV scale keywords.
	/// </summary>
	public void SwitchSeaShaderMode( bool isMultiScale ) {
		if( isMultiScale ) {
			m_seaMaterial.DisableKeyword( "_SINGLE_UVSCALE_" );
			m_seaMaterial.EnableKeyword( "_MULTI_UVSCALE_" );
		} else {
			m_seaMaterial.DisableKeyword( "_MULTI_UVSCALE_" );
			m_seaMaterial.EnableKeyword( "_SINGLE_UVSCALE_" );
		}
	}
	
	public void SetBgColor( Color top, Color mid, Color btm ) {
		if( m_bgMaterial == null ) {
			return ;
		}
		
		m_bgMaterial.SetColor( "_TopColor", top );
		m_bgMaterial.SetColor( "_MidColor", mid );
		m_bgMaterial.SetColor( "_BtmColor", btm );
	}
	
	/// <summary>
	/// Maps the angle between xyz and the sun, both flattened onto the XZ plane, to a 0 to 24 hour
	/// value. Facing the sun gives t of 0 and hour 12. Facing directly away makes the cross product
	/// zero, so its y is below epsilon, t becomes -180 and the hour is 0. An xyz with no XZ
	/// component, or a missing sun flare, returns 0.
	/// </summary>
	public float GetHour( Vector3 xyz ) {
		if( m_bgSunFlare == null ) {
			return 0.0f;
		}
		Vector3 sun = m_bgSunFlare.transform.position;
		sun.y = 0;
		sun.Normalize();
			
		Vector3 forward = xyz;
		forward.y = 0;
		if( -float.Epsilon<=forward.x && forward.x<=float.Epsilon &&
			-float.Epsilon<=forward.z && forward.z<=float.Epsilon ) {
			return 0.0f;
		}
		
		forward.Normalize();
		
		// 回転角
		float t = Mathf.Acos(Vector3.Dot(forward, sun))*Mathf.Rad2Deg;
		
		// 回転方向（反時計回り）
		if ( Vector3.Normalize(Vector3.Cross(forward, sun)).y < float.Epsilon ) {
			t = -t;
		}
		
		return 24.0f * (180.0f + t) / 360.0f;
	}
	
	/// <summary>
	/// Returns exactly the hour value from GetHour.
	/// </summary>
	public float GetLightAndShade( Vector3 xyz ) {
		return GetHour(xyz);
	}
	
	//=============================================
	// Resetable
	//============================================= 
	
	public class ResetableUtil : Resetable
	{
		//通常
		public override void OnStartScene_Impl()
		{
			Environment.DispSphereCloud = true;
			Environment.UseSSAO = false;
			Environment.UseObjShadow = false;
			Environment.DispBGSky = true;
			Environment.DispSeaSphere = true;
			Environment.DispObject = true;
			Environment.DispMonster = true;
			Environment.DispText = true;
			Environment.DispMonsterShadow = true;
			
			Environment.MonsterAnim = true;
			Environment.UseShadowLight = true;
			Environment.ShadowResolution = 0;
			Environment.UseSkyBox = true;
		}
		
		//通常
		public override void OnEndScene_Impl()
		{
			Environment.DispSphereCloud = true;
			Environment.UseSSAO = false;
			Environment.UseObjShadow = false;
			Environment.DispBGSky = true;
			Environment.DispSeaSphere = true;
			Environment.DispObject = true;
			Environment.DispMonster = true;
			Environment.DispText = true;
			Environment.DispMonsterShadow = true;
			
			Environment.MonsterAnim = true;
			Environment.UseShadowLight = true;
			Environment.ShadowResolution = 0;
			Environment.UseSkyBox = true;
		}
	}
}
