// Stand-in for the Google Play billing store that the game's PurchaseMng talks to.
// It lists the products asked for (a price only where SetPrice gave one: the stand-in has no store
// console) and answers every purchase UNPAID: no purchase completes. Only a test may change that,
// through TestAnswer, which is Unpaid unless a test sets it. A completed purchase stays owned
// (unconsumed) until Consume, as a store keeps it, and QueryPurchases lists it.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace GooglePlayBilling
{
	public enum PurchaseState
	{
		Purchased,
		Pending,
	}

	/// <summary>What the stand-in store answers a purchase with. Tests only; Unpaid by default.</summary>
	public enum TestPurchaseAnswer
	{
		Unpaid,
		Paid,
		Pending,
	}

	public class Product
	{
		public string productId;
		public string price;
	}

	public class Purchase
	{
		public string orderId;
		public string productId;
		public string developerPayload;
		public string purchaseToken;
		public PurchaseState purchaseState;
		public string originalJson;
		public string signature;
	}

	public static class BillingStore
	{
		public const string ERROR_UNPAID = "BILLING_UNPAID";
		public const string ERROR_PENDING = "BILLING_PENDING";
		public const string ERROR_ITEM_UNAVAILABLE = "BILLING_ITEM_UNAVAILABLE";
		public const string ERROR_ITEM_NOT_OWNED = "BILLING_ITEM_NOT_OWNED";

		static readonly object s_lock = new object();
		static readonly Dictionary<string, string> s_prices = new Dictionary<string, string>();
		static readonly List<Purchase> s_owned = new List<Purchase>();
		static int s_orderNo;

		/// <summary>
		/// Test-only switch: how a purchase is answered. Unpaid (the default) completes none.
		/// Nothing in the program sets it.
		/// </summary>
		public static TestPurchaseAnswer TestAnswer { get; set; } = TestPurchaseAnswer.Unpaid;

		/// <summary>The store is reachable (it only never gets paid).</summary>
		public static bool IsBillingSupported
		{
			get { return true; }
		}

		/// <summary>Sets the price the store lists a product with (a plain number in the store's currency).</summary>
		public static void SetPrice(string productId, string price)
		{
			lock(s_lock)
			{
				s_prices[productId] = price;
			}
		}

		/// <summary>Lists the asked-for products; null and empty ids are not products.</summary>
		public static Product[] QueryProducts(string[] productIds)
		{
			List<Product> list = new List<Product>();
			if(productIds == null)
			{
				return list.ToArray();
			}
			lock(s_lock)
			{
				foreach(string id in productIds)
				{
					if(string.IsNullOrEmpty(id) || list.Exists(p => p.productId == id))
					{
						continue;
					}
					Product product = new Product();
					product.productId = id;
					string price;
					product.price = s_prices.TryGetValue(id, out price) ? price : null;
					list.Add(product);
				}
			}
			return list.ToArray();
		}

		/// <summary>The purchases the buyer owns and that are not consumed yet (pending ones too).</summary>
		public static Purchase[] QueryPurchases()
		{
			lock(s_lock)
			{
				return s_owned.ToArray();
			}
		}

		/// <summary>
		/// Buys one product. Returns null and the purchase when it completed, else an error string
		/// (ERROR_UNPAID unless a test set TestAnswer; ERROR_PENDING with the pending purchase).
		/// </summary>
		public static string Buy(string productId, string developerPayload, out Purchase purchase)
		{
			purchase = null;
			if(string.IsNullOrEmpty(productId))
			{
				return ERROR_ITEM_UNAVAILABLE;
			}
			TestPurchaseAnswer answer = TestAnswer;
			if(answer == TestPurchaseAnswer.Unpaid)
			{
				return ERROR_UNPAID;
			}
			lock(s_lock)
			{
				s_orderNo++;
				purchase = new Purchase();
				purchase.orderId = "STANDIN." + s_orderNo.ToString("D4");
				purchase.productId = productId;
				purchase.developerPayload = developerPayload;
				purchase.purchaseToken = Guid.NewGuid().ToString("N");
				purchase.purchaseState = (answer == TestPurchaseAnswer.Pending) ? PurchaseState.Pending : PurchaseState.Purchased;
				Dictionary<string, object> json = new Dictionary<string, object>();
				json["orderId"] = purchase.orderId;
				json["productId"] = purchase.productId;
				json["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				json["purchaseState"] = (int)purchase.purchaseState;
				json["developerPayload"] = purchase.developerPayload;
				json["purchaseToken"] = purchase.purchaseToken;
				purchase.originalJson = JsonSerializer.Serialize(json);
				purchase.signature = string.Empty;		// the stand-in signs nothing
				s_owned.Add(purchase);
			}
			return (purchase.purchaseState == PurchaseState.Pending) ? ERROR_PENDING : null;
		}

		/// <summary>Consumes an owned, purchased (not pending) purchase; false when there is none.</summary>
		public static bool Consume(string purchaseToken)
		{
			lock(s_lock)
			{
				int index = s_owned.FindIndex(p => p.purchaseToken == purchaseToken && p.purchaseState == PurchaseState.Purchased);
				if(index < 0)
				{
					return false;
				}
				s_owned.RemoveAt(index);
				return true;
			}
		}

		/// <summary>Forgets prices and owned purchases and answers unpaid again (for tests).</summary>
		public static void Reset()
		{
			lock(s_lock)
			{
				s_prices.Clear();
				s_owned.Clear();
				s_orderNo = 0;
				TestAnswer = TestPurchaseAnswer.Unpaid;
			}
		}
	}
}
