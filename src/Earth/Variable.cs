/*
 * Static shortcuts into the dbVariableMast singleton; a missing id or unloaded table yields 0, 0.0
 * or null, and Flag counts any nonzero int as true.
 */
namespace Earth
{
	public static class Variable
	{
		public const int FALSE = 0;
		public const int TRUE = 1;

		public static bool Flag(string id)
		{
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt(id, FALSE) != FALSE;
		}

		public static int Int(string id)
		{
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt(id, 0);
		}

		public static float Float(string id)
		{
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat(id, 0.0f);
		}

		public static string String(string id)
		{
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetString(id);
		}
	}
}
