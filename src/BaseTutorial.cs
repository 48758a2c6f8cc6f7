/*
 * Tracks one tutorial step on the base screen: a building to touch and a building to point at,
 * each named by an ID that is either a plant ID or one of GACYA, CHARMAKE and SELL. Setup methods
 * store the ID, find and cache the building's Transform under root and mark it through its
 * BasePlant or BaseService. Mode is on while either ID is set, and tap handlers call IsDontTouch
 * to block other buildings and repeat taps once Selected is set. Reset clears the marks on the
 * cached Transforms, then every ID and cache.
 */
using UnityEngine;

public class BaseTutorial
{
	bool m_selected = false; //何かしらの操作が触られた
	string m_touchPlantID = null;	//触る対象の建物ID
	string m_cursorPlantID = null;	//表示する対象の建物ID

	/// <summary>
	/// When set, IsDontTouch blocks every tap whether Mode is on or not.
	/// </summary>
	bool m_DontTouch = false;	//やらせない

	Transform m_cursorPlantTrans = null;//指差す対象の建物
	Transform m_touchPlantTrans = null;	//直接タッチする対象の建物
	GameObject m_CursorTarget = null;
	
	// チュートリアルモード
	public bool Mode {
		get {
			// Depends only on the two IDs; DontTouch and Selected do not affect it.
			return( m_touchPlantID != null ||
					m_cursorPlantID != null );
		}
	}
	
	public bool Selected { 
		get {
			return m_selected;
		} set {
			m_selected = value;
		}
	}
	public bool DontTouch {
		get { 
			return m_DontTouch;
		} set {
			m_DontTouch = value;
		}
	}
	
	/// <summary>
	/// This fills the touch transform cache, as IsReadyCursor fills the cursor cache.
	/// </summary>
	public bool IsReadyTouch( Transform root, string plant_id ){
		// A service is ready when BaseObjectTreeLower on the BaseMng object has its object set up,
		// and a plant when its BaseObjPlant has; either way the Transform found stays cached.
		if(IsServiceId(plant_id))	return IsReadyService(root, plant_id, ref m_touchPlantTrans);
		else return IsReady(root, plant_id, ref m_touchPlantTrans);
	}
	public bool IsReadyCursor( Transform root, string plant_id ){
		if(IsServiceId(plant_id))	return IsReadyService(root, plant_id, ref m_cursorPlantTrans);
		else return IsReady(root, plant_id, ref m_cursorPlantTrans);
	}
	
	// タッチチュートリアルのセットアップ
	public void SetupTouch( Transform root, string plant_id ){
		// The ID is stored before the lookup, so Mode turns on even if no Transform is found.
		m_touchPlantID = plant_id;
		if(!IsServiceId(plant_id)){
			cacheTrans(root, plant_id, ref m_touchPlantTrans);
			SetTouch(plant_id);
		}else{
			cacheTransService(root, plant_id, ref m_touchPlantTrans);
			SetTouchService(plant_id);
		}
	}
	// カーソルチュートリアルのセットアップ
	public GameObject SetupCursor(Transform root, string plant_id ){

		// For a service ID the ID is stored inside SetupCursorService; the object to point at is
		// returned, or null.
		if(!IsServiceId(plant_id)){
			m_cursorPlantID = plant_id;
			cacheTrans(root, plant_id, ref m_cursorPlantTrans);
			m_CursorTarget = SetCursor(plant_id);
			return m_CursorTarget;
		}else{
			return SetupCursorService(root, plant_id);
		}
	}
	public GameObject SetupCursorProduce( Transform root, string plant_id ){
		GameObject go = null;
		// Service IDs are refused without storing anything; for a plant the cursor target is its
		// child offset/offset_product.
		if(IsServiceId(plant_id)){
			return go;
		}
		
		m_cursorPlantID = plant_id;
		cacheTrans(root, plant_id, ref m_cursorPlantTrans);
		if(m_cursorPlantTrans != null){
			// ビルボードも指す学習が入りそうなので、中央に設置された核を使う
			go = m_cursorPlantTrans.FindChild("offset/offset_product").gameObject;
		}
		return go;
	}
	GameObject SetupCursorService(Transform root, string id){
		if(!IsServiceId(id)){
			return null;
		}
		
		m_cursorPlantID = id;
		cacheTransService(root, id, ref m_cursorPlantTrans);
		if(m_cursorPlantTrans != null){
			return m_cursorPlantTrans.gameObject;
		}
		return null;
	}
	
	// チュートリアル終わったのでリセット
	public void Reset(){
		// Marks are cleared through the cached Transforms before they are dropped, since
		// afterwards nothing here refers to those buildings.
		Reset(ref m_touchPlantTrans);
		Reset(ref m_cursorPlantTrans);

		m_touchPlantTrans = null;
		m_cursorPlantTrans = null;

		m_touchPlantID = null;
		m_cursorPlantID = null;
		Selected = false;
	}
	
	//晒すべきなのか
	public bool IsDontTouch(BaseMng base_mng, bool isTutorialPlant){
		//触らせてはいけない
		bool tutorial_dont_touch = false;	//何があっても触らせない判定
		// A null base_mng gives false; the checks read base_mng.Tutorial rather than this
		// instance. In Mode with isTutorialPlant true the first tap is allowed, and once Selected
		// is set the result is true.
		if (base_mng != null)
		{
			if (base_mng.Tutorial.DontTouch){
				tutorial_dont_touch = true;
			}
			//チュートリアルの場合
			if (base_mng.Tutorial.Mode){
				if (!isTutorialPlant){
					tutorial_dont_touch = true;
				} else if (base_mng.Tutorial.Selected){
					//選択済みなら触らせない
					tutorial_dont_touch = true;
				}
			}
		}
		return tutorial_dont_touch;
	}
	
