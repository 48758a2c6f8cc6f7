/*
 * Owns the UI cameras, found by scene path at Start, and a single capture camera that renders
 * avatars and items into textures. The 2D camera stays on, while the others are switched on and
 * off by callers. Capture work is serialized through m_used: avatar capture, single-item capture
 * and item-list capture each wait until it is false, then hold it. Avatar capture queues textures
 * with matching avatar info and processes them one step per frame in one coroutine. Item capture
 * renders a turning model every frame until EndCaptureItem stops the routine and frees the layer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class uiCameraMng : SingletonMonoBehaviour<uiCameraMng>
{
	/// <summary>
	/// Indexes must match the UICamera enum, because Start fills m_camera[i] from RootNames[i].
	/// </summary>
	readonly string[] RootNames =
	{
		"UI/Root (2D)",
		"UI/Root (3D)/UICamera_3D",
		"UI/Root (3D)/CameraShaker/MissionCamera",
		"UI/Root (3D)/UICamera_Capture",
		"UI/Root (After3D)",
	};

	private enum UICamera
	{
		_Default,
		_3D,
		_Mission,
		_Capture,
		_After3D,
		Max,
	};

	// @UICamera
	//  0:後(2D)
	//  1:先(3D)
	//  2:先(ミッション)
	//  3:先(アイテム撮影)
	//  4:後2(3D)

	private Camera[] m_camera = new Camera[(int)UICamera.Max];

	/// <summary>
	/// Normalized viewport rect. With x 0.1375 and width 0.725, the right edge is 0.8625, leaving
	/// equal side margins. With y 0.575 and height 0.4125, the top edge is 0.9875.
	/// </summary>
	private Rect m_mission_rect = new Rect(0.1375f, 0.575f, 0.725f, 0.4125f);

	/// <summary>
	/// Set after the first item-capture Render. Cleared when a capture starts and by
	/// EndCaptureItem.
	/// </summary>
	private bool m_isRendered = false;
	private AvatarEquipmentPart m_part = null;
	private AvatarModel			m_avatar = null;
	private RenderTexture m_itemCaptureTex = null;

	bool m_used = false;	// 撮影用レイヤーは一つしかないので
	bool m_itemUsed = false;	// アイテム撮影がレイヤーを保持中
	/// <summary>
	/// Handle of the running item-capture coroutine, so EndCaptureItem can stop its endless loop.
	/// </summary>
	private IEnumerator m_captureRoutine = null;
	/// <summary>
	/// Non-null while the avatar capture coroutine runs. Registration starts a new coroutine only
	/// when this is null.
	/// </summary>
	private IEnumerator m_captureAvatar = null;
	private List<Texture2D> m_captureAvatarTex = null;		// 撮影対象のアバターテクスチャリスト
	private List<AvatarBase.AvatarInfo> m_captureAvatarInfo = null;	// 撮影対象のアバター情報リスト

	void Start()
	{
		// If any path or camera is missing, Start returns at once, leaving later slots null and
		// every camera's enabled state untouched.
		for( int i = 0; i < (int)UICamera.Max; i ++ )
		{
			GameObject gameObj = GameObject.Find(RootNames[i]);

			if( gameObj == null )
			{
				return;
			}

			m_camera[i] = gameObj.GetComponentInChildren<Camera>();

			if( m_camera[i] == null )
			{
				return;
			}
		}

		// Only the 2D default camera stays enabled after setup.
		m_camera[(int)UICamera._3D].enabled = false;
		m_camera[(int)UICamera._Mission].enabled = false;
		m_camera[(int)UICamera._Capture].enabled = false;
		m_camera[(int)UICamera._After3D].enabled = false;

		// アイテム撮影用カメラは特殊
		m_camera[(int)UICamera._Capture].clearFlags = CameraClearFlags.Color;
		// A zero-alpha clear colour keeps pixels with no geometry transparent in captured images.
		m_camera[(int)UICamera._Capture].backgroundColor = new Color( 0, 0, 0, 0 );// アルファは注意
	}

	void Update()
	{
		// ミッションカメラは矩形調整
		if( GetMissionCamera().enabled )
		{
			// The rect is reapplied every frame while the mission camera is enabled, so
			// SetMissionCameraRect takes effect on the next Update.
			Camera cam = GetMissionCamera();
			cam.rect = m_mission_rect;
		}
	}

	// 3Dカメラ
	public void Start3DCamera()
	{
		m_camera[(int)UICamera._3D].enabled = true;
	}

	// 3Dカメラ終了
	public void End3DCamera()
	{
		m_camera[(int)UICamera._3D].enabled = false;
		// Restores a full-screen viewport and an orthographic size of 1, so the next Start3DCamera
		// begins from defaults.
		m_camera[(int)UICamera._3D].rect = new Rect( 0f, 0f, 1, 1 );
		m_camera[(int)UICamera._3D].orthographicSize = 1f;
	}

	// ミッションカメラ矩形調整
	public void SetMissionCameraRect( Rect rect)
	{
		m_mission_rect = rect;
	}

	// 2Dより手前のカメラ
	public void StartAfter3DCamera()
	{
		m_camera[(int)UICamera._After3D].enabled = true;
	}

	// 2Dより手前のカメラ終了
	public void EndAfter3DCamera()
	{
		m_camera[(int)UICamera._After3D].enabled = false;
	}

	// 2Dカメラ
	public Camera GetDefaultCamera()
	{
		return m_camera[(int)UICamera._Default]; 
	}

	// 3dカメラ
	public Camera Get3DCamera()
	{
		return m_camera[(int)UICamera._3D]; 
	}

	// missionカメラ
	public Camera GetMissionCamera()
	{
		return m_camera[(int)UICamera._Mission]; 
	}

	public Camera GetAfter3DCamera()
	{
		return m_camera[(int)UICamera._After3D]; 
	}

	//アバタ画像登録
	public void InitCaptureAvatar( Texture2D tex, AvatarBase.AvatarInfo info)
	{
		// The two lists are created together, and the info list is cleared when reused, so index i
		// of each always describes the same capture.
		if(m_captureAvatarTex == null)
		{
			m_captureAvatarTex = new List<Texture2D>();

			if( m_captureAvatarInfo == null )
			{
				m_captureAvatarInfo = new List<AvatarBase.AvatarInfo>();
			}
			else
			{
				m_captureAvatarInfo.Clear();
			}
		}

		m_captureAvatarTex.Add(tex);

		//武装関連の情報は削除
		info.weapon = new AvatarBase.AvatarInfo.ModelInfo();
		info.shield = new AvatarBase.AvatarInfo.ModelInfo();
		info.lower  = new AvatarBase.AvatarInfo.ModelInfo();

		m_captureAvatarInfo.Add(info);

		// Only one avatar capture coroutine runs at a time. Later registrations just extend the
		// lists it is already reading.
		if(m_captureAvatar == null)
		{
			m_captureAvatar = CaptureAvatar();
			StartCoroutine(m_captureAvatar);
		}
	}

	//アバタ画像開始
	public void StartCaptureAvatar( Texture2D tex, AvatarBase.AvatarInfo info )
	{
		// Same queueing and coroutine start as InitCaptureAvatar.
		if(m_captureAvatarTex == null)
		{
			m_captureAvatarTex = new List<Texture2D>();

			if( m_captureAvatarInfo == null )
			{
				m_captureAvatarInfo = new List<AvatarBase.AvatarInfo>();
			}
			else
			{
				m_captureAvatarInfo.Clear();
			}
		}

		m_captureAvatarTex.Add(tex);

		//武装関連の情報は削除
		info.weapon = new AvatarBase.AvatarInfo.ModelInfo();
		info.shield = new AvatarBase.AvatarInfo.ModelInfo();
		info.lower  = new AvatarBase.AvatarInfo.ModelInfo();

		m_captureAvatarInfo.Add(info);

		if(m_captureAvatar == null)
		{
			m_captureAvatar = CaptureAvatar();
			StartCoroutine(m_captureAvatar);
		}
	}

	//アバタ画像終了
	public void StopCaptureAvatar( Texture2D tex )
	{
		if( tex != null)
		{
			if( m_captureAvatarTex != null && m_captureAvatarInfo != null )
			{
				int arraySize = m_captureAvatarTex.Count;

				// When the list lengths differ, no entries are removed and both lists are dropped
				// below.
				if( m_captureAvatarInfo.Count != arraySize )
				{
					arraySize = 0;
				}

				// Walks back to front so RemoveAt does not shift entries not yet checked. Every
				// entry for tex is removed.
				for(int i = arraySize - 1; i >= 0; i--)
				{
					if(m_captureAvatarTex[i] == tex)
					{
						m_captureAvatarTex.RemoveAt(i);
						m_captureAvatarInfo.RemoveAt(i);
						arraySize--;
					}
				}

				if(arraySize == 0)
				{
					// Nulling the lists ends the capture coroutine's loop on its next pass.
					m_captureAvatarTex = null;
					m_captureAvatarInfo = null;
				}
			}
		}
	}

	//----------------------------------------------------------------


	// アバタ撮影
	private IEnumerator CaptureAvatar()
	{
		// Waits until no item capture or other avatar capture holds the single capture layer.
		while(m_used)
		{
			yield return null;
		}

		//撮影専用レイヤーを使用します
		m_used = true;

		Camera cam = m_camera == null ? null : m_camera[(int)UICamera._Capture];

		int arraySize = 0;
		Texture2D captureTex = null;
		AvatarModel captureAvatar = null;
		bool captureAvatarInit = false;

		// One step runs per frame: pick a texture, create its avatar, wait for it to be ready,
		// pose it, and on a later frame render it.
		while(cam != null && m_captureAvatarTex != null && m_captureAvatarInfo != null)
		{
			arraySize = m_captureAvatarTex.Count;

			//対象アバターが無ければ終了
			if( arraySize == 0 )
			{
				break;
			}

			if(m_captureAvatarInfo.Count != arraySize)
			{
				//ここに来たら不整合エラー
				break;
			}

			//撮影中のアバターが対象リストから外れていたら選び直す
			if(captureTex != null)
			{
				// A texture removed by StopCaptureAvatar while its avatar was loading is dropped,
				// and the front of the queue is picked again.
				if(!m_captureAvatarTex.Contains(captureTex))
				{
					captureTex = null;
				}
			}

			//次に撮影する描画アイテムの情報
			if(captureTex == null)
			{
				// The previous avatar is destroyed so the next one is built from the new front
				// entry's info.
				if(captureAvatar != null)
				{
					captureAvatar.DestroyModels(true);
					Destroy(captureAvatar);
					captureAvatar = null;
				}

				// Null textures at the front are discarded together with their info.
				while(arraySize > 0)
				{
					captureTex = m_captureAvatarTex[0];

					if(captureTex != null)
					{
						break;
					}

					m_captureAvatarTex.RemoveAt(0);
					m_captureAvatarInfo.RemoveAt(0);
					arraySize--;
				}

				if(arraySize == 0)
				{
					break;
				}

				//重複しているアバターも削除
				for(int i = 1; i < arraySize; i++)
				{
					if(m_captureAvatarTex[i] == captureTex)
					{
						// Removing at i and stepping i back keeps the next element checked when
						// duplicates are adjacent.
						m_captureAvatarTex.RemoveAt(i);
						// The duplicate's info overwrites the front entry, so one render uses the
						// most recently queued info for that texture.
						m_captureAvatarInfo[0] = m_captureAvatarInfo[i];
						m_captureAvatarInfo.RemoveAt(i);
						arraySize--;
						i--;
					}
				}
			}

			if(captureAvatar == null)
			{
				//アバター作成
				captureAvatar = AvatarModel.CreateInstance();
				captureAvatar.SetKind("avatar_capture");
				captureAvatar.SetLoadPriority( 20 );
				// Index 0 is always the entry whose texture is captureTex.
				captureAvatar.SetAvatarInfo(m_captureAvatarInfo[0]);
				captureAvatar.SetParent(AvatarMng.instance.root);
				captureAvatar.StartCreate();

				captureAvatarInit = false;
			}
			else
			{
				//アバターが出来るまで待つ
				if( !captureAvatar.IsReady() )
				{
					yield return null;
					continue;
				}

				// Posing takes one frame, and the render happens on a later frame.
				if(!captureAvatarInit)
				{
					//表示物に設定
					captureAvatar.SetDispMode(AvatarModel.DispMode.Capture);

					//アバターのトランスフォーム設定
					Transform avatarTrans = captureAvatar.GetTransform();
					// Placed at z -750, the same depth used for item captures.
					avatarTrans.localPosition = new Vector3( 0f, AvatarMng.instance.m_captureHeight, -750 );
					avatarTrans.localRotation = Quaternion.identity;
					avatarTrans.localScale = Vector3.one * AvatarMng.instance.m_captureScale;

					//アニメーション
					Animator animator = captureAvatar.GetAnimator();
					captureAvatar.SetEquipMotionController();
					animator.Play( "Charamake", 0, 0 );
					// Update(0) applies the first frame of the pose before the render.
					animator.Update( 0 );

					captureAvatarInit = true;
				}
				else
				{
					//直前のアバター撮影

					int width = captureTex.width;
					int height = captureTex.height;

					// A temporary texture the same size as the destination, with a 16-bit depth
					// buffer.
					RenderTexture rt = RenderTextureMng.GetTemporary( width, height, 16 );

					//ライトの方向を統一
					Vector3 sunDir = (Vector3.up + Vector3.right + Vector3.forward).normalized;
					Scene.instance.UpdateSubLightingParameter(sunDir, sunDir, 12f, 0.8f);

					//撮影
					cam.targetTexture = rt;
					cam.Render();
					RenderTexture.active = rt;
					// ReadPixels copies from RenderTexture.active, so it must be set to rt first.
					captureTex.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
					// Uploads without mipmaps and makes the texture non-readable on the CPU.
					captureTex.Apply( false, true );
					RenderTextureMng.ReleaseTemporary( rt );
					rt = null;

					//使用済削除
					m_captureAvatarTex.RemoveAt(0);
					m_captureAvatarInfo.RemoveAt(0);
					arraySize--;
					captureTex = null;
				}
			}

			//1フレーム開ける
			yield return null;
		}

		//アバター削除
		captureTex = null;

		if(captureAvatar != null)
		{
			captureAvatar.DestroyModels(true);
			Destroy(captureAvatar);
			captureAvatar = null;
		}

		//管理配列削除
		if(m_captureAvatarTex != null)
		{
			m_captureAvatarTex.Clear();
			m_captureAvatarTex = null;
		}

		if(m_captureAvatarInfo != null)
		{
			m_captureAvatarInfo.Clear();
			m_captureAvatarInfo = null;
		}

		// Clearing the handle, lists and layer flag lets the next registration start a fresh
		// coroutine.
		m_captureAvatar = null;

		//開きます
		m_used = false;
	}

	/// <summary>
	/// Returns right after starting the capture, which keeps running on its own until
	/// EndCaptureItem.
	/// </summary>
	public IEnumerator StartCaptureItem( RenderTexture destTex, string id, bool isWeapon, bool isBoy = true, int category = 0 )
	{
		m_captureRoutine = CaptureItem( destTex, id, isWeapon, isBoy, category );
		StartCoroutine( m_captureRoutine );
		yield break;
	}

	public IEnumerator StartCaptureItems( RenderTexture destTex, string[] id)
	{
		m_captureRoutine = CaptureItems( destTex, id);
		StartCoroutine( m_captureRoutine );
		yield break;
	}

	/// <summary>
	/// Releases the destination texture and both capture models, and stops the endless render loop.
	/// </summary>
	public void EndCaptureItem()
	{
		m_isRendered = false;

		RenderTextureMng.Release( m_itemCaptureTex );
		if( m_part )
		{
			m_part.DestroyModel();
			Destroy( m_part );
		}

		if(m_avatar)
		{
			m_avatar.DestroyModels(false);
			Destroy(m_avatar);
		}

		// 解放
		if( m_itemUsed )
		{
			// The shared layer flag is cleared only if an item capture had taken it, so a running
			// avatar capture keeps its hold.
			m_used = false;
		}
		m_itemUsed = false;
		if( m_captureRoutine != null )
		{
			StopCoroutine( m_captureRoutine );
		}
		m_captureRoutine = null;
	}

	private IEnumerator CaptureItem( RenderTexture destTex, string id, bool isWeapon, bool isBoy = true, int category = 0 )
	{
		m_isRendered = false;

		while( m_used )
		{
			yield return null;
		}

		// Sets both flags, so EndCaptureItem knows to free the layer.
		m_used = true;
		m_itemUsed = true;

		m_itemCaptureTex = destTex;
		m_part = AvatarEquipmentPart.CreateInstance();
		m_part.SetLoadPriority( 30 );
		m_part.SetID( id, isWeapon, isBoy );
		m_part.StartCreate();

		// アバターモデル生成待ち
		while( !m_part.IsReady() )
		{
			yield return null;
		}

		// レイヤー変更
		GraphicsUtil.SetLayerRecursive( m_part.m_object, "capture" );

		Vector3 rot = new Vector3(0.0f, 0.0f, 0.0f);
		Vector3 offset = new Vector3(1, -0.5f, -750);
		Transform t = m_part.GetTransform();
		t.localScale = Vector3.one * 0.8f;
		t.localPosition = offset;
		t.localEulerAngles = rot;
		Animator animator = m_part.GetComponentInChildren<Animator>();
		if( animator != null )
		{
			animator.Play("Base Layer.Idle", 0, 0f);
		}

		// A positive category replaces the fixed placement with per-item position, angles and
		// offset, the position still shifted by the base offset.
		if (category > 0)
		{
			Vector3 pos = GacyaMng.instance.GetItemPosition(id, category);
			pos += offset;
			m_part.GetTransform().localPosition = pos;
			m_part.GetOffsetTransform().localEulerAngles = GacyaMng.instance.GetItemEularAngle(id, category);
			m_part.GetOffsetTransform().localPosition = GacyaMng.instance.GetItemOffset(id, category);
		}

		yield return null;

		float timer = 0.0f;

		// カメラはこちらを使用 ▼▼▼
		Camera cam = m_camera[(int)UICamera._Capture].GetComponent<Camera>();

		// 撮影開始
		for(;;)
		{
			// ライトの方向を統一
			Vector3 sunDir = (Vector3.up + Vector3.right + Vector3.forward).normalized;
			Scene.instance.UpdateSubLightingParameter(sunDir, sunDir, 12f, 0.8f);
			// レンダラーにあわせたキャプチャ設定
			cam.targetTexture = destTex;
			timer += Time.deltaTime;
			// 向きを回す
			rot.y = 90.0f + timer * 45.0f;
			// The model turns at 45 degrees per second from 90. After 2 seconds it is at 90 + 2 ×
			// 45 = 180 degrees.
			t.localRotation = Quaternion.Euler(rot);
			cam.Render(); // レンダーテクスチャにキャプチャする
			m_isRendered = true;
			// 一時停止
			yield return null;
		}
	}


	// リスト一覧よう
	private IEnumerator CaptureItems( RenderTexture destTex, string[] item_id )
	{
		m_isRendered = false;

		while( m_used )
		{
			yield return null;
		}

		m_used = true;
		m_itemUsed = true;

		m_itemCaptureTex = destTex;

		// 装備生成
		entityMember member = dbMember.instance.GetMember(1, 1);
		if (member == null)
			yield break;

		m_avatar = AvatarModel.CreateInstance();
		m_avatar.SetLoadPriority(30);
		m_avatar.SetKind("avatar_gacya");

		AvatarBase.AvatarInfo info = AvatarUtil.GetAvatarInfo(member.partynum, member.partyorder);
		string[] id = new string[item_id.Length];
		entityEquipment[] entity = new entityEquipment[item_id.Length];
		// The gender prefix is applied only to head, upper and lower parts. Weapon and shield use
		// the converted equipment ID.
		string prefix = ((info.sex == (int)eSEX.MALE) ? "plb_" : "plg_");
		for (int i = 0; i < item_id.Length; i++)
		{
			id[i] = AvatarUtil.GetEquipmentID(item_id[i]);
			entity[i] = dbEquipment.instance.Get(item_id[i]);

			switch (entity[i].position)
			{
				case eEQUIPMENT_PART.WEAPON: info.weapon.type = id[i]; break;
				case eEQUIPMENT_PART.SHIELD: info.shield.type = id[i]; break;
				case eEQUIPMENT_PART.HEAD: info.head.type = (prefix + entity[i].abId); break;
				case eEQUIPMENT_PART.UPPER: info.upper.type = (prefix + entity[i].abId); break;
				case eEQUIPMENT_PART.LOWER: info.lower.type = (prefix + entity[i].abId); break;
			}
		}
		m_avatar.SetFieldParent(AvatarMng.instance.root);
		m_avatar.SetParent(AvatarMng.instance.root);
		m_avatar.SetAvatarInfo(info);

		m_avatar.StartCreate();

		// アバターモデル生成待ち
		while( !m_avatar.IsReady() )
		{
			yield return null;
		}

		// レイヤー変更
		m_avatar.SetLayer( "capture" );

		Vector3 rot = new Vector3(0.0f, 0.0f, 0.0f);
		Transform t = m_avatar.GetTransform();
		t.localScale = Vector3.one * 0.5f;
		// Half scale and a lower y than single items, because the whole avatar is framed.
		t.localPosition = new Vector3(1, -0.8f, -750);
		t.localEulerAngles = rot;

		yield return null;

		float timer = 0.0f;

		// カメラはこちらを使用 ▼▼▼
		Camera cam = m_camera[(int)UICamera._Capture].GetComponent<Camera>();

		// 撮影開始
		for(;;)
		{
			// ライトの方向を統一
			Vector3 sunDir = (Vector3.up + Vector3.right + Vector3.forward).normalized;
			Scene.instance.UpdateSubLightingParameter(sunDir, sunDir, 12f, 0.8f);
			// レンダラーにあわせたキャプチャ設定
			cam.targetTexture = destTex;
			timer += Time.deltaTime;
			// 向きを回す
			rot.y = 300.0f + timer * 30.0f;
			// The avatar turns at 30 degrees per second from 300. After 2 seconds it is at 360
			// degrees.
			t.localRotation = Quaternion.Euler(rot);
			cam.Render(); // レンダーテクスチャにキャプチャする
			m_isRendered = true;
			// 一時停止
			yield return null;
		}
	}

	public bool IsCapture()
	{
		// Reports whether any avatar or item capture holds the capture layer.
		return m_used;
	}

	public bool usedCaptureLayer
	{
		// Lets outside code claim or release the same flag the capture routines wait on.
		set    { m_used = value; }
		get { return m_used; }
	}

	public bool IsRendered()
	{
		// Stays false until the current item capture has rendered at least once.
		return m_isRendered;
	}
}
