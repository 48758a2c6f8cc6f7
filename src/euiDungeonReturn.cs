/*
 * Shows a dungeon-return popup. SceneMain loads the "Starting_Use_Popup" object and waits for it.
 * On success, Init instantiates it under this scene's object with the title and return sets shown,
 * and then isInit is set. SetVisible(true) starts DispWait, which calls FadeOut and waits on
 * isInit before activating the popup, so showing may be asked for before loading ends.
 * SetVisible(false) cancels a pending DispWait, hides the popup and calls FadeIn.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// ダンジョン帰還
/// </summary>
public class euiDungeonReturn : euiScene
{
	private nguiObject m_PopUi = null;
	private Transform mTrans = null;

	/// <summary>
	/// Holds the running DispWait coroutine. It is non-null only until DispWait finishes, so
	/// SetVisible can avoid starting a second one and can stop a pending one.
	/// </summary>
	IEnumerator m_DispWaitCor = null;

	public Transform cachedTransform
	{
		get { return mTrans; }
	}

    protected override void FinalizeScene()
    {
        Unload();
    }

	protected override IEnumerator SceneMain()
	{

        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        isInit = false;

        Load();

        if (!m_PopUi.isLoaded)
        {
            yield return WaitLoadObject(m_PopUi);
        }

        // On a load error the scene ends here and Init does not run, so mTrans stays null and
        // isInit stays false.
        if (m_PopUi.isError) {
            EndScene();
            yield break;
        }

        Init();

        isInit = true;
	}

	protected override void SetVisible(bool visible)
	{

		if (m_visible == visible) {
			return;
		}

		m_visible = visible;

		if (visible) {

			ChangeLoadPriority(m_PopUi);

			if (m_DispWaitCor == null) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}

		} else {

			if (m_DispWaitCor != null) {
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}

			DispOffWait();
		}
	}

	IEnumerator DispWait()
	{

		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);

		while (!isInit) {
			yield return null;
		}

		uiUtil.SetActive(mTrans, true);

		m_DispWaitCor = null;
	}

	void DispOffWait()
	{
		uiUtil.SetActive(mTrans, false);

		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_PopUi);
	}

	#region privates

	/// <summary>
    /// 読み込み
	/// </summary>
	private void Load()
	{

        if (m_PopUi == null)
        {
            m_PopUi = LoadObject("Starting_Use_Popup");
        }

	}

	/// <summary>
    /// 解放
	/// </summary>
	private void Unload()
	{
        DestroyObject(ref m_PopUi);
	}

    /// <summary>
    /// 初期化
    /// </summary>
    private void Init()
    {
        m_PopUi.Instantiate(gameObject);

        Transform trans = mTrans = m_PopUi.transform;

        uiUtil.SetActive(trans, false);
        uiUtil.SetActive(trans, "Offset/Use_Item_set", false);
        uiUtil.SetActive(trans, "Offset/Title_set", true);
        uiUtil.SetActive(trans, "Offset/Return_set", true);

        trans.localPosition = new Vector3(0f, -400f);

    }

    #endregion

}
