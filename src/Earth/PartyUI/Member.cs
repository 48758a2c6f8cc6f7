/*
 * Creates a zero-filled array of seven equipment unique ids.
 */
namespace Earth.PartyUI {

	public static class Member {

		public static long[] CreateEmptyEquipArray() {
			return new long[7];
		}
	}
}
