/// <summary>
/// ユーザーフラグの番号。番号はLuaの FLAGID テーブル（ダウンロードされるスクリプト）に名前で定義されているので、
/// 名前から引く。テーブルに無い名前は -1（UserFlags.Get は範囲外として false を返す）。
/// </summary>
public static class USER_FLAG
{
	/// <summary>戦闘チュートリアル終了</summary>
	public static int TUTORIAL_BATTLE_END { get { return GetNo("TUTORIAL_BATTLE_END"); } }

	private static int GetNo(string name)
	{
		if (!LuaMng.IsInstance())
		{
			return -1;
		}
		object no = LuaMng.instance.GetReadonlyTableValue("FLAGID", name);
		if (no == null)
		{
			return -1;
		}
		return System.Convert.ToInt32(no);
	}
}
