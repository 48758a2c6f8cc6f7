/*
 * Event object that also manages its own visibility. It caches a Renderer and keeps a bounding
 * sphere around it. After each Update, which refreshes the sphere's scale and center and advances
 * the fade, LateUpdate enables or disables the renderer depending on whether that sphere is in the
 * view volume. It passes any change on to an objUnit on the parent. Start reads the renderer that
 * Awake cached.
 */
using UnityEngine;

//----------------------------------------------------------------
/*!
	@brief	アニメーションエベント
*/
//----------------------------------------------------------------
public class objAnimEvent : objEvent
{
	//--------------------------------------------------------
	// 本来、他で受け入れるべきデータ
	//--------------------------------------------------------
	private objUnit unit = null;

	//------------------------------------------------
	//	オブジェクトキャッシュ
	//------------------------------------------------
	private class CacheMesh : NCache.ObjCache
	{
		public Renderer renderer	= null;
		
		protected override void FindCache( GameObject go )
		{
			renderer = go.GetComponent<Renderer>();
			if( renderer == null )
			{
				// Falls back to the first Renderer found on the object or its children when the
				// object itself has none.
				renderer = go.GetComponentInChildren<Renderer>();
			}
		}
	}
	
	private CacheMesh cacheMesh = new CacheMesh();
	
	//------------------------------------------------
	//	メンバ変数
	//------------------------------------------------
	private Vector3	 center	= Vector3.zero;			// 中心点
	public	float	 radius	= 1.0f;					// 半径
	private float	 scale	= 1.0f;					// スケール
	public	bool	 isInViewVolume	= false;		// 視錐台にinしているか
	
	public ObjFade objFade	= new ObjFade();		// フェード制御

	//------------------------------------------------
	//	Unityメソッド
	//------------------------------------------------
	// Use this for initialization
	void Awake ()
	{
		cacheMesh.Initialize( gameObject );
	}

	// Use this for initialization
	void Start ()
	{
		// Forced, so the renderer state and the parent unit are set once even if renderer.enabled
		// already matches the result.
		CheckViewVolume( true );

		// アニメーションのモーションの移動をオフにする。
		Animator _animator = GetComponent<Animator>();
		if( _animator != null )
		{
			_animator.applyRootMotion = false;
		}
		
		// 半径から中心点取得
		if( cacheMesh.renderer != null )
		{
			center	= cacheMesh.renderer.bounds.center;
			// Stored without the object's scale; Update's scale multiplies it back. Extents
			// magnitude 4 at lossyScale.x 2 gives radius 2, tested as 2 * 2 = 4.
			radius	= cacheMesh.renderer.bounds.extents.magnitude / cacheMesh.transform.lossyScale.x;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		scale	= cacheMesh.transform.lossyScale.x;

		// 中心点はヒットモーションで移動するので、都度取得する。
		center	= cacheMesh.renderer.bounds.center;
		
		objFade.Update(gameObject);
	}
	
	void LateUpdate()
	{
		// Runs after every Update, so the test uses this frame's center and scale.
		CheckViewVolume( false );
	}

	//------------------------------------------------
	//	パブリックメソッド
	//------------------------------------------------
	// 強制的にグラフィックの色を確定させる。
	public void ForceUpdateObjFade()
	{
		// Steps the fade once and writes alpha whether or not a fade is running; unlike Update, it
		// fires no end callback.
		objFade.ForceUpdate(gameObject);
	}

	//------------------------------------------------
	//	プライベートメソッド
	//------------------------------------------------
	private void CheckViewVolume( bool force )
	{
		if( cacheMesh == null )
		{
			return;
		}
		if( cacheMesh.transform == null )
		{
			return;
		}

		bool _b
			= AppTerrainUtil.IsInViewVolume(
					center, radius * scale
				);

		//	視錐台状態が変更される時だけ、描画関係の処理を行うように。
		if( cacheMesh.renderer != null )
		{
			// The renderer, flag and parent unit are only touched when visibility changes, unless
			// forced.
			if( ( cacheMesh.renderer.enabled != _b ) || force )
			{
				cacheMesh.renderer.enabled	= _b;
				isInViewVolume	= _b;
				unit = transform.parent.GetComponent<objUnit>();
				if( unit != null )
				{
					unit.SetInViewVolume( _b );
				}
			}
		}
	}

	//----------------------------------------------------------------
	/*!
		@brief	Debug用のギズモ処理
		@param	なし
		@retval	なし
	*/
	//----------------------------------------------------------------
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(center, radius * scale);
	}
}
