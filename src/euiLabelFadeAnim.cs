/*
 * Cross-fades two UI widgets through a list of pages, each page being label text or a sprite name
 * depending on the setup call. Every frame UpdateProc pulls an alpha from a registered callback,
 * shows the first widget at that alpha and the second at its complement, and when the value
 * changes and lands exactly on 1 or 0 it writes the current page into whichever widget is then
 * invisible and advances the page index, wrapping at the end. Callers pick widgets with SetupLabel
 * or SetupSprite, hook the alpha source with SetupAlphaCB, then fill pages with ResetContents and
 * AddContents.
 */
using UnityEngine;
using System.Collections.Generic;

public class euiLabelFadeAnim : MonoBehaviour {
	private EarthUIWidget	m_widget1	= null;
	private EarthUIWidget	m_widget2	= null;

	private string	m_Path1 = "Offset/Btn_Item/Name_Label";
	private string	m_Path2 = "Offset/Btn_Item/Fade_Label";

	private TYPE	m_type;

	/// <summary>
	/// Parallel to m_contentsBlink: AddContents appends to both, so index i of one matches index i
	/// of the other.
	/// </summary>
	private List<string>		m_contents = new List<string>();
	private List<bool>			m_contentsBlink = new List<bool>();
	private int		m_currentContentsNo;

	/// <summary>
	/// Set by ResetContents and cleared on the next SetActiveWidget(true), so the first frame after
	/// new pages writes both widgets at once.
	/// </summary>
	private bool	m_first;

	[RangeAttribute(0.0f, 1.0f)]
	private float	m_alpha = 1.0f;

	public float	m_setWaitTime = 2.0f;

	private Color	bufColor;

	public euiLadelFadeAnimControler.cbAlpha		m_cbAlpha;
	public euiLadelFadeAnimControler.cbAlphaReset	m_cbAlphaReset;
	public euiLadelFadeAnimControler.cbIsAdd		m_cbIsAdd;

	public enum TYPE {
		LABEL,
		SPRITE,
		MAX,
	};

	public int	CurrentContentsNo	{ get{ return m_currentContentsNo;	} set{ m_currentContentsNo = value;	} }

	// Use this for initialization
	void Awake () {
		if( m_widget1 == null ){
			m_widget1 = uiUtil.FindComponent<EarthUIWidget>( transform, m_Path1 );
		}
		if( m_widget2 == null ){
			m_widget2 = uiUtil.FindComponent<EarthUIWidget>( transform, m_Path2 );
		}

		// Starts with the first widget fully shown and the second fully hidden, matching an alpha
		// of 1.
		if( m_widget1 != null && m_widget2 != null ){
			uiUtil.SetLabelNum( m_widget2.transform, 100 );
			uiUtil.SetActive( m_widget1.transform, true );
			uiUtil.SetActive( m_widget2.transform, true );
			m_widget1.alpha = 1.0f;
			m_widget2.alpha = 0.0f;
		}

		bufColor = new Color();

		m_type		= TYPE.LABEL;
		CurrentContentsNo		= 0;

		// 初期ページを変える判定
		if( m_cbIsAdd != null && m_cbAlpha != null ){
			// If the fade is caught mid-transition, start on page 1 while alpha is rising and on
			// page 0 while it is falling; e.g. alpha 0.4 and rising gives CurrentContentsNo 1. At
			// exactly 0 or 1 it starts on page 0.
			float	alpha = m_cbAlpha();
			if( alpha == 0.0f || alpha == 1.0f ){
				CurrentContentsNo = 0;
			}else{
				CurrentContentsNo = (m_cbIsAdd())? 1: 0;
			}
		}

		if (m_contents.Count == 1) {
			// nguiTextLabelの場合はすぐに表示する
			m_cbAlphaReset();
			UpdateContents();
		}
	}

	void OnDestroy(){
	}

	public void SetActiveWidget( bool enable ){
		uiUtil.SetActive( m_widget1.transform, enable );
		uiUtil.SetActive( m_widget2.transform, enable );
		
		// Only the first enable after ResetContents rewrites both widgets; the second widget then
		// takes the first one's RGB while keeping its own alpha, so the two layers match in color
		// and only the fade decides what shows.
		if( enable && m_first ){
			// 最初はいっぺんに書き換え
			SetContentDirect();
			
			// カラー調整
			bufColor.r = m_widget1.color.r;
			bufColor.g = m_widget1.color.g;
			bufColor.b = m_widget1.color.b;
			bufColor.a = m_widget2.color.a;
			m_widget2.color = bufColor;
			
			m_first = false;
		}
	}

