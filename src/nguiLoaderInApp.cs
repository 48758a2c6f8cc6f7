/*
 * Wraps an asset already in memory, so it always reports loaded and succeeds exactly when the
 * asset is non-null. It runs callbacks at once instead of storing them.
 */
using UnityEngine;

public class nguiLoaderInApp : nguiLoaderBase
{
    public nguiLoaderInApp(string filename , eUIResType resType , Object asset)
    {
        m_filename = filename;
        m_resType = resType;
        ResetSharedCount();
        m_fileInfo = null;
        m_asset = asset;
    }

    /// <summary>
    /// Resets every field, including the shared count to 0, by dropping references only.
    /// </summary>
    public void Clear()
    {
        m_filename = null;
        m_resType = eUIResType.Unknown;
        m_sharedCount = 0;
        m_fileInfo = null;
        m_asset = null;
    }

    public void CopyTo(nguiLoaderInApp loader)
    {
        if (loader == null) return;
        //-----
        loader.m_filename = m_filename;
        loader.m_resType = m_resType;
        loader.m_sharedCount = m_sharedCount;
        loader.m_fileInfo = m_fileInfo;
        // Copies references only, so both loaders point at the same asset.
        loader.m_asset = m_asset;
    }

    public override void Unload()
    {
        if (null != m_asset)
        {
            m_asset = null;
        }

        Clear();
    }

    public override Object asset { get { return m_asset; } }
    public override bool isLoaded { get { return true; } }
    public override bool isSuccess { get { return m_asset != null; } }
    public override bool isError { get { return m_asset == null; } }

	// ローダーへのコールバックを登録させる
	public override void RegisterCallBackOnLoaded(System.Action<nguiLoaderBase> cb)
	{
		// アプリ内リソースなのでcallすぐする
		if(cb != null)
		{
			// Runs synchronously inside the registration call, before it returns.
			cb(this);
		}
	}

    //--------------------------------------------------
    private Object m_asset;
}
