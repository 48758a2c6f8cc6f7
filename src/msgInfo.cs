/*
 * Holds one message, either a message ID or literal text, plus optional tag insertions, and writes
 * it to a UI label. Insertions are applied to the message manager by SetLabel just before the
 * label is set, so they must be added first.
 */
using UnityEngine;


public class msgInfo {
	// 挿入メッセージ.
	private msgInsert m_insert;

	// 処理結果メッセージ.
	private string m_msg;
	private eMsgKind m_kind;

	
	public msgInfo( string msg, eMsgKind kind = eMsgKind.MsgID ) {
		SetMsg( msg, kind );
	}
	
	public void Clear() {
		// 挿入メッセージを削除.
		if( m_insert != null ) {
			m_insert.Clear();
			m_insert = null;
		}
		m_msg = null;
	}
	
	public void SetMsg( string msg, eMsgKind kind ) {
		m_msg = msg;
		m_kind = kind;
	}
	
	public void InsertMsg( string tag, string msg, eMsgKind kind ) {
		if( m_insert == null ) {
			m_insert = new msgInsert();
		}
		
		m_insert.Add( tag, msg, kind );
	}

	public void InsertMsg( string tag, string msg ) {
		InsertMsg( tag, msg, eMsgKind.MsgID );
	}

	/// <summary>
	/// A null value is inserted as the literal text "null"; any other value goes through ToString,
	/// always as Text kind.
	/// </summary>
	public void InsertMsg( string tag, object value ) {
		if( value == null ) {
			InsertMsg( tag, "null", eMsgKind.Text );
		} else {
			InsertMsg( tag, value.ToString(), eMsgKind.Text );
		}
	}

	public bool IsNullOrEmpty() {
		return string.IsNullOrEmpty( m_msg );
	}

	public static bool IsNullOrEmpty( msgInfo info ) {
		return ( info == null ) ? true : info.IsNullOrEmpty();
	}
	
	/// <summary>
	/// A null label skips the insertions as well as the text.
	/// </summary>
	public void SetLabel( EarthUILabel label ) {
		if( label != null ) {
			// 挿入メッセージを行う.
			if( m_insert != null ) {
				m_insert.Insert();
			}
		
			// 設定する.
			if( m_kind == eMsgKind.MsgID ) {
				// メッセージ.
				uiUtil.SetLabelMsg( label, m_msg );
			} else {
				// テキスト.
				uiUtil.SetLabelText( label, m_msg );
			}
		}
	}
}
