/*
 * Converts skill categories between the general and battle enums by matching names, with anything
 * unlisted becoming UNKNOWN, and gives each category an integer index. Both ToIndex overloads
 * return the raw enum value, except that battle LEADER always returns 5.
 */
namespace Earth.Battle
{
	public static class SkillCategory
	{
		public static eBATTLE_SKILL_CATEGORY Convert(eSKILL_CATEGORY category)
		{
			switch (category)
			{
			case eSKILL_CATEGORY.ACTIVE:
				return eBATTLE_SKILL_CATEGORY.ACTIVE;
			case eSKILL_CATEGORY.PASSIVE:
				return eBATTLE_SKILL_CATEGORY.PASSIVE;
			case eSKILL_CATEGORY.LINK:
				return eBATTLE_SKILL_CATEGORY.LINK;
			case eSKILL_CATEGORY.CONTINUE:
				return eBATTLE_SKILL_CATEGORY.CONTINUE;
			case eSKILL_CATEGORY.LEADER:
				return eBATTLE_SKILL_CATEGORY.LEADER;
			default:
				return eBATTLE_SKILL_CATEGORY.UNKNOWN;
			}
		}

		/// <summary>
		/// Round trips keep ACTIVE, PASSIVE, LINK, CONTINUE and LEADER; any other value comes back
		/// as UNKNOWN.
		/// </summary>
		public static eSKILL_CATEGORY Convert(eBATTLE_SKILL_CATEGORY category)
		{
			switch (category)
			{
			case eBATTLE_SKILL_CATEGORY.ACTIVE:
				return eSKILL_CATEGORY.ACTIVE;
			case eBATTLE_SKILL_CATEGORY.PASSIVE:
				return eSKILL_CATEGORY.PASSIVE;
			case eBATTLE_SKILL_CATEGORY.LINK:
				return eSKILL_CATEGORY.LINK;
			case eBATTLE_SKILL_CATEGORY.CONTINUE:
				return eSKILL_CATEGORY.CONTINUE;
			case eBATTLE_SKILL_CATEGORY.LEADER:
				return eSKILL_CATEGORY.LEADER;
			default:
				return eSKILL_CATEGORY.UNKNOWN;
			}
		}

		public static int ToIndex(eSKILL_CATEGORY category)
		{
			return (int)category;
		}

		public static int ToIndex(eBATTLE_SKILL_CATEGORY category)
		{
			eBATTLE_SKILL_CATEGORY battleCategory = category;
			// LEADER is fixed at 5 instead of using its enum value.
			if (battleCategory == eBATTLE_SKILL_CATEGORY.LEADER)
			{
				return 5;
			}
			return (int)category;
		}
	}
}