	// 完了判定
	public bool EndGetItem( Transform root, string plant_id ){
		Transform trans = null;
		BasePlant plant = null;
		// A fresh local is used so neither cache changes; false when no matching plant is found.
		cacheTrans(root, plant_id, ref trans);
		if(trans != null){
			plant = trans.GetComponent<BasePlant>();
			if(plant != null){
				return plant.IsGetItemEnd();
			}
		}
		return false;
	}
	
	/// <summary>
	/// An already-filled trans is kept, and no search for plant_id is made.
	/// </summary>
	public bool IsReady( Transform root, string plant_id, ref Transform trans ){
		BasePlant plant = null;
		cacheTrans(root, plant_id, ref trans);
		if(trans != null){
			plant = trans.GetComponent<BasePlant>();
			if(plant != null){
				//BaseObjPlantのobjの有無で判定しないとタッチが触れない
				return plant.BaseObjPlant.IsObjSetup();
			}
		}
		return false;
	}
	
	public bool IsReadyService(Transform root, string id, ref Transform trans){
		BaseService service = null;
		cacheTransService(root, id, ref trans);
		if(trans != null){
			service = trans.GetComponent<BaseService>();
			if(service != null){
				BaseMng baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
				if(baseMng != null){
					// Readiness for all three services comes from the same BaseObjectTreeLower on
					// the BaseMng object, not from the service itself.
					BaseObjectTreeLower objTreeLower = baseMng.GetComponent<BaseObjectTreeLower>();
					if(objTreeLower != null){
						//BaseObjTreeLowerのobjの有無で判定しないとタッチが触れない
						return objTreeLower.IsObjSetup();
					}
				}
			}
		}
		return false;
	}
	
	#region 内部関数
	// チュートリアルで触れるように
	void SetTouch(string plant_id){

		if(m_touchPlantTrans == null){
			return;
		}
		BasePlant plant = null;
		plant = m_touchPlantTrans.GetComponent<BasePlant>();
		if(plant != null){
			//触る場合のデータによって処理を分ける
			plant.SetTutorialTouchLimit(plant_id);
		}
	}
	void SetTouchService(string id){

		if(m_touchPlantTrans == null){
			return;
		}
		
		BaseService baseService;

		if( uiUtil.TryFindComponent<BaseService>(out baseService, m_touchPlantTrans, null)==true)
		{
			baseService.tutorial_target_gacya = false;
			baseService.tutorial_target_hair = false;
			baseService.tutorial_target_sell = false;
			// All flags are cleared first so only the matching one ends true; an unknown id leaves
			// all three false.
			switch(id)
			{
			case "GACYA":
				//触る場合のデータによって処理を分ける
				baseService.tutorial_target_gacya = true;
				break;
			case "CHARMAKE":
				baseService.tutorial_target_hair = true;
				break;
			case "SELL":
				baseService.tutorial_target_sell = true;
				break;
			}
		}
	}
	// チュートリアルで指す指にする
	GameObject SetCursor( string plant_id ){

		if(m_cursorPlantTrans == null){
			return null;
		}
		BasePlant plant = null;
		plant = m_cursorPlantTrans.GetComponent<BasePlant>();
		if(plant != null){
			//触る場合のデータによって処理を分ける
			return plant.SetTutorialCursor(plant_id);
		}
		return null;
	}
	
	void Reset(ref Transform trans){
		if(trans == null){
			return;
		}
		BasePlant plant = null;
		plant = trans.GetComponent<BasePlant>();
		if(plant != null)
		{
			plant.ResetTutorial();
		}
		else
		{
			BaseService service = trans.GetComponent<BaseService>();
			if(service != null)
			{
				service.ResetTutorial();
			}
		}
	}

	/// <summary>
	/// Searches only when trans is null; if no plant matches, trans stays null.
	/// </summary>
	public void cacheTrans(Transform root, string plant_id, ref Transform trans){
		//取得してない
		if(trans == null){
			BasePlant baseplant = null;
			cacheBasePlant(root, plant_id, ref baseplant);
			if(baseplant != null){
				trans = baseplant.transform;
			}
		}
	}
	
	public void cacheBasePlant(Transform root, string plant_id, ref BasePlant base_plant){
		// GetComponentsInChildren without the inactive flag skips inactive plants; the first plant
		// with an equal PlantID wins, and base_plant is left unchanged when none matches.
		BasePlant[] plants = root.GetComponentsInChildren<BasePlant>();
		foreach(BasePlant plant in plants){
			if(plant.PlantID.CompareTo(plant_id) == 0){
				base_plant = plant;
				break;
			}
		}
	}
	
	public void cacheTransService(Transform root, string id, ref Transform trans){
		// Unlike cacheTrans this always clears trans and searches again; an unknown id leaves it
		// null.
		trans = null;
		string path = null;
		switch(id)
		{
		case "SELL" : 		path = "offset/bg/offset/base_ALL_lower/offset_service/offset_Sell"; break;
		case "CHARMAKE" : 	path = "offset/bg/offset/base_ALL_lower/offset_service/offset_House"; break;
		case "GACYA" : 		path = "offset/bg/offset/base_ALL_lower/offset_service/offset_Shop"; break;
		}
		if(!string.IsNullOrEmpty(path)){
			trans = root.FindChild(path);
		}
	}
	
	//そもそも呼び出し先で確認してるのでここで確認する意味ない
	public bool IsServiceId(string id){
		// The same three IDs are the cases handled in cacheTransService and SetTouchService.
		if(id == "GACYA" || id == "CHARMAKE" || id == "SELL"){
			return true;
		}
		return false;
	}
	#endregion
}
