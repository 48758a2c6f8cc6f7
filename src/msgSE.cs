// タイピングSEが再生されないようにする文字をここに書く
public static class msgSE
{
	/// <summary>
	/// Returns a fresh array on each call: half-width and full-width spaces, and corner brackets.
	/// </summary>
	public static char[] GetNG()
	{
		return new char[]
		{
			' ', '　',
			'「', '」'
		};
	}
}