	void Update(){
		UpdateProc();
	}

	public void UpdateProc(){
		if( m_widget1 == null || m_widget2 == null) {
			return;
		}
		
		// With no pages both widgets are hidden every frame until pages are added.
		if( m_contents == null || m_contents.Count <= 0 ){
			// ページ数が0なので非表示
			SetActiveWidget( false );
			return;
		}

		SetActiveWidget( true );

		// 透明度を取得
		float	alpha = m_alpha;
		// m_alpha is compared before and after the refresh; while the controller holds at 0 or 1
		// during its wait the value does not change, so each page is written only once per turn.
		UpdateAlphaValue();

		// 値更新で切り替えが発生したら
		if( alpha != m_alpha ){
			// テキスト更新
			UpdateContents();
		}
	}

	/// 百分率取得、反映
	private void UpdateAlphaValue(){
		if( m_cbAlpha != null ){
			// With one page the alpha is pinned at 1, so only the first widget is ever visible.
			// Without a callback alpha is 0 and only the second widget shows.
			if( m_contents.Count >= 2 ){
				m_alpha  = m_cbAlpha();
			}else{
				// ページ数が1の場合は常に1固定
				m_alpha = 1.0f;
			}
			m_widget1.alpha = m_alpha;
			m_widget2.alpha = 1.0f - m_alpha;
		}else{
			m_alpha = 0.0f;
			m_widget1.alpha = m_alpha;
			m_widget2.alpha = 1.0f - m_alpha;
		}
	}

	// ページ切り替え
	private void UpdateContents(){
		if( m_contents == null || m_contents.Count <= 0 ){
			return;
		}

		// At alpha 1 the second widget is invisible and receives the page; at 0 the first one
		// does; any value in between writes nothing. Example with three pages and index 1: alpha
		// hits 1, page 1 goes to widget 2, index becomes 2; alpha hits 0, page 2 goes to widget 1,
		// index becomes 3 and wraps to 0.
		int	no = -1;
		// ページ裏に行く段階でページを確定する
		// 見えてないので無問題
		if( m_alpha == 1.0f ){
			no = 2;
		}else if( m_alpha == 0.0f ){
			no = 1;
		}

		if( no > 0 ){
			SetContents( no );
			// ページ数を進める
			CurrentContentsNo++;

			if( m_contents.Count <= CurrentContentsNo ){
				// ページ数上限を超えたら初期化
				CurrentContentsNo = 0;
			}
		}
	}

	// 任意のページを書き込める
	public void SetContents( int set_no, int data_no = -1 ){
		// set_no 1 targets the first widget and any other value the second; a negative data_no
		// means the current page index. TYPE.MAX writes nothing.
		EarthUISprite	spr = null;
		if( data_no < 0 ){
			data_no = CurrentContentsNo;
		}

		if( m_contents.Count > CurrentContentsNo ){
			switch( m_type ){
				case TYPE.LABEL:
					SetLabelText(set_no, m_contents[data_no]);
					break;
				case TYPE.SPRITE:
					spr = SetSprite(set_no, m_contents[data_no]);
					if(spr != null ){
						// The blink flag comes from the same index in the parallel list.
						spr.blinkAnim = m_contentsBlink[data_no];
					}
					break;
			}
		}
	}

	// 内部状態を見ずに書き換える
	public void SetContentDirect(){
		// Writes page 0 into the first widget and page 1 into the second without touching the page
		// index.
		if( m_contents.Count >= 1 ){
			SetContents(1,0);
		}
		if( m_contents.Count >= 2 ){
			SetContents(2,1);
		}
	}

	/// 透明度取得用コールバックの登録
	public void SetupAlphaCB( euiLadelFadeAnimControler.cbAlpha cb, euiLadelFadeAnimControler.cbAlphaReset cb2, euiLadelFadeAnimControler.cbIsAdd cb3 ){
		m_cbAlpha = cb;
		m_cbAlphaReset = cb2;
		m_cbIsAdd = cb3;
	}

