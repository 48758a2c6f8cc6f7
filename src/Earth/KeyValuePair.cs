/*
 * A key-value holder whose key is fixed at construction and whose value can be set.
 */
namespace Earth
{
	public class KeyValuePair<TKey, TValue>
	{
		public KeyValuePair(TKey key, TValue value)
		{
			this.Key = key;
			this.Value = value;
		}
		private KeyValuePair()
		{
		}
		public TKey Key { get; private set; }
		public TValue Value { get; set; }
	}
}
