/// <summary>
/// UIメッセージコマンド
/// </summary>
public enum euiMsgCommand
{
    /// <summary>
    /// Values are explicit, so reordering or inserting changes nothing, but existing numbers must
    /// not be reused.
    /// </summary>
    Idle = 0,               // 待機
    Open = 1,               // オープン
    Close = 2,              // クローズ
    IdleOut = 3,
    BookDisp = 4,           // 本表示
    BookOpen = 5,           // 本オープン
    BookGlowOn = 6,         // 本光らせる
    BookGlowOff = 7,        // 本光らせない
    BookClose = 8,          // 本クローズ
    BookDispOff = 9,        // 本を非表示
    BookShake = 10,             // 本が揺れる時
};
