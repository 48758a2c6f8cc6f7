/*
 * Translates between a battle slot order (1 to 4) and the eBATTLE_INDEX values for the player and
 * enemy sides, and classifies an index by side. Orders outside 1 to 4 map to UNKNOWN, and indexes
 * that are not in a function's table map to 0. GetOrder ignores the side, while GetPartyOrder and
 * GetEnemyOrder each return 0 for the other side, so a result of 0 can also mean the index is on
 * the wrong side.
 */
namespace Earth.Battle
{
	public static class Index
	{
		public static eBATTLE_INDEX GetIndex(int order, bool isEnemy = false)
		{
			switch (order)
			{
			// Example: order 3 with isEnemy true gives NPC3, and with false gives PC3.
			case 1:
				if (!isEnemy)
				{
					return eBATTLE_INDEX.PC1;
				}
				return eBATTLE_INDEX.NPC1;
			case 2:
				if (!isEnemy)
				{
					return eBATTLE_INDEX.PC2;
				}
				return eBATTLE_INDEX.NPC2;
			case 3:
				if (!isEnemy)
				{
					return eBATTLE_INDEX.PC3;
				}
				return eBATTLE_INDEX.NPC3;
			case 4:
				if (!isEnemy)
				{
					return eBATTLE_INDEX.PC4;
				}
				return eBATTLE_INDEX.NPC4;
			// This covers order 0, negative orders and anything above 4.
			default:
				return eBATTLE_INDEX.UNKNOWN;
			}
		}

		public static int GetOrder(eBATTLE_INDEX index)
		{
			switch (index)
			{
			case eBATTLE_INDEX.PC1:
			case eBATTLE_INDEX.NPC1:
				return 1;
			case eBATTLE_INDEX.PC2:
			case eBATTLE_INDEX.NPC2:
				return 2;
			case eBATTLE_INDEX.PC3:
			case eBATTLE_INDEX.NPC3:
				return 3;
			case eBATTLE_INDEX.PC4:
			case eBATTLE_INDEX.NPC4:
				return 4;
			default:
				return 0;
			}
		}

		public static int GetPartyOrder(eBATTLE_INDEX index)
		{
			switch (index)
			{
			case eBATTLE_INDEX.PC1:
				return 1;
			case eBATTLE_INDEX.PC2:
				return 2;
			case eBATTLE_INDEX.PC3:
				return 3;
			case eBATTLE_INDEX.PC4:
				return 4;
			default:
				return 0;
			}
		}

		public static int GetEnemyOrder(eBATTLE_INDEX index)
		{
			switch (index)
			{
			case eBATTLE_INDEX.NPC1:
				return 1;
			case eBATTLE_INDEX.NPC2:
				return 2;
			case eBATTLE_INDEX.NPC3:
				return 3;
			case eBATTLE_INDEX.NPC4:
				return 4;
			default:
				return 0;
			}
		}

		public static bool IsPlayer(eBATTLE_INDEX index)
		{
			switch (index)
			{
			case eBATTLE_INDEX.PC1:
			case eBATTLE_INDEX.PC2:
			case eBATTLE_INDEX.PC3:
			case eBATTLE_INDEX.PC4:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Everything that is not PC1 to PC4 counts as an enemy, including UNKNOWN.
		/// </summary>
		public static bool IsEnemy(eBATTLE_INDEX index)
		{
			return !IsPlayer(index);
		}
	}
}
