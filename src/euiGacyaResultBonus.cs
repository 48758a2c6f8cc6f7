/*
 * Shows the bonus items granted with a gacha draw as a row of icons with an OK button. SceneMain
 * loads the panel prefab and one icon layout per BonusList entry, waits until every icon is
 * enabled, and calls Init. SetVisible starts DispWait, which fades the background, places and
 * reveals the icons one by one at 0.1 s intervals, then plays the open animation. OK invokes
 * OnGacyaEndAction and ends the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class euiGacyaResultBonus : euiScene
{	
	private nguiObject m_ResultUi = null;
	
	private Transform mTrans;

	public System.Action OnGacyaEndAction;

	private List<euiIconItem> m_IconList = new List<euiIconItem>();
	
	public Transform cachedTransform
	{
		get{ return mTrans; }
	}

	/// <summary>
	/// Must be set before the scene runs. Load creates one icon per entry, and DispWait pairs icons
	/// and entries by index.
	/// </summary>
	public List<entityIdVal> BonusList{ get; set; }
		
	protected override void FinalizeScene()
	{
		Unload();
	}
	
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale,uiUtil.screenScale,uiUtil.screenScale );
		
		isInit = false;
		
		Load();
		
		if ( !m_ResultUi.isLoaded ){
			yield return WaitLoadObject( m_ResultUi );
		}
		
		while ( !isIconItemLoaded ) {
			yield return new WaitForEndOfFrame();
		}
				
		if ( m_ResultUi.isError ) {
			EndScene();
			yield break;
		}
		
		Init();
		
		isInit = true;
	}
	
	protected override void SetVisible( bool visible )
	{
		if ( m_visible == visible ) {
			return;
		}
		
		m_visible = visible;		
		
		if ( visible ) {
			this.ChangeLoadPriority( m_ResultUi );
			foreach(var icon in m_IconList)
			{
				icon.ChangeLoadPriority(10);
			}
			
			// Only one DispWait runs at a time; hiding stops a pending one before closing.
			if ( m_DispWaitCor == null ) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		} else {
			if ( m_DispWaitCor != null ) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			
			DispOffWait();
		}
	}
	
	IEnumerator m_DispWaitCor = null;
	IEnumerator DispWait()
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);
		while( !isInit ) {
			yield return null;
		}

		int count = BonusList.Count;

		for(int i = 0; i < count; i++)
		{
			euiIconItem icon = m_IconList[i];
			entityIdVal item = BonusList[i];
			
			// Centers the row with 130-unit spacing; with three icons the x positions are -130, 0
			// and 130.
			icon.transform.localPosition = new Vector3(-65f *(m_IconList.Count-1) + i * 130,0);

			// Each icon is named after its item id and shows its quantity but not its name; touch
			// handlers are set to null.
			icon.trans.name = item.id;
			icon.dispSetting.dispCount = true;
			icon.dispSetting.countNum = item.val;
			icon.dispSetting.dispName = false;
			icon.Disp();

			icon.SetTouchEvent(null, true);
			icon.SetTouchEventLong(null, true);
			
			yield return new WaitForSeconds(0.1f);
		}
		
		uiUtil.PlayAnim( mTrans, "open" );
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_OPEN_WINDOW", -1f, -1f);
		m_DispWaitCor = null;
	}
	
	/// <summary>
	/// Plays the close animation, deactivates the panel and fades the background back in.
	/// </summary>
	void DispOffWait()
	{
		uiUtil.PlayAnim( mTrans, "close" );
		uiUtil.SetActive( mTrans,false );
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}
	
	void Load()
	{
		if ( m_ResultUi == null )
		{
			m_ResultUi = LoadObject("Shop_Chest_Extra_UI");
		}

		BonusList.ForEach(comm =>
		{
			euiIconItem euiIcon = AddLayout<euiIconItem>();		
			euiIcon.useSkillPanel = true;
			euiIcon.Load();
			euiIcon.UpdateIconPanel(Earth.Item.GetItemId(comm.id), false);
			m_IconList.Add(euiIcon);
		});
	}
	
	void Unload()
	{
		DestroyObject( ref m_ResultUi );

		if(m_IconList != null)
		{
			foreach ( var icon in m_IconList ) {
				icon.Unload();
			}
			
			m_IconList.Clear();
			m_IconList = null;
		}
	}
	
	/// <summary>
	/// True once every icon is enabled; an empty list counts as loaded.
	/// </summary>
	bool isIconItemLoaded{
		get{
			foreach ( var icon in m_IconList ) {
				if ( !icon.isEnable ) {
					return false;
				}
			}

			return true;
		}
	}

	void Init()
	{
		m_ResultUi.Instantiate( gameObject );
		Transform tf = mTrans = m_ResultUi.transform;
		uiUtil.SetActive(tf,false);
		
		tf.localPosition = new Vector3(0.0f,0.0f);
		
		euiButton.AddTouchEventOnce(tf,"Offset/Btn",OnTouchOk);
		uiUtil.InitAnim( tf, new string[]{ "idle_out", "open", "close" });

		uiUtil.SetLabelMsg( mTrans, "Offset/Btn/Label", "SYS_OK" );
		uiUtil.SetLabelMsg( mTrans, "Offset/Title/label_Title", "SYS_GACHA_BONUS_TITLE" );
		uiUtil.SetLabelMsg( mTrans, "Offset/Title/Label", "SYS_GACHA_BONUS_SEND_PRESENT" );

	}

	void OnTouchOk(GameObject obj)
	{
		if(OnGacyaEndAction != null)
			OnGacyaEndAction();

		EndScene();
	}
	
}
