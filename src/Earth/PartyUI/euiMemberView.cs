/*
 * Shows one party member in a view screen, for either a friend or a multiplayer member.
 * MemberView.Open creates a single euiMemberView scene, copies a Property into it, then starts and
 * displays it. SceneMain loads several pieces in parallel and waits for each: the party window
 * prefab, the status layout, the character-info sub-scene and, for a multiplayer host, a kick
 * button. Init then lays them out. DoDisp and DoDispOff, started from SetVisible on a shared
 * coroutineRunner slot, drive the open and close animations. Those coroutines wait on isOpenUI,
 * which animation events flip. After closing, the close callback runs and the scene ends;
 * FinalizeScene then releases the avatar, the layouts and the prefabs.
 */
using Earth.PartyUI;
using Earth.Util;
using Earth.Util.Extentions;
using Property_ = Earth.PartyUI.MemberView.Property;

/// <summary>
/// Unity adds an EquipmentAvaterUtil to this GameObject if it is missing, so the GetComponent call
/// in SceneMain finds one.
/// </summary>
[UnityEngine.RequireComponent(typeof(EquipmentAvaterUtil))]
public class euiMemberView : euiScene
{
	/// <summary>
	/// 配置設定.
	/// </summary>
	static class ConstantValues
	{
		/// <summary>
		/// インターフェースの配置Y座標.
		/// </summary>
		public const float DeployY = 344f;
		
		/// <summary>
		/// ステータスの配置Y座標.
		/// </summary>
		public const float DeployStatusUIY = -387f;
		
		/// <summary>
		/// キャラクター情報UIの配置Y座標.
		/// </summary>
		public const float DeployCharaInfoY = 47f;

		/// <summary>
		/// ボタンの配置Y座標.
		/// </summary>
		public const float DeployButtonY = -238f;

		/// <summary>
		/// キックボタンの配置X座標.
		/// </summary>
		public const float DeployKickButtonX = 146f;

		/// <summary>
		/// ウィンドウUIサイズ.
		/// </summary>
		public static readonly Earth.Primitive.Point WindowSize = new Earth.Primitive.Point(1080, 1300); 

		/// <summary>
		/// ウィンドウ飾りUIサイズ.
		/// </summary>
		public static readonly Earth.Primitive.Point WindowDecoSize = new Earth.Primitive.Point(1030, 1244); 

		/// <summary>
		/// アバタースクイッチ用UIサイズ.
		/// </summary>
		public static readonly Earth.Primitive.Point SquareSize = new Earth.Primitive.Point(480, 284); 

		/// <summary>
		/// アバタースクイッチ用UIの配置座標位置.
		/// </summary>
		public static readonly UnityEngine.Vector3 SquarePosition = new UnityEngine.Vector3(0, 280f); 
		
		/// <summary>
		/// ズームバーの配置座標位置.
		/// </summary>
		public static readonly UnityEngine.Vector3 ZoomBarPosition = new UnityEngine.Vector3(202f, 135f); 
		
		/// <summary>
		/// アバター触り用ウィジェットの深度初期値.
		/// </summary>
		public const int AvatarTouchWidgetDepth = 5;
	}
		
	/// <summary>
	/// These paths are relative to the instantiated party UI root. They are used for touch
	/// registration, collider disabling and showing or hiding, so the prefab hierarchy must keep
	/// these names.
	/// </summary>
	private const string PATH_PartyUIBackButton = "Offset/Button_Back";
	private const string PATH_PartyUIRemoveButton = "Offset/Btn_Remove";
	
	/// <summary>
	/// ビュー設定.
	/// </summary>
	public Property_ property;
	
	/// <summary>
	/// パーティーUI管理(nguiObject型を使ってるが、本来は別方法で用意する予定なので今はこちらで対処する).
	/// </summary>
	private nguiObject partyUI;
		
	/// <summary>
	/// キックボタンUI.
	/// </summary>
	private nguiObject multiKickUI;

	/// <summary>
	/// キャラクター情報UI.
	/// </summary>
	private euiMemberViewCharaInfo charaInfoUI;
	
