/*
 * Reads dbUser flags by eFLAGID; the tutorial counts as finished when its flag is on.
 */
namespace Earth
{
	public static class User
	{
		public static bool FlagIsOn(eFLAGID flag)
		{
			return dbUser.instance.userFlags.Get((int)flag);
		}

		public static bool FlagIsOff(eFLAGID flag)
		{
			return !FlagIsOn(flag);
		}

		public static bool IsEndTutorial()
		{
			return FlagIsOn(eFLAGID.TUTORIAL);
		}
	}
}
