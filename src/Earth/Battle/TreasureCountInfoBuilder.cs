/*
 * Builds a rarity-to-count dictionary for treasure boxes, either by counting the boxes in
 * infoItem2 lists or by setting a rarity count directly. Calls chain and act in order, and Get
 * returns the builder's own dictionary instead of a copy, so later calls still change what was
 * returned.
 */
using System.Collections.Generic;

namespace Earth.Battle
{
	public class TreasureCountInfoBuilder
	{
		private Dictionary<string, int> countObj;

		/// <summary>
		/// When true, sack boxes are counted under bronze, silver or gold as well; see
		/// TreasureRewards.GetRarity.
		/// </summary>
		private bool withSack;

		public TreasureCountInfoBuilder()
		{
			countObj = new Dictionary<string, int>();
		}

		public TreasureCountInfoBuilder(bool withSack_)
			: this()
		{
			withSack = withSack_;
		}

		public TreasureCountInfoBuilder addInfoItemList(List<infoItem2> list)
		{
			foreach (infoItem2 item in list)
			{
				// Boxes whose param has no rarity, and all non-box items, add nothing.
				if (TreasureRewards.IsBox(item))
				{
					string rarity = TreasureRewards.GetRarity(item, withSack);
					if (!string.IsNullOrEmpty(rarity))
					{
						int value = 0;
						// A missing key leaves value at 0, so the first box of a rarity is stored
						// as 1.
						countObj.TryGetValue(rarity, out value);
						value++;
						countObj[rarity] = value;
					}
				}
			}
			return this;
		}

		public TreasureCountInfoBuilder bronze(int count)
		{
			// Setters replace rather than add: two bronze boxes counted and then bronze(5) give 5,
			// but bronze(5) followed by the same list gives 7.
			countObj["bronze"] = count;
			return this;
		}

		public TreasureCountInfoBuilder platinum(int count)
		{
			countObj["platinum"] = count;
			return this;
		}

		public TreasureCountInfoBuilder silver(int count)
		{
			countObj["silver"] = count;
			return this;
		}

		public TreasureCountInfoBuilder gold(int count)
		{
			countObj["gold"] = count;
			return this;
		}

		public Dictionary<string, int> Get()
		{
			return countObj;
		}
	}
}
