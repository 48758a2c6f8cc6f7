/*
 * Shows a single prefab, named by m_prefabName, under this scene without keeping any scene state
 * of its own. SceneMain must run first: it builds m_Info from the prefab path and this transform,
 * and later calls read it. DispObject creates the object from m_Info when none is held, then runs
 * the setup callback at once or registers it for later. By default that callback places the object
 * under the parents stored in m_Info. DispOffObject hides the object and drops the reference.
 * FinalizeScene unloads it.
 */
using System.Collections;
using Earth.BaseUI;
using UnityEngine;
using System;

/// <summary>
/// シーン情報を持たずにprefabを表示したいクラス
/// Object情報のみを保存。
/// </summary>
public class euiBaseSimpleObject : euiScene
{
    /// <summary>
    /// prefabのリソースパス
    /// </summary>
    public string m_prefabName;
    
    //保存用にinfoを分割
    private euiBaseObject             m_baseObject;
    
    private Earth.BaseUI.BaseObject.Info m_Info;

    public System.Action m_onFallThroughPress;

    private euiBaseObject.SetupedCB m_cbSetuped;

    private void Awake() {}
    private void Update() {}

	public bool IsEnable 
	{
		get 
		{
			// This is true only after SceneMain has built m_Info and the object reports its setup
			// as finished. DispOffObject or FinalizeScene clearing the object makes it false
			// again.
			if ( m_Info != null && m_baseObject != null && m_baseObject.IsInit() ) {
				return true;
			}
			return false;
		}
	}
	
    /// <summary>
    /// パーツ一つだけ帰す場合
    /// </summary>
    public euiBaseObject GetBaseObject() { return m_baseObject;}
	
	protected override void FinalizeScene()
	{
        if(m_baseObject != null)
        {
            m_baseObject.Unload();
            m_baseObject = null;
        }
    }
	
	protected override IEnumerator SceneMain()
	{
        // This captures the current m_baseObject, which is still null unless an object is already
        // displayed.
        m_Info = new Earth.BaseUI.BaseObject.Info(this, m_prefabName, Vector3.zero, 1.0f, m_transform, null, 100, m_baseObject);
        
		isInit = true; yield break;
	}

    /// <summary> エモート等の更新されるもの </summary>
    public void DispObject(Transform baseP=null, Transform keepP=null)
    {
        Disp( renderQueue );
        
        // The parents are stored before the callback below runs, because the default callback
        // reads them back from m_Info.
        SetupInfoParent( baseP, keepP );

        //PrefabがNULL or すでに作成されているならSetupedCB内まで進める
        if(m_baseObject == null)
        {
            // A new object is created only when none is held, so repeated calls reuse the same
            // instance.
            m_baseObject = Earth.BaseUI.BaseObject.Disp(m_Info);
        }

        //表示が完了していない場合コールバック登録
        if(!m_baseObject.IsInit())
        {
            // The object is not ready yet, so it invokes this callback itself when setup
            // completes. A callback set with SetSetupedCB replaces the default positioning.
            m_baseObject.m_setupedCB = (m_cbSetuped == null) ?
                    new euiBaseObject.SetupedCB(SetupedCB) : m_cbSetuped;
        }
        else
        {
            // The object is already ready, so the same choice of callback runs immediately
            // instead.
            if (m_cbSetuped == null)
            {
                SetupedCB(m_baseObject);
            }
            else
            {
                m_cbSetuped(m_baseObject);
            }
        }
    }

    /// <summary> エモート等の更新されるものの消去 </summary>
    public void DispOffObject(bool test = false)
    {
        Earth.BaseUI.BaseObject.DispOff(m_baseObject);

        DispOff();

        // Clearing the reference makes the next DispObject create a new object through
        // BaseObject.Disp.
        m_baseObject = null;
    }

    /// <summary> セットアップインフォの親情報更新 </summary>
    public void SetupInfoParent(Transform baseP, Transform keepP)
    {
        if (m_Info == null) return;

        m_Info.baseP = baseP;
        m_Info.keepP = keepP;
    }

    private void SetupedCB(euiBaseObject base_obj)
    {
        SetParentPosKeepInfo();
    }

    /// <summary> Setupするときのコールバック設定 </summary>
    public void SetSetupedCB(euiBaseObject.SetupedCB cb)
    {
        m_cbSetuped = cb;
    }

    /// <summary> SetParentPosKeepを現在の情報で行います </summary>
    public void SetParentPosKeepInfo()
    {
        Earth.BaseUI.BaseObject.SetParentPosKeep(m_baseObject, m_Info.baseP, m_Info.keepP);
    }

    /// <summary>
    /// isDown is not checked, so the handler runs for both press and release.
    /// </summary>
    public override void OnFallThroughPress(bool isDown)
    {
        if (m_onFallThroughPress != null)
		{
            m_onFallThroughPress();
        }
    }

    /// <summary>
    /// アニメーション再生
    /// </summary>
    public void PlayAnim(string tag)
    {
        if(m_Info == null) return;

        if(m_baseObject != null && m_baseObject.IsInit())
        {
            uiUtil.PlayAnim(m_baseObject.gameObject, tag);
        }
    }

    /// <summary> 表示レンダーキューの置き換え </summary>
    public void SetRenderQueue(int queue)
    {
        GraphicsUtil.SetRenderQueue(m_baseObject.gameObject, queue);
    }

    /// <summary> ローカルポジションと拡大率のセットを行います </summary>
    public void SetLocalPosition(Vector3 pos, float scale = 1.0f)
    {
        if(m_Info == null) return;

        if(m_baseObject != null)
        {
            Earth.BaseUI.BaseObject.SetupTrans(m_baseObject, pos, scale);
            // localPosition is written directly only once setup is done. Before that, only
            // BaseObject.SetupTrans receives the position.
            if(m_baseObject.IsInit()) m_baseObject.trans.localPosition = pos;
        }
    }

    /// <summary> ローカルポジションと拡大率のセットを行います </summary>
    public void SetupTrans(Vector3 pos, float scale = 1.0f)
    {
        if(m_Info == null) return;

        if(m_baseObject != null)
        {
            Earth.BaseUI.BaseObject.SetupTrans(m_baseObject, pos, scale);
        }
    }

    /// <summary> 再生情報の操作 </summary>
    public void SetIsPlay(bool isPlay) { m_isPlay = isPlay; }
}
