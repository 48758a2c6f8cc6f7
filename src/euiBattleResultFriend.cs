/*
 * Offers a friend request to the member in the last slot of party 1 after a battle, using a
 * confirm panel with a member card placed inside it. SceneMain fades the screen, loads both
 * prefabs, resolves the member, builds the UI and then sets isInit. SetVisible(true) starts
 * DispWait, which waits on isInit before filling the card and playing "open"; hiding stops it,
 * clears request state and fades back. Yes sends a friend application, No closes at once, and both
 * are ignored while btnWait is set, a request is connecting or a dialog is shown.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

// バトルリザルト フレンド
public class euiBattleResultFriend : euiScene
{
	// フレンド
	nguiObject m_FriendUi;
	UnityEngine.Transform mTrans;

	// パーティ画面
	nguiObject m_PanelUi;
	UnityEngine.Transform transReq;

	// 装備アイコン
	string m_ItemId = null;

	// 応援メンバー
	entityMember m_entitySupport = null;
	/// <summary>
	/// Holds the pending DispWait so at most one runs and hiding can stop it; DispWait clears it
	/// when done.
	/// </summary>
	IEnumerator m_DispWaitCor = null;

	public Action OnRequestEndAction;

	enum eRequest
	{
		REQUEST,
		MAX,
	};

	enum eState
	{
		NONE,
		CONNECT,
		FAILED,
	}

	bool btnWait = false;
	/// <summary>
	/// An absent key counts as neither connecting nor failed, so an empty map reads as idle and
	/// successful.
	/// </summary>
	Dictionary<eRequest, eState>	m_eStateList = new Dictionary<eRequest, eState>();
	
	public UnityEngine.Transform cachedTransform { get { return mTrans; } }

	bool isConnect
	{
		get 
		{
			foreach(eState state in m_eStateList.Values)
			{
				if (state == eState.CONNECT) return true;
			}
			return false;
		}
	}

	bool isSuccess
	{
		get 
		{
			foreach(eState state in m_eStateList.Values)
			{
				if (state == eState.FAILED) return false;
			}

			return true;
		}
	}

	/// <summary>
	/// 破棄開始.
	/// </summary>
	protected override void FinalizeScene()
	{
		// The callback runs before Unload destroys the loaded objects and releases the member
		// data.
		if ( OnRequestEndAction != null ) {
			OnRequestEndAction ();
		}

		Unload();
	}

	/// <summary>
	/// 準備.
	/// </summary>
	protected override IEnumerator SceneMain ()
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);

		// メニュー用にスケーリングしてある.
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );

		// Stays false until Init and InitMember have run, so an early DispWait keeps polling
		// instead of touching unbuilt transforms.
		isInit = false;

		Load();

		// ロード待ち
		if ( !m_FriendUi.isLoaded ) {
			yield return WaitLoadObject( m_FriendUi );
		}

		// パーティ
		if ( !m_PanelUi.isLoaded ) {
			yield return WaitLoadObject( m_PanelUi );
		}

		// エラーチェック
		if ( m_FriendUi.isError ) { EndScene (); yield break; }
		if ( m_PanelUi.isError )  { EndScene (); yield break; }

		// Without a member in that slot the scene ends before any UI is built.
		m_entitySupport = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, GAMEDEFINE.PARTY_MEMBER_MAX);
		if ( m_entitySupport == null ) { EndScene(); yield break; }

		m_entitySupport.UpdateFaceImage();

		Init();
		InitMember ();

		isInit = true;
	}

	protected override void SetVisible(bool visible)
	{
		if ( m_visible == visible ) {
			return;
		}

		m_visible = visible;

		if ( visible == true) {
			// フェードを蹴る
			ChangeLoadPriority( m_FriendUi );
			ChangeLoadPriority( m_PanelUi );

			if ( m_DispWaitCor == null )
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else {		
			// Stopping DispWait here keeps it from playing "open" after the panel is hidden.
			if ( m_DispWaitCor != null )
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
	
			DispOffWait();
		}
	}

	/// <summary>
	/// 画面表示待ち.
	/// </summary>
	private IEnumerator DispWait()
	{
		while(isInit == false)
		{
			yield return null;
		}

		if (m_entitySupport != null)
		{
			UpdateMemberInfo();
		}

		yield return null;

		uiUtil.PlayAnim(mTrans, "open");

		m_DispWaitCor = null;
	}

	private void DispOffWait()
	{
		// A later show starts with no connecting or failed request left over.
		m_eStateList.Clear();
		uiUtil.SetActive(mTrans, false);
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}

	/// <summary>
	/// シーンが有効?
	/// </summary>
	public override bool IsActive()
	{
		return uiUtil.IsActive( m_FriendUi );
	}

	/// <summary>
	/// ロード処理.
	/// </summary>
	void Load ()
	{
		if ( m_FriendUi == null ) {
			m_FriendUi = LoadObject("Result_Friend_UI");
		}

		if ( m_PanelUi == null ) {
			m_PanelUi = LoadObject("Starting_Friend_2");
		}
	}

	/// <summary>
	/// アンロード.
	/// </summary>
	void Unload ()
	{
		DestroyObject( ref m_FriendUi );
		DestroyObject( ref m_PanelUi );
		UnloadSprite( ref m_ItemId );

		if (m_entitySupport != null)
		{
			m_entitySupport.UnloadFaceImage();
		}
		m_entitySupport = null;
	}

	void Init()
	{
		m_FriendUi.Instantiate(gameObject);

		UnityEngine.Transform trans_ = mTrans = m_FriendUi.transform;
		uiUtil.SetActive(trans_, false);

		// Only the Offset1 branch is used; Offset2 is destroyed so it never shows.
		UnityEngine.GameObject obj_ = EarthUIUtil.FindGameObject(trans_, "Offset2");
		if ( obj_ != null ) {
			Destroy(obj_);
		}

		transReq = trans_.FindChild("Offset1");
		euiButton.AddTouchEvent(transReq, "Btn_No", OnTouchClose);
		euiButton.AddTouchEvent(transReq, "Btn_Yes", OnTouchRequest);

		uiUtil.InitAnim( trans_, new string[]{"idle_out", "open", "close"} );

		uiUtil.SetLabelMsg(transReq, "Btn_No/Label", "SYS_FRIEND_DOES_NOT_APPLY");
		uiUtil.SetLabelMsg(transReq, "Btn_Yes/Label", "SYS_FRIEND_REQUEST");
		uiUtil.SetLabelMsg(transReq, "Info_Back/Txt_Label", "SYS_FRIEND_REQUEST_CONFIRM_1");
	}

	private void InitMember()
	{ 
		// Requires Init to have set transReq, since the card is built under it.
		m_PanelUi.Instantiate(transReq.gameObject);

		UnityEngine.Transform trans_ = m_PanelUi.transform;
		uiUtil.SetActive(trans_, true);

		// The card sits below centre at 90% scale, one depth above Window_out so it draws over the
		// window.
		trans_.localPosition = new Vector3(0, -110f);
		trans_.localScale = new Vector3(0.9f, 0.9f);

		var window = transReq.FindChild("Window_out").GetComponent<UIWidget>();
		uiUtil.SetDepth(trans_, window.depth + 1);

		uiUtil.SetActive(trans_, "Offset/Friend_List/Zoom_Img", false);
		uiUtil.SetActive(trans_, "Offset/Friend_List/List/Friend_point_Label", false);
		uiUtil.SetActive(trans_, "Offset/Friend_List/List/Friend_point_Label2", false);
		uiUtil.SetActive(trans_, "Offset/Friend_List/List/Friend_Mark", false);
		euiButton.SetTouchEventEnable(trans_, "Offset/Friend_List", false, true);

		uiUtil.SetLabelMsg(trans_, "Offset/Friend_List/Zoom_Img/Zoom_Label", "SYS_EQUIP_SHOW_STATUS");
	}

	private void UpdateMemberInfo()
	{
		UnityEngine.Transform trans = m_PanelUi.transform.FindChild("Offset/Friend_List/List");

		// 顔グラ
		uiUtil.SetSprite(trans, "Chara_Set/Chara_Img", m_entitySupport.faceImage, true);

		uiUtil.SetLabelText(trans, "Name_Label", m_entitySupport.name);
		uiUtil.SetLabelText(trans, "Level_Label", m_entitySupport.mLevel.level.ToString());
		Earth.Class.SetName(trans, "job_Label", m_entitySupport.classid );


		entityEquipment entityEquipment = m_entitySupport.GetWeapon();

		if (entityEquipment != null)
		{
			// The unique weapon record of this member's user supplies the item id and experience,
			// and the level comes from the exp table of that equipment type.
			long eqId = m_entitySupport.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON);
			infoEquipmentUnique info = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(m_entitySupport.userid, eqId);

			string id = info.id;
			m_ItemId = Earth.Item.GetItemId( id );
			int exp = info.exp;

			// 装備データリスト
			entityEquipment eq = SingletonMonoBehaviour<dbEquipment>.instance.Get(m_ItemId);

			// 経験値のリストを取得.
			entityExp eqExp = SingletonMonoBehaviour<dbExp>.instance.Get(eq.expType);

			// 現在の個人の経験値レベル.
			int lv = eqExp.GetLevel(exp);

			string name = SingletonMonoBehaviour<msgMng>.instance.GetMsg( Earth.Item.GetNameMsgId( id ) );
			// A positive level is appended, e.g. level 3 turns "Sword" into "Sword +3"; level 0
			// leaves the name as is.
			if ( lv > 0 ){ string lvS = " +"+ lv; name += lvS; }

			uiUtil.SetLabelMsg(trans, "Weapon_Set/Weapon_Label", name);

			// 装備アイコン
			LoadSprite( m_ItemId, 10 );
			uiUtil.SetSprite( trans, "Weapon_Set/Weapon_IMG", m_ItemId );

			// スキル
			infoSkillOrb info_skill = info.GetSkill(m_entitySupport.userid, 0);
			// Only skill slot 0 is shown; with no orb the whole skill row is hidden, while an orb
			// without trigger skill data leaves the row as the prefab has it.
			if ( info_skill != null )
			{
				entityTriggerSkill ts = info_skill.mTriggerSkill;
				if ( ts != null )
				{
					uiUtil.SetLabelMsg(trans, "Skill_Set/Skill_Label", ts.id);
					uiUtil.SetSkillLabelColor(trans, "Skill_Set/Skill_Label", ts.skillCategory,false);	// 名前の文字色
					uiUtil.SetSkillIconMini(trans, "Skill_Set/Skill_IMG", ts.skillCategory, false);		// スキルブレイク剣アイコン
					uiUtil.SetSkillIconRank(trans, "Skill_Set/Skill_Rank_IMG", ts.skillRank, false);	// スキルブレイクランクアイコン
				}
			}
			else
			{
				uiUtil.SetActive(trans, "Skill_Set", false);
			}
		}
	}

	void OnTouchClose(GameObject obj)
	{
		if ( btnWait ) { return; }
		// Closing is refused while a request is in flight or a dialog is up.
		if ( isConnect || Earth.Dialog.IsDisp() ) { return; }

		EndScene();
	}

	public void OnTouchRequest(GameObject obj)
	{
		if ( btnWait ) { return; }
		if ( isConnect || Earth.Dialog.IsDisp() ) { return; }
		if ( m_entitySupport == null ) { return; }

		RequestFriendApply (m_entitySupport.userid);
	}

	void RequestFriendApply( string userCode )
	{
		// CONNECT and btnWait block both buttons until the response callback runs.
		m_eStateList[ eRequest.REQUEST ] = eState.CONNECT;

		btnWait = true;
		SingletonMonoBehaviour<SessionMng>.instance.FriendApply(
			new CBCommData( (CommData data) =>
			{
				if(data.IsSuccess())
				{
					m_eStateList[ eRequest.REQUEST ] = eState.NONE;
					
					// This path returns before btnWait is cleared, so the buttons stay blocked
					// while FriendFailure decides on the dialog answer.
					if(data.handling)
					{
						// ハンドリングあり(フレンドが満タンになっている等).
						Earth.Dialog.Disp( data.response, FriendFailure );
						return;
					}
					else
					{
						// フレンド申請成功.
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", m_entitySupport.name);
						// The member's name fills the "name" parameter of the completion message;
						// closing that dialog ends the scene.
						Earth.Dialog.Disp( "SYS_FRIEND_REQUEST_END", (ok)=>{ EndScene(); } );
					}
				}
				else
				{
					// Records FAILED for isSuccess and clears btnWait so Yes can be tapped again.
					m_eStateList[ eRequest.REQUEST ] = eState.FAILED;
				}

				btnWait = false;
			}
			), userCode
		);
	}

	void FriendFailure(bool yes)
	{
		// A no answer leaves the panel up with btnWait still set.
		if ( yes ) {
			uiUtil.SetActive(transReq, false);
			EndScene ();
		}
	}
}