	/// <summary>
	/// ステータスUI.
	/// </summary>
	private euiPartyTopStatus statusUI;
	
	/// <summary>
	/// パーティーUI管理.
	/// </summary>
	private UnityEngine.Transform partyUIRootTrans;
	
	/// <summary>
	/// アバター管理.
	/// </summary>
	private EquipmentAvaterUtil avatarViewUtil;
		
	/// <summary>
	/// アバタースクイッチ用.
	/// </summary>
	private EarthUIWidget avatarDeployWidget;
		
	/// <summary>
	/// 表示更新用管理.
	/// </summary>
	private bool isOpenUI;
	
	/// <summary>
	/// メンバー配置番号.
	/// </summary>
	public int partyNum = 1;
		
	/// <summary>
	/// 処理スロット.
	/// </summary>
	private CoroutineRunner coroutineRunner = new CoroutineRunner();
	
	/// <summary>
	/// 処理スロット内で表示操作を行ったインデックス.
	/// </summary>
	private int setVisibleActionIndex = -1;

	public override int loadPriority
	{
		get
		{
			return 10;
		}
	}
		
	/// <summary>
	/// Returns at once if the scene is already initialized, so a second run does not load
	/// everything again.
	/// </summary>
	protected override System.Collections.IEnumerator SceneMain()
	{
		if (isInit)
		{
			yield break;
		}
			
		// Paired with the FadeIn call in FinalizeScene.
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
		avatarViewUtil = GetComponent<EquipmentAvaterUtil>();
		
		// important:
		// 破棄タイミング調整の観点から(パーティ管理UI破棄時に同時に破棄は無理)、別々にローディングしている。
		// ロード順依存になっているので、注意すること			
		// 個別パーティー画面.
		partyUI = LoadObject("Home_Equip_Top_UI");
		// ステータス.
		statusUI = AddLayout<euiPartyTopStatus>(null);
		
		// AddLayout may return null, in which case the status UI is skipped everywhere.
		// hideButtons is set here so it is in place before statusUI.Init runs in Init.
		if (statusUI != null)
		{
			statusUI.Load();
			statusUI.hideButtons = new euiPartyTopStatus.HideButton[] 
			{
				euiPartyTopStatus.HideButton.Close, 
				euiPartyTopStatus.HideButton.ChangeClass, 
				euiPartyTopStatus.HideButton.EquipProtector, 
				euiPartyTopStatus.HideButton.EquipWeapon,
			};
		}
		
		// キャラクター情報.
		charaInfoUI = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiMemberViewCharaInfo>(-1);
		
		// The listener must be assigned before the sub-scene's SceneMain reaches zoomBarUI.Init,
		// because that call reads it only once.
		if (charaInfoUI != null)
		{
			// ズームバーを更新するため.
			charaInfoUI.ChangeSliderValueEventListener = avatarViewUtil;
			charaInfoUI.StartScene();
		}
		
		// マルチ用キック.
		if (property.isMulti && Earth.Battle.Multi.IsParent && multiKickUI == null)
		{
			multiKickUI = LoadObject("Multi_Button_Kick");
		}
		
		// 各種の読み込みをできるだけ並行してやりたいので、ロード完了を1つ1つ確認するようにしている。
		// 個別パーティー画面.
		if (partyUI != null && partyUI.isLoaded == false)
		{
			// Prefab objects are awaited with WaitLoadObject. The status layout is polled through
			// isLoaded, and the character info through isInit, which its own SceneMain sets once
			// its layouts are ready.
			yield return WaitLoadObject(partyUI);
		}
		
		// マルチ用キック.
		if (multiKickUI != null && multiKickUI.isLoaded == false)
		{
			yield return WaitLoadObject(multiKickUI);
		}
		
		// ステータス.
		while (statusUI != null && statusUI.isLoaded == false)
		{
			yield return null;
		}

		// キャラクター情報.
		while (charaInfoUI != null && charaInfoUI.isInit == false)
		{
			yield return null;
		}
	
		// Character info is not checked here: its SceneMain drops any layout that fails and still
		// sets isInit, so it never blocks this scene.
		if (LoadError())
		{
			EndScene();
			yield break;
		}
			
		// UI初期化処理.
		Init();
		// Set only after Init, so DoDisp, which waits on isInit, starts showing a fully laid-out
		// UI.
		isInit = true;
	}

