/*
 * Plain data for one talk window request: message id, two portrait sides, background, one icon,
 * button and position settings, book state and text inserts. Clear resets every field, so one
 * instance can be reused for a new request.
 */
using UnityEngine;

/// <summary>
/// 会話ウインドウの表示パラメータ
/// Lua(Glue.DispWindow)やシナリオコマンド(PushWnd)が作り、euiMsgWindow.Request でコマンドと一緒に積まれる。
/// </summary>
public class euiMsgParam
{
	// 本の状態(bookState)
	public const byte BookDispOff	= 0;	// 本を表示しない
	public const byte BookClose		= 1;	// 閉じた本を表示
	public const byte BookOpen		= 2;	// 開いた本を表示
	/// <summary>
	/// bookState takes one of these four values. A new instance and Clear both start at
	/// BookDispOff.
	/// </summary>
	public const byte BookShake		= 3;	// 本が揺れる

	public string	msgId;				// メッセージID

	// 右の立ち絵
	public string	bupImageR;
	public string	nameIdR;
	public string	nameIdR2;
	public bool		talkR;

	// 左の立ち絵
	public string	bupImageL;
	public string	nameIdL;
	public string	nameIdL2;
	public bool		talkL;

	public string	seTalk;				// 文字送りのSE

	// 背景画像
	public string	bgImage;
	public string	bgImage2;
	public string	bgImage3;
	public int		bgSizeX;
	public int		bgSizeY;
	public bool		bgFrame;

	// アイコン(アイテム、モンスター、その他の画像のどれかひとつ)
	public string	itemId;
	public string	monsterId;
	public string	imageName;
	public bool		imageBlack;			// アイコンを黒く(シルエット)表示

	public bool		hideClose;			// 閉じるボタンを隠す
	public string	btnMsgId;			// OKボタンのメッセージID

	// ウインドウの位置
	public uiUtil.Point	point;
	public int		marginX;
	public int		marginY;

	public bool		fadeOut;			// ウインドウを暗くする
	public bool		underBack;			// 影を表示する
	public bool		choiceYesNo;		// はい・いいえの選択
	public byte		bookState = BookDispOff;

	public msgInsert insert;			// メッセージへの差し込み

	public bool		load;				// 画像読み込み済み(euiMsgWindow.LoadParam/UnloadParam が管理)

	/// <summary>
	/// 全項目を初期値に戻す
	/// </summary>
	public void Clear()
	{
		msgId = null;
		bupImageR = null;
		nameIdR = null;
		nameIdR2 = null;
		talkR = false;
		bupImageL = null;
		nameIdL = null;
		nameIdL2 = null;
		talkL = false;
		seTalk = null;
		bgImage = null;
		bgImage2 = null;
		bgImage3 = null;
		bgSizeX = 0;
		bgSizeY = 0;
		bgFrame = false;
		itemId = null;
		monsterId = null;
		imageName = null;
		imageBlack = false;
		hideClose = false;
		btnMsgId = null;
		// point goes back to the enum's default, which is whichever member has the value zero.
		point = default(uiUtil.Point);
		marginX = 0;
		marginY = 0;
		fadeOut = false;
		underBack = false;
		choiceYesNo = false;
		bookState = BookDispOff;
		// Clear is called on the msgInsert object itself before the reference is dropped, so any
		// other holder of that same object sees it emptied.
		if (insert != null)
		{
			insert.Clear();
			insert = null;
		}
		load = false;
	}
}
