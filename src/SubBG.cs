/*
 * Holds one sprite file name per background layer (Ground, Near, Mid, Far) and loads, checks and
 * unloads them through nguiSpriteMng. SetBG fills the name slots, Load requests every non-empty
 * slot and records what it requested, and Unload releases exactly that recorded list. GetSprite
 * and GetMask look up by layer and return null when nothing is set for it.
 */
using UnityEngine;
using System.Collections.Generic;
	
public class SubBG : SubUnit
{
	public enum ePos
	{
		Ground = 0,	// 手前
		Near,		// 奥
		Mid,		// ずっと奥
		Far,		// 空
		Max,
	}
	/// <summary>
	/// Four layers; ePos.Max only sizes the array.
	/// </summary>
	public const int PosCount = (int)ePos.Max;

	//--------------------------------------------------------------
	// メンバ変数
	//--------------------------------------------------------------
	// リソース
	private string[]			m_filename		= null;
	// 読込済みファイルリスト
	private List<string>		m_loadList;
	//--------------------------------------------------------------
	// 関数
	//--------------------------------------------------------------
	public SubBG() {}

	public void	SetBG( ePos pos, string filename )
	{
		// The array is created on first use, so unset layers stay null until assigned.
		if( m_filename == null ) {
			m_filename = new string[PosCount];
		}
		m_filename[(int)pos] = filename;
	}
	//--------------------------------------------------------------
	// パラメータ取得
	//--------------------------------------------------------------
	// スプライト
	public Sprite GetSprite( ePos pos )
	{
		if( m_filename != null ) {
			string filename = m_filename[(int)pos];
			if( !string.IsNullOrEmpty( filename ) ) {
				return nguiSpriteMng.instance.Get( filename );
			}
		}
		return null;
	}
	// マスク
	public Texture GetMask( ePos pos )
	{
		if( m_filename != null ) {
			string filename = m_filename[(int)pos];
			if( !string.IsNullOrEmpty( filename ) ) {
				return nguiSpriteMng.instance.GetMask( filename );
			}
		}
		return null;
	}

	//--------------------------------------------------------------
	// 読込・開放
	//--------------------------------------------------------------
	public override void Clear()
	{
		// Unlike Unload, this also forgets the names, so a later Load requests nothing until SetBG
		// is called again.
		Unload();
		m_filename = null;
	}

	// 読込み
	public override void Load()
	{
		// Keeps a second Load from requesting the same files again without first releasing the
		// earlier ones.
		Unload(); // 安全策で一応呼び出しておく

		if( m_filename != null ) {
			for( int pos = 0; pos < PosCount; pos++ ) {
				string filename = m_filename[pos];
				if( !string.IsNullOrEmpty( filename ) ) {
					nguiSpriteMng.instance.Load( filename, 10 );
					if( m_loadList == null ) {
						m_loadList = new List<string>();
					}
					// A name used on two layers is loaded and listed twice, and Unload then
					// releases it twice.
					m_loadList.Add( filename );
				}
			}
		}
	}

	// 開放
	public override void Unload()
	{
		if( m_loadList != null ) {
			foreach( string filename in m_loadList ) {
				nguiSpriteMng.instance.Unload( filename );
			}
			m_loadList.Clear();
			m_loadList = null;
		}
	}

	// ロード済みの確認
	public override bool IsLoaded()
	{
		// Reports true when nothing was requested.
		if( m_loadList != null ) {
			foreach( string filename in m_loadList ) {
				if( !nguiSpriteMng.instance.IsLoaded( filename ) ) {
					return false;
				}
			}
		}
		return true;
	}
}
