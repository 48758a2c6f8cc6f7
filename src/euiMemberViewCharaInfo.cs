/*
 * Holds the character-info panel and the zoom bar for the member view as a child scene. SceneMain
 * loads both layouts under this transform and waits for them. Any layout that failed is unloaded
 * and set to null, the rest are initialized, and only then is isInit set. SetDispPosition,
 * SetZoomBarDispPosition and SetMember queue coroutines that wait for isInit, so the parent may
 * call them before loading finishes. SetVisible follows the same cancel-then-start pattern as the
 * parent view.
 */
using Earth.Util.Extentions;
using CoroutineRunner = Earth.Util.CoroutineRunner;

/// <summary>
/// メンバー閲覧のキャラクター情報.
/// </summary>
public class euiMemberViewCharaInfo : euiScene
{
	/// <summary>
	/// キャラクター情報.
	/// </summary>
	private euiPartyTopCharaInfo charaInfoUI;

	/// <summary>
	/// Zモード用ゲージバー.
	/// </summary>
	public euiPartyEquipZoomBar.IChangeSliderValueEventListener
		ChangeSliderValueEventListener;

	/// <summary>
	/// ゲージバー.
	/// </summary>
	private euiPartyEquipZoomBar zoomBarUI;
		
	/// <summary>
	/// 処理スロット.
	/// </summary>
	private CoroutineRunner coroutineRunner = new CoroutineRunner();
	
	/// <summary>
	/// 処理スロット内で表示操作を行ったインデックス.
	/// </summary>
	private int setVisibleActionIndex = -1;

	/// <summary>
	/// キャラクター情報の表示座標を設定.
	/// </summary>
	public void SetDispPosition(UnityEngine.Vector3 position)
	{
		// The slot index is not kept, so the DoRequestStop call in SetVisible never cancels this
		// coroutine.
		coroutineRunner.DoExec(DoSetDispPosition(position));
	}

	private System.Collections.IEnumerator DoSetDispPosition(UnityEngine.Vector3 position)
	{	
		while (isInit == false)
		{
			yield return 0;
		}
		
		if (charaInfoUI != null)
		{
			charaInfoUI.SetDispPosition(position);		
		}
	}
	
	/// <summary>
	/// ズームバーの表示座標を設定.
	/// </summary>
	public void SetZoomBarDispPosition(UnityEngine.Vector3 position)
	{
		coroutineRunner.DoExec(DoSetZoomBarDispPosition(position));
	}
	
	private System.Collections.IEnumerator DoSetZoomBarDispPosition(UnityEngine.Vector3 position)
	{	
		while (isInit == false)
		{
			yield return 0;
		}
		
		if (zoomBarUI != null)
		{
			zoomBarUI.trans.localPosition = position;		
		}
	}	
	
	/// <summary>
	/// 設定されているキャラクターを変更.
	/// </summary>
	public void SetMember(entityMember member)
	{
		coroutineRunner.DoExec(DoSetMember(member));
	}

	private System.Collections.IEnumerator DoSetMember(entityMember member)
	{	
		while (isInit == false)
		{
			yield return 0;
		}
		
		if (charaInfoUI != null)
		{
			charaInfoUI.member = member;
		}
	}
	
	protected override System.Collections.IEnumerator SceneMain()
	{
		if (isInit)
		{
			yield break;
		}
		
		charaInfoUI = AddLayout<euiPartyTopCharaInfo>(m_transform);
		charaInfoUI.Load(false);
	
		zoomBarUI = AddLayout<euiPartyEquipZoomBar>(m_transform);
		zoomBarUI.Load();
		
		// Both loads were started above, so waiting on them in turn still lets them overlap.
		while (charaInfoUI.isLoaded == false)
		{
			yield return 0;
		}
		
		while (zoomBarUI.isLoaded == false)
		{
			yield return 0;
		}
		
		// A failed layout is unloaded and nulled, but the scene still finishes with isInit set.
		// Every later use therefore checks for null.
		if (charaInfoUI.isError)
		{
			charaInfoUI.Unload();
			charaInfoUI = null;
		}
		
		if (zoomBarUI.isError)
		{
			zoomBarUI.Unload();
			zoomBarUI = null;
		}
		
		if (charaInfoUI != null)
		{
			charaInfoUI.Init(null);
		}
		
		if (zoomBarUI != null)
		{
			// The listener set by the parent view is read only here, once.
			zoomBarUI.Init(ChangeSliderValueEventListener, UnityEngine.Vector3.zero);
		}

		isInit = true;
	}

	protected override void FinalizeScene()
	{
		// The coroutine slot is finalized before the layouts are unloaded, so no queued coroutine
		// runs against a released layout.
		coroutineRunner.DoFinalize();
		coroutineRunner = null;		
				
		if (charaInfoUI != null)
		{
			charaInfoUI.Unload();
			charaInfoUI = null;
		}
			
		if (zoomBarUI != null)
		{
			zoomBarUI.Unload();
			zoomBarUI = null;
		}
	}
	
	/// <summary>
	/// Ignores repeated requests for the same state. Otherwise it cancels the tracked show or hide
	/// coroutine before starting the opposite one.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible == visible)
		{
			return;
		}
			
		m_visible = visible;
		coroutineRunner.DoRequestStop(setVisibleActionIndex);
		
		if (visible)
		{
			coroutineRunner.DoExec(DoDisp(), out setVisibleActionIndex);
		}
		else
		{
			coroutineRunner.DoExec(DoDispOff(), out setVisibleActionIndex);
		}
	}
	
	private System.Collections.IEnumerator DoDisp()
	{
		while (isInit == false)
		{
			yield return 0;
		}
		
		if (charaInfoUI != null)
		{
			charaInfoUI.Disp();
		}
		
		if (zoomBarUI != null)
		{
			zoomBarUI.Disp();
		}
		
		setVisibleActionIndex = -1;
	}
	
	/// <summary>
	/// Also waits for isInit, so a hide requested during loading is applied once loading completes.
	/// </summary>
	private System.Collections.IEnumerator DoDispOff()
	{
		while (isInit == false)
		{
			yield return 0;
		}
			
		if (charaInfoUI != null)
		{
			charaInfoUI.DispOff();
		}
		
		if (zoomBarUI != null)
		{
			zoomBarUI.DispOff();
		}
		
		setVisibleActionIndex = -1;
	}
}
