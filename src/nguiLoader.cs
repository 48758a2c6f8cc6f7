/*
 * Tracks an asset loaded through an ExternalRequest and notifies registered callbacks when loading
 * ends. UpdateStatus derives the status from the request; it runs at construction and again from
 * OnLoaded. The private status setter invokes and then clears the callbacks once, on the change
 * into Complete or Error. Unload leaves the resource manager's cache, detaches font materials,
 * hands the request to ExternalMng and resets every field.
 */
using UnityEngine;

//-----------------------------------------------
/// <summary>アセットローダ</summary>
public class nguiLoader : nguiLoaderBase
{
    public ExternalRequest externalRequest { get { return m_request; } }
    //-------------------------------------------

    public nguiLoader(string filename , eUIResType resType , ExternalRequest request , entityEncryptFileMap fileInfo)
    {
        m_filename = filename;
        m_resType = resType;
        // The creator holds the first reference, so the shared count starts at 1.
        ResetSharedCount();
        m_fileInfo = fileInfo;
        m_request = request;
        ClearCallBack();

        released = false;

        // Callbacks were just cleared, so an already finished request fires nothing here. Later
        // registrations run immediately.
        UpdateStatus();
    }

    public void CopyTo(nguiLoader loader)
    {
        // Shallow copy: the target then refers to the same request, status and callback delegate.
        if (loader == null) return;
        //-----
        loader.m_filename = m_filename;
        loader.m_resType = m_resType;
        loader.m_sharedCount = m_sharedCount;
        loader.m_fileInfo = m_fileInfo;
		loader.m_request = m_request;
        loader.m_status = m_status;
        loader.m_cb = m_cb;
        loader.released = released;
    }

	public eStatus status
	{
		get { return m_status; }
		private set
		{
			// Only a real change fires callbacks, so repeated UpdateStatus calls with the same
			// result notify nobody.
			if (m_status != value)
			{
				m_status = value;
				if (isLoaded)
				{
					OnCallBack();
				}
			}
		}
	}

	public override Object asset
	{
		get
		{
			return m_request != null
				? m_request.asset
				: null;
		}
	}

	public ExternalAtlas atlas
	{
		get	{ return m_request != null ? m_request.unit as ExternalAtlas : null; }
	}

	public override bool isLoaded
	{
		get { return status == eStatus.Complete || status == eStatus.Error; }
	}

	public override bool isSuccess
	{
		get { return status == eStatus.Complete; }
	}

	public override bool isError
	{
		get { return status == eStatus.Error; }
	}

	public override void Unload()
	{
        if (SingletonMonoBehaviour<nguiResourceMng>.IsInstance())
        {
            SingletonMonoBehaviour<nguiResourceMng>.instance.UnloadCache(this);
        }

		ClearCallBack();

		if (m_request != null)
		{
			// Bitmap and dynamic fonts get extra cleanup: their material is unhooked from the font
			// before the request itself is unloaded.
			switch(m_resType)
			{
			case eUIResType.BitmapFont:
				UIFont font = m_request.asset as UIFont;
				if (font != null)
				{
					Material mat = font.material;
					if (mat != null)
					{
						font.material = null;
						SystemUtil.RemoveDependenciesMaterial(mat);
					}
				}
				break;
			case eUIResType.Font:
				Font ttfont = m_request.asset as Font;
				if(ttfont != null)
				{
					Material mat = ttfont.material;
					if(mat != null)
					{
						ttfont.material = null;
						SystemUtil.RemoveDependenciesMaterial(mat);
					}
				}
				break;
			}

			if (SingletonMonoBehaviour<ExternalMng>.IsInstance())
			{
				SingletonMonoBehaviour<ExternalMng>.instance.Unload(m_request);
			}

			m_request = null;
		}

		m_filename = null;
		m_resType = eUIResType.Unknown;
		// Set directly rather than through status, so no callback fires during unload.
		m_status = eStatus.NULL;
		m_sharedCount = 0;
		m_fileInfo = null;
		released = false;
	}

	// ローダーへのコールバックを登録させる
	public override void RegisterCallBackOnLoaded(System.Action<nguiLoaderBase> cb)
	{
		if(cb != null)
		{
			if(isLoaded)
			{
				// The loader is already loaded, so the callback runs at once and is not stored.
				cb.Invoke(this);
			}
			else
			{
				m_cb += cb;
			}
		}
	}

	// ローダーへのコールバックを破棄
	public void ClearCallBack()
	{
		if(m_cb != null)
		{
			m_cb = null;
		}
	}

	// ローダ登録コールバックへ呼ぶ場所
	void OnCallBack()
	{
		if (m_cb != null)
		{
			if (m_cb != null)
			{
				m_cb(this);
			}

			// 呼んだらクリアする
			ClearCallBack();
		}
	}

	public void OnLoaded(ExternalRequest request)
	{
		// The resource manager is told before the status changes, so it handles the loader before
		// any callback runs.
		SingletonMonoBehaviour<nguiResourceMng>.instance.OnLoaded(this);
		UpdateStatus();
	}

	public void UpdateStatus()
	{
		if (externalRequest == null)
		{
			status = eStatus.NULL;
		}
		else if (externalRequest.IsLoading())
		{
			status = eStatus.Loading;
		}
		else if (externalRequest.IsError())
		{
			status = eStatus.Error;
		}
		else
		{
			status = eStatus.Complete;
		}
        
	}

	//===========================================================
	private ExternalRequest m_request;
	private eStatus m_status = eStatus.NULL;

	private System.Action<nguiLoaderBase> m_cb;
	public bool released;

	public enum eStatus
	{
		NULL,
		Loading,
		Complete,
		Error,
	}
}
