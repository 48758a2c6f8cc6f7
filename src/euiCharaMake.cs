/*
 * Runs a character-creation scene for up to three party avatars. It handles first-time creation
 * and, when saloonMode is set, restyling existing members. SceneMain creates the child UI scenes
 * and waits until they are initialised. SetVisible then starts WaitVisible, which picks the avatar
 * model, seeds m_desc from the member database or preset tables, and launches the AvatarUpdate
 * loop that pushes look changes to the 3D model. TouchNext and TouchBack move m_step, and window
 * open/close animations call OnEndWindowAnim to chain the next flow. Reaching END runs
 * EndSceneCor, which reconciles equipment and reports names and looks through the finish callback,
 * before FinalizeScene restores camera, music and scene mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.PartyUI.Extentions;

/// <summary>
/// Per-character state lives in parallel three-element arrays indexed 0..2, and every dbMember
/// lookup uses party 1 with member number index + 1.
/// </summary>
public class euiCharaMake : euiScene
{
	public const float SCREEN_HEIGHT = 960.0f;
	public const float SCREEN_WIDTH = 540.0f;
	public const string white = "[-]";
	public const string yellow = "[FFFF00]";
	public const string gray = "[696969]";
	public const string red = "[FF0000]";
	public const string decBtnPic1 = "create_btn_submit";
	public const string decBtnPic2 = "create_btn_submit_off";

	/// <summary>
	/// In saloon mode, SceneMain and WaitVisible skip waiting for the header and zoom scenes and
	/// wait for the avatar back panel instead. The sex-change equipment checks that write to the
	/// member database run only in this mode.
	/// </summary>
	public bool saloonMode;
	/// <summary>
	/// -1 means all three characters; 0..2 selects one. SetVisible turns any other value into -1.
	/// </summary>
	public sbyte onlyCharaNum;

	/// <summary>
	/// Declaration order matters: the code compares steps with &lt; and &gt;= and moves through the
	/// PARTS_* range with +1 and -1, so inserting or reordering members changes navigation.
	/// </summary>
	public enum STEP
	{
		NONE,
		SEX,
		LOOKS,
		PARTS_HAIR,
		PARTS_HAIR_COLOR,
		PARTS_FACE,
		PARTS_EYE_COLOR,
		PARTS_SKIN_COLOR,
		PARTS_ONEPOINT,
		NAME,
		CHECK,
		CHARA,
		END,
		END_BACK,
		ALL,
	}
	public STEP m_step = STEP.SEX;
	bool m_fadeFlag = false;

	private AvatarModel avatarModel;
	/// <summary>
	/// Index (0..2) of the character currently being edited; most per-character lookups in the
	/// update loop and touch handlers use it.
	/// </summary>
	public sbyte m_avaNum = 0;
	/// <summary>
	/// Preset look tables split by sex. SetAvatarDB fills them once, and the code takes entry 0 of
	/// the list for default equipment.
	/// </summary>
	public List<entityAvatarDefault> m_dbMan;
	public List<entityAvatarDefault> m_dbWoman;

	/// <summary>
	/// Evaluated once at construction, so later resolution changes are not reflected in the layout
	/// values derived from it.
	/// </summary>
	public Vector3 ScreenNow = new Vector3(uiUtil.screenWidth, uiUtil.screenHeight);
	public Vector3 WinBase = new Vector3(SCREEN_WIDTH, 500.0f);
	public Vector3 Scale = new Vector3(uiUtil.screenWidth/uiUtil.screenBaseWidth, euiLayoutBase.screenHeight/uiUtil.screenBaseHeight);
	public float ScaleMin = 1.0f;
	public Vector3 ScaleDiff = new Vector3(1.0f, 1.0f);
	public Vector3 WinScale = new Vector3(1,1);
	public Vector3 WinSize = new Vector3(0, 0);

	public STEP m_stepOld = STEP.SEX;

	/// <summary>
	/// m_desc is the look being edited and m_descOld is the last look pushed to the model, used for
	/// change detection. m_descStart is the member's saved look and equipment, and m_descStart2
	/// holds the looks restored by ResetStartAvatar.
	/// </summary>
	public AvatarBase.DESC[] m_desc = new AvatarBase.DESC[3];
	public AvatarBase.DESC[] m_descOld = new AvatarBase.DESC[3];
	public AvatarBase.DESC[] m_descStart = new AvatarBase.DESC[3];
	public AvatarBase.DESC[] m_descStart2 = new AvatarBase.DESC[3];
	/// <summary>
	/// m_nameOld keeps the name to restore on a reset, and m_nameStart is compared by ChangeCheck
	/// to detect renames.
	/// </summary>
	public string[] m_name = new string[3]{ string.Empty, string.Empty, string.Empty};
	public string[] m_nameOld = new string[3]{ string.Empty, string.Empty, string.Empty};
	public string[] m_nameStart = new string[3]{ string.Empty, string.Empty, string.Empty};
	/// <summary>
	/// True until InitAvatar has taken the database snapshot for that slot; it is cleared for all
	/// three only in all-character mode.
	/// </summary>
	public bool[] m_first = new bool[3]{ true, true, true};
	public bool[] m_rand = new bool[3]{ true, true, true};

	Camera m_cam = null;
	bool m_camEna = false;
	/// <summary>
	/// The -999 vector marks "not captured yet", so FinalizeScene restores the camera position only
	/// if CameraSet actually recorded one.
	/// </summary>
	Vector3 m_camPos = Vector3.one * -999;

	euiCharaMakeBack m_euiBack;
	euiCharaMakeHeader m_euiHeader;
	euiCharaMakeWindow m_euiWin;
	euiCharaMakeFlow m_euiFlow;
	euiCharaMakeName m_euiName;
	public euiCharaMakeZoom m_euiZoom;
	euiCharaMakeAvatarBack m_euiAvaBack;

	/// <summary>
	/// Receives the live m_name and m_desc arrays rather than copies, so later writes to them are
	/// visible to the receiver.
	/// </summary>
	public delegate void CBCharaMakeFinish(string[] name, AvatarBase.DESC[] desc);

	CBCharaMakeFinish cbFinish;
	public void SetCallbackFinish(CBCharaMakeFinish cb)
	{
		cbFinish = cb;
	}

	#region DISPOFF

	/// <summary>
	/// Captures the 3D camera and its original enabled state and position only on the first call,
	/// so the values FinalizeScene restores are the ones before this scene moved it.
	/// </summary>
	void CameraSet()
	{
		if(m_cam == null)
		{
			m_cam = SingletonMonoBehaviour<uiCameraMng>.instance.Get3DCamera();
			m_camEna =m_cam.enabled;
			m_camPos = m_cam.transform.localPosition;
		}
	}

	public void CharaDispOff()
	{
		CameraSet();
		// Hides the avatar by moving the camera away to (99, 99, 99) rather than disabling it;
		// CharaDisp moves it back to zero.
		m_cam.transform.localPosition = Vector3.one * 99.0f;
	}
	public void CharaDisp()
	{
		CameraSet();
		m_cam.enabled = true;
		m_cam.transform.localPosition = Vector3.zero;
	}

	System.Collections.IEnumerator endCor;

	/// <summary>
	/// endCor is never cleared, so the end sequence starts at most once per scene instance even if
	/// several close animations report END.
	/// </summary>
	public void EndSceneReady()
	{
		if(endCor == null)
		{
			endCor = EndSceneCor();
			CoroutineMng.Start(endCor);
		}
	}

	IEnumerator EndSceneCor()
	{
		// In saloon mode with no look or name change, the callback and the wait are skipped and
		// the scene just closes. Otherwise equipment is reconciled and the callback runs only if
		// the flow actually reached END.
		if(saloonMode && !ChangeCheck())//変更ない
		{}else
		{
			if(m_step >= STEP.END)
			{
				SetWeapon();
	
				if(cbFinish != null)
				{
					cbFinish(m_name, m_desc);
				}
			}

			// Holds the close until Earth.CharaMake reports no pending info update, so EndScene
			// does not run mid-update.
			while(Earth.CharaMake.IsUpdateInfo())
			{
				yield return null;
			}
		}

		m_euiWin.EndClose();
		EndScene();

		yield break;
	}

	/// <summary>
	/// Checks all three slots against the start snapshot. Only sex, face, hair, the three colours
	/// and the name count; type and equipment differences do not mark a change.
	/// </summary>
	bool ChangeCheck()
	{
		for(int n = 0; n < 3; n++)
		{
			if(m_descStart[n].sex != m_desc[n].sex)
			{	return true;		}
			if(m_descStart[n].face != m_desc[n].face)
			{	return true;		}
			if(m_descStart[n].hair != m_desc[n].hair)
			{	return true;		}
			if(m_descStart[n].hairColor != m_desc[n].hairColor)
			{	return true;		}
			if(m_descStart[n].skinColor != m_desc[n].skinColor)
			{	return true;		}
			if(m_descStart[n].eyeColor != m_desc[n].eyeColor)
			{	return true;		}
			if(m_nameStart[n] != m_name[n])
			{	return true;		}
		}
		return false;
	}
	#endregion
	#region EQUIP
	/*ウエポン変更*/
	void SetWeapon()
	{
		// Set when any dressup item is stripped, which decides whether one equipment update for
		// all three members is sent at the end.
		bool changeWeapon = false;
		for(int n = 0; n < 3; n++)
		{
			// The accessory slots are put back to the values from the start snapshot, undoing the
			// fixed accessory ids that SetDeskDefault and ResetStartAvatar write during editing.
			m_desc[n].SetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY1, m_descStart[n].GetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY1));
			m_desc[n].SetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY2, m_descStart[n].GetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY2));
			m_desc[n].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, m_desc[n].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY));
			m_desc[n].SetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR, m_desc[n].GetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR));
			m_desc[n].SetEquipmentItemId(eEQUIPMENT_SLOT.LEG, m_desc[n].GetEquipmentItemId(eEQUIPMENT_SLOT.LEG));
			m_desc[n].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A, m_desc[n].GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A));
			m_desc[n].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B, m_desc[n].GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B));
			// Dressup items are re-checked only for characters whose sex changed from the saved
			// one.
			if(m_descStart[n].sex != m_desc[n].sex)
			{
				if(saloonMode)//サロンモード時は変えるよ
				{
					entityMember check;
					// Member n + 1 of party 1 holds slot n's saved equipment; the loop walks every
					// slot from ACCESSORY1 up to, but not including, MAX.
					check = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, n + 1);
					for(eEQUIPMENT_SLOT i = eEQUIPMENT_SLOT.ACCESSORY1 ; i < eEQUIPMENT_SLOT.MAX ; ++i)
					{
						long uniqueId = check.GetDressupUniqueId(i);
						// A negative unique id means nothing is dressed in that slot, so there is
						// nothing to check.
						if(uniqueId < 0)	{	continue;	}
						
						// Every slot from WEAPON_A on is looked up under the WEAPON_B equipment
						// part; earlier slots cast the slot directly to a part. An item that fails
						// EquipSexCheck for the new sex is replaced by the slot's "none" id.
						if(i >= eEQUIPMENT_SLOT.WEAPON_A)
						{
							if(EquipSexCheck(m_desc[n].sex, SingletonMonoBehaviour<dbUser>.instance.GetEquipment(check.userid, eEQUIPMENT_PART.WEAPON_B, uniqueId).id))
							{
								continue;
							}
							check.SetDressupUniqueId(i, Equip.GetNoneUniqueId(i));
							changeWeapon = true;
						}else
						{
							if(EquipSexCheck(m_desc[n].sex, SingletonMonoBehaviour<dbUser>.instance.GetEquipment(check.userid, (eEQUIPMENT_PART)i, uniqueId).id ) )
							{
								continue;
							}
							check.SetDressupUniqueId(i, Equip.GetNoneUniqueId(i));
							changeWeapon = true;
						}
						
					}
				}
			}


		}

		// All three members are sent together, each built by CreateSendData from the member's
		// current database entry.
		if(changeWeapon && saloonMode)	
		{
			SingletonMonoBehaviour<SessionMng>.instance.CharacterChangeEquip(null ,CreateSendData(1), CreateSendData(2), CreateSendData(3));
		}
	}

	/// <summary>
	/// num is the 1-based member number. If the member is missing, a default-constructed parameter
	/// is returned instead of null, so callers can always pass the result on.
	/// </summary>
	public SessionMng.CharacterChangeEquipParameter CreateSendData(int num)
	{
		entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, num);
		if(member != null)
		{
			workObject workParam = member.CreateWorkEquipParamData();

			return SingletonMonoBehaviour<SessionMng>.instance.CreateEquip
			(
				member.characterId,
				member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.HEADGEAR),
				member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.BODY),
				member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.LEG),
				member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESSORY1),
				member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESSORY2),
				member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON_A),
				member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON_B),

				member.GetDressupUniqueId(eEQUIPMENT_SLOT.HEADGEAR),
				member.GetDressupUniqueId(eEQUIPMENT_SLOT.BODY),
				member.GetDressupUniqueId(eEQUIPMENT_SLOT.LEG),
				member.GetDressupUniqueId(eEQUIPMENT_SLOT.ACCESSORY1),
				member.GetDressupUniqueId(eEQUIPMENT_SLOT.ACCESSORY2),
				member.GetDressupUniqueId(eEQUIPMENT_SLOT.WEAPON_A),
				member.GetDressupUniqueId(eEQUIPMENT_SLOT.WEAPON_B),

				(int)workParam.hp, 
				(int)workParam.atk, 
				(int)workParam.def
			);
		}

		return new SessionMng.CharacterChangeEquipParameter();
	}

	/// <summary>
	/// Runs only when the sex changed. It first overwrites the saved body, head, leg and both
	/// weapon item ids with the edited ones, so later comparisons against m_descStart see the new
	/// items.
	/// </summary>
	void StartEquipUpdate(int num)
	{
		if(m_descStart[num].sex == m_desc[num].sex)
		{	return;			}

		m_descStart[num].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY));
		m_descStart[num].SetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR, m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR));
		m_descStart[num].SetEquipmentItemId(eEQUIPMENT_SLOT.LEG, m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.LEG));
		m_descStart[num].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A, m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A));
		m_descStart[num].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B, m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B));

		//DBにつける
		entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, num + 1);
		// Without a member entry, only the snapshot above is updated.
		if(member == null)	{	return;	}

		// Each slot whose edited item id equals the listed id gets equipment unique id 0 in the
		// member record; the two weapon slots share one id.
		if(m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY) == "ITME9003")//BODY
		{
			member.SetEquipmentUniqueId(eEQUIPMENT_SLOT.BODY, (long)0);
		}

		if(m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR) == "ITME9004")//HEAD
		{
			member.SetEquipmentUniqueId(eEQUIPMENT_SLOT.HEADGEAR, (long)0);
		}

		if(m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.LEG) == "ITME9005")//LEG
		{
			member.SetEquipmentUniqueId(eEQUIPMENT_SLOT.LEG, (long)0);
		}

		if(m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A) == "ITME9006")//RIGHT
		{
			member.SetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON_A, (long)0);
		}

		if(m_desc[num].GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B) == "ITME9006")//LEFT
		{
			member.SetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON_B, (long)0);
		}
	}
	#endregion
	#region INIT
	/// <summary>
	/// Teardown order: coroutines stop before the child scenes end, so nothing updates a scene that
	/// is already gone. The camera is restored before the top UI comes back, and scene mode is
	/// reset last.
	/// </summary>
	protected override void FinalizeScene()
	{
		m_isPlay = false;
		StopVisible();
		StopAvatarUpdate(true);

		if(m_euiBack != null)
		{
			m_euiBack.EndScene();
		}

		if(m_euiHeader != null)
		{
			m_euiHeader.EndScene();
		}

		if(m_euiWin != null)
		{
			m_euiWin.EndScene();
		}

		if(m_euiFlow != null)
		{
			m_euiFlow.EndScene();
		}

		if(m_euiName != null)
		{
			m_euiName.EndScene();
		}

		if(m_euiZoom != null)
		{
			m_euiZoom.EndScene();
		}

		if(m_euiAvaBack != null)
		{
			m_euiAvaBack.EndScene();
		}

		UnloadSprites(ref m_spriteList);

		SingletonMonoBehaviour<AvatarMng>.instance.EndEquipmentWindowAvatar(false);
		dispAvatar.SetDirty();

		// m_cam is set only if CameraSet ran, and its position is restored only when a real
		// position was captured.
		if(m_cam != null)
		{
			if(m_camPos != Vector3.one * -999)
			{
				m_cam.transform.localPosition = m_camPos;
			}
			m_cam.enabled = m_camEna;
		}

		PlayFlag = false;

		SingletonMonoBehaviour<nguiMng>.instance.DispTopUI(this);

		if(saloonMode)
		{
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMapScaleBar>();
		}

		//キャラ作りくん礼儀メモリ掃除
		SystemUtil.RunFullGC();

		// The music is popped only if WaitVisible pushed it, which keeps the BGM stack balanced.
		if(ChangeBGM)
		{	SingletonMonoBehaviour<SoundMng>.instance.PopBGM(true);		}


		// Destroy is deferred by Unity to the end of the frame, so the scene-mode reset below
		// still runs.
		Destroy(this.gameObject);

		if (Earth.UI.SceneMode == eUISceneMode.CharMake)
		{
			Earth.UI.SceneMode = eUISceneMode.Base;
		}
	}

	/// <summary>
	/// isInit stays false until the required child scenes report ready; WaitVisible waits on it
	/// before touching any avatar.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		m_isPlay = true;

		SingletonMonoBehaviour<nguiMng>.instance.DispOffTopUI(this);

		InitScale();

		// Load creates the child scenes, so the isInit waits below depend on it having run first.
		Load();

		while(!m_euiBack.isInit)
		{
			yield return null;
		}

		while(!m_euiWin.isInit)
		{
			yield return null;
		}

		// Input stays off until the first window open animation ends and OnEndWindowAnim
		// re-enables it.
		MainWinTouchActive(false);


		// Header and zoom are still created by Load in saloon mode, but their readiness is only
		// awaited outside it.
		if(!saloonMode)
		{
			while(!m_euiHeader.isInit)
			{
				yield return null;
			}

			while(!m_euiZoom.isInit)
			{
				yield return null;
			}
		}

		isInit = true;

		yield break;
	}

	/// <summary>
	/// Each child scene is created only if missing, and m_parent is set before StartScene so the
	/// child can call back into this scene while starting.
	/// </summary>
	void Load()
	{
		if(m_euiBack == null)
		{
			m_euiBack = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMakeBack>();
			m_euiBack.m_parent = this;
			m_euiBack.StartScene();
		}

		if(m_euiHeader == null)
		{
			m_euiHeader = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMakeHeader>();
			m_euiHeader.m_parent = this;
			m_euiHeader.StartScene();
		}

		if(m_euiWin == null)
		{
			m_euiWin = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMakeWindow>();
			m_euiWin.m_parent = this;
			m_euiWin.StartScene();
		}
		if(m_euiFlow == null)
		{
			m_euiFlow = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMakeFlow>();
			m_euiFlow.m_parent = this;
			m_euiFlow.StartScene();
		}
		if(m_euiName == null)
		{
			m_euiName = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMakeName>();
			m_euiName.m_parent = this;
			m_euiName.StartScene();
		}
		if(m_euiZoom == null)
		{
			m_euiZoom = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMakeZoom>();
			m_euiZoom.m_parent = this;
			m_euiZoom.StartScene();
		}
		if(m_euiAvaBack == null)
		{
			m_euiAvaBack = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMakeAvatarBack>();
			m_euiAvaBack.m_parent = this;
			m_euiAvaBack.StartScene();

			// Wired here rather than at window creation because the avatar back panel is created
			// last; m_euiWin must already exist at this point.
			m_euiWin.m_avaBack = m_euiAvaBack;
		}
	}

	List<string> m_spriteList = new List<string>();
	/// <summary>
	/// The first request for a sprite loads it and remembers the name so FinalizeScene can unload
	/// it. Repeat requests only change its load priority, so a sprite is never loaded twice.
	/// </summary>
	public void LoadSpr(string sprite, int pri)
	{
		if(!m_spriteList.Contains(sprite))
		{
			LoadSprite(sprite, pri);
			m_spriteList.Add(sprite);
		}else
		{
			euiLayoutBase.ChangeSpriteLoadPriority(sprite, pri);
		}
	}

	#endregion
	#region VISIBLE

	public override bool IsActive()
	{
		return m_visible;
	}

	/// <summary>
	/// Repeated calls with the same value are ignored; hiding ends the scene instead of just hiding
	/// it.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if(visible == m_visible)
		{	return;		}

		if(visible)
		{
			// Example: onlyCharaNum 5 or -3 becomes -1, so the scene falls back to editing all
			// three characters.
			if(onlyCharaNum < 0 || onlyCharaNum > 2)
			{
				onlyCharaNum = -1;
			}
			StartVisible(onlyCharaNum);
		}
		else
		{
			EndScene();
		}
		m_visible = visible;
	}

	IEnumerator WaitVisibleCol;

	/// <summary>
	/// The guard stops a second WaitVisible while one is running; WaitVisible clears the field
	/// itself when it finishes, and StopVisible clears it when cancelling.
	/// </summary>
	void StartVisible(sbyte num = -1)
	{
		if(WaitVisibleCol == null)
		{
			WaitVisibleCol = WaitVisible(num);
			CoroutineMng.Start(WaitVisibleCol);
		}
	}

	void StopVisible()
	{
		if(WaitVisibleCol != null)
		{
			CoroutineMng.Stop(WaitVisibleCol);
			WaitVisibleCol = null;
		}
	}

	/// <summary>
	/// ChangeBGM records whether BGM was pushed, so FinalizeScene pops only what was pushed.
	/// PlayFlag is what IsPlay reports and stays true from WaitVisible until teardown.
	/// </summary>
	bool ChangeBGM = false;
	bool PlayFlag = false;
	/// <summary>
	/// num is the character to restart, or a negative value to open the all-character view. The
	/// coroutine waits for the child scenes, init and member 1's data before it picks and seeds the
	/// avatar.
	/// </summary>
	IEnumerator WaitVisible(sbyte num)
	{
		PlayFlag = true;

		// A non-forced stop lets an avatar update already in progress finish before the loop ends.
		StopAvatarUpdate(false);

		CharaDispOff();

		while(m_euiBack == null)
		{
			yield return null;
		}
		// Raised priorities are set as soon as each scene exists, before it finishes initialising.
		m_euiBack.m_pri = 10;
		while(m_euiWin == null)
		{
			yield return null;
		}
		m_euiWin.m_pri = 10;

		if(!saloonMode)
		{
			while(m_euiHeader == null)
			{
				yield return null;
			}
			m_euiHeader.m_pri = 10;
			while(m_euiZoom == null)
			{
				yield return null;
			}
			m_euiZoom.m_pri = 10;
		}else
		{
			while(m_euiAvaBack == null)
			{
				yield return null;
			}
			m_euiAvaBack.m_pri = 10;
		}

		while(!isInit)
		{
			yield return null;
		}

		while(SingletonMonoBehaviour<dbMember>.instance.GetMember(1, 1) == null)
		{
			yield return null;
		}
		SystemUtil.RunFullGC();
		countGC = 0;


		// The 0.4 s pause applies only when a specific character is restarted.
		if(num >= 0)
		{
			yield return new WaitForSeconds(0.4f);
		}
		

		if(num < 0)
		{
			m_avaNum = 0;
		}else
		{
			m_avaNum = num;
		}

		avatarModel = null;

		m_euiWin.m_avaNum = m_avaNum;//剣の位置変更とかの為

		// Saloon mode shows the party avatar at m_avaNum, while creation uses the shared equipment
		// avatar; polling continues each frame until the manager returns one.
		while(avatarModel == null)
		{
			if(saloonMode)
			{
				avatarModel = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(m_avaNum);
			}else
			{
				avatarModel = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
			}
			if(avatarModel == null)
			{
				yield return null;
			}
		}
		// The model starts fully transparent and appears only when AvatarUpdate fades it in.
		avatarModel.SetFixedAlpha(0.0f);
		avatarModel.SetDispMode(AvatarModel.DispMode.CharaMake);

		InitAvatar();

		//キャラ作りの時
		if(!saloonMode || num < 0)
		{
			// Creation music plays unless this is a saloon restart of a single character.
			SingletonMonoBehaviour<SoundMng>.instance.PushBGM("bgmCHARACTER_MAKE", false, 1100);
			ChangeBGM = true;
		}

		// Opening all three characters without a restart index lands on the overview step CHARA
		// without the update loop. Any other case begins editing at SEX and starts AvatarUpdate.
		if(onlyCharaNum == -1 && num < 0)
		{
			m_step = STEP.CHARA;
			m_stepOld = STEP.CHARA;
		}else
		{
			m_step = STEP.SEX;
			m_stepOld = STEP.SEX;
			StartAvatarUpdate();
		}

		m_euiBack.Disp();
		
		m_euiWin.StartChangeFlow(true);

		// Clearing the handle lets StartVisible run again later, for example from Restart.
		WaitVisibleCol = null;
		yield break;
	}

	/// <summary>
	/// Rebuilds one character from scratch. The step goes back to SEX, the current name is kept in
	/// m_nameOld so ResetStartAvatar can restore it, and WaitVisible is restarted for that index.
	/// </summary>
	public void Restart(sbyte num)
	{
		//再生成の時
		MainWinTouchActive(false);
		
		m_step = STEP.SEX;
		m_stepOld = STEP.SEX;
		m_euiWin.CloseCharaWindow();

		m_nameOld[num] = m_name[num];

		m_euiName.InitInput(num);
		
		StopVisible();
		StartVisible(num);

		// Written after StartVisible returns; the item id is later compared by StartEquipUpdate
		// and reset by ResetStartAvatar.
		m_desc[num].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, "ITME9003");
	}

	public override bool IsPlay()
	{
		return PlayFlag;
	}
	#endregion
	#region SCALE
	/// <summary>
	/// Worked example: Scale (1.2, 1.0) gives ScaleMin 1.0 and ScaleDiff (1.2, 1). With ScreenNow
	/// (648, 960), WinSize becomes (648, 960) and WinScale becomes (648/540, 960/500) = (1.2,
	/// 1.92).
	/// </summary>
	void InitScale()
	{
		ScaleMin = Scale.x;
		if(Scale.x > Scale.y)
		{
			ScaleMin = Scale.y;
		}

		ScaleDiff = new Vector3(1, 1);
		//コレくらいのスケール
		if(Scale.x > Scale.y)
		{
			ScaleDiff.x += Mathf.Abs(Scale.x - Scale.y);
		}
		else
		{
			ScaleDiff.y += Mathf.Abs(Scale.x - Scale.y);
		}

		// Dividing by ScaleMin expresses the screen size in this scene's local units, since its
		// transform is scaled uniformly by ScaleMin below.
		WinSize.y = ScreenNow.y / ScaleMin;
		WinScale.y = WinSize.y / WinBase.y;
		WinSize.x = ScreenNow.x / ScaleMin;
		WinScale.x = WinSize.x / WinBase.x;

		m_transform.localScale = new Vector3(ScaleMin, ScaleMin);
	}
	#endregion
	#region AVATAR_SET
	/// <summary>
	/// Runs on every WaitVisible. Database snapshots are taken once per slot, but the look defaults
	/// in m_descStart2 are refreshed each time from the current m_desc.
	/// </summary>
	void InitAvatar()
	{
		CharaDispOff();

		SetAvatarDB();
		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarZoom(0);

		//先にスタートになる
		if(m_first[0])
		{
			// ResetAvatr must come before CopyStartAvatar, because it replaces m_descStart with a
			// fresh DESC that would wipe anything copied earlier.
			ResetAvatr(0);
			CopyStartAvatar(0);
		}
		CopyStartAvatar2(0);

		if(m_first[1])
		{
			ResetAvatr(1);
			CopyStartAvatar(1);
		}

		CopyStartAvatar2(1);
		
		if(m_first[2])
		{
			ResetAvatr(2);
			CopyStartAvatar(2);
		}

		CopyStartAvatar2(2);

		// In single-character mode the m_first flags stay true, so the next visit rereads that
		// slot from the database.
		if(onlyCharaNum == -1)
		{
			for(int i = 0 ; i < 3 ; i++)
			{
				m_first[i] = false;
				m_euiAvaBack.PanelSet(i, true, m_name[i]);
			}
		}

		m_fadeFlag = true;

		m_euiZoom.ResetZoom();

		// Name input is initialised for the character being edited, after m_name may have been
		// refilled from the database.
		m_euiName.InitInput(m_avaNum);
	}

	/// <summary>
	/// Builds fresh current, old and start descriptors for one slot, then fills the current one
	/// from the member database through SetDeskDefault.
	/// </summary>
	void ResetAvatr(int avaNum)
	{
		m_desc[avaNum] = new AvatarBase.DESC
		(
			"plb_0000",
			1,
			0,
			0,
			0,
			0,
			0,
			new string[7]{ string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty },
			false
		);
		
		m_descOld[avaNum] = new AvatarBase.DESC
		(
			"plb_0000",
			1,
			0,
			0,
			0,
			0,
			0,
			new string[7]{ string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty },
			false
		);

		// Sex 0 matches neither value the code uses (1 and 2), so the next CheckAvatarUpdate
		// always reports a change and the model reloads.
		m_descOld[avaNum].sex = 0;

		// SetDeskDefault may overwrite m_name, so m_nameOld is captured only afterwards.
		SetDeskDefault(avaNum, false);

		m_nameOld[avaNum] = m_name[avaNum];
		m_descStart[avaNum] = new AvatarBase.DESC
		(
			"plb_0000",
			1,
			0,
			0,
			0,
			0,
			0,
			new string[7]{ string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty },
			false
		);
	}

	void SetAvatarDB()
	{
		// Built only once; a non-null list from an earlier visit is reused.
		if (m_dbMan != null || m_dbWoman != null)	{	return;	}

		m_dbMan = new List<entityAvatarDefault>();
		m_dbWoman = new List<entityAvatarDefault>();

		//初期装備
		int allCount = SingletonMonoBehaviour<dbAvatarDefault>.instance.GetCount();
		int Max = 0;
		while(Max < allCount)
		{
			Max++;
			string id = string.Empty;
			// Ids run AVDE_0001, AVDE_0002, and so on, zero-padded to four digits; Max 12 gives
			// "AVDE_0012".
			id = "AVDE_" + string.Format("{0:0000}", Max);
			// The scan stops at the first missing id even if the count promised more entries.
			if(!SingletonMonoBehaviour<dbAvatarDefault>.instance.Is(id))
			{	break;	}
			entityAvatarDefault data = SingletonMonoBehaviour<dbAvatarDefault>.instance.Get(id);
			// Only scene 0 entries are kept; sex 1 goes to the men's list and every other value to
			// the women's list.
			if(data.scene == 0)
			{
				if(data.sex == 1)
				{
					m_dbMan.Add(data);
				}else
				{
					m_dbWoman.Add(data);
				}
			}
		}
	}

	public IEnumerator m_AvatarUpdateCor;

	/// <summary>
	/// Any previous loop or pending stop is cancelled immediately, so at most one AvatarUpdate runs
	/// at a time.
	/// </summary>
	void StartAvatarUpdate()
	{
		StopAvatarUpdate(true);
	
		if(m_AvatarUpdateCor == null)
		{
			m_AvatarUpdateCor = AvatarUpdate();
			CoroutineMng.Start(m_AvatarUpdateCor);
		}
	}

	IEnumerator m_StopAvatarUpdateCor;
	/// <summary>
	/// forced cancels at once and clears both flags. Otherwise, if an update is pending or being
	/// applied, stopping is handed to StopAvatarUpdateCor so the model is not left half-updated; if
	/// not, the loop stops right away.
	/// </summary>
	public void StopAvatarUpdate(bool forced)
	{
		if(forced)
		{
			if(m_AvatarUpdateCor != null)
			{
				CoroutineMng.Stop(m_AvatarUpdateCor);
			}

			m_AvatarUpdateCor = null;

			if(m_StopAvatarUpdateCor != null)
			{
				CoroutineMng.Stop(m_StopAvatarUpdateCor);
			}

			m_StopAvatarUpdateCor = null;
			m_avatarUpdateFlag = false;
			m_avatarUpdateNow = false;

		}else
		{
			if(m_StopAvatarUpdateCor == null)
			{
				if(m_avatarUpdateFlag || m_avatarUpdateNow)
				{
					m_StopAvatarUpdateCor = StopAvatarUpdateCor();
					CoroutineMng.Start(m_StopAvatarUpdateCor);
				}else
				{
					CoroutineMng.Stop(m_AvatarUpdateCor);
					m_AvatarUpdateCor = null;
					m_StopAvatarUpdateCor = null;
				}
			}
		}
	}


	/// <summary>
	/// Waits until neither a pending nor an in-progress update remains, then stops the loop and
	/// clears every handle so StartAvatarUpdate can start a fresh one.
	/// </summary>
	IEnumerator StopAvatarUpdateCor()
	{
		//停止する
		
		if(m_AvatarUpdateCor != null)
		{
		
			while(m_avatarUpdateFlag || m_avatarUpdateNow)
			{
				yield return null;
			}
			//止まる
			CoroutineMng.Stop(m_AvatarUpdateCor);
		}

		m_avatarUpdateFlag = false;
		m_avatarUpdateNow = false;

		m_AvatarUpdateCor = null;
		m_StopAvatarUpdateCor = null;

		yield break;
	}


	/// <summary>
	/// m_avatarUpdateFlag means a look change was detected but not yet pushed; m_avatarUpdateNow
	/// means a push is under way and the model is not ready yet.
	/// </summary>
	bool m_avatarUpdateFlag = false;
	bool m_avatarUpdateNow = false;
	/// <summary>
	/// Counts applied updates so the loop can force a full collection after roughly a hundred of
	/// them.
	/// </summary>
	int countGC = 0;
	/// <summary>
	/// Runs until stopped. It readies the model, then each frame detects changes, pushes them when
	/// the model is idle, and fades the avatar in when a fade is requested.
	/// </summary>
	IEnumerator AvatarUpdate()
	{
		m_avatarUpdateFlag = false;
		m_avatarUpdateNow = false;

		CharaDispOff();

		while(avatarModel == null)
		{
			yield return null;
		}
		// Load priority is 10 while the model loads or applies a change and 20 when idle.
		avatarModel.SetLoadPriority(10);

		while(!avatarModel.IsReady())
		{
			yield return null;
		}
		avatarModel.SetLoadPriority(20);

		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarIndex(m_avaNum);
		
		//再動作
		SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.Hidden);
		// Switching to Hidden and back to CharaMake makes the manager reapply the display mode for
		// the newly selected index.
		SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.CharaMake);

		SingletonMonoBehaviour<AvatarMng>.instance.SetupEquipmentWindowAvatar(false, 0.5f);
		// Centres the avatar horizontally and places it 85 scaled units above the screen's
		// vertical middle.
		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarCenter(ScreenNow.x / 2, ScreenNow.y / 2 - euiLayoutBase.screenScale * 85);

		//Wait Change
		while(true)
		{
			// A detected change stays latched until it can be applied, so changes made while the
			// model is busy are not lost.
			if(!m_avatarUpdateFlag)
			{
				m_avatarUpdateFlag = CheckAvatarUpdate();
			}

			// The push waits until the model is ready and not processing, so changes are never
			// sent mid-load.
			if(m_avatarUpdateFlag && avatarModel.IsReady() && !avatarModel.IsProcessing())
			{
				avatarModel.SetLoadPriority(10);

				// Zoom touches are blocked while the model rebuilds and are re-enabled once it
				// reports ready again.
				m_euiZoom.SetEnabledColliders(false);
				m_avatarUpdateFlag = false;
				m_avatarUpdateNow = true;
				
				SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarDesc(m_desc[m_avaNum]);

				//透明になってるの
				if(m_step == STEP.SEX ||  m_step == STEP.LOOKS)
				{	
					// During SEX and LOOKS each rebuild starts invisible and is faded in by the
					// block below.
					SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarAlpha(0);
					m_fadeFlag = true;
				}

				// GC runs when the counter exceeds 100 before incrementing, so after a reset it
				// fires again on roughly every hundredth applied update.
				if(countGC > 100)
				{
					SystemUtil.RunFullGC();
					countGC = 0;
				}
				countGC++;
			}
			
			// Once the model is ready again, the applied change is complete and the idle priority
			// returns.
			if(!m_avatarUpdateFlag && avatarModel.IsReady())
			{
				m_euiZoom.SetEnabledColliders(true);
				avatarModel.SetLoadPriority(20);
				m_avatarUpdateNow = false;
			}

			//フェードイン
			if(!m_avatarUpdateFlag && m_fadeFlag && avatarModel.IsReady() && m_StopAvatarUpdateCor == null)
			{
				// The fade is skipped while a graceful stop is pending. CharaDisp runs after the
				// 0.3 s wait so the camera comes back into view during the fade.
				SingletonMonoBehaviour<AvatarMng>.instance.StartFadeInEquipmentAvatar();
				yield return new WaitForSeconds(0.3f);
				CharaDisp();
				m_fadeFlag = false;
			}
			
			// Yields one frame per iteration.
			yield return 0;
		}
	}

	/// <summary>
	/// Compares only the character at m_avaNum and copies each differing field into m_descOld, so
	/// each change is reported once. Among the equipment slots, only BODY is compared.
	/// </summary>
	bool CheckAvatarUpdate()
	{
		bool ret = false;

		if(m_descOld[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY) != m_desc[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY))
		{
			m_descOld[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, m_desc[m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY));
			ret = true;
		}

		if(m_descOld[m_avaNum].sex != m_desc[m_avaNum].sex)
		{
			m_descOld[m_avaNum].sex = m_desc[m_avaNum].sex;
			ret = true;
		}

		if(m_descOld[m_avaNum].face != m_desc[m_avaNum].face)
		{
			m_descOld[m_avaNum].face = m_desc[m_avaNum].face;
			ret = true;
		}

		if(m_descOld[m_avaNum].hair != m_desc[m_avaNum].hair)
		{
			m_descOld[m_avaNum].hair = m_desc[m_avaNum].hair;
			ret = true;
		}

		if(m_descOld[m_avaNum].hairColor != m_desc[m_avaNum].hairColor)
		{
			m_descOld[m_avaNum].hairColor = m_desc[m_avaNum].hairColor;
			ret = true;
		}

		if(m_descOld[m_avaNum].skinColor != m_desc[m_avaNum].skinColor)
		{
			m_descOld[m_avaNum].skinColor = m_desc[m_avaNum].skinColor;
			ret = true;
		}

		if(m_descOld[m_avaNum].eyeColor != m_desc[m_avaNum].eyeColor)
		{
			m_descOld[m_avaNum].eyeColor = m_desc[m_avaNum].eyeColor;
			ret = true;
		}

		return ret;
	}

	/// <summary>
	/// Copies the member's saved looks and every equipment slot into the start snapshot. A missing
	/// member leaves the snapshot as ResetAvatr created it.
	/// </summary>
	void CopyStartAvatar(int avaNum)
	{
		entityMember data = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, avaNum+1);
		if(data == null)	{	return;	}

		m_descStart[avaNum].sex = data.avatarDesc.sex;
		m_descStart[avaNum].type = data.avatarDesc.type;
		m_descStart[avaNum].hair = data.avatarDesc.hair;
		m_descStart[avaNum].face = data.avatarDesc.face;
		m_descStart[avaNum].hairColor = data.avatarDesc.hairColor;
		m_descStart[avaNum].skinColor = data.avatarDesc.skinColor;
		m_descStart[avaNum].eyeColor = data.avatarDesc.eyeColor;
		m_descStart[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY1,	data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY1));
		m_descStart[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY2,	data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY2));
		m_descStart[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY,	data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.BODY));
		m_descStart[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR,	data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR));
		m_descStart[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.LEG,	data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.LEG));
		m_descStart[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A,	data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A));
		m_descStart[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B,	data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B));
		// The start name comes from m_name, which SetDeskDefault has just refreshed from the
		// database.
		m_nameStart[avaNum] = m_name[avaNum];
	}

	//デフォルト保存用
	void CopyStartAvatar2(int avaNum)
	{
		// Copies the looks only (sex, type, hair, face, colours); no equipment is copied.
		m_descStart2[avaNum].sex = m_desc[avaNum].sex;
		m_descStart2[avaNum].type = m_desc[avaNum].type;
		m_descStart2[avaNum].hair = m_desc[avaNum].hair;
		m_descStart2[avaNum].face = m_desc[avaNum].face;
		m_descStart2[avaNum].hairColor = m_desc[avaNum].hairColor;
		m_descStart2[avaNum].skinColor = m_desc[avaNum].skinColor;
		m_descStart2[avaNum].eyeColor = m_desc[avaNum].eyeColor;
	}


	/// <summary>
	/// With EquipOnly false, looks are restored from m_descStart2 and the name from m_nameOld;
	/// either way equipment is reset. In saloon mode, body goes back to the saved item except when
	/// EquipOnly is true, where it uses the fixed body id. During creation, head and leg come from
	/// entry 0 of the preset list for the character's sex.
	/// </summary>
	public void ResetStartAvatar(int avaNum, bool EquipOnly)
	{
		if(!EquipOnly)
		{
			m_desc[avaNum].sex = m_descStart2[avaNum].sex;
			m_desc[avaNum].type = m_descStart2[avaNum].type;
			m_desc[avaNum].hair = m_descStart2[avaNum].hair;
			m_desc[avaNum].face = m_descStart2[avaNum].face;
			m_desc[avaNum].hairColor = m_descStart2[avaNum].hairColor;
			m_desc[avaNum].skinColor = m_descStart2[avaNum].skinColor;
			m_desc[avaNum].eyeColor = m_descStart2[avaNum].eyeColor;
			m_name[avaNum] = m_nameOld[avaNum];
		}
		
		m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY1,	"ITME9001");
		m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY2,	"ITME9002");
		if(saloonMode)
		{
			
			if(EquipOnly)
			{
				m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY,	"ITME9003");
			}
			else
			{
				m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY,	m_descStart[avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY));
			}
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR,	m_descStart[avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.LEG,  m_descStart[avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.LEG));
		}else
		{
			//キャラ作りは決まった
			List<entityAvatarDefault> dbAvatar = m_dbMan;
			// The list is chosen after the sex may have been restored above, so the defaults match
			// the restored sex.
			if(m_desc[avaNum].sex == 2)	{	dbAvatar = m_dbWoman;	}

			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, "ITME9003");
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR, Item.GetItemId(dbAvatar[0].upper.id));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.LEG, Item.GetItemId(dbAvatar[0].lower.id));
	}
		// Weapons are taken from the start snapshot of m_avaNum, the character currently being
		// edited, rather than from avaNum.
		m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A,	m_descStart[(int)m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A));
		m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B,	m_descStart[(int)m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B));

		// Clearing sex in m_descOld of m_avaNum forces CheckAvatarUpdate to report a change, so
		// the model reloads.
		m_descOld[(int)m_avaNum].sex = 0;//サロンの時性別切替で強制アバター変更
	}

	/// <summary>
	/// Three sources for the looks: random is true, num is a preset index into the sex-matched
	/// list, or neither, which reads the member database. num must be below that list's length.
	/// </summary>
	public void SetDeskDefault(int avaNum, bool random = false, int num = -1)
	{
		// The list is picked from the sex before a preset is applied, so num indexes the list of
		// the current sex even if the preset changes it.
		List<entityAvatarDefault> dbAvatar = m_dbMan;
		if(m_desc[avaNum].sex == 2)
		{		dbAvatar = m_dbWoman;	}

		if(random)
		{
			// Random.Range with int arguments excludes the maximum, so hair, hair colour, face and
			// eye colour fall in 0..7 and skin colour in 0..3.
			m_desc[avaNum].hair = UnityEngine.Random.Range(0, 8);
			m_desc[avaNum].hairColor = UnityEngine.Random.Range(0, 8);
			m_desc[avaNum].face = UnityEngine.Random.Range(0, 8);
			m_desc[avaNum].eyeColor = UnityEngine.Random.Range(0, 8);
			m_desc[avaNum].skinColor = UnityEngine.Random.Range(0, 4);
		}

		// A missing member ends the method here, leaving the earlier values, the equipment and the
		// type untouched.
		if(!random && num < 0)
		{
			entityMember data = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, avaNum+1);
			if(data == null)	{	return;	}
			m_desc[avaNum].sex = data.avatarDesc.sex;
			m_desc[avaNum].hair = data.avatarDesc.hair;
			m_desc[avaNum].face = data.avatarDesc.face;
			m_desc[avaNum].hairColor = data.avatarDesc.hairColor;
			m_desc[avaNum].skinColor = data.avatarDesc.skinColor;
			m_desc[avaNum].eyeColor = data.avatarDesc.eyeColor;
			//ネームは初期化してはいけない
			if(saloonMode || onlyCharaNum != avaNum)
			{
				// The saved name is loaded except when this is the single character being newly
				// created, whose name starts empty.
				m_name[avaNum] = data.name;
			}else
			{
				m_name[avaNum] = string.Empty;
			}
			
		}

		// Example: num 2 copies the third entry of the chosen list, mapping its hairColorType,
		// skinColorType and decalColorType onto the three colour fields.
		if(num >= 0)
		{
			m_desc[avaNum].sex = dbAvatar[num].sex;
			m_desc[avaNum].hair = dbAvatar[num].hair;
			m_desc[avaNum].face = dbAvatar[num].face;
			m_desc[avaNum].hairColor = dbAvatar[num].hairColorType;
			m_desc[avaNum].skinColor = dbAvatar[num].skinColorType;
			m_desc[avaNum].eyeColor = dbAvatar[num].decalColorType;
		}

		m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY1, "ITME9001");//やめたくなったときそのまま残してあげる
		m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY2, "ITME9002");

		// In saloon mode, equipment is copied from the member only in database mode; random and
		// preset picks keep the current items. During creation every equipment slot comes from
		// entry 0 of the preset list.
		if(saloonMode)
		{
			entityMember data = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, avaNum+1);
			if(data == null)	{	return;	}
			if(!random && num < 0){
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.BODY));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR, data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.LEG, data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.LEG));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A, data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B, data.avatarDesc.GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B));
			}
		}else
		{
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, "ITME9003");
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.HEADGEAR, Item.GetItemId(dbAvatar[0].upper.id));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.LEG, Item.GetItemId(dbAvatar[0].lower.id));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_A, Item.GetItemId(dbAvatar[0].accessory1.id));
			m_desc[avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON_B, Item.GetItemId(dbAvatar[0].accessory2.id));
		}

		// The model type follows sex: 2 selects "plg_0000" and every other value "plb_0000".
		if(m_desc[avaNum].sex == 2)
		{
			m_desc[avaNum].type = "plg_0000";
		}else
		{
			m_desc[avaNum].type = "plb_0000";
		}
	}

	/// <summary>
	/// Checks the character at m_avaNum. It returns true as soon as any saved equipment item cannot
	/// be worn with the edited sex, and false when every slot from ACCESSORY1 up to MAX passes.
	/// </summary>
	public bool HadakaCheck(int avaNum)
	{
		eEQUIPMENT_SLOT partType;
		for (partType = eEQUIPMENT_SLOT.ACCESSORY1 ; partType < eEQUIPMENT_SLOT.MAX ; ++partType)
		{
			string itemId = m_descStart[(int)m_avaNum].GetEquipmentItemId(partType);
			if(!EquipSexCheck(m_desc[(int)m_avaNum].sex, itemId))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Unknown ids pass. An item restricted to a sex (data.sex &gt; 0) fails only for the other
	/// sex: sex 1 against data.sex 2 gives false, while data.sex 0 passes for both.
	/// </summary>
	public bool EquipSexCheck(int sex, string id)
	{
		string hash = Item.GetItemId(id);
		
		if (SingletonMonoBehaviour<dbEquipment>.instance.Is(hash))
		{
			entityEquipment data = SingletonMonoBehaviour<dbEquipment>.instance.Get(hash);
			if(sex != data.sex && data.sex > 0)
			{
				return false;
			}
		}

		return true;
	}
	#endregion
	#region CALLBACK

	/// <summary>
	/// flow is forwarded to the header's flow change only when showing; the header may be absent.
	/// </summary>
	public void DispHeaderWindow(bool disp, int flow = 0)
	{
		if(m_euiHeader == null)	{	return;	}

		if(disp)
		{
			m_euiHeader.Disp();
			m_euiHeader.StartChangeFlow(flow);
		}else
		{
			m_euiHeader.DispOff();
		}
	}

	public void DispNameWindow(bool disp, int move = 1)
	{
		if(m_euiName == null)	{	return;	}

		if(disp)
		{
			m_euiName.StartChangeFlow(true);
		}else
		{
			m_euiName.StartChangeFlow(false);
		}
	}

	/// <summary>
	/// Labels are refreshed before showing so the flow display matches the current step.
	/// </summary>
	public void DispFlowWindow(bool disp)
	{
		if(disp)
		{
			m_euiFlow.SetLabelFlow();
			m_euiFlow.Disp();
		}else
		{
			m_euiFlow.DispOff();
		}
	}

	/// <summary>
	/// Window animations report back here. Open tags re-enable touch and show the zoom bar except
	/// on NAME and CHARA; close tags start the next flow or end the scene.
	/// </summary>
	public void OnEndWindowAnim(GameObject obj, string tag)
	{
		if(tag == "open" || tag == "open1" || tag == "open2" || tag == "open3")
		{
			MainWinTouchActive(true);
			if(m_step != STEP.NAME && m_step != STEP.CHARA)
			{
				if(!m_euiZoom.IsActive())
				{	m_euiZoom.Disp();	}
			}else
			{
				if(m_euiZoom.IsActive())
				{	m_euiZoom.DispOff();	}
			}
		}

		if(tag == "close" || tag == "close1" || tag == "close2" || tag == "close3")
		{
			// Only steps strictly between NONE and END open a new window; END and END_BACK fall
			// through to EndSceneReady.
			if(STEP.NONE < m_step && m_step < STEP.END)
			{
				m_euiWin.StartChangeFlow(true);
			}

			if(m_step == STEP.NAME || m_step == STEP.CHARA)
			{
				m_euiZoom.DispOff();
			}

			//パーティークラスへ
			if(m_step >= STEP.END)
			{
				EndSceneReady();
			}
		}
	}

	/// <summary>
	/// Forward chain: SEX to LOOKS to NAME to CHECK, then CHARA, or END in single-character mode;
	/// CHARA goes to END. Each if tests m_step, not buf, so only one rule applies per touch.
	/// </summary>
	public void TouchNext(GameObject obj)
	{
		STEP buf = m_step;

		if(m_step == STEP.SEX)
		{
			buf = STEP.LOOKS;
		}

		if(m_step == STEP.LOOKS)
		{
			buf = STEP.NAME;
		}

		// Parts steps advance one at a time up to PARTS_SKIN_COLOR. Example: PARTS_EYE_COLOR goes
		// to PARTS_SKIN_COLOR, while PARTS_SKIN_COLOR and PARTS_ONEPOINT both return to LOOKS.
		if(m_step >= STEP.PARTS_HAIR && m_step <= STEP.PARTS_ONEPOINT)
		{
			buf = m_step + 1;
			if(m_step > STEP.PARTS_EYE_COLOR)	{	buf = STEP.LOOKS;	}
		}

		if(m_step == STEP.NAME)
		{
			buf = STEP.CHECK;
		}

		if(m_step == STEP.CHECK)
		{

			if(onlyCharaNum != -1)
			{
				buf = STEP.END;
			}else{

			// In all-character mode, the saved body item is re-applied first when the edited sex
			// can still wear it.
			string item = m_descStart[(int)m_avaNum].GetEquipmentItemId(eEQUIPMENT_SLOT.BODY);

			//どっちかベースになった時
			//データある時は履けるかどうかを事前に確認するよ
			if(EquipSexCheck(m_desc[m_avaNum].sex, item))
			{
				m_desc[m_avaNum].SetEquipmentItemId(eEQUIPMENT_SLOT.BODY, item);
			}


			// If the sex changed and saved gear no longer fits in saloon mode, the saved equipment
			// is updated and a dialog shows. The method returns without moving the step;
			// TouchSexNextDialogCb moves to CHARA afterwards.
			if(m_desc[m_avaNum].sex != m_descStart[m_avaNum].sex && HadakaCheck(m_avaNum) && saloonMode)
			{
				StartEquipUpdate(m_avaNum);
				msgInfo msg = new msgInfo("SYS_CHARAMAKE_020", eMsgKind.NULL);
				msgInfo info = new msgInfo("SYS_OK", eMsgKind.NULL);

				Earth.Dialog.Disp(msg, info, TouchSexNextDialogCb);
				return;
			}else
			{
				buf = STEP.CHARA;
			}
		}
		}

		if(m_step == STEP.CHARA)
		{
			buf = STEP.END;
		}

		// Touch stays disabled from here until the next window's open animation ends.
		if(m_step != buf)	{	MainWinTouchActive(false);	}//変わる時は押せない

		m_step = buf;

		m_euiWin.StartChangeFlow(false);
	}

	/// <summary>
	/// Backward chain: LOOKS to SEX, NAME to LOOKS, CHECK to NAME, and PARTS_HAIR - 1 lands on
	/// LOOKS. CHARA and END toggle with each other.
	/// </summary>
	public void TouchBack(GameObject obj)
	{
		STEP buf = m_step;

		if(m_step == STEP.SEX)
		{
			// Outside saloon mode SEX is the first step, so back does nothing. In saloon mode it
			// discards edits for this character and returns to the CHARA overview with the avatar
			// hidden.
			if(!saloonMode)	{	return;	}

			ResetStartAvatar(m_avaNum, false);
			buf = STEP.CHARA;
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarAlpha(0);
		}

		if(m_step == STEP.LOOKS)
		{
			buf = STEP.SEX;
		}

		if(m_step >= STEP.PARTS_HAIR && m_step <= STEP.PARTS_ONEPOINT)
		{
			buf = m_step - 1;
			if(m_step < STEP.PARTS_HAIR)	{	buf = STEP.LOOKS;	}
		}

		if(m_step == STEP.NAME)
		{
			buf = STEP.LOOKS;
		}

		if(m_step == STEP.CHECK)
		{
			buf = STEP.NAME;
		}
		if(m_step >= STEP.END)
		{
			buf = STEP.CHARA;
		}

		if(m_step == STEP.CHARA)
		{
			buf = STEP.END;
		}

		if(m_step != buf)	{	MainWinTouchActive(false);	}//変わる時は押せない

		m_step = buf;

		m_euiWin.StartChangeFlow(false);
	}

	/// <summary>
	/// Runs the name scene's coroutine on this MonoBehaviour with Unity's StartCoroutine rather
	/// than through CoroutineMng.
	/// </summary>
	public void OnClickStopKeyboardOff(GameObject obj = null)
	{
		if(m_euiName != null)
		{
			StartCoroutine(m_euiName.OnClickStopKeyboardOff(obj));
		}
	}

	/// <summary>
	/// The zoom bar is always hidden on CHARA. Otherwise it switches to parts zoom on entering
	/// PARTS_HAIR from an earlier step and back to normal zoom on returning to LOOKS from the parts
	/// steps.
	/// </summary>
	public void SwitchZoomBar(bool disp = true)
	{
		if(m_step == STEP.CHARA)	{	disp = false;	}
		if(disp)
		{
			if(!m_euiZoom.IsActive())
			{	m_euiZoom.Disp();		}
		}

		if(!disp)
		{
			m_euiZoom.DispOff();
			return;
		}

		if(m_step == STEP.PARTS_HAIR && m_stepOld < STEP.PARTS_HAIR)
		{
			m_euiZoom.SwitchZoomParts();
			return;
		}

		if(m_step == STEP.LOOKS && m_stepOld >= STEP.PARTS_HAIR)
		{
			m_euiZoom.SwitchZoomNomal(true, true, false);
			return;
		}
	}

	/// <summary>
	/// Needs the window, name and back scenes to exist, so it is only valid after Load.
	/// </summary>
	public void MainWinTouchActive(bool active)
	{
		m_euiWin.SetEnabledColliders(active);
		m_euiName.SetEnabledColliders(active);
		m_euiBack.SetEnabledColliders(active);
	}

	/// <summary>
	/// Runs for either dialog answer and moves to CHARA, because the equipment was already updated
	/// before the dialog opened.
	/// </summary>
	void TouchSexNextDialogCb(bool yes)
	{
		m_step = STEP.CHARA;
		m_euiWin.StartChangeFlow(false);
	}
	#endregion
}
