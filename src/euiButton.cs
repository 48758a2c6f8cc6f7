/// <summary>
/// Makes a UI object a colored button that can be switched between usable and grayed out, and
/// offers static helpers that act on any transform, optionally through a child path. An instance
/// caches its transform, button, sprite and label. Changing buttonType or valid redraws the sprite
/// from a table indexed by the enum value, and changing valid also recolors the label and toggles
/// the button component. The static Set overloads add the component if it is missing, call Init so
/// the cached references exist, and then assign valid. Other helpers register touch callbacks and
/// sounds, register back or close keys, or enable buttons across a hierarchy.
/// </summary>
public class euiButton : 
	UnityEngine.MonoBehaviour
{
	/// <summary>
	/// The order of the members matters, because SetSprite casts the value to int and uses it to
	/// index ButtonSprites. For example, Orange (7) selects "yk_sort_button". Gray (0) also serves
	/// as the sprite for any disabled button.
	/// </summary>
	public enum 	eType
	{
		Gray,
		Blue,
		Green,
		LightGreen,
		Red,
		Yellow,
		Purple,
		Orange,
		Cream,
	}
	
	private UnityEngine.Transform 	m_trans;
	private EarthUIButton 			m_buttonUI;
	private EarthUISprite 			m_spriteUI;
	private EarthUILabel 			m_labelUI;
	/// <summary>
	/// Yellow is the default, and Clear restores the same value.
	/// </summary>
	private euiButton.eType 		m_type = euiButton.eType.Yellow;
	private bool 					m_valid = true;
	
	/// <summary>
	/// Clear only resets state and does not redraw anything. With the references set to null, the
	/// type and valid setters change no visuals until Init runs again.
	/// </summary>
	public void Clear()
	{
		this.m_type = euiButton.eType.Yellow;
		this.m_valid = true;
		this.m_trans = null;
		this.m_buttonUI = null;
		this.m_spriteUI = null;
		this.m_labelUI = null;
	}
	
	public UnityEngine.Transform 	trans { get { return this.m_trans; } }
	public EarthUIButton 			buttonUI { get { return this.m_buttonUI; } }
	public EarthUISprite 			spriteUI { get { return this.m_spriteUI; } }
	public EarthUILabel 			labelUI { get { return this.m_labelUI; } }
	
	/// <summary>
	/// The collider is looked up on every access and is not cached, so this returns null when no
	/// BoxCollider is attached.
	/// </summary>
	public UnityEngine.BoxCollider 	boxCollider { get { return this.GetComponent<UnityEngine.BoxCollider>(); } }
	
	/// <summary>
	/// The setter redraws only when the value actually changes. While valid is false, the sprite
	/// stays gray whatever type is set.
	/// </summary>
	public euiButton.eType 			buttonType { 
		get { return this.m_type; }
		set { 
			if( this.m_type != value ) { 
				this.m_type = value;
				this.UpdateSprite(); 
			}
		}
	}
	
	/// <summary>
	/// The button component's enabled flag follows valid, so a disabled button stops taking
	/// touches. The sprite and the label are then redrawn to match.
	/// </summary>
	public bool 					valid { 
		get { return this.m_valid; } 
		set { 
			if (this.m_valid != value) {
				this.m_valid = value;
				if (this.m_buttonUI != null) this.m_buttonUI.enabled = this.m_valid;
				this.UpdateSprite();
				this.UpdateLabel();
			}
		}
	}
	
	/// <summary>
	/// There is one entry per eType, in the same order as the enum declaration.
	/// </summary>
	public static readonly string[] ButtonSprites = {
		"wood_button_normal_gray",
		"wood_button_normal_blue",
		"wood_button_normal_green",
		"wood_button_normal_lightgreen",
		"wood_button_normal_red",
		"wood_button_normal_yellow",
		"wood_button_normal_purple",
		"yk_sort_button",
		"yk_sort_button2",
	};
	
	/// <summary>
	/// Index 0 is the disabled color and index 1 the enabled color. ButtonLabelOutlineColor below
	/// follows the same layout.
	/// </summary>
	private static readonly UnityEngine.Color[] 	ButtonLabelColor = {
		new UnityEngine.Color32( 128, 128, 128, 255 ),
		new UnityEngine.Color32( 255, 255, 255, 255 ),
	};
	
	private static readonly UnityEngine.Color[] 	ButtonLabelOutlineColor = {
		new UnityEngine.Color32( 64, 64, 64, 255 ),
		new UnityEngine.Color32( 0, 0, 0, 255 ),
	};
	
	/// <summary>
	/// Init assigns the type directly instead of through the setter, so it must draw the sprite and
	/// label itself. It keeps the current m_valid value instead of resetting it.
	/// </summary>
	public void Init( euiButton.eType type, EarthUISprite spriteUI, EarthUILabel labelUI )
	{
		this.m_type = type;
		this.m_trans = transform;
		this.m_buttonUI = GetComponent<EarthUIButton>();
		
		this.m_spriteUI = spriteUI;
		this.m_labelUI = labelUI;
		
		this.UpdateSprite();
		this.UpdateLabel();
	}
	
	private void UpdateSprite()
	{
		if( this.m_spriteUI != null ) {
			SetSprite( this.m_spriteUI, this.m_type, this.m_valid );
		}
	}
	
	public static void SetSprite( EarthUISprite spriteUI, euiButton.eType type, bool valid = true )
	{
		// For example, type Red with valid false gives index 0, the gray sprite; with valid true
		// it gives index 4.
		int tmpIdx = (int)(valid ? type : euiButton.eType.Gray);
		uiUtil.SetSprite( spriteUI, ButtonSprites[tmpIdx] );
	}
		
	public static void SetSprite( UnityEngine.Transform trans, euiButton.eType type, bool valid )
	{
		if (trans != null) {
			SetSprite( trans.GetComponent<EarthUISprite>(), type, valid );
		}
	}

	/// <summary>
	/// An empty path targets trans itself. If FindChild finds no child, the null result reaches the
	/// transform overload, which does nothing.
	/// </summary>
	public static void SetSprite( UnityEngine.Transform trans, string path, euiButton.eType type, bool valid )
	{
		if (trans != null) {
			if (string.IsNullOrEmpty( path )) {
				SetSprite( trans, type, valid );
			} else {
				SetSprite( trans.FindChild( path ), type, valid );
			}
		}
	}
	
	private void UpdateLabel()
	{
		if( this.m_labelUI != null ) {
			SetLabel( this.m_labelUI, this.m_type, this.m_valid );
		}
	}
	
	/// <summary>
	/// The colors are chosen from valid alone: true gives a white label with a black outline, false
	/// a gray label with a dark gray outline.
	/// </summary>
	public static void SetLabel( EarthUILabel labelUI, euiButton.eType type, bool valid = true )
	{
		if (labelUI != null) {
			int tmpIdx = valid ? 1 : 0;
			uiUtil.SetLabelColor( labelUI, ButtonLabelColor[tmpIdx] );
			uiUtil.SetLabelOutlineColor( labelUI, ButtonLabelOutlineColor[tmpIdx] );
		}
	}
	
	public static void SetLabel( UnityEngine.Transform trans, euiButton.eType type, bool valid )
	{
		if (trans != null) {
			SetLabel( trans.GetComponent<EarthUILabel>(), type, valid );
		}
	}
	
	public static void SetLabel( UnityEngine.Transform trans, string path, euiButton.eType type, bool valid )
	{
		if (trans != null) {
			if (string.IsNullOrEmpty( path )) {
				SetLabel( trans, type, valid );
			} else {
				SetLabel( trans.FindChild( path ), type, valid );
			}
		}
	}
	
	/// <summary>
	/// The object is registered with euiButtonRegister before the callback is attached. If the
	/// object has no EarthUIButton, one is added with touchScale 1; an existing button keeps its
	/// own scale. Every call passes the action to AddCallBack again.
	/// </summary>
	public static EarthUIButton AddTouchEvent( UnityEngine.GameObject obj, EarthUIButton.Trigger trigger, EarthUIButton.TouchAction action )
	{
		if (obj != null) {
			euiButtonRegister.Regist( obj, trigger, action );
			EarthUIButton btn = obj.GetComponent<EarthUIButton>();
			if (btn == null) {
				btn = obj.AddComponent<EarthUIButton>();
				btn.touchScale = 1f;
			}
			btn.AddCallBack( trigger, action );
			return btn;
		}
		return null;
	}
	
	public static EarthUIButton AddTouchEvent( UnityEngine.GameObject obj, EarthUIButton.TouchAction action )
	{
		return AddTouchEvent( obj, EarthUIButton.Trigger.OnClick, action );
	}
	
	public static EarthUIButton AddTouchEvent( UnityEngine.Transform trans, EarthUIButton.Trigger trg, EarthUIButton.TouchAction action )
	{
		return trans != null ? AddTouchEvent( trans.gameObject, trg, action ) : null;
	}
	
	public static EarthUIButton AddTouchEvent( UnityEngine.Transform trans, string path, EarthUIButton.Trigger trg, EarthUIButton.TouchAction action )
	{
		if (trans != null) {
			return string.IsNullOrEmpty( path ) ? AddTouchEvent( trans, trg, action ) : AddTouchEvent( trans.FindChild( path ), trg, action );
		}
		return null;
	}
	
	public static EarthUIButton AddTouchEvent( UnityEngine.Transform trans, EarthUIButton.TouchAction action )
	{
		return AddTouchEvent( trans, EarthUIButton.Trigger.OnClick, action );
	}
	
	public static EarthUIButton AddTouchEvent( UnityEngine.Transform trans, string path, EarthUIButton.TouchAction action )
	{
		return AddTouchEvent( trans, path, EarthUIButton.Trigger.OnClick, action );
	}
	
	/// <summary>
	/// The callback is attached first, and then the onceClick flag is set on the button that was
	/// returned.
	/// </summary>
	public static EarthUIButton AddTouchEventOnce( UnityEngine.GameObject obj, EarthUIButton.Trigger trg, EarthUIButton.TouchAction action )
	{
		EarthUIButton btn = AddTouchEvent( obj, trg, action );
		if (btn != null) btn.onceClick = true;
		return btn;
	}
	
	public static EarthUIButton AddTouchEventOnce( UnityEngine.Transform trans, EarthUIButton.Trigger trg, EarthUIButton.TouchAction action )
	{
		return trans != null ? AddTouchEventOnce( trans.gameObject, trg, action ) : null;
	}
	
	public static EarthUIButton AddTouchEventOnce( UnityEngine.Transform trans, string path, EarthUIButton.Trigger trg, EarthUIButton.TouchAction action )
	{
		if (trans != null) {
			return string.IsNullOrEmpty( path ) ? AddTouchEventOnce( trans, trg, action ) : AddTouchEventOnce( trans.FindChild( path ), trg, action );
		}
		return null;
	}
	
	public static EarthUIButton AddTouchEventOnce( UnityEngine.GameObject obj, EarthUIButton.TouchAction action )
	{
		return AddTouchEventOnce( obj, EarthUIButton.Trigger.OnClick, action );
	}
	
	public static EarthUIButton AddTouchEventOnce( UnityEngine.Transform trans, EarthUIButton.TouchAction action )
	{
		return AddTouchEventOnce( trans, EarthUIButton.Trigger.OnClick, action );
	}
	
	public static EarthUIButton AddTouchEventOnce( UnityEngine.Transform trans, string path, EarthUIButton.TouchAction action )
	{
		return AddTouchEventOnce( trans, path, EarthUIButton.Trigger.OnClick, action );
	}
	
	/// <summary>
	/// Buttons that carry a euiButton are switched through its valid property, so their sprite and
	/// label follow the change. Plain buttons only have their enabled flag toggled.
	/// </summary>
	private static void SetTouchEventEnable( EarthUIButton[] btn, bool enabled )
	{
		if (btn != null) {
			foreach (EarthUIButton b in btn) {
				euiButton x = b.GetComponent<euiButton>();
				if (x != null) {
					x.valid = enabled;
				} else {
					b.enabled = enabled;
				}
			}
		}
	}

	/// <summary>
	/// With child true, GetComponentsInChildren(true) covers trans itself and every descendant,
	/// including inactive ones. With child false, only the components on trans are changed.
	/// </summary>
	public static void SetTouchEventEnable( UnityEngine.Transform trans, bool enabled, bool child = true )
	{
		if (trans != null) {
			if (child) {
				SetTouchEventEnable( trans.GetComponentsInChildren<EarthUIButton>(true), enabled );
			} else {
				SetTouchEventEnable( trans.GetComponents<EarthUIButton>(), enabled );
			}
		}
	}

	public static void SetTouchEventEnable( UnityEngine.Transform trans, string path, bool enabled, bool child = true )
	{
		if (trans != null) {
			if (string.IsNullOrEmpty( path )) {
				SetTouchEventEnable( trans, enabled, child );
			} else {
				SetTouchEventEnable( trans.FindChild( path ), enabled, child );
			}
		}
	}
	
	/// <summary>
	/// With child false, only components on obj itself are changed; with child true, the call goes
	/// through its transform and also covers descendants.
	/// </summary>
	public static void SetTouchEventEnable( UnityEngine.GameObject obj, bool enabled, bool child = true )
	{
		if (obj != null) {
			if (child) {
				SetTouchEventEnable( obj.transform, enabled, true );
			} else {
				SetTouchEventEnable( obj.GetComponents<EarthUIButton>(), enabled );
			}
		}
	}
	
	/// <summary>
	/// This overload does no null check of its own and passes obj straight to euiButtonRegister.
	/// </summary>
	public static void SetSE( UnityEngine.GameObject obj, string sound )
	{
		euiButtonRegister.RegistSound( obj, sound );
	}
	
	public static void SetSE( UnityEngine.Transform trans, string sound )
	{
		if (trans != null) {
			SetSE( trans.gameObject, sound );
		}
	}
	
	public static void SetSE( UnityEngine.Transform trans, string path, string sound )
	{
		if (trans != null) {
			if (string.IsNullOrEmpty( path )) {
				SetSE( trans, sound );
			} else {
				SetSE( trans.FindChild( path ), sound );
			}
		}
	}
	
	
	/// <summary>
	/// The decision rests on the name of the sprite currently shown by the object's EarthUISprite.
	/// "System_close" registers the object as a close button. Any other name, or no sprite at all,
	/// registers it as a back button. A null obj does nothing.
	/// </summary>
	public static void SetBackButton( UnityEngine.GameObject obj )
	{
		if (obj == null) {
		} else {
			string atlas = null;
			EarthUISprite sprite = obj.GetComponent<EarthUISprite>();
			if (sprite != null) {
				UnityEngine.Sprite bs = sprite.spriteRenderer.sprite;
				if (bs != null) {
					atlas = bs.name;
				}
			}
			
			if (atlas == "button_back") {
				SingletonMonoBehaviour<nguiMng>.instance.AddBackButton( obj );//Back Down キーの登録
			} else if (atlas == "System_close") {
				SingletonMonoBehaviour<nguiMng>.instance.AddCloseButton( obj );//Back Down キーの登録
			} else {
				SingletonMonoBehaviour<nguiMng>.instance.AddBackButton( obj );//Back Down キーの登録
			}
		}
	}
	
	public static void SetBackButton( UnityEngine.Transform trans )
	{
		if (trans == null) {
		} else {
			SetBackButton( trans.gameObject );
		}
	}
	
	public static void SetBackButton( UnityEngine.Transform trans, string path )
	{
		if (trans == null) {
		} else if (string.IsNullOrEmpty( path )) {
			SetBackButton( trans );
		} else {
			SetBackButton( trans.FindChild( path ) );
		}
	}
	
	public static void UnsetBackButton( UnityEngine.GameObject obj )
	{
		if (obj != null) {
			SingletonMonoBehaviour<nguiMng>.instance.RemoveBackButton( obj );
		}
	}
	
	public static void UnsetBackButton( UnityEngine.Transform trans )
	{
		if (trans != null) {
			UnsetBackButton( trans.gameObject );
		}
	}
	
	public static void UnsetBackButton( UnityEngine.Transform trans, string path )
	{
		if (trans != null) {
			if (string.IsNullOrEmpty( path )) {
				UnsetBackButton( trans );
			} else {
				UnsetBackButton( trans.FindChild( path ) );
			}
		}
	}
	
	/// <summary>
	/// The button and the sprite must sit on trans itself. The label is the first EarthUILabel
	/// found on trans or its descendants, inactive ones included.
	/// </summary>
	public static euiButton Set( UnityEngine.Transform trans, euiButton.eType type, bool valid )
	{
		if (trans == null) return null;
		
		EarthUIButton btn = trans.GetComponent<EarthUIButton>();
		EarthUISprite spr = trans.GetComponent<EarthUISprite>();
		EarthUILabel[] lbl = trans.GetComponentsInChildren<EarthUILabel>(true);
		EarthUILabel lab = lbl.Length == 0 ? null : lbl[0];
		
		return Set( btn, spr, lab, type, valid );
	}
	
	public static euiButton Set( UnityEngine.Transform trans, string path, euiButton.eType type, bool valid )
	{
		if (trans == null) return null;
		return string.IsNullOrEmpty( path ) ? Set( trans, type, valid ) : Set( trans.FindChild( path ), type, valid );
	}
	
	/// <summary>
	/// Each empty path means trans itself, so one transform can supply all three parts.
	/// </summary>
	public static euiButton Set( UnityEngine.Transform trans, string btnPath, string spritePath, string labelPath, euiButton.eType type, bool valid )
	{
		if (trans == null) return null;
		
		UnityEngine.Transform btnTrans = string.IsNullOrEmpty( btnPath ) ? trans : trans.FindChild( btnPath );
		UnityEngine.Transform spriteTrans = string.IsNullOrEmpty( spritePath ) ? trans : trans.FindChild( spritePath );
		UnityEngine.Transform labelTrans = string.IsNullOrEmpty( labelPath ) ? trans : trans.FindChild( labelPath );
		
		return Set( btnTrans, spriteTrans, labelTrans, type, valid );
	}
	
	public static euiButton Set( UnityEngine.Transform btnTrans, UnityEngine.Transform spriteTrans, UnityEngine.Transform labelTrans, euiButton.eType type, bool valid )
	{
		EarthUIButton btn = btnTrans == null ? null : btnTrans.GetComponent<EarthUIButton>();
		EarthUISprite spr = spriteTrans == null ? null : spriteTrans.GetComponent<EarthUISprite>();
		EarthUILabel lab = labelTrans == null ? null : labelTrans.GetComponent<EarthUILabel>();
		
		return Set( btn, spr, lab, type, valid );
	}

	/// <summary>
	/// Without an EarthUIButton this returns null and changes nothing. valid is assigned after
	/// Init: if it differs from the stored value, the setter redraws and toggles the button. A
	/// reused euiButton that was left disabled is switched back when valid is true.
	/// </summary>
	public static euiButton Set( EarthUIButton btnUI, EarthUISprite spriteUI, EarthUILabel labelUI, euiButton.eType type, bool valid )
	{
		if (btnUI == null) return null;
		
		euiButton btn = NGUITools.AddMissingComponent<euiButton>( btnUI.gameObject );
		btn.Init( type, spriteUI, labelUI );
		btn.valid = valid;
		return btn;
	}
	
	/// <summary>
	/// Any missing widget, button and box collider are added to rootTrans itself. The widget is
	/// resized only when both dimensions are positive; for example, 200 by 80 applies, but 0 by 80
	/// keeps the current size. ResizeCollider runs afterwards so the collider matches the widget.
	/// Set then finds the components on rootTrans.
	/// </summary>
	public static euiButton Add( UnityEngine.Transform rootTrans, euiButton.eType type, bool valid, Earth.Primitive.Point dimension = default(Earth.Primitive.Point) )
	{
		if (rootTrans == null) return null;
		UnityEngine.GameObject New = rootTrans.gameObject;
		EarthUIWidget 			ew = NGUITools.AddMissingComponent<EarthUIWidget>( New );
								   NGUITools.AddMissingComponent<EarthUIButton>( New );
								   NGUITools.AddMissingComponent<UnityEngine.BoxCollider>( New );
		if( dimension.x > 0 && dimension.y > 0 ) uiUtil.SetWidgetDimensions( ew, dimension.x, dimension.y );
		ew.ResizeCollider();
		return Set( rootTrans, type, valid  );
	}
}
