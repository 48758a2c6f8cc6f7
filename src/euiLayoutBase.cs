/*
 * Shared base for UI layouts that wraps prefab and sprite loading, unloading and priority changes
 * around nguiObject, nguiSpriteMng and uiUtil, using the layout's loadPriority as the default
 * priority. It keeps visibility as the AND of a C# flag and a Lua flag, can disable descendant
 * colliders and later restore them, and creates child layouts already attached to the enclosing
 * scene. InitLayout must run before anything that uses m_transform.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/// GUI配置の抽象クラス
public abstract class euiLayoutBase : MonoBehaviour {
	/// 自身のTransform.
	protected Transform m_transform = null;
	/// <summary>
	/// Holds only the colliders UnsetEnabledColliders switched off, so ResetEnabledColliders
	/// re-enables those and no others.
	/// </summary>
	private BoxCollider[] m_enabledClds;

	/// 表示しているかどうか
	protected bool m_visible = false;

	/// 再生状態かどうか
	protected bool m_isPlay = false;

	/// C#からの表示指示での表示状態
	private bool m_visibleByC = false;

	/// LUAからの表示指示での表示状態（基本true）
	private bool m_visibleByLua = true;

	/**
		 * トランスフォーム情報取得.
		 * 自身のTransform.
		 */
	public Transform trans { get{ return m_transform; } }

	/**
		 * 初期化.
		 */
	public void InitLayout()
	{
		// Caches the Transform that trans, the collider helpers and AddLayout depend on; it stays
		// null until this runs.
		m_visible = false;
		m_transform = transform;
	}

	/// プライオリティーを返す
	public virtual int loadPriority
	{
		get
		{
			// Visible layouts report 10 and hidden ones 50; euiLayout overrides this with its
			// scene's value.
			return m_visible ? 10 : 50;
		}
	}

	/// プレハブをロードする
	public nguiObject LoadObject(string prefabname, int pri) {
		return new nguiObject(prefabname, pri);
	}
	/// <summary>
	/// Uses the current loadPriority, which depends on visibility at the time of the call.
	/// </summary>
	public nguiObject LoadObject(string prefabname) {
		return LoadObject(prefabname, loadPriority);
	}
	public nguiObject LoadObjectInApp(string prefabname){
		return new nguiObject(prefabname);
	}

	/// 読み込みが完了するまで待つ
	/// YieldInstructionで返して終了を待っても構わない↓の関数とも同じことだが
	/// CoroutineMng.Start(d.WaitForLoad())みたいにすると
	/// Unityの仕様で終了しない
	public YieldInstruction WaitLoadObject(nguiObject obj)
	{
		// A null object gives null, which a coroutine yield treats as a one-frame wait.
		if( obj != null )
		{
			return CoroutineMng.Start(WaitLoadObjectProc(obj));
		}
		return null;
	}
	private IEnumerator WaitLoadObjectProc(nguiObject obj)
	{
		// Polls at the end of each frame until isLoaded is true.
		while( true )
		{
			if(obj == null) break;
			if(obj.isLoaded) break;
			yield return new WaitForEndOfFrame();
		}
	}

	/// プレハブをすぐにアンロードする
	public void UnloadObject(ref nguiObject obj) {
		// The ref parameter lets the caller's field be nulled after unloading, so a second call
		// does nothing.
		if( obj != null ){
			obj.Unload();
			obj = null;
		}
	}
	public void UnloadObjects(ref List<nguiObject> list)
	{
		if( list != null )
		{
			foreach( nguiObject item in list )
			{
				if(item != null)
				{
					item.Unload();
				}
			}
			// The list is cleared as well as dereferenced, so any other holder of the same list
			// sees it empty.
			list.Clear();
			list = null;
		}
	}
	public void UnloadObjects(ref nguiObject[] list)
	{
		if( list != null )
		{
			foreach( nguiObject item in list )
			{
				if(item != null)
				{
					item.Unload();
				}
			}
			list = null;
		}
	}

	public void DestroyObject(ref nguiObject obj) { UnloadObject(ref obj); }
	public void DestroyObjects(ref nguiObject[] list) { UnloadObjects(ref list); }
	public void DestroyObjects(ref List<nguiObject> list) { UnloadObjects(ref list); }

	/// プレハブプライオリティー変更
	public void ChangeLoadPriority(nguiObject obj) { ChangeLoadPriority(obj, loadPriority); }
	public void ChangeLoadPriority(nguiObject[] list) { ChangeLoadPriority(list, loadPriority); }
	public void ChangeLoadPriority(List<nguiObject> list) { ChangeLoadPriority(list, loadPriority); }

	/// 読み込みが完了したかどうか
	public bool IsLoadedObject(params nguiObject[] list)
	{
		// Null entries are skipped, and no arguments counts as loaded.
		if(list != null)
		{
			foreach( nguiObject item in list )
			{
				if(item != null){
					if(!item.isLoaded) return false;
				}
			}
		}
		return true;
	}
	/// 読み込みが失敗しているかどうか
	public bool IsErrorObject(params nguiObject[] list)
	{
		// Null entries are skipped; a single failed object makes the whole set an error.
		if(list != null)
		{
			foreach( nguiObject item in list )
			{
				if(item != null){
					if(item.isError) return true;
				}
			}
		}
		return false;
	}

	/// 再生中かどうかを返す
	public virtual bool IsPlay()
	{
		return m_isPlay;
	}

	/// 表示
	public void Disp()
	{
		// The layout is shown only when both flags are true; e.g. after DispOffByLua, Disp sets
		// the C# flag but the layout stays hidden until DispByLua.
		m_visibleByC = true;
		SetVisible( m_visibleByC && m_visibleByLua );
	}

	/// 非表示
	public void DispOff()
	{
		// When EarthUtil.IsRunningScene() is false the call changes neither flag nor visibility.
		if( EarthUtil.IsRunningScene() ){
			m_visibleByC = false;
			SetVisible( m_visibleByC && m_visibleByLua );
		}
	}

	/// 表示(LUAで非表示にした場合以外は表示する)
	public void DispByLua()
	{
		m_visibleByLua = true;
		SetVisible( m_visibleByC && m_visibleByLua );
	}

	/// 非表示(LUAから非表示にする)
	public void DispOffByLua()
	{
		m_visibleByLua = false;
		SetVisible( m_visibleByC && m_visibleByLua );
	}

	/// 表示中かどうかを返す
	public bool IsDisp()
	{
		return m_visible;
	}

	/// 表示中状態を反転させる
	public void SwitchDisp()
	{
		// Decides from the combined m_visible, so while the Lua flag hides the layout this calls
		// Disp and the layout stays hidden.
		if( m_visible )
		{
			DispOff();
		}
		else
		{
			Disp();
		}
	}

	/// 表示状態を変更
	protected virtual void SetVisible(bool visible)
	{
		// Subclasses can override this to see every visibility change; the base records the state
		// and toggles the GameObject.
		m_visible = visible;
		SetActive( visible );
	}
	public virtual bool IsActive(){
		return gameObject.activeSelf;
	}
	protected virtual void SetActive( bool active ){
		uiUtil.SetActive( gameObject, active );
	}

	/// 開閉時のアニメーションキーフレームが再生中か
	public virtual bool IsPlayOpenAnim()
	{
		return false;
	}

	/// 全子孫Colliderを無効にする
	public void UnsetEnabledColliders()
	{
		// Inactive children are included. Colliders already disabled are nulled in the array, so a
		// later reset leaves them off. Calling this twice before a reset replaces the record with
		// one where everything is already off, so the first batch is not restored.
		m_enabledClds = m_transform.GetComponentsInChildren<BoxCollider>(true);
		for(int i=m_enabledClds.Length-1; 0<=i; i--){
			if(m_enabledClds[i].enabled){
				m_enabledClds[i].enabled = false;
			}else{
				m_enabledClds[i] = null;
			}
		}
	}
	/// 全子孫Colliderを元に戻して参照クリア
	public void ResetEnabledColliders()
	{
		// Every slot is cleared and the array dropped, so a second reset does nothing.
		if(m_enabledClds != null){
			for(int i=m_enabledClds.Length-1; 0<=i; i--){
				if(m_enabledClds[i] != null){
					m_enabledClds[i].enabled = true;
				}
				m_enabledClds[i] = null;
			}
			m_enabledClds = null;
		}
	}

	/// 全子孫Collider状態を設定
	public void SetEnabledColliders(bool b)
	{
		// Sets every descendant collider, inactive ones included, and drops any record left by
		// UnsetEnabledColliders.
		m_enabledClds = m_transform.GetComponentsInChildren<BoxCollider>(true);
		foreach(BoxCollider cld in m_enabledClds){
			cld.enabled = b;
		}
		m_enabledClds = null;
	}

	/// テクスチャ(UI2DSprite、UITexture)を読み込む
	/// 既に読み込まれていた場合は引数を返す
	public string LoadSprite(string spritename, int pri){
		// Returning the name lets callers keep it for a matching UnloadSprite; an empty name loads
		// nothing.
		if(!string.IsNullOrEmpty(spritename)){
			nguiSpriteMng.instance.Load(spritename, pri);
		}
		return spritename;
	}
	public string LoadSprite(string spritename){
		return LoadSprite(spritename, loadPriority);
	}

	/// 読み込み終了を待つ
	public YieldInstruction WaitLoadSprite(string spritename)
	{
		return nguiSpriteMng.instance.WaitForLoad(spritename);
	}
	
	/// テクスチャが読み込まれていたらtrueを返す
	public bool IsLoadedSprite(string spritename)
	{
		return nguiSpriteMng.instance.IsLoaded(spritename);
	}
	
	/// テクスチャ読込みが失敗しているかどうか
	public bool IsErrorSprite(string spritename)
	{
		return nguiSpriteMng.instance.IsError(spritename);
	}
	
	/// テクスチャ破棄
	public void UnloadSprite(ref string spritename)
	{
		// Skips the manager when no instance exists, but the caller's string is nulled either way.
		if(!string.IsNullOrEmpty(spritename) && nguiSpriteMng.IsInstance()){
			nguiSpriteMng.instance.Unload(spritename);
		}
		spritename = null;
	}
	public void UnloadSprite(string spritename)
	{
		if(!string.IsNullOrEmpty(spritename) && nguiSpriteMng.IsInstance()){
			nguiSpriteMng.instance.Unload(spritename);
		}
	}
	/// 複数のテクスチャ破棄
	public void UnloadSprites(ref string[] list)
	{
		if(list != null)
		{
			foreach( string spr in list )
			{
				UnloadSprite(spr);
			}
			list = null;
		}
	}
	/// 複数のテクスチャ破棄
	public void UnloadSprites(ref List<string> list)
	{
		if(list != null)
		{
			foreach( string spr in list )
			{
				UnloadSprite(spr);
			}
			list.Clear();
			list = null;
		}
	}

	/// EarthUISprite内で使用しているスプライトを破棄する
	public void UnloadSprite(EarthUISprite spriteUI)
	{
		if( spriteUI != null )
		{
			// A sprite still waiting in nextSprite is released in preference to the one shown, and
			// release goes by the Sprite's name.
			Sprite spr = (((UI2DSprite)spriteUI).nextSprite != null) ? ((UI2DSprite)spriteUI).nextSprite : spriteUI.sprite2D;
			
			UnloadSprite(spr);
		}
	}
	public void UnloadSprite(Sprite spr)
	{
		if(spr != null)
		{
			UnloadSprite(spr.name);
		}
	}

	/// テクスチャ(UI2DSprite、UITexture)プライオリティー変更
	public void ChangeSpriteLoadPriority(string spritename) {
		ChangeSpriteLoadPriority(spritename, loadPriority);
	}
	public void ChangeSpriteLoadPriority(string[] list) {
		ChangeSpriteLoadPriority(list, loadPriority);
	}
	public void ChangeSpriteLoadPriority(List<string> list) {
		ChangeSpriteLoadPriority(list, loadPriority);
	}

	/// UISpriteにスプライトを登録
	/// というか、いちいちUISpriteが必要以下略
	public void SetSprite(EarthUISprite spriteUI, string spritename)
	{
		uiUtil.SetSprite( spriteUI, spritename );
	}

	/// 子UISpriteにスプライトを登録
	public void SetSprite( Transform trans, string path, string spritename )
	{
		uiUtil.SetSprite( trans, path, spritename );
	}

	/// 自信のUISpriteにスプライトを登録
	public void SetSprite( Transform trans, string spritename )
	{
		uiUtil.SetSprite( trans, spritename );
	}

	/// UISpriteのオブジェクトを生成
	public EarthUISprite CreateSpriteUI(GameObject parent, string spritename){
			// Returns null for an empty name or when the manager yields no Sprite for it.
			if(!string.IsNullOrEmpty(spritename)){
			Sprite spr = nguiSpriteMng.instance.Get(spritename);
			if( spr != null ){
				return EarthUISprite.Create( parent, spr );
			}
		}
		return null;
	}

	/// 子としてレイアウトを追加する
	public T AddLayout<T>(Transform parent = null) where T : euiLayout
	{
		GameObject layoutObj = null;
		// Defaults to this layout's own transform. Without an enclosing euiScene the object is
		// made with layer -1, otherwise on the scene's layer.
		if( parent == null ) parent = m_transform;
		euiScene scene = parent.GetComponentInParent<euiScene>();
		if( scene == null )
		{
			layoutObj = nguiMng.instance.CreateGameObject(typeof(T).Name, -1);
		}
		else
		{
			layoutObj = nguiMng.instance.CreateGameObject(typeof(T).Name, scene.layer);
		}
		// InitLayout must precede the scene assignment because the scene setter reparents through
		// m_transform; the final SetParent then moves the object from the scene's root to the
		// requested parent.
		T ret = layoutObj.AddComponent<T>();
		ret.InitLayout();
		ret.scene = scene;
		uiUtil.SetParent(layoutObj.transform, parent);
		return ret;
	}
	
	/// スプライトの色設定.
	public void SetSpriteColor(EarthUISprite sprite, byte r, byte g, byte b, byte a = 255)
	{
		if( sprite != null )
		{
			// Components are 0 to 255; alpha defaults to 255, fully opaque.
			sprite.spriteColor = new Color32(r, g, b, a);
		}
	}
	public void SetSpriteColor(Transform trans, byte r, byte g, byte b, byte a = 255)
	{
		if( trans != null )
		{
			SetSpriteColor(trans.GetComponent<EarthUISprite>(), r, g, b, a);
		}
	}
	public void SetSpriteColor(GameObject obj, byte r, byte g, byte b, byte a = 255)
	{
		if( obj != null )
		{
			SetSpriteColor(obj.GetComponent<EarthUISprite>(), r, g, b, a);
		}
	}

	/// スプライトとラベルのComponentを有効・無効にする.
	public static void SetComponentEnabled(Transform trans, bool enabled)
	{
		if( trans != null )
		{
			// Inactive descendants are included, and colliders are switched along with sprites and
			// labels.
			EarthUISprite[] spriteList = trans.GetComponentsInChildren<EarthUISprite>( true );
			foreach( EarthUISprite item in spriteList )
			{
				if( item != null )
				{
					item.enabled = enabled;
				}
			}
			EarthUILabel[] labelList = trans.GetComponentsInChildren<EarthUILabel>( true );
			foreach( EarthUILabel item in labelList )
			{
				if( item != null )
				{
					item.enabled = enabled;
				}
			}
			BoxCollider[] clds = trans.GetComponentsInChildren<BoxCollider>(true);
			foreach( BoxCollider item in clds )
			{
				if( item != null )
				{
					item.enabled = enabled;
				}
			}
		}
	}
	/// スプライトとラベルのComponentを有効・無効にする.
	public static void SetComponentEnabled(Transform trans, string path, bool enabled)
	{
		// A null transform or empty path does nothing; if the path finds no child, the null is
		// passed on and ignored.
		if( trans != null && !string.IsNullOrEmpty(path) )
		{
			SetComponentEnabled(trans.FindChild( path ), enabled);
		}
	}
	public static void SetComponentEnabled(GameObject obj, bool enabled)
	{
		if( obj != null )
		{
			SetComponentEnabled(obj.transform, enabled);
		}
	}

	/// プレハブプライオリティー変更
	public static void ChangeLoadPriority(nguiObject obj, int pri)
	{
		// These static forms take an explicit priority; the instance forms above pass the current
		// loadPriority.
		uiUtil.ChangeLoadPriority( obj, pri );
	}
	public static void ChangeLoadPriority(nguiObject[] list, int pri)
	{
		uiUtil.ChangeLoadPriority( list, pri );
	}
	public static void ChangeLoadPriority(List<nguiObject> list, int pri)
	{
		uiUtil.ChangeLoadPriority( list, pri );
	}

