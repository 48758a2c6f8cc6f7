/*
 * Tracks an isInit flag, which Load sets false and Init sets true, and reports loading, errors and
 * load priority through the single smallMedalUI object. A null smallMedalUI counts as loaded and
 * error-free. DoSetVisible returns at once while smallMedalUI is null. Otherwise it waits one
 * frame at a time until isInit is true, then stores the requested visibility in m_visible.
 */
using UnityEngine;
using System.Collections;

using Earth;

public class euiSmallMedal : euiLayout 
{
    nguiObject smallMedalUI = null;

	// 初期化済みフラグ
	public bool isInit { get; private set; }

    Earth.Util.CoroutineRunner runner = null;

    // 読み込み
    public void Load()
    {
        isInit = false;
    }

    // 初期化
    public void Init()
    {
        isInit = true;
    }

    public int num
    {
        set
        {
        }
    }

    // 表示メソッド
    protected override void SetVisible(bool visible)
	{
	}

    IEnumerator DoSetVisible(bool visible)
    {
        // ロード中かイベント中なら何もしない
        if (smallMedalUI == null)
        {
            yield break;
        }

        while (isInit == false)
        {
            yield return 0;
        }
        
		
        // 状態を切り替え
        if (m_visible != visible)
        {
            m_visible = visible;
        }
    }

    // 解放
    public override void Unload()
    {
        this.isInit = false;

        // The runner is disposed only if one exists, and then cleared so a second Unload does not
        // dispose it again.
        if (this.runner != null)
        {
            this.runner.Dispose();
            this.runner = null;
        }

        this.UnloadObject(ref smallMedalUI);

        base.Unload();
    }

    public override void ChangeLoadPriority(int pri)
    {
        if (smallMedalUI != null)
        {
            smallMedalUI.ChangeLoadPriority(pri);
        }
    }

    // ロード済みか調べる
    public override bool isLoaded
    {
        get
        {
            if ((smallMedalUI != null) && (!smallMedalUI.isLoaded)) { return ( false ); }
            return ( true );
        }
    }

    // エラーが発生したかを調べる
    public override bool isError
    {
        get
        {
            if ((smallMedalUI != null) && (smallMedalUI.isError)) { return (true); }
            return ( false );
        }
    }
}
