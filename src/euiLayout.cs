/*
 * Base for layouts owned by a scene: it takes its load priority from that scene, reparents itself
 * under the scene's transform, and offers one shared coroutine that waits until the subclass
 * reports isLoaded.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


public abstract class euiLayout : euiLayoutBase {

	/// 呼んだシーンへの参照
	protected euiScene m_scene = null;

	/// ロード待機用
	protected IEnumerator m_waitLoad = null;
	protected Coroutine m_waitLoadCor = null;

	/// ロード完了したか？
	public abstract bool isLoaded { get; }

	/// 画像他のロードでエラーが起こった場合
	public abstract bool isError { get; }

	/// ロードプライオリティー変更
	public abstract void ChangeLoadPriority(int pri);

	/**
		 * 破棄
		 */
	public virtual void Unload(){
		StopWaitLoad();
		Destroy( gameObject );
	}

	/// 使用可能状態かどうかを返す
	public virtual bool isEnable{
		get { return isLoaded && !isError; }
	}

	/// ロード終了を待つ
	public YieldInstruction WaitLoad(){
		// Repeated calls return the same running coroutine; the coroutine clears both fields when
		// loading finishes, so the next call starts a new one.
		if( m_waitLoadCor == null ){
			StopWaitLoad();
			m_waitLoad = CoroutineWaitLoad();
			m_waitLoadCor = CoroutineMng.Start( m_waitLoad );
		}
		return m_waitLoadCor;
	}

	protected void StopWaitLoad(){
		if( m_waitLoad != null ){
			CoroutineMng.Stop( m_waitLoad );
			m_waitLoad = null;
		}
	}

	protected IEnumerator CoroutineWaitLoad(){
		while( true ){
			if( isLoaded ){
				break;
			}
			yield return null;
		}

		m_waitLoad = null;
		m_waitLoadCor = null;
	}

	public override int loadPriority
	{
		get{
			if( m_scene != null ){
				return m_scene.loadPriority;
			}
			return base.loadPriority;
		}
	}

	public euiScene scene
	{
		set {
			// Null is ignored, so a layout cannot be detached here. When the render queue differs,
			// widgets are removed from the old panel before reparenting.
			if( m_scene != value ){
				if (value != null) {
					if ( m_scene != null && m_scene.renderQueue != value.renderQueue ){
						uiUtil.RemoveWidgetsFromPanel( m_transform );
					}

					m_scene = value;
					uiUtil.SetParent( m_transform, m_scene.trans);
				}
			}
		}
		get { return m_scene; }
	}
};