//------------------------------------------------------
	/// テクスチャプライオリティー変更
	public static void ChangeSpriteLoadPriority(string spritename, int pri)
	{
		uiUtil.ChangeSpriteLoadPriority( spritename, pri );
	}
	public static void ChangeSpriteLoadPriority(string[] list, int pri)
	{
		uiUtil.ChangeSpriteLoadPriority( list, pri );
	}
	public static void ChangeSpriteLoadPriority(List<string> list, int pri)
	{
		uiUtil.ChangeSpriteLoadPriority( list, pri );
	}

	/// 空のGameObjectを生成
	public static GameObject CreateGameObject() { return nguiMng.instance.CreateGameObject(-1); }
	/// 空のGameObjectを生成(名前指定)
	public static GameObject CreateGameObject(string name) { return nguiMng.instance.CreateGameObject(name, -1); }

	/// スクリーン情報
	public static float screenWidth { get { return uiUtil.screenWidth; } }
	public static float screenHeight { get { return uiUtil.screenHeight; } }
	public static float screenScale { get { return uiUtil.screenScale; } }

	/// 子コンポーネント取得
	public static T FindComponent<T>(Transform trans, string path = null) where T : Component
	{
		return uiUtil.FindComponent<T>( trans, path );
	}
	/// 子ゲームオブジェクト取得
	public static GameObject FindGameObject(Transform trans, string path)
	{
		return uiUtil.FindGameObject( trans, path );
	}

	/// ラベルに値設定
	public static void SetLabelText(EarthUILabel label, string text) { uiUtil.SetLabelText(label, text); }
	public static void SetLabelText(Transform trans, string text) { uiUtil.SetLabelText(trans, text); }
	public static void SetLabelText(Transform trans, string path, string text) { uiUtil.SetLabelText(trans, path, text); }

	/// ラベル(文字)にローカライズメッセージ値設定
	public static void SetLabelMsg(EarthUILabel label, string msgId) { uiUtil.SetLabelMsg(label, msgId); }
	public static void SetLabelMsg(Transform trans, string path, string msgId) { uiUtil.SetLabelMsg(trans, path, msgId); }
	public static void SetLabelMsg(Transform trans, string msgId) { uiUtil.SetLabelMsg(trans, msgId); }
}
