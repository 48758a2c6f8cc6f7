/// <summary>
/// チケット取得（TICKET_GET）の登録種別 "as"。Scene の duplication と同じ値で、0 が新規インストール。
/// </summary>
public enum TICKET_AS
{
	NEW = 0, // 新規
}