	private bool LoadError()
	{
		if (partyUI != null && partyUI.isError)
		{
			return true;
		}
		
		if (statusUI != null && statusUI.isError)
		{
			return true;
		}
		
		if (multiKickUI != null && multiKickUI.isError)
		{
			return true;
		}		
	
		return false;
	}
		
	/// <summary>
	/// Scales the whole scene by screenScale and multiplies its Y offset by the same factor. For
	/// example, a scale of 1.5 puts the scene at Y 344 × 1.5 = 516.
	/// </summary>
	private void Init()
	{
		float scale = uiUtil.screenScale;
		m_transform.localScale = UnityEngine.Vector3.one * scale;
		m_transform.localPosition = new UnityEngine.Vector3(0f, ConstantValues.DeployY, 0f) * scale;
		
		// パーティー管理.
		if (partyUI != null && partyUI.gameObject == null)
		{
			// 本来はglobalVal.head.mainObject.transformの下にしたいが、
			// StartSceneが即時では反映されないため、現在のみ対応
			// 深度を優先させている			
			partyUIRootTrans = partyUI.Instantiate(m_transform).transform;
			UnityEngine.Transform offsetTrans = partyUIRootTrans.FindChild("Offset");
	
			// アバタースクイッチ用.
			avatarDeployWidget = uiUtil.FindComponent<EarthUIWidget>(offsetTrans, "Square");
            
			// The Square widget is the touch area for the avatar. It is sized to 480×284, and the
			// collider is resized after SetDimensions so the hit area matches the new size.
			if (avatarDeployWidget != null)
			{
                // 深度をあげて触れるようにしている.
                uiUtil.SetDepthMin(avatarDeployWidget,ConstantValues.AvatarTouchWidgetDepth);
				       
				///占有範囲
				avatarDeployWidget.transform.localPosition = ConstantValues.SquarePosition;
		        avatarDeployWidget.SetDimensions(ConstantValues.SquareSize.x, ConstantValues.SquareSize.y);

				// コライダーを更新
				NGUITools.AddMissingComponent<UnityEngine.BoxCollider>(avatarDeployWidget.gameObject);
				avatarDeployWidget.ResizeCollider();
			}
			
			// アニメーション設定.
			uiUtil.InitAnim(partyUIRootTrans, "idle_out", "open", "close");
			// OnAnimEvent is called for every animation event on this root. Its toggling of
			// isOpenUI is what DoDisp and DoDispOff wait on.
			uiUtil.RegisterAnimCallBack(partyUIRootTrans, OnAnimEvent);
			
			// 背面ボタンを追加.
			euiButton.AddTouchEvent(partyUIRootTrans, PATH_PartyUIBackButton, OnTouchBackButton);
			// The same back button object is also registered with nguiMng as the back button.
			SingletonMonoBehaviour<nguiMng>.instance.AddBackButton(uiUtil.FindGameObject(partyUIRootTrans, PATH_PartyUIBackButton));
			
			// 各種ボタンの非表示.

			// 未使用
			uiUtil.SetActive(offsetTrans, "Armor_Info/Offset/Btn_Auto", false);
			uiUtil.SetActive(offsetTrans, "Home_Equip_Top_Weapon_Info/Offset/Btn_Auto", false);		
			// 未使用
			uiUtil.SetActive(offsetTrans, "Armor_Info", false);
		
			// メンバー削除ボタン処理.
			euiButton.AddTouchEvent(partyUIRootTrans, PATH_PartyUIRemoveButton, OnTouchRemoveButton);
			
			// ウィンドウサイズ調整.
			uiUtil.SetSpriteSize(offsetTrans, "Window", ConstantValues.WindowSize.x, ConstantValues.WindowSize.y);
			uiUtil.SetSpriteSize(offsetTrans, "Window_Deco", ConstantValues.WindowDecoSize.x, ConstantValues.WindowDecoSize.y);

			// ボタンをウィンドウ内に収まるように調整.
			uiUtil.SetLocalPositionY(offsetTrans, "Button_Back", ConstantValues.DeployButtonY);// 戻る
			uiUtil.SetLocalPositionY(offsetTrans, "Btn_Remove", ConstantValues.DeployButtonY); // 削除

			// マルチ用ボタン.
			if (multiKickUI != null && multiKickUI.gameObject == null)
			{
				UnityEngine.Transform multiKickUITrans = multiKickUI.Instantiate(offsetTrans).transform;
				multiKickUITrans.localPosition = new UnityEngine.Vector3(ConstantValues.DeployKickButtonX, ConstantValues.DeployButtonY);// キック
				uiUtil.SetActive(multiKickUITrans, !property.isLeaderMember);
		
				// キックボタン.
				euiButton.AddTouchEvent(multiKickUITrans, "Offset/Btn_kick", OnTapKickButton);
				uiUtil.SetLabelMsg(multiKickUITrans, "Offset/Btn_kick/Label", "SYS_MULTI_KICK_PLAYER_BTN");
			}
				
			// The root stays hidden until DoDisp plays "open".
			uiUtil.SetActive(partyUIRootTrans, false);
		}
		
		// ステータス初期化.
		if (statusUI != null)
		{
			// The status layout gets a fixed position and a 0.9 scale that are not multiplied by
			// screenScale. The character-info positions below are multiplied by it: with a scale
			// of 1.5, Y 47 becomes 70.5.
			statusUI.trans.localPosition = new UnityEngine.Vector3(0f, ConstantValues.DeployStatusUIY);
			statusUI.trans.localScale = UnityEngine.Vector3.one * 0.9f;
			statusUI.Init();
		}

		// キャラクター情報.
		if (charaInfoUI != null)
		{	
			// These calls queue coroutines in the sub-scene that wait for its isInit. SceneMain
			// has already waited for that, so they apply immediately.
			charaInfoUI.SetDispPosition(new UnityEngine.Vector3(0f, ConstantValues.DeployCharaInfoY) * scale);
			charaInfoUI.SetZoomBarDispPosition(ConstantValues.ZoomBarPosition * scale);
		}		
	}	
	
