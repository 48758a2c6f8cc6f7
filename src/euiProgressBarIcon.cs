using UnityEngine;

/// <summary>
/// Bar marker with a shown icon and a dummy icon; the dummy is visible until RequestChangeIcon
/// swaps the two.
/// </summary>
public class euiProgressBarIcon : euiLayout
{
	private string m_iconName = null;						//	アイコン名称
	private EarthUISprite m_icon;

	private bool m_iconVisible = false;						// アイコンの可視状態

	// ダミー
	private string m_iconNameDummy = null;					//	アイコン名称
	private EarthUISprite m_iconDummy;

	/// <summary>
	/// -1 fails IsCorrectProgress, so an icon with no progress set is not positioned.
	/// </summary>
	private float m_progress = -1f;							// 進行度
	private bool m_iconVisibleDummy = true;					// アイコンの可視状態
	
	/// <summary>
	/// 解放.
	/// </summary>
	public override void Unload()
	{
		if ( m_icon != null ) {
			GameObject.Destroy ( m_icon.gameObject );	//	ゲームオブジェクト単位で破棄
		}
		UnloadSprite ( ref m_iconName );

		// ダミー
		if ( m_iconDummy != null ) {
			GameObject.Destroy ( m_iconDummy.gameObject );	//	ゲームオブジェクト単位で破棄
		}
		UnloadSprite ( ref m_iconNameDummy  );

		base.Unload();
	}

	/// <summary>
	/// プライオリティを変更.
	/// </summary>
	public override void ChangeLoadPriority ( int pri )
	{
		uiUtil.ChangeSpriteLoadPriority ( m_iconName, pri );

		// ダミー
		uiUtil.ChangeSpriteLoadPriority ( m_iconNameDummy, pri );
	}

	/// <summary>
	/// ロードチェック.
	/// </summary>
	public override bool isLoaded {
		get{
			if (!IsLoadedSprite ( m_iconName )) return false;

			// ダミー
			if (!IsLoadedSprite ( m_iconNameDummy )) return false;

			return true;
		}
	}

	public override bool isError
	{
		get{
			if (IsErrorSprite ( m_iconName )) return true;

			// ダミー
			if (IsErrorSprite ( m_iconNameDummy )) return true;

			return false;
		}
	}

	/// <summary>
	/// 表示状態.
	/// </summary>
	protected override void SetVisible ( bool visible )
	{
		if ( m_visible != visible )
		{
			// 状態を切り替える
			m_visible = visible;

			// 可視状態更新
			this.UpdateVisible();
		}
	}

	/// <summary>
	/// 可視状態を制御
	/// </summary>
	public void UpdateVisible()
	{
		// 自分が活性状態を制御する
		uiUtil.SetActive( this.gameObject, m_visible && this.isEnable );

		if(m_icon != null)
		{
			// 可視状態を設定する
			uiUtil.SetActive( m_icon.gameObject, m_iconVisible );
		}
		if(m_iconDummy != null)
		{
			// 可視状態を設定する
			uiUtil.SetActive( m_iconDummy.gameObject, m_iconVisibleDummy );
		}
	}

	/// <summary>
	/// アイコン読み込み
	/// </summary>
	/// <param name="iconName"></param>
	public void LoadIcon(string iconName, int width, int height, int depth, bool dummy = false)
	{
		// スプライト名が存在すれば
		if (!string.IsNullOrEmpty(iconName))
		{
			// スプライト紐付け器 Sprite Worker を取得する
			EarthUISprite worker = (dummy ? m_iconDummy : m_icon);
			if ( worker == null ) {
				// Each slot's sprite object is created once and reused by later loads.
				worker = EarthUISprite.Create (this.gameObject, (Sprite)null);

				if (dummy) m_iconDummy = worker;
				else m_icon = worker;
			}

			// 名称確認用に予め名前つけといて
			worker.gameObject.name = (dummy ? "IconDummy": "Icon");

			// アイコンサイズを設定して
			worker.width = width;
			worker.height = height;

			// 深度を設定
			worker.depth = depth;

			// ロードを開始(別オブジェクト)
			LoadSprite(iconName);

			// 可視状態が ON の状態で共用されると瞬間の範囲別状態は全く関係なく出てしまうので、
			// 持たせておく必要あり
			if (dummy) m_iconNameDummy = iconName;
			else m_iconName = iconName;

			// 先消しでセット
			m_iconVisible = false;
			// After each load the dummy shows and the real icon hides until a change is requested.
			m_iconVisibleDummy = true;

			// 可視状態更新
			this.UpdateVisible();
		}
	}

	public float progress
	{
		set{ m_progress = value; }
		get{ return m_progress; }
	}

	//--------------------------------------------------------------------

	/// <summary>
	/// アイコン更新
	/// </summary>
	public void UpdateIcon()
	{
		// スプライトのアタッチ待ち(可視状態とは別な、変更トリガー)
		if(this.IsNullSprite(m_icon))
		{
			// ロードが終わったなら
			if(this.IsLoadedSprite(m_iconName))
			{
				// 紐付け Transform を経由して、スプライトを紐付ける
				uiUtil.SetSprite(m_icon.transform, m_iconName);
			}
		}
		// ダミー
		if(this.IsNullSprite(m_iconDummy))
		{
			// ロードが終わったなら
			if(this.IsLoadedSprite(m_iconNameDummy))
			{
				// 紐付け Transform を経由して、スプライトを紐付ける
				uiUtil.SetSprite(m_iconDummy.transform, m_iconNameDummy);
			}
		}

		// 可視状態更新
		this.UpdateVisible();
	}

	/// <summary>
	/// UI スプライトがnull 扱いかどうか
	/// </summary>
	/// <param name="spr"></param>
	/// <returns></returns>
	private bool IsNullSprite(EarthUISprite spr)
	{
		if (spr != null && spr.spriteRenderer != null) {
			return spr.spriteRenderer.sprite == null;
		}

		// A missing worker or renderer counts as not null, so no attach is attempted for it.
		return false;
	}

	/// <summary>
	/// アイコンの変更を予約する
	/// </summary>
	public void RequestChangeIcon()
	{
		// Only takes effect at the next UpdateVisible, which the bar calls every frame.
		m_iconVisible = true;
		m_iconVisibleDummy = false;
	}
}
