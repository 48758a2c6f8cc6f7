/*
 * A layout that loads one prefab by name and shows or hides the instance. Setup starts StartSetup
 * on CoroutineMng, which loads the object, waits for it, and instantiates it in Init. Init applies
 * the stored position, scale, depth and animation tags, and StartSetup then sets isInit.
 * SetVisible starts DispWait or DispOffWait, and both wait for isInit. Showing uses openAnim or
 * plain activation, while hiding uses closeAnim or deactivation and then unloads. Show and hide
 * share m_DispWaitCor, so a hide cancels a pending show.
 */
using UnityEngine;
using System;
using System.Collections;

public class euiBaseObject : euiLayout
{
	private nguiObject m_ObjectUI;

	private Transform mTrans;
	public Transform cTransform { get{ return mTrans;} }

	private IEnumerator		m_DispWaitCor;
	private IEnumerator		m_SetupCor;

	protected bool			isInit = false;

	public string			prefabName;
	public Vector3			setupPos = Vector3.zero;
	public float			setupScale = 1.0f;
	public string[]			initAnim;
	public int				addDepth;
	public string			openAnim;
	public string			closeAnim;					

	public delegate void SetupedCB(euiBaseObject base_obj);
	public SetupedCB m_setupedCB;

	public bool IsInit()
	{
		return isInit;
	}

	/// <summary>
	/// No second coroutine starts while one is pending or after init has finished.
	/// </summary>
	public void Setup()
	{
		if( m_SetupCor == null && isInit == false )
		{
			m_SetupCor = StartSetup();
			SingletonMonoBehaviour<CoroutineMng>.instance.StartCoroutine( m_SetupCor);
		}
	}

	public IEnumerator StartSetup()
	{
		// On this early exit m_SetupCor stays set, so later Setup calls start nothing.
		if( string.IsNullOrEmpty(prefabName) )
			yield break;

		isInit = false;

		Load();
		if( m_ObjectUI.isLoaded == false )
		{
			yield return WaitLoadObject( m_ObjectUI );
		}
		
		if( m_ObjectUI.isError )
		{
			Unload();
			yield break;
		}

		Init ();

		isInit = true;
		m_SetupCor = null;
	}

	/// <summary>
	/// A repeated value is ignored. Showing raises the load priority and starts DispWait unless one
	/// is already pending. Hiding stops any pending show before starting DispOffWait.
	/// </summary>
	protected override void SetVisible( bool visible )
	{
		if( m_visible == visible )
		{
			return;
		}
		m_visible = visible;

		if( visible )
		{
			ChangeLoadPriority( m_ObjectUI );

			if( m_DispWaitCor == null )
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		}
		else
		{
			if( m_DispWaitCor != null )
			{
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}

			m_DispWaitCor = DispOffWait();
			CoroutineMng.Start( m_DispWaitCor );
		}
	}
	
	public override bool IsActive()
	{
		if (mTrans == null)  return false;
		return mTrans.gameObject.activeSelf;
	}

	public override bool isLoaded
	{
		get { return (m_ObjectUI == null ? false : m_ObjectUI.isLoaded); }
	}

	public override bool isEnable
	{
		get { return (m_ObjectUI == null ? false : m_ObjectUI.isEnable); }
	}

	public override bool isError
	{
		// It reports an error while nothing has been loaded.
		get { return (m_ObjectUI == null ? true : m_ObjectUI.isError); }
	}

	public override void ChangeLoadPriority( int pri )
	{
		if( m_ObjectUI != null )
		{
			m_ObjectUI.ChangeLoadPriority( pri );
		}
	}

	void Load()
	{
		if( m_ObjectUI == null )
		{
			m_ObjectUI = LoadObject( prefabName );
		}
	}

	public override void Unload()
	{
		// Unload does nothing before init, so it also skips the coroutine stops below.
		if( isInit == false )
		{
			return;
		}

		if( m_DispWaitCor != null )
		{
			SingletonMonoBehaviour<CoroutineMng>.instance.StopCoroutine( m_DispWaitCor );
		}

		if( m_SetupCor != null )
		{
			SingletonMonoBehaviour<CoroutineMng>.instance.StopCoroutine( m_SetupCor );
		}

		DestroyObject( ref m_ObjectUI );

		m_ObjectUI = null;

		isInit = false;
		
		base.Unload();
	}
	
	void Init()
	{
		try
		{
			m_ObjectUI.Instantiate(gameObject);
		}
		catch(Exception ex) {
			Exception e = new Exception(ex.Message, ex.InnerException);
			Crittercism.LogHandledException( e );
			return;
		}
		
		mTrans = m_ObjectUI.transform;
		Transform trans = mTrans;
		// The instance starts inactive, and DispWait later turns it on.
		uiUtil.SetActive (trans, false);
		
		uiUtil.AddDepth(trans, addDepth);
		
		trans.localPosition = setupPos;
		trans.localScale = new Vector3(setupScale, setupScale, setupScale);
		
		// A null initAnim falls back to the idle_out, open and close tags.
		uiUtil.InitAnim(trans, initAnim != null ? initAnim : new string[]{"idle_out", "open", "close"});
		// When the close animation reports its tag, the instance is deactivated. The open tag
		// needs no action.
		uiUtil.RegisterAnimCallBack(mTrans, delegate(GameObject obj, string tag){
			switch (tag)
			{
			case "open": break;
			case "close":
				uiUtil.SetActive (mTrans, false);
				break;
			}
		});
		if (m_setupedCB != null) m_setupedCB (this);
	}

	/// <summary>
	/// Waits one frame at a time until init is done. With no openAnim, the instance is simply
	/// activated.
	/// </summary>
	IEnumerator DispWait()
	{
		while( isInit == false )
		{
			yield return null;
		}

		if( string.IsNullOrEmpty(openAnim) )
		{
			uiUtil.SetActive(mTrans, true);
		}
		else
		{
			uiUtil.PlayAnim(mTrans, openAnim);
		}
		m_DispWaitCor = null;
	}
	
	IEnumerator DispOffWait()
	{
		while( isInit == false )
		{
			yield return null;
		}
		if( string.IsNullOrEmpty(closeAnim) )
		{
			uiUtil.SetActive(mTrans, false);
		}
		else
		{
			uiUtil.PlayAnim(mTrans, closeAnim);
		}
		
		m_DispWaitCor = null;

		// Hiding ends by unloading, so the object must go through Setup again before it can be
		// shown.
		Unload();
	}
}