	/// <summary>
	/// Releases everything in order: the avatar, the coroutine slot, the status layout, the
	/// character-info scene, then both prefabs. Friend avatar data is destroyed only outside multi
	/// mode, and a full GC runs last.
	/// </summary>
	protected override void FinalizeScene()
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
		
		// 表示中のアバターを削除.
		if (avatarViewUtil != null)
		{
			avatarViewUtil.Dispose();
			avatarViewUtil = null;
		}
		
		coroutineRunner.DoFinalize();
		coroutineRunner = null;
				
		if (statusUI != null)
		{
			statusUI.Unload();
			statusUI = null;
		}
		
		// キャラクター情報.
		if (charaInfoUI != null)
		{
			charaInfoUI.EndScene();
			charaInfoUI = null;
		}
		
		UnloadObject(ref partyUI);
		UnloadObject(ref multiKickUI);
		
		// 他人のデータは表示中のみ有効.
		if (property.isMulti == false)
		{
			SingletonMonoBehaviour<AvatarMng>.instance.DestroyFriend();
		}
		
		SystemUtil.RunFullGC();
	}
	
	/// <summary>
	/// Ignores a request for the state already set. Otherwise it stops the slot recorded in
	/// setVisibleActionIndex before starting the new coroutine, so a show and a hide never run at
	/// the same time. Both coroutines reset the index to -1 when they finish.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible == visible)
		{
			return;
		}
			
		m_visible = visible;
		coroutineRunner.DoRequestStop(setVisibleActionIndex);
		
		if (visible)
		{
			coroutineRunner.DoExec(DoDisp(), out setVisibleActionIndex);
		}
		else
		{
			coroutineRunner.DoExec(DoDispOff(), out setVisibleActionIndex);
		}
	} 
	
	/// <summary>
	/// Waits for initialization, sets up the avatar and status, then plays "open". It waits for the
	/// animation event to set isOpenUI before showing the character info and buttons.
	/// </summary>
	private System.Collections.IEnumerator DoDisp()
	{
		while (isInit == false)
		{
			yield return null;
		}

		// 表示中のアバターを更新.
		avatarViewUtil.Initialize(avatarDeployWidget, property.member, 1f, 0.7f, 0.2f, true);
		
		if (statusUI != null)
		{
			statusUI.Disp();
		}

		if (statusUI != null)
		{
			statusUI.UpdateViewInfo(property.memberOrder);
		}
		
		uiUtil.PlayAnim(partyUIRootTrans, "open");

		while (isOpenUI == false)
		{
			yield return null;
		}
		
		if (charaInfoUI != null)
		{
			charaInfoUI.SetMember(property.member);
			charaInfoUI.Disp();
		}
		
		updateButtonVisible();
		setVisibleActionIndex = -1;
	}
	
	/// <summary>
	/// The remove button shows only while the view is visible and the Property marks the member as
	/// a friend. For OpenMulti isFriend is false, so the button never shows.
	/// </summary>
	private void updateButtonVisible()
	{
		uiUtil.SetActive(partyUIRootTrans, PATH_PartyUIRemoveButton, m_visible && property.isFriend);// 削除ボタン
	}
	
	/// <summary>
	/// Disposes the avatar at once and plays "close". It waits for the animation event to clear
	/// isOpenUI, then hides the root, runs the close callback and ends the scene.
	/// </summary>
	private System.Collections.IEnumerator DoDispOff()
	{
		if (avatarViewUtil != null)
		{
			avatarViewUtil.Dispose();
			avatarViewUtil = null;
		}

		uiUtil.PlayAnim(partyUIRootTrans, "close");

		if (statusUI != null)
		{
			statusUI.DispOff();
		}
		
		// キャラクター情報.
		if (charaInfoUI != null)
		{
			charaInfoUI.DispOff();
		}

		while (isOpenUI)
		{
			yield return null;
		}
		
		uiUtil.SetActive(partyUIRootTrans, false);
		
		// 後処理.
		property.ExecuteCloseUIAction();
		EndScene();
		
		setVisibleActionIndex = -1;
	}
	
	public override bool IsActive()
	{
		return uiUtil.IsActive(partyUI);
	}
	
	/// <summary>
	/// Disables the colliders of the back, remove and kick buttons first, so further taps during
	/// the close animation cannot fire them again.
	/// </summary>
	private void OnTouchBackButton(UnityEngine.GameObject sender)
	{
		uiUtil.SetColliderEnabled(partyUI.transform, PATH_PartyUIBackButton, false);
		uiUtil.SetColliderEnabled(partyUI.transform, PATH_PartyUIRemoveButton, false);
		
		if (multiKickUI != null)
		{
			uiUtil.SetColliderEnabled(multiKickUI.transform, "Offset/Btn_kick", false);
		}
		
		DispOff();
	}
	
	private void OnTouchRemoveButton(UnityEngine.GameObject sender)
	{
		// Registers memberName under "name" for the confirmation message shown next.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", property.memberName, eMsgKind.Null);
		Earth.Dialog.Disp
		(
			"SYS_FRIEND_REMOVE_CONFIRM", 
			"SYS_YES", "SYS_NO", 
			(bool yes)=>
			{
				// Choosing "no" does nothing. Choosing "yes" runs the caller's action, hides the
				// remove button so it cannot be used twice, then shows the result dialog.
				if (yes)
				{
					property.ExecuteAppendButtonTouchAction();
					
	                if (partyUI != null)
	                {					
				    	uiUtil.SetActive(partyUI.transform, PATH_PartyUIRemoveButton, false);					                	
	                }

					Earth.Dialog.Disp("SYS_FRIEND_REMOVE");
				}
			}
		);
	}
		
	/// <summary>
	/// A kick runs the same onTapAppendAction slot that the remove button uses, with no
	/// confirmation and no change to the UI here.
	/// </summary>
	private void OnTapKickButton(UnityEngine.GameObject sender)
	{
		property.ExecuteAppendButtonTouchAction();
	}
		
	/// <summary>
	/// Flips isOpenUI for every event, whatever its tag. The open wait and the close wait therefore
	/// depend on the events alternating.
	/// </summary>
	private void OnAnimEvent(UnityEngine.GameObject obj, string tag)
	{
		isOpenUI = isOpenUI ? false : true;
	}
}

