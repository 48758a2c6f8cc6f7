/*
 * Static helpers for a globe-based game, grouped around a few shared pieces of state. A game clock
 * is anchored once to a server timestamp, advanced from local elapsed time at most once per frame,
 * and read back as a DateTime or as seconds. Points are converted between Cartesian positions and
 * an NWH triple (two angles in degrees plus height above the planet radius), and the continent,
 * camera and facing helpers build on those conversions. The remaining helpers cover animator
 * control, item classification, level-scaled values, a multi-step camera move coroutine, Android
 * storage checks and one-shot analytics events. Several conversions keep a single-entry cache of
 * their last input and result in static fields.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;

/// <summary>
/// 汎用ユーティリティクラス
/// </summary>
public static class EarthUtil
{
	/// <summary>影追跡モデル</summary>
	public const string ShadowModelAssetID = "shadow00";

	/// <summary> 攻撃ボタンを押したときに発行するスキルID </summary>
	public const string defaultAttackSkillID			= "ac001";	// 攻撃
	public const string noneActionSkillID				= "ac900";	// 行動なし

	/// <summary> 死亡エフェクト </summary>
	public const string deadEffectName					= "ef_dead01";
	/// <summary> 魔法エフェクト </summary>
	public const string magicEffectName					= "ef_magic01";
	/// <summary> 開身エフェクト </summary>
	public const string kaishinEffectName				= "ef_hit_kaishin";
	/// <summary> 蹴魂エフェクト </summary>
	public const string tuukonEffectName				= "ef_hit_tuukon";
	/// <summary>料理エフェクト</summary>
	public const string cookingEffectId					= "ef_food01";
	/// <summary> 混乱AI </summary>
	public const string confusionAI						= "BAI_Confusion";
	/// <summary> クリティカル魔法エフェクト </summary>
	public const string criticalMagicEffectName			= "ef_magic02";

	/// <summary>
	/// Written only by UpdateTime; NowDateTime and NowUnixTime return these stored values without
	/// recomputing.
	/// </summary>
	private static System.DateTime nowDT;
	private static long nowUT;
	/// <summary>
	/// Single-entry caches: each conversion keeps its last input and output so a repeated call with
	/// the same argument skips the arithmetic.
	/// </summary>
	private static System.DateTime lastToUnixTimeDateTime;
	private static long lastToUnixTime;
	private static System.DateTime lastFromUnixTime;
	private static long lastFromUnixTimeUnixTime;
	/// <summary> 1970/01/01(UTC) </summary>
	public static readonly System.DateTime UnixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

	/// <summary>
	/// 指定された名前の子を再帰的に検索
	/// </summary>
	public static Transform FindChild( Transform trans, string name )
	{
		// Direct-child lookup comes first; only when it fails does the search go depth-first into
		// each child in index order, so a shallower match wins over a deeper one. Returns null
		// when no descendant matches.
		Transform find = trans.FindChild( name );

		if( find == null ){
			for( int i = 0; i < trans.childCount; i++ ){
				find = FindChild( trans.GetChild(i), name );

				if( find != null ){
					break;
				}
			}
		}
		return find;
	}

	// 時間
	private static System.DateTime	beginServerDT	= System.DateTime.Now;	// 起動時刻
	/// <summary>
	/// Current time is derived as beginServerDT plus the local time elapsed since beginLocalDT, so
	/// the two must be set together.
	/// </summary>
	private static System.DateTime	beginLocalDT	= System.DateTime.Now;	// 起動時刻
	/// <summary>
	/// Zero means the clock is frozen and UpdateTime does nothing; otherwise it holds the last
	/// frame number whose update ran.
	/// </summary>
	private static int				updateFrame		= 0;	// 更新フレーム

	/// <summary>
	///  時間を止める
	/// </summary>
	public static void StopTime()
	{
		// With updateFrame at 0, UpdateTime's guard fails, so NowDateTime and NowUnixTime keep
		// returning their last values.
		updateFrame		= 0;
	}

	/// <summary>
	/// 基準時刻を設定
	/// </summary>
	public static void SetupTime(long serverUT)
	{
		// A non-positive serverUT leaves the clock untouched. Otherwise the anchor is taken one
		// second before serverUT.
		if (serverUT > 0) {
			serverUT--;
			beginServerDT		= EarthUtil.FromUnixTime(serverUT);
			beginLocalDT		= System.DateTime.Now;
			// Setting updateFrame to 1 re-enables updating; the immediate UpdateTime call fills
			// nowDT only when Time.frameCount is already past 1.
			updateFrame			= 1;
			UpdateTime();
		}
	}

	/// <summary>
	///  時間更新
	/// </summary>
	public static void UpdateTime()
	{
		// Runs at most once per frame. Storing Time.frameCount makes a second call in the same
		// frame fail the "greater than" test.
		if( updateFrame > 0 && Time.frameCount > updateFrame ){
			updateFrame	= Time.frameCount;
			nowDT		= beginServerDT + ( System.DateTime.Now - beginLocalDT );
			nowUT		= EarthUtil.ToUnixTime( nowDT );
		}
	}

	/// <summary>
	///  現在時刻（DateTime）
	/// </summary>
	public static System.DateTime NowDateTime()
	{
		return nowDT;
	}

	/// <summary>
	///  現在時刻（UnixTime）
	/// </summary>
	public static long NowUnixTime()
	{
		return nowUT;
	}

	/// <summary>
	///  DateTime時間→Unix時間
	/// </summary>
	public static long ToUnixTime(System.DateTime dateTime)
	{
		if (EarthUtil.lastToUnixTimeDateTime != dateTime) {
			EarthUtil.lastToUnixTimeDateTime = dateTime;
			// A fixed 32400-second offset is subtracted here and added back in FromUnixTime, so
			// the two functions invert each other. For example, ToUnixTime(UnixEpoch) returns
			// -32400, and FromUnixTime(-32400) gives UnixEpoch.
			EarthUtil.lastToUnixTime = (long)dateTime.Subtract(EarthUtil.UnixEpoch).TotalSeconds - 32400L;
		}
		return EarthUtil.lastToUnixTime;
	}

	/// <summary>
	///  Unix時間→DateTime時間
	/// </summary>
	public static System.DateTime FromUnixTime(long unixTime)
	{
		if (EarthUtil.lastFromUnixTimeUnixTime != unixTime) {
			EarthUtil.lastFromUnixTimeUnixTime = unixTime;
			EarthUtil.lastFromUnixTime = EarthUtil.UnixEpoch.AddSeconds((double)(unixTime + 32400L));
		}

		return EarthUtil.lastFromUnixTime;
	}

	//---UnixTimeをTimeSpanクラスに変換(キャッシュ対応)
	private static long lastFromUnixTimeUnixTimeTs;
	private static System.TimeSpan lastFromUnixTimeTs;

	/// <summary>
	/// Treats the value as a seconds count rather than a point in time. For example, 3725 becomes a
	/// span of 1 h 2 min 5 s. The cast to int truncates values outside the int range.
	/// </summary>
	public static System.TimeSpan FromUnitTime( long unixTime )
	{
		if (EarthUtil.lastFromUnixTimeUnixTimeTs != unixTime) {
			EarthUtil.lastFromUnixTimeUnixTimeTs = unixTime;
			EarthUtil.lastFromUnixTimeTs = new TimeSpan(0, 0, (int)unixTime);
		}
		return EarthUtil.lastFromUnixTimeTs;
	}
	
	/// <summary>
	/// オープニング動画GAMEDEFINE.MOVIE_OPENING_FILENAMEがあるか
	/// </summary>
	public static bool IsViewPlayMovieButton(){
		// True only when the opening movie file exists under the persistent load path.
		return ExternalUtil.IsExist(GAMEDEFINE.MOVIE_OPENING_FILENAME, eLOAD_PATH.PERSISTENT);
	}
	
	/// <summary>
	/// 汎用GameObjectから子供含むアニメーションを探して再生.
	/// みつからなければ再生しない.
	/// </summary>
	public static void PlayAnimation( GameObject go, string animationName )
	{
		if( go == null ){
			return;
		}

		//////////////////////////////////////////////
		// Talk
		Animator[] animators = go.GetComponentsInChildren<Animator>();	// あるわけないけど一応
		// Ends up true for "Talk", "Talk_slime" and "Idle"; those names are driven by Animator
		// parameters instead of Play.
		bool bTalk = false;
		string szTalk = "Talk";
		string szStateDown = "StateDown";
		// Every call runs all three blocks in sequence, so later blocks overwrite earlier
		// settings. For "Talk_slime", this block first sets StateDown false and Speed 0.1, then
		// the next block sets Guard true and Speed 0, leaving Speed at 0.
		if( animationName == szTalk ){
			bTalk = true;
			if (animators != null) 
			foreach( var anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetBool(szStateDown, true);
				}
			}
			
			if (animators != null)
			foreach( Animator anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetFloat( "Speed", 0 );
				}
			}
		}else {
			if (animators != null) 
			foreach( var anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetBool( szStateDown, false );
				}
			}
			if (animators != null) 
			foreach( Animator anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetFloat( "Speed", 0.1f );
				}
			}
		}

		//////////////////////////////////////////////
		// Talk_slime
		string szTalk_slime = "Talk_slime";
		string szGuard = "Guard";
		if( animationName == szTalk_slime ){
			bTalk = true;
			if (animators != null) 
			foreach( var anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetBool(szGuard, true);
				}
			}
			
			if (animators != null) 
			foreach( Animator anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetFloat( "Speed", 0 );
				}
			}
		}else {
			if (animators != null) 
			foreach( var anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetBool( szGuard, false );
				}
			}
			// Skipping "Talk" here keeps the Speed 0 set by the first block. Any name outside the
			// three special names ends with StateDown false, Guard false and Speed 0.1.
			if (animators != null && animationName != szTalk) 
			foreach( Animator anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetFloat( "Speed", 0.1f );
				}
			}
		}
		
		//////////////////////////////////////////////
		// Idle
		string szIdle = "Idle";
		string szIdleGuard = "Guard";
		string szIdleStateDown = "StateDown";
		// For "Idle", the earlier blocks have already set Speed to 0.1; this block clears both
		// Guard and StateDown (szIdleGuard names the same parameter as szGuard) and sets Speed
		// back to 0.
		if( animationName == szIdle ){
			bTalk = true;
			if (animators != null) 
			foreach( var anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetBool(szIdleGuard, false);
				}
				if( anim.runtimeAnimatorController != null ){
					anim.SetBool(szIdleStateDown, false);
				}
			}
			
			if (animators != null) 
			foreach( Animator anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.SetFloat( "Speed", 0 );
				}
			}
		}

		// Only names outside the three special ones are played directly, and only on animators
		// that have a controller assigned.
		if( bTalk == false && animators != null ){
			foreach( Animator anim in animators ){
				if( anim.runtimeAnimatorController != null ){
					anim.Play ( animationName);			// とりあえずplay.
				}
			}			
		}
	}

	/// <summary>
	/// アイテムIDが重複しないアイテムかどうかを判定
	/// </summary>
	public static bool IsUniqueItem(string itemId)
	{
		// Null or empty ids are never unique. Weapon and protector ids are unique outright.
		if (string.IsNullOrEmpty(itemId))
		{
			return false;
		}
		// 武器
		if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(itemId))
		{
			return true;
		}
		// 防具
		if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(itemId))
		{
			return true;
		}
		bool isSpecialEquip = false;
		// 特技
		entityItem wkItem = SingletonMonoBehaviour<dbItem>.instance.Get(itemId);
		if (wkItem != null)
		{
			// Only items whose category equals 6 go on to the trigger-skill and passive-skill
			// lookups; other categories fall through to false.
			isSpecialEquip = 6 == wkItem.category;
		}
		if (isSpecialEquip)
		{
			// 攻撃特技
			if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(itemId))
			{
				return true;
			}
			// パッシブスキル
			if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(itemId))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary> 大陸の回転情報を取得する </summary>
	public static Quaternion GetContinentQuaternion(string continentid)
	{
		var terrainInfo = SingletonMonoBehaviour<TerrainUpdater>.instance.GetTerrainInfo(continentid);
		if (terrainInfo != null)
		{
			// Applied right to left, the x/z tilt rotates a vector first, then the y turn. A
			// continent without terrain info gets identity, so the conversions below pass through
			// unrotated.
			return Quaternion.Euler(0, terrainInfo.bunchInfo.euler.y, 0) *
					Quaternion.Euler(terrainInfo.bunchInfo.euler.x, 0, terrainInfo.bunchInfo.euler.z);
		}
		return Quaternion.identity;
	}
	
	/// <summary>Galaxy座標⇒大陸ローカルNWHを変換</summary>
	public static Vector3 GXYZ2LNWH(string continentid, Vector3 GXYZ)
	{
		// 大陸の逆回転
		var inquat = Quaternion.Inverse( GetContinentQuaternion(continentid) );
		// 大陸ローカル座標
		Vector3 pos = inquat * GXYZ;
		// NWHへ
		return XYZ2NWH( pos );
	}

	/// <summary>大陸内側ローカルNWH⇒大陸外側ローカルNWH（Galaxy座標へ）を変換</summary>
	public static Vector3 LNWH2GNWH(string continentid, Vector3 LNWH)
	{
		// 大陸外側ローカル座標
		var outquat = GetContinentQuaternion(continentid);
		// 大陸をひっくり返して大陸外側に出す
		Vector3 pos = outquat * NWH2XYZ( LNWH );
		// 大陸内側の座標
		return XYZ2NWH( pos );
	}

	/// <summary>transにparentを設定</summary>
	public static void SetGameObjectParent( Transform obj, Transform parent ){
		if( obj != null ){
			Vector3 s = obj.localScale;
			Quaternion q = obj.localRotation;
			Vector3 t = obj.localPosition;
			// Assigning parent keeps the world pose and changes the local values, so the saved
			// local scale, rotation and position are written back afterwards. The object ends up
			// with the same local transform under the new parent. A null obj is ignored.
			obj.parent = parent;
			obj.localScale = s;
			obj.localRotation = q;
			obj.localPosition = t;			
		}
	}

	public static float GetAngleFromNWH( Vector3 nwh1, Vector3 nwh2 )
	{
		return MathUtil.GetAngleFromNWH( nwh1, nwh2 );
	}
	/// <summary>
	/// Value types are boxed and use their own ToString; the two overloads below print "null" for
	/// missing objects instead of throwing.
	/// </summary>
	public static string ToString(System.ValueType val)
	{
		return val.ToString();
	}

	public static string ToString(GameObject	obj)
	{
		return obj != null ? obj.name : "null";
	}

	public static string ToString(Transform 	trans)
	{
		return trans != null ? trans.name : "null";
	}
	
	/// <summary>
	///  座標からnwh（XYZ[euler.z]）をだす
	/// </summary>
	public static Vector3 XYZ2NWH( Vector3 pos )
	{
		float k;	// eurler.x
		float l;	// eurler.y
		float m;	// eurler.z

		//////////////////////////
		// [*WH
		//////////////////////////
		Vector3 v0 = new Vector3( 0, 0, -1 );
		// The y angle is measured from -Z to the point's horizontal projection. The cross
		// product's y sign picks between fangle and 360 - fangle, so the result falls in [0, 360].
		// For example, pos (R,0,0) gives fangle 90 and a cross of (0,-1,0), so l = 270.
		Vector3 v1 = new Vector3( pos.x, 0, pos.z );
		v1 = Vector3.Normalize( v1 );
		float fangle = Mathf.Acos( Vector3.Dot( v0, v1 ) ) * Mathf.Rad2Deg;
		if( Vector3.Cross( v0, v1 ).y > -float.Epsilon ){
			l = fangle;
		}else{
			l = 360 - fangle;
		}

		////////////////////////////////////
		// *N-H
		////////////////////////////////////
		v0 = new Vector3( 0, 0, -1 );
		v1 = new Vector3( pos.x, pos.y, pos.z );
		// Undoing the y turn brings the point into the vertical plane of -Z, so the x angle can be
		// read from the same reference. Continuing the example, (R,0,0) turned by -270 lands on
		// (0,0,-R), giving k = 0.
		v1 = Quaternion.Euler( 0, -l, 0 ) * v1;
		v1 = Vector3.Normalize( v1 );
		fangle = Mathf.Acos( Vector3.Dot( v0, v1 ) ) * Mathf.Rad2Deg;
		if( Vector3.Cross( v0, v1 ).x > -float.Epsilon ){
			k = fangle;
		}else{
			k = -fangle;
		}

		//////////////////////////
		// *NW-
		//////////////////////////
		// 負の値を0°～360°に調整
		if( k < 0 ){
			k += 360;
		}
		if( l < 0 ){
			l += 360;
		}
		
		// The third component is height above the planet surface: distance from the origin minus
		// the Scene planet radius. For example, (R,0,0) at exactly radius R maps to (0,270,0).
		m = pos.magnitude - SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius;

		return new Vector3(k,l,m);
	}
	/// <summary>
	///  座標からnwh（XYZ[euler.z]）をだす
	/// </summary>
	public static Vector3 XYZ2NWH( float x, float y, float z )
	{
		return XYZ2NWH( new Vector3( x, y, z ) );
	}
	
	/// <summary>
	///  NWH（XYZ[*]）から座標をだす
	/// </summary>
	public static Vector3 NWH2XYZ( Vector3 pos )
	{
		// Inverse of XYZ2NWH. The code starts at distance radius plus height along -Z, tilts about
		// X by pos.x, then turns about Y by pos.y; the quaternion product applies the rightmost
		// rotation first.
		Vector3 l = new Vector3( 0, 0, -SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius - pos.z );
		l = Quaternion.AngleAxis( pos.y, Vector3.up ) *
			Quaternion.AngleAxis( pos.x, Vector3.right ) *
			l
			;
		return l;
	}

    public static float DirNWH2Y( Vector3 dirNwh )
	{
		Vector3 v = new Vector3( 1, 0, 0 );
		// Acos of the dot product is an angle only when dirNwh has unit length. The cross
		// product's z sign decides the sign: (0,1,0) gives 90 with z = 1, so the result is -90;
		// (0,-1,0) stays at 90.
		float ft = Mathf.Acos( Vector3.Dot( v, dirNwh ) ) * Mathf.Rad2Deg;
		// 外積の向きで符号を決める
		if( Vector3.Cross( v, dirNwh).z > -float.Epsilon ){
			ft = -ft;
		}
		return ft;
	}

	/// <summary>１８０°足りない時の補正（あまり使ってほしくない）</summary>
	public static void Revision180( ref Vector3 vec ){
		// Wraps x and y toward [-180, 180) with a single shift each, so 270 becomes -90 and -190
		// becomes 170. Inputs beyond one extra turn are not fully wrapped, and z is left
		// unchanged.
		if( vec.x >= 180.0f ){
			vec.x -= 360.0f;
		}
		if( vec.y >= 180.0f ){
			vec.y -= 360.0f;
		}
		if( vec.x < -180.0f ){
			vec.x += 360.0f;
		}
		if( vec.y < -180.0f ){
			vec.y += 360.0f;
		}
	}

	/// <summary>
	///  カメラ情報の出力（頻繁に使うので見てくれは汚いが速度重視）
	///  （Vector３を受け取る関数は一つでもcppのリンク部分で不具合の原因となることが有るためあえて受取ない）
	/// </summary>
	public static Vector3 GetMainCameraNWH()
	{
		Transform	camera = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.transform;
		Vector3 v = EarthUtil.XYZ2NWH( camera.position );
		Transform p = camera.parent;
		if( p != null ){
			// When the camera has a parent, the height comes from the parent's local z minus the
			// planet radius instead of from the camera's own distance.
			v.z = p.localPosition.z - SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius;
		}
		return v;
	}
	/// <summary>
	/// カメラが地球の裏側にいるかどうか.dll差し替え対応用
	/// </summary>
	public static bool IsOtherSideOfTheEarth(Vector3 worldPosXYZ)
	{
		// True when the direction from the origin to the point has a positive component opposite
		// the main camera's forward vector.
		return (Vector3.Dot(worldPosXYZ.normalized, -Camera.main.transform.forward) > 0);
	}
	

	/// <summary>
	/// オブジェクト追加クラス。
	/// </summary>
	public static T AddComponent<T>( GameObject go ) where T : MonoBehaviour
	{
		if( go != null ){
			// Returns the existing component of type T if one is present, otherwise adds one; a
			// null GameObject yields null.
			return NGUITools.AddMissingComponent<T>( go );
		}
		return null;
	}

	/// <summary>
	///  指定したオブジェクトにカメラ移動
	/// </summary>
	public static void MoveCameraToObject_Warp( string objectId )
	{
		objMap mapObj = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
		// An id not found in the map object table leaves the camera as it is.
		if(  mapObj != null ){
			SingletonMonoBehaviour<earthUI>.instance.setTarget( mapObj.pos,500.0f, GAMEDEFINE.EARTH_DEFAULT_ELEVATION, 0.0f );
			// スムーズタイムは1.0fでいいかな
			SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamSmoothTime( 1.0f );
			// 高速表示の時回転しても気にならなくするために0.0fを設定
			SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamRotSmoothTime( 0.0f );
		}
	}

	/// <summary>
	/// パーティのNo.1へカメラを移動させる
	/// パーティ自身を追従状態にしている場合は、追従状態を解除する
	/// </summary>
	public static void MoveCameraToParty( int partyNum )
	{
		// 追従中だったら追従を外す
		if( navUtil.GetCameraTargetParty() == partyNum ){
			// When partyNum is already the camera's tracking target, this call only removes
			// tracking. Otherwise it starts the move coroutine toward the fixed object
			// "user_own_party1" with dolly index 1.
			navUtil.UnsetCameraTargetParty( partyNum );
		}else{
			MoveCameraToObject( "user_own_party1", 1 );
		}

	}

	public static UnityEngine.Coroutine MoveCameraToObject( string objectId, int targetDollyIdx = 1 )
	{
		// Set before the coroutine starts and cleared at its very end, so the flag stays true for
		// the whole camera sequence.
		SingletonMonoBehaviour<earthUI>.instance.isPlayGenzaichi = true;
		return CoroutineMng.Start( cor_MoveCameraToObject( objectId, targetDollyIdx ) );
	}

	private static System.Collections.IEnumerator cor_MoveCameraToObject( string objectId, int targetDollyIdx )
	{
		//下から目標とするカメラ引きを目指すので初期引きの数値は別途指定する
		float CameraDolly = 2345.0f;
		// Used unchanged when the map scale bar scene is absent; then both camera legs aim at this
		// same dolly.
		float FinalCameraDolly = 2345.0f;
		float FinalCameraElevation = GAMEDEFINE.EARTH_DEFAULT_ELEVATION;
		float CameraRotation = 0.0f;
		float CameraTime = 10.0f;
		float CameraRotTime = 0.5f;

		//カメラを目標位置に操作するので地端の操作は停止
		bool earthFlag1 = SingletonMonoBehaviour<earthUI>.instance.enableTouchMove;
		// The current touch and UI states are saved so the end of the coroutine restores them
		// instead of forcing them on.
		bool earthFlag2 = SingletonMonoBehaviour<earthUI>.instance.enableTouchObject;
		bool uiFlag1 = Glue.UI.IsUICtrl();
		bool uiFlag2 = Glue.UI.IsButtonCtrl();
		SingletonMonoBehaviour<earthUI>.instance.enableTouchMove = false;
		SingletonMonoBehaviour<earthUI>.instance.enableTouchObject = false;
		Glue.UI.UICtrl( false );
		Glue.UI.ButtonCtrl( false );

		euiMapScaleBar mapscale = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
		if (mapscale != null)
		{
			//将来的にiPhone１でやるようになった場合に埋まるかどうかをチェックして調整するために現在のカメラ引きを把握し
			//目標カメラ引きよりも小さかった場合は目標カメラ引きに調整
			FinalCameraDolly = SingletonMonoBehaviour<earthUI>.instance.CameraDollyToDistance(mapscale.SliderValueToCurveDorryValue( mapscale.GetIdxValue(targetDollyIdx)));
			// The intermediate dolly is the distance for slider index 3 when the slider sits below
			// that index's value; otherwise it is the current dolly, so the first leg never starts
			// from a closer setting than index 3.
			if( mapscale.GetSliderValue() < mapscale.GetIdxValue( 3 ) ){
				CameraDolly = SingletonMonoBehaviour<earthUI>.instance.CameraDollyToDistance(mapscale.SliderValueToCurveDorryValue( mapscale.GetIdxValue( 3 )));
			}else {
				CameraDolly = SingletonMonoBehaviour<earthUI>.instance.nowCameraDolly;
			}
		}
		Glue.Globe.CameraMoveAndRotToObj( objectId, CameraDolly, SingletonMonoBehaviour<earthUI>.instance.getElevation(), CameraRotation, CameraTime, CameraRotTime );

		// One frame is yielded after each move request before WaitForCamera is polled; each leg
		// waits until the camera reports it has stopped.
		yield return null;

		while( Glue.Globe.WaitForCamera() ){
			yield return null;
		}

		Glue.Globe.CameraMoveAndRotToObj( objectId, FinalCameraDolly, SingletonMonoBehaviour<earthUI>.instance.getElevation(), CameraRotation, CameraTime, CameraRotTime );

		yield return null;

		while( Glue.Globe.WaitForCamera() ){
			yield return null;
		}

		// The last leg only changes elevation to the default and is not waited on; input is
		// restored immediately after it is issued.
		Glue.Globe.CameraMoveAndRotToObj( objectId, FinalCameraDolly, FinalCameraElevation, CameraRotation, CameraTime, CameraRotTime );

		// カメラ特殊操作終了、地図操作を再開
		SingletonMonoBehaviour<earthUI>.instance.enableTouchMove = earthFlag1;
		SingletonMonoBehaviour<earthUI>.instance.enableTouchObject = earthFlag2;
		Glue.UI.UICtrl( uiFlag1 );
		Glue.UI.ButtonCtrl( uiFlag2 );
		SingletonMonoBehaviour<earthUI>.instance.isPlayGenzaichi = false;
	}

	/// <summary>
	/// 今のビルド日時を文字列で取得(開発用)
	/// </summary>
	public static string GetBuildDateInfoNow(){
		// Formats the current clock time, so the string changes on every call.
		return "Ver." + System.DateTime.Now.ToString( "yyyy/MM/dd  HH:mm" );
	}

	/// <summary>
	/// 戦闘で出現する宝箱かどうかを判断する
	/// </summary>
	public static bool IsBattleTreasurEvent(string id)
	{
		return (id == "ITMG1504" || id == "ITMG1505");
	}

	/// <summary> 戦闘中のdeltaTime </summary>
	public static float GetBattleDeltaTime()
	{
		// Both delta helpers scale Unity's frame delta by a speed factor read from the system
		// singleton; the battle and field versions read different factors.
		return Time.deltaTime * SingletonMonoBehaviour<system>.instance.speedBattleTrue;
	}

	/// <summary>
	/// ローカル側の更新用(会話イベント中など)
	/// </summary>
	public static float GetFieldDeltaTime()
	{
		return Time.deltaTime * SingletonMonoBehaviour<system>.instance.speedBattleVehicleTrue;
	}
    /// <summary>
    /// 装備品のLv値計算.
    /// 引数がGAMEDEFINE.BUILDUP_NUM_MIN未満 or maxLvより大きい場合は自動で補正
    /// </summary>
    public static int CalcEquipmentLevelVal(int lv, int maxLv, int start, int end)
    {
        // Levels outside the range are clamped first, so CalcLevelVal only sees values between the
        // minimum and maxLv.
        if (lv < GAMEDEFINE.BUILDUP_NUM_MIN || lv > maxLv )
        {
            lv = Mathf.Clamp(lv, GAMEDEFINE.BUILDUP_NUM_MIN, maxLv );
        }
		return CalcLevelVal(lv, GAMEDEFINE.BUILDUP_NUM_MIN, maxLv, start, end);
    }

    /// <summary>
    /// スキルのLv値計算.
    /// 引数がGAMEDEFINE.SKILL_LEVEL_MIN未満 or maxLevelより大きい場合は自動で補正
    /// </summary>
    public static float CalcSkillLevelVal(int lv, float start, float end, int maxLevel)
	{
        if (lv < GAMEDEFINE.SKILL_LEVEL_MIN || lv > maxLevel)
        {
            lv = Mathf.Clamp(lv, GAMEDEFINE.SKILL_LEVEL_MIN, maxLevel);
        }
		// Overloads are chosen by argument types: float start/end values use the float
		// interpolation, int values use the truncating int version.
		return CalcLevelVal(lv, GAMEDEFINE.SKILL_LEVEL_MIN, maxLevel, start, end);
	}

    /// <summary>
    /// スキルのLv値計算. 引数がGAMEDEFINE.SKILL_LEVEL_MIN未満 or maxLevelより大きい場合は自動で補正
    /// </summary>
    public static int CalcSkillLevelVal(int lv, int start, int end, int maxLevel)
	{
        if (lv < GAMEDEFINE.SKILL_LEVEL_MIN || lv > maxLevel)
        {
            lv = Mathf.Clamp(lv, GAMEDEFINE.SKILL_LEVEL_MIN, maxLevel);
        }
		return CalcLevelVal(lv, GAMEDEFINE.SKILL_LEVEL_MIN, maxLevel, start, end);
	}

	/// <summary>
	/// 汎用Lv値計算.lv=lvMinのときはstart、lv=lvMaxのときはendを返却する
	/// </summary>
	private static float CalcLevelVal(int lv, int lvMin, int lvMax, float start, float end)
	{

		// Non-positive levels return start directly.
		if (lv <= 0)
		{
			return start;
		}

		if (lv == lvMax)
		{
			// When lvMin equals lvMax, returning here avoids dividing by zero below.
			return lv == lvMin ? start : end; //lvMaxとlvMinが等しいときはstartとする
		}

		//Lv補正
		float coefficient = (end - start) / (lvMax - lvMin);	// 最大－最小で１ボーナスのLvとみなす。
		// Linear interpolation from lvMin to lvMax. For example, with lvMin 1, lvMax 5, start 10,
		// end 30 and lv 3: coefficient = 20 / 4 = 5, and the result is 10 + 5 × 2 = 20.
		return start + (coefficient * (lv - lvMin));
	}

	/// <summary>
	/// 汎用Lv値計算.lv=lvMinのときはstart、lv=lvMaxのときはendを返却する
	/// </summary>
	private static int CalcLevelVal(int lv, int lvMin, int lvMax, int start, int end)
	{
		if (lv <= 0)
		{
			return start;
		}

		if (lv == lvMax)
		{
			return lv == lvMin ? start : end; //lvMaxとlvMinが等しいときはstartとする
		}

		//Lv補正
		float coefficient = ((float)end - start) / (lvMax - lvMin); // 最大－最小で１ボーナスのLvとみなす。
		// The int cast truncates toward zero. For example, with start 0, end 10, lvMin 1, lvMax 4
		// and lv 2: coefficient = 10 / 3 ≈ 3.33, so the result is 3.
		return (int)(start + (coefficient * (lv - lvMin)));
	}

	/// <summary>
	/// lvLevelからtargetLvLevelまで上げるのに必要な経験地を計算するファンクション
	/// </summary>
	/// <param name="nowLv">キャラクタの現在レベル(print_char_status.lv)</param>
	/// <param name="targetLv">目的レベル</param>
	/// <param name="nowExp">キャラクタの現在経験値(entityChara.exp)</param>
	/// <param name="exp">経験値表</param>
	/// <returns></returns>
	public static int CalcLevelOffsetExp(int nowLv, int targetLv, int nowExp, entityExp exp)
	{
		//nowLvの下限値を計算
		int lvMin = exp.GetExp(nowLv);
		//(targetLvの必要経験値) - (現在の経験値 - 今のレベルの下限値)
		int value = (exp.GetExp(targetLv) - lvMin) - (nowExp - lvMin);
		// lvMin cancels out, so the result equals GetExp(targetLv) - nowExp. For example, 500 -
		// 320 = 180. The value is negative when nowExp already exceeds the table value.
		return value;
	}

	/// <summary>
	/// キャラクターレベルがtargetLvLevelになるために必要な経験値を計算
	/// 経験値テーブルに登録されていない数値には未対応なので注意
	/// </summary>
	/// <param name="targetLv">目的レベル</param>
	/// <param name="exp">経験値表</param>
	/// <returns></returns>
	public static int CalcLevelExp(int targetLv, entityExp exp)
	{
		return exp.GetExp(targetLv);
	}

	public static void SoftResetImmediate()
	{
		SingletonMonoBehaviour<FirstScript>.instance.Finalizee();
		// Finalizee runs before the currently loaded scene index is reloaded.
		Application.LoadLevel( Application.loadedLevel );
	}

	public static bool IsRunningScene()
	{
		// False when no FirstScript instance exists, instead of touching a missing singleton.
		return SingletonMonoBehaviour<FirstScript>.IsInstance() ? SingletonMonoBehaviour<FirstScript>.instance.isRunningScene : false;
	}

	public static void QuitApplication()
	{
		// When a dialog cannot be shown, the quit request is dropped. Otherwise the app quits only
		// if the yes button is chosen.
		if( !Earth.Dialog.CanDisp() ){
			return;
		}

		Earth.Dialog.Disp( "SYS_DIALOG_QUIT", eMsgKind.NORMAL,
			"SYS_YES", eMsgKind.NORMAL, "SYS_NO", eMsgKind.NORMAL,
			(bool yes) => {
				if( yes ){
					// 終了
					QuitApplicationImmediate();
				}
			}
		);
	}

	public static void QuitApplicationImmediate()
	{
		Application.Quit();
	}

	public static GameObject GetSunFlare()
	{
		// Looks up a fixed hierarchy path; the result is null when nothing exists at that path.
		return GameObject.Find( "Planet/gotanda/Outer/sunFlare" );
	}

	public static int CeilToInt( float val )
	{
		// Adding 0.99999 and flooring gives 2.3 → 3 and 2.0 → 2. A value within 0.00001 above an
		// integer stays at that integer: 2.000001 → 2.
		return Mathf.FloorToInt( val + 0.99999f );
	}

	public static int MulFToInt( int n, float val )
	{
		// The factor is cut to hundredths before multiplying, and the int division truncates. For
		// example, n = 250 and val = 1.237 give 123, then 250 × 123 / 100 = 307. The product n ×
		// scaled value is computed in int and must fit in int.
		return n * (int)(val * 100 ) / 100;	// 計算順序にアルゴリズムに依存性が出るとまずいので。
	}

	// 数学的なまるめ
	public static int RoundToInt( float fValue )
	{
		// Rounds halves away from zero: 2.5 → 3 and -2.5 → -3. The cast then truncates, so -2.4 →
		// -2.9 → -2.
		if ( fValue >= 0)
		{
			fValue += 0.5f;
		}
		else
		{
			fValue -= 0.5f;
		}
		return (int)fValue;
	}

	/// <summary> HashTable to Dictionary </summary>
	public static Dictionary<string, string> HashtableToDictionary(Hashtable self)
	{
		Dictionary<string, string> dst = new Dictionary<string, string>();
		foreach (DictionaryEntry entry in self)
		{
			// Keys and values become strings via ToString. Keys with the same string form
			// overwrite each other, and a null value makes ToString throw.
			dst[entry.Key.ToString()] = entry.Value.ToString();
		}
		return dst;
	}

	/// <summary>
	/// A value of -1 means the block size has not been read yet; it is fetched from StatFs once and
	/// reused.
	/// </summary>
	private static long fsBlockSize = -1;

	/// <summary>
	/// 空き容量取得
	/// /android/os/StatFs を使う
	/// </summary>
	public static long getFreeStorageSize()
	{
		long freeSize;

		using (AndroidJavaObject statFs =
			   new AndroidJavaObject("android.os.StatFs", Application.persistentDataPath)) {
			if (fsBlockSize < 0) {
				fsBlockSize = statFs.Call<int>("getBlockSize");
			}
			// Free bytes equal block size times available blocks. Because fsBlockSize is long, the
			// multiplication is done in long. This uses Android's StatFs, so it depends on the
			// Android Java bridge.
			freeSize = fsBlockSize * statFs.Call<int>("getAvailableBlocks");
		}

		return freeSize;
	}

	public static string getHardwareString()
	{
		return SystemUtil.getHardwareString();
	}

	/// <summary>
	/// 必要ファイルサイズから容量判定する
	/// ファイルサイズ < 空き容量ならば true
	/// </summary>
	public static bool checkStoreAvailable( long fileLength )
	{
		long lsize = EarthUtil.getFreeStorageSize();

		// A file exactly the size of the free space is rejected; only a strictly smaller size
		// passes.
		if( fileLength >= lsize ){
			return false;
		}

		return true;
	}

	public static void partyTrackSendEvent( ePT_EVENT_NAME name )
	{
		switch( name ){
		case ePT_EVENT_NAME.tutorial_start:
			// Each case sends its event once per user: an already-set flag returns before anything
			// is sent, otherwise the flag is set first.
			if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.PT_EVENT_TUTORIAL_START ) ) return;
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set( eFLAGID.PT_EVENT_TUTORIAL_START, true );
			break;
		case ePT_EVENT_NAME.tutorial_finish:
			if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.PT_EVENT_TUTORIAL_END ) ) return;
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set( eFLAGID.PT_EVENT_TUTORIAL_END, true );
			break;
		case ePT_EVENT_NAME.level05:
			if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.PT_EVENT_LEVEL05 ) ) return;
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set( eFLAGID.PT_EVENT_LEVEL05, true );
			break;
		case ePT_EVENT_NAME.level10:
			if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.PT_EVENT_LEVEL10 ) ) return;
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set( eFLAGID.PT_EVENT_LEVEL10, true );
			break;
		case ePT_EVENT_NAME.level15:
			if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.PT_EVENT_LEVEL15 ) ) return;
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set( eFLAGID.PT_EVENT_LEVEL15, true );
			break;
		case ePT_EVENT_NAME.level20:
			if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.PT_EVENT_LEVEL20 ) ) return;
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set( eFLAGID.PT_EVENT_LEVEL20, true );
			break;

		case ePT_EVENT_NAME.invite:
			if( SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.PT_EVENT_INVITE ) ) return;
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set( eFLAGID.PT_EVENT_INVITE, true );
			break;
		}

		// save flags
		SingletonMonoBehaviour<dbUser>.instance.SaveGeneralText();

		int[] names =
		{
			38197,
			38195,
			38202,
			38203,
			38204,
			38205,
			38365,
		};

		// The enum's integer value indexes this table directly, so the enum order must match the
		// seven entries and stay within 0 to 6.
		int eventname = names[ (int)name ];

		switch( name ){
		// Level events attach a custom parameter before the event id is sent.
		case ePT_EVENT_NAME.level05:
			Partytrack.setCustomEventParameter( "level_5", "5" );
			break;
		case ePT_EVENT_NAME.level10:
			Partytrack.setCustomEventParameter( "level_10", "10" );
			break;
		case ePT_EVENT_NAME.level15:
			Partytrack.setCustomEventParameter( "level_15", "15" );
			break;
		case ePT_EVENT_NAME.level20:
			Partytrack.setCustomEventParameter( "level_20", "20" );
			break;
		default:
			break;
		}

		// send track event
		Partytrack.sendEvent( eventname );
	}

	public static void partyTrackSendPayment( string productName, int price )
	{
		// Each payment is reported as a single unit, in the currency code that getIso4217Code
		// returns.
		int quantity = 1;
		string iso4217 = getIso4217Code();
		Partytrack.sendPayment( productName, quantity, iso4217, price );
	}

	private static string getIso4217Code()
	{
		// Always returns this fixed currency code, regardless of device or region.
		return "JPY";
	}
}
