namespace Earth
{
	/// <summary>
	/// Luaスクリプトのパス
	/// </summary>
	public static class LuaPath
	{
		/// <summary>
		/// シーンごとのシナリオファイル(lua/scene.lua が呼び分ける)のパス
		/// </summary>
		public static string CreateLuaSceneScenarioFilePath(string sceneName)
		{
			return "lua/scene/" + sceneName + ".lua";
		}
	}
}