namespace Earth.PartyUI
{
	/// <summary>
	/// メンバー閲覧UIの呼び出し.
	/// </summary>
	public static class MemberView
	{
		/// <summary>
		/// メンバー閲覧UIを開く.
		/// </summary>
		public static void Open(Property property)
		{
			// Only one instance can exist: if a scene is already open, this call returns and the
			// new Property is dropped.
			euiMemberView scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMemberView>();

			if (scene != null)
			{
				return;
			}

			scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiMemberView>(-1);
			// The Property must be set before StartScene, because SceneMain reads
			// property.isMulti.
			scene.property = property;
			scene.StartScene();
			scene.Disp();
		}

		/// <summary>
		/// フレンド用に開く.
		/// </summary>
		public static void OpenFriend(entityMember member, bool isFriend, System.Action OnCloseUIAction, System.Action OnTapRemoveFriendAction)
		{
			// Friend view uses Kind.Single. The remove button calls the tap action, but it only
			// shows when isFriend is true.
			Open(new Property(Kind.Single, member, isFriend)
			{
				onCloseUIAction = OnCloseUIAction,
				onTapAppendAction = OnTapRemoveFriendAction,
			});
		}

		/// <summary>
		/// マルチ用に開く.
		/// </summary>
		public static void OpenMulti(entityMember member, System.Action OnCloseUIAction, System.Action OnTapKickAction)
		{
			// Multi view leaves isFriend false, so the remove button stays hidden and only the
			// kick button calls the tap action.
			Open(new Property(Kind.Multi, member)
			{
				onCloseUIAction = OnCloseUIAction,
				onTapAppendAction = OnTapKickAction,
			});
		}