	/// Label登録
	public void SetupLabel( EarthUILabel label1, EarthUILabel label2 ){
		// 最低1個はlabel登録してほしい
		if( label1 == null && label2 == null ){
			return;
		}

		// If only one label is null it is still stored, as null.
		m_widget1 = label1;
		m_widget2 = label2;
		m_type = TYPE.LABEL;

		m_Path1 = null;
		m_Path2 = null;
	}
	/// <summary>
	/// The inner call nulls the paths, so they are stored again only after it returns.
	/// </summary>
	public void SetupLabel( Transform trans, string path1, string path2 ){
		SetupLabel( 
					uiUtil.FindComponent<EarthUILabel>( trans, path1 ),
					uiUtil.FindComponent<EarthUILabel>( trans, path2 )
		);

		m_Path1	= path1;
		m_Path2 = path2;
	}
	private void SetLabelText( int no, string text ){
		// テキストラベル以外設定できない
		if(m_type != TYPE.LABEL ){
			return;
		}
		// ラベル取得
		EarthUILabel	label = ((no == 1)? m_widget1: m_widget2) as EarthUILabel;
		// The as cast yields null when the widget is not an EarthUILabel, and the write is
		// skipped.
		if( label == null ){
			return;
		}
		// テキスト設定
		label.text = text;
	}

	// すでにテキストがあるラベルを初期値として登録
	public void AddContentsLabelTextDefault( int no ){
		// テキストラベル以外設定できない
		if(m_type != TYPE.LABEL ){
			return;
		}
		// ラベル取得
		EarthUILabel	label = ((no == 1)? m_widget1: m_widget2) as EarthUILabel;
		if( label == null ){
			return;
		}
		AddContents( label.text);
	}

	/// Sprite登録
	public void SetupSprite( EarthUISprite sprite1, EarthUISprite sprite2 ){
		// 最低1個はsprite登録してほしい
		if( sprite1 == null && sprite2 == null ){
			return;
		}

		m_widget1 = sprite1;
		m_widget2 = sprite2;
		m_type = TYPE.SPRITE;

		m_Path1 = null;
		m_Path2 = null;
		if (sprite1 != null) {
			uiUtil.SetActive( sprite1.transform, true );
		}
		if (sprite2 != null) {
			uiUtil.SetActive (sprite2.transform, true);
		}
	}
	public void SetupSprite( Transform trans, string path1, string path2 ){
		SetupSprite( 
					uiUtil.FindComponent<EarthUISprite>( trans, path1 ),
					uiUtil.FindComponent<EarthUISprite>( trans, path2 )
		);

		m_Path1	= path1;
		m_Path2 = path2;
	}
	private EarthUISprite	SetSprite( int no, string name ){
		// スプライトラベル以外設定できない
		if(m_type != TYPE.SPRITE ){
			return null;
		}

		// スプライトラベル取得
		EarthUISprite	spr = ((no == 1)? m_widget1: m_widget2) as EarthUISprite;
		// A missing sprite widget or an empty name returns null, so SetContents leaves the blink
		// flag unchanged.
		if( spr == null || string.IsNullOrEmpty(name) ){
			return null;
		}

		// スプライト設定
		uiUtil.SetSprite( spr, name );
		return spr;
	}

	// 表示用カウンタをリセット
	public void InitCurrentCount(){
		CurrentContentsNo = 0;
	}

	// ページ情報リセット
	public void ResetContents(){
		m_first = true;
		if( m_contents != null ){
			m_contents.Clear();
		}
		if( m_contentsBlink != null ){
			m_contentsBlink.Clear();
		}
	}

	// ページ情報追加
	public void AddContents( string str ){
		if( m_contents != null ){
			m_contents.Add( str );
		}
		if( m_contentsBlink != null ){
			// Every page blinks except the one name that checkNotBlinkSPName matches.
			m_contentsBlink.Add( !checkNotBlinkSPName( str ) );
		}
	}
	
	// 点滅しないスプライト名かチェック
	bool checkNotBlinkSPName( string name ){
		return ( name.CompareTo( "Pro_none_Img" ) == 0 );
	}

	// ページ情報が同じものかチェック
	public bool CheckDiff( List<string> list ){
		// Returns true only when both lists are non-null, the same length and equal item by item,
		// so true means the pages are unchanged.
		if( list == null || m_contents == null ){
			return false;
		}

		if( list.Count != m_contents.Count ){
			return false;
		}

		for( int i = 0; i < list.Count; i++ ){
			if( string.Compare( list[i], m_contents[i] ) != 0 ){
				return false;
			}
		}

		return true;
	}
}
