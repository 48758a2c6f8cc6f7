/// <summary>
/// 支配人対応の建物クラス
/// </summary>
using UnityEngine;

/// <summary>
/// Each click handler first returns unless BaseMng.IsBasePlay and CheckSelectPlant pass, then asks
/// Tutorial.IsDontTouch with its own flag as the isTutorialPlant argument.
/// </summary>
public class BaseService : MonoBehaviour{

	//建物に対して触る際の条件を作る
	//--- チュートリアル ---
	public bool tutorial_target_gacya = false;//ガチャ
	/// <summary>
	/// Set by BaseTutorial.SetTouchService, which clears all three and then sets at most one;
	/// ResetTutorial clears them again.
	/// </summary>
	public bool tutorial_target_hair = false;//キャラメイク
	public bool tutorial_target_sell = false;//販売
	//--- チュートリアル ---
	
	// Use this for initialization
	void Start () {
	}
	
	public void ResetTutorial(){
		tutorial_target_gacya = false;
		tutorial_target_hair = false;
		tutorial_target_sell = false;
	}
	#region gacha_shop
	/// <summary>
	/// 触れたときの通知
	/// </summary>
	/// <param name="obj"></param>
	public void OnClick_offset_Shop(GameObject obj){
		if(BaseMng.IsBasePlay() == false)
		{
			return;
		}
		if(BaseMng.CheckSelectPlant() == false){
			return;
		}
		//タップを禁止にするかどうか
		bool tutorial_dont_touch = false;	//何があっても触らせない判定
		
		//BaseMng参照
		BaseMng baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		// Worked out before the gacha-list and item-box checks but only used after them; a
		// permitted tap in tutorial mode sets Selected, and IsDontTouch then blocks later taps.
		tutorial_dont_touch = baseMng.Tutorial.IsDontTouch(baseMng, tutorial_target_gacya);
		
		//データが無いので触れない
		if(baseMng.GetGacyaList() == null){
			return;
		}
		if(baseMng.IsPlayItemBoxButton()){
			return;
		}
		//触っていい場合
		if(tutorial_dont_touch == false){
			//触ったと通知
			if (baseMng.Tutorial.Mode){
				baseMng.Tutorial.Selected = true;
			}

			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_TAP_BOX");
			// ガチャを開く
			Earth.GemShop.OpenMenu();
		}
	}

	/// <summary>
	/// 触れたときの通知
	/// </summary>
	/// <param name="obj"></param>
	public void OnClick_offset_Sell(GameObject obj){
		if(BaseMng.IsBasePlay() == false)
		{
			return;
		}
		if(BaseMng.CheckSelectPlant() == false){
			return;
		}
		//BaseMN参照
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		// The menu scene is requested before the item-box check, so that early return still leaves
		// it requested.
		euiBaseMenu baseMenu = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseMenu>();
		Transform camera_target = null;
		if(base_mng.IsPlayItemBoxButton()){
			return;
		}

		//nullチェックしておく必要性がない気がするけどね
		if(baseMenu != null)
		{
			//タップを禁止にするかどうか
			bool is_tutorial_dont_touch = false;	//何があっても触らせない判定
			is_tutorial_dont_touch = base_mng.Tutorial.IsDontTouch(base_mng, tutorial_target_sell);

			if (is_tutorial_dont_touch == false)
			{
				//触ったと通知
				if (base_mng.Tutorial.Mode){
					base_mng.Tutorial.Selected = true;
				}
				
				SingletonMonoBehaviour<nguiMng>.instance.IsPlayScene<euiBase>();
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_TAP_SHOP");
							
				// The camera focuses on the child offset_name when present, otherwise on this
				// building.
				camera_target = transform.FindChild("offset_name");
				
				if(camera_target == null)
				{
					camera_target = transform;
				}
				
				baseMenu.m_Type = euiBaseMenu.MENU_TYPE.SHOP;
				baseMenu.FadeValue = 1;
				// When the menu finishes closing, StartDollyCamera runs again on the same target
				// with 30 in place of the 25 used on opening and without the 0.5f argument.
				baseMenu.m_cbUICloseFinish = ()=>
				{
					base_mng.StartDollyCamera(camera_target.transform, -250, 30);
				};
				baseMenu.SetAnim(true);
				baseMenu.UIOpenStart();

				base_mng.StartDollyCamera(camera_target.transform, -250, 25, 0.5f);
				// Clamp mode is turned off here; this handler does not turn it back on.
				base_mng.CameraClampMode = false;
				// 家具販売演出解禁していたら解禁済みフラグを立てる
				SingletonMonoBehaviour<LuaMng>.instance.CreateFromBase(LuaMng.eReservedFunction.Base_Sell_Touch);
            }
		}
	}

	/// <summary>
	/// 触れたときの通知
	/// </summary>
	/// <param name="obj"></param>
	public void OnClick_offset_House(GameObject obj){
		if(BaseMng.IsBasePlay() == false)
		{
			return;
		}
		if(BaseMng.CheckSelectPlant() == false){
			return;
		}
		//タップを禁止にするかどうか
		bool tutorial_dont_touch = false;	//何があっても触らせない判定
		//BaseMng参照
		BaseMng baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		tutorial_dont_touch = baseMng.Tutorial.IsDontTouch(baseMng, tutorial_target_hair);
		if(baseMng.IsPlayItemBoxButton()){
			return;
		}
		//触っていい場合
		if(tutorial_dont_touch == false){
			//触ったと通知
			if (baseMng.Tutorial.Mode){
				baseMng.Tutorial.Selected = true;
			}
			// The house tap opens no menu itself; it only switches the scene manager's mode to
			// CharMake.
			SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.CharMake;
		}
	}
	#endregion

}