		/// <summary>
		/// ビュー設定.
		/// </summary>
		public struct Property
		{
			/// <summary>
			/// Property is a struct, so the scene holds its own copy. Changes the caller makes
			/// afterwards do not reach it.
			/// </summary>
			public Kind kind;
			public bool isFriend;
			public entityMember member;
			public System.Action onCloseUIAction;
			public System.Action onTapAppendAction;

			/// <summary>
			/// Calling this() zero-initializes every field, so isFriend starts false and both
			/// actions start null.
			/// </summary>
			public Property(Kind kind, entityMember member) : this()
			{
				this.kind = kind;
				this.member = member;
			}

			public Property(Kind kind, entityMember member, bool isFriend) : this(kind, member)
			{
				this.isFriend = isFriend;
			}

			/// <summary>
			/// These getters read member directly, so member must be non-null whenever they are
			/// used.
			/// </summary>
			public string memberName
			{
				get
				{
					return member.name;
				}
			}

			public int memberOrder
			{
				get
				{
					return member.partyorder;
				}
			}

			public bool isMulti
			{
				get
				{
					return kind == Kind.Multi;
				}
			}

			/// <summary>
			/// True when the member's userid matches the current user's code.
			/// </summary>
			public bool isMyMember
			{
				get
				{
					return member.userid == SingletonMonoBehaviour<dbUser>.instance.GetUserCode(null);
				}
			}

			public bool isLeaderMember
			{
				get
				{
					// True when the member is the story leader in multiplayer. Init uses this to
					// hide the kick button.
					return member.userid == Earth.Multi.Scene.GetStoryLeaderId();
				}
			}

			/// <summary>
			/// A null action is a no-op, so callers can leave either callback unset.
			/// </summary>
			public void ExecuteAppendButtonTouchAction()
			{
				if (onTapAppendAction == null)
				{
					return;
				}

				onTapAppendAction();
			}

			public void ExecuteCloseUIAction()
			{
				if (onCloseUIAction == null)
				{
					return;
				}

				onCloseUIAction();
			}
		}

		/// <summary>
		/// 表示種別.
		/// </summary>
		public enum Kind
		{
			Single = 0,
			Multi = 1,
		}
	}
}
