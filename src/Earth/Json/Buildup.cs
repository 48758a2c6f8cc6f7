/*
 * Builds JSON text by hand for items, equipment and friend characters. Each ToString or ToJson
 * returns only an object's members, without the enclosing braces, so the caller supplies them.
 * Friend owns seven Equipment objects created in its constructor. Its ToString wraps each
 * Equipment's member text in braces inside an array, then adds the seven dressup strings as a
 * second array.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Earth.Json
{
	public class Item
	{
		public string itemId;
		public int itemCnt;

		public Item(string itemId, int itemCnt)
		{
			this.itemId = itemId;
			this.itemCnt = itemCnt;
		}

		/// <summary>
		/// Returns the two members without surrounding braces, e.g. itemId a1 and count 3 give
		/// "itemId":"a1","itemCnt":3, and the caller adds the braces.
		/// </summary>
		public string ToJson()
		{
			return "\"itemId\":\"" + this.itemId.ToString() + "\"," +
			"\"itemCnt\":" + this.itemCnt.ToString();
		}

		public override string ToString()
		{
			return ToJson();
		}
	}

	public class Equipment
	{
		public string id;
		public int level;
		public List<string> skillOrbItemId = new List<string>();
		public List<int> skillOrbExp = new List<int>();
		public List<long> skillOrbId = new List<long>();

		/// <summary>
		/// Always writes id and level. Each skill orb list is added only when it is non-empty, and
		/// each is checked separately, so one list can be absent while the next is present. The
		/// result has no outer braces; Friend.ToString adds them.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("\"id\":\"");
			builder.Append(this.id);
			builder.Append("\"");
			builder.Append(",");
			builder.Append("\"level\":");
			builder.Append(this.level.ToString());

			int count = this.skillOrbItemId.Count;
			if(count != 0)
			{
				builder.Append(",");
				builder.Append("\"skillOrbItemId\":");
				builder.Append("[");
				for(int i = 0; i < count; i++)
				{
					builder.Append("\"");
					builder.Append(this.skillOrbItemId[i]);
					builder.Append("\"");

					// Closes the array after the last element and puts a comma after every other
					// one, e.g. ids a and b give ["a","b"].
					if(i == count-1) builder.Append("]");
					else builder.Append(",");
				}
			}

			count = this.skillOrbExp.Count;
			if(count != 0)
			{
				builder.Append(",");
				builder.Append("\"skillOrbExp\":");
				builder.Append("[");
				for(int i = 0; i < count; i++)
				{
					builder.Append(this.skillOrbExp[i].ToString());

					if(i == count-1) builder.Append("]");
					else builder.Append(",");
				}
			}

			count = this.skillOrbId.Count;
			if(count != 0)
			{
				builder.Append(",");
				builder.Append("\"skillOrbId\":");
				builder.Append("[");
				for(int i = 0; i < count; i++)
				{
					builder.Append(this.skillOrbId[i].ToString());

					if(i == count-1) builder.Append("]");
					else builder.Append(",");
				}
			}

			return builder.ToString();
		}
	}

	public class Friend
	{
		public string userId;
		public long characterId;
		public string name;
		public int level;
		public int sex;
		public int hair;
		public int hairColorType;
		public int face;
		public int skinColorType;
		public int decalColorType;
		public int job;
		public bool friendReq;
		/// <summary>
		/// Seven fixed slots, read by the named properties below at indices 0 through 6. The
		/// constructor fills every slot, so ToString can format each one.
		/// </summary>
		public Equipment[] equipment = new Equipment[7];
		/// <summary>
		/// Entries start null, and StringBuilder.Append of a null string adds nothing, so an unset
		/// entry is written as "".
		/// </summary>
		public string[] dressup = new string[7];

		public Friend()
		{
			for(int i = 0; i < this.equipment.Length; i++)
			{
				this.equipment[i] = new Equipment();
			}
		}

		public Equipment weapon {
			get { return this.equipment[0]; }
		}
		public Equipment shield {
			get { return this.equipment[1]; }
		}
		public Equipment head {
			get { return this.equipment[2]; }
		}
		public Equipment upper {
			get { return this.equipment[3]; }
		}
		public Equipment lower {
			get { return this.equipment[4]; }
		}
		public Equipment accessory1 {
			get { return this.equipment[5]; }
		}
		public Equipment accessory2 {
			get { return this.equipment[6]; }
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("\"userId\":\"");
			builder.Append(this.userId);
			builder.Append("\"");
			builder.Append(",");
			builder.Append("\"characterId\":");
			builder.Append(this.characterId.ToString());
			builder.Append(",");
			builder.Append("\"name\":\"");
			builder.Append(this.name);
			builder.Append("\"");
			builder.Append(",");
			builder.Append("\"level\":");
			builder.Append(this.level.ToString());
			builder.Append(",");
			builder.Append("\"sex\":");
			builder.Append(this.sex.ToString());
			builder.Append(",");
			builder.Append("\"hair\":");
			builder.Append(this.hair.ToString());
			builder.Append(",");
			builder.Append("\"hairColorType\":");
			builder.Append(this.hairColorType.ToString());
			builder.Append(",");
			builder.Append("\"face\":");
			builder.Append(this.face.ToString());
			builder.Append(",");
			builder.Append("\"skinColorType\":");
			builder.Append(this.skinColorType.ToString());
			builder.Append(",");
			builder.Append("\"decalColorType\":");
			builder.Append(this.decalColorType.ToString());
			builder.Append(",");
			builder.Append("\"job\":");
			builder.Append(this.job.ToString());
			builder.Append(",");
			builder.Append("\"friendReq\":");
			// bool.ToString gives True or False, and lowering it yields the JSON literals true and
			// false.
			builder.Append(this.friendReq.ToString().ToLower());

			// The length is fixed at seven to match both arrays, so the block below is always
			// written.
			int count = 7;
			if(count != 0)
			{
				builder.Append(",");
				builder.Append("\"equipment\":");
				for(int i = 0; i < count; i++)
				{
					// Each equipment's member text is wrapped in braces and the whole list in
					// brackets, giving [{...},{...},...].
					if(i == 0) builder.Append("[{"); else builder.Append("{");
					builder.Append(this.equipment[i]);
					if(i == count-1) builder.Append("}]"); else builder.Append("},");
				}
				builder.Append(",");
				builder.Append("\"dressup\":");
				for(int i = 0; i < count; i++)
				{
					if(i == 0) builder.Append("[");
					builder.Append("\"");
					builder.Append(this.dressup[i]);
					builder.Append("\"");
					if(i == count-1) builder.Append("]"); else builder.Append(",");
				}
			}
			return builder.ToString();
		}
	}
}
