/*
 * Byte codes for equipment parameters and their display message ids. The codes and ids match the
 * ones TryGetGreaterParameter reports, so ToMsgid turns its type output back into a label.
 */
namespace Earth.PartyUI {

	public static class ParamType {
		// パラメータ番号
		// ケアレス防止のためにenumを使ってない
		public const byte STR = 0;
		public const byte AGI = 1;
		public const byte VIT = 2;
		public const byte DEX = 3;
		public const byte MAXHP = 4;
		public const byte MAXMP = 5;
		public const byte MATK = 6;
		public const byte MHEAL = 7;
		public const byte ATK = 8;
		public const byte DEF = 9;

		public static string ToMsgid(byte type) {
			switch (type) {
				case STR:
					return "SYS_SKILL_PARAM_T_05";
				case AGI:
					return "SYS_EQUIP_LABEL_AGI";
				case VIT:
					return "SYS_SKILL_PARAM_T_06";
				case DEX:
					return "SYS_EQUIP_LABEL_DEX";
				case MAXHP:
					return "SYS_EQUIP_LABEL_MAXHP";
				case MAXMP:
					return "SYS_EQUIP_LABEL_MAXMP";
				case MATK:
					return "SYS_EQUIP_LABEL_MATK";
				case MHEAL:
					return "SYS_EQUIP_LABEL_MHEAL";
				case ATK:
					return "SYS_EQUIP_LABEL_ATK";
				case DEF:
					return "SYS_EQUIP_LABEL_DEF";
			}
			// Any code outside 0 to 9 yields the literal Unknown.
			return "Unknown";
		}
	}
}
